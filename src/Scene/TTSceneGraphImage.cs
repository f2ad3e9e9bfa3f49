/*
 * Builds a textured unit quad for an image node and shows it through two renderer children that
 * share one Mesh. One child renders the texture in real colors with the paint-mode material, and
 * the other is a copy whose animation-mode material has _Desaturate set to 1. A third child holds
 * only a MeshCollider on the same mesh. SetRenderLayer routes the three children to layers based
 * on the node's layer, and CalculateScaling fits the quad to the universe size by texture aspect.
 * EnsureNegativeZScale mirrors the renderers' Z scale whenever the node turns away from world
 * forward, starting from the state InitFlipped records.
 */
using UnityEngine;
using System;

public class TTSceneGraphImage : TTSceneGraphNode
{
    private Material itsMaterialPaintMode;
    private Material itsMaterialAnimationMode;
    private Texture2D itsTexture;
    private Mesh itsMesh;
    private MeshFilter itsMeshFilterRealColors;
    private MeshFilter itsMeshFilterDesaturatedColors;
    private MeshFilter itsMeshFilterCollider;
    /// <summary>
    /// Tint for the desaturated material; SetMaterialColor stores it and only UpdateAlpha applies
    /// it.
    /// </summary>
    private Color itsColor;
    private Transform itsTransformDesaturated;
    private Transform itsTransformRealColors;
    private Transform itsTransformCollider;
    private Collider itsCollider;
    private MeshRenderer itsMeshRendererRealColors;
    /// <summary>
    /// Flip state last seen by InitFlipped or EnsureNegativeZScale; it starts false until
    /// InitFlipped runs.
    /// </summary>
    private bool itsIsFlipped;
    private TTSceneGraphLayerManager itsLayerManager;

    public TTSceneGraphImage(
        System.Guid theID,
        Material theMaterial, 
        Texture2D theTexture, 
        int theRenderLayerOriginal,
        int theRenderLayerClones,
        TTSceneGraph theSceneGraph,
        TTUniverse theUniverse)
    : base(theID, false, "image", true, theSceneGraph, theUniverse)
    { 
        itsIsImportantForDepth = false;
        itsLayerManager = DORRATECAccessor.GetObject<TTSceneGraphLayerManager>();
        // Copying the material keeps the texture, color and render queue changes made here from
        // reaching the material passed in.
        itsMaterialPaintMode = new Material(theMaterial);
        itsMaterialPaintMode.SetTexture("_MainTex", theTexture);
        itsTexture = theTexture;

        itsMesh = new Mesh();

        // Corners span -0.5..0.5, so the node's local X/Y scale equals the quad's width and
        // height; the order is bottom-left, top-left, top-right, bottom-right.
        Vector3[] theVertices = new Vector3[4];
        theVertices[0] = new Vector3(-0.5f, -0.5f, 0);
        theVertices[1] = new Vector3(-0.5f, 0.5f, 0);
        theVertices[2] = new Vector3(0.5f, 0.5f, 0);
        theVertices[3] = new Vector3(0.5f, -0.5f, 0);
        itsMesh.vertices = theVertices;

        // Each UV is its vertex plus 0.5, so every quad corner maps to the same texture corner;
        // GetAreVisibleImagePixelsInRect relies on this same mapping.
        Vector2[] theUvs = new Vector2[4];
        theUvs[0] = new Vector2(0, 0);
        theUvs[1] = new Vector2(0, 1);
        theUvs[2] = new Vector2(1, 1);
        theUvs[3] = new Vector2(1, 0);
        itsMesh.uv = theUvs;

        Vector3[] theNormals = new Vector3[4];
        theNormals[0] = new Vector3(0, 0, -1);
        theNormals[1] = new Vector3(0, 0, -1);
        theNormals[2] = new Vector3(0, 0, -1);
        theNormals[3] = new Vector3(0, 0, -1);
        itsMesh.normals = theNormals;

        // Triangles 0-1-2 and 0-2-3 cover the quad, wound clockwise as seen from negative Z, which
        // Unity treats as the front face.
        int[] theIndices = new int[6];
        theIndices[0] = 0;
        theIndices[1] = 1;
        theIndices[2] = 2;
        theIndices[3] = 0;
        theIndices[4] = 2;
        theIndices[5] = 3;
        itsMesh.triangles = theIndices;

        itsMesh.RecalculateBounds();

        itsTransformRealColors = new GameObject("mesh_realcolors").transform;
        itsTransformRealColors.SetParent(GetTransform());
        itsTransformRealColors.localPosition = Vector3.zero;
        itsTransformRealColors.localRotation = Quaternion.identity;
        itsTransformRealColors.localScale = Vector3.one;
        itsTransformRealColors.gameObject.layer = theRenderLayerOriginal;
        itsMeshFilterRealColors = itsTransformRealColors.gameObject.AddComponent<MeshFilter>();
        itsMeshFilterRealColors.mesh = itsMesh;
        itsMeshRendererRealColors = itsTransformRealColors.gameObject.AddComponent<MeshRenderer>();
        itsMeshRendererRealColors.material = itsMaterialPaintMode;

        // The copy brings along the real-color child's MeshFilter, MeshRenderer and shared mesh;
        // it is reparented and its local pose is reset because Instantiate does not place it under
        // the node.
        itsTransformDesaturated = UnityEngine.Object.Instantiate(itsTransformRealColors);
        itsTransformDesaturated.SetParent(GetTransform());
        itsTransformDesaturated.localPosition = Vector3.zero;
        itsTransformDesaturated.localRotation = Quaternion.identity;
        itsTransformDesaturated.localScale = Vector3.one;
        itsTransformDesaturated.gameObject.layer = TTSceneGraphLayerManager.itsRenderLayerAnimation;

        // A separate material lets desaturation and the tint apply only to this copy.
        itsMaterialAnimationMode = new Material(theMaterial);
        itsMaterialAnimationMode.SetTexture("_MainTex", theTexture);
        itsMaterialAnimationMode.SetFloat("_Desaturate", 1.0f);
        MeshRenderer theMeshRenderer2 = itsTransformDesaturated.GetComponent<MeshRenderer>();
        theMeshRenderer2.material = itsMaterialAnimationMode;

        // This child has a MeshFilter but no renderer, so it only supplies the mesh for the
        // MeshCollider added in RefreshPhysicsComponents.
        itsTransformCollider = new GameObject("mesh_collider").transform;
        itsTransformCollider.SetParent(GetTransform());
        itsTransformCollider.localPosition = Vector3.zero;
        itsTransformCollider.localRotation = Quaternion.identity;
        itsTransformCollider.localScale = Vector3.one;
        itsTransformCollider.gameObject.layer = theRenderLayerOriginal;
        itsMeshFilterCollider = itsTransformCollider.gameObject.AddComponent<MeshFilter>();
        itsMeshFilterCollider.mesh = itsMesh;

        // Layer routing runs only after all three children exist, because SetRenderLayer touches
        // each of them.
        SetRenderLayer(theRenderLayerOriginal, theRenderLayerClones);
        RefreshPhysicsComponents();
    }

    /// <summary>
    /// The desaturated child goes to the selection-camera layer only when the node does; otherwise
    /// it always uses the animation layer. The real-color and collider children follow the node's
    /// layer, except that the in-progress layer is swapped for the paint layer.
    /// </summary>
    public override void SetRenderLayer(int theRenderLayerOriginal, int theRenderLayerClones)
    {
        base.SetRenderLayer(theRenderLayerOriginal, theRenderLayerClones);

		if (theRenderLayerOriginal == TTSceneGraphLayerManager.itsRenderLayerSelectionCamera)
		{
			itsTransformDesaturated.gameObject.layer = theRenderLayerOriginal;
		}
		else
		{
			itsTransformDesaturated.gameObject.layer = TTSceneGraphLayerManager.itsRenderLayerAnimation;
		}

		if (theRenderLayerOriginal == TTSceneGraphLayerManager.itsRenderLayerInProgress)
		{
			itsTransformRealColors.gameObject.layer = TTSceneGraphLayerManager.itsRenderLayerPaint;
			itsTransformCollider.gameObject.layer = TTSceneGraphLayerManager.itsRenderLayerPaint;
		}
		else
		{
			itsTransformRealColors.gameObject.layer = theRenderLayerOriginal;
			itsTransformCollider.gameObject.layer = theRenderLayerOriginal;
		}
    }


    private void RefreshPhysicsComponents()
    {
        if (itsCollider != null)
        {
            // DestroyImmediate removes the old collider before the new one is added, so two
            // colliders never coexist on the child.
            GameObject.DestroyImmediate(itsCollider);
        }
		itsCollider = itsMeshFilterCollider.gameObject.AddComponent<MeshCollider>();

        GetTransform().gameObject.SetActive(false);
        GetTransform().gameObject.SetActive(true);
        // New colliders start disabled; callers turn them on through ActivateCollider.
        ActivateCollider(false);
    }

    public void ActivateCollider(bool theActivate)
    {
        // Does nothing when no collider has been created.
        if (itsCollider != null)
        {
            itsCollider.enabled = theActivate;
        }
    }

    public void SetRenderQueue(int theRenderQueue)
    {
        // Both materials get the same queue, so paint and animation modes keep the same draw
        // order.
        itsMaterialPaintMode.renderQueue = theRenderQueue;
        itsMaterialAnimationMode.renderQueue = theRenderQueue;
    }

    public void UpdateAlpha()
    {
        // White keeps the texture's own colors, so only the node's global alpha changes the
        // real-color rendering; sharedMaterial here is the paint-mode material assigned in the
        // constructor.
        Color theColor = Color.white;
        theColor.a = GetAlphaGlobal();
        itsMeshRendererRealColors.sharedMaterial.color = theColor;

        Color theColorDesaturated = GetAlphaDependentColor(itsColor);
        itsMaterialAnimationMode.color = theColorDesaturated;
    }

    public void CalculateScaling()
    {
		TTUniverse theUniverse = DORRATECAccessor.GetObject<TTUniverse>();
        TTCameraGraphics theCameraGraphics = DORRATECAccessor.GetObject<TTCameraManager>().GetCameraGraphics();
        // The fit compares the texture aspect with the camera aspect. With a world size of 30x20
        // and a camera aspect of 1.5, a 1000x500 texture (aspect 2) takes the else branch and
        // becomes 10 wide and 5 high. A 500x1000 texture (aspect 0.5) becomes about 6.67 high and
        // 3.33 wide.
        float theManualScaleFactor = (1f / 3f);
        // Multiplying by 1f first avoids integer division of the texture's width and height.
        float theImageAspect = 1f * itsMaterialPaintMode.mainTexture.width / itsMaterialPaintMode.mainTexture.height;

        if (theImageAspect < theCameraGraphics.GetCamera().aspect)
        {
            GetTransform().localScale = new Vector3(theManualScaleFactor * theUniverse.WorldSize.y * theImageAspect, theManualScaleFactor * theUniverse.WorldSize.y, 1);
        }
        else
        {
            GetTransform().localScale = new Vector3(theManualScaleFactor * theUniverse.WorldSize.x, theManualScaleFactor * theUniverse.WorldSize.x / theImageAspect, 1);
        }
    }

    public bool GetIsFlipped()
    {
        Transform theTransform = GetTransform();

        // A dot product of zero or less, meaning perpendicular or facing back, counts as flipped.
        if (Vector3.Dot(Vector3.forward, theTransform.forward) > 0)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    public void EnsureNegativeZScale()
    {
        float theZScaleModifier = 0;
        bool theImageIsFlipped = GetIsFlipped();

        // The scale only changes when the flip state differs from the last recorded one, so
        // repeated calls with no rotation change cost nothing.
        if (theImageIsFlipped != itsIsFlipped)
        {
            if (theImageIsFlipped)
            {
                theZScaleModifier = -1;
            }
            else
            {
                theZScaleModifier = 1;
            }

            // X and Y come from the desaturated child, so the two renderer children end with
            // identical scale; the collider child keeps its Z scale.
            Vector3 theScale = itsTransformDesaturated.localScale;
            theScale.z = theZScaleModifier;
            itsTransformRealColors.localScale = theScale;
            itsTransformDesaturated.localScale = theScale;
            itsIsFlipped = theImageIsFlipped;
        }
    }

    public void InitFlipped()
    {
        itsIsFlipped = GetIsFlipped();
    }

    // Inherited from TTSceneGraphNode:
    public override Color GetGizmoColor()
    {
        return Color.yellow;
    }

    public override Bounds? CalculateBounds()
    {
        // Only the real-color renderer's world-space bounds count; the desaturated copy and the
        // collider are ignored.
        return itsMeshRendererRealColors.bounds;
    }

    public void SetUseRenderTextureAlphaMask(bool theUse)
    {
        // Assigning a shader resets a material's render queue to the shader default, so the queue
        // is saved first and restored afterwards.
        int theRenderQueue = itsMaterialPaintMode.renderQueue;

        if (theUse)
        {
            itsMaterialPaintMode.shader = itsLayerManager.GetShaderMaterialImageAlphaMask();
        }
        else
        {
            itsMaterialPaintMode.shader = itsLayerManager.GetShaderMaterialImage();
        }

        itsMaterialPaintMode.renderQueue = theRenderQueue;
        // The queue value is also passed to the shader as a property.
        itsMaterialPaintMode.SetInt("_RenderQueue", theRenderQueue);
    }

    public override void SetForceAlphaToOne(bool theForceAlphaToOne)
    {
        base.SetForceAlphaToOne(theForceAlphaToOne);

        // Turning the flag off leaves the color unchanged; the next UpdateAlpha writes the global
        // alpha again.
        if (theForceAlphaToOne)
        {
            Color theColor = itsMaterialPaintMode.color;
            theColor.a = 1f;
            itsMaterialPaintMode.color = theColor;
        }
    }

    public void SetMaterialColor(Color theColor)
    {
        itsColor = theColor;
    }

    protected override void DestroyStuff()
    {
        UnityEngine.Object.Destroy(itsMaterialPaintMode);
        // The image destroys the texture passed to its constructor, so that texture must not be
        // shared with anything that outlives this node.
        UnityEngine.Object.Destroy(itsTexture);
        UnityEngine.Object.Destroy(itsMeshRendererRealColors.material);
        UnityEngine.Object.Destroy(itsMeshFilterDesaturatedColors);
        UnityEngine.Object.Destroy(itsMeshFilterRealColors);
        UnityEngine.Object.Destroy(itsMesh);
        base.DestroyStuff();
    }

    private bool GetAreVisibleImagePixelsInRect(Transform theTransformBack, Texture2D theTexture, Rect theRectCheckWorld)
    {
        // With a step count of 1 each step equals the rect's full size, so only the point (xMin,
        // yMin) is sampled. A rect of zero width or height is not sampled at all, and the method
        // returns false.
        float theStepCount = 1f;
        float theStepX = theRectCheckWorld.size.x / theStepCount;
        float theStepY = theRectCheckWorld.size.y / theStepCount;

        for (float theX = theRectCheckWorld.xMin; theX < theRectCheckWorld.xMax; theX += theStepX)
        {
            for (float theY = theRectCheckWorld.yMin; theY < theRectCheckWorld.yMax; theY += theStepY)
            {
                Matrix4x4 theWorldToLocal = theTransformBack.worldToLocalMatrix;
                Vector3 theLocalPoint = theWorldToLocal.MultiplyPoint(new Vector3(theX, theY, 0f));
                // World points are mapped to local quad space and shifted by 0.5 to match the
                // vertex-to-UV layout; a point outside 0..1 lies off the image.
                Vector2 theUv = (Vector2)theLocalPoint + Vector2.one * 0.5f;

                if (theUv.x >= 0f && theUv.x <= 1f && theUv.y >= 0f && theUv.y <= 1f)
                {
                    // A pixel counts as visible when its bilinear alpha is above 0.1.
                    if (theTexture.GetPixelBilinear(theUv.x, theUv.y).a > 0.1f)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }
}

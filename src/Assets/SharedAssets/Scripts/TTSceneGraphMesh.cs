/*
 * Wraps one shared mesh in a scene-graph node that has three child objects: a real-colors
 * renderer, a desaturated renderer and a collider holder. The constructor builds all three
 * children and then rebuilds the physics collider. That collider starts disabled, so callers turn
 * it on through ActivateCollider. Render layer, render queue, shader and alpha changes are written
 * to each renderer's sharedMaterial, so every renderer using the same material sees them. Flip
 * state is read from the node's forward direction and mirrored onto the z scale of the two render
 * children, and InitFlipped records the starting state.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System;

public class TTSceneGraphMesh : TTSceneGraphNode, TTIFlipable
{
    private MeshRenderer itsMeshRendererRealColors;
    private MeshRenderer itsMeshRendererDesaturated;
    private MeshFilter itsMeshFilterRealColors;
    private MeshFilter itsMeshFilterDesaturated;
    private MeshFilter itsMeshFilterCollider;
    private Collider itsCollider;
    private bool itsIsEraser;
    /// <summary>
    /// Stored by SetMaterialColor and turned into the desaturated renderer's color only when
    /// UpdateAlpha runs; until then it is the default (0,0,0,0).
    /// </summary>
    private Color itsColor;
    /// <summary>
    /// Last flip state applied to the render children's z scale; EnsureNegativeZScale compares
    /// against it so the scale is rewritten only when the flip actually changes.
    /// </summary>
    private bool itsIsFlipped;
    private TTSceneGraphLayerManager itsLayerManager;

    /// <summary>
    /// All three children share theMesh at identity local transforms, so they overlap exactly; the
    /// real-colors and collider children take theRenderLayer.
    /// </summary>
    public TTSceneGraphMesh(Guid theNodeID, Material theMaterial, Material theMaterialDesaturated, Mesh theMesh, int theRenderLayer, bool theIsEraser, TTSceneGraph theSceneGraph, TTUniverse theUniverse) : base(theNodeID, false, "mesh", false, theSceneGraph, theUniverse)
    {
        itsLayerManager = DORRATECAccessor.GetObject<TTSceneGraphLayerManager>();
        itsIsEraser = theIsEraser;
        //original mesh renderer
        {
            Transform aMeshTransform = new GameObject("mesh_realcolors").transform;
            aMeshTransform.SetParent(GetTransform());
            aMeshTransform.localPosition = Vector3.zero;
            aMeshTransform.localRotation = Quaternion.identity;
            aMeshTransform.localScale = Vector3.one;
            aMeshTransform.gameObject.layer = theRenderLayer;
            itsMeshFilterRealColors = aMeshTransform.gameObject.AddComponent<MeshFilter>();
            itsMeshFilterRealColors.sharedMesh = theMesh;
            itsMeshRendererRealColors = aMeshTransform.gameObject.AddComponent<MeshRenderer>();
            itsMeshRendererRealColors.shadowCastingMode = ShadowCastingMode.Off;
            itsMeshRendererRealColors.receiveShadows = false;
            itsMeshRendererRealColors.sharedMaterial = theMaterial;
        }
        //desaturated mesh renderer
        {
            Transform aMeshTransform = new GameObject("mesh_desaturated").transform;
            aMeshTransform.SetParent(GetTransform());
            aMeshTransform.localPosition = Vector3.zero;
            aMeshTransform.localRotation = Quaternion.identity;
            aMeshTransform.localScale = Vector3.one;
            // Unlike the other two children, the desaturated copy ignores theRenderLayer and
            // always starts on the animation layer.
            aMeshTransform.gameObject.layer = TTSceneGraphLayerManager.itsRenderLayerAnimation;
            itsMeshFilterDesaturated = aMeshTransform.gameObject.AddComponent<MeshFilter>();
            itsMeshFilterDesaturated.sharedMesh = theMesh;
            itsMeshRendererDesaturated = aMeshTransform.gameObject.AddComponent<MeshRenderer>();
            itsMeshRendererDesaturated.shadowCastingMode = ShadowCastingMode.Off;
            itsMeshRendererDesaturated.receiveShadows = false;
            itsMeshRendererDesaturated.sharedMaterial = theMaterialDesaturated;
        }
        //collider
        {
            Transform aMeshTransform = new GameObject("mesh_collider").transform;
            aMeshTransform.SetParent(GetTransform());
            aMeshTransform.localPosition = Vector3.zero;
            aMeshTransform.localRotation = Quaternion.identity;
            aMeshTransform.localScale = Vector3.one;
            aMeshTransform.gameObject.layer = theRenderLayer;
            itsMeshFilterCollider = aMeshTransform.gameObject.AddComponent<MeshFilter>();
            itsMeshFilterCollider.sharedMesh = theMesh;
        }
        // Adds the MeshCollider (for non-erasers), which reads the collider child's mesh assigned
        // just above.
        RefreshPhysicsComponents();
    }

    public void ActivateCollider(bool theActivate)
    {
        if (itsCollider != null)
        {
            itsCollider.enabled = theActivate;
        }
    }

    /// <summary>
    /// For erasers nothing happens and itsCollider stays null, so ActivateCollider becomes a no-op.
    /// Otherwise any previous collider is removed, a new MeshCollider is added, the node's
    /// GameObject is toggled off and on, and the collider is left disabled.
    /// </summary>
    private void RefreshPhysicsComponents()
    {
        if (!itsIsEraser)
        {
            if (itsCollider != null)
			{
                // Immediate removal means the old and new colliders never exist on the child at
                // the same time.
                UnityEngine.Object.DestroyImmediate (itsCollider);
			}
            itsCollider = itsMeshFilterCollider.gameObject.AddComponent<MeshCollider> ();
            GetTransform().gameObject.SetActive(false);
            GetTransform().gameObject.SetActive(true);
            ActivateCollider(false);
        }
    }

    public Mesh GetMesh()
    {
        return itsMeshFilterRealColors.sharedMesh;
    }

    public void SetUseRasterGraphics(bool theUseRastergraphics)
    {
        if (itsMeshRendererRealColors != null)
        {
            // Raster mode only hides the real-colors renderer; the desaturated renderer keeps its
            // own enabled state.
            itsMeshRendererRealColors.enabled = !theUseRastergraphics;
        }
    }

    protected override void DestroyStuff()
    {
        // Besides the components, the materials and meshes they reference are destroyed too, so
        // those assets cannot be used elsewhere once this node is torn down.
        UnityEngine.Object.Destroy(itsCollider);
        UnityEngine.Object.Destroy(itsMeshRendererDesaturated.sharedMaterial);
        UnityEngine.Object.Destroy(itsMeshRendererDesaturated);
        UnityEngine.Object.Destroy(itsMeshRendererRealColors.sharedMaterial);
        UnityEngine.Object.Destroy(itsMeshRendererRealColors);
        UnityEngine.Object.Destroy(itsMeshFilterRealColors.sharedMesh);
        UnityEngine.Object.Destroy(itsMeshFilterRealColors);
        UnityEngine.Object.Destroy(itsMeshFilterDesaturated.sharedMesh);
        UnityEngine.Object.Destroy(itsMeshFilterDesaturated);
        UnityEngine.Object.Destroy(itsMeshFilterCollider.sharedMesh);
        UnityEngine.Object.Destroy(itsMeshFilterCollider);
        base.DestroyStuff();
    }

    public void SetRenderQueue(int theRenderQueue)
    {
        itsMeshRendererRealColors.sharedMaterial.renderQueue = theRenderQueue;
        itsMeshRendererDesaturated.sharedMaterial.renderQueue = theRenderQueue;
    }

    public bool GetIsFlipped()
    {
        Transform aTrans = GetTransform();
        // A dot above zero means forward still points into +z. A value of exactly zero, a 90°
        // turn, counts as flipped; a 180° turn about y gives forward (0,0,-1), dot -1, flipped.
        if (Vector3.Dot(Vector3.forward, aTrans.forward) > 0)
        {
            return false;
        }
        else
        {
            return true;
        }
        
    }

    //mirroring feature relies on that z scale is always negative or positive. this function helps ensuring that
    public void EnsureNegativeZScale()
    {
        bool aIsFlipped = GetIsFlipped();
        // Example: the node turns 180° while itsIsFlipped is false; the z scale of both render
        // children becomes -1. The collider child's scale is never changed here.
        if (aIsFlipped != itsIsFlipped)
        {
            float aZScale = 1;
            if (aIsFlipped)
            {
                aZScale = -1;
            }
            // The x and y scale are copied from the desaturated child and also written to the
            // real-colors child.
            Vector3 aScale = itsMeshFilterDesaturated.transform.localScale;
            aScale.z = aZScale;
            itsMeshFilterDesaturated.transform.localScale = aScale;
            itsMeshFilterRealColors.transform.localScale = aScale;
            itsIsFlipped = aIsFlipped;
        }
    }

    /// <summary>
    /// Only records the state without touching scale, so later EnsureNegativeZScale calls react
    /// just to changes after this point.
    /// </summary>
    public void InitFlipped()
    {
        itsIsFlipped = GetIsFlipped();
    }

    public bool GetIsEraser()
    {
        return itsIsEraser;
    }

    public override void SetRenderLayer(int theRenderLayerOriginal, int theRenderLayerClones)
    {
        base.SetRenderLayer(theRenderLayerOriginal, theRenderLayerClones);
        // Only the selection camera layer pulls the desaturated copy along; any other layer sends
        // it back to the animation layer.
        if (theRenderLayerOriginal == TTSceneGraphLayerManager.itsRenderLayerSelectionCamera)
        {
            itsMeshFilterDesaturated.gameObject.layer = theRenderLayerOriginal;
        }
        else
        {
            itsMeshFilterDesaturated.gameObject.layer = TTSceneGraphLayerManager.itsRenderLayerAnimation;
        }
        itsMeshFilterRealColors.gameObject.layer = theRenderLayerOriginal;
        itsMeshFilterCollider.gameObject.layer = theRenderLayerOriginal;
    }

    public override Color GetGizmoColor()
    {
        return Color.white;
    }

    /// <summary>
    /// Returns the world-space bounds of the real-colors renderer, or null for an eraser.
    /// </summary>
    public override Bounds? CalculateBounds()
    {
        //eraser does not contain any meshes at the moment
        if (!itsIsEraser)
        {
            return itsMeshRendererRealColors.bounds;
        }
        else
        {
            return null;
        }
    }

    public void SetUseRenderTextureAlphaMask(bool theUse)
    {
        if (!itsIsEraser)
        {
            // Captured before the shader swap, which replaces the material's render queue.
            int aRenderQueue = itsMeshRendererRealColors.sharedMaterial.renderQueue;
            //change shader of material
            if (theUse)
            {
                itsMeshRendererRealColors.sharedMaterial.shader = itsLayerManager.GetShaderMaterialLineAlphaMask();
            }
            else
            {
                itsMeshRendererRealColors.sharedMaterial.shader = itsLayerManager.GetShaderMaterialLine();
            }
            itsMeshRendererRealColors.sharedMaterial.renderQueue = aRenderQueue;
            //set render queue again, since changing the shader will overwrite it
            itsMeshRendererRealColors.sharedMaterial.SetInt("_RenderQueue", aRenderQueue);
        }
    }

    public override void SetForceAlphaToOne(bool theForceAlphaToOne)
    {
        base.SetForceAlphaToOne(theForceAlphaToOne);
        // Only a true value changes colors. Both renderers get the real-colors material's RGB with
        // alpha 1, and false leaves the current colors in place.
        if(theForceAlphaToOne && !itsIsEraser)
        {
            Color aColor = itsMeshRendererRealColors.sharedMaterial.color;
            aColor.a = 1;
            itsMeshRendererRealColors.sharedMaterial.color = aColor;
            itsMeshRendererDesaturated.sharedMaterial.color = aColor;
        }
    }

    public void SetMaterialColor(Color theColor)
    {
        // Takes effect only at the next UpdateAlpha call.
        itsColor = theColor;
    }

    public void UpdateAlpha()
    {
        // The real-colors material is plain white carrying only the node's global alpha, e.g.
        // alpha 0.5 gives (1,1,1,0.5). The desaturated material gets the stored color passed
        // through the base class's alpha-dependent conversion.
        Color aColor = Color.white;
        aColor.a = GetAlphaGlobal();
        itsMeshRendererRealColors.sharedMaterial.color = aColor;
        Color aDependentColor = GetAlphaDependentColor(itsColor);
        itsMeshRendererDesaturated.sharedMaterial.color = aDependentColor;
    }
}

/*
 * Shows one texture on a unit quad in the scene graph. The constructor builds a four-vertex mesh
 * and a private copy of the given material on the node's GameObject, and the setters then change
 * texture, shader and color on that copy only. Alpha follows the node rules inherited from
 * TTSceneGraphNode. DestroyStuff releases the mesh, the materials and the components before the
 * base teardown runs.
 */
using UnityEngine;
using System;

public class TTRasterGraphics : TTSceneGraphNode
{
    private Material itsMaterial;
    private Mesh itsMesh;
    private MeshFilter itsMeshFilter;
    private MeshRenderer itsMeshRenderer;
    private TTSceneGraphLayerManager itsLayerManager;

    public TTRasterGraphics(Guid theID, Material theMaterial, Texture2D theTexture, int theRenderLayerOriginal, int theRenderLayerClones, TTSceneGraph theSceneGraph, TTUniverse theUniverse)
        : base(theID, false, "rastergraphics", true, theSceneGraph, theUniverse)
    {
        itsLayerManager = DORRATECAccessor.GetObject<TTSceneGraphLayerManager>();
        SetRenderLayer(theRenderLayerOriginal, theRenderLayerClones);
        // new Material copies the given material, so the texture, shader and color set here never
        // touch the shared material that was passed in.
        itsMaterial = new Material(theMaterial);
        itsMaterial.SetTexture("_MainTex", theTexture);

        itsMesh = new Mesh();
        // Unit square centered on the node's origin, spanning -0.5 to 0.5 on x and y, so the
        // node's scale sets its size in world units.
        Vector3[] aVertices = new Vector3[4];
        aVertices[0] = new Vector3(-0.5f, -0.5f, 0f);
        aVertices[1] = new Vector3(-0.5f, 0.5f, 0f);
        aVertices[2] = new Vector3(0.5f, 0.5f, 0f);
        aVertices[3] = new Vector3(0.5f, -0.5f, 0f);
        itsMesh.vertices = aVertices;
        Vector2[] aUVs = new Vector2[4];
        aUVs[0] = new Vector2(0f, 0f);
        aUVs[1] = new Vector2(0f, 1f);
        aUVs[2] = new Vector2(1f, 1f);
        aUVs[3] = new Vector2(1f, 0f);
        itsMesh.uv = aUVs;

        Vector3[] aNormals = new Vector3[4];
        // All normals point along -Z, the side the triangles face.
        aNormals[0] = new Vector3(0f, 0f, -1f);
        aNormals[1] = new Vector3(0f, 0f, -1f);
        aNormals[2] = new Vector3(0f, 0f, -1f);
        aNormals[3] = new Vector3(0f, 0f, -1f);
        itsMesh.normals = aNormals;

        int[] aTriangles = new int[6];
        // Triangles 0-1-2 and 0-2-3 cover the square; seen from -Z, both run clockwise, which
        // Unity treats as the front face.
        aTriangles[0] = 0;
        aTriangles[1] = 1;
        aTriangles[2] = 2;
        aTriangles[3] = 0;
        aTriangles[4] = 2;
        aTriangles[5] = 3;
        itsMesh.triangles = aTriangles;

        itsMesh.RecalculateBounds();

        GameObject aRasterGraphicsObj = GetTransform().gameObject;
        itsMeshFilter = aRasterGraphicsObj.AddComponent<MeshFilter>();
        itsMeshFilter.mesh = itsMesh;
        itsMeshRenderer = aRasterGraphicsObj.AddComponent<MeshRenderer>();
        itsMeshRenderer.material = itsMaterial;
    }

    public void SetTexture(Texture2D theTexture)
    {
        itsMaterial.SetTexture("_MainTex", theTexture);
    }

    public void SetUseRenderTextureAlphaMask(bool theUse)
    {
        if (theUse)
        {
            itsMaterial.shader = itsLayerManager.GetShaderMaterialRastergraphicAlphaMask();
        }
        else
        {
            itsMaterial.shader = itsLayerManager.GetShaderMaterialRastergraphic();
        }
    }

    public override void SetForceAlphaToOne(bool theForceAlphaToOne)
    {
        base.SetForceAlphaToOne(theForceAlphaToOne);

        // Turning the flag off leaves the material alpha at 1 until SetMaterialColor runs again.
        if (theForceAlphaToOne)
        {
            Color aColor = itsMaterial.color;
            aColor.a = 1f;
            itsMaterial.color = aColor;
        }
    }

    public void SetMaterialColor(Color theColor, bool theUseColorCoding)
    {
        Color aColor = theColor;
        // Color coding goes through GetAlphaDependentColor, which may swap in magenta and clamps
        // alpha to 0.2..1; otherwise the caller's RGB is kept and takes the node's global alpha.
        if (theUseColorCoding)
        {
            aColor = GetAlphaDependentColor(theColor);
        }
        else
        {
            aColor.a = GetAlphaGlobal();            
        }
        itsMaterial.color = aColor;
    }

    protected override void DestroyStuff()
    {
        GameObject.Destroy(itsMaterial);
        GameObject.Destroy(itsMeshRenderer.material);
        GameObject.Destroy(itsMeshRenderer);
        GameObject.Destroy(itsMeshFilter);
        GameObject.Destroy(itsMesh);

        base.DestroyStuff();
    }

    public void SetMeshRendererEnabled(bool theEnabled)
    {
        itsMeshRenderer.enabled = theEnabled;
    }    
}

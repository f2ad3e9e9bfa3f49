using System;
using System.Collections.Generic;
using UnityEngine;

public class TTSceneGraphCloneManager : DORRATECObject
{
    private Transform itsNirvana;

    private TTUniverse itsUniverse;

    private void Start()
    {
        itsNirvana = new GameObject("nirvana").transform;
        itsNirvana.transform.parent = transform;
        itsNirvana.localPosition = Vector3.zero;
        itsNirvana.localRotation = Quaternion.identity;
        itsNirvana.localScale = Vector3.one;
        itsUniverse = DORRATECAccessor.GetObject<TTUniverse>();
    }

    public void CreateCloneRig(TTSceneGraphLayer theLayer)
    {
        if (theLayer.GetCloneRig())
        {
            return;
        }

        GameObject gameObject = new GameObject("clones_" + theLayer.GetName());
        gameObject.transform.parent = transform;
        gameObject.transform.localPosition = Vector3.zero;
        gameObject.transform.localRotation = Quaternion.identity;
        gameObject.transform.localScale = Vector3.one;
        TTSceneGraphCloneRig tTSceneGraphCloneRig = gameObject.AddComponent<TTSceneGraphCloneRig>();
        tTSceneGraphCloneRig.Init(itsUniverse);
        theLayer.SetCloneRig(tTSceneGraphCloneRig);
        tTSceneGraphCloneRig.SetPosition(theLayer.GetTransform().position, theLayer.GetBoundsCenter());
        tTSceneGraphCloneRig.SetRotationAndScale(theLayer.GetTransform().rotation, theLayer.GetTransform().lossyScale);
    }

    public void CreateCloneRigBaked(TTSceneGraphLayer theLayer)
    {
        if (theLayer.GetCloneRigBaked())
        {
            return;
        }

        GameObject gameObject = new GameObject("clones_baked_" + theLayer.GetName());
        gameObject.transform.parent = transform;
        gameObject.transform.localPosition = Vector3.zero;
        gameObject.transform.localRotation = Quaternion.identity;
        gameObject.transform.localScale = Vector3.one;
        TTSceneGraphCloneRig component = gameObject.AddComponent<TTSceneGraphCloneRig>();
        component.Init(itsUniverse);
        theLayer.SetCloneRigBaked(component);
    }

    public static void AdaptRigTransformToLayerTransform(TTSceneGraphLayer theLayer)
    {
        TTSceneGraphAnimations nodeAnimations = theLayer.GetNodeAnimations();
        Transform transform = nodeAnimations.GetTransform();
        Vector3 boundsCenter = nodeAnimations.GetBoundsCenter();
        TTSceneGraphCloneRig tTSceneGraphCloneRig = theLayer.GetCloneRigBaked();
        if (tTSceneGraphCloneRig == null)
        {
            tTSceneGraphCloneRig = theLayer.GetCloneRig();
        }

        tTSceneGraphCloneRig.SetPosition(transform.position, boundsCenter);
        tTSceneGraphCloneRig.SetRotationAndScale(transform.rotation, transform.lossyScale);
    }

    private void CreateClonesForRig(TTSceneGraphCloneRig theRig, Transform theTransform, bool theKeepScale)
    {
        Material sharedMaterial = theTransform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial;
        Material sharedMaterial2 = theTransform.GetChild(1).GetComponent<MeshRenderer>().sharedMaterial;
        Mesh sharedMesh = theTransform.GetChild(0).GetComponent<MeshFilter>().sharedMesh;
        for (int i = 0; i < 3; i++)
        {
            Transform transform = new GameObject("mesh").transform;
            transform.gameObject.layer = TTSceneGraphLayerManager.itsRenderLayerClonesPaint;
            transform.gameObject.AddComponent<TTSceneGraphNodeComponent>().SetID(theTransform.GetComponent<TTSceneGraphNodeComponent>().GetID());
            transform.gameObject.AddComponent<MeshRenderer>().sharedMaterial = sharedMaterial;
            transform.gameObject.AddComponent<MeshFilter>().sharedMesh = sharedMesh;
            Transform transform2 = new GameObject("mesh_desaturated").transform;
            transform2.SetParent(transform);
            transform2.gameObject.layer = TTSceneGraphLayerManager.itsRenderLayerClonesAnimation;
            transform2.localPosition = Vector3.zero;
            transform2.localRotation = Quaternion.identity;
            transform2.localScale = theTransform.localScale;
            transform2.gameObject.AddComponent<MeshRenderer>().sharedMaterial = sharedMaterial2;
            transform2.gameObject.AddComponent<MeshFilter>().sharedMesh = sharedMesh;
            theRig.AddClone(i, transform, theKeepScale);
        }
    }

    private void CreateRasterGraphicsClonesForRig(TTSceneGraphCloneRig theRig, Transform theRasterGraphicsColorsReal, Transform theRasterGraphicsColorsGrayscale, Vector2 theOffset)
    {
        Material materialReal = theRasterGraphicsColorsReal.GetComponent<MeshRenderer>().sharedMaterial;
        Material materialGrayscale = theRasterGraphicsColorsGrayscale.GetComponent<MeshRenderer>().sharedMaterial;
        for (int i = 0; i < 3; i++)
        {
            Transform cloneReal = UnityEngine.Object.Instantiate(theRasterGraphicsColorsReal);
            Transform cloneGrayscale = UnityEngine.Object.Instantiate(theRasterGraphicsColorsGrayscale);
            cloneReal.GetComponent<MeshRenderer>().sharedMaterial = materialReal;
            cloneGrayscale.GetComponent<MeshRenderer>().sharedMaterial = materialGrayscale;
            theRig.AddRasterGraphicsColorsReal(i, cloneReal);
            theRig.AddRasterGraphicsColorsGrayscale(i, cloneGrayscale);
        }

        theRig.SetRasterGraphicsOffset(theOffset);
    }

    public void MoveRigToNirvana(TTSceneGraphLayer theLayer, bool theMoveToNirvana)
    {
        TTSceneGraphCloneRig cloneRig = theLayer.GetCloneRig();
        if (theMoveToNirvana)
        {
            cloneRig.gameObject.SetActive(value: false);
            cloneRig.gameObject.transform.parent = itsNirvana;
            CreateCloneRigBaked(theLayer);
            TTSceneGraphCloneRig cloneRigBaked = theLayer.GetCloneRigBaked();
            foreach (TTSceneGraphImage image in theLayer.GetImages())
            {
                CreateClonesForRig(cloneRigBaked, image.GetTransform(), theKeepScale: true);
            }

            foreach (TTSceneGraphMesh mesh in theLayer.GetMeshes().Values)
            {
                CreateClonesForRig(cloneRigBaked, mesh.GetTransform(), theKeepScale: false);
            }

            theLayer.CheckIfUseRasterGraphics();
        }
        else
        {
            TTSceneGraphCloneRig cloneRigBaked = theLayer.GetCloneRigBaked();
            UnityEngine.Object.Destroy(cloneRigBaked.gameObject);
            theLayer.SetCloneRigBaked(null);
            cloneRig.gameObject.transform.parent = transform;
            cloneRig.gameObject.SetActive(value: true);
        }

        AdaptRigTransformToLayerTransform(theLayer);
    }

    private void UpdateCloneRigBaked()
    {
    }
}

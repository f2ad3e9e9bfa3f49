/*
 * Builds and swaps the clone rigs attached to scene graph layers. CreateCloneRig gives a layer a
 * live rig placed on the layer's transform. MoveRigToNirvana switches a layer between that live
 * rig and a baked rig: the live rig is parked, inactive, under a holder object created in Start,
 * and the baked rig is filled with three mesh clones per image and per mesh. Both rig kinds are
 * children of this component, and Start must run before any rig is created, since it supplies the
 * holder and the universe passed to each rig's Init.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TTSceneGraphCloneManager : DORRATECObject
{
    /// <summary>
    /// Holder for live rigs that have been switched out; rigs parked here are also deactivated.
    /// </summary>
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
        // A rig reference that is null, or whose object was destroyed, converts to false, so this
        // returns early only when the layer already has a usable rig and leaves that rig
        // unchanged.
        if (theLayer.GetCloneRig())
        {
            return;
        }

        GameObject rigObject = new GameObject("clones_" + theLayer.GetName());
        rigObject.transform.parent = transform;
        rigObject.transform.localPosition = Vector3.zero;
        rigObject.transform.localRotation = Quaternion.identity;
        rigObject.transform.localScale = Vector3.one;
        TTSceneGraphCloneRig cloneRig = rigObject.AddComponent<TTSceneGraphCloneRig>();
        cloneRig.Init(itsUniverse);
        theLayer.SetCloneRig(cloneRig);
        // The live rig is placed once at creation; the baked rig below is not placed here and is
        // only positioned by AdaptRigTransformToLayerTransform.
        cloneRig.SetPosition(theLayer.GetTransform().position, theLayer.GetBoundsCenter());
        cloneRig.SetRotationAndScale(theLayer.GetTransform().rotation, theLayer.GetTransform().lossyScale);
    }

    public void CreateCloneRigBaked(TTSceneGraphLayer theLayer)
    {
        if (theLayer.GetCloneRigBaked())
        {
            return;
        }

        GameObject rigObject = new GameObject("clones_baked_" + theLayer.GetName());
        rigObject.transform.parent = transform;
        rigObject.transform.localPosition = Vector3.zero;
        rigObject.transform.localRotation = Quaternion.identity;
        rigObject.transform.localScale = Vector3.one;
        TTSceneGraphCloneRig cloneRigBaked = rigObject.AddComponent<TTSceneGraphCloneRig>();
        cloneRigBaked.Init(itsUniverse);
        theLayer.SetCloneRigBaked(cloneRigBaked);
    }

    public static void AdaptRigTransformToLayerTransform(TTSceneGraphLayer theLayer)
    {
        // Places whichever rig the layer currently shows, preferring the baked one, on the world
        // transform and bounds centre of the animations node; at least one rig must exist,
        // otherwise the SetPosition call throws.
        TTSceneGraphAnimations nodeAnimations = theLayer.GetNodeAnimations();
        Transform animationsTransform = nodeAnimations.GetTransform();
        Vector3 boundsCenter = nodeAnimations.GetBoundsCenter();
        TTSceneGraphCloneRig cloneRig = theLayer.GetCloneRigBaked();
        if (cloneRig == null)
        {
            cloneRig = theLayer.GetCloneRig();
        }

        cloneRig.SetPosition(animationsTransform.position, boundsCenter);
        cloneRig.SetRotationAndScale(animationsTransform.rotation, animationsTransform.lossyScale);
    }

    private void CreateClonesForRig(TTSceneGraphCloneRig theRig, Transform theTransform, bool theKeepScale)
    {
        // The source needs a child 0 with MeshRenderer and MeshFilter and a child 1 with a
        // MeshRenderer; the mesh of child 0 is shared by both the normal and the desaturated
        // clone.
        Material sharedMaterial = theTransform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial;
        Material sharedMaterialDesaturated = theTransform.GetChild(1).GetComponent<MeshRenderer>().sharedMaterial;
        Mesh sharedMesh = theTransform.GetChild(0).GetComponent<MeshFilter>().sharedMesh;
        // Three clones are handed to the rig as indices 0, 1 and 2, and each carries the source
        // node's ID so it maps back to that node.
        for (int i = 0; i < 3; i++)
        {
            Transform clone = new GameObject("mesh").transform;
            clone.gameObject.layer = TTSceneGraphLayerManager.itsRenderLayerClonesPaint;
            clone.gameObject.AddComponent<TTSceneGraphNodeComponent>().SetID(theTransform.GetComponent<TTSceneGraphNodeComponent>().GetID());
            clone.gameObject.AddComponent<MeshRenderer>().sharedMaterial = sharedMaterial;
            clone.gameObject.AddComponent<MeshFilter>().sharedMesh = sharedMesh;
            Transform cloneDesaturated = new GameObject("mesh_desaturated").transform;
            cloneDesaturated.SetParent(clone);
            // The desaturated child sits on a different render layer than its parent, so cameras
            // that filter by layer see only one of the two.
            cloneDesaturated.gameObject.layer = TTSceneGraphLayerManager.itsRenderLayerClonesAnimation;
            cloneDesaturated.localPosition = Vector3.zero;
            cloneDesaturated.localRotation = Quaternion.identity;
            cloneDesaturated.localScale = theTransform.localScale;
            cloneDesaturated.gameObject.AddComponent<MeshRenderer>().sharedMaterial = sharedMaterialDesaturated;
            cloneDesaturated.gameObject.AddComponent<MeshFilter>().sharedMesh = sharedMesh;
            theRig.AddClone(i, clone, theKeepScale);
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

        // The offset is set once for the rig, after all three real and grayscale pairs have been
        // added.
        theRig.SetRasterGraphicsOffset(theOffset);
    }

    public void MoveRigToNirvana(TTSceneGraphLayer theLayer, bool theMoveToNirvana)
    {
        TTSceneGraphCloneRig cloneRig = theLayer.GetCloneRig();
        if (theMoveToNirvana)
        {
            // Switching to baked: the live rig is hidden and parked, then the baked rig is created
            // if missing and filled, with images keeping scale and meshes not.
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
            // Destroy is deferred to the end of the frame, but clearing the reference at once lets
            // CreateCloneRigBaked build a fresh rig next time and makes the final call below place
            // the live rig; a baked rig must exist.
            UnityEngine.Object.Destroy(cloneRigBaked.gameObject);
            theLayer.SetCloneRigBaked(null);
            cloneRig.gameObject.transform.parent = transform;
            cloneRig.gameObject.SetActive(value: true);
        }

        // Runs in both directions, so whichever rig is now in use is aligned with the animations
        // node.
        AdaptRigTransformToLayerTransform(theLayer);
    }

    private void UpdateCloneRigBaked()
    {
    }
}

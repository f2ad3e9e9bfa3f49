/*
 * Turns image file bytes into an image node inside a layer. CreateImage decodes the bytes into a
 * copy of a template texture, builds the image with the background material and hangs it under the
 * layer's animations node. It then updates the layer's bounds and, except while loading, the
 * layer's snapshot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TTSceneGraphImageManager : DORRATECObject
{
    public Material itsMaterialBackground;

    public Texture2D itsPhotoTexture;

    private TTSceneGraph itsSceneGraph;

    private TTUniverse itsUniverse;

    private TTSnapshotManager itsSnapShotManager;

    private void Start()
    {
        itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
        itsUniverse = DORRATECAccessor.GetObject<TTUniverse>();
        itsSnapShotManager = DORRATECAccessor.GetObject<TTSnapshotManager>();
    }

    private void OnDrawGizmos()
    {
        if (Application.isPlaying && itsSceneGraph)
        {
            foreach (TTSceneGraphImage image in itsSceneGraph.GetSceneGraphImages().Values)
            {
                image.DrawGizmos();
            }
        }
    }

    public void CreateImage(Guid theImageID, Guid theLayerID, byte[] theFileContent, bool theIsLoadCommand)
    {
        int renderLayerPaint = TTSceneGraphLayerManager.itsRenderLayerPaint;
        // While loading, both the image and its clones use the loading render layer instead of the
        // paint layers.
        if (theIsLoadCommand)
        {
            renderLayerPaint = TTSceneGraphLayerManager.itsRenderLayerLoading;
        }

        int renderLayerClonesPaint = TTSceneGraphLayerManager.itsRenderLayerClonesPaint;
        if (theIsLoadCommand)
        {
            renderLayerClonesPaint = TTSceneGraphLayerManager.itsRenderLayerLoading;
        }

        TTSceneGraphLayer sceneGraphLayer = itsSceneGraph.GetSceneGraphLayer(theLayerID);
        // Copying the template leaves it untouched; LoadImage then replaces the copy's size and
        // pixels with the decoded file.
        Texture2D texture = UnityEngine.Object.Instantiate(itsPhotoTexture);
        texture.LoadImage(theFileContent);
        TTSceneGraphImage image = new TTSceneGraphImage(theImageID, itsMaterialBackground, texture, renderLayerPaint, renderLayerClonesPaint, itsSceneGraph, itsUniverse);
        itsSceneGraph.AddSceneGraphImage(image);
        image.SetParent(sceneGraphLayer.GetNodeAnimations());
        image.SetTransformToIdentity();
        image.EnsureNegativeZScale();
        image.InitFlipped();
        image.CalculateScaling();
        sceneGraphLayer.AddImage(image);
        // Recalculated after AddImage, so the layer's bounds include the new image.
        sceneGraphLayer.CalculateBounds();
        if (!theIsLoadCommand)
        {
            itsSnapShotManager.UpdateSnapshotForNode(theLayerID);
        }
    }
}

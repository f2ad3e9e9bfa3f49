using System.Collections.Generic;

/// <summary>
/// The frame driver: calls once a frame the UpdateMethod() of every manager that no other class calls,
/// in the order input, data, network, scene, GUI, like Update() only while the object is active and enabled. TTDataStore also calls Update() to refresh at once after loading.
/// </summary>
public class TTUpdate : DORRATECObject
{
    #region PUBLIC

    // true while the frame's own Update() runs: a call from inside it (TTDataStore after loading) skips the input,
    // which would handle the same key press again (D duplicates, whose Update() would duplicate again, ...)
    private bool itsIsUpdating;

    public void Update()
    {
        bool aIsNested = itsIsUpdating;
        itsIsUpdating = true;
        try
        {
            UpdateAll(aIsNested);
        }
        finally
        {
            itsIsUpdating = aIsNested;
        }
    }

    private void UpdateAll(bool theIsNested)
    {
        // input
        TTInputKeyboard anInputKeyboard = DORRATECAccessor.GetObject<TTInputKeyboard>();
        if (anInputKeyboard != null && anInputKeyboard.isActiveAndEnabled && !theIsNested)
        {
            anInputKeyboard.UpdateMethod();
        }
        TTInputPressure anInputPressure = DORRATECAccessor.GetObject<TTInputPressure>();
        if (anInputPressure != null && anInputPressure.isActiveAndEnabled)
        {
            anInputPressure.UpdateMethod();
        }
        List<TTKeyBoardShortcut> aShortcuts = DORRATECAccessor.GetObjects<TTKeyBoardShortcut>();
        foreach (TTKeyBoardShortcut aShortcut in aShortcuts)
        {
            aShortcut.UpdateMethod();
        }
        TTInputSimulator anInputSimulator = DORRATECAccessor.GetObject<TTInputSimulator>();
        if (anInputSimulator != null && anInputSimulator.isActiveAndEnabled)
        {
            anInputSimulator.UpdateMethod();
        }

        // data
        TTData aData = DORRATECAccessor.GetObject<TTData>();
        if (aData != null && aData.isActiveAndEnabled)
        {
            aData.UpdateMethod();
        }
        TTTimeManager aTimeManager = DORRATECAccessor.GetObject<TTTimeManager>();
        if (aTimeManager != null && aTimeManager.isActiveAndEnabled)
        {
            aTimeManager.UpdateMethod();
        }
        TTColorPicker aColorPicker = DORRATECAccessor.GetObject<TTColorPicker>();
        if (aColorPicker != null && aColorPicker.isActiveAndEnabled)
        {
            aColorPicker.UpdateMethod();
        }
        TTDataStoreNodeDepthManager aNodeDepthManager = DORRATECAccessor.GetObject<TTDataStoreNodeDepthManager>();
        if (aNodeDepthManager != null && aNodeDepthManager.isActiveAndEnabled)
        {
            aNodeDepthManager.UpdateMethod();
        }

        // network
        TTNetworkServer aNetworkServer = DORRATECAccessor.GetObject<TTNetworkServer>();
        if (aNetworkServer != null && aNetworkServer.isActiveAndEnabled)
        {
            aNetworkServer.UpdateMethod();
        }
        TTNetworkClient aNetworkClient = DORRATECAccessor.GetObject<TTNetworkClient>();
        if (aNetworkClient != null && aNetworkClient.isActiveAndEnabled)
        {
            aNetworkClient.UpdateMethod();
        }
        TTNetworkClientHandshakeSender aHandshakeSender = DORRATECAccessor.GetObject<TTNetworkClientHandshakeSender>();
        if (aHandshakeSender != null && aHandshakeSender.isActiveAndEnabled)
        {
            aHandshakeSender.UpdateMethod();
        }

        // scene
        TTSceneGraph aSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
        if (aSceneGraph != null && aSceneGraph.isActiveAndEnabled)
        {
            aSceneGraph.UpdateMethod();
        }
        TTSceneGraphAnimationManager anAnimationManager = DORRATECAccessor.GetObject<TTSceneGraphAnimationManager>();
        if (anAnimationManager != null && anAnimationManager.isActiveAndEnabled)
        {
            anAnimationManager.UpdateMethod();
        }
        TTSceneGraphViewportManager aViewportManager = DORRATECAccessor.GetObject<TTSceneGraphViewportManager>();
        if (aViewportManager != null && aViewportManager.isActiveAndEnabled)
        {
            aViewportManager.UpdateMethod();
        }
        TTSceneGraphCameraManager aCameraManager = DORRATECAccessor.GetObject<TTSceneGraphCameraManager>();
        if (aCameraManager != null && aCameraManager.isActiveAndEnabled)
        {
            aCameraManager.UpdateMethod();
        }
        TTCameraManager aCameraManagerMain = DORRATECAccessor.GetObject<TTCameraManager>();
        if (aCameraManagerMain != null && aCameraManagerMain.GetCameraGraphics() != null && aCameraManagerMain.GetCameraGraphics().isActiveAndEnabled)
        {
            // zoom follows its target, the camera stays inside the world
            aCameraManagerMain.GetCameraGraphics().UpdateMethod();
        }
        TTDisplayManager aDisplayManager = DORRATECAccessor.GetObject<TTDisplayManager>();
        if (aDisplayManager != null && aDisplayManager.isActiveAndEnabled)
        {
            aDisplayManager.UpdateMethod();
        }

        // GUI
        TTGUI aGUI = DORRATECAccessor.GetObject<TTGUI>();
        if (aGUI != null && aGUI.isActiveAndEnabled)
        {
            aGUI.UpdateMethod();
        }
        TTGuiMessageSystem aMessageSystem = DORRATECAccessor.GetObject<TTGuiMessageSystem>();
        if (aMessageSystem != null && aMessageSystem.isActiveAndEnabled)
        {
            aMessageSystem.UpdateMethod();
        }
        TTGuiWorkspaceSelection aWorkspaceSelection = DORRATECAccessor.GetObject<TTGuiWorkspaceSelection>();
        if (aWorkspaceSelection != null && aWorkspaceSelection.isActiveAndEnabled)
        {
            aWorkspaceSelection.UpdateMethod();
        }
        TTGuiWorkspaceCrosshair aWorkspaceCrosshair = DORRATECAccessor.GetObject<TTGuiWorkspaceCrosshair>();
        if (aWorkspaceCrosshair != null && aWorkspaceCrosshair.isActiveAndEnabled)
        {
            aWorkspaceCrosshair.UpdateMethod();
        }
        TTGuiBrushometer aBrushometer = DORRATECAccessor.GetObject<TTGuiBrushometer>();
        if (aBrushometer != null && aBrushometer.isActiveAndEnabled)
        {
            aBrushometer.UpdateMethod();
        }
        TTGuiInspectorAnimations anInspectorAnimations = DORRATECAccessor.GetObject<TTGuiInspectorAnimations>();
        if (anInspectorAnimations != null && anInspectorAnimations.isActiveAndEnabled)
        {
            anInspectorAnimations.UpdateMethod();
        }
        TTGuiLayerArea aLayerArea = DORRATECAccessor.GetObject<TTGuiLayerArea>();
        if (aLayerArea != null && aLayerArea.isActiveAndEnabled)
        {
            aLayerArea.UpdateMethod();
        }
    }

    #endregion
}

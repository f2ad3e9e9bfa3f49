using System;
using UnityEngine;

/// <summary>
/// The frame driver: calls once a frame the UpdateMethod() of every manager that no other class calls,
/// in the order input, data, network, scene, GUI, like Update() only while the object is active and enabled. TTDataStore also calls Update() to refresh at once after loading.
/// </summary>
public class TTUpdate : DORRATECObject
{
    #region member
    // true while the frame's own Update() runs: a call from inside it (TTDataStore after loading) skips the input,
    // which would handle the same key press again (D duplicates, whose Update() would duplicate again, ...)
    private bool itsIsUpdating;
    #endregion

    #region monobehaviour events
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
        if (!theIsNested)
        {
            UpdateIfActive<TTInputKeyboard>(theManager => theManager.UpdateMethod());
        }
        UpdateIfActive<TTInputPressure>(theManager => theManager.UpdateMethod());
        foreach (TTKeyBoardShortcut aShortcut in DORRATECAccessor.GetObjects<TTKeyBoardShortcut>())
        {
            aShortcut.UpdateMethod();
        }
        UpdateIfActive<TTInputSimulator>(theManager => theManager.UpdateMethod());

        // data
        UpdateIfActive<TTData>(theManager => theManager.UpdateMethod());
        UpdateIfActive<TTTimeManager>(theManager => theManager.UpdateMethod());
        UpdateIfActive<TTColorPicker>(theManager => theManager.UpdateMethod());
        UpdateIfActive<TTDataStoreNodeDepthManager>(theManager => theManager.UpdateMethod());

        // network
        UpdateIfActive<TTNetworkServer>(theManager => theManager.UpdateMethod());
        UpdateIfActive<TTNetworkClient>(theManager => theManager.UpdateMethod());
        UpdateIfActive<TTNetworkClientHandshakeSender>(theManager => theManager.UpdateMethod());

        // scene
        UpdateIfActive<TTSceneGraph>(theManager => theManager.UpdateMethod());
        UpdateIfActive<TTSceneGraphAnimationManager>(theManager => theManager.UpdateMethod());
        UpdateIfActive<TTSceneGraphViewportManager>(theManager => theManager.UpdateMethod());
        UpdateIfActive<TTSceneGraphCameraManager>(theManager => theManager.UpdateMethod());
        TTCameraManager aCameraManagerMain = DORRATECAccessor.GetObject<TTCameraManager>();
        if (aCameraManagerMain != null && aCameraManagerMain.GetCameraGraphics() != null && aCameraManagerMain.GetCameraGraphics().isActiveAndEnabled)
        {
            // zoom follows its target, the camera stays inside the world
            aCameraManagerMain.GetCameraGraphics().UpdateMethod();
        }
        UpdateIfActive<TTDisplayManager>(theManager => theManager.UpdateMethod());

        // GUI
        UpdateIfActive<TTGUI>(theManager => theManager.UpdateMethod());
        UpdateIfActive<TTGuiMessageSystem>(theManager => theManager.UpdateMethod());
        UpdateIfActive<TTGuiWorkspaceSelection>(theManager => theManager.UpdateMethod());
        UpdateIfActive<TTGuiWorkspaceCrosshair>(theManager => theManager.UpdateMethod());
        UpdateIfActive<TTGuiBrushometer>(theManager => theManager.UpdateMethod());
        UpdateIfActive<TTGuiInspectorAnimations>(theManager => theManager.UpdateMethod());
        UpdateIfActive<TTGuiLayerArea>(theManager => theManager.UpdateMethod());
    }

    private static void UpdateIfActive<T>(Action<T> theUpdate) where T : Behaviour
    {
        T aManager = DORRATECAccessor.GetObject<T>();
        if (aManager != null && aManager.isActiveAndEnabled)
        {
            theUpdate(aManager);
        }
    }

    #endregion
}

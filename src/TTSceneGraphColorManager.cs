/*
 * Chooses the highlight colour of each scene graph node and keeps the background colour of cameras
 * and snapshots in step with the shared settings. Start subscribes to node, selection, locking,
 * favourite and recording events. Most of these recolour all layers, empties and viewports through
 * UpdateColorCodingColors, while per-node events recolour only that node. UpdateColorForNode
 * writes the chosen colour to the layer or to the viewport's camera and raises
 * EventNodeColorChanged. Background colours arrive from the network into the data object, and the
 * data object's event pushes them out to the three camera and snapshot managers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class TTSceneGraphColorManager : DORRATECObject
{
    public static string itsColorRed = "ff0000ff";

    public static string itsColorGreen = "00ff00ff";

    public static string itsColorUser = "ffd500ff";

    public static string itsColorOthers = "00b3ffff";

    public static string itsColorUniverse = "161616ff";

    public static Color itsColorAvailable = new Color(0.5f, 0.5f, 0.5f, 1f);

    public static Color itsColorSelected = Color.yellow;

    public static Color itsColorSelectedFavourite = new Color(0.6f, 1f, 0f, 1f);

    public static Color itsColorSelectedRecording = Color.red;

    public static Color itsColorActive = Color.white;

    public static Color itsColorLocked = new Color(0f, 0.7f, 1f, 1f);

    public static Color itsColorLockedActive = new Color(0.5f, 0.84f, 1f, 1f);

    /// <summary>
    /// Scratch value reused by HexToColorDecimal; because Color is a struct, callers receive a
    /// copy, and later calls do not change colours already returned.
    /// </summary>
    private static Color itsColorCache = default(Color);

    private TTSceneGraph itsSceneGraph;

    private TTCameraManager itsCameraManager;

    private TTSceneGraphCameraManager itsSceneGraphCameraManager;

    private TTSnapshotManager itsSnapShotManager;

    private TTData itsData;

    private TTNetworkClient itsNetworkClient;

    private TTGuiMenuManager itsMenuManager;

    private Color itsBackgroundColor = Color.black;

    public event Action<Guid, Color> EventNodeColorChanged;

    /// <summary>
    /// Reads four two-digit hex pairs as red, green, blue and alpha and stores them unscaled, from
    /// 0 to 255; the string needs at least eight characters, and non-hex text makes byte.Parse
    /// throw.
    /// </summary>
    public static Color HexToColorDecimal(string theHexString)
    {
        byte red = byte.Parse(theHexString.Substring(0, 2), NumberStyles.HexNumber);
        byte green = byte.Parse(theHexString.Substring(2, 2), NumberStyles.HexNumber);
        byte blue = byte.Parse(theHexString.Substring(4, 2), NumberStyles.HexNumber);
        byte alpha = byte.Parse(theHexString.Substring(6, 2), NumberStyles.HexNumber);
        itsColorCache.r = red;
        itsColorCache.g = green;
        itsColorCache.b = blue;
        itsColorCache.a = alpha;
        return itsColorCache;
    }

    public static Color HexToColorNormalized(string theHexString)
    {
        Color color = HexToColorDecimal(theHexString);
        // Scales the channels to Unity's 0 to 1 range; a pair of 80 becomes 128 and then about
        // 0.502.
        color /= 255f;
        return color;
    }

    private void Start()
    {
        itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
        itsSceneGraph.EventNodeCreated += HandleNodeCreated;
        // One handler serves selection, deselection, activation and deactivation, since each needs
        // only that node's colour recomputed.
        itsSceneGraph.EventNodeSelected += HandleEventNodeSelectionstateChanged;
        itsSceneGraph.EventNodeDeselected += HandleEventNodeSelectionstateChanged;
        itsSceneGraph.EventNodeActivated += HandleEventNodeSelectionstateChanged;
        itsSceneGraph.EventNodeDeactivated += HandleEventNodeSelectionstateChanged;
        itsCameraManager = DORRATECAccessor.GetObject<TTCameraManager>();
        itsSceneGraphCameraManager = DORRATECAccessor.GetObject<TTSceneGraphCameraManager>();
        itsSceneGraph.EventSelectionChanged += HandleEventSelectionChanged;
        itsSceneGraph.EventLockingChanged += HandleEventLockingChanged;
        itsSceneGraph.EventFavouriteSelectionChanged += HandleEventFavouriteSelectionChanged;
        itsSnapShotManager = DORRATECAccessor.GetObject<TTSnapshotManager>();
        itsData = DORRATECAccessor.GetObject<TTData>();
        itsData.EventRecordingAnimationStatusChanged += HandleEventRecordAnimationChanged;
        itsData.EventGuiModeChanged += HandleModeChanged;
        itsData.EventBackgroundColorChanged += HandleEventGUIDataBackgroundColorChanged;
        itsData.EventChangeFavourites += HandleEventChangeFavourites;
        itsNetworkClient = DORRATECAccessor.GetObject<TTNetworkClient>();
        itsNetworkClient.EventReceivedMessageBackgroundColor += HandleEventBackgroundColorChanged;
        itsMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();
    }

    private void HandleModeChanged(bool theVacuumLayers)
    {
        // Animation mode forces a black main camera background; any other mode re-applies the
        // stored background to all outputs.
        if (itsData.GetGuiMode() == TTData.eGuiMode.eAnimation)
        {
            itsCameraManager.SetBackgroundColor(Color.black);
        }
        else
        {
            HandleEventGUIDataBackgroundColorChanged(theFromNetwork: false);
        }
    }

    private void HandleEventNodeSelectionstateChanged(Guid aNodeID)
    {
        UpdateColorForNode(itsSceneGraph.GetSceneGraphNode(aNodeID));
    }

    private void HandleEventFavouriteSelectionChanged()
    {
        UpdateColorCodingColors();
    }

    private void HandleEventSelectionChanged(int theNumberOfSelectedNodes)
    {
        UpdateColorCodingColors();
    }

    private void HandleEventRecordAnimationChanged()
    {
        UpdateColorCodingColors();
    }

    private void HandleEventLockingChanged()
    {
        UpdateColorCodingColors();
    }

    private void HandleNodeCreated(Guid theNodeID)
    {
        UpdateColorForNode(itsSceneGraph.GetSceneGraphNode(theNodeID));
    }

    public void UpdateColorCodingColors()
    {
        // Unity's bool conversion skips the work when the scene graph reference is missing or
        // destroyed, such as on a call before Start has run.
        if (itsSceneGraph)
        {
            foreach (TTSceneGraphLayer layer in itsSceneGraph.GetSceneGraphLayers().Values)
            {
                UpdateColorForNode(layer);
            }

            foreach (TTSceneGraphEmpty empty in itsSceneGraph.GetSceneGraphEmpties().Values)
            {
                UpdateColorForNode(empty);
            }

            foreach (TTSceneGraphViewport viewport in itsSceneGraph.GetSceneGraphViewports().Values)
            {
                UpdateColorForNode(viewport);
            }
        }
    }

    private void UpdateColorForNode(TTSceneGraphNode theNode)
    {
        Color color = Color.magenta;
        bool isSelected = itsSceneGraph.GetSceneGraphNodesSelected().Contains(theNode);
        bool isAvailable = !itsSceneGraph.GetNodeIsLocked(theNode);
        bool nodeIsLockedActive = itsSceneGraph.GetNodeIsLockedActive(theNode);
        // Precedence: while any nonzero recording status is set, an active node is red whatever
        // its selection. An unselected node is grey when unlocked, otherwise light or darker blue
        // depending on whether the lock is active. A selected node is yellow, turns yellow-green
        // if it is a favourite that is favourite-selected or a root, and turns white if it is also
        // active, which overrides the favourite tint.
        if (itsData.GetRecordingAnimationStatus() != 0 && itsSceneGraph.GetSceneGraphNodesActive().Contains(theNode))
        {
            color = itsColorSelectedRecording;
        }
        else if (!isSelected)
        {
            if (isAvailable)
            {
                color = itsColorAvailable;
            }
            else if (nodeIsLockedActive)
            {
                color = itsColorLockedActive;
            }
            else
            {
                color = itsColorLocked;
            }
        }
        else
        {
            color = itsColorSelected;
            if (theNode.GetIsFavourite() && (itsSceneGraph.GetIsFavouriteSelected(theNode) || theNode.GetIsRootNode()))
            {
                color = itsColorSelectedFavourite;
            }

            if (itsSceneGraph.GetSceneGraphNodesActive().Contains(theNode))
            {
                color = itsColorActive;
            }
        }

        // Viewports colour their camera and layers colour themselves; other node kinds, such as
        // empties, reach listeners only through the event below.
        if (theNode is TTSceneGraphViewport)
        {
            TTSceneGraphViewport viewport = theNode as TTSceneGraphViewport;
            itsSceneGraph.GetSceneGraphCamera(viewport.GetCameraID()).SetColor(color);
        }
        else if (theNode is TTSceneGraphLayer)
        {
            TTSceneGraphLayer layer = theNode as TTSceneGraphLayer;
            layer.SetColor(color);
        }

        if (this.EventNodeColorChanged != null)
        {
            this.EventNodeColorChanged(theNode.GetID(), color);
        }
    }

    private void HandleEventGUIDataBackgroundColorChanged(bool theFromNetwork)
    {
        SetBackgroundColor(DORRATECUtility.HSL_to_RGB(itsData.GetBackgroundColorHSLA(true)));
        // A network change in animation mode sets the main camera back to black, unless the
        // background menu is open, in which case the new colour stays visible.
        if (theFromNetwork && itsData.GetGuiMode() == TTData.eGuiMode.eAnimation && !itsMenuManager.GetIsBackgroundMenuOpened())
        {
            itsCameraManager.SetBackgroundColor(Color.black);
        }
    }

    private void HandleEventBackgroundColorChanged(TTNetworkMessageColor theMessageColor)
    {
        // Only stores the received colour in the shared data; no camera is changed directly here.
        itsData.SetBackgroundColorHSLA(theMessageColor.GetColor(), true);
    }

    private void SetBackgroundColor(Color theColor)
    {
        // Kept so GetBackgroundColor returns the last colour pushed out, even while animation mode
        // shows black on the main camera.
        itsBackgroundColor = theColor;
        itsCameraManager.SetBackgroundColor(itsBackgroundColor);
        itsSnapShotManager.SetBackgroundColor(itsBackgroundColor);
        itsSceneGraphCameraManager.SetBackgroundColor(itsBackgroundColor);
    }

    private void HandleEventChangeFavourites()
    {
        UpdateColorCodingColors();
    }

    public Color GetBackgroundColor()
    {
        return itsBackgroundColor;
    }
}

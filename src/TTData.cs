/*
 * Holds the drawing app's shared UI state: the GUI mode, tool flags, brush and background colours,
 * the selected layer and the client rect. It also works as a hub: callers change a value through a
 * Set or action method, and that method invokes the matching public Action delegate for every
 * subscriber. Each Start/End pair writes its bool before invoking its delegate, so listeners
 * already see the new value through the getters. Several methods store nothing and only pass a
 * node Guid or value on. A dispatcher created in Start takes work keyed by Guid, and UpdateMethod
 * asks it to process one command per call.
 */
using System;
using DORRATEC.Threading;
using UnityEngine;
using UnityEngine.EventSystems;

    /// <summary>
    /// Data container for the whole project
    /// </summary>
    public class TTData : DORRATECObject
    {

        #region Events
        #region Actions
        #region GUI
        /// <summary>
        /// The events are plain public delegate fields, not C# events, so any holder can invoke
        /// them, and assigning with = rather than += replaces every earlier subscriber. This one
        /// fires at the start of every SetGuiMode call, before the mode fields change, even when
        /// the mode stays the same.
        /// </summary>
        public Action EventGuiModeChange;
        public Action<bool> EventGuiModeChanged;

        /// <summary>
        /// Carries the theFromNetwork flag of SetBackgroundColorHSLA, so listeners can tell a
        /// colour change that came from the network from a local one.
        /// </summary>
        public Action<bool> EventBackgroundColorChanged;

        /// <summary>
        /// Raised when the client rect has been changed.
        /// </summary>
        public Action EventClientRectChanged;

        public Action EventClientRectActionButtonChanged;
        #endregion

        #region ActiveInWorkspace
        /// <summary>
        /// If mouse or pen is over the drawing area and is enabled to draw
        /// </summary>
        public Action EventPointersStartActInWorkspace;

        /// <summary>
        /// Stop pointer over the drawing area and is enabled to draw.
        /// </summary>
        public Action EventPointersStopActInWorkspace;
        #endregion

        #region Zoom
        public Action EventZoomStart;
        /// <summary>
        /// Receives, unchanged, the PointerEventData that was passed to SetZoomEnd.
        /// </summary>
        public Action<PointerEventData> EventZoomEnd;
        #endregion

        #region Select
        public Action EventSelectStart;
        public Action EventSelectEnd;
        #endregion

        #region Zoom Buttons
        public Action EventZoomTap;
        public Action EventZoomIn;
        public Action EventZoomOut;
        #endregion

        #region Eraser
        public Action EventEraserStart;
        public Action EventEraserEnd;
        #endregion

        #region Aiming
        public Action EventAimingStart;
        public Action EventAimingEnd;
        #endregion

        #region Animation
        /// <summary>
        /// These and the animation-controller events carry the node Guid given to their Set or
        /// Delete methods; this class keeps no animation state for them.
        /// </summary>
        public Action<Guid> EventAnimationPause;
        public Action<Guid> EventAnimationContinue;
        public Action<Guid> EventAnimationDelete;
        #endregion

        #region AnimationController
        public Action<Guid> EventAnimationManualControlEnable;
        public Action<Guid> EventAnimationManualControlDisable;
        #endregion

        #region ColorPicking
        /// <summary>
        /// Event for Start of EyeDropping
        /// </summary>
        public Action EventColorPickingStart;
        public Action EventColorPickingEnd;
        #endregion

        #region Recording
        /// <summary>
        /// Raised without arguments by SetRecordingAnimationStatus; EventRecordingStart and
        /// EventRecordingStop belong to the separate itsRecording flag.
        /// </summary>
        public Action EventRecordingAnimationStatusChanged;
        public Action EventRecordingStart;
        public Action EventRecordingStop;
        #endregion

        #region Syphon
        public Action EventSyphonStart;
        public Action EventSyphonStop;
        #endregion

        #region Rewind
        public Action EventRewindStart;
        public Action EventRewindEnd;
        #endregion

        #region Delete Element
        public Action EventNodeDelete;
        public Action EventFinishDeletingNode;
        #endregion

        #region EditProperties
        public Action<bool> EventNodeEdit;
        #endregion

        #region Layer
        public Action EventNewLayer;
        #endregion

        #region Layer
        public Action EventNodeFlip;
        #endregion

        #region Layer
        public Action EventNodeScaleUp;
        #endregion

        #region Layer
        public Action EventNodeScaleDown;
        #endregion

        #region Layer
        public Action EventDuplicateLayer;
        #endregion

        #region Layer
        public Action EventSaveNode;
        #endregion

        #region Fullscreen
        public Action<bool> EventFullScreenStart;
        public Action EventFullScreenEnd;
        #endregion

        #region Boxselecion
        public Action EventBoxSelectStart;
        public Action EventBoxSelectEnd;
        #endregion

        #region PictureLibrary
        public Action EventOpenPictureLibrary;
        #endregion

        #region CameraRead
        public Action EventActivateCamera;
        public Action EventCaptureScreenshot;
        #endregion

        #region Grouping
        public Action EventGroupSelectedLayers;
        public Action EventUnGroupSelectedLayers;
        #endregion

        #region Brush
        public Action EventBrushChange;
        public Action EventBrushColorChanged;
        #endregion

        #region Pattern
        public Action EventChangeFavourites;
        public Action EventChangeDeckItems;
        #endregion

        #region Node
        /// <summary>
        /// SetNodeAlpha always passes true as the third argument; the other node events carry only
        /// the Guid and the value.
        /// </summary>
        public Action<Guid, float, bool> EventNodeAlphaChanged;
        public Action<Guid, float> EventNodeAnimationSpeedChanged;
        public Action<Guid, float> EventNodeAnimationOffsetChanged;
        public Action<Guid, float> EventNodeLinearAnimationStrengthChanged;
        #endregion

        #region Line
        public Action EventFinishLine;
        #endregion

        #endregion
        #endregion


        #region Enums
        /// <summary>
        /// The values are not contiguous (0, 10, 12, 13), so they cannot be used as indexes; a mode
        /// field that was never set holds 0, which is eStarting.
        /// </summary>
        public enum eGuiMode
        {
            eStarting = 0,
            ePaint = 10,
            eFullScreen = 12,
            eAnimation = 13
        } ;

        /// <summary>
        /// itsBrush is never initialised and so starts at eNone (0).
        /// </summary>
        public enum eBrush
        {
            eNone = 0,
            eLine = 1,
            ePoint = 2,
            eEraser = 3
        };

        /// <summary>
        /// GetRecordingAnimationStatus returns eNone until SetRecordingAnimationStatus is first
        /// called.
        /// </summary>
        public enum eRecordingAnimationStatus
        {
            eNone = 0,
            eRecording = 1,
            eRecordingLinear = 2
        };
        #endregion


        /// <summary>
        /// Current GUI Mode (eg. paint or animation)
        /// </summary>
        private eGuiMode itsGuiModeCurrent;

        /// <summary>
        /// Last GUI Mode (eg. paint or animation)
        /// </summary>
        private eGuiMode itsGuiModeLast;

        /// <summary>
        /// If mouse or pen is over the drawing area and is enabled to draw
        /// </summary>
        private bool itsPointersActiveInWorkspace;

        /// <summary>
        /// These flags are written only by their Start/End or Set methods and read by their
        /// getters. Nothing checks that Start and End alternate, so two Starts in a row leave the
        /// flag true and raise the start event twice.
        /// </summary>
        private bool itsZoomActive;

        private bool itsSelectActive;

        private bool itsEraserActive;

        private bool itsAimingActive;

        private bool itsColorPickingActive;

        private eRecordingAnimationStatus itsRecordingAnimationStatus;

        private bool itsRecording;

        private bool itsSyphonRunning;

        private bool itsRewindActive;

        private bool itsFullScreenActive;

        private bool itsLoadingScreenIsOpened;

        private eBrush itsBrush;

        private float itsBrushSize;

        /// <summary>
        /// Returned unchanged by GetAAMinBrush and GetAAMaxBrush; this class never checks that min
        /// &lt;= max and does not use either value itself.
        /// </summary>
        public float itsAAMinBrush = 1.0f;

        public float itsAAMaxBrush = 1.0f;
        
        /// <summary>
        /// The getters treat the r channel as hue and can reduce it modulo 1, so a stored hue may
        /// be 1 or more until it is read that way.
        /// </summary>
        private Color itsBrushColorHSLA = Color.white;

        /// <summary>
        /// The white initialiser only lasts until the awake override, which replaces it.
        /// </summary>
        private Color itsBackgroundColorHSLA = Color.white;

        /// <summary>
        /// Marks "no layer selected". It is a random Guid made once when the type is initialised,
        /// not Guid.Empty, so it differs on every run and only means something within the same
        /// process. NodeEdit compares against it.
        /// </summary>
        public static Guid itsCurrentLayerIDNULL = Guid.NewGuid();
        /// <summary>
        /// Starts at the sentinel, so no layer counts as selected until SetCurrentLayerID is
        /// called.
        /// </summary>
        private Guid itsCurrentLayerID = itsCurrentLayerIDNULL;

        private bool itsCurrentLayerAnimationState;

        /// <summary>
        /// GetBrushSize multiplies the stored size by this value; GetBrushSizeNormalized returns
        /// the stored size without it.
        /// </summary>
        public float itsBrushSizeMultiplicator = 1.0f;

        /// <summary>
        /// Only exposed through GetBrushSizeMin; SetBrushSize does not clamp to it.
        /// </summary>
        private float itsMinBrushSize = 0.02f;

        private Rect itsClientRect;

        /// <summary>
        /// Assigned in Start and null before then. Dispatch and ClearDispatch use it without a null
        /// check, so they need Start to have run; UpdateMethod skips it while it is null.
        /// </summary>
        private Dispatcher itsDispatcher;

        /// <summary>
        /// Counts UpdateMethod calls and is reset to 0 each time it reaches 1.
        /// </summary>
        private int itsDispatchFrameCounter;


        /// <summary>
        /// Runs the base awake logic first. It then replaces the white initialiser with black
        /// converted by RGB_to_HSL, so the stored background uses the same layout the getters
        /// expect.
        /// </summary>
        protected override void DORRATECAwake()
        {
            base.DORRATECAwake();
            itsBackgroundColorHSLA = DORRATECUtility.RGB_to_HSL(Color.black);
        }

        private void Start()
        {
            itsDispatcher = new Dispatcher();
        }


        #region Pointer

        /// <summary>
        /// Sets whether or not the pointers are currently over the workspace.
        /// </summary>
        /// <param name="theActive">Whether or not the pointers are over the workspace.</param>
        public void SetPointersActiveInWorkspace(bool theActive)
        {
            // The flag is stored before the event fires, so listeners reading
            // GetArePointersActiveInWorkspace see the new value. The start or stop event fires on
            // every call, even when the flag did not change.
            this.itsPointersActiveInWorkspace = theActive;

            if (this.itsPointersActiveInWorkspace)
            {
                if (this.EventPointersStartActInWorkspace != null)
                {
                    this.EventPointersStartActInWorkspace();
                }
            }
            else
            {
                if (this.EventPointersStopActInWorkspace != null)
                {
                    this.EventPointersStopActInWorkspace();
                }
            }
        }

        /// <summary>
        /// Whether or not pointers are currently over the workspace.
        /// </summary>
        /// <returns>if pointers are currently over the workspace.</returns>
        public bool GetArePointersActiveInWorkspace()
        {
            return this.itsPointersActiveInWorkspace;
        }

        #endregion

        #region Brush

        public float GetAAMinBrush()
        {
            return itsAAMinBrush;
        }

        public float GetAAMaxBrush()
        {
            return itsAAMaxBrush;
        }

        #endregion

        #region GUI

        /// <summary>
        /// Used to change the current gui mode (Paint/Animation)
        /// </summary>
        /// <param name="theGuiMode">eg. paint or animation</param>
        public void SetGuiMode(eGuiMode theGuiMode, bool theVacuumLayers = true)
        {
            // Fires before the fields change, so listeners here still get the old mode from
            // GetGuiMode.
            if (this.EventGuiModeChange != null)
            {
                this.EventGuiModeChange();
            }

            // itsGuiModeLast is overwritten on every call. From ePaint, SetGuiMode(eAnimation)
            // gives Last=ePaint and Current=eAnimation; calling SetGuiMode(eAnimation) again gives
            // Last=eAnimation and raises no changed event.
            this.itsGuiModeLast = this.itsGuiModeCurrent;
            this.itsGuiModeCurrent = theGuiMode;

            if (this.itsGuiModeLast != this.itsGuiModeCurrent)
            {
                if (this.EventGuiModeChanged != null)
                {
                    // Listeners receive theVacuumLayers, which is true when the caller leaves it
                    // out.
                    this.EventGuiModeChanged(theVacuumLayers);
                }
            }
        }

        /// <summary>
        /// Gets the current GUI Mode
        /// </summary>
        public eGuiMode GetGuiMode()
        {
            return this.itsGuiModeCurrent;
        }

        public eGuiMode GetGuiModeLast()
        {
            return this.itsGuiModeLast;
        }

        #endregion

        #region Dispatching
        /// <summary>
        /// Hands the Guid and action to the dispatcher. Processing happens later, when UpdateMethod
        /// calls ProcessOneCommand once per call.
        /// </summary>
        public void Dispatch(Guid theID, Action theAction)
        {
            itsDispatcher.Dispatch(theID, theAction);
        }

        /// <summary>
        /// Passes the Guid to the dispatcher's ClearDispatch and, like Dispatch, needs Start to
        /// have run.
        /// </summary>
        public void ClearDispatch(Guid theID)
        {
            itsDispatcher.ClearDispatch(theID);
        }
        #endregion

        #region Layer
        /// <summary>
        /// Sets the current Layer ID
        /// </summary>
        /// <param name="theLayerID">Selected Layer ID.</param>
        public void SetCurrentLayerID(Guid theLayerID)
        {
            // Stored without validation or event; setting itsCurrentLayerIDNULL makes NodeEdit do
            // nothing.
            this.itsCurrentLayerID = theLayerID;
        }

        /// <summary>
        /// Gets the current Layer ID
        /// </summary>
        /// <returns>Selected Layer ID.</returns>
        public Guid GetCurrentLayerID()
        {
            return this.itsCurrentLayerID;
        }

        /// <summary>
        /// Sets the Current Layer State (eg. if its playing or stop)
        /// </summary>
        /// <param name="theAnimationState"></param>
        public void SetCurrentLayerAnimationState(bool theAnimationState)
        {
            // Only stored and no event is raised, so other code has to read
            // GetCurrentLayerAnimationState.
            this.itsCurrentLayerAnimationState = theAnimationState;
        }

        /// <summary>
        /// Get the Current Layer State
        /// </summary>
        /// <returns></returns>
		public bool GetCurrentLayerAnimationState()
        {
            return this.itsCurrentLayerAnimationState;
        }
        #endregion

        #region ClientRect

        /// <summary>
        /// Sets the client rect and notifies listeners
        /// </summary>
        /// <param name="theClientRect">The new client rect</param>
        public void SetClientRect(Rect theClientRect)
        {
            // Stores the rect and raises EventClientRectChanged on every call, without comparing
            // to the old value; GetClientRect further down returns it.
            this.itsClientRect = theClientRect;

            if (this.EventClientRectChanged != null)
            {
                this.EventClientRectChanged();
            }
        }
        #endregion

        #region Zoom

        public void SetZoomStart()
        {
            this.itsZoomActive = true;
            if (EventZoomStart != null)
            {
                EventZoomStart();
            }
        }

        public void SetZoomEnd(PointerEventData theData)
        {
            this.itsZoomActive = false;
            if (EventZoomEnd != null)
            {
                EventZoomEnd(theData);
            }
        }

        /// <summary>
        /// Changes no state and only passes the tap on to listeners.
        /// </summary>
        public void ZoomTap()
        {
            if (EventZoomTap != null)
            {
                EventZoomTap();
            }
        }
        #endregion

        #region Select
        public void SetSelectStart()
        {
            this.itsSelectActive = true;
            if (EventSelectStart != null)
            {
                EventSelectStart();
            }
        }

        public void SetSelectEnd()
        {
            this.itsSelectActive = false;
            if (EventSelectEnd != null)
            {
                EventSelectEnd();
            }
        }

        public bool GetSelectActive()
        {
            return this.itsSelectActive;
        }

        public bool GetZoomActive()
        {
            return this.itsZoomActive;
        }
        #endregion

        #region Eraser

        /// <summary>
        /// Called if Eraser Mode is activated
        /// </summary>
        public void SetEraserStart()
        {
            this.itsEraserActive = true;
            if (this.EventEraserStart != null)
            {
                this.EventEraserStart();
            }
        }

        public void SetEraserEnd()
        {
            this.itsEraserActive = false;
            if (this.EventEraserEnd != null)
            {
                this.EventEraserEnd();
            }
        }

        public bool GetEraserActive()
        {
            return this.itsEraserActive;
        }
        #endregion

        #region Aiming
        public void SetAimingStart()
        {
            this.itsAimingActive = true;
            if (this.EventAimingStart != null)
            {
                this.EventAimingStart();
            }
        }

        public void SetAimingEnd()
        {
            this.itsAimingActive = false;
            if (this.EventAimingEnd != null)
            {
                this.EventAimingEnd();
            }
        }

        public bool GetAimingActive()
        {
            return this.itsAimingActive;
        }
        #endregion

        #region AnimationController
        /// <summary>
        /// Stores nothing: the node Guid goes straight to listeners. The same holds for the pause,
        /// continue and delete methods below.
        /// </summary>
        public void SetAnimationManualControlEnable(Guid theNodeID)
        {
            if (this.EventAnimationManualControlEnable != null)
            {
                this.EventAnimationManualControlEnable(theNodeID);
            }
        }

        public void SetAnimationManualControlDisable(Guid theNodeID)
        {
            if (this.EventAnimationManualControlDisable != null)
            {
                this.EventAnimationManualControlDisable(theNodeID);
            }
        }
        #endregion

        #region Animation
        public void SetAnimationPause(Guid theNodeID)
        {
            if (this.EventAnimationPause != null)
            {
                this.EventAnimationPause(theNodeID);
            }
        }

        public void SetAnimationContinue(Guid theNodeID)
        {
            if (this.EventAnimationContinue != null)
            {
                this.EventAnimationContinue(theNodeID);
            }
        }

        public void DeleteAnimation(Guid theNodeID)
        {
            if (this.EventAnimationDelete != null)
            {
                this.EventAnimationDelete(theNodeID);
            }
        }
        #endregion

        #region ColorPicking
        public void SetColorPickingStart()
        {
            this.itsColorPickingActive = true;
            if (this.EventColorPickingStart != null)
            {
                this.EventColorPickingStart();
            }
        }

        public void SetColorPickingEnd()
        {
            this.itsColorPickingActive = false;
            if (this.EventColorPickingEnd != null)
            {
                this.EventColorPickingEnd();
            }
        }

        public bool GetColorPickingActive()
        {
            return this.itsColorPickingActive;
        }
        #endregion

        #region Recording

        [DORRATECEventExpose]
        public void SetRecordingAnimationStatus(eRecordingAnimationStatus theRecordingStatus)
        {
            // The status is stored before the no-argument event fires, so listeners read it
            // through GetRecordingAnimationStatus. The event fires even when the status is
            // unchanged.
            this.itsRecordingAnimationStatus = theRecordingStatus;

            if (this.EventRecordingAnimationStatusChanged != null)
            {
                this.EventRecordingAnimationStatusChanged();
            }
        }

        public eRecordingAnimationStatus GetRecordingAnimationStatus()
        {
            return this.itsRecordingAnimationStatus;
        }

        #endregion

        #region Timelapse
        public void SetRecordingStart()
        {
            // Independent of itsRecordingAnimationStatus; changing one never changes the other.
            this.itsRecording = true;
            if (this.EventRecordingStart != null)
            {
                this.EventRecordingStart();
            }
        }

        public void SetRecordingStop()
        {
            this.itsRecording = false;
            if (this.EventRecordingStop != null)
            {
                this.EventRecordingStop();
            }
        }

        public bool GetRecording()
        {
            return this.itsRecording;
        }
        #endregion

        #region Syphon
        public void SetSyphonStart()
        {
            this.itsSyphonRunning = true;
            if (this.EventSyphonStart != null)
            {
                this.EventSyphonStart();
            }
        }

        public void SetSyphonStop()
        {
            this.itsSyphonRunning = false;
            if (this.EventSyphonStop != null)
            {
                this.EventSyphonStop();
            }
        }

        public bool GetSyphonRunning()
        {
            return this.itsSyphonRunning;
        }
        #endregion

        #region Rewind
        public void SetRewindStart()
        {
            this.itsRewindActive = true;
            if (this.EventRewindStart != null)
            {
                this.EventRewindStart();
            }
        }

        public void SetRewindEnd()
        {
            this.itsRewindActive = false;
            if (this.EventRewindEnd != null)
            {
                this.EventRewindEnd();
            }
        }

        public bool GetRewindActive()
        {
            return this.itsRewindActive;
        }
        #endregion

        public Rect GetClientRect()
        {
            return this.itsClientRect;
        }

        #region Brush

        public void SetBrush(eBrush theBrush)
        {
            // An equal value skips both the store and the event, so reselecting the current brush
            // raises nothing.
            if (this.itsBrush != theBrush)
            {
                this.itsBrush = theBrush;
                if (this.EventBrushChange != null)
                {
                    this.EventBrushChange();
                }
            }
        }

        public eBrush GetBrush()
        {
            return this.itsBrush;
        }

        public void SetBrushSize(float theBrushSize)
        {
            // Stored as given, with no event and no clamp to itsMinBrushSize.
            this.itsBrushSize = theBrushSize;
        }


        public float GetBrushSizeNormalized()
        {
            return this.itsBrushSize;
        }

        public float GetBrushSize()
        {
            // For example, a size of 0.5 with a multiplicator of 2 returns 1.0; with the default
            // multiplicator of 1 this equals GetBrushSizeNormalized.
            return this.itsBrushSize * this.itsBrushSizeMultiplicator;
        }

        public float GetBrushSizeMultiplicator()
        {
            return this.itsBrushSizeMultiplicator;
        }

        public float GetBrushSizeMin()
        {
            return this.itsMinBrushSize;
        }


        #endregion

        #region Node
        public void SetNodeAlpha(Guid theNodeID, float theAlpha)
        {
            if (this.EventNodeAlphaChanged != null)
            {
                this.EventNodeAlphaChanged(theNodeID, theAlpha, true);
            }
        }

        public void SetNodeAnimationSpeed(Guid theNodeID, float theAnimationSpeed)
        {
            if (this.EventNodeAnimationSpeedChanged != null)
            {
                this.EventNodeAnimationSpeedChanged(theNodeID, theAnimationSpeed);
            }
        }

        public void SetNodeAnimationOffset(Guid theNodeID, float theAnimationOffset)
        {
            if (this.EventNodeAnimationOffsetChanged != null)
            {
                this.EventNodeAnimationOffsetChanged(theNodeID, theAnimationOffset);
            }
        }

        public void SetNodeLinearAnimationStrength(Guid theNodeID, float theStrength)
        {
            if (this.EventNodeLinearAnimationStrengthChanged != null)
            {
                this.EventNodeLinearAnimationStrengthChanged(theNodeID, theStrength);
            }
        }
        #endregion

        public void FinishLine()
        {
            if (EventFinishLine != null)
            {
                EventFinishLine();
            }
        }

        #region Background

        /// <summary>
        /// Sets the background color
        /// </summary>
        /// <param name="theColor">new background color</param>
        /// <param name="theFromNetwork">if the event comes from network</param>
        public void SetBackgroundColorHSLA(Color theColor, bool theFromNetwork = false)
        {
            // Stored as given with no conversion, so callers must pass the colour in the same HSL
            // layout the getters use.
            this.itsBackgroundColorHSLA = theColor;

            if (this.EventBackgroundColorChanged != null)
            {
                this.EventBackgroundColorChanged(theFromNetwork);
            }
        }

        public Color GetBackgroundColorHSLA(bool theHueIsNormalized)
        {
            // Color is a struct, so the normalisation edits this local copy and the stored value
            // keeps any hue of 1 or more.
            Color aBrushColor = this.itsBackgroundColorHSLA;

            if (theHueIsNormalized)
            {
                // C# % keeps the sign of the dividend: a hue of 1.25 becomes 0.25, 1.0 becomes 0,
                // and -0.25 stays -0.25.
                aBrushColor.r = aBrushColor.r % 1.0f;
            }

            return aBrushColor;
        }

        #endregion

        #region Brush Color

        public void SetBrushColorHSLA(Color theColor)
        {
            // The event carries no colour, so listeners fetch it through GetBrushColorHSLA; it
            // fires on every call, even when the colour is unchanged.
            this.itsBrushColorHSLA = theColor;

            if (this.EventBrushColorChanged != null)
            {
                this.EventBrushColorChanged();
            }
        }
        #endregion

        #region Favourites & Deck
        public void ChangeFavourites()
        {
            if (EventChangeFavourites != null)
            {
                EventChangeFavourites();
            }
        }

        public void ChangeDeckItems()
        {
            if (EventChangeDeckItems != null)
            {
                EventChangeDeckItems();
            }
        }
        #endregion

        /// <summary>
        /// Returns the current Brush Color.
        /// </summary>
        /// <returns>The brush color.</returns>
        /// <param name="theHueIsNormalized">If set to <c>true</c> the HUE [[0..1] is normalized.</param>
        public Color GetBrushColorHSLA(bool theHueIsNormalized)
        {
            // Works like GetBackgroundColorHSLA: when asked, the copy's r channel is reduced
            // modulo 1 and the stored colour is left untouched.
            Color aBrushColor = this.itsBrushColorHSLA;

            if (theHueIsNormalized)
            {
                aBrushColor.r = aBrushColor.r % 1.0f;
            }

            return aBrushColor;
        }

        #region FullScreen
        /// <summary>
        /// Shows the fullscreen drawing area
        /// </summary>
        public void SetFullScreenStart(bool theShowCloseButton)
        {
            // The cursor is hidden before the flag and the event, so listeners already run with it
            // hidden; SetFullScreenEnd makes it visible again before its own event.
            Cursor.visible = false;
            this.itsFullScreenActive = true;
            if (this.EventFullScreenStart != null)
            {
                // theShowCloseButton is only passed to listeners; nothing here stores it.
                this.EventFullScreenStart(theShowCloseButton);
            }
        }

        public void SetFullScreenEnd()
        {
            Cursor.visible = true;
            this.itsFullScreenActive = false;
            if (this.EventFullScreenEnd != null)
            {
                this.EventFullScreenEnd();
            }
        }


        public bool GetFullScreen()
        {
            return this.itsFullScreenActive;
        }
        #endregion

        #region LoadingScreen

        public void SetLoadingScreenIsOpened(bool theIsOpened)
        {
            // Only stored; unlike the other flags, this one has no event.
            this.itsLoadingScreenIsOpened = theIsOpened;
        }

        public bool GetLoadingScreenIsOpened()
        {
            return this.itsLoadingScreenIsOpened;
        }
        #endregion

        #region Layer
        public void CreateNewLayer()
        {
            if (this.EventNewLayer != null)
            {
                this.EventNewLayer();
            }
        }

        /// <summary>
        /// Raises the node edit event if a layer is currently selected
        /// </summary>
        public void NodeEdit(bool theSaveAnimationStateOfCurrentNode)
        {
            // Both conditions must hold: a listener exists and a layer other than the sentinel is
            // selected. Otherwise the call is ignored without notice.
            if (this.EventNodeEdit != null && this.GetCurrentLayerID() != itsCurrentLayerIDNULL)
            {
                this.EventNodeEdit(theSaveAnimationStateOfCurrentNode);
            }

        }

        public void DeleteNode()
        {
            if (this.EventNodeDelete != null)
            {
                this.EventNodeDelete();
            }
        }

        /// <summary>
        /// A separate relay from DeleteNode; nothing in this class raises it after the delete
        /// event.
        /// </summary>
        public void FinishDeletingNode()
        {
            if (this.EventFinishDeletingNode != null)
            {
                this.EventFinishDeletingNode();
            }
        }

        public void FlipNode()
        {
            if (this.EventNodeFlip != null)
            {
                this.EventNodeFlip();
            }
        }

        public void DuplicateLayer()
        {
            if (this.EventDuplicateLayer != null)
            {
                this.EventDuplicateLayer();
            }
        }

        public void SaveNode()
        {
            if (this.EventSaveNode != null)
            {
                this.EventSaveNode();
            }
        }
        #endregion

        #region PictureLibrary
        public void OpenPictureLibrary()
        {
            if (this.EventOpenPictureLibrary != null)
            {
                this.EventOpenPictureLibrary();
            }
        }
        #endregion

        #region Camera
        public void ActivateCamera()
        {
            if (this.EventActivateCamera != null)
            {
                this.EventActivateCamera();
            }
        }
        #region Screenshot
        /// <summary>
        /// Only raises EventCaptureScreenshot; no capturing happens in this class.
        /// </summary>
        public void CaptureScreenshot()
        {
            if (this.EventCaptureScreenshot != null)
            {
                this.EventCaptureScreenshot();
            }
        }
        #endregion
        #endregion

        #region Grouping
        /// <summary>
        /// Which layers are selected is not tracked here; this only notifies listeners.
        /// </summary>
        public void GroupSelectedLayers()
        {
            if (this.EventGroupSelectedLayers != null)
            {
                this.EventGroupSelectedLayers();
            }
        }

        public void UnGroupSelectedLayers()
        {
            if (this.EventUnGroupSelectedLayers != null)
            {
                this.EventUnGroupSelectedLayers();
            }
        }
        #endregion

        /// <summary>
        /// Nothing in this class calls this method. The first branch runs on every call: the
        /// counter goes from 0 to 1, matches, one dispatcher command is processed, and the counter
        /// returns to 0.
        /// </summary>
        public void UpdateMethod()
        {
            itsDispatchFrameCounter++;

            if (itsDispatchFrameCounter == 1)
            {
                if (itsDispatcher != null)
                {
                    itsDispatcher.ProcessOneCommand();
                }
                // Reset even when the dispatcher is still null, so the counter never climbs past
                // 1.
                itsDispatchFrameCounter = 0;
            }

        }
    }

using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Screenshots, fullscreen, external displays and viewports, recording, Syphon, GUI capture, image import.
public class ScreensTests
{
	#region helpers
	/// <summary>
	/// A missing cache folder gives an empty array, so Assert.Single fails on the file count
	/// instead of throwing.
	/// </summary>
	private static string[] GetScreenshots(TestScene theScene)
	{
		string aCache = Application.temporaryCachePath;
		return Directory.Exists(aCache) ? Directory.GetFiles(aCache, "SavedScreen*.png") : new string[0];
	}

	// Width, height and the first pixel's alpha of a PNG, read back with the engine's own decoder.
	private static (int, int, byte) ReadPng(string thePath)
	{
		// The 1x1 size is only a placeholder, because LoadImage resizes the texture to the decoded
		// image. It returns false when the bytes don't decode.
		Texture2D aTexture = new Texture2D(1, 1);
		Assert.True(aTexture.LoadImage(File.ReadAllBytes(thePath)));
		// GetPixels32 starts at the bottom-left pixel. An alpha of 0 there means a transparent
		// background, and 255 means an opaque one.
		return (aTexture.width, aTexture.height, aTexture.GetPixels32()[0].a);
	}

	private static TTSceneGraphCamera GetCamera(TestScene theScene, TTSceneGraphViewport theViewport)
	{
		return theScene.Get<TTSceneGraph>().GetSceneGraphCamera(theViewport.GetCameraID());
	}

	private static TTSceneGraphViewport[] GetViewports(TestScene theScene)
	{
		return theScene.Get<TTSceneGraph>().GetSceneGraphViewports().Values.ToArray();
	}
	#endregion

	// job 1: the meta bar's capture button writes a PNG of the screenshot resolution, transparent by default; flash and message show
	[Fact]
	public void CaptureButtonWritesTransparentScreenshotAndShowsFlashAndMessage()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run("tap itsButtonOK", "tap itsButtonCaptureScreenshot");
			string aFile = Assert.Single(GetScreenshots(aScene));
			// This is the default resolution (2048x1536) with the default transparent background.
			Assert.Equal((2048, 1536, (byte)0), ReadPng(aFile));
			Assert.True(aScene.Get<TTGuiFlash>().GetComponent<UnityEngine.UI.Image>().color.a > 0f);
			Assert.Contains("text \"Saved screenshot to camera roll.\"", aScene.Run("show itsGuiMessageSystem"));
			Assert.Empty(Engine.Exceptions);
		}
	}

	// the screenshot follows the resolution and background settings; 2048 asks an unpaid user for Pro and keeps the setting
	[Fact]
	public void ScreenshotSizeAndBackgroundFollowTheSettingsAndHigherSizesNeedPro()
	{
		using (TestScene aScene = new TestScene())
		{
			string[] aOpenResolutions =
			{
				"tap itsButtonMainMenu", "tap itsPanelMenuMain/itsButtonGraphics", "tap itsButtonAdvanced", "tap itsButtonScreenshots",
				"tap itsButtonScreenshotResolution",
			};
			aScene.Run("tap itsButtonOK");
			aScene.Run(aOpenResolutions);
			aScene.Run("tap itsButton1024");
			Assert.Equal(eScreenshotResolution.e1024, TTGlobals.GetSettingScreenshotResolution());
			// The two frames let the Pro message appear. The setting stays at e1024 because the
			// 2048 tap is refused.
			aScene.Run("tap itsButton2048", "frames 2");
			Assert.Equal(eScreenshotResolution.e1024, TTGlobals.GetSettingScreenshotResolution());
			Assert.Contains("Tagtool Pro", aScene.Run("show itsGuiMessageSystem/itsTexts0"));

			aScene.Run(aOpenResolutions);
			// Back leaves the resolution list. The transparent-background toggle then flips its
			// default, so the pixel comes out opaque.
			aScene.Run("tap itsButtonBack", "tap itsButtonTransparentBackground", "tap itsButtonCaptureScreenshot");
			Assert.Equal((1024, 768, (byte)255), ReadPng(Assert.Single(GetScreenshots(aScene))));
		}
	}

	// job 2: in player mode (the code's default) fullscreen hides the GUI and pins the join message; Escape leaves it for the Player menu
	[Fact]
	public void FullscreenHidesTheGuiAndEscapeLeavesIt()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run("tap itsButtonOK", "tap itsButtonFullscreen");
			TTGUI aGui = aScene.Get<TTGUI>();
			Camera aFullscreenCamera = aScene.Get<TTCameraManager>().itsCameraFullscreen;
			// The fullscreen flag and the fullscreen camera are switched together, on and off.
			Assert.True(aScene.Get<TTData>().GetFullScreen() && aFullscreenCamera.enabled);
			Assert.False(aGui.itsPanelGui.activeSelf);
			Assert.Contains("with other Tagtool devices to get started", aScene.Run("show itsGuiMessageSystem/itsTexts0"));

			aScene.Run("key Escape");
			Assert.False(aScene.Get<TTData>().GetFullScreen() || aFullscreenCamera.enabled);
			Assert.True(aGui.itsPanelGui.activeSelf && aScene.Get<TTGuiMenuManager>().itsPanelMenuPlayer.activeSelf);
			// Escape only leaves fullscreen and never asks the session to quit.
			Assert.False(aScene.itsSession.IsQuitRequested());
			Assert.Empty(Engine.Exceptions);
		}
	}

	// outside player mode (the debug menu's setting) fullscreen says "Touch anywhere" and a touch leaves it
	[Fact]
	public void FullscreenOutsidePlayerModeIsLeftByATouch()
	{
		using (TestScene aScene = new TestScene())
		{
			// The setting is changed before fullscreen is entered, so the message shown is the one
			// for non-player mode.
			TTGlobals.SetSetting(TTSetting.PlayerMode, false);
			aScene.Run("tap itsButtonOK", "tap itsButtonFullscreen");
			Assert.Contains("Touch anywhere to exit fullscreen view.", aScene.Run("show itsGuiMessageSystem/itsTexts0"));
			aScene.Run("tap itsButtonClickAnywhere");
			Assert.False(aScene.Get<TTData>().GetFullScreen());
			Assert.True(aScene.Get<TTGUI>().itsPanelGui.activeSelf);
		}
	}

	// job 3: the main viewport exists from the start; simulated displays replace it with two on-screen viewports and go when off
	[Fact]
	public void SimulatedDisplaysReplaceTheMainViewportAndGoWhenTurnedOff()
	{
		using (TestScene aScene = new TestScene())
		{
			TTSceneGraphViewport aMain = Assert.Single(GetViewports(aScene));
			Assert.Equal(TTDisplayManager.itsDisplayIDNone, aMain.GetDisplayID());
			// The main viewport belongs to no display, and its scene graph camera stays disabled.
			Assert.False(GetCamera(aScene, aMain).GetCamera().enabled);

			TTGlobals.SetSettingSimulateExternalDisplays(true);
			// Viewports are checked two frames after the setting changes.
			aScene.Run("frames 2");
			TTSceneGraphViewport[] aSimulated = GetViewports(aScene);
			// Both sides are sorted, because the viewport collection's order isn't asserted.
			Assert.Equal(new[] { TTDisplayManager.itsDisplayIDSimulated1, TTDisplayManager.itsDisplayIDSimulated2 }.OrderBy(s => s),
				aSimulated.Select(v => v.GetDisplayID()).OrderBy(s => s));
			TTSceneGraphCameraManager aCameraManager = aScene.Get<TTSceneGraphCameraManager>();
			foreach (TTSceneGraphViewport aViewport in aSimulated)
			{
				TTSceneGraphCamera aCamera = GetCamera(aScene, aViewport);
				bool aFirst = aViewport.GetDisplayID() == TTDisplayManager.itsDisplayIDSimulated1;
				RectTransform aPreview = aFirst ? aCameraManager.itsRectTransformSimulatedDisplay1 : aCameraManager.itsRectTransformSimulatedDisplay2;
				Assert.True(aCamera.GetCamera().enabled);
				Assert.False(aCamera.GetCameraEffects().enabled);
				// The camera renders exactly into its preview's canvas rectangle, converted to
				// screen pixels.
				Assert.Equal(aScene.Get<TTGUI>().CanvasToScreenRect(aPreview), aCamera.GetCamera().pixelRect);
				// Expected aspects are 1024/768 ≈ 1.333 for the first preview and 1024/576 ≈ 1.778
				// for the second, compared to 3 decimals.
				Assert.Equal(aFirst ? 1024f / 768f : 1024f / 576f, aCamera.GetCamera().aspect, 3);
			}

			TTGlobals.SetSettingSimulateExternalDisplays(false);
			aScene.Run("frames 2");
			Assert.Equal(TTDisplayManager.itsDisplayIDNone, Assert.Single(GetViewports(aScene)).GetDisplayID());
			Assert.Empty(Engine.Exceptions);
		}
	}

	// the debug keys V and B add a 1920x1200 viewport with its camera (replacing the main one) and remove it again
	[Fact]
	public void DebugKeysAddAndRemoveAViewportWithItsCamera()
	{
		using (TestScene aScene = new TestScene())
		{
			Guid aMainID = Assert.Single(GetViewports(aScene)).GetID();
			aScene.Run("key V", "frames 2");
			TTSceneGraphViewport aDebug = Assert.Single(GetViewports(aScene));
			// A different ID shows the main viewport was replaced, not reused.
			Assert.NotEqual(aMainID, aDebug.GetID());
			// The aspect is 1920/1200 = 1.6.
			Assert.Equal(1920f / 1200f, GetCamera(aScene, aDebug).GetCamera().aspect, 3);

			aScene.Run("key B", "frames 2");
			TTSceneGraphViewport aNewMain = Assert.Single(GetViewports(aScene));
			Assert.NotEqual(aDebug.GetID(), aNewMain.GetID());
			// After B a fresh main viewport appears, with a new ID and the screen's own aspect.
			Assert.Equal(Screen.width / (float)Screen.height, GetCamera(aScene, aNewMain).GetCamera().aspect, 3);
		}
	}

	// a 1920x1080 display plugged in gets a viewport of its size, its camera on that display, in place of the main one; unplugged, it goes
	[Fact]
	public void AConnectedDisplayGetsAViewportOfItsSizeAndDisconnectingRemovesIt()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run("display 1920 1080");
			TTSceneGraphViewport aViewport = Assert.Single(GetViewports(aScene));
			// Display.displays[1] is the first display after the main one, which is why the
			// camera's targetDisplay is 1.
			Assert.Same(Display.displays[1], aViewport.GetDisplay());
			Assert.Equal(1, GetCamera(aScene, aViewport).GetCamera().targetDisplay);
			// The aspect is 1920/1080 ≈ 1.778.
			Assert.Equal(1920f / 1080f, GetCamera(aScene, aViewport).GetCamera().aspect, 3);
			aScene.Run("display off 1");
			Assert.Equal(TTDisplayManager.itsDisplayIDNone, Assert.Single(GetViewports(aScene)).GetDisplayID());
			Assert.Empty(Engine.Exceptions);
		}
	}

	// the Tablet menu's full-resolution switch: off, the main display renders at half its size; on again, at its full size
	[Fact]
	public void FullResolutionSwitchHalvesTheMainDisplaysRenderingSizeAndBringsItBack()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run("tap itsButtonOK", "tap itsButtonMainMenu", "tap itsPanelMenuMain/itsButtonGraphics", "tap itsPanelMenuSettings/itsButtonAdvanced",
				"tap itsPanelMenuSettingsAdvanced/itsButtonTablet", "tap itsPanelMenuAntialiasing/itsButtonHighResolution", "wait 1");
			// This is integer division, so an odd size rounds down, e.g. a width of 1023 gives
			// 511.
			Assert.Equal((Screen.width / 2, Screen.height / 2), (Display.main.renderingWidth, Display.main.renderingHeight));
			aScene.Run("tap itsPanelMenuAntialiasing/itsButtonHighResolution", "wait 1");
			Assert.Equal((Screen.width, Screen.height), (Display.main.renderingWidth, Display.main.renderingHeight));
		}
	}

	// job 4: the meta bar's record button renders the main viewport into a texture of the recording size; stop needs 3 s, 5 s ends it
	[Fact]
	public void RecordingRendersIntoItsTextureAndStopsAfterItsDuration()
	{
		using (TestScene aScene = new TestScene())
		{
			// Both settings are made before the tap, because the texture size comes from the
			// recording size: e800 gives 800x600.
			TTGlobals.SetRecordingSize(eRecordingSize.e800);
			TTGlobals.SetSetting(TTSetting.EnableVideoRecording, true);
			aScene.Run("tap itsButtonOK", "tap itsButtonStartRecording", "frames 1");
			TTData aData = aScene.Get<TTData>();
			Camera aCamera = aScene.Get<TTCameraManager>().itsCameraRecording.GetCamera();
			Assert.True(aData.GetRecording() && aCamera.enabled);
			Assert.Equal((800, 600), (aCamera.targetTexture.width, aCamera.targetTexture.height));

			aScene.Run("tap itsButtonStopRecording");
			// A stop tapped right after the start leaves the recording running. After 5 s it has
			// ended on its own.
			Assert.True(aData.GetRecording());
			aScene.Run("wait 5");
			Assert.False(aData.GetRecording() || aCamera.enabled);
			Assert.True(aScene.Get<TTGuiPanelMeta>().itsButtonStartRecording.gameObject.activeSelf);
		}
	}

	// job 5: the player settings' Syphon toggle starts and stops the Syphon camera and its Funnel
	[Fact]
	public void SyphonToggleStartsAndStopsTheFunnel()
	{
		using (TestScene aScene = new TestScene())
		{
			TTCameraSyphon aSyphon = aScene.Get<TTCameraManager>().itsCameraSyphon;
			Funnel.Funnel aFunnel = aSyphon.GetComponent<Funnel.Funnel>();
			aScene.Run("tap itsPanelMenuPlayer/itsButtonSettings", "tap itsButtonSyphon");
			Assert.True(aFunnel.enabled && aSyphon.GetCamera().enabled && aScene.Get<TTData>().GetSyphonRunning());
			aScene.Run("tap itsButtonSyphon");
			Assert.False(aFunnel.enabled || aSyphon.GetCamera().enabled);
		}
	}

	// job 6: a change of GUI mode captures the capture panel's rectangle into the texture its RawImage shows
	[Fact]
	public void GuiModeChangeCapturesThePanelRectIntoATexture()
	{
		using (TestScene aScene = new TestScene())
		{
			TTCameraCaptureGuiRect aCapture = aScene.Get<TTCameraManager>().itsCameraCaptureGuiRect;
			int aFinished = 0;
			// The handler is added before OK is tapped, because that tap's GUI mode change
			// triggers the capture. It must fire exactly once.
			aCapture.EventFinishedCapturing += () => aFinished++;
			aScene.Run("tap itsButtonOK");
			Texture2D aTexture = aCapture.GetCapturedTexture();
			Assert.Equal(1, aFinished);
			Assert.Same(aTexture, aScene.Get<TTGuiPanelCapture>().GetComponent<UnityEngine.UI.RawImage>().texture);
			Rect aRect = aScene.Get<TTGUI>().CanvasToScreenRect(aScene.Get<TTGuiPanelCapture>().GetRectTransform());
			// The texture size is the panel's screen rectangle rounded to whole pixels, e.g. 300.4
			// x 199.6 gives 300x200.
			Assert.Equal((Mathf.RoundToInt(aRect.width), Mathf.RoundToInt(aRect.height)), (aTexture.width, aTexture.height));
		}
	}

	// job 7: the import menu's picture button takes the library's first image into a new image layer at alpha 0; no camera here
	[Fact]
	public void ImportPictureAddsAnImageLayerFromThePictureLibrary()
	{
		// A fresh folder per run keeps earlier runs' pictures out of the library.
		string aLibrary = Path.Combine(Path.GetTempPath(), "tagtool-pictures-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(aLibrary);
		try
		{
			using (TestScene aScene = new TestScene())
			{
				// b.png is written first, yet a.png is the one chosen, so "first" follows the
				// names, not the order of writing.
				File.WriteAllBytes(Path.Combine(aLibrary, "b.png"), new Texture2D(64, 32).EncodeToPNG());
				File.WriteAllBytes(Path.Combine(aLibrary, "a.png"), new Texture2D(16, 16).EncodeToPNG());
				// This is set after the scene has started. It only has to be in place when the
				// picture button is tapped.
				Environment.SetEnvironmentVariable("TAGTOOL_PICTURE_LIBRARY", aLibrary);
				byte[] aChosen = null;
				TTController.EventImageChosen += theData => aChosen = theData;

				aScene.Run("tap itsButtonImport", "tap itsButtonImportPicture", "frames 2");
				Assert.Equal(File.ReadAllBytes(Path.Combine(aLibrary, "a.png")), aChosen);
				Assert.Single(aScene.Get<TTSceneGraph>().GetSceneGraphImages());
				TTSceneGraphLayer aLayer = Assert.Single(aScene.Get<TTSceneGraph>().GetSceneGraphRootLayers());
				Assert.Equal(0f, aLayer.GetAlphaGlobal());
				Assert.Contains(aLayer, aScene.Get<TTSceneGraph>().GetSceneGraphNodesSelected());
				// The import leaves no chosen_* files in the cache.
				Assert.Empty(Directory.GetFiles(Application.temporaryCachePath, "chosen_*"));

				// the camera and an empty library cancel: nothing is added
				aChosen = null;
				// Without a camera, the photo button cancels. A library folder that doesn't exist
				// cancels the same way.
				aScene.Run("tap itsButtonImport", "tap itsButtonTakePhoto", "frames 2");
				Environment.SetEnvironmentVariable("TAGTOOL_PICTURE_LIBRARY", Path.Combine(aLibrary, "missing"));
				aScene.Run("tap itsButtonImport", "tap itsButtonImportPicture", "frames 2");
				Assert.Null(aChosen);
				Assert.Single(aScene.Get<TTSceneGraph>().GetSceneGraphImages());
				Assert.Empty(Engine.Exceptions);
			}
		}
		finally
		{
			// The variable is cleared in finally, so later tests never see a folder that has been
			// deleted.
			Environment.SetEnvironmentVariable("TAGTOOL_PICTURE_LIBRARY", null);
			Directory.Delete(aLibrary, true);
		}
	}
}

/*
 * Each test starts a fresh TestScene in a using block and drives it with text commands through
 * Run: tap, press, release, wait, key and show. It then checks panel flags, TTGlobals settings and
 * the text that show prints. Settings and the exception list are static, so they are reached
 * through TTGlobals and Engine rather than through the scene. itsToMainMenu and IsOpen are shared
 * steps. Some tests change process-wide state before or during the scene: the current culture, a
 * private static flag set by reflection, and an environment variable.
 */
using System;
using UnityEngine;
using Xunit;

// Start-up, menus, settings, learning mode, message banner, Pro gates and the Escape key, through the player's scene.
public class MenusTests
{
	/// <summary>
	/// Run takes these as a params array and runs them in order, so OK is tapped before the main
	/// menu button.
	/// </summary>
	private static readonly string[] itsToMainMenu = { "tap itsButtonOK", "tap itsButtonMainMenu" };

	/// <summary>
	/// The selector lets a caller name any panel field of the menu manager; activeInHierarchy
	/// counts a panel as closed when a parent is inactive, even if its own flag is set.
	/// </summary>
	private static bool IsOpen(TestScene theScene, Func<TTGuiMenuManager, GameObject> thePanel)
	{
		return thePanel(theScene.Get<TTGuiMenuManager>()).activeInHierarchy;
	}

	[Fact]
	public void StartReadsTheShippedDataAndOpensThePlayerMenu()
	{
		using (TestScene aScene = new TestScene())
		{
			Assert.Empty(Engine.Exceptions);
			Assert.Equal("1.0.2", aScene.Get<TTFileIO>().GetVersion());
			Assert.Contains("default", aScene.Get<TTFileIO>().GetSkinData().Keys);
			Assert.Equal(20, TTGlobals.GetSettingsAnimationFrameRate());
			// After start-up the loading panel must be switched off itself, so activeSelf is used
			// here rather than IsOpen.
			Assert.False(aScene.Get<TTGUI>().itsPanelLoading.activeSelf);
			// TTGlobals.InitSettings turns player mode on, so the first screen is the Player menu
			Assert.True(IsOpen(aScene, m => m.itsPanelMenuPlayer));
			Assert.Contains("itsPanelMenuPlayer", aScene.Run("show"));
			Assert.Contains("itsLabelVersion: text \"1.0.2 b1\"", aScene.Run("show itsPanelMenuPlayer"));
			// the default skin colours the buttons (eButton normal 31,31,31)
			Assert.Contains("itsButtonSettings: TTGuiButton, button, image rgba(0.19, 0.19, 0.19, 1)", aScene.Run("show itsPanelMenuPlayer"));
			aScene.Run("quit");
			// The quit command only records a request on the session, which the test reads back
			// instead of the process ending.
			Assert.True(aScene.itsSession.IsQuitRequested());
		}
	}

	[Fact]
	public void StartReadsTheSettingsInACommaCulture()
	{
		// The culture is saved here so the finally block can put it back.
		System.Globalization.CultureInfo aCulture = System.Globalization.CultureInfo.CurrentCulture;
		// The private static field itsSettingsFileRed of TTGlobals is set to false by reflection;
		// being static, it otherwise keeps whatever value scenes from earlier tests in this
		// process left there.
		typeof(TTGlobals).GetField("itsSettingsFileRed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
		// fr-FR writes decimals with a comma, so start-up runs in a comma culture; the only check
		// is that no exception was logged.
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
		try
		{
			using (TestScene aScene = new TestScene())
			{
				Assert.Empty(Engine.Exceptions);
			}
		}
		finally
		{
			// Restoring in finally keeps a failed assertion from leaving later tests in the French
			// culture.
			System.Globalization.CultureInfo.CurrentCulture = aCulture;
		}
	}

	[Fact]
	public void MenusOpenFromTheMetaBarAndTheirBackButtonsReturn()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsToMainMenu);
			Assert.True(IsOpen(aScene, m => m.itsPanelMenuMain));
			// Graphics, then Advanced, then Tablet leads to the antialiasing panel; the advanced
			// panel is asserted closed once it opens.
			aScene.Run("tap itsPanelMenuMain/itsButtonGraphics", "tap itsPanelMenuSettings/itsButtonAdvanced", "tap itsPanelMenuSettingsAdvanced/itsButtonTablet");
			Assert.True(IsOpen(aScene, m => m.itsPanelMenuAntialiasing));
			Assert.False(IsOpen(aScene, m => m.itsPanelMenuSettingsAdvanced));
			// Back on the deepest panel, then the header button of each level, climbs one level
			// per tap up to Main.
			aScene.Run("tap itsPanelMenuAntialiasing/itsButtonBack", "tap itsPanelMenuSettingsAdvanced/itsButtonHeader", "tap itsPanelMenuSettings/itsButtonHeader");
			Assert.True(IsOpen(aScene, m => m.itsPanelMenuMain));
			aScene.Run("tap itsPanelMenuMain/itsButtonHelp", "tap itsPanelMenuHelp/itsButtonWelcomeScreens");
			Assert.True(IsOpen(aScene, m => m.itsPanelMenuWelcome));
			aScene.Run("tap itsPanelMenuWelcome/itsButtonClose");
			Assert.False(IsOpen(aScene, m => m.itsPanelMenuWelcome));
			// Closing the welcome screens with its close button also turns off the setting that
			// shows them.
			Assert.False(TTGlobals.GetSetting(TTSetting.ShowWelcomeScreen));
			// the click-anywhere overlay closes the open menu; in player mode the Player menu comes back
			aScene.Run("tap itsButtonMainMenu", "tap itsButtonClickAnywhere");
			Assert.False(IsOpen(aScene, m => m.itsPanelMenuMain));
			Assert.True(IsOpen(aScene, m => m.itsPanelMenuPlayer));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void QualityPresetsWriteTheirSettingsAndLanguageTranslatesLabels()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsToMainMenu);
			aScene.Run("tap itsPanelMenuMain/itsButtonGraphics", "tap itsPanelMenuSettings/itsButtonQuality", "tap itsPanelMenuQuality/itsButtonLow");
			// The Low preset also sets device antialiasing to none; High sets it to 4.
			Assert.Equal(eQuality.eLow, TTGlobals.GetSettingQuality());
			Assert.Equal(eAntialiasing.eNone, TTGlobals.GetSettingDeviceAntialiasing());
			aScene.Run("tap itsPanelMenuQuality/itsButtonHigh");
			Assert.Equal(eQuality.eHigh, TTGlobals.GetSettingQuality());
			Assert.Equal(eAntialiasing.e4, TTGlobals.GetSettingDeviceAntialiasing());

			aScene.Run("tap itsPanelMenuQuality/itsButtonBack", "tap itsPanelMenuSettings/itsButtonLanguage", "tap itsPanelMenuSettingsLanguage/itsButtonDE");
			Assert.Equal(SystemLanguage.German, TTGlobals.GetSettingLanguage());
			Assert.True(aScene.Get<TTGuiMenuManager>().itsPanelMenuSettingsLanguage.GetComponent<TTGuiMenuLanguage>().itsButtonDE.GetToggled());
			// Labels already on screen change as soon as DE is tapped, without reopening the menu.
			Assert.Contains("text \"Menü\"", aScene.Run("show itsButtonMainMenu"));
			aScene.Run("tap itsPanelMenuSettingsLanguage/itsButtonZH");
			Assert.Equal("菜单", DORRATEC.GetText.GetTranslation("Menu"));
			// A key with no translation comes back unchanged.
			Assert.Equal("untranslated", DORRATEC.GetText.GetTranslation("untranslated"));
		}
	}

	[Fact]
	public void ASettingSurvivesARestartAndLeftHandedFlipsTheGui()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsToMainMenu);
			// Both toggles are tapped in one run; left-handed mirrors the whole GUI through
			// localScale.x = -1, and hiding labels removes the "Menu" text.
			aScene.Run("tap itsPanelMenuMain/itsButtonLeftHanded", "tap itsPanelMenuMain/itsButtonButtonLabels");
			Assert.True(TTGlobals.GetSettingLeftHanded());
			Assert.Equal(-1f, aScene.Get<TTGUI>().transform.localScale.x);
			Assert.DoesNotContain("Text: text \"Menu\"", aScene.Run("show itsButtonMainMenu"));

			// the player starts again on the same data folder
			aScene.itsSession.Start();
			aScene.itsSession.RunFrames(5);
			Assert.True(TTGlobals.GetSettingLeftHanded());
			Assert.False(TTGlobals.GetSetting(TTSetting.ShowButtonLabels));
			aScene.Run(itsToMainMenu);
			// The toggle reflects the setting that was read back, not only the stored value.
			Assert.True(aScene.Get<TTGuiMenuManager>().itsPanelMenuMain.GetComponent<TTGuiMenuMain>().itsButtonLeftHanded.GetToggled());
			Assert.Equal(-1f, aScene.Get<TTGUI>().transform.localScale.x);
		}
	}

	[Fact]
	public void LearningModeExplainsAPressedControlAndItsCloseButtonEndsIt()
	{
		using (TestScene aScene = new TestScene())
		{
			// Press holds the button without releasing it, which shows the learning entry for that
			// control and makes it blink.
			aScene.Run("tap itsButtonOK", "press itsButtonMainMenu");
			string aPanel = aScene.Run("show itsLearningModeEntryDefault/itsPanel");
			Assert.Contains("itsTitle: text \"Menu\"", aPanel);
			Assert.Contains("itsDescription: text \"Opens the main menu with the settings.\"", aPanel);
			Assert.Contains("TTGuiBlink", aScene.Run("show itsButtonMainMenu"));
			// held longer than a tap: the menu stays closed, the panel goes back to its default text
			aScene.Run("wait 0.5", "release itsButtonMainMenu");
			Assert.DoesNotContain("TTGuiBlink", aScene.Run("show itsButtonMainMenu"));
			Assert.Contains("itsTitle: text \"Animation mode\"", aScene.Run("show itsLearningModeEntryDefault/itsPanel"));
			// The release names itsButtonClose alone; it is the same button that was pressed
			// through its full path.
			aScene.Run("press itsLearningModeEntryDefault/itsPanel/itsButtonClose", "release itsButtonClose");
			Assert.False(TTGlobals.GetSetting(TTSetting.LearningMode));
			Assert.False(aScene.Get<TTGuiLearningModeManager>().itsLearningModeEntryDefault.itsPanel.gameObject.activeSelf);
		}
	}

	[Fact]
	public void MessagesShowInTurnSlideOutAndYesNoCallTheirHandlers()
	{
		using (TestScene aScene = new TestScene())
		{
			TTGuiMessageSystem aMessages = aScene.Get<TTGuiMessageSystem>();
			// The lambdas capture these counters, so the asserts see how many times each handler
			// ran.
			int aYes = 0, aNo = 0;
			aMessages.AddMessage(new TTGuiMessage { itsMessage = "first" });
			aMessages.AddMessage(new TTGuiMessage { itsMessage = "second", itsEventYes = () => aYes++, itsEventNo = () => aNo++ });
			aScene.Run("frames 2");
			Assert.True(aMessages.GetIsShowingMessage());
			Assert.Equal("first", aMessages.itsTexts[0].text);
			// The wait is built from the system's own durations plus 0.5 s of margin, with
			// InvariantCulture so the number uses a dot. For example, itsDurationStay 3 and
			// itsDurationMessage 0.5 give "wait 4.5".
			aScene.Run("wait " + (aMessages.itsDurationStay + 2 * aMessages.itsDurationMessage + 0.5f).ToString(System.Globalization.CultureInfo.InvariantCulture));
			Assert.Equal("second", aMessages.itsTexts[0].text);
			// a yes/no message stays until answered
			aScene.Run("wait " + (aMessages.itsDurationStay + 1).ToString(System.Globalization.CultureInfo.InvariantCulture));
			Assert.True(aMessages.GetIsShowingMessage());
			// The extra two seconds let the banner leave before it is checked as not showing.
			aScene.Run("tap itsGuiMessageSystem/itsButtonNo", "wait 2");
			Assert.Equal(1, aNo);
			Assert.Equal(0, aYes);
			Assert.False(aMessages.GetIsShowingMessage());
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ProGatedButtonsUnpaidShowTheProMessageAndChangeNothing()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsToMainMenu);
			// The path goes through Screenshots to the resolution list, and 4096 is picked; three
			// frames let the message appear.
			aScene.Run("tap itsPanelMenuMain/itsButtonGraphics", "tap itsPanelMenuSettings/itsButtonAdvanced",
				"tap itsPanelMenuSettingsAdvanced/itsButtonScreenshots", "tap itsPanelMenuSettingsScreenshots/itsButtonScreenshotResolution",
				"tap itsPanelMenuSettingsScreenshotResolution/itsButton4096", "frames 3");
			// Unpaid, the setting stays at 2048 and only the Pro message shows.
			Assert.Equal(eScreenshotResolution.e2048, TTGlobals.GetSettingScreenshotResolution());
			Assert.Contains("Tagtool Pro</color> to use this resolution!", aScene.Get<TTGuiMessageSystem>().itsTexts[0].text);
			// Yes on that message opens the Buy panel.
			aScene.Run("tap itsGuiMessageSystem/itsButtonYes");
			Assert.True(IsOpen(aScene, m => m.itsPanelMenuBuy));

			// Main's Pro header opens the Buy panel and leaves Pro mode off
			aScene.Run("tap itsButtonMainMenu", "tap itsPanelMenuMain/itsButtonHeader");
			Assert.True(IsOpen(aScene, m => m.itsPanelMenuBuy));
			// Opening Buy from the header neither turns on Pro nor marks it purchased.
			Assert.False(TTGlobals.GetIsPro());
			Assert.False(TTGlobals.GetSetting(TTSetting.PurchasedPro));
		}
	}

	[Fact]
	public void YesNoDialogCallsTheHandlerOfTheTappedButton()
	{
		using (TestScene aScene = new TestScene())
		{
			string aCalled = "";
			TTGuiMenuManager aManager = aScene.Get<TTGuiMenuManager>();
			// Handlers append to one string, so the order in which they ran can be read back from
			// it.
			aManager.OpenMenuYesNo(true, "Really?", () => aCalled += "yes", () => aCalled += "no");
			Assert.Contains("text \"Really?\"", aScene.Run("show itsPanelMenuYesNo"));
			aScene.Run("tap itsPanelMenuYesNo/itsButtonNo");
			Assert.Equal("no", aCalled);
			Assert.False(IsOpen(aScene, m => m.itsPanelMenuYesNo));
			// With no No handler the No button is hidden. The string then reads "no" from the
			// first dialog followed by "yes" from this one.
			aManager.OpenMenuYesNo(true, "Sure?", () => aCalled += "yes");
			Assert.False(aManager.itsPanelMenuYesNo.GetComponentInChildren<TTGuiMenuYesNo>().itsButtonNo.gameObject.activeSelf);
			aScene.Run("tap itsPanelMenuYesNo/itsButtonYes");
			Assert.Equal("noyes", aCalled);
		}
	}

	[Fact]
	public void EscapeLeavesFullscreenThenQuits()
	{
		using (TestScene aScene = new TestScene())
		{
			// out of player mode (the scene keeps the debug menu that switches it closed)
			TTGlobals.SetSetting(TTSetting.PlayerMode, false);
			// Click-anywhere closes the Player menu first, then OK is tapped and fullscreen is
			// turned on.
			aScene.Run("tap itsButtonClickAnywhere", "tap itsButtonOK", "tap itsButtonFullscreen");
			Assert.True(aScene.Get<TTData>().GetFullScreen());
			// The first Escape only leaves fullscreen; the second one asks to quit.
			aScene.Run("key Escape");
			Assert.False(aScene.Get<TTData>().GetFullScreen());
			Assert.False(aScene.itsSession.IsQuitRequested());
			aScene.Run("key Escape");
			Assert.True(aScene.itsSession.IsQuitRequested());
		}
	}

	[Fact]
	public void EscapeInAPlayerSessionWithNoMessageLeftOpensThePlayerMenu()
	{
		using (TestScene aScene = new TestScene())
		{
			// Starting a session needs a TCP port, so a free one is set before the tap; the
			// variable is process-wide and stays set afterwards.
			Environment.SetEnvironmentVariable("TAGTOOL_NETWORK_PORT", NetworkTests.FreePort(System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp).ToString());
			aScene.Run("tap itsPanelMenuPlayer/itsButtonStartSession");
			Assert.True(aScene.Get<TTData>().GetFullScreen());
			Assert.False(IsOpen(aScene, m => m.itsPanelMenuPlayer));
			// Hiding the banner and waiting two seconds leaves no message for Escape to act on,
			// the case this test covers.
			aScene.Get<TTGuiMessageSystem>().HideMessage();
			aScene.Run("wait 2");
			aScene.Run("key Escape");
			Assert.Empty(Engine.Exceptions);
			Assert.True(IsOpen(aScene, m => m.itsPanelMenuPlayer));
			Assert.False(aScene.itsSession.IsQuitRequested());
			// The hosted session is stopped before the using block disposes the scene.
			aScene.Get<TTNetworkServer>().StopSession();
		}
	}
}

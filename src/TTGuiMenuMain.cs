/*
 * Main menu page holding the app-wide toggles and entry points to other pages. Toggle buttons copy
 * their own toggled state into the matching TTGlobals setting on release. OnEnable reads those
 * settings back into the buttons, so page and settings agree each time it opens. The header
 * switches IsPro only after a pro purchase and otherwise opens the buy menu; the IsPro settings
 * handler swaps the version image between basic and pro sprites. StartInternal builds the version
 * label text once, and every third release of the version button opens a debug menu when enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// ##################################################
public class TTGuiMenuMain : TTGuiControl
{
	// ##################################################

	public bool itsEnableDebugMenu;

	private TTIAPManager itsIAPManager;
	private TTFileIO itsFileIO;
	private TTGuiMenuManager itsMenuManager;

	public TTGuiButton itsButtonHeader;
	public TTGuiButton itsButtonLeftHanded;
	public TTGuiButton itsButtonButtonLabels;
	public TTGuiButton itsButtonLearningMode;
	public TTGuiButton itsButtonGraphics;
	public TTGuiButton itsButtonHelp;
	public TTGuiButton itsButtonVersion;
	public Sprite itsSpritePro;
	public Sprite itsSpriteBasic;
	public Image itsImageVersion;
	public Text itsLabelVersion;
	/// <summary>
	/// Counts version-button releases; reset to zero on every third one.
	/// </summary>
	private int itsButtonVersionCounter = 0;

	private string itsVersion = "0";

	// ##################################################

	public override void StartInternal()
	{
		// ##################################################
		base.StartInternal();
		itsMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();
		itsIAPManager = DORRATECAccessor.GetObject<TTIAPManager>();
		itsFileIO = DORRATECAccessor.GetObject<TTFileIO>();

		// Built as version, " b" and the build number; for example version 2.1 and build 57 give
		// "2.1 b57". The label is only filled in OnEnable.
		itsVersion = "";
		itsVersion += itsFileIO.GetVersion();
		itsVersion += " b";
		itsVersion += itsFileIO.GetBuildNumber().ToString();

		// ##################################################
		itsButtonHeader.EventReleased += this.HandleButtonHeaderReleased;
		itsButtonLeftHanded.EventReleased += this.HandleButtonLeftHandedReleased;
		itsButtonButtonLabels.EventReleased += this.HandleButtonButtonLabelsReleased;
		itsButtonLearningMode.EventReleased += this.HandleButtonLearningModeReleased;
		itsButtonGraphics.EventReleased += this.HandleButtonGraphicsReleased;
		itsButtonHelp.EventReleased += this.HandleEventButtonHelpReleased;
		itsButtonVersion.EventReleased += this.HandleButtonVersionEventReleased;
	}

	private void HandleButtonLeftHandedReleased(TTGuiButton theButton, PointerEventData theData)
	{
		// The button's own toggled state at release is the value stored; the same pattern is used
		// for button labels and learning mode.
		TTGlobals.SetSetting(TTSetting.LeftHanded, itsButtonLeftHanded.GetToggled());
	}

	private void HandleButtonButtonLabelsReleased(TTGuiButton theButton, PointerEventData theData)
	{
		TTGlobals.SetSetting(TTSetting.ShowButtonLabels, itsButtonButtonLabels.GetToggled());
	}

	private void HandleButtonLearningModeReleased(TTGuiButton theButton, PointerEventData theData)
	{
		TTGlobals.SetSetting(TTSetting.LearningMode, itsButtonLearningMode.GetToggled());
		itsMenuManager.CloseAll();

		// do not show menus here, as sometimes hints are important
		TTGuiLearningModeManager theManager = DORRATECAccessor.GetObject<TTGuiLearningModeManager>();
		theManager.ApplyDefaultMessage();
	}

	private void HandleButtonGraphicsReleased(TTGuiButton theButton, PointerEventData theData)
	{
		itsMenuManager.OpenMenuSettings(true);
	}

	private void HandleEventButtonHelpReleased(TTGuiButton theButton, PointerEventData theData)
	{
		itsMenuManager.OpenMenuHelp(true);
	}

	private void HandleEventButtonCreditsReleased(TTGuiButton theButton, PointerEventData theData)
	{
		itsMenuManager.OpenMenuCredits(true);
	}

	private void HandleButtonHeaderReleased(TTGuiButton theButton, PointerEventData theData)
	{
		// Checks the IAP manager's purchase state, not the PurchasedPro setting the resolution
		// menu reads. Whether IsPro is turned on or off, ShowMeta, ShowDeck and ShowAnimations are
		// all set to false.
		if (itsIAPManager.GetPurchasedPro())
		{
			TTGlobals.SetSetting(TTSetting.IsPro, itsButtonHeader.GetToggled());
			TTGlobals.SetSetting(TTSetting.ShowMeta, false);
			TTGlobals.SetSetting(TTSetting.ShowDeck, false);
			TTGlobals.SetSetting(TTSetting.ShowAnimations, false);
		}
		else
		{
			itsMenuManager.OpenMenuBuy(true);
		}
	}

	protected override void HandleEventSettingsChanged(System.Object arg1, TTSetting arg2)
	{
		base.HandleEventSettingsChanged(arg1, arg2);

		// Only IsPro changes swap the version image; GetIsPro picks the basic sprite when false
		// and the pro sprite otherwise.
		if (arg2 == TTSetting.IsPro)
		{
			if (TTGlobals.GetIsPro() == false)
			{
				itsImageVersion.sprite = itsSpriteBasic;
			}
			else
			{
				itsImageVersion.sprite = itsSpritePro;
			}
		}
	}
	private void HandleButtonVersionEventReleased(TTGuiButton theButton, PointerEventData theData)
	{
		itsButtonVersionCounter++;

		// For example releases one and two do nothing, the third opens the debug menu if enabled
		// and restarts the count, and the sixth opens it again.
		if (itsButtonVersionCounter == 3)
		{
			if (itsEnableDebugMenu)
			{
				itsMenuManager.OpenMenuDebug(true);
			}
			itsButtonVersionCounter = 0;
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// The label gets the string built in StartInternal; it stays at its initial "0" if
		// OnEnable runs before StartInternal.
		itsLabelVersion.text = itsVersion;
		itsButtonLeftHanded.SetToggled(TTGlobals.GetSetting(TTSetting.LeftHanded));
		itsButtonButtonLabels.SetToggled(TTGlobals.GetSetting(TTSetting.ShowButtonLabels));
		itsButtonLearningMode.SetToggled(TTGlobals.GetSetting(TTSetting.LearningMode));
		// The header toggle mirrors IsPro, so it shows the current mode without raising a release
		// event.
		itsButtonHeader.SetToggled(TTGlobals.GetSetting(TTSetting.IsPro));
	}
}

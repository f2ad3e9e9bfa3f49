/*
 * Language menu page offering English, German and Chinese. Releasing a language button passes the
 * matching SystemLanguage to TTGlobals.SetLanguage. The Language settings-change handler clears
 * the three toggles and sets the one for the stored language. OnEnable calls that handler so the
 * page shows the current language each time it opens. Back returns to the settings menu.
 */
using UnityEngine;
using UnityEngine.EventSystems;

// ##################################################
public class TTGuiMenuLanguage : TTGuiControl
{
	// ##################################################

	private TTIAPManager itsIAPManager;
	/// <summary>
	/// Filled by the same lookup as itsMenuManager; the back button goes through this field.
	/// </summary>
	private TTGuiMenuManager itsPanelTop;
	private TTGuiMessageSystem itsMessageSystem;
	private TTGuiMenuManager itsMenuManager;

	public TTGuiButton itsButtonBack;

	public TTGuiButton itsButtonEN;
	public TTGuiButton itsButtonDE;
	public TTGuiButton itsButtonZH;

	public GameObject[] itsIconsPro;

	// ##################################################

	public override void StartInternal()
	{
		// ##################################################
		base.StartInternal();
		itsIAPManager = DORRATECAccessor.GetObject<TTIAPManager>();
		itsPanelTop = DORRATECAccessor.GetObject<TTGuiMenuManager>();
		itsMessageSystem = DORRATECAccessor.GetObject<TTGuiMessageSystem>();
		itsMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();

		// ##################################################
		itsButtonBack.EventReleased += HandleButtonBackReleased;

		itsButtonEN.EventReleased += HandleButtonENReleased;
		itsButtonDE.EventReleased += HandleButtonDEReleased;
		itsButtonZH.EventReleased += HandleButtonZHReleased;
	}

	private void HandleButtonBackReleased(TTGuiButton theButton, PointerEventData theData)
	{
		itsPanelTop.OpenMenuSettings(true);
	}

	private void HandleButtonENReleased(TTGuiButton theButton, PointerEventData theData)
	{
		TTGlobals.SetLanguage(SystemLanguage.English);
	}

	private void HandleButtonDEReleased(TTGuiButton theButton, PointerEventData theData)
	{
		TTGlobals.SetLanguage(SystemLanguage.German);
	}

	private void HandleButtonZHReleased(TTGuiButton theButton, PointerEventData theData)
	{
		TTGlobals.SetLanguage(SystemLanguage.Chinese);
	}

	protected override void HandleEventSettingsChange(System.Object arg1, TTSetting theSetting)
	{
		base.HandleEventSettingsChange(arg1, theSetting);

		// Toggles are cleared first so at most one is on; any other stored language, for example
		// French, leaves all three off.
		if (theSetting == TTSetting.Language)
		{
			itsButtonEN.SetToggled(false);
			itsButtonDE.SetToggled(false);
			itsButtonZH.SetToggled(false);

			SystemLanguage theLanguage = TTGlobals.GetSettingLanguage();
			if (theLanguage == SystemLanguage.English)
			{
				itsButtonEN.SetToggled(true);
			}
			else if (theLanguage == SystemLanguage.German)
			{
				itsButtonDE.SetToggled(true);
			}
			else if (theLanguage == SystemLanguage.Chinese)
			{
				itsButtonZH.SetToggled(true);
			}
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Forces the refresh on each opening, so a language changed elsewhere while the page was
		// hidden is shown.
		HandleEventSettingsChange(null, TTSetting.Language);
	}
}

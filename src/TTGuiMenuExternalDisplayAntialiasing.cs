/*
 * Menu page that lets the user pick antialiasing for the external display from four levels.
 * Releasing a level button writes that level into TTGlobals and leaves the toggles alone. The
 * settings-change handler then clears every level toggle and turns on the one matching the stored
 * value. OnEnable calls that same handler directly, so the toggles show the current setting each
 * time the page appears, not only after a change. The back button returns to the external display
 * menu.
 */
using UnityEngine;
using UnityEngine.EventSystems;

// ##################################################
public class TTGuiMenuExternalDisplayAntialiasing : TTGuiControl
{
	// ##################################################

	private TTGuiMenuManager itsMenuManager;

	private TTGuiMessageSystem itsMessageSystem;

	public TTGuiButton itsButtonBack;

	public TTGuiButton itsButtonNone;
	public TTGuiButton itsButton2;
	public TTGuiButton itsButton4;
	public TTGuiButton itsButton8;

	// ##################################################

	public override void StartInternal()
	{
		// ##################################################
		base.StartInternal();
		// Looked up here rather than assigned in the inspector; the back handler dereferences it
		// without a null check, so StartInternal must have run before any release.
		itsMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();
		itsMessageSystem = DORRATECAccessor.GetObject<TTGuiMessageSystem>();

		// ##################################################
		itsButtonBack.EventReleased += HandleButtonBackReleased;

		itsButtonNone.EventReleased += HandleButtonNoneReleased;
		itsButton2.EventReleased += HandleButton2Released;
		itsButton4.EventReleased += HandleButtonButton4Released;
		itsButton8.EventReleased += HandleButton8Released;
	}

	private void HandleButtonBackReleased(TTGuiButton theButton, PointerEventData theData)
	{
		itsMenuManager.OpenMenuExternalDisplay(true);
	}

	private void HandleButtonNoneReleased(TTGuiButton theButton, PointerEventData theData)
	{
		// Only the setting is written here; the toggles are refreshed by HandleEventSettingsChange
		// when the AntialiasingExternalDisplay setting is reported.
		TTGlobals.SetSettingExternalDisplayAntialiasing(eAntialiasing.eNone);
	}

	private void HandleButton2Released(TTGuiButton theButton, PointerEventData theData)
	{
		TTGlobals.SetSettingExternalDisplayAntialiasing(eAntialiasing.e2);
	}

	private void HandleButtonButton4Released(TTGuiButton theButton, PointerEventData theData)
	{
		TTGlobals.SetSettingExternalDisplayAntialiasing(eAntialiasing.e4);
	}

	private void HandleButton8Released(TTGuiButton theButton, PointerEventData theData)
	{
		TTGlobals.SetSettingExternalDisplayAntialiasing(eAntialiasing.e8);
	}

	protected override void HandleEventSettingsChange(System.Object arg1, TTSetting theSetting)
	{
		base.HandleEventSettingsChange(arg1, theSetting);

		// Every other setting goes only to the base. All four toggles are cleared first so at most
		// one stays on; a stored value matching none of the four levels leaves them all off.
		if (theSetting == TTSetting.AntialiasingExternalDisplay)
		{
			itsButtonNone.SetToggled(false);
			itsButton2.SetToggled(false);
			itsButton4.SetToggled(false);
			itsButton8.SetToggled(false);

			eAntialiasing theAntialiasing = TTGlobals.GetSettingExternalDisplayAntialiasing();
			if (theAntialiasing == eAntialiasing.eNone)
			{
				itsButtonNone.SetToggled(true);
			}
			else if (theAntialiasing == eAntialiasing.e2)
			{
				itsButton2.SetToggled(true);
			}
			else if (theAntialiasing == eAntialiasing.e4)
			{
				itsButton4.SetToggled(true);
			}
			else if (theAntialiasing == eAntialiasing.e8)
			{
				itsButton8.SetToggled(true);
			}
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// A null sender with this setting forces the same refresh a real change would, so a page
		// reopened after the level changed elsewhere shows the new level.
		HandleEventSettingsChange(null, TTSetting.AntialiasingExternalDisplay);
	}
}

/*
 * Menu page for choosing the render resolution of the external display from six sizes. The three
 * smallest sizes are stored as soon as their button is released. The three largest are stored only
 * when the PurchasedPro setting is on; otherwise every menu is closed and a purchase message is
 * shown. The settings-change handler clears all six toggles and turns on the one matching the
 * stored resolution. OnEnable runs that handler and UpdateIconPro, so both the selection and the
 * pro badges are current whenever the page opens.
 */
using UnityEngine;
using UnityEngine.EventSystems;

// ##################################################
public class TTGuiMenuExternalDisplayResolution : TTGuiControl
{
	// ##################################################

	private TTGuiMenuManager itsMenuManager;

	private TTIAPManager itsIAPManager;
	private TTGuiMessageSystem itsMessageSystem;

	public TTGuiButton itsButtonBack;

	public TTGuiButton itsButton800;
	public TTGuiButton itsButton1024;
	public TTGuiButton itsButton1280;
	public TTGuiButton itsButton1920;
	public TTGuiButton itsButton2048;
	public TTGuiButton itsButton4096;

	/// <summary>
	/// Badges for the locked sizes; each is active only while the PurchasedPro setting is false.
	/// </summary>
	public GameObject[] itsIconsPro;

	// ##################################################

	public override void StartInternal()
	{
		// ##################################################
		base.StartInternal();
		itsMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();
		itsIAPManager = DORRATECAccessor.GetObject<TTIAPManager>();
		itsMessageSystem = DORRATECAccessor.GetObject<TTGuiMessageSystem>();

		// ##################################################
		itsButtonBack.EventReleased += HandleButtonBackReleased;

		itsButton800.EventReleased += HandleButton800Released;
		itsButton1024.EventReleased += HandleButton1024Released;
		itsButton1280.EventReleased += HandleButtonButton1280Released;
		itsButton1920.EventReleased += HandleButton1920Released;
		itsButton2048.EventReleased += HandleButton2048Released;
		itsButton4096.EventReleased += HandleButton4096Released;
	}

	/// <summary>
	/// Sets every badge to the inverse of PurchasedPro. It returns without changes while
	/// itsIAPManager is still null, so if OnEnable runs before StartInternal the badges keep their
	/// current state.
	/// </summary>
	private void UpdateIconPro()
	{
		if (itsIAPManager == null)
		{
			return;
		}

		foreach (GameObject theIcon in itsIconsPro)
		{
			theIcon.SetActive(!TTGlobals.GetSetting(TTSetting.PurchasedPro));
		}
	}

	private void HandleButtonBackReleased(TTGuiButton theButton, PointerEventData theData)
	{
		itsMenuManager.OpenMenuExternalDisplay(true);
	}

	private void HandleButton800Released(TTGuiButton theButton, PointerEventData theData)
	{
		TTGlobals.SetSettingExternalDisplayResolution(eExternalDisplayResolution.e800);
	}

	private void HandleButton1024Released(TTGuiButton theButton, PointerEventData theData)
	{
		TTGlobals.SetSettingExternalDisplayResolution(eExternalDisplayResolution.e1024);
	}

	private void HandleButtonButton1280Released(TTGuiButton theButton, PointerEventData theData)
	{
		TTGlobals.SetSettingExternalDisplayResolution(eExternalDisplayResolution.e1280);
	}

	/// <summary>
	/// Gated size: with PurchasedPro false the stored resolution is left unchanged, and all menus
	/// are closed before the message is shown.
	/// </summary>
	private void HandleButton1920Released(TTGuiButton theButton, PointerEventData theData)
	{
		if (TTGlobals.GetSetting(TTSetting.PurchasedPro))
		{
			TTGlobals.SetSettingExternalDisplayResolution(eExternalDisplayResolution.e1920);
		}
		else
		{
			itsMenuManager.CloseAll();
			itsMessageSystem.ShowTagtoolProMessage("Get <color=#ffffff>Tagtool Pro</color> to use this resolution!");
		}
	}

	/// <summary>
	/// Same purchase gate as the 1920 button.
	/// </summary>
	private void HandleButton2048Released(TTGuiButton theButton, PointerEventData theData)
	{
		if (TTGlobals.GetSetting(TTSetting.PurchasedPro))
		{
			TTGlobals.SetSettingExternalDisplayResolution(eExternalDisplayResolution.e2048);
		}
		else
		{
			itsMenuManager.CloseAll();
			itsMessageSystem.ShowTagtoolProMessage("Get <color=#ffffff>Tagtool Pro</color> to use this resolution!");
		}
	}

	/// <summary>
	/// Same purchase gate as the 1920 button.
	/// </summary>
	private void HandleButton4096Released(TTGuiButton theButton, PointerEventData theData)
	{
		if (TTGlobals.GetSetting(TTSetting.PurchasedPro))
		{
			TTGlobals.SetSettingExternalDisplayResolution(eExternalDisplayResolution.e4096);
		}
		else
		{
			itsMenuManager.CloseAll();
			itsMessageSystem.ShowTagtoolProMessage("Get <color=#ffffff>Tagtool Pro</color> to use this resolution!");
		}
	}

	protected override void HandleEventSettingsChange(System.Object arg1, TTSetting theSetting)
	{
		base.HandleEventSettingsChange(arg1, theSetting);

		// All six toggles are cleared before one is set, so at most one appears selected; a stored
		// value outside the six sizes leaves all of them off.
		if (theSetting == TTSetting.ExternalDisplayResolution)
		{
			itsButton800.SetToggled(false);
			itsButton1024.SetToggled(false);
			itsButton1280.SetToggled(false);
			itsButton1920.SetToggled(false);
			itsButton2048.SetToggled(false);
			itsButton4096.SetToggled(false);

			eExternalDisplayResolution theResolution = TTGlobals.GetSettingExternalDisplayResolution();
			if (theResolution == eExternalDisplayResolution.e800)
			{
				itsButton800.SetToggled(true);
			}
			else if (theResolution == eExternalDisplayResolution.e1024)
			{
				itsButton1024.SetToggled(true);
			}
			else if (theResolution == eExternalDisplayResolution.e1280)
			{
				itsButton1280.SetToggled(true);
			}
			else if (theResolution == eExternalDisplayResolution.e1920)
			{
				itsButton1920.SetToggled(true);
			}
			else if (theResolution == eExternalDisplayResolution.e2048)
			{
				itsButton2048.SetToggled(true);
			}
			else if (theResolution == eExternalDisplayResolution.e4096)
			{
				itsButton4096.SetToggled(true);
			}
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Both the selection and the badges are refreshed on every opening, so changes to the
		// resolution or to PurchasedPro made while the page was hidden are shown.
		HandleEventSettingsChange(null, TTSetting.ExternalDisplayResolution);
		UpdateIconPro();
	}
}

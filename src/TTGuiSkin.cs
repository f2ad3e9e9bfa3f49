/*
 * A named colour theme that holds one TTGuiControlStyle per control type and a selected flag.
 * Selecting or deselecting it raises a callback. TTGuiSkinManager fills the styles from skin text
 * and listens to EventSkinSelected to make a selected skin the current one.
 */
using UnityEngine;
using System.Collections.Generic;

public class TTGuiSkin
{
	/// <summary>
	/// The manager assigns parsed style sections to these values by position: the first kept
	/// section goes to eContainer, the next to eButton, and so on. Reordering these values changes
	/// which colours each control receives.
	/// </summary>
	public enum eControlType
	{
		eContainer,
		eButton,
		eToggle,
		eButtonMenu,
		eToggleMenu,
		eSliderBackground,
		eSliderForeground,
		eContainerMeta,
		eButtonMeta,
		eDeckItem,
		ePanelSwitcher,
		eButtonRecord
	}

	private string itsName;

	public System.Action<TTGuiSkin> EventSkinSelected;
	public System.Action<TTGuiSkin> EventSkinDeselected;

	private bool itsIsSelected;

	/// <summary>
	/// Filled by TTGuiSkinManager when skins are read. A control type with no entry makes
	/// GetControlStyle log and return null.
	/// </summary>
	public Dictionary<eControlType, TTGuiControlStyle> itsControlStyles = new Dictionary<eControlType, TTGuiControlStyle>();

	/// <summary>
	/// The initializers are grey defaults. The manager overwrites all ten colours of every style it
	/// parses.
	/// </summary>
	public class TTGuiControlStyle
	{
		public Color itsColorIconNormal = new Color(168.0f/255.0f, 168.0f/255.0f, 168.0f/255.0f, 1);
		public Color itsColorIconDisabled = new Color(64.0f/255.0f, 64.0f/255.0f, 64.0f/255.0f, 1);
		public Color itsColorIconPressed = new Color(1, 1, 1, 1);
		public Color itsColorIconToggled = new Color(1, 1, 1, 1);
		public Color itsColorIconHover = new Color(1, 1, 1, 1);
		public Color itsColorButtonNormal = new Color(38.0f/255.0f, 38.0f/255.0f, 38.0f/255.0f, 1);
		public Color itsColorButtonDisabled = new Color(26.0f/255.0f, 26.0f/255.0f, 26.0f/255.0f, 1);
		public Color itsColorButtonPressed = new Color(59.0f/255.0f, 59.0f/255.0f, 59.0f/255.0f, 1);
		public Color itsColorButtonToggled = new Color(38.0f/255.0f, 38.0f/255.0f, 38.0f/255.0f, 1);
		public Color itsColorButtonHover = new Color(1, 1, 1, 1);
	}

	public TTGuiSkin()
	{
	}

	public void SetName(string theName)
	{
		itsName = theName;
	}

	public string GetName()
	{
		return itsName;
	}

	/// <summary>
	/// The flag is set before the callback runs, so handlers already see GetSelected return true.
	/// </summary>
	public void SetSelected()
	{
		itsIsSelected = true;
		if(EventSkinSelected != null)
			EventSkinSelected(this);
	}

	public void SetDeselected()
	{
		itsIsSelected = false;
		if(EventSkinDeselected != null)
			EventSkinDeselected(this);
	}

	public bool GetSelected()
	{
		return itsIsSelected;
	}
}

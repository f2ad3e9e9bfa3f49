/*
 * Builds TTGuiSkin objects from the raw skin texts supplied by TTFileIO and keeps one of them
 * current. Restyles the controls registered with it whenever the current skin changes.
 * DORRATECAwake subscribes to the file reader's finished event; the handler parses every skin and
 * then picks the current one by the name stored in PlayerPrefs under "currentskin". Controls call
 * RegisterControl and are dropped again through their EventDestroy. Calling SetSelected on a
 * loaded skin routes through HandleEventSkinSelected to SetCurrentSkin, which stores the name and
 * restyles every registered control.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

public class TTGuiSkinManager : DORRATECObject
{
	public TTFileIO itsFileIO;
	public TTGUI itsGui;

	private TTGuiSkin itsSkinCurrent;
	public Dictionary<string, TTGuiSkin> itsSkins = new Dictionary<string, TTGuiSkin>();

	private List<TTGuiControl> itsGuiControls = new List<TTGuiControl>();

	public TTGuiSkinManager()
	{
	}

	public List<TTGuiSkin> GetSkins()
	{
		return DORRATECUtility.ToDynList(itsSkins.Values);
	}

	/// <summary>
	/// Runs the awake step by hand, then starts and styles every TTGuiControl under itsGui,
	/// inactive ones included. Styles resolve through itsSkinCurrent, so before skins are loaded
	/// GetControlStyle yields null for each control.
	/// </summary>
	public void ExecuteFromEditor()
	{
		DORRATECAwake();
		TTGuiControl[] controls = itsGui.GetComponentsInChildren<TTGuiControl>(true);

		foreach(TTGuiControl control in controls)
		{
			control.StartInternal();
			control.UpdateStyle(GetControlStyle(control.itsControlType));
		}
	}

	protected override void DORRATECAwake()
	{
		base.DORRATECAwake();
		itsFileIO.EventFinishedReadingSkins += HandleFinishedReadingSkins;
	}

	private static string StripComments(string s)
	{
	    string re = @"(@(?:""[^""]*"")+|""(?:[^""\n\\]+|\\.)*""|'(?:[^'\n\\]+|\\.)*')|//.*|/\*(?s:.*?)\*/";
	    return Regex.Replace(s, re, "$1");
	}

	/// <summary>
	/// Each skin text is split on '#'. Every section not starting with '&lt;' is one style: ten
	/// ';'-separated colours, each written as four ','-separated hex bytes in the order r,g,b,a.
	/// </summary>
	private void HandleFinishedReadingSkins()
	{
		foreach(String name in itsFileIO.GetSkinData().Keys)
		{
			TTGuiSkin guiSkin = new TTGuiSkin();
			guiSkin.EventSkinSelected += HandleEventSkinSelected;
			guiSkin.SetName(name);
			itsSkins.Add(name, guiSkin);

			string skindata = itsFileIO.GetSkinData()[name];

			if(skindata != string.Empty)
			{
				string skindataNoComment = StripComments(skindata);

				string[] styles = skindataNoComment.Split(new char[]{'#'});

				// Counts only kept sections, so sections skipped for '<' do not use up a control
				// type.
				int controlType = 0;

				for(int i = 0; i < styles.Length; i++)
				{
					string style = styles[i];

					if(style[0] == '<') continue;

					// Indices 0 to 4 are the icon colours and 5 to 9 are the button colours, each
					// in the order normal, disabled, pressed, toggled, hover.
					string[] colors = style.Split(new char[]{';'});

					TTGuiSkin.TTGuiControlStyle controlStyle = new TTGuiSkin.TTGuiControlStyle();

					controlStyle.itsColorIconNormal = ReadColor(colors[0]);
					controlStyle.itsColorIconDisabled = ReadColor(colors[1]);
					controlStyle.itsColorIconPressed = ReadColor(colors[2]);
					controlStyle.itsColorIconToggled = ReadColor(colors[3]);
					controlStyle.itsColorIconHover= ReadColor(colors[4]);

					controlStyle.itsColorButtonNormal = ReadColor(colors[5]);
					controlStyle.itsColorButtonDisabled = ReadColor(colors[6]);
					controlStyle.itsColorButtonPressed = ReadColor(colors[7]);
					controlStyle.itsColorButtonToggled = ReadColor(colors[8]);
					controlStyle.itsColorButtonHover= ReadColor(colors[9]);

					guiSkin.itsControlStyles.Add((TTGuiSkin.eControlType)controlType, controlStyle);

					controlType++;
				}
			}
		}

		// Chosen only after all skins are built. The result is null when the stored name, or
		// "default", was not among the loaded skins.
		itsSkinCurrent = GetCurrentSkin();
	}

	/// <summary>
	/// A null current skin or a missing entry both throw inside the try. The exception is logged
	/// and the method returns null, so callers must accept a null style.
	/// </summary>
	public TTGuiSkin.TTGuiControlStyle GetControlStyle(TTGuiSkin.eControlType theControlType)
	{
		try
		{
			return itsSkinCurrent.itsControlStyles[theControlType];
		}
		catch(Exception ex)
		{
			Debug.Log("No controly style for control: "+theControlType+", exception: "+ex);
		}

		return null;
	}

	/// <summary>
	/// Each component is hex-parsed and divided by 255. For example, "FF,80,00,FF" gives (1,
	/// 128/255 ≈ 0.502, 0, 1).
	/// </summary>
	private Color ReadColor(string theColorString)
	{
		string[] colorString = theColorString.Split(new char[]{','});

		float red = (float)Int32.Parse(colorString[0], NumberStyles.HexNumber) / (float)255;
		float green = (float)Int32.Parse(colorString[1], NumberStyles.HexNumber) / (float)255;
		float blue = (float)Int32.Parse(colorString[2], NumberStyles.HexNumber) / (float)255;
		float alpha = (float)Int32.Parse(colorString[3], NumberStyles.HexNumber) / (float)255;

		Color color = new Color(red, green, blue, alpha);

		return color;
	}

	/// <summary>
	/// Persists the name so the next load's GetCurrentSkin picks the same skin, then pushes the new
	/// styles to every registered control.
	/// </summary>
	public void SetCurrentSkin(TTGuiSkin theCurrentSkin)
	{
		PlayerPrefs.SetString("currentskin", theCurrentSkin.GetName());
		itsSkinCurrent = theCurrentSkin;

		UpdateStyleForControls();
	}

	/// <summary>
	/// Reads the name from PlayerPrefs on every call rather than returning itsSkinCurrent.
	/// </summary>
	public TTGuiSkin GetCurrentSkin()
	{
		string currentSkinName = PlayerPrefs.GetString("currentskin", "default");

		if(!itsSkins.ContainsKey(currentSkinName))
		{
			Debug.Log("skin with name: "+currentSkinName+" was not loaded!");
			return null;
		}

		TTGuiSkin currentSkin = itsSkins[currentSkinName];

		return currentSkin;
	}

	private void UpdateStyleForControls()
	{
		foreach(TTGuiControl control in itsGuiControls)
		{
			control.UpdateStyle(GetControlStyle(control.itsControlType));
		}
	}

	/// <summary>
	/// Subscribing to EventDestroy lets the list drop the control when it is destroyed. No style is
	/// applied here; that happens on the next skin change.
	/// </summary>
	public void RegisterControl(TTGuiControl theControl)
	{
		theControl.EventDestroy += HandleControlDestroyed;
		itsGuiControls.Add(theControl);
	}

	private void HandleControlDestroyed(TTGuiControl theControl)
	{
		itsGuiControls.Remove(theControl);
	}

	private void HandleEventSkinSelected(TTGuiSkin theSkin)
	{
		SetCurrentSkin(theSkin);
	}
}

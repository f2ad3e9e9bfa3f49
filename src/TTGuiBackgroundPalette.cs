/*
 * Builds a grid of colour buttons for picking the background colour, and passes the picked colour
 * to the shared data and the network client. Awake subscribes to the file reader's background
 * event. When that event fires, the read text replaces the built-in colour table, unless the text
 * is empty, and one button per colour is cloned from a template. Start looks up the data and
 * network objects that the press handler needs later. The first OnEnable after the buttons exist
 * toggles one preset button on.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Globalization;

public class TTGuiBackgroundPalette : MonoBehaviour
{
	// ----------------------------------------------------------------------------

	public TTFileIO itsFileIO;

	private TTData itsData;
	private bool itsIsInitialized = false;
	private TTNetworkClient itsNetworkClient;

	// GUI
	public RectTransform itsRectTransformContainer;
	public TTGuiButton itsButtonTemplate;
	
	TTGuiButton itsButtonToSelectAtStart;

	/// <summary>
	/// Built-in table, used when the read content is empty. Each entry is an RGB colour made from
	/// 0–255 components, and these entries are not darkened.
	/// </summary>
	private Color[] itsColorsBG = 
	{
		new Color(0,0,0),
		new Color(49f/255f, 49f/255f, 49f/255f),
		new Color(70f/255f, 70f/255f, 70f/255f),
		new Color(97f/255f, 95f/255f, 87f/255f),
		new Color(145f/255f, 140f/255f, 134f/255f),
		new Color(154f/255f, 154f/255f, 154f/255f),
		new Color(242f/255f, 242f/255f, 242f/255f),

		new Color(217f/255f, 82f/255f, 75f/255f),
		new Color(213f/255f, 145f/255f, 0),
		new Color(2f/255f, 156f/255f, 128f/255f),
		new Color(28f/255f, 143f/255f, 197f/255f),
		new Color(16f/255f, 70f/255f, 110f/255f),
	};

	// ----------------------------------------------------------------------------

	void Awake()
	{
		itsFileIO.EventFinishedReadingBackgrounds += HandleEventFinishedReadingBackgrounds;
	}

	// ----------------------------------------------------------------------------

	void Start()
	{
		itsData = DORRATECAccessor.GetObject<TTData>();
		itsNetworkClient = DORRATECAccessor.GetObject<TTNetworkClient>();
	}

	void HandleEventFinishedReadingBackgrounds ()
	{
		// An empty string here leaves the built-in table in place, because InitColors only
		// rebuilds the array when it gets content.
		string theContent = itsFileIO.GetBackgroundData();

		// The array is passed by ref so InitColors can swap in a new array of a different length.
		InitColors(ref itsColorsBG, theContent);

		InitGUIControls(itsRectTransformContainer);
	}

	/// <summary>
	/// Parses entries separated by ';', each made of three hex components separated by ','. For
	/// example "FF,80,00" gives (1, 0.502, 0), and the 0.3 lerp toward black then gives (0.7,
	/// 0.351, 0). A component that is not valid hex, or an entry with fewer than three parts, makes
	/// int.Parse throw or the index fail, and the parse stops.
	/// </summary>
	void InitColors(ref Color[] aColorArray, string theFileContent)
	{
		string theContent = theFileContent;

		if(theContent != string.Empty)
		{
			string[] theValues = theContent.Split(';');
			int theLength = theValues.Length;

			// One colour is made per ';'-separated part, so the new length comes entirely from the
			// file content.
			aColorArray = new Color[theLength];
			for(int i = 0; i < theLength; i++)
			{
				string[] theSplits = theValues[i].Split (',');
				float r = int.Parse(theSplits[0], NumberStyles.HexNumber) / 255f;
				float g = int.Parse(theSplits[1], NumberStyles.HexNumber) / 255f;
				float b = int.Parse(theSplits[2], NumberStyles.HexNumber) / 255f;
				aColorArray[i] = new Color(r, g, b);

				// BG color is darker than maker colors.
				aColorArray[i] = Color.Lerp(aColorArray[i], Color.black, 0.3f);
			}
		}
	}

	private void InitGUIControls(RectTransform theContainer)
	{
		// Six buttons go in each row. The row count uses integer division, so the 12 built-in
		// colours make two rows, and any colours beyond the last full row get no button.
		int theCount = 6;
		int theRows = itsColorsBG.Length / theCount;
		float theOffset = 0f;

		RectTransform theRectContainer = GetComponent<RectTransform>();
		// Both cell sizes come from the container width, so the cells are square. With theOffset
		// at 0, each cell is width / 6.
		float theButtonSizeX = (theRectContainer.rect.width - 2f * theOffset) / theCount;
		float theButtonSizeY = (theRectContainer.rect.width - 2f * theOffset) / theCount;

		TTGuiToggleGroup theToggleGroup = GetComponent<TTGuiToggleGroup>();

		int theIndex = 0;
		for (int j = 0; j < theRows; j++)
		{
			for (int i = 0; i < theCount; i++)
			{
				TTGuiButton theButton = Instantiate(itsButtonTemplate);
				theButton.gameObject.name = "color_" + itsColorsBG[theIndex];

				// StartInternal is called by hand right after cloning, before the button is
				// parented, positioned or coloured.
				theButton.StartInternal();

				// Set RectTransform.
				RectTransform theRectTransform = theButton.GetComponent<RectTransform>();
				// Passing false keeps the clone's local layout values instead of preserving its
				// world position.
				theRectTransform.SetParent(theContainer, false);

				// Set postion here for better readability.
				theRectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, theButtonSizeX * i, theButtonSizeX);
				// Example: with 50-unit cells, i = 2 and j = 1 put the button 100 from the left
				// and 50 from the top.
				theRectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, theButtonSizeY * j, theButtonSizeY);

				DORRATECUtility.SetScaleRecursively(theRectTransform, Vector3.one);
				DORRATECUtility.SetLPZ(theRectTransform, 0); 

				// itsIgnoreSkin is false only while SetColor runs, and it is left true afterwards.
				theButton.itsIgnoreSkin = false;
				theButton.SetColor(itsColorsBG[theIndex]);
				theButton.itsIgnoreSkin = true;

				// Set callback.
				theButton.EventPressed += HandleColorButtonPressed;

				// Add to toggle group.
				theToggleGroup.AddButton(theButton);

				theIndex++;

				// The 34th button created becomes the preset. If fewer than 34 buttons are built,
				// no preset is chosen and OnEnable does nothing.
				if(theIndex == 33) 
				{
					itsButtonToSelectAtStart = theButton;
				}
			}
		}

		// Destroy template.
		Destroy (itsButtonTemplate.gameObject);
	}

	// ----------------------------------------------------------------------------

	void OnEnable()
	{
		// This runs once. The flag is set only after a preset button exists, so an enable that
		// happens before the buttons are built is skipped, and a later enable tries again.
		if(itsIsInitialized == false && itsButtonToSelectAtStart != null) 
		{
			itsButtonToSelectAtStart.SetToggled(true);
			itsIsInitialized = true;
		}
	}

	// ----------------------------------------------------------------------------

	void HandleColorButtonPressed(TTGuiButton theButton, UnityEngine.EventSystems.PointerEventData theData)
	{
		// The colour is converted to HSL once, so the local data and the network message get the
		// same value.
		Color theColor = theButton.GetColor();
		Color theColorHSL = DORRATECUtility.RGB_to_HSL(theColor);

		itsData.SetBackgroundColorHSLA(theColorHSL, false);
		itsNetworkClient.SendChangeBackgroundColor(theColorHSL);
	}

	// ----------------------------------------------------------------------------
}

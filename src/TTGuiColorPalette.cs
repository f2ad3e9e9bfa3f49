/*
 * Builds a grid of colour buttons from a palette once the file reader reports that stored colours
 * are read, and forwards the colour of a pressed button through EventColorChanged. The same
 * palette fills three stacked containers (main, one above, one below), and every button joins one
 * toggle group. The button template is copied for each button and destroyed after all three
 * containers are built.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TTGuiColorPalette : TTGuiButton
{
    public TTFileIO itsFileIO;
    public Action<Color> EventColorChanged;
    public RectTransform itsRectTransformContainer;
    public RectTransform itsRectTransformContainerTop;
    public RectTransform itsRectTransformContainerBottom;
    public TTGuiButtonColor itsButtonTemplate;

    /// <summary>
    /// Default palette, kept when the stored colour text is empty.
    /// </summary>
    private Color[] itsColorsPaint = new Color[]{
                new Color(1f/255f,70f/255f,174f/255f),
                new Color(255f/255f,255f/255f,255f/255f),
                new Color(0f/255f,0f/255f,0f/255f),
                new Color(118f/255f,121f/255f,126f/255f),
                new Color(168f/255f,169f/255f,171f/255f),
                new Color(211f/255f,211f/255f,209f/255f),
                new Color(164f/255f,79f/255f,144f/255f),
                new Color(221f/255f,44f/255f,124f/255f),
                new Color(254f/255f,102f/255f,16f/255f),
                new Color(0f/255f,164f/255f,137f/255f),
                new Color(0f/255f,177f/255f,187f/255f),
                new Color(218f/255f,210f/255f,223f/255f),
                new Color(253f/255f,201f/255f,215f/255f),
                new Color(249f/255f,230f/255f,216f/255f),
                new Color(149f/255f,188f/255f,170f/255f),
                new Color(193f/255f,226f/255f,231f/255f)};


    protected override void DORRATECAwake()
    {
        base.DORRATECAwake();
        // Subscribed in awake so the buttons are built once the reader finishes, not before the
        // colours are known.
        itsFileIO.EventFinishedReadingColors += HandleEventFinishedReadingColors;
    }

    private void HandleEventFinishedReadingColors()
    {
        string colorString = itsFileIO.GetColorData();
        InitColors(ref itsColorsPaint, colorString);
        InitGUIControls(itsRectTransformContainer);
        InitGUIControls(itsRectTransformContainerTop);
        InitGUIControls(itsRectTransformContainerBottom);
        GameObject.Destroy(itsButtonTemplate.gameObject);
    }

    /// <summary>
    /// Entries are separated by ';' and each holds three comma-separated hex channels, e.g.
    /// "FF,80,00" gives 1, 128/255, 0. An empty string leaves the array unchanged, and a non-empty
    /// one replaces it at the parsed length.
    /// </summary>
    private void InitColors(ref Color[] aColorArray, string theFileContent)
    {
        string colorsToRead = theFileContent;
        if (colorsToRead != string.Empty)
        {
            string[] colorStrings = colorsToRead.Split(';');
            int colorCount = colorStrings.Length;
            aColorArray = new Color[colorCount];

            for (int i = 0; i < colorCount; i++)
            {
                string[] rgb = colorStrings[i].Split(',');
                float r = int.Parse(rgb[0], System.Globalization.NumberStyles.HexNumber) / 255f;
                float g = int.Parse(rgb[1], System.Globalization.NumberStyles.HexNumber) / 255f;
                float b = int.Parse(rgb[2], System.Globalization.NumberStyles.HexNumber) / 255f;
                aColorArray[i] = new Color(r, g, b);
            }
        }
    }

    private void InitGUIControls(RectTransform theContainer)
    {
        // Three buttons sit side by side in each line; columns is the number of lines stacked
        // downward, using integer division, so 16 colours give 5 lines and 15 buttons.
        int rows = 3;
        int columns = itsColorsPaint.Length / rows;

        float insetLeft = 0;
        RectTransform rectTransform = GetComponent<RectTransform>();

        // The truncated pixel size sets the horizontal place, and the float size plus 0.15 sets
        // the vertical one. Example: width 100 gives 33 and about 33.48.
        int buttonSizePixel = (int)((rectTransform.rect.width - 2 * insetLeft) / rows);
        float buttonSize = (rectTransform.rect.width - 2 * insetLeft) / rows;
        buttonSize += 0.15f;

        float buttonHeight = columns * buttonSize;
        // The main container starts at the top, the bottom one one block below it and the top one
        // one block above it, each as tall as the whole grid.
        itsRectTransformContainer.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, buttonHeight);
        itsRectTransformContainerBottom.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, buttonHeight, buttonHeight);
        itsRectTransformContainerTop.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, -buttonHeight, buttonHeight);



        TTGuiToggleGroupColor toggleGroup = GetComponent<TTGuiToggleGroupColor>();
        int index = 0;

        for (int i = 0; i < columns; i++)
        {

            for (int j = 0; j < rows; j++)
            {
                TTGuiButtonColor buttonColor = GameObject.Instantiate(itsButtonTemplate);
                // Started by hand so the copy is ready before its colour and event are set.
                buttonColor.StartInternal();
                RectTransform buttonRectTransform = buttonColor.GetComponent<RectTransform>();
                buttonRectTransform.SetParent(theContainer, false);
                buttonRectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, buttonSize * i, buttonSize);
                buttonRectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, buttonSizePixel * j, buttonSizePixel);
                DORRATECUtility.SetScaleRecursively(buttonRectTransform, Vector3.one);
                DORRATECUtility.SetLPZ(buttonRectTransform, 0f);

                // index runs across each line, then down to the next line.
                buttonColor.SetColor(itsColorsPaint[index]);
                buttonColor.EventPressed += HandleColorButtonPressed;
                toggleGroup.AddButton(buttonColor);
                index++;
            }
        }

    }

    private void HandleColorButtonPressed(TTGuiButtonColor theButton)
    {
        if (EventColorChanged != null) EventColorChanged(theButton.GetColor());
    }
}

/*
 * Runs a modal text entry panel centred on the canvas. Open picks the set of forbidden filename
 * characters, shows the panel and sets the text, icon and translated title. Each typed character
 * passes MyValidate, which blocks forbidden ones. Ending the edit calls Close, which hands the
 * text to EventFinishedInput, using "unnamed" for empty input, and hides the panel.
 */
using DORRATEC;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TTGuiPanelInput : TTGuiControl
{
    public Action<string> EventFinishedInput;

    public TTGuiInputField  itsInputField;
    public Image            itsInputFieldIcon;
    public Text             itsInputFieldTitle;
    public RectTransform    itsPanel;

    /// <summary>
    /// Set by Open to one of the two arrays below, so Open must run before typing is validated.
    /// </summary>
    char[]                  itsForbiddenCharacters;

    private char[]          itsForbiddenCharactersWithDots = new char[] {
        '<', '>', ':', '"', '/', '\\', '|', '?', '*', '.'
    };
    private char[]          itsForbiddenCharactersWithoutDots = new char[] {
        '<', '>', ':', '"', '/', '\\', '|', '?', '*'
    };

    void Start()
    {
        itsInputField.onEndEdit.AddListener(delegate { StopInput(); });
        // onValidateInput lets this code replace each typed character, and a returned '\0' keeps
        // the character out of the field.
        itsInputField.onValidateInput += delegate (string input, int charIndex, char addedChar) { return MyValidate(addedChar); };

        // The panel starts hidden and is shown only by Open.
        gameObject.SetActive(false);

        // The top inset is half the reference height minus half the panel height, so the panel
        // sits centred vertically. With a reference height of 1536 and a panel 200 high, the inset
        // is 668.
        float aSize = itsPanel.rect.height;
        float aY = itsCanvasScaler.referenceResolution.y / 2;
        itsPanel.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, aY - aSize/2, aSize);
    }

    /// <summary>
    /// Returns the character unchanged unless it is in the current forbidden set, in which case it
    /// returns '\0'.
    /// </summary>
    private char MyValidate(char theCharToValidate)
    {
        // If not allowed we set the addedChar to '\0'

        foreach (char aChar in itsForbiddenCharacters)
        {
            if(aChar == theCharToValidate)
            {
                theCharToValidate = '\0';
                break;
            }
        }

        return theCharToValidate;
    }

    /// <summary>
    /// Shows the Keyboard above an Inputfield and makes it possible to type into the Inputfield.
    /// theSprite is the icon of the Input
    /// theText is the initial value of the Inputfield
    /// theTitle is the heading of the Inputfield
    /// </summary>
    public void Open(Sprite theSprite, string theText = "", string theTitle = "", bool theAllowDots = false)
    {
        // The set with '.' is the default, and theAllowDots switches to the set without it, so
        // dots are blocked unless the caller asks for them.
        itsForbiddenCharacters = itsForbiddenCharactersWithDots;

        if (theAllowDots)
        {
            itsForbiddenCharacters = itsForbiddenCharactersWithoutDots;
        }

        gameObject.SetActive(true);

        // The input field gets the UI focus before its text is set, so typing goes straight into
        // it.
        EventSystem.current.SetSelectedGameObject(itsInputField.gameObject);
        itsInputField.text = theText;
        itsInputFieldIcon.sprite = theSprite;
        itsInputFieldTitle.text = DORRATEC.GetText.GetTranslation(theTitle);
    }

    public void Close()
    {
        // Without a subscriber the text is dropped, but the panel still hides.
        if(EventFinishedInput != null)
        {
            string aInputText = itsInputField.text;
            if (aInputText == string.Empty)
                aInputText = "unnamed";
            EventFinishedInput(aInputText);
        }
            
        gameObject.SetActive(false);
    }

    void StopInput()
    {
        Close();
    }

    void OnValueChanged()
    {
        string aText = itsInputField.text;
        itsInputField.text = aText + "1";
    }
}

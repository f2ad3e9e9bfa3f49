using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Radio behaviour for colour buttons: when a button of the group is toggled on by a press, the others are toggled off.
/// </summary>
public class TTGuiToggleGroupColor : MonoBehaviour
{
    private List<TTGuiButtonColor> itsButtons = new List<TTGuiButtonColor>();

    #region PUBLIC

    public void AddButton(TTGuiButtonColor theButton)
    {
        // Adding a button twice would subscribe the handler twice, so duplicates are ignored.
        if (itsButtons.Contains(theButton))
        {
            return;
        }
        itsButtons.Add(theButton);
        theButton.EventPressed += HandleEventButtonPressed;
    }

    #endregion

    #region PRIVATE

    private void HandleEventButtonPressed(TTGuiButtonColor thePressedButton)
    {
        // A press that turns its button off changes nothing else, so the group can end up with no
        // button on.
        if (!thePressedButton.GetToggled())
        {
            return;
        }
        foreach (TTGuiButtonColor aButton in itsButtons)
        {
            if (aButton != thePressedButton && aButton != null)
            {
                aButton.SetToggled(false);
            }
        }
    }

    #endregion
}

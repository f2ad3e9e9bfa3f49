/*
 * Builds one entry of the skin list menu, showing a skin's name with More, Trash and Rename
 * sub-buttons. SetSkin binds the skin, and StartInternal wires the sub-buttons. Pressing More
 * expands this entry and collapses its siblings under the same parent. Rename sets the new name
 * through the shared input panel.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using SimpleJSON;
using TinyTeam.UI;

public class TTGuiButtonSkinMenuEntry : TTGuiButton
{
    public bool itsShowSubbuttons = true;
    public TTGuiButton itsButtonMore;
    public TTGuiButton itsButtonTrash;
    public TTGuiButton itsButtonRename;

    TTGuiSkin itsSkin;
    TTGuiPanelInput itsPanelSkinRename;

    /// <summary>
    /// Trash and Rename start hidden and their handlers are subscribed before the base setup runs.
    /// All three are hidden when sub-buttons are off.
    /// </summary>
    public override void StartInternal()
    {
        itsButtonTrash.gameObject.SetActive(false);
        itsButtonTrash.EventReleased += this.HandleButtonTrashReleased;
        itsButtonRename.gameObject.SetActive(false);
        itsButtonRename.EventReleased += this.HandleButtonRenameReleased;
        itsButtonMore.EventReleased += this.HandleButtonMoreReleased;

        base.StartInternal();

        if (itsShowSubbuttons == false)
        {
            itsButtonMore.gameObject.SetActive(false);
            itsButtonTrash.gameObject.SetActive(false);
            itsButtonRename.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The input panel is shared, so this handler unsubscribes itself once it has run. Otherwise a
    /// later rename would also rename this skin. The skin takes the new name and the label shows
    /// it.
    /// </summary>
    void HandleEventPanelSkinRenameFinishedInput(string theText)
    {
        itsSkin.SetName(theText);
        
        itsPanelSkinRename.EventFinishedInput -= this.HandleEventPanelSkinRenameFinishedInput;

        this.SetText(theText);
    }

    /// <summary>
    /// At most one sibling entry under the parent ends up expanded.
    /// </summary>
    private void HandleButtonMoreReleased(TTGuiButton theButton, UnityEngine.EventSystems.PointerEventData theData)
    {
        var aParent = this.transform.parent;

        var aButtons = aParent.GetComponentsInChildren<TTGuiButtonSkinMenuEntry>();

        foreach (var aButton in aButtons)
        {
            if (aButton == this)
            {
                aButton.ExpandSubButtons(true);
            }
            else
            {
                aButton.ExpandSubButtons(false);
            }
        }
    }

    public void HandleButtonRenameReleased(TTGuiButton theButton, UnityEngine.EventSystems.PointerEventData theData)
    {
        itsPanelSkinRename = DORRATECAccessor.GetObject<TTGuiPanelInput>();
        itsPanelSkinRename.EventFinishedInput += this.HandleEventPanelSkinRenameFinishedInput;
        // The panel opens with no sprite and is prefilled with the current skin name.
        itsPanelSkinRename.Open(null, itsSkin.GetName(), "Please enter the skin name", false);
    }
    
    /// <summary>
    /// With sub-buttons off this returns without changing visibility, which relies on StartInternal
    /// having hidden them. Otherwise expanding swaps More for Trash and Rename.
    /// </summary>
    public void ExpandSubButtons(bool theExpand)
    {
        if (itsShowSubbuttons == false)
        {
            return;
        }
        else if (theExpand)
        {
            itsButtonMore.gameObject.SetActive(false);
            itsButtonTrash.gameObject.SetActive(true);
            itsButtonRename.gameObject.SetActive(true);
        }
        else
        {
            itsButtonMore.gameObject.SetActive(true);
            itsButtonTrash.gameObject.SetActive(false);
            itsButtonRename.gameObject.SetActive(false);
        }
    }

    private void HandleButtonTrashReleased(TTGuiButton theButton, UnityEngine.EventSystems.PointerEventData theData)
    {
    }

    public void SetSkin(TTGuiSkin theSkin)
    {
        itsSkin = theSkin;

        itsLabel.text = itsSkin.GetName();
    }

    public TTGuiSkin GetSkin()
    {
        return itsSkin;
    }
}

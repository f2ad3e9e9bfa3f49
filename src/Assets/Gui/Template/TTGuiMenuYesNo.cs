/*
 * Shows a yes/no prompt whose two buttons run optional actions supplied by the caller and then
 * close every menu through the menu manager. Callers set the text and actions with SetText,
 * SetEventYes and SetEventNo before enabling the panel, because OnEnable lays out the buttons from
 * the actions that are set: each button takes half the panel when both actions exist, and one
 * button fills the panel when the other action is null. The manager is looked up in StartInternal,
 * so OnEnable skips the layout until that has run.
 */
using UnityEngine;
using UnityEngine.UI;
using DORRATEC;
using UnityEngine.EventSystems;
using System;

public class TTGuiMenuYesNo : TTGuiControl
{
    TTGuiMenuManager	itsMenuManager;

    public RectTransform        itsPanelMenu;
    public TTGuiButton          itsButtonYes;
    public TTGuiButton          itsButtonNo;
    public Text                 itsText;

    /// <summary>
    /// A null action means the button does nothing beyond closing the menus, and OnEnable also
    /// hides that button.
    /// </summary>
    Action                      itsEventYes;
    Action                      itsEventNo;

    public override void StartInternal()
    {
        base.StartInternal();

        itsMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();

        itsButtonYes.EventReleased += HandleButtonYesReleased;
        itsButtonNo.EventReleased += HandleButtonNoReleased;
    }

    /// <summary>
    /// The action runs before CloseAll, so the action executes while the menus are still open.
    /// </summary>
    void HandleButtonYesReleased(TTGuiButton theButton, PointerEventData theData)
    {
        if (itsEventYes != null)
            itsEventYes();

        itsMenuManager.CloseAll();
    }

    void HandleButtonNoReleased(TTGuiButton theButton, PointerEventData theData)
    {
        if (itsEventNo != null)
            itsEventNo();

        itsMenuManager.CloseAll();
    }

    public void SetEventYes(Action theEventYes)
    {
        itsEventYes = theEventYes;
    }

    public void SetEventNo(Action theEventNo)
    {
        itsEventNo = theEventNo;
    }

    public void SetText(string theText)
    {
        itsText.text = theText;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // itsMenuManager stays null until StartInternal has run, so an enable that comes before it
        // leaves the layout untouched.
        if (itsMenuManager != null)
        {
            itsButtonNo.gameObject.SetActive(true);
            itsButtonYes.gameObject.SetActive(true);

            // Both buttons are first made visible and given half the panel width, then one of them
            // may be hidden and the other widened. With a width of 600, Yes spans 0 to 300 and No
            // spans 300 to 600.
            float aWidth = itsPanelMenu.rect.width;
            itsButtonYes.GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, aWidth / 2);
            itsButtonNo.GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, aWidth / 2, aWidth / 2);

            // The No check comes first, so when both actions are null, No is hidden and Yes fills
            // the whole width.
            if (itsEventNo == null)
            {
                itsButtonNo.gameObject.SetActive(false);
                itsButtonYes.GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, aWidth);
            }
            else if (itsEventYes == null)
            {
                itsButtonYes.gameObject.SetActive(false);
                itsButtonNo.GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, aWidth);
            }
        }
    }
}

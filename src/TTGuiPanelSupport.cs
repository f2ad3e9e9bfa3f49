/*
 * Support panel whose buttons act on release: one opens a website, one opens a Facebook group, and
 * one opens a prefilled mail message. The back button's handler does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class TTGuiPanelSupport : TTGuiControl {

    public TTGuiButton itsButtonWebsite;
    public TTGuiButton itsButtonFBGroup;
    public TTGuiButton itsButtonEmail;
    public TTGuiButton itsButtonBack;

	// Use this for initialization
	void Start () {

        itsButtonWebsite.EventReleased += HandleEventButtonWebsiteReleased;
        itsButtonFBGroup.EventReleased += HandleEventButtonFBGroupReleased;
        itsButtonEmail.EventReleased += HandleEventButtonEmailReleased;
        itsButtonBack.EventReleased += HandleEventButtonBackReleased;
    }

    void SendEmail()
    {
        string email = "support@maker.example";
        // The subject and body are percent-escaped so they can be placed in the mailto query
        // string.
        string subject = MyEscapeURL("My Message");
        string body = MyEscapeURL("Sent from Tagtool");
        Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
    }
    string MyEscapeURL(string url)
    {
        return WWW.EscapeURL(url).Replace("+", "%20");
    }

    void HandleEventButtonWebsiteReleased(TTGuiButton theButton, UnityEngine.EventSystems.PointerEventData theData)
    {
        Application.OpenURL("http://www.maker.example");
    }

    void HandleEventButtonFBGroupReleased(TTGuiButton theButton, UnityEngine.EventSystems.PointerEventData theData)
    {
        Application.OpenURL("https://www.facebook.com/groups/tagtool/");
    }

    void HandleEventButtonEmailReleased(TTGuiButton theButton, UnityEngine.EventSystems.PointerEventData theData)
    {
        SendEmail();
    }

    void HandleEventButtonBackReleased(TTGuiButton theButton, UnityEngine.EventSystems.PointerEventData theData)
    {
    }
}

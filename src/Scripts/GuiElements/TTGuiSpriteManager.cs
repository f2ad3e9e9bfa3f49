using UnityEngine;

/// <summary>
/// Hands out the icons that code puts into messages and input panels. The scene sets the sprites.
/// </summary>
public class TTGuiSpriteManager : DORRATECObject
{
    public Sprite itsSpriteMessage;
    public Sprite itsSpritePerson;
    public Sprite itsSpriteWlan;
    public Sprite itsSpriteDeck;

    #region PUBLIC

    public Sprite GetSpriteMessage()
    {
        return itsSpriteMessage;
    }

    public Sprite GetSpritePerson()
    {
        return itsSpritePerson;
    }

    public Sprite GetSpriteWlan()
    {
        return itsSpriteWlan;
    }

    public Sprite GetSpriteDeck()
    {
        return itsSpriteDeck;
    }

    #endregion
}

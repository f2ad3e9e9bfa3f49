using UnityEngine;

/// <summary>
/// Hands out the icons that code puts into messages and input panels. The scene sets the sprites;
/// one that is not set gets a blank placeholder.
/// </summary>
public class TTGuiSpriteManager : DORRATECObject
{
    public Sprite itsSpriteMessage;
    public Sprite itsSpritePerson;
    public Sprite itsSpriteWlan;
    public Sprite itsSpriteDeck;

    #region UNITY

    protected override void DORRATECAwake()
    {
        base.DORRATECAwake();
        itsSpriteMessage = GetOrCreate(itsSpriteMessage);
        itsSpritePerson = GetOrCreate(itsSpritePerson);
        itsSpriteWlan = GetOrCreate(itsSpriteWlan);
        itsSpriteDeck = GetOrCreate(itsSpriteDeck);
    }

    #endregion

    #region PRIVATE

    private static Sprite GetOrCreate(Sprite theSprite)
    {
        if (theSprite != null)
        {
            return theSprite;
        }
        return Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
    }

    #endregion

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

// Stand-in for Unity's Sprite: a texture and the rectangle of it the sprite shows.
namespace UnityEngine
{
	public class Sprite : Object
	{
		private Sprite()
		{
		}

		public Texture2D texture { get; private set; }

		public static Sprite Create(Texture2D theTexture, Rect theRect, Vector2 thePivot)
		{
			Sprite aSprite = new Sprite();
			aSprite.texture = theTexture;
			return aSprite;
		}
	}
}

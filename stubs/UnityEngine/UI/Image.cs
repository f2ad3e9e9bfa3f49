// Stand-in for Unity's Image: a sprite with colour, type and fill amount held as data.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
		public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }

		private Sprite m_Sprite;
		private Sprite itsOverrideSprite;
		private float itsFillAmount = 1.0f;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		public Sprite overrideSprite
		{
			get { return itsOverrideSprite != null ? itsOverrideSprite : m_Sprite; }
			set { itsOverrideSprite = value; }
		}

		public Type type = Type.Simple;
		public FillMethod fillMethod = FillMethod.Radial360;
		public bool preserveAspect;
		public bool fillClockwise = true;
		public int fillOrigin;

		public float fillAmount
		{
			get { return itsFillAmount; }
			set { itsFillAmount = Mathf.Clamp01(value); }
		}

		public override Texture mainTexture
		{
			get { return overrideSprite != null ? overrideSprite.texture : null; }
		}
	}
}

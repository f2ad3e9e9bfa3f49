// Stand-in for Unity's Image: a sprite with colour held as data.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		private Sprite m_Sprite;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}
	}
}

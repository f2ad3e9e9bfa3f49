// Stand-in for Unity's Text: the string and its font settings held as data (nothing laid out or drawn).
namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		protected string m_Text = "";

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}

		public Font font;
		public int fontSize = 14;
		public FontStyle fontStyle = FontStyle.Normal;
		public TextAnchor alignment = TextAnchor.UpperLeft;
		public bool supportRichText = true;
		public bool resizeTextForBestFit;
		public int resizeTextMinSize = 10;
		public int resizeTextMaxSize = 40;
		public float lineSpacing = 1.0f;
		public HorizontalWrapMode horizontalOverflow = HorizontalWrapMode.Wrap;
		public VerticalWrapMode verticalOverflow = VerticalWrapMode.Truncate;
	}
}

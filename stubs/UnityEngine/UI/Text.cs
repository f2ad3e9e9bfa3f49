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
		public TextAnchor alignment = TextAnchor.UpperLeft;
	}
}

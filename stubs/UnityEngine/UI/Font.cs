// Stand-in for Unity's Font: a named placeholder (no glyphs are rendered).
namespace UnityEngine
{
	public sealed class Font : Object
	{
		public Font() { }
	}
}

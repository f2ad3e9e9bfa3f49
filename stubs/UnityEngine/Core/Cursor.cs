// Stand-in for Unity's Cursor: the visibility is kept as data.
namespace UnityEngine
{
	public static class Cursor
	{
		public static bool visible { get; set; } = true;
	}
}

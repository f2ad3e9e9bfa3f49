// Stand-in for Unity's HorizontalOrVerticalLayoutGroup: spacing and child flags held as data.
namespace UnityEngine.UI
{
	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing;
	}
}

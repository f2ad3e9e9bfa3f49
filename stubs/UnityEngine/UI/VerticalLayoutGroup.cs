// Stand-in for Unity's VerticalLayoutGroup: a layout group held as data.
namespace UnityEngine.UI
{
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}
}

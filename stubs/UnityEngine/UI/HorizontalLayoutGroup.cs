// Stand-in for Unity's HorizontalLayoutGroup: a layout group held as data.
namespace UnityEngine.UI
{
	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}
}

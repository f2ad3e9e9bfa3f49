// Stand-in for Unity's Scrollbar: a Selectable the scripts show and hide.
namespace UnityEngine.UI
{
	public class Scrollbar : Selectable
	{
	}
}

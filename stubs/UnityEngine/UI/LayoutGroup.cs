// Stand-in for Unity's LayoutGroup: the settings held as data (children are not laid out).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class LayoutGroup : UIBehaviour
	{
	}
}

// Stand-in for Unity's Mask: clips its children's graphics in Unity; here the flags are held as data.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Mask : UIBehaviour
	{
	}
}

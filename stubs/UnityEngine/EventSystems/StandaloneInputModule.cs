// Stand-in for Unity's StandaloneInputModule: a scene component the scripts reference; PointerInput does its work.
namespace UnityEngine.EventSystems
{
	public class StandaloneInputModule : UIBehaviour
	{
	}
}

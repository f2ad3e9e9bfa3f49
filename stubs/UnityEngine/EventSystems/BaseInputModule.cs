// Stand-in for Unity's BaseInputModule: the player's PointerInput delivers the events instead.
namespace UnityEngine.EventSystems
{
	public abstract class BaseInputModule : UIBehaviour
	{
	}
}

// Stand-in for Unity's UNet PlayerController: a parameter type of NetworkManager.OnServerRemovePlayer only.
namespace UnityEngine.Networking
{
	public class PlayerController
	{
	}
}

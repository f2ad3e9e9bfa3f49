// Stand-in for Unity's StandaloneInputModule: a scene component the scripts reference; PointerInput does its work.
namespace UnityEngine.EventSystems
{
	public class StandaloneInputModule : BaseInputModule
	{
		public string horizontalAxis = "Horizontal";
		public string verticalAxis = "Vertical";
		public string submitButton = "Submit";
		public string cancelButton = "Cancel";
		public bool forceModuleActive;
	}
}

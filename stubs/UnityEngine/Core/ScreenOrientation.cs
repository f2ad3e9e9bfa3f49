// Stand-in for Unity's ScreenOrientation.
namespace UnityEngine
{
	public enum ScreenOrientation
	{
		LandscapeLeft = 3,
		AutoRotation = 5
	}
}

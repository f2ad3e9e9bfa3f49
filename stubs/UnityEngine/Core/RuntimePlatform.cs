// Stand-in for Unity's RuntimePlatform: the platforms the scripts compare with, and Linux that this machine is.
namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		IPhonePlayer = 8,
		LinuxPlayer = 13,
		tvOS = 31
	}
}

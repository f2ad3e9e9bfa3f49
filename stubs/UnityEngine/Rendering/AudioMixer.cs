// Stand-in for Unity's Audio.AudioMixer: the scripts only name the namespace UnityEngine.Audio (a namespace needs a type to exist); plays nothing.
namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
	}
}

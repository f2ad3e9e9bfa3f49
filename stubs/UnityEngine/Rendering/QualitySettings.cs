// Stand-in for Unity's QualitySettings: the values the scripts set are kept.
namespace UnityEngine
{
	public static class QualitySettings
	{
		public static int antiAliasing { get; set; }
	}
}

// Stand-in for Unity's Time: the engine's frame loop advances it a fixed 1/60 s per frame.
namespace UnityEngine
{
	public static class Time
	{
		public const float kFrameTime = 1f / 60f;

		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; } = kFrameTime;
		public static int frameCount { get; internal set; }

		internal static void Reset()
		{
			time = 0f;
			deltaTime = kFrameTime;
			frameCount = 0;
		}

		internal static void Advance()
		{
			frameCount++;
			deltaTime = kFrameTime;
			time += kFrameTime;
		}
	}
}

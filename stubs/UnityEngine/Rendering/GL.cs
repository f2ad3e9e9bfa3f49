// Stand-in for Unity's GL: immediate-mode drawing, which draws nothing here.
namespace UnityEngine
{
	public static class GL
	{
		public const int LINES = 1;

		public static void PushMatrix()
		{
		}

		public static void PopMatrix()
		{
		}

		public static void Begin(int theMode)
		{
		}

		public static void End()
		{
		}

		public static void Color(Color theColor)
		{
		}

		public static void Vertex3(float theX, float theY, float theZ)
		{
		}
	}
}

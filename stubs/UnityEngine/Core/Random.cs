// Stand-in for Unity's Random: Range as Unity defines it (float max inclusive, int max exclusive).
namespace UnityEngine
{
	public static class Random
	{
		private static System.Random itsRandom = new System.Random();

		public static float Range(float theMin, float theMax)
		{
			return theMin + (float)itsRandom.NextDouble() * (theMax - theMin);
		}
	}
}

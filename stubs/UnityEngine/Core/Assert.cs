// Stand-in for Unity's Assertions.Assert: real checks that log an error when they fail.
namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static void IsTrue(bool theCondition)
		{
			IsTrue(theCondition, null);
		}

		public static void IsTrue(bool theCondition, string theMessage)
		{
			if (!theCondition)
			{
				Debug.LogError("Assertion failed. Value was False" + (theMessage == null ? "" : ": " + theMessage));
			}
		}
	}
}

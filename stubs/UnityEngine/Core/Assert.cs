// Stand-in for Unity's Assertions.Assert: the scripts only name its namespace in `using`, which needs a type to exist outside this assembly.
namespace UnityEngine.Assertions
{
	public static class Assert
	{
	}
}

// Stand-in for Unity's Resources: there are no unloadable assets, the operation is done at once.
namespace UnityEngine
{
	public static class Resources
	{
		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation anOperation = new AsyncOperation();
			anOperation.isDone = true;
			return anOperation;
		}
	}
}

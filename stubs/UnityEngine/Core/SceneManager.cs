// Stand-in for Unity's SceneManager: the app has one scene (the player builds it); other scene calls are logged.
namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static AsyncOperation UnloadSceneAsync(string theSceneName)
		{
			Debug.Log("SceneManager.UnloadSceneAsync: no scene '" + theSceneName + "' is loaded.");
			AsyncOperation anOperation = new AsyncOperation();
			anOperation.isDone = true;
			return anOperation;
		}
	}
}

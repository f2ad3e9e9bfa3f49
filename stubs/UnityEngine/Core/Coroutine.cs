// Stand-in for Unity's Coroutine: the handle StartCoroutine returns; another coroutine may wait for it.
namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal bool itsIsDone;
	}
}

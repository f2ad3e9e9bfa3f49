// Stand-in for Unity's WaitForEndOfFrame: the coroutine resumes after LateUpdate of the frame.
namespace UnityEngine
{
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}
}

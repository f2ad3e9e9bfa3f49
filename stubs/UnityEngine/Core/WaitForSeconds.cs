// Stand-in for Unity's WaitForSeconds: the coroutine resumes once Time.time has moved on by the seconds.
namespace UnityEngine
{
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float itsSeconds;

		public WaitForSeconds(float theSeconds)
		{
			itsSeconds = theSeconds;
		}
	}
}

// Stand-in for Unity's YieldInstruction: the base of the things a coroutine waits for.
namespace UnityEngine
{
	public class YieldInstruction
	{
	}
}

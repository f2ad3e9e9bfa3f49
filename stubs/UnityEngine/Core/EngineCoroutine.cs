// Part of the stand-in engine: one running coroutine (its stack of nested enumerators and what it waits for).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	internal sealed class EngineCoroutine
	{
		internal MonoBehaviour itsOwner;
		internal readonly Stack<IEnumerator> itsStack = new Stack<IEnumerator>();
		internal readonly Coroutine itsHandle = new Coroutine();
		internal object itsWaitingFor;
		internal float itsResumeTime;
		internal int itsLastStepFrame;
		internal bool itsIsFinished;
	}
}

// Stand-in for Unity's UnityEvent: a list of listeners called in order by Invoke.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	/// <summary>
	/// Only listeners added by code are kept; Unity also invokes inspector-set ones.
	/// </summary>
	public class UnityEvent
	{
		private readonly List<UnityAction> itsListeners = new List<UnityAction>();

		public void AddListener(UnityAction theCall) { itsListeners.Add(theCall); }

		public void Invoke()
		{
			foreach (UnityAction aCall in itsListeners.ToArray())
			{
				aCall();
			}
		}
	}

	public class UnityEvent<T0>
	{
		private readonly List<UnityAction<T0>> itsListeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> theCall) { itsListeners.Add(theCall); }

		public void Invoke(T0 theArg0)
		{
			foreach (UnityAction<T0> aCall in itsListeners.ToArray())
			{
				aCall(theArg0);
			}
		}
	}
}

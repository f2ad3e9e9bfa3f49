using System;
using System.Collections.Generic;

namespace DORRATEC.Threading
{
	/// <summary>
	/// A queue of actions keyed by id: dispatching an id again replaces its waiting action;
	/// ProcessOneCommand runs the oldest waiting one.
	/// </summary>
	public class Dispatcher
	{
		private List<Guid> itsOrder = new List<Guid>();
		private Dictionary<Guid, Action> itsActions = new Dictionary<Guid, Action>();

		#region PUBLIC

		public void Dispatch(Guid theID, Action theAction)
		{
			if (!itsActions.ContainsKey(theID))
			{
				itsOrder.Add(theID);
			}
			itsActions[theID] = theAction;
		}

		public void ClearDispatch(Guid theID)
		{
			itsOrder.Remove(theID);
			itsActions.Remove(theID);
		}

		public void ProcessOneCommand()
		{
			if (itsOrder.Count == 0)
			{
				return;
			}
			Guid anID = itsOrder[0];
			Action anAction = itsActions[anID];
			ClearDispatch(anID);
			if (anAction != null)
			{
				anAction();
			}
		}

		#endregion
	}
}

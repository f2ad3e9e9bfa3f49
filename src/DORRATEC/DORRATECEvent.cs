using System;

/// <summary>
/// An event whose action the scene configures; Trigger() runs it.
/// </summary>
public class DORRATECEvent : DORRATECObject
{
	public Action itsAction;

	#region PUBLIC

	public void Trigger()
	{
		if (itsAction != null)
		{
			itsAction();
		}
	}

	#endregion
}

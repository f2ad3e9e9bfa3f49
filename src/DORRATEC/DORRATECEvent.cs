using System;

/// <summary>
/// An event whose action the scene configures; Trigger() runs it.
/// </summary>
public class DORRATECEvent : DORRATECEventBase
{
	public Action itsAction;

	#region PUBLIC

	public override void Trigger()
	{
		if (itsAction != null)
		{
			itsAction();
		}
	}

	#endregion
}

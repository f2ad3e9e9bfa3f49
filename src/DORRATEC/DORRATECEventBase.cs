/// <summary>
/// A configured action that something triggers.
/// </summary>
public abstract class DORRATECEventBase : DORRATECObject
{
	#region PUBLIC

	public abstract void Trigger();

	#endregion
}

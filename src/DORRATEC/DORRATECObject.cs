using UnityEngine;

/// <summary>
/// Base of the project's components: registers itself with DORRATECAccessor in Awake, so that
/// DORRATECAccessor.GetObject finds it, then calls the DORRATECAwake hook of the subclass.
/// </summary>
public class DORRATECObject : MonoBehaviour
{
	#region UNITY

	protected virtual void Awake()
	{
		DORRATECAccessor.AddObject(this);
		DORRATECAwake();
	}

	#endregion

	#region PROTECTED

	protected virtual void DORRATECAwake()
	{
	}

	#endregion
}

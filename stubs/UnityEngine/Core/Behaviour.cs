// Stand-in for Unity's Behaviour: a component that can be enabled; switching it calls OnEnable/OnDisable.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool itsEnabled = true;

		public bool enabled
		{
			get { return itsEnabled; }
			set
			{
				if (itsEnabled == value)
				{
					return;
				}
				itsEnabled = value;
				Engine.RefreshComponent(this);
			}
		}

		public bool isActiveAndEnabled
		{
			get { return itsEnabled && !ReferenceEquals(gameObject, null) && gameObject.activeInHierarchy; }
		}
	}
}

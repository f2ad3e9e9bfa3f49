// Stand-in for Unity's Component: belongs to one GameObject and forwards the component look-ups to it.
namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject itsGameObject;
		internal bool itsIsAwoken;
		internal bool itsIsEnabledCalled;
		internal bool itsIsStarted;

		public GameObject gameObject
		{
			get { return itsGameObject; }
		}

		public Transform transform
		{
			get { return ReferenceEquals(itsGameObject, null) ? null : itsGameObject.itsTransform; }
		}

		public string tag
		{
			get { return itsGameObject.tag; }
			// Any string is accepted as a tag in this stub, while Unity throws for a tag not
			// defined in the project.
			set { itsGameObject.tag = value; }
		}

		public T GetComponent<T>()
		{
			return itsGameObject.GetComponent<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return itsGameObject.GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool theIncludeInactive)
		{
			return itsGameObject.GetComponentInChildren<T>(theIncludeInactive);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return itsGameObject.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool theIncludeInactive)
		{
			return itsGameObject.GetComponentsInChildren<T>(theIncludeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return itsGameObject.GetComponentInParent<T>();
		}
	}
}

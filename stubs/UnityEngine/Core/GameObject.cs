// Stand-in for Unity's GameObject: name, tag, layer, active state, its components and its Transform; the engine runs their messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal bool itsActiveSelf = true;
		internal readonly List<Component> itsComponents = new List<Component>();
		internal Transform itsTransform;

		/// <summary>
		/// Tags are not checked against a defined list here, unlike Unity, which throws when given
		/// an unknown tag.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is stored here, while Unity accepts only layers 0 to 31 and logs an error for
		/// any other value.
		/// </summary>
		public int layer { get; set; }

		#region Construction
		public GameObject(string theName)
		{
			itsName = theName ?? "";
			Engine.RegisterGameObject(this);
			itsTransform = new Transform();
			Engine.AttachComponent(this, itsTransform);
		}
		#endregion

		#region Active
		public Transform transform
		{
			get { return itsTransform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return itsActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!itsActiveSelf || itsIsDestroyed)
				{
					return false;
				}
				Transform aParent = itsTransform.itsParent;
				return ReferenceEquals(aParent, null) || aParent.itsGameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (itsActiveSelf == value)
			{
				return;
			}
			itsActiveSelf = value;
			Engine.RefreshActivation(this);
		}
		#endregion

		#region Components
		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type theType)
		{
			return Engine.AddComponent(this, theType);
		}

		public T GetComponent<T>()
		{
			foreach (Component aComponent in itsComponents)
			{
				if (aComponent is T aFound)
				{
					return aFound;
				}
			}
			return default(T);
		}

		public Component GetComponent(Type theType)
		{
			foreach (Component aComponent in itsComponents)
			{
				if (theType.IsInstanceOfType(aComponent))
				{
					return aComponent;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> aResult = new List<T>();
			foreach (Component aComponent in itsComponents)
			{
				if (aComponent is T aFound)
				{
					aResult.Add(aFound);
				}
			}
			return aResult.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool theIncludeInactive)
		{
			// as in Unity, the object the call is made on is always searched; inactive children only with theIncludeInactive
			T aFound = GetComponent<T>();
			if (aFound != null)
			{
				return aFound;
			}
			foreach (Transform aChild in itsTransform.itsChildren)
			{
				if (!theIncludeInactive && !aChild.itsGameObject.activeInHierarchy)
				{
					continue;
				}
				aFound = aChild.itsGameObject.GetComponentInChildren<T>(theIncludeInactive);
				if (aFound != null)
				{
					return aFound;
				}
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool theIncludeInactive)
		{
			List<T> aResult = new List<T>();
			CollectComponentsInChildren(aResult, theIncludeInactive);
			return aResult.ToArray();
		}

		private void CollectComponentsInChildren<T>(List<T> theResult, bool theIncludeInactive)
		{
			if (!theIncludeInactive && !activeInHierarchy)
			{
				return;
			}
			foreach (Component aComponent in itsComponents)
			{
				if (aComponent is T aFound)
				{
					theResult.Add(aFound);
				}
			}
			foreach (Transform aChild in itsTransform.itsChildren)
			{
				aChild.itsGameObject.CollectComponentsInChildren(theResult, theIncludeInactive);
			}
		}

		public T GetComponentInParent<T>()
		{
			for (Transform aTransform = itsTransform; !ReferenceEquals(aTransform, null); aTransform = aTransform.itsParent)
			{
				if (!aTransform.itsGameObject.activeInHierarchy)
				{
					continue;
				}
				T aFound = aTransform.itsGameObject.GetComponent<T>();
				if (aFound != null)
				{
					return aFound;
				}
			}
			return default(T);
		}
		#endregion

		#region Primitives
		public static GameObject CreatePrimitive(PrimitiveType theType)
		{
			return Primitives.Create(theType);
		}
		#endregion
	}
}

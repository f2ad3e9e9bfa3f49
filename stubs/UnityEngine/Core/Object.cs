// Stand-in for Unity's Object: name, hideFlags, the "fake null" after Destroy, Destroy/DestroyImmediate and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		private static int itsNextInstanceID = 1;

		internal string itsName = "";
		internal bool itsIsDestroyed;
		internal int itsInstanceID = itsNextInstanceID++;

		/// <summary>
		/// Only stored by this property, whereas Unity uses these flags to hide an object in the
		/// editor and keep it from being saved or unloaded.
		/// </summary>
		public HideFlags hideFlags { get; set; }

		#region Name
		public string name
		{
			get
			{
				Component aComponent = this as Component;
				if (aComponent != null && !ReferenceEquals(aComponent.itsGameObject, null))
				{
					return aComponent.itsGameObject.itsName;
				}
				return itsName;
			}
			set
			{
				Component aComponent = this as Component;
				if (aComponent != null && !ReferenceEquals(aComponent.itsGameObject, null))
				{
					aComponent.itsGameObject.itsName = value;
					return;
				}
				itsName = value;
			}
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}
		#endregion

		#region Fake null
		private static bool IsNull(Object theObject)
		{
			return ReferenceEquals(theObject, null) || theObject.itsIsDestroyed;
		}

		public static bool operator ==(Object theLeft, Object theRight)
		{
			bool aLeftNull = IsNull(theLeft);
			bool aRightNull = IsNull(theRight);
			if (aLeftNull || aRightNull)
			{
				return aLeftNull && aRightNull;
			}
			return ReferenceEquals(theLeft, theRight);
		}

		public static bool operator !=(Object theLeft, Object theRight)
		{
			return !(theLeft == theRight);
		}

		public static implicit operator bool(Object theObject)
		{
			return !IsNull(theObject);
		}

		public override bool Equals(object theOther)
		{
			Object anOther = theOther as Object;
			// as Unity: only a non-Object is unequal here; a destroyed object equals itself (the destroy queue removes it by Equals)
			if (ReferenceEquals(anOther, null) && theOther != null)
			{
				return false;
			}
			return this == anOther;
		}

		public override int GetHashCode()
		{
			return itsInstanceID;
		}
		#endregion

		#region Destroy
		public static void Destroy(Object theObject)
		{
			Destroy(theObject, 0f);
		}

		public static void Destroy(Object theObject, float theDelay)
		{
			if (IsNull(theObject))
			{
				return;
			}
			Engine.QueueDestroy(theObject, theDelay);
		}

		public static void DestroyImmediate(Object theObject)
		{
			if (IsNull(theObject))
			{
				return;
			}
			Engine.DestroyNow(theObject);
		}
		#endregion

		#region Instantiate
		public static T Instantiate<T>(T theOriginal) where T : Object
		{
			return (T)Engine.Instantiate(theOriginal, null, false, false, Vector3.zero, Quaternion.identity);
		}

		// Assets (textures, materials, meshes): a copy of the fields, arrays and lists copied as new collections.
		internal Object CloneAsset()
		{
			Object aCopy = (Object)MemberwiseClone();
			aCopy.itsIsDestroyed = false;
			aCopy.itsInstanceID = itsNextInstanceID++;
			for (Type aType = GetType(); aType != null && aType != typeof(Object); aType = aType.BaseType)
			{
				foreach (FieldInfo aField in aType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object aValue = aField.GetValue(aCopy);
					if (aValue is Array anArray)
					{
						aField.SetValue(aCopy, anArray.Clone());
					}
					else if (aValue is IList aList && aValue.GetType().IsGenericType && aValue.GetType().GetGenericTypeDefinition() == typeof(List<>))
					{
						IList aNewList = (IList)Activator.CreateInstance(aValue.GetType());
						foreach (object anItem in aList)
						{
							aNewList.Add(anItem);
						}
						aField.SetValue(aCopy, aNewList);
					}
				}
			}
			return aCopy;
		}
		#endregion

		#region Find
		public static T FindObjectOfType<T>() where T : Object
		{
			// Only components are searched in this stub, so asking for GameObject finds nothing
			// here, whereas Unity's search also returns active GameObjects.
			foreach (Component aComponent in Engine.GetComponentsSnapshot())
			{
				if (aComponent is T aFound && !aComponent.itsIsDestroyed && aComponent.gameObject.activeInHierarchy)
				{
					return aFound;
				}
			}
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> aResult = new List<T>();
			foreach (Component aComponent in Engine.GetComponentsSnapshot())
			{
				if (aComponent is T aFound && !aComponent.itsIsDestroyed && aComponent.gameObject.activeInHierarchy)
				{
					aResult.Add(aFound);
				}
			}
			return aResult.ToArray();
		}

		public static Object FindObjectOfType(Type theType)
		{
			foreach (Component aComponent in Engine.GetComponentsSnapshot())
			{
				if (theType.IsInstanceOfType(aComponent) && !aComponent.itsIsDestroyed && aComponent.gameObject.activeInHierarchy)
				{
					return aComponent;
				}
			}
			return null;
		}
		#endregion
	}
}

// Stand-in for Unity's Transform: the hierarchy (parent, ordered children) and local/world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity, this offers no hasChanged flag, no sibling-index methods other than
	/// SetAsFirstSibling, and no Translate or Rotate(eulers) overloads that take a Space;
	/// RectTransform overrides only the local position.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		internal Transform itsParent;
		internal readonly List<Transform> itsChildren = new List<Transform>();
		internal Vector3 itsLocalPosition = Vector3.zero;
		internal Quaternion itsLocalRotation = Quaternion.identity;
		internal Vector3 itsLocalScale = Vector3.one;

		#region Hierarchy
		public Transform parent
		{
			get { return itsParent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform theParent)
		{
			SetParent(theParent, true);
		}

		public void SetParent(Transform theParent, bool theWorldPositionStays)
		{
			if (ReferenceEquals(theParent, itsParent))
			{
				return;
			}
			for (Transform aCheck = theParent; !ReferenceEquals(aCheck, null); aCheck = aCheck.itsParent)
			{
				if (ReferenceEquals(aCheck, this))
				{
					Debug.LogError("Transform.SetParent: a transform cannot be its own ancestor.");
					return;
				}
			}
			Vector3 aPosition = position;
			Quaternion aRotation = rotation;
			Vector3 aScale = lossyScale;
			SetParentInternal(theParent);
			if (theWorldPositionStays)
			{
				rotation = aRotation;
				Vector3 aParentScale = ReferenceEquals(itsParent, null) ? Vector3.one : itsParent.lossyScale;
				localScale = new Vector3(Divide(aScale.x, aParentScale.x), Divide(aScale.y, aParentScale.y), Divide(aScale.z, aParentScale.z));
				position = aPosition;
			}
			Engine.RefreshActivation(itsGameObject);
		}

		private static float Divide(float theValue, float theBy)
		{
			return theBy == 0f ? theValue : theValue / theBy;
		}

		// Moves this transform under theParent (at the end of its children), keeping the local values.
		internal void SetParentInternal(Transform theParent)
		{
			if (!ReferenceEquals(itsParent, null))
			{
				itsParent.itsChildren.Remove(this);
			}
			itsParent = theParent;
			if (!ReferenceEquals(theParent, null))
			{
				theParent.itsChildren.Add(this);
			}
		}

		public int childCount
		{
			get { return itsChildren.Count; }
		}

		public Transform GetChild(int theIndex)
		{
			// Unity throws a UnityException for an index out of range; here the list throws
			// ArgumentOutOfRangeException instead.
			return itsChildren[theIndex];
		}

		public IEnumerator GetEnumerator()
		{
			return new List<Transform>(itsChildren).GetEnumerator();
		}

		public bool IsChildOf(Transform theParent)
		{
			for (Transform aTransform = this; !ReferenceEquals(aTransform, null); aTransform = aTransform.itsParent)
			{
				if (ReferenceEquals(aTransform, theParent))
				{
					return true;
				}
			}
			return false;
		}

		public void SetAsFirstSibling()
		{
			if (ReferenceEquals(itsParent, null))
			{
				return;
			}
			itsParent.itsChildren.Remove(this);
			itsParent.itsChildren.Insert(0, this);
		}

		// A child by name or relative path "A/B", inactive ones included.
		public Transform Find(string theName)
		{
			// Unity throws ArgumentNullException for a null name; here Split throws
			// NullReferenceException instead.
			Transform aCurrent = this;
			foreach (string aPart in theName.Split('/'))
			{
				if (aPart.Length == 0)
				{
					continue;
				}
				Transform aNext = null;
				foreach (Transform aChild in aCurrent.itsChildren)
				{
					if (aChild.itsGameObject.itsName == aPart)
					{
						aNext = aChild;
						break;
					}
				}
				if (ReferenceEquals(aNext, null))
				{
					return null;
				}
				aCurrent = aNext;
			}
			return aCurrent;
		}
		#endregion

		#region Local values
		internal virtual Vector3 GetLocalPosition()
		{
			return itsLocalPosition;
		}

		internal virtual void SetLocalPosition(Vector3 theValue)
		{
			itsLocalPosition = theValue;
		}

		public Vector3 localPosition
		{
			get { return GetLocalPosition(); }
			set { SetLocalPosition(value); }
		}

		public Quaternion localRotation
		{
			get { return itsLocalRotation; }
			set { itsLocalRotation = value; }
		}

		public Vector3 localScale
		{
			get { return itsLocalScale; }
			set { itsLocalScale = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return itsLocalRotation.eulerAngles; }
			set { itsLocalRotation = Quaternion.Euler(value); }
		}

		// Copies the local values of theSource (used by Instantiate).
		internal virtual void CopyLocalValues(Transform theSource)
		{
			itsLocalPosition = theSource.itsLocalPosition;
			itsLocalRotation = theSource.itsLocalRotation;
			itsLocalScale = theSource.itsLocalScale;
		}
		#endregion

		#region World values
		public Vector3 position
		{
			get { return ReferenceEquals(itsParent, null) ? localPosition : itsParent.TransformPoint(localPosition); }
			set { localPosition = ReferenceEquals(itsParent, null) ? value : itsParent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return ReferenceEquals(itsParent, null) ? itsLocalRotation : itsParent.rotation * itsLocalRotation; }
			set { itsLocalRotation = ReferenceEquals(itsParent, null) ? value : Quaternion.Inverse(itsParent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get { return ReferenceEquals(itsParent, null) ? itsLocalScale : Vector3.Scale(itsParent.lossyScale, itsLocalScale); }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
		}
		#endregion

		#region Conversions
		public Vector3 TransformPoint(Vector3 thePoint)
		{
			Vector3 aPoint = itsLocalRotation * Vector3.Scale(itsLocalScale, thePoint) + localPosition;
			return ReferenceEquals(itsParent, null) ? aPoint : itsParent.TransformPoint(aPoint);
		}

		public Vector3 InverseTransformPoint(Vector3 thePoint)
		{
			Vector3 aPoint = ReferenceEquals(itsParent, null) ? thePoint : itsParent.InverseTransformPoint(thePoint);
			aPoint = Quaternion.Inverse(itsLocalRotation) * (aPoint - localPosition);
			return new Vector3(Divide(aPoint.x, itsLocalScale.x), Divide(aPoint.y, itsLocalScale.y), Divide(aPoint.z, itsLocalScale.z));
		}

		public Vector3 TransformDirection(Vector3 theDirection)
		{
			return rotation * theDirection;
		}

		private Vector3 TransformVectorInternal(Vector3 theVector)
		{
			return TransformPoint(theVector) - TransformPoint(Vector3.zero);
		}

		private Vector3 InverseTransformVectorInternal(Vector3 theVector)
		{
			return InverseTransformPoint(theVector) - InverseTransformPoint(Vector3.zero);
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				return MakeMatrix(TransformVectorInternal(Vector3.right), TransformVectorInternal(Vector3.up), TransformVectorInternal(Vector3.forward), TransformPoint(Vector3.zero));
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get
			{
				return MakeMatrix(InverseTransformVectorInternal(Vector3.right), InverseTransformVectorInternal(Vector3.up), InverseTransformVectorInternal(Vector3.forward), InverseTransformPoint(Vector3.zero));
			}
		}

		private static Matrix4x4 MakeMatrix(Vector3 theX, Vector3 theY, Vector3 theZ, Vector3 theTranslation)
		{
			Matrix4x4 aMatrix = new Matrix4x4();
			aMatrix.m00 = theX.x;
			aMatrix.m10 = theX.y;
			aMatrix.m20 = theX.z;
			aMatrix.m01 = theY.x;
			aMatrix.m11 = theY.y;
			aMatrix.m21 = theY.z;
			aMatrix.m02 = theZ.x;
			aMatrix.m12 = theZ.y;
			aMatrix.m22 = theZ.z;
			aMatrix.m03 = theTranslation.x;
			aMatrix.m13 = theTranslation.y;
			aMatrix.m23 = theTranslation.z;
			aMatrix.m33 = 1f;
			return aMatrix;
		}
		#endregion

		#region Movement
		public void Translate(float theX, float theY, float theZ)
		{
			Translate(new Vector3(theX, theY, theZ));
		}

		public void Translate(Vector3 theTranslation)
		{
			position = position + TransformDirection(theTranslation);
		}

		public void Rotate(Vector3 theEulers)
		{
			itsLocalRotation = itsLocalRotation * Quaternion.Euler(theEulers);
		}

		public void Rotate(Vector3 theAxis, float theAngle)
		{
			Rotate(theAxis, theAngle, Space.Self);
		}

		public void Rotate(Vector3 theAxis, float theAngle, Space theRelativeTo)
		{
			Vector3 aWorldAxis = theRelativeTo == Space.Self ? TransformDirection(theAxis) : theAxis;
			rotation = Quaternion.AngleAxis(theAngle, aWorldAxis) * rotation;
		}
		#endregion
	}
}

// Stand-in for Unity's RectTransform: anchors, pivot, anchoredPosition, sizeDelta; rect from the parent's rect (no RectTransform parent: the Screen size).
namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity, where a root RectTransform's size is its sizeDelta, a RectTransform here with
	/// no RectTransform parent takes the full screen size and ignores both sizeDelta and its
	/// anchors.
	/// </summary>
	public class RectTransform : Transform
	{
		public enum Axis
		{
			Horizontal = 0,
			Vertical = 1
		}

		public enum Edge
		{
			Left = 0,
			Right = 1,
			Top = 2,
			Bottom = 3
		}

		private Vector2 itsAnchorMin = new Vector2(0.5f, 0.5f);
		private Vector2 itsAnchorMax = new Vector2(0.5f, 0.5f);
		private Vector2 itsAnchoredPosition = Vector2.zero;
		private Vector2 itsSizeDelta = new Vector2(100f, 100f);
		private Vector2 itsPivot = new Vector2(0.5f, 0.5f);
		private float itsLocalZ;

		#region Values
		public Vector2 anchorMin
		{
			get { return itsAnchorMin; }
			set { itsAnchorMin = value; }
		}

		public Vector2 anchorMax
		{
			get { return itsAnchorMax; }
			set { itsAnchorMax = value; }
		}

		public Vector2 anchoredPosition
		{
			get { return itsAnchoredPosition; }
			set { itsAnchoredPosition = value; }
		}

		public Vector2 sizeDelta
		{
			get { return itsSizeDelta; }
			set { itsSizeDelta = value; }
		}

		public Vector2 pivot
		{
			get { return itsPivot; }
			set { itsPivot = value; }
		}

		private RectTransform ParentRectTransform
		{
			get { return itsParent as RectTransform; }
		}

		private Vector2 ParentSize
		{
			get
			{
				RectTransform aParent = ParentRectTransform;
				if (ReferenceEquals(aParent, null))
				{
					return new Vector2(Screen.width, Screen.height);
				}
				Rect aRect = aParent.rect;
				return new Vector2(aRect.width, aRect.height);
			}
		}

		public Rect rect
		{
			get
			{
				Vector2 aSize;
				if (ReferenceEquals(ParentRectTransform, null))
				{
					aSize = new Vector2(Screen.width, Screen.height);
				}
				else
				{
					Vector2 aParentSize = ParentSize;
					aSize = new Vector2(aParentSize.x * (itsAnchorMax.x - itsAnchorMin.x) + itsSizeDelta.x, aParentSize.y * (itsAnchorMax.y - itsAnchorMin.y) + itsSizeDelta.y);
				}
				return new Rect(-itsPivot.x * aSize.x, -itsPivot.y * aSize.y, aSize.x, aSize.y);
			}
		}

		// Where anchoredPosition is measured from, in the parent's local space.
		private Vector2 AnchorReference
		{
			get
			{
				RectTransform aParent = ParentRectTransform;
				if (ReferenceEquals(aParent, null))
				{
					return Vector2.zero;
				}
				Rect aParentRect = aParent.rect;
				float aX = itsAnchorMin.x + (itsAnchorMax.x - itsAnchorMin.x) * itsPivot.x;
				float aY = itsAnchorMin.y + (itsAnchorMax.y - itsAnchorMin.y) * itsPivot.y;
				return new Vector2(aParentRect.xMin + aParentRect.width * aX, aParentRect.yMin + aParentRect.height * aY);
			}
		}

		internal override Vector3 GetLocalPosition()
		{
			Vector2 aReference = AnchorReference;
			return new Vector3(aReference.x + itsAnchoredPosition.x, aReference.y + itsAnchoredPosition.y, itsLocalZ);
		}

		internal override void SetLocalPosition(Vector3 theValue)
		{
			Vector2 aReference = AnchorReference;
			itsAnchoredPosition = new Vector2(theValue.x - aReference.x, theValue.y - aReference.y);
			itsLocalZ = theValue.z;
		}

		internal override void CopyLocalValues(Transform theSource)
		{
			base.CopyLocalValues(theSource);
			RectTransform aSource = theSource as RectTransform;
			if (ReferenceEquals(aSource, null))
			{
				return;
			}
			itsAnchorMin = aSource.itsAnchorMin;
			itsAnchorMax = aSource.itsAnchorMax;
			itsAnchoredPosition = aSource.itsAnchoredPosition;
			itsSizeDelta = aSource.itsSizeDelta;
			itsPivot = aSource.itsPivot;
			itsLocalZ = aSource.itsLocalZ;
		}

		// Takes over the place and local values of the plain Transform it replaces.
		internal void TakeOver(Transform theOld)
		{
			itsLocalRotation = theOld.itsLocalRotation;
			itsLocalScale = theOld.itsLocalScale;
			itsParent = theOld.itsParent;
			if (!ReferenceEquals(itsParent, null))
			{
				int anIndex = itsParent.itsChildren.IndexOf(theOld);
				itsParent.itsChildren[anIndex] = this;
			}
			foreach (Transform aChild in theOld.itsChildren)
			{
				aChild.itsParent = this;
				itsChildren.Add(aChild);
			}
			theOld.itsChildren.Clear();
			theOld.itsParent = null;
			SetLocalPosition(theOld.itsLocalPosition);
		}
		#endregion

		#region Layout
		/// <summary>
		/// Unity logs an error and returns when the array is null or has fewer than four elements;
		/// this stub throws instead.
		/// </summary>
		public void GetWorldCorners(Vector3[] theCorners)
		{
			Rect aRect = rect;
			theCorners[0] = TransformPoint(new Vector3(aRect.xMin, aRect.yMin, 0f));
			theCorners[1] = TransformPoint(new Vector3(aRect.xMin, aRect.yMax, 0f));
			theCorners[2] = TransformPoint(new Vector3(aRect.xMax, aRect.yMax, 0f));
			theCorners[3] = TransformPoint(new Vector3(aRect.xMax, aRect.yMin, 0f));
		}

		public void SetSizeWithCurrentAnchors(Axis theAxis, float theSize)
		{
			Vector2 aParentSize = ParentSize;
			if (theAxis == Axis.Horizontal)
			{
				itsSizeDelta.x = theSize - aParentSize.x * (itsAnchorMax.x - itsAnchorMin.x);
			}
			else
			{
				itsSizeDelta.y = theSize - aParentSize.y * (itsAnchorMax.y - itsAnchorMin.y);
			}
		}

		public void SetInsetAndSizeFromParentEdge(Edge theEdge, float theInset, float theSize)
		{
			bool anIsVertical = theEdge == Edge.Top || theEdge == Edge.Bottom;
			bool anIsEnd = theEdge == Edge.Top || theEdge == Edge.Right;
			float anAnchor = anIsEnd ? 1f : 0f;
			if (anIsVertical)
			{
				itsAnchorMin.y = anAnchor;
				itsAnchorMax.y = anAnchor;
				itsSizeDelta.y = theSize;
				itsAnchoredPosition.y = anIsEnd ? -theInset - theSize * (1f - itsPivot.y) : theInset + theSize * itsPivot.y;
			}
			else
			{
				itsAnchorMin.x = anAnchor;
				itsAnchorMax.x = anAnchor;
				itsSizeDelta.x = theSize;
				itsAnchoredPosition.x = anIsEnd ? -theInset - theSize * (1f - itsPivot.x) : theInset + theSize * itsPivot.x;
			}
		}
		#endregion
	}
}

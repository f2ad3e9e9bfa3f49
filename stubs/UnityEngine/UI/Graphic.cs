// Stand-in for Unity's Graphic: the colour, material and raycast flag of a UI element, held as data (nothing drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		protected Color m_Color = Color.white;
		protected Material m_Material;
		private bool itsRaycastTarget = true;

		public virtual Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		public virtual Material material
		{
			get { return m_Material; }
			set { m_Material = value; }
		}

		public virtual bool raycastTarget
		{
			get { return itsRaycastTarget; }
			set { itsRaycastTarget = value; }
		}

		public RectTransform rectTransform
		{
			get { return GetComponent<RectTransform>(); }
		}
	}
}

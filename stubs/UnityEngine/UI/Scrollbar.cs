// Stand-in for Unity's Scrollbar: value and size held as data; setting value fires onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Scrollbar : Selectable
	{
		[Serializable]
		public class ScrollEvent : UnityEvent<float> { }

		private float itsValue;
		private float itsSize = 0.2f;
		private ScrollEvent itsOnValueChanged = new ScrollEvent();

		public RectTransform handleRect;

		public ScrollEvent onValueChanged
		{
			get { return itsOnValueChanged; }
			set { itsOnValueChanged = value; }
		}

		public float value
		{
			get { return itsValue; }
			set
			{
				float aValue = Mathf.Clamp01(value);
				if (aValue == itsValue)
				{
					return;
				}
				itsValue = aValue;
				itsOnValueChanged.Invoke(itsValue);
			}
		}

		public float size
		{
			get { return itsSize; }
			set { itsSize = Mathf.Clamp01(value); }
		}
	}
}

// Stand-in for Unity's ExecuteEvents: calls a handler interface on the enabled components of an object or up its parents.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		/// <summary>
		/// Data of the wrong type fails this cast with InvalidCastException; Unity's handlers check
		/// the type first and throw ArgumentException instead.
		/// </summary>
		public static EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, d) => h.OnPointerEnter((PointerEventData)d);
		public static EventFunction<IPointerExitHandler> pointerExitHandler = (h, d) => h.OnPointerExit((PointerEventData)d);
		public static EventFunction<IPointerDownHandler> pointerDownHandler = (h, d) => h.OnPointerDown((PointerEventData)d);
		public static EventFunction<IPointerUpHandler> pointerUpHandler = (h, d) => h.OnPointerUp((PointerEventData)d);
		public static EventFunction<IPointerClickHandler> pointerClickHandler = (h, d) => h.OnPointerClick((PointerEventData)d);
		public static EventFunction<IInitializePotentialDragHandler> initializePotentialDrag = (h, d) => h.OnInitializePotentialDrag((PointerEventData)d);
		public static EventFunction<IBeginDragHandler> beginDragHandler = (h, d) => h.OnBeginDrag((PointerEventData)d);
		public static EventFunction<IDragHandler> dragHandler = (h, d) => h.OnDrag((PointerEventData)d);
		public static EventFunction<IEndDragHandler> endDragHandler = (h, d) => h.OnEndDrag((PointerEventData)d);
		public static EventFunction<ISelectHandler> selectHandler = (h, d) => h.OnSelect(d);
		public static EventFunction<IDeselectHandler> deselectHandler = (h, d) => h.OnDeselect(d);
		public static EventFunction<ISubmitHandler> submitHandler = (h, d) => h.OnSubmit(d);

		private static List<T> GetEventList<T>(GameObject theTarget) where T : IEventSystemHandler
		{
			List<T> aList = new List<T>();
			if (theTarget == null || !theTarget.activeInHierarchy)
			{
				return aList;
			}
			foreach (Component aComponent in theTarget.GetComponents<Component>())
			{
				if (aComponent == null || !(aComponent is T))
				{
					continue;
				}
				Behaviour aBehaviour = aComponent as Behaviour;
				if (aBehaviour != null && !aBehaviour.enabled)
				{
					continue;
				}
				aList.Add((T)(object)aComponent);
			}
			return aList;
		}

		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			List<T> aHandlers = GetEventList<T>(target);
			foreach (T aHandler in aHandlers)
			{
				// A handler may destroy or disable the next one, as in Unity the list was taken before the calls.
				// As in Unity, an exception of a handler is logged and the others still run.
				try
				{
					functor(aHandler, eventData);
				}
				catch (System.Exception anException)
				{
					// Unity only logs the exception; this stub also adds it to Engine.Exceptions
					// before logging.
					Engine.Exceptions.Add(anException);
					Debug.LogException(anException);
				}
			}
			return aHandlers.Count > 0;
		}

		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
		{
			for (Transform aTransform = root != null ? root.transform : null; aTransform != null; aTransform = aTransform.parent)
			{
				if (Execute(aTransform.gameObject, eventData, callbackFunction))
				{
					return aTransform.gameObject;
				}
			}
			return null;
		}

		public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
		{
			return GetEventList<T>(go).Count > 0;
		}

		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
		{
			for (Transform aTransform = root != null ? root.transform : null; aTransform != null; aTransform = aTransform.parent)
			{
				if (CanHandleEvent<T>(aTransform.gameObject))
				{
					return aTransform.gameObject;
				}
			}
			return null;
		}
	}
}

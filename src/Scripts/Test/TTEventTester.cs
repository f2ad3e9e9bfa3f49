/*
 * Writes a fixed message to the Unity console for each pointer down, pointer up and drag event
 * this object receives, and ignores the event data passed in.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TTEventTester : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
	#region IPointerDownHandler implementation
	public void OnPointerDown (PointerEventData theData)
	{
		Debug.Log ("OnPointerDown");
	}
	#endregion
	#region IPointerUpHandler implementation
	public void OnPointerUp (PointerEventData theData)
	{
		Debug.Log ("OnPointerUp");
	}
	#endregion
	#region IDragHandler implementation
	public void OnDrag (PointerEventData theData)
	{
		Debug.Log ("OnDrag");
	}
	#endregion
}

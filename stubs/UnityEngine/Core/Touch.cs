// Stand-in for Unity's Touch: plain data the player fills (public constructor and settable members).
namespace UnityEngine
{
	public struct Touch
	{
		public Touch(int theFingerId, Vector2 thePosition, TouchPhase thePhase)
		{
			fingerId = theFingerId;
			position = thePosition;
			phase = thePhase;
			pressure = 1f;
			maximumPossiblePressure = 1f;
		}

		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
		public float pressure { get; set; }
		public float maximumPossiblePressure { get; set; }
	}
}

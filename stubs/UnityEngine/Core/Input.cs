// Stand-in for Unity's Input: keys, mouse buttons and touches as the player feeds them; "down"/"up" last one frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		private static readonly HashSet<KeyCode> itsKeysHeld = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> itsKeysDown = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> itsKeysUp = new HashSet<KeyCode>();
		private static readonly bool[] itsMouseHeld = new bool[3];
		private static readonly bool[] itsMouseDown = new bool[3];
		private static readonly bool[] itsMouseUp = new bool[3];
		private static Touch[] itsTouches = new Touch[0];

		#region Reading
		public static bool GetKey(KeyCode theKey)
		{
			return itsKeysHeld.Contains(theKey);
		}

		public static bool GetKeyDown(KeyCode theKey)
		{
			return itsKeysDown.Contains(theKey);
		}

		public static bool GetKeyUp(KeyCode theKey)
		{
			return itsKeysUp.Contains(theKey);
		}

		public static bool GetMouseButtonDown(int theButton)
		{
			return theButton >= 0 && theButton < 3 && itsMouseDown[theButton];
		}

		public static Touch[] touches
		{
			get { return (Touch[])itsTouches.Clone(); }
		}

		public static int touchCount
		{
			get { return itsTouches.Length; }
		}

		public static bool touchPressureSupported
		{
			// Fixed at true in this stub, whereas Unity reports whether the device actually gives
			// touch pressure.
			get { return true; }
		}

		public static bool stylusTouchSupported
		{
			// Fixed at false in this stub, whereas Unity reports whether the device supports
			// stylus touches.
			get { return false; }
		}
		#endregion

		#region Feeding (player and tests)
		public static void SetKey(KeyCode theKey, bool theDown)
		{
			if (theDown)
			{
				if (itsKeysHeld.Add(theKey))
				{
					itsKeysDown.Add(theKey);
				}
			}
			else if (itsKeysHeld.Remove(theKey))
			{
				itsKeysUp.Add(theKey);
			}
		}

		public static void SetMouseButton(int theButton, bool theDown)
		{
			if (itsMouseHeld[theButton] == theDown)
			{
				return;
			}
			itsMouseHeld[theButton] = theDown;
			if (theDown)
			{
				itsMouseDown[theButton] = true;
			}
			else
			{
				itsMouseUp[theButton] = true;
			}
		}

		public static void SetTouches(params Touch[] theTouches)
		{
			itsTouches = theTouches == null ? new Touch[0] : (Touch[])theTouches.Clone();
		}
		#endregion

		#region Frame
		// End of a frame: down/up states pass, Began/Moved touches become Stationary, Ended/Canceled ones vanish.
		internal static void EndFrame()
		{
			itsKeysDown.Clear();
			itsKeysUp.Clear();
			for (int i = 0; i < 3; i++)
			{
				itsMouseDown[i] = false;
				itsMouseUp[i] = false;
			}
			List<Touch> aTouches = new List<Touch>();
			foreach (Touch aTouch in itsTouches)
			{
				if (aTouch.phase == TouchPhase.Ended || aTouch.phase == TouchPhase.Canceled)
				{
					continue;
				}
				Touch aNext = aTouch;
				aNext.phase = TouchPhase.Stationary;
				aTouches.Add(aNext);
			}
			itsTouches = aTouches.ToArray();
		}

		internal static void Reset()
		{
			itsKeysHeld.Clear();
			itsKeysDown.Clear();
			itsKeysUp.Clear();
			for (int i = 0; i < 3; i++)
			{
				itsMouseHeld[i] = false;
				itsMouseDown[i] = false;
				itsMouseUp[i] = false;
			}
			itsTouches = new Touch[0];
		}
		#endregion
	}
}

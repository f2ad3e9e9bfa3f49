// Stand-in for Unity's RectTransformUtility: screen/rect conversions done for real (camera null = overlay, world = pixels).
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			if (cam == null)
			{
				return new Vector2(worldPoint.x, worldPoint.y);
			}
			Vector3 aScreen = cam.WorldToScreenPoint(worldPoint);
			return new Vector2(aScreen.x, aScreen.y);
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			if (rect == null)
			{
				return false;
			}
			Vector2 aLocalPoint;
			if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out aLocalPoint))
			{
				return false;
			}
			return rect.rect.Contains(aLocalPoint);
		}

		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = Vector3.zero;
			Vector3 aOrigin;
			Vector3 aDirection;
			if (cam == null)
			{
				aOrigin = new Vector3(screenPoint.x, screenPoint.y, -100f);
				aDirection = Vector3.forward;
			}
			else
			{
				Ray aRay = cam.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0f));
				aOrigin = aRay.origin;
				aDirection = aRay.direction;
			}
			Vector3 aNormal = rect.rotation * Vector3.back;
			float aDenominator = Vector3.Dot(aDirection, aNormal);
			if (Mathf.Abs(aDenominator) < 1e-6f)
			{
				return false;
			}
			// Unlike Unity's plane raycast, a plane behind the ray origin still counts as a hit
			// here.
			float aDistance = Vector3.Dot(rect.position - aOrigin, aNormal) / aDenominator;
			worldPoint = aOrigin + aDirection * aDistance;
			return true;
		}

		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Vector3 aWorldPoint;
			if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out aWorldPoint))
			{
				return false;
			}
			Vector3 aLocal = rect.InverseTransformPoint(aWorldPoint);
			localPoint = new Vector2(aLocal.x, aLocal.y);
			return true;
		}
	}
}

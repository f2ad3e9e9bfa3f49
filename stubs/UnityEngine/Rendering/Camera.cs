// Stand-in for Unity's Camera: settings kept as data, real screen/viewport/world conversions for orthographic and perspective cameras; Render only clears the target texture.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Screen points pass through pixelRect, which is rect scaled by the target texture's size or
	/// by Screen's size when there is no texture, to become viewport points. Viewport points then
	/// pass through a half height and aspect to become camera-local points, which the transform
	/// turns into world points. The half height is orthographicSize, or the distance times the
	/// tangent of half of fieldOfView. The reverse conversions undo the same steps in the opposite
	/// order.
	/// </summary>
	public class Camera : Behaviour
	{
		// The camera rendering at the moment (set during Render), null otherwise.
		public static Camera current { get; private set; }

		private float itsAspect;
		private bool itsAspectIsSet;

		#region Settings
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
		public RenderTexture targetTexture { get; set; }
		public int targetDisplay { get; set; }
		public bool useOcclusionCulling { get; set; } = true;
		public TransparencySortMode transparencySortMode { get; set; }
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		public Rect pixelRect
		{
			get
			{
				float aWidth = GetTargetWidth();
				float aHeight = GetTargetHeight();
				Rect aRect = rect;
				return new Rect(aRect.x * aWidth, aRect.y * aHeight, aRect.width * aWidth, aRect.height * aHeight);
			}
			set
			{
				float aWidth = Math.Max(1f, GetTargetWidth());
				float aHeight = Math.Max(1f, GetTargetHeight());
				rect = new Rect(value.x / aWidth, value.y / aHeight, value.width / aWidth, value.height / aHeight);
			}
		}

		// Width over height of pixelRect unless set.
		public float aspect
		{
			get
			{
				if (itsAspectIsSet)
				{
					return itsAspect;
				}
				Rect aRect = pixelRect;
				return aRect.height > 0f ? aRect.width / aRect.height : 1f;
			}
			set
			{
				itsAspect = value;
				itsAspectIsSet = true;
			}
		}
		#endregion

		#region Rendering
		// Draws nothing: clears the target texture to backgroundColor (SolidColor, Skybox) or keeps it (Depth, Nothing).
		// As in Unity, the scripts on the camera's object get OnPreCull, OnPreRender and OnPostRender around it.
		public void Render()
		{
			current = this;
			try
			{
				Engine.SendMessage(gameObject, "OnPreCull");
				Engine.SendMessage(gameObject, "OnPreRender");
				if (targetTexture != null && (clearFlags == CameraClearFlags.SolidColor || clearFlags == CameraClearFlags.Skybox))
				{
					Array.Fill(targetTexture.GetPixelData(), (Color32)backgroundColor);
				}
				Engine.SendMessage(gameObject, "OnPostRender");
			}
			finally
			{
				current = null;
			}
		}

		// Unity renders every enabled camera once a frame; only those with a target texture have pixels here to fill.
		internal static void RenderTextureCameras(Component[] theComponents)
		{
			foreach (Component aComponent in theComponents)
			{
				if (!aComponent.itsIsDestroyed && aComponent is Camera aCamera && aCamera.targetTexture != null && aCamera.isActiveAndEnabled)
				{
					aCamera.Render();
				}
			}
		}
		#endregion

		#region Conversions
		public Vector3 ScreenToWorldPoint(Vector3 thePosition)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(thePosition));
		}

		public Vector3 WorldToScreenPoint(Vector3 thePosition)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(thePosition));
		}

		public Vector3 ScreenToViewportPoint(Vector3 thePosition)
		{
			Rect aRect = pixelRect;
			float aX = aRect.width != 0f ? (thePosition.x - aRect.x) / aRect.width : 0f;
			float aY = aRect.height != 0f ? (thePosition.y - aRect.y) / aRect.height : 0f;
			return new Vector3(aX, aY, thePosition.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 thePosition)
		{
			Rect aRect = pixelRect;
			return new Vector3(aRect.x + thePosition.x * aRect.width, aRect.y + thePosition.y * aRect.height, thePosition.z);
		}

		// theViewport.z is the distance in front of the camera.
		public Vector3 ViewportToWorldPoint(Vector3 theViewport)
		{
			float aHalfHeight = GetHalfHeight(theViewport.z);
			Vector3 aLocal = new Vector3((theViewport.x * 2f - 1f) * aHalfHeight * aspect, (theViewport.y * 2f - 1f) * aHalfHeight, theViewport.z);
			return transform.position + transform.rotation * aLocal;
		}

		public Vector3 WorldToViewportPoint(Vector3 thePosition)
		{
			Vector3 aLocal = Quaternion.Inverse(transform.rotation) * (thePosition - transform.position);
			float aHalfHeight = GetHalfHeight(aLocal.z);
			float aHalfWidth = aHalfHeight * aspect;
			float aX = aHalfWidth != 0f ? aLocal.x / aHalfWidth * 0.5f + 0.5f : 0.5f;
			float aY = aHalfHeight != 0f ? aLocal.y / aHalfHeight * 0.5f + 0.5f : 0.5f;
			return new Vector3(aX, aY, aLocal.z);
		}

		public Ray ScreenPointToRay(Vector3 thePosition)
		{
			return ViewportPointToRay(ScreenToViewportPoint(thePosition));
		}

		public Ray ViewportPointToRay(Vector3 thePosition)
		{
			Vector3 aOrigin = ViewportToWorldPoint(new Vector3(thePosition.x, thePosition.y, nearClipPlane));
			Vector3 aDirection = orthographic ? transform.rotation * new Vector3(0f, 0f, 1f) : (aOrigin - transform.position).normalized;
			return new Ray(aOrigin, aDirection);
		}
		#endregion

		#region Helpers
		private float GetHalfHeight(float theDistance)
		{
			if (orthographic)
			{
				return orthographicSize;
			}
			return theDistance * (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
		}

		private float GetTargetWidth()
		{
			return targetTexture != null ? targetTexture.width : Screen.width;
		}

		private float GetTargetHeight()
		{
			return targetTexture != null ? targetTexture.height : Screen.height;
		}
		#endregion
	}
}

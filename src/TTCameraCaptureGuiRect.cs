/*
 * Captures a rectangle of the screen, given by a UI RectTransform, into a Texture2D using this
 * GameObject's own camera. Init disables the camera, so it renders only when Capture calls Render.
 * Capture stores the clamped pixel rect and sets a flag. OnPostRender then reads those pixels from
 * the temporary target and raises EventFinishedCapturing, after which GetCapturedTexture returns
 * the result.
 */
using UnityEngine;
using System;

public class TTCameraCaptureGuiRect : DORRATECObject
{
	public Action EventFinishedCapturing;

	private Camera itsCamera;
	private TTGUI itsGui;
	private Rect itsCaptureRect;
	private bool itsIsCapturing;
	private Texture2D itsCapturedTexture;

	private void Start()
	{
		Init();
	}

	private void Init()
	{
		itsGui = DORRATECAccessor.GetObject<TTGUI>();
		itsCamera = GetComponent<Camera>();
		itsCamera.enabled = false;
	}

	/// <summary>
	/// Renders the screen once into a texture of the screen's size and copies the part under theRecttransformToCapture
	/// (in OnPostRender); EventFinishedCapturing fires when GetCapturedTexture holds it.
	/// </summary>
	public void Capture(RectTransform theRecttransformToCapture)
	{
		Rect aScreenRect = itsGui.CanvasToScreenRect(theRecttransformToCapture);
		// Each edge is rounded to whole pixels and clamped to the screen. On a 1920-wide screen,
		// xMin -10.4 becomes 0 and xMax 1930.6 becomes 1920, giving a width of 1920.
		float aXMin = Mathf.Clamp(Mathf.Round(aScreenRect.xMin), 0, Screen.width);
		float aYMin = Mathf.Clamp(Mathf.Round(aScreenRect.yMin), 0, Screen.height);
		float aXMax = Mathf.Clamp(Mathf.Round(aScreenRect.xMax), 0, Screen.width);
		float aYMax = Mathf.Clamp(Mathf.Round(aScreenRect.yMax), 0, Screen.height);
		itsCaptureRect = new Rect(aXMin, aYMin, aXMax - aXMin, aYMax - aYMin);

		RenderTexture aRenderTexture = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);
		itsCamera.targetTexture = aRenderTexture;
		// The flag lets OnPostRender tell this render apart from any other. Render runs
		// OnPostRender before it returns, while targetTexture is still set.
		itsIsCapturing = true;
		itsCamera.Render();
		itsCamera.targetTexture = null;
		Destroy(aRenderTexture);
	}

	private void OnPostRender()
	{
		if (!itsIsCapturing)
		{
			return;
		}
		itsIsCapturing = false;

		RenderTexture anActiveBefore = RenderTexture.active;
		RenderTexture.active = itsCamera.targetTexture;
		itsCapturedTexture = new Texture2D((int)itsCaptureRect.width, (int)itsCaptureRect.height, TextureFormat.ARGB32, false);
		itsCapturedTexture.ReadPixels(itsCaptureRect, 0, 0);
		itsCapturedTexture.Apply();
		RenderTexture.active = anActiveBefore;

		if (EventFinishedCapturing != null)
		{
			EventFinishedCapturing();
		}
	}


	public Texture2D GetCapturedTexture()
	{
		return itsCapturedTexture;
	}
}

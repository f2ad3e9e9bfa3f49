using UnityEngine;
using System;

public class TTCameraCaptureGuiRect : DORRATECObject
{
	public Action EventFinishedCapturing;

	private void Start()
	{
		
	}

	private void Init()
	{
		
	}

	public void Capture(RectTransform theRecttransformToCapture)
	{
	}

	private void OnPostRender()
	{
		
	}


	public Texture2D GetCapturedTexture()
	{
		return null;
	}
}

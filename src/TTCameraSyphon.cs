/*
 * Mirrors a capture camera into a second camera whose output a Funnel component publishes. Both
 * stay disabled from awake until AttachToCamera parents this object under the capture camera,
 * copies its projection, culling mask and the given background color, and enables them together.
 * StartSyphon and StopSyphon toggle the pair, and settings changes resize the Funnel output or
 * change its antialiasing.
 */
using UnityEngine;

public class TTCameraSyphon : DORRATECObject
{
	// ------------------------
	// ========================
	// MEMBERS
	// ========================
	// ------------------------
	private Camera itsCamera;
	private Funnel.Funnel itsFunnel;


	// ------------------------
	// ========================
	// PUBLIC METHODS
	// ========================
	// ------------------------
	/// <summary>
	/// Kgfs the awake.
	/// </summary>
	protected override void DORRATECAwake()
	{
		base.DORRATECAwake();

		itsCamera = GetComponent<Camera>();
		// Camera and Funnel stay off until a projection has been copied, so nothing is published
		// before that.
		itsCamera.enabled = false;
		
		itsFunnel = GetComponent<Funnel.Funnel>();
		itsFunnel.enabled = false;
	}
	
	
	/// <summary>
	/// Registers for settings changes.
	/// </summary>
	private void Start()
	{
		TTGlobals.EventSettingsChanged += HandleEventSettingsChanged;
	}
	
	
	
	/// <summary>
	/// Attachs to capture.
	/// </summary>
	/// <param name="theCamera">The capture camera.</param>
	/// <param name="theBackgroundColor">The background color.</param>
	public void AttachToCamera(Camera theCamera, Color theBackgroundColor)
	{
		transform.SetParent(theCamera.transform);
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = new Vector3(theCamera.orthographicSize * theCamera.aspect, theCamera.orthographicSize, 1.0f);
		
		itsCamera.orthographicSize = theCamera.orthographicSize;
		itsCamera.nearClipPlane = theCamera.nearClipPlane;
		itsCamera.farClipPlane = theCamera.farClipPlane;
		itsCamera.aspect = theCamera.aspect;
		
		itsCamera.cullingMask = theCamera.cullingMask;

		itsCamera.backgroundColor = theBackgroundColor;
		
		itsCamera.enabled = true;
		itsFunnel.enabled = true;
	}
	
	
	public Camera GetCamera()
	{
		return itsCamera;
	}
	
	
	public void StopSyphon()
	{
		itsFunnel.enabled = false;
		itsCamera.enabled = false;
	}
	
	
	public void StartSyphon()
	{
		itsCamera.enabled = true;
		itsFunnel.enabled = true;
	}
	
	
	public void HandleEventSettingsChanged(object theSender, TTSetting theSetting)
	{
		if (theSetting == TTSetting.ExternalDisplayResolution)
		{
			var setting = TTGlobals.GetSettingExternalDisplayResolution();
			float cameraAspect = itsCamera.aspect;
			
			itsFunnel.screenWidth = (int)setting;
			// Height comes from the camera's current aspect, which AttachToCamera copies from the
			// capture camera. A setting of 1920 with aspect 16/9 gives 1920 / 1.777… = 1080 after
			// the int cast truncates.
			itsFunnel.screenHeight = (int)(itsFunnel.screenWidth / cameraAspect);
		}
		else if (theSetting == TTSetting.AntialiasingExternalDisplay)
		{
			itsFunnel.antiAliasing = (int)TTGlobals.GetSettingExternalDisplayAntialiasing();
		}
	}
}

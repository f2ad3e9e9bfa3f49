/*
 * Drives an offscreen recording camera. It stays disabled from awake until AttachToCamera parents
 * it under a capture camera and copies that camera's projection and culling mask, plus the
 * watermark layer. It then fits a watermark quad into the bottom-right corner and renders into a
 * texture sized by the recording-size setting. Start must have run first, because AttachToCamera
 * reads the background color from the data object fetched there. Settings changes toggle FXAA,
 * rebuild the texture, or show and hide the watermark. StartRecording and StopRecording only
 * switch the camera on and off.
 */
using UnityEngine;

public class TTCameraRecording : DORRATECObject
{
	// ------------------------
	// ========================
	// MEMBERS
	// ========================
	// ------------------------
	private Camera itsCamera;
	private TTData itsData;
	private RenderTexture itsRenderTexture;
	public GameObject itsWaterMark;
	
	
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
		// Kept off so nothing renders before AttachToCamera has copied a projection and created
		// the target texture.
		itsCamera.enabled = false;
	}
	
	
	/// <summary>
	/// Fetches the data object and registers for settings changes.
	/// </summary>
	private void Start()
	{
		itsData = DORRATECAccessor.GetObject<TTData>();
		
		TTGlobals.EventSettingsChanged += HandleEventSettingsChanged;
	}
	
	
	/// <summary>
	/// Attachs to capture.
	/// </summary>
	/// <param name="theCamera">The capture camera.</param>
	public void AttachToCamera(Camera theCamera)
	{
		transform.SetParent(theCamera.transform);
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		// Scales this object to the view's half-extents. RepositionWaterMark divides by this
		// scale, so it must be set before that call.
		transform.localScale = new Vector3(theCamera.orthographicSize * theCamera.aspect, theCamera.orthographicSize, 1.0f);
		
		itsCamera.orthographicSize = theCamera.orthographicSize;
		itsCamera.nearClipPlane = theCamera.nearClipPlane;
		itsCamera.farClipPlane = theCamera.farClipPlane;
		itsCamera.aspect = theCamera.aspect;
		
		itsCamera.cullingMask = theCamera.cullingMask;
		// Adds the watermark layer on top of whatever the capture camera culls, so the quad shows
		// only in the recording.
		itsCamera.cullingMask |= 1 << TTSceneGraphLayerManager.itsRenderLayerWatermark;
		
		var backgroundColor = DORRATECUtility.HSL_to_RGB(itsData.GetBackgroundColorHSLA(true));
		itsCamera.backgroundColor = backgroundColor;
		
		itsCamera.enabled = true;
		
		RepositionWaterMark();
		// Comes after the aspect copy, because the texture height is derived from
		// itsCamera.aspect.
		RecreateRenderTexture();
	}
	
	
	private void RepositionWaterMark()
	{
		float orthographicSize = itsCamera.orthographicSize;
		float camera_width = itsCamera.orthographicSize * itsCamera.aspect;
		
		// bottom right corner of the camera view
		Vector3 cameraPos = transform.position + new Vector3(camera_width, -orthographicSize, 0);
		
		// The watermark is a quarter of the half-height tall, with its width from the texture's
		// aspect. With orthographic size 5, aspect 1.6 and a 400x100 texture: height 1.25, width
		// 5. It is centred 2.5 left of and 0.625 above the corner at (8, -5), so its edges meet
		// the view's corner.
		float height = orthographicSize / 4.0f;
		
		// Calcing the aspect ratio of the Watermark using "_MainTex". This needs to be set to correct asp ratio
		MeshRenderer watermarkMeshRenderer = itsWaterMark.GetComponent<MeshRenderer>();
		Texture2D watermarkTexture = (Texture2D)watermarkMeshRenderer.material.GetTexture ("_MainTex");
		float textureAspectRatio = (float)watermarkTexture.width / (float)watermarkTexture.height;
		
		// width and height of watermark
		float width = height * textureAspectRatio;
		
		// the new position
		Vector3 watermarkPosition = new Vector3(cameraPos.x - width / 2.0f, cameraPos.y + height / 2.0f, cameraPos.z + 1.0f);
		
		// assign position
		itsWaterMark.transform.position = watermarkPosition;
		
		//Setting up the relative scale of the WaterMarkBanner
		float new_scale_y = height / transform.localScale.y;
		// Dividing by this object's scale turns the world-sized width and height into local scale
		// factors.
		float new_scale_x = width / transform.localScale.x;
		
		itsWaterMark.transform.localScale = new Vector3 (new_scale_x, new_scale_y, 1);
	}

	
	
	public Camera GetCamera()
	{
		return itsCamera;
	}


	void HandleEventRecordingStart()
	{

	}


	public void StopRecording()
	{
		itsCamera.enabled = false;
	}

	public void HandleEventSettingsChanged(object theObject, TTSetting theSetting)
	{
		if (theSetting == TTSetting.RecordingAntialiasing)
		{
			var fxaa = GetComponent<FXAA>();
			fxaa.enabled = TTGlobals.GetSetting(TTSetting.RecordingAntialiasing);
		}
		else if (theSetting == TTSetting.RecordingSize)
		{
			RecreateRenderTexture();
		}
		else if (theSetting == TTSetting.RecordingAudio)
		{
			if (TTGlobals.GetSetting(TTSetting.RecordingAudio))
			{
			}
		}
		else if (theSetting == TTSetting.RecordingRemoveWatermark)
		{
			itsWaterMark.SetActive(!TTGlobals.GetSetting(TTSetting.RecordingRemoveWatermark));
		}
	}
	
	
	private void RecreateRenderTexture()
	{
		if (itsRenderTexture != null)
		{
			// The old texture is released and destroyed before a new one replaces it, so a size
			// change doesn't keep both alive.
			itsRenderTexture.Release();
			Destroy(itsRenderTexture);
			itsRenderTexture = null;
		}

		// Falls back to 800 when the setting matches none of the listed sizes. Height follows the
		// aspect, so 1280 at aspect 16/9 gives a 1280x720 texture.
		float width = 800.0f;
		var newSize = TTGlobals.GetSettingRecordingSize();
		if (newSize == eRecordingSize.e800)
		{
			width = 800;
		}
		else if (newSize == eRecordingSize.e1280)
		{
			width = 1280;
		}
		else if (newSize == eRecordingSize.e1920)
		{
			width = 1920;
		}
		float height = width / itsCamera.aspect;
		
		itsRenderTexture = new RenderTexture((int)width, (int)height, 24, RenderTextureFormat.ARGB32);
		itsRenderTexture.wrapMode = TextureWrapMode.Clamp;
		itsRenderTexture.filterMode = FilterMode.Point;
		itsRenderTexture.Create();
		
		// From here the camera draws into the texture rather than to the screen.
		itsCamera.targetTexture = itsRenderTexture;
	}
	
	
	public void StartRecording()
	{
		itsCamera.enabled = true;
	}
}

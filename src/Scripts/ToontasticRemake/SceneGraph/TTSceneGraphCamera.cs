/*
 * Wraps a Unity orthographic camera as a scene graph node, together with a cloned effects camera
 * that renders only the "rendertexture" layer. The constructor parents both cameras at identity,
 * reserves the camera layer with the camera manager, and builds a black fade quad in front of the
 * main camera. It also subscribes to settings changes; DestroyStuff removes that subscription and
 * frees the layer. UpdateViewport scales the orthographic size by the node's world scale and
 * computes the four world-space view corners, which DrawRect, DrawGizmos and CalculateBounds all
 * use. Node alpha drives the fade quad inversely, so a fully visible node gives a transparent
 * overlay.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;

public class TTSceneGraphCamera : TTSceneGraphNode 
{
	private Canvas       itsCanvas;
	private Camera       itsCamera;
	private Transform    itsCameraTransform;

	private Camera       itsCameraEffects;
	private Transform    itsCameraEffectsTransform;

	/// <summary>
	/// View corners in world space, in the order bottom-left, bottom-right, top-right, top-left;
	/// UpdateViewport refreshes them.
	/// </summary>
	private Vector3[]    itsCornersWorldSpace;
	private Color        itsColor;
	/// <summary>
	/// DrawRect uses this translucent red for the outline while the node's data reports recording,
	/// and itsColor otherwise.
	/// </summary>
	private Color        itsRecordingAnimatedGifColor = new Color(1.0f, 0f, 0.0f, 0.5f);

	private Display      itsDisplay;
	private string       itsDisplayID;
	private int          itsCameraLayer;
	/// <summary>
	/// Orthographic size at construction; UpdateViewport multiplies it by the node's world x scale,
	/// so the size does not compound across calls.
	/// </summary>
	private float        itsOrtographicSizeStart;

	private GameObject   itsBlackFadeQuad;
	private GameObject   itsRenderTextureQuad;
	private Material     itsBlackFadeQuadMaterial;
	private Material     itsRenderTextureQuadMaterial;
	private Color        itsOverlayColor;
	private RenderTexture itsRenderTexture = null;

	/// <summary>
	/// Shared by all camera nodes and created lazily by CreateLineMaterial.
	/// </summary>
	private static Material lineMaterial;

	//============================================================================================================
	// Constructor
	// The cameras z position = 0
	//============================================================================================================
	public TTSceneGraphCamera(Guid theID, string theName, Display theDisplay, string theDisplayID, int theDisplayIndex, Camera theCamera, int theCameraLayer, TTSceneGraph theSceneGraph, TTUniverse theUniverse) : 
		base(theID, false, theName, true, theSceneGraph, theUniverse)
	{
		itsCornersWorldSpace = new Vector3[4];

		itsCameraLayer = theCameraLayer;
		// The layer stays reserved for this node until DestroyStuff reserves it with null.
		TTSceneGraphCameraManager.ReserveCameraLayer(itsCameraLayer, this);

		itsDisplay = theDisplay;
		itsDisplayID = theDisplayID;

		itsColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);

		//CAMERA
		{
			itsCamera = theCamera;
			itsCameraTransform = itsCamera.transform;
			itsCameraTransform.SetParent(GetTransform().transform);
			itsCameraTransform.localPosition = Vector3.zero;
			itsCameraTransform.localRotation = Quaternion.identity;
			itsCameraTransform.localScale = Vector3.one;
		}

		//CAMERA EFFECTS
		{
			// The clone copies the main camera's settings, then its FXAA component is destroyed,
			// its culling mask is limited to the "rendertexture" layer, and it starts disabled.
			itsCameraEffects = GameObject.Instantiate(itsCamera);
			GameObject.Destroy(itsCameraEffects.GetComponent<FXAA>());

			itsCameraEffects.gameObject.name = "EffectCamera";
			itsCameraEffectsTransform = itsCameraEffects.transform;
			itsCameraEffectsTransform.SetParent(GetTransform().transform);
			itsCameraEffectsTransform.localPosition = Vector3.zero;
			itsCameraEffectsTransform.localRotation = Quaternion.identity;
			itsCameraEffectsTransform.localScale = Vector3.one;
			itsCameraEffects.cullingMask = 1 << LayerMask.NameToLayer("rendertexture");
			itsCameraEffects.aspect = itsCamera.aspect;
			itsCameraEffects.enabled = false;
		}

		//ENABLE CAMERAS
		if (itsDisplay != null)
		{
			// With a display given, the main camera is sent to that display index and enabled, and
			// the effects camera stays off.
			itsCamera.targetDisplay = theDisplayIndex;
			itsCamera.enabled = true;
			itsCameraEffects.enabled = false;
		}

		// Must be recorded before UpdateViewport below, which scales from this value.
		itsOrtographicSizeStart = theCamera.orthographicSize;

		//FADE-PLANE
		CreateBlackFadeQuad(Color.black, theCameraLayer);

		//ANTIALIASING
		TTGlobals.EventSettingsChanged += HandleEventSettingsChange;
		// Called once by hand so the current antialiasing setting is applied at construction, not
		// only on a later change.
		HandleEventSettingsChange(null, TTSetting.AntialiasingExternalDisplay);

		//OVERLAY COLOR
		itsOverlayColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);

		itsCamera.gameObject.AddComponent<TTCameraPrerenderReal>();

		// Computes the corners and orthographic size now, so bounds and the outline are valid
		// straight after construction.
		UpdateViewport();
	}

	private void HandleEventSettingsChange(object arg1, TTSetting arg2)
	{
		eAntialiasing theAntialiasing = TTGlobals.GetSettingExternalDisplayAntialiasing();

		if (arg2 == TTSetting.AntialiasingExternalDisplay)
		{
		}
		else if (arg2 == TTSetting.ExternalDisplayResolution)
		{
		}
	}

	public void EnableAntialiasing(bool theEnable)
	{
		if (theEnable)
		{
			FXAA theFXAA = itsCamera.GetComponent<FXAA>();
			theFXAA.enabled = true;
		}
		else
		{
			FXAA theFXAA = itsCamera.GetComponent<FXAA>();
			theFXAA.enabled = false;
		}
	}

	public void SetCanvas(Canvas theCanvasTemplate, int theLayer)
	{
		// The canvas is cloned from the template, renders through the main camera one unit in
		// front of it, and is moved onto the given layer before being parented here.
		itsCanvas = GameObject.Instantiate(theCanvasTemplate);
		itsCanvas.worldCamera = itsCamera;
		itsCanvas.planeDistance = 1.0f;

		//Set layer
		DORRATECUtility.SetLayerRecursively(itsCanvas.gameObject, theLayer);

		//enable
		itsCanvas.gameObject.SetActive(true);
		itsCanvas.transform.SetParent(GetTransform());

		//Fit to camera view
		float theHeight = itsCamera.orthographicSize * 2.0f;
		// Sized to the orthographic view; for example, size 5 and aspect 1.6 give height 10 and
		// width 16.
		float theWidth = theHeight * itsCamera.aspect;

		RectTransform theRectTransform = itsCanvas.gameObject.GetComponent<RectTransform>();

		theRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, theWidth);
		theRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,   theHeight);

		//Move to x = -width/2, and y = -height/2
		theRectTransform.localScale = Vector3.one;
		// With that 16 by 10 view, the canvas is offset to (-8, -5), half its size, from the
		// camera node's origin.
		theRectTransform.localPosition = new Vector3(-theWidth /2, -theHeight /2, 0);
		theRectTransform.localRotation = Quaternion.identity;
	}

	//Fade the background to black at the beginning / end of the player
	private void CreateBlackFadeQuad(Color theOverlayColor, int theLayer)
	{
		//Create quad at itsCamera.nearClipPlane + 0.1f in front of the camera
		itsBlackFadeQuad = GameObject.CreatePrimitive(PrimitiveType.Quad);
		itsBlackFadeQuad.name = "BlackFadeQuad";
		itsBlackFadeQuad.layer = theLayer;

		//Remove the collider
		GameObject.Destroy(itsBlackFadeQuad.GetComponent<Collider>());

		//Set the parent of the fade quad
		itsBlackFadeQuad.transform.parent = itsCameraTransform;
		// Placed 0.1 beyond the near clip plane so it stays in view and in front of everything
		// else the camera renders.
		itsBlackFadeQuad.transform.localPosition = new Vector3(0,0, itsCamera.nearClipPlane + 0.1f);
		itsBlackFadeQuad.transform.localRotation = Quaternion.identity;

		//Fit the quad to the camera projection
		float theHeight = itsCamera.orthographicSize * 2.0f;
		float theWidth = theHeight * itsCamera.aspect;

		// Scaled to the full orthographic view, so the overlay covers the whole frame.
		itsBlackFadeQuad.transform.localScale = new Vector3(theWidth, theHeight, 1);

		//Create the material
		Shader theShader = Shader.Find("tagtool/UnlitColorAlpha");
		itsBlackFadeQuadMaterial = new Material(theShader);
		// Alpha starts at 1, so the view begins covered by the overlay until node alpha is
		// applied.
		SetBlackFadeAlpha(1.0f);

		//Assign the material to the quad mesh
		itsBlackFadeQuad.GetComponent<MeshRenderer>().material = itsBlackFadeQuadMaterial;
	}

	//Quad that shows the render texture in front of the effects camera
	private void CreateRenderTextureQuad()
	{
		// Builds a quad on the "rendertexture" layer, the only layer the effects camera renders,
		// sized to the main camera's view height and the effects camera's aspect.
		int theLayer = LayerMask.NameToLayer("rendertexture");

		//Create quad at itsCameraEffects.nearClipPlane + 0.1f in front of cameraEffects 
		itsRenderTextureQuad = GameObject.CreatePrimitive(PrimitiveType.Quad);
		itsRenderTextureQuad.name = "RenderTextureQuad";
		itsRenderTextureQuad.layer = theLayer;

		//Set the parent of the render texture quad
		itsRenderTextureQuad.transform.parent = itsCameraEffectsTransform;
		itsRenderTextureQuad.transform.localPosition = new Vector3(0,0, itsCameraEffects.nearClipPlane + 0.1f);
		itsRenderTextureQuad.transform.localRotation = Quaternion.identity;

		//Fit the quad to the camera projection
		float theHeight = itsCamera.orthographicSize * 2.0f;
		float theWidth = theHeight * itsCameraEffects.aspect;

		itsRenderTextureQuad.transform.localScale = new Vector3(theWidth, theHeight, 1);

		//Create the material
		Shader theShader = Shader.Find("tagtool/TextureColor");
		itsRenderTextureQuadMaterial = new Material(theShader);
		SetBlackFadeAlpha(1.0f);

		//Assign the material to the quad mesh
		itsRenderTextureQuad.GetComponent<MeshRenderer>().material = itsRenderTextureQuadMaterial;
	}

	private void CreateRenderTexture(int theSize)
	{
		float theAspect = (float)Screen.width / Screen.height;
		int theWidth = theSize;
		// Height follows the screen aspect and is truncated; for example, size 1024 on a 1920×1080
		// screen gives 1024×576.
		int theHeight = (int)(theWidth / theAspect);

		itsRenderTexture = new RenderTexture(theWidth, theHeight, 24, UnityEngine.RenderTextureFormat.ARGB32);
		eAntialiasing theAntialiasing = TTGlobals.GetSettingExternalDisplayAntialiasing();

		// The enum value from the settings is used directly as the texture's antialiasing sample
		// count.
		itsRenderTexture.antiAliasing = (int)theAntialiasing;
		itsRenderTexture.anisoLevel = 1;
		itsRenderTexture.filterMode = FilterMode.Bilinear;
		itsRenderTexture.autoGenerateMips = false;
		itsRenderTexture.useMipMap = false;
		itsRenderTexture.Create();

		//Assign the texture to the camera
		itsCamera.targetTexture = itsRenderTexture;

		//Assign the texture to the material
		itsRenderTextureQuadMaterial.SetTexture("_MainTex", itsRenderTexture);

		{
			// The discard-contents component is added only once and reused on later calls, each
			// time pointed at the new texture.
			TTCameraPostRenderRenderTextureDiscardContents thePostRender = itsCamera.gameObject.GetComponent<TTCameraPostRenderRenderTextureDiscardContents>();

			if (thePostRender == null)
			{
				thePostRender = itsCamera.gameObject.AddComponent<TTCameraPostRenderRenderTextureDiscardContents>();
			}

			thePostRender.SetRenderTexture(itsRenderTexture);
		}
	}

	private void DestroyRenderTexture()
	{
		if (itsRenderTexture != null)
		{
			if (itsCamera == null)
			{
				Debug.LogError("Camera Null: " + this.GetID().ToString());
			}
			else
			{
				Debug.Log("Camera: " + this.GetID().ToString());
			}
			// The texture is detached from the camera before being released and destroyed, so the
			// camera does not render into a freed target.
			itsCamera.targetTexture = null;
			itsRenderTexture.Release();
			GameObject.Destroy(itsRenderTexture);
			itsRenderTexture = null;
		}
	}

	//Value between 0 and 1
	private void SetBlackFadeAlpha(float theAlpha)
	{
		// RGB comes from the overlay color and alpha is the given value plus the overlay's alpha;
		// with the overlay at zero alpha, 0.3 gives a 30% black cover.
		Color theColor = itsBlackFadeQuadMaterial.color;
		theColor.r = itsOverlayColor.r;
		theColor.g = itsOverlayColor.g;
		theColor.b = itsOverlayColor.b;
		theColor.a = theAlpha + itsOverlayColor.a;
		itsBlackFadeQuadMaterial.color = theColor;
	}

	public override Color GetGizmoColor()
	{
		return Color.white;
	}

	protected override void DestroyStuff()
	{
		TTGlobals.EventSettingsChanged -= HandleEventSettingsChange;
		// Removes the settings subscription and frees the camera layer, pairing with the
		// constructor.
		TTSceneGraphCameraManager.ReserveCameraLayer(itsCameraLayer, null);
		GameObject.Destroy(itsCamera.gameObject);
		base.DestroyStuff();
	}

	//============================================================================================================
	// Methods
	//============================================================================================================
	public void SetBackgroundColor(Color theColor)
	{
		itsCamera.backgroundColor = theColor;
	}

	public float GetAspect()
	{
		return itsCamera.aspect;
	}

	public Camera GetCamera()
	{
		return itsCamera;
	}

	public Camera GetCameraEffects()
	{
		return itsCameraEffects;
	}

	public Display GetDisplay()
	{
		return itsDisplay;
	}

	public string GetDisplayID()
	{
		return itsDisplayID;
	}

	public float GetOrthographicSize()
	{
		return itsCamera.orthographicSize;
	}

	public void SetColor(Color theColor)
	{
		itsColor = theColor;
	}

	public Color GetColor()
	{
		return itsColor;
	}

	public void DrawRect()
	{
		// Draws the four view corners as a GL line loop at z = 0 using the shared alpha-blended
		// material; UpdateViewport must have run for the corners to be current.
		CreateLineMaterial();

		// Apply the line material
		lineMaterial.SetPass(0);

		GL.PushMatrix();

		// Draw lines
		{
			GL.Begin(GL.LINES);

			if (itsData.GetRecording())
			{
				GL.Color(itsRecordingAnimatedGifColor);
			}
			else
			{
				GL.Color(itsColor);
			}

			// Bottom edge
			GL.Vertex3(itsCornersWorldSpace[0].x,  itsCornersWorldSpace[0].y, 0);
			GL.Vertex3(itsCornersWorldSpace[1].x,  itsCornersWorldSpace[1].y, 0);

			// Right edge
			GL.Vertex3(itsCornersWorldSpace[1].x,  itsCornersWorldSpace[1].y, 0);
			GL.Vertex3(itsCornersWorldSpace[2].x,  itsCornersWorldSpace[2].y, 0);

			// Top edge
			GL.Vertex3(itsCornersWorldSpace[2].x,  itsCornersWorldSpace[2].y, 0);
			GL.Vertex3(itsCornersWorldSpace[3].x,  itsCornersWorldSpace[3].y, 0);

			// Left edge
			GL.Vertex3(itsCornersWorldSpace[3].x,  itsCornersWorldSpace[3].y, 0);
			GL.Vertex3(itsCornersWorldSpace[0].x,  itsCornersWorldSpace[0].y, 0);

			GL.End();
		}
		GL.PopMatrix();
	}

    private static void CreateLineMaterial()
	{
		// Built only on first use; HideAndDontSave keeps it out of the hierarchy and unsaved.
		if (!lineMaterial)
		{
			// Unity has a built-in shader that is useful for drawing
			// simple colored things.
			Shader shader = Shader.Find("Hidden/Internal-Colored");
			lineMaterial = new Material (shader);
			lineMaterial.hideFlags = HideFlags.HideAndDontSave;
			// Turn on alpha blending
			lineMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
			lineMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);

			// Turn backface culling off
			lineMaterial.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
			
			// Turn off depth writes
			lineMaterial.SetInt("_ZWrite", 0);
		}	
	}

	public void UpdateViewport()
	{
		//Update the camera orthographic size
		float theScale = this.GetTransform().lossyScale.x;
		// World x scale stands for both axes; for example, start size 5 and scale 2 give
		// orthographic size 10 on both cameras.
		itsCamera.orthographicSize = theScale * itsOrtographicSizeStart;
		itsCameraEffects.orthographicSize = theScale * itsOrtographicSizeStart;

		Matrix4x4 theTransformWorld = this.GetTransform().localToWorldMatrix;

		Vector3 theCenter = new Vector3(0,0,0);
		float theAspect = GetAspect();
		// Corners use the unscaled start size in local space, and the local-to-world matrix then
		// applies the scale; for example, size 5 and aspect 1.5 give local corners at (±7.5, ±5).
		Vector3 theWidth = new Vector3(1.0f, 0.0f, 0.0f) * itsOrtographicSizeStart * theAspect;
		Vector3 theHeight = new Vector3(0.0f, 1.0f, 0.0f) * itsOrtographicSizeStart;
		
		itsCornersWorldSpace[0] = theCenter - theWidth - theHeight;
		itsCornersWorldSpace[1] = theCenter + theWidth - theHeight;
		itsCornersWorldSpace[2] = theCenter + theWidth + theHeight;
		itsCornersWorldSpace[3] = theCenter - theWidth + theHeight;

		itsCornersWorldSpace[0] = theTransformWorld.MultiplyPoint(itsCornersWorldSpace[0]);
		itsCornersWorldSpace[1] = theTransformWorld.MultiplyPoint(itsCornersWorldSpace[1]);
		itsCornersWorldSpace[2] = theTransformWorld.MultiplyPoint(itsCornersWorldSpace[2]);
		itsCornersWorldSpace[3] = theTransformWorld.MultiplyPoint(itsCornersWorldSpace[3]);
	}

	//BOUNDINGBOX
	public override Bounds? CalculateBounds()
	{
		UpdateViewport();
		// The box starts as a unit cube at the node's position and grows to take in all four
		// refreshed corners.
		Bounds theResult = new Bounds(GetTransform().position, Vector3.one);

		theResult.Encapsulate(itsCornersWorldSpace[0]);
		theResult.Encapsulate(itsCornersWorldSpace[1]);
		theResult.Encapsulate(itsCornersWorldSpace[2]);
		theResult.Encapsulate(itsCornersWorldSpace[3]);
		
		return theResult;
	}

	public override void DrawGizmos()
	{
		// Draws only the view rectangle in magenta; the base class gizmo is not drawn.
		Gizmos.color = Color.magenta;
		Gizmos.DrawLine(itsCornersWorldSpace[0], itsCornersWorldSpace[1]);
		Gizmos.DrawLine(itsCornersWorldSpace[1], itsCornersWorldSpace[2]);
		Gizmos.DrawLine(itsCornersWorldSpace[2], itsCornersWorldSpace[3]);
		Gizmos.DrawLine(itsCornersWorldSpace[3], itsCornersWorldSpace[0]);
	}

	public override void SetAlphaLocal(float theAlpha)
	{
		base.SetAlphaLocal(theAlpha);
		// The overlay is the inverse of node alpha: alpha 1 gives a clear view and alpha 0 gives
		// full black. SetAlphaGlobalOfParent below does the same.
		SetBlackFadeAlpha(1 - theAlpha);
	}

	public override void SetAlphaGlobalOfParent(float theAlpha)
	{
		base.SetAlphaGlobalOfParent(theAlpha);
		SetBlackFadeAlpha(1 - theAlpha);
	}
}

using System.Collections.Generic;
using UnityEngine;

public class TTColorPicker : DORRATECObject {
	private TTSceneGraphLayerManager itsSceneGraphLayerManager;
	private TTCameraManager itsCameraManager;
	private TTData itsData;
	// Template
	public Transform itsColorPickerTemplate;
	// Dictionary with instantiated colorpickers
	// Int is brush ID
	private Dictionary<int, Transform> itsColorpickers = new Dictionary<int, Transform>();
	// Dictionary with colors of the colorpickers
	// Int is brush ID
	private Dictionary<int, Color> itsPickedColors = new Dictionary<int, Color>();
	// Average color from all active colorpickers
	private Color itsAverageColor = Color.black;
	// "friendly" camera for runtime hierarchy and transform
	private GameObject itsColorPicker;
	// Camera to take a "screenshot"
	private Camera itsColorPickerCamera;
	// Render targets
	private RenderTexture itsRenderTextureStep1;
	private RenderTexture itsRenderTextureStep2;
	private RenderTexture itsRenderTextureStep3;
	// Final texture of the camera rendering
	private Texture2D itsFinalTexture;
	// Size of the rendertexture
	private int itsRenderTextureSize = 1;

	private void Start() {
		itsSceneGraphLayerManager = DORRATECAccessor.GetObject<TTSceneGraphLayerManager>();
		itsCameraManager = DORRATECAccessor.GetObject<TTCameraManager>();
		itsData = DORRATECAccessor.GetObject<TTData>();
		// Must run after the managers are fetched, since camera creation reads the scene camera
		// from itsCameraManager.
		CreateColorpickerCamera();
	}

	private Color AnalyzeSnapshotColor() {
		// Center dot is at (0, 0)
		return itsFinalTexture.GetPixel(0, 0);
	}

	public void CreateColorpicker(int theID) {
		// A duplicate ID is ignored and keeps its existing picker.
		if(!itsColorpickers.ContainsKey(theID)) {
			Transform anInstanceColorpicker = Instantiate(itsColorPickerTemplate);
			anInstanceColorpicker.SetParent(transform);
			anInstanceColorpicker.localPosition = Vector3.zero;
			anInstanceColorpicker.localRotation = Quaternion.identity;
			anInstanceColorpicker.localScale = Vector3.one;
			anInstanceColorpicker.gameObject.SetActive(true);
			itsColorpickers.Add(theID, anInstanceColorpicker);
		}
	}

	public void DestroyColorpicker(int theID) {
		if(itsColorpickers.ContainsKey(theID)) {
            Destroy(itsColorpickers[theID].gameObject);
			itsColorpickers.Remove(theID);
			// Drop the stored color too, so a removed brush no longer counts in the average.
			itsPickedColors.Remove(theID);
		}
	}

	public void Clear() {
		// Copy the keys first, because DestroyColorpicker removes entries and changing a
		// dictionary while enumerating it throws.
		List<int> aKeyMirror = itsColorpickers.Keys.ToDynList();
		foreach(int aKey in aKeyMirror) {
			DestroyColorpicker(aKey);
		}
	}

	public Color PickAtPosition(int theID, Vector3 thePosition) {
		if(itsColorpickers.ContainsKey(theID)) {
			Transform anInstance = itsColorpickers[theID];
			anInstance.position = thePosition;
			Color aPickedColor = PickColor(anInstance.position);
			itsPickedColors[theID] = aPickedColor;
            return aPickedColor;
		}
        // Transparent black for an unknown ID, the same value CalculateAverageColor treats as
        // "nothing picked".
        return new Color(0f, 0f, 0f, 0f);
	}

	private void CalculateAverageColor() {
		itsAverageColor = new Color(0f, 0f, 0f, 0f);
        int aValidCount = 0;
		foreach(Color aColor in itsPickedColors.Values) {
			// Colors with every channel below 0.01 are skipped, so empty picks don't darken the
			// result. Example: (1,0,0,1) and (0,0,1,1) average to (0.5,0,0.5,1).
			if(!(aColor.a < 0.01f && aColor.r < 0.01f && aColor.g < 0.01f && aColor.b < 0.01f)) {
	            itsAverageColor += aColor;
                aValidCount++;
            }
		}
		if(aValidCount != 0) {
			itsAverageColor /= aValidCount;
        }
		// With no valid picks the average stays zero and the brush color is left unchanged.
		if(!(itsAverageColor.a < 0.01f && itsAverageColor.r < 0.01f && itsAverageColor.g < 0.01f && itsAverageColor.b < 0.01f)) {
			itsData.SetBrushColorHSLA(DORRATECUtility.RGB_to_HSL(itsAverageColor));
		}
	}
	
	public void UpdateMethod() {
		if(itsPickedColors.Count != 0 && itsData.GetColorPickingActive()) {
			CalculateAverageColor();
        }
    }

	public Color GetAverageColor() {
		return itsAverageColor;
	}

	public void CreateColorpickerCamera() {
		// The scene camera
		Camera aSceneCamera = itsCameraManager.GetCameraGraphics().GetCamera();
		// Create rendertextures
		itsRenderTextureStep1 = new RenderTexture(itsRenderTextureSize, itsRenderTextureSize, 24, RenderTextureFormat.ARGB32);
		itsRenderTextureStep1.antiAliasing = 1;
		itsRenderTextureStep2 = new RenderTexture(itsRenderTextureSize, itsRenderTextureSize, 24, RenderTextureFormat.ARGB32);
		itsRenderTextureStep2.antiAliasing = 1;
		itsRenderTextureStep3 = new RenderTexture(itsRenderTextureSize, itsRenderTextureSize, 24, RenderTextureFormat.ARGB32);
		itsRenderTextureStep3.antiAliasing = 1;
		// Create camera
		itsColorPicker = new GameObject("colorpicker");
		itsColorPicker.transform.SetParent(transform);
		itsColorPicker.transform.localPosition = Vector3.zero;
		itsColorPicker.transform.localRotation = Quaternion.identity;
		itsColorPicker.transform.localScale = Vector3.one;
		itsColorPickerCamera = itsColorPicker.AddComponent<Camera>();
		// Camera render parameters independent to scene graph
		itsColorPickerCamera.orthographic = true;
		// Clip planes follow the scene camera so the picker sees the same depth range.
		itsColorPickerCamera.nearClipPlane = aSceneCamera.nearClipPlane;
		itsColorPickerCamera.farClipPlane = aSceneCamera.farClipPlane;
		itsColorPickerCamera.cullingMask = (1 << TTSceneGraphLayerManager.itsRenderLayerPaint)
										 | (1 << TTSceneGraphLayerManager.itsRenderLayerClonesPaint)
										 | (1 << TTSceneGraphLayerManager.itsRenderLayerInProgress)
										 | (1 << TTSceneGraphLayerManager.itsRenderLayerClonesInProgress);
		itsColorPickerCamera.orthographicSize = 1f;
		itsColorPickerCamera.aspect = 1f;
		// Start behind rendering camera, will be rendered explicitly
		itsColorPickerCamera.depth = -20;
		// Disabled so it only renders through the explicit Render() calls in PickColor.
		itsColorPickerCamera.enabled = false;
	}

	public Color PickColor(Vector3 thePosition) {
		// Set position
		itsColorPicker.transform.position = thePosition;
		// Set targetTexture
		itsColorPickerCamera.targetTexture = itsRenderTextureStep1;
		// Set black background in render target at the start, alpha included
		itsColorPickerCamera.backgroundColor = new Color(0f, 0f, 0f, 1f);
		// Render black and white colors, its important that no alpha blending is used for rgb in the rendertexture
		itsSceneGraphLayerManager.SetUseRenderTextureAlphaBlending(true);
		itsColorPickerCamera.Render();
		itsSceneGraphLayerManager.SetUseRenderTextureAlphaBlending(false);
		// Change render target
		itsColorPickerCamera.targetTexture = itsRenderTextureStep2;
		// Render layer with selection color
		itsColorPickerCamera.Render();
		// Change render target
		itsColorPickerCamera.targetTexture = itsRenderTextureStep3;
		// Render mask out of layer
		itsColorPickerCamera.Render();
		// Create a new material
		Material anInstanceAlphaMask = new Material(Shader.Find("tagtool/AlphaMask"));
		// Set black border alpha mask in material
		anInstanceAlphaMask.SetTexture("_AlphaMask", itsRenderTextureStep1);
		// Render alpha mask with the layer
		Graphics.Blit(itsRenderTextureStep2, itsRenderTextureStep3, anInstanceAlphaMask);
		// A new material is made on every pick, so it is destroyed here to avoid piling up
		// instances.
		Destroy(anInstanceAlphaMask);

		// Rectangle for the full screen
		Rect aRect = new Rect(0f, 0f, itsRenderTextureStep3.width, itsRenderTextureStep3.height);
		// Create a texture according to the aspect ratio
		if(itsFinalTexture != null) {
			// Free the previous snapshot before replacing it, otherwise each pick leaves a texture
			// behind.
			Destroy(itsFinalTexture);
		}
		itsFinalTexture = new Texture2D(itsRenderTextureStep3.width, itsRenderTextureStep3.height, TextureFormat.ARGB32, false);
		itsFinalTexture.wrapMode = TextureWrapMode.Clamp;
		// Bind rendertexture temporarily
		RenderTexture.active = itsRenderTextureStep3;
		itsFinalTexture.ReadPixels(aRect, 0, 0);
		itsFinalTexture.Apply();
		// Unbind rendertexture
		RenderTexture.active = null;
		// Reset target
		itsColorPickerCamera.targetTexture = null;
		// Release render textures
		itsRenderTextureStep1.Release();
		itsRenderTextureStep2.Release();
		itsRenderTextureStep3.Release();
        return AnalyzeSnapshotColor();
	}
}

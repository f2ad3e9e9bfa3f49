/*
 * Renders pictures of the scene through a hidden orthographic camera or a camera passed in.
 * UpdateSnapshotForNode aims that camera at a node's bounds and renders a square colour texture.
 * It derives a grayscale copy and stores both under the node's id, replacing and destroying the
 * earlier pair. Then it raises EventSnapshotFinished. UpdateMissingSnapshots runs the same path
 * for root nodes that have no colour snapshot yet. CreateScreenshot borrows the caller's camera
 * and puts its background colour and target texture back afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Makes the pictures of the scene: a snapshot (colour and grayscale texture) per node for layer cards, favourites and deck previews,
/// and screenshots of a camera at a chosen resolution. Both render into a RenderTexture and read its pixels back at once,
/// so a snapshot can be read right after it was asked for.
/// </summary>
public class TTSnapshotManager : DORRATECObject
{
	#region FIELDS

	/// <summary>
	/// Width and height in pixels of every snapshot; snapshots are square.
	/// </summary>
	public int itsSnapshotSize = 256;

	public Action<Texture2D, Texture2D, Guid> EventSnapshotFinished;
	public Action<Texture2D, Guid> EventScreenshotFinished;

	private TTSceneGraph itsSceneGraph;
	private Camera itsSnapshotCamera;
	private Color itsBackgroundColor = Color.black;

	/// <summary>
	/// The two dictionaries hold one texture each per node id. The next snapshot of a node destroys
	/// the pair held here, so a caller keeping an older texture ends up with a destroyed one.
	/// </summary>
	private Dictionary<Guid, Texture2D> itsSnapshotsColorsReal = new Dictionary<Guid, Texture2D>();
	private Dictionary<Guid, Texture2D> itsSnapshotsColorsGrayscale = new Dictionary<Guid, Texture2D>();

	#endregion

	#region SNAPSHOT

	public void UpdateSnapshotForNode(Guid theNodeID)
	{
		// The scene graph is looked up on first use.
		if (itsSceneGraph == null)
		{
			itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
		}

		TTSceneGraphNode aNode = itsSceneGraph.GetSceneGraphNode(theNodeID);
		if (aNode == null)
		{
			return;
		}

		Camera aCamera = GetSnapshotCamera();
		Bounds? aBounds = aNode.GetBounds();
		// A node without bounds is framed at its transform's position, or at the origin if it has
		// no transform, with a size of 1.
		Vector3 aCenter = aNode.GetTransform() != null ? aNode.GetTransform().position : Vector3.zero;
		float aSize = 1.0f;
		if (aBounds.HasValue)
		{
			aCenter = aBounds.Value.center;
			// orthographicSize is half the visible height, so half the larger side fits the square
			// picture; bounds of 4 by 2 give 2, showing 4 by 4 units.
			aSize = Mathf.Max(aBounds.Value.size.x, aBounds.Value.size.y) * 0.5f;
		}
		// The new camera keeps its default rotation and looks along +z, so 10 units back along z
		// puts the node in front of it.
		aCamera.transform.position = new Vector3(aCenter.x, aCenter.y, aCenter.z - 10.0f);
		// The 0.01 floor keeps flat or point-sized bounds from giving a zero orthographic size.
		aCamera.orthographicSize = Mathf.Max(aSize, 0.01f);
		// The background has zero alpha, so empty parts of the RGBA snapshot are transparent.
		aCamera.backgroundColor = new Color(itsBackgroundColor.r, itsBackgroundColor.g, itsBackgroundColor.b, 0.0f);

		Texture2D aColorsReal = RenderToTexture(aCamera, itsSnapshotSize, itsSnapshotSize, true);
		Texture2D aColorsGrayscale = CreateGrayscale(aColorsReal);

		Texture2D anOldTexture;
		// Textures are Unity objects and are not freed by garbage collection, so the replaced ones
		// are destroyed here.
		if (itsSnapshotsColorsReal.TryGetValue(theNodeID, out anOldTexture) && anOldTexture != null)
		{
			Destroy(anOldTexture);
		}
		if (itsSnapshotsColorsGrayscale.TryGetValue(theNodeID, out anOldTexture) && anOldTexture != null)
		{
			Destroy(anOldTexture);
		}
		itsSnapshotsColorsReal[theNodeID] = aColorsReal;
		itsSnapshotsColorsGrayscale[theNodeID] = aColorsGrayscale;

		EventSnapshotFinished?.Invoke(aColorsReal, aColorsGrayscale, theNodeID);
	}

	public void UpdateMissingSnapshots()
	{
		if (itsSceneGraph == null)
		{
			itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
		}

		foreach (TTSceneGraphNode aRootNode in itsSceneGraph.GetSceneGraphRootNodes())
		{
			// Nodes that already have a colour snapshot are not refreshed.
			if (!itsSnapshotsColorsReal.ContainsKey(aRootNode.GetID()))
			{
				UpdateSnapshotForNode(aRootNode.GetID());
			}
		}
	}

	public Texture2D GetSnapshotColorsReal(Guid theNodeID)
	{
		Texture2D aTexture;
		if (itsSnapshotsColorsReal.TryGetValue(theNodeID, out aTexture))
		{
			return aTexture;
		}
		return null;
	}

	public void SetBackgroundColor(Color theBackgroundColor)
	{
		itsBackgroundColor = theBackgroundColor;
	}

	#endregion

	#region SCREENSHOT

	/// <summary>
	/// Renders theCamera at theResolution pixels wide (height from the screen's aspect) and hands the picture to EventScreenshotFinished.
	/// With theSaveToFile the PNG is also written here, to Application.temporaryCachePath; otherwise the receiver of the event saves it.
	/// </summary>
	public void CreateScreenshot(bool theSaveToFile, int theResolution, Camera theCamera, bool theTransparentBackground)
	{
		int aWidth = theResolution;
		// The height keeps the screen's aspect: a 1920 by 1080 screen at resolution 1024 gives
		// 576. Both Max calls keep a zero screen width or a zero result from reaching the texture
		// size.
		int aHeight = Mathf.Max(1, Mathf.RoundToInt(theResolution * (float)Screen.height / Mathf.Max(1, Screen.width)));

		Color aBackgroundColor = theCamera.backgroundColor;
		if (theTransparentBackground)
		{
			// Only the alpha changes, and the colour is restored right after rendering.
			theCamera.backgroundColor = new Color(aBackgroundColor.r, aBackgroundColor.g, aBackgroundColor.b, 0.0f);
		}
		Texture2D aScreenshot = RenderToTexture(theCamera, aWidth, aHeight, theTransparentBackground);
		theCamera.backgroundColor = aBackgroundColor;

		if (theSaveToFile)
		{
			string aFilename = "SavedScreen" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".png";
			string aPath = Path.Combine(Application.temporaryCachePath, aFilename);
			File.WriteAllBytes(aPath, aScreenshot.EncodeToPNG());
			Debug.Log("saved screenshot to path: " + aPath);
		}

		// Guid.Empty marks that the picture belongs to no node.
		EventScreenshotFinished?.Invoke(aScreenshot, Guid.Empty);
	}

	#endregion

	#region PRIVATE

	private Camera GetSnapshotCamera()
	{
		if (itsSnapshotCamera == null)
		{
			GameObject aCameraObject = new GameObject("SnapshotCamera");
			aCameraObject.transform.SetParent(transform);
			itsSnapshotCamera = aCameraObject.AddComponent<Camera>();
			// Disabled, it renders only on an explicit Render() call.
			itsSnapshotCamera.enabled = false;
			itsSnapshotCamera.orthographic = true;
			itsSnapshotCamera.clearFlags = CameraClearFlags.SolidColor;
		}
		return itsSnapshotCamera;
	}

	private Texture2D RenderToTexture(Camera theCamera, int theWidth, int theHeight, bool theWithAlpha)
	{
		RenderTexture aRenderTexture = new RenderTexture(theWidth, theHeight, 24);
		// The previous target and active render texture are saved so the borrowed camera and later
		// rendering are left as they were.
		RenderTexture aTargetBefore = theCamera.targetTexture;
		RenderTexture anActiveBefore = RenderTexture.active;

		theCamera.targetTexture = aRenderTexture;
		theCamera.Render();

		RenderTexture.active = aRenderTexture;
		Texture2D aTexture = new Texture2D(theWidth, theHeight, theWithAlpha ? TextureFormat.RGBA32 : TextureFormat.RGB24, false);
		// ReadPixels reads from RenderTexture.active, which is why that is set above.
		aTexture.ReadPixels(new Rect(0, 0, theWidth, theHeight), 0, 0);
		aTexture.Apply();
		aTexture.wrapMode = TextureWrapMode.Clamp;

		RenderTexture.active = anActiveBefore;
		theCamera.targetTexture = aTargetBefore;
		Destroy(aRenderTexture);

		return aTexture;
	}

	private Texture2D CreateGrayscale(Texture2D theTexture)
	{
		Color[] aPixels = theTexture.GetPixels();
		for (int i = 0; i < aPixels.Length; i++)
		{
			float aGray = aPixels[i].grayscale;
			// The original alpha is kept, so transparency survives the grayscale conversion.
			aPixels[i] = new Color(aGray, aGray, aGray, aPixels[i].a);
		}
		Texture2D aGrayscale = new Texture2D(theTexture.width, theTexture.height, TextureFormat.RGBA32, false);
		aGrayscale.SetPixels(aPixels);
		aGrayscale.Apply();
		aGrayscale.wrapMode = TextureWrapMode.Clamp;
		return aGrayscale;
	}

	#endregion
}

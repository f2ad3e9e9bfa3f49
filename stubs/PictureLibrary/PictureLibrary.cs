// Stand-in for the device's photo library and camera (the native image chooser TTController hands its callbacks to).
// The library is the folder (or the one image file) named by the setting TAGTOOL_PICTURE_LIBRARY; choosing takes its first
// image by name. Like the native chooser, the chosen image is handed on as a copy in temporaryCachePath, which the receiver
// deletes. This machine has no camera: taking a picture is cancelled.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public static class PictureLibrary
{
	private static readonly string[] itsImageExtensions = { ".png", ".jpg", ".jpeg" };

	public static void ChooseImage(Action<string> theChosen, Action theCancelled)
	{
		string aSource = FindImage(Environment.GetEnvironmentVariable("TAGTOOL_PICTURE_LIBRARY"));
		if (aSource == null)
		{
			Debug.Log("[PictureLibrary] no image in the picture library (setting TAGTOOL_PICTURE_LIBRARY)");
			theCancelled();
			return;
		}
		Directory.CreateDirectory(Application.temporaryCachePath);
		string aCopy = Path.Combine(Application.temporaryCachePath, "chosen_" + Guid.NewGuid().ToString("N") + Path.GetExtension(aSource));
		File.Copy(aSource, aCopy);
		Debug.Log("[PictureLibrary] chosen: " + Path.GetFileName(aSource));
		theChosen(aCopy);
	}

	public static void TakePicture(Action<string> theTaken, Action theCancelled)
	{
		Debug.Log("[PictureLibrary] no camera on this machine");
		theCancelled();
	}

	private static string FindImage(string theSetting)
	{
		if (string.IsNullOrEmpty(theSetting))
		{
			return null;
		}
		if (File.Exists(theSetting))
		{
			return theSetting;
		}
		if (!Directory.Exists(theSetting))
		{
			return null;
		}
		return Directory.GetFiles(theSetting)
			.Where(f => itsImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
			.OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal)
			.FirstOrDefault();
	}
}

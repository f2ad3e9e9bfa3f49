using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Reads the data shipped in StreamingAssets: version and build number, GUI skins, colour palette,
/// background colours and the tuning settings. The events fire after Start, when every other object has
/// subscribed and the data store has cleared itself after start-up.
/// </summary>
public class TTFileIO : DORRATECObject
{
	#region EVENTS

	public event Action EventFinishedReadingSkins;
	public event Action EventFinishedReadingBackgrounds;
	public event Action EventFinishedReadingColors;
	public event Action EventFinishedReadingAllData;

	#endregion

	private string itsVersion = string.Empty;
	private int itsBuildNumber;
	private Dictionary<string, string> itsSkinData = new Dictionary<string, string>();
	private string itsColorData = string.Empty;
	private string itsBackgroundData = string.Empty;
	private bool itsIsDataStoreCleared;

	#region UNITY

	protected override void DORRATECAwake()
	{
		base.DORRATECAwake();
		ReadVersion();
		ReadSkins();
		itsColorData = ReadText("colors.txt");
		itsBackgroundData = ReadText("backgrounds.txt");
		TTGlobals.ReadSettingsFile(ReadText("settings.txt"));
	}

	private void Start()
	{
		// loading lasts until the data store has cleared what start-up left in it (TTDataStore.StartSystem)
		TTDataStore aDataStore = DORRATECAccessor.GetObject<TTDataStore>();
		if (aDataStore != null)
		{
			aDataStore.EventCleared += HandleEventDataStoreCleared;
		}
		itsIsDataStoreCleared = aDataStore == null;
		StartCoroutine(FinishReadingDelayed());
	}

	private void HandleEventDataStoreCleared(object theSender, EventArgs theArgs)
	{
		itsIsDataStoreCleared = true;
	}

	#endregion

	#region PRIVATE

	private IEnumerator FinishReadingDelayed()
	{
		yield return null;
		while (!itsIsDataStoreCleared)
		{
			yield return null;
		}

		if (EventFinishedReadingSkins != null)
		{
			EventFinishedReadingSkins();
		}
		if (EventFinishedReadingBackgrounds != null)
		{
			EventFinishedReadingBackgrounds();
		}
		if (EventFinishedReadingColors != null)
		{
			EventFinishedReadingColors();
		}
		if (EventFinishedReadingAllData != null)
		{
			EventFinishedReadingAllData();
		}
	}

	private static string ReadText(string theRelativePath)
	{
		string aPath = Path.Combine(GetStreaminAssetPath(), theRelativePath);
		if (!File.Exists(aPath))
		{
			DORRATECDebug.LogError("missing file: " + aPath, "TTFileIO");
			return string.Empty;
		}
		return File.ReadAllText(aPath).Trim();
	}

	/// <summary>
	/// version.txt: the version on the first line, the build number on the second.
	/// </summary>
	private void ReadVersion()
	{
		string[] aLines = ReadText("version.txt").Split('\n');
		itsVersion = aLines[0].Trim();
		if (aLines.Length > 1)
		{
			int.TryParse(aLines[1].Trim(), out itsBuildNumber);
		}
	}

	/// <summary>
	/// skins/NAME.txt: one skin per file, named after the file.
	/// </summary>
	private void ReadSkins()
	{
		itsSkinData.Clear();
		string aPath = Path.Combine(GetStreaminAssetPath(), "skins");
		if (!Directory.Exists(aPath))
		{
			DORRATECDebug.LogError("missing folder: " + aPath, "TTFileIO");
			return;
		}
		string[] aFiles = Directory.GetFiles(aPath, "*.txt");
		Array.Sort(aFiles, StringComparer.Ordinal);
		foreach (string aFile in aFiles)
		{
			itsSkinData[Path.GetFileNameWithoutExtension(aFile)] = File.ReadAllText(aFile).Trim();
		}
	}

	#endregion

	#region PUBLIC

	public static string GetStreaminAssetPath()
	{
		return Application.streamingAssetsPath;
	}

	public string GetVersion()
	{
		return itsVersion;
	}

	public int GetBuildNumber()
	{
		return itsBuildNumber;
	}

	public Dictionary<string, string> GetSkinData()
	{
		return itsSkinData;
	}

	public string GetColorData()
	{
		return itsColorData;
	}

	public string GetBackgroundData()
	{
		return itsBackgroundData;
	}

	#endregion
}

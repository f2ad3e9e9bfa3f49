/*
 * Component whose only working method, ApplyDefaultMessage, applies the values of its assigned
 * default learning mode entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class TTGuiLearningModeManager : DORRATECObject
{
	public TTLearningModeEntry itsLearningModeEntryDefault;

	// Use this for initialization
	void Start ()
	{
	}

	void HandleEventSettingsChanged(object theObject, TTSetting theSetting)
	{
	}
	
	public void ApplyDefaultMessage()
	{
		itsLearningModeEntryDefault.ApplyValues ();	
	}
}

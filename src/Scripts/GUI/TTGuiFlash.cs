/*
 * Fades a full-alpha Image back to transparent as a short flash and then runs an optional
 * callback. Flash sets the alpha to 1, and iTween then drives SetAlpha linearly from 0.5 to 0 over
 * 0.3 seconds. At the end OnCompleteFlash forces the alpha to 0 and calls the callback.
 * GenerateFlas is a static shortcut to the shared instance.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


public class TTGuiFlash : DORRATECObject
{


	/// <summary>
	/// Color captured at awake; only its alpha is changed afterwards.
	/// </summary>
	private Color itsColor;
	/// <summary>
	/// Replaced on every Flash call, so a flash started before the previous one ends also replaces
	/// the callback that the pending completion will run.
	/// </summary>
	public EndMethod itsEndMethod;
	public delegate void EndMethod();

	private Image itsImage;

	public static void GenerateFlas(EndMethod theEndMethod = null)
	{
		TTGuiFlash aTTGuiFlash = DORRATECAccessor.GetObject<TTGuiFlash>();
		aTTGuiFlash.Flash(theEndMethod);
	}

	protected override void DORRATECAwake()
	{
		base.DORRATECAwake();
		this.itsImage = this.GetComponent<Image>();
		this.itsColor = this.itsImage.color;
		SetAlpha(0);
	}

	public void Flash(EndMethod theEndMethod)
	{
		this.itsEndMethod = theEndMethod;
		SetAlpha(1f);

		// The update and complete handlers are given by method name, so renaming SetAlpha or
		// OnCompleteFlash stops them from being called. The tween starts at 0.5, so the alpha of 1
		// set above lasts only until the first update.
		Hashtable aHashTable = iTween.Hash("from", 0.5f,
										   "to", 0f,
										   "time", 0.3f,
										   "onupdatetarget", this.gameObject,
										   "onupdate", "SetAlpha", 
										   "oncompletetarget", this.gameObject, 
										   "oncomplete", "OnCompleteFlash", 
										   "easeType", iTween.EaseType.linear);
        iTween.ValueTo(this.gameObject, aHashTable);
	}

	void SetAlpha(float theAlpha)
	{
		this.itsColor.a = theAlpha; 
		this.itsImage.color = this.itsColor;
	}


	private void OnCompleteFlash()
	{
		// Sets the end state explicitly, so the image is fully transparent no matter what value
		// the last update left.
		SetAlpha(0f);
		if (itsEndMethod!= null)
		{
			itsEndMethod();
		}
	}
}

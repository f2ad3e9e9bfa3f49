/*
 * Each frame, pulses the attached control's colour between two colours along a sine wave, with
 * itsBlinkSpeed counted in full cycles per second.
 */
using UnityEngine;

public class TTGuiBlink : DORRATECObject
{
	private TTGuiControl itsControl;
	
	public Color itsColor1;
	public Color itsColor2;

	public float itsBlinkSpeed = 1f;

	private float itsTime = 0f;

	// ----------------------------------------------------------------------------

	protected override void DORRATECAwake ()
	{
		base.DORRATECAwake();

		itsControl = GetComponent<TTGuiControl>();
	}

	// ----------------------------------------------------------------------------

	public void Blink()
	{
		// If the control was not found in Awake, this frame only retries the lookup and leaves the
		// colour unchanged.
		if(itsControl == null)
		{
			itsControl = GetComponent<TTGuiControl>();
		}
		else
		{
			// The phase is kept in degrees and wrapped at 360. Example: at speed 1 after 0.25 s
			// the phase is 90°, the sine is 1, the bias is 1 and the result is itsColor2. At 270°
			// the bias is 0 and the result is itsColor1.
			itsTime += Time.deltaTime * itsBlinkSpeed * 360f;
		    itsTime %= 360f;
		    float theBias = (Mathf.Sin(itsTime * Mathf.Deg2Rad) + 1.0f) / 2.0f;
		    itsControl.SetColor(Color.Lerp (itsColor1, itsColor2, theBias));
		}
	} 

	// ----------------------------------------------------------------------------

	void Update()
	{
		Blink();
	}

	// ----------------------------------------------------------------------------
}

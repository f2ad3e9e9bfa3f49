/*
 * Sets this object's Image to a fixed opaque dark grey, 38/255 per channel, at start.
 */
using UnityEngine;

using UnityEngine.UI;

public class TTGuiBackground : MonoBehaviour {

	private Image itsImage;

	private Color itsColorNormal = new Color(38f / 255f, 38f / 255f, 38f / 255f, 1f);

	private void Start() {

		itsImage = GetComponent<Image>();

		itsImage.color = itsColorNormal;

	}

}

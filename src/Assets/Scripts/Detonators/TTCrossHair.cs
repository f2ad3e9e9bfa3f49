/*
 * Caches its Renderer and Transform in Awake so that callers can tint, show or hide the crosshair
 * and read its transform; without a Renderer, the color and visibility calls do nothing.
 */
using UnityEngine;

public class TTCrossHair : MonoBehaviour
{
  private Renderer itsRenderer;
  private Transform itsTransform;

  private void Awake()
  {
    itsRenderer = GetComponent<Renderer>();
    itsTransform = transform;
  }

  public void SetColor(Color theColor)
  {
    if (itsRenderer != null)
    {
      // Reading renderer.material gives this renderer its own material instance, so the tint does
      // not touch other objects that share the material.
      itsRenderer.material.SetColor("_Color", theColor);
    }
  }

  public void Show(bool theShow)
  {
    if (itsRenderer != null)
    {
      itsRenderer.enabled = theShow;
    }
  }

  public Transform GetTransform()
  {
    return itsTransform;
  }
}

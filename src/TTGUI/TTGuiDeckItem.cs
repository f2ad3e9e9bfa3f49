/*
 * A button that shows a deck item: SetDeckItem stores the item and puts its texture on the first
 * RawImage found among its children.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TTGuiDeckItem: TTGuiButton {

  private TTDeckItem itsDeckItem = null;

  public override void StartInternal() {
    base.StartInternal();
  }

  public void SetDeckItem(TTDeckItem theDeckItem) {
    itsDeckItem = theDeckItem;

    RawImage aImage = GetComponentInChildren<RawImage>();
    aImage.texture = itsDeckItem.GetTexture();
  }

  public TTDeckItem GetDeckItem() {
    return itsDeckItem;
  }
}

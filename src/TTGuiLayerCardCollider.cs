using UnityEngine;
using System;

/// <summary>
/// Used as trigger invokation class for clicking on layer cards
/// </summary>
public class TTGuiLayerCardCollider : MonoBehaviour {

	/// <summary>
	/// The layer I.
	/// </summary>
	public Guid itsLayerID;
}

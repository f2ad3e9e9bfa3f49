using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An object whose texts can be collected for translation.
/// </summary>
public interface IKGFGetText
{
	Transform GetTransform();
	/// <summary>
	/// Each returned string is one text offered for translation.
	/// </summary>
	List<string> GetTexts();
}

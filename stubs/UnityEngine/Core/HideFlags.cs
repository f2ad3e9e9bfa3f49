// Stand-in for Unity's HideFlags: kept as data on Object.
using System;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		HideAndDontSave = 61
	}
}

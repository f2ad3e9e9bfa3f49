// Stand-in for Unity's LayerMask: a bit mask of layers, with the project's fixed layer table (Unity's built-in layers plus the scripts' named ones).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		/// <summary>
		/// A fixed table; Unity reads layer names from the project's settings.
		/// </summary>
		private static readonly string[] theLayerNames = new string[]
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"", "", "", "", "", "", "", "",
			"", "", "", "", "", "", "", "", "", "", "", "rendertexture", "fullscreen", "selectioncube", "layercards", ""
		};

		private int itsMask;

		public int value
		{
			get { return itsMask; }
			set { itsMask = value; }
		}

		public static implicit operator int(LayerMask mask)
		{
			return mask.itsMask;
		}

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask aResult = new LayerMask();
			aResult.itsMask = intVal;
			return aResult;
		}

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
			{
				return -1;
			}
			return Array.IndexOf(theLayerNames, layerName);
		}
	}
}

// Stand-in for Unity's TextArea attribute (inspector only).
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public class TextAreaAttribute : Attribute
	{
		public readonly int minLines;
		public readonly int maxLines;

		public TextAreaAttribute(int theMinLines, int theMaxLines)
		{
			minLines = theMinLines;
			maxLines = theMaxLines;
		}
	}
}

// Stand-in for Unity's TextArea attribute (inspector only).
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public class TextAreaAttribute : Attribute
	{
		public TextAreaAttribute(int theMinLines, int theMaxLines)
		{
		}
	}
}

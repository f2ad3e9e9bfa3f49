// Stand-in for Unity's Header attribute (inspector only).
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute
	{
		public readonly string header;

		public HeaderAttribute(string theHeader)
		{
			header = theHeader;
		}
	}
}

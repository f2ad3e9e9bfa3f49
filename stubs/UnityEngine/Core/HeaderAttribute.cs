// Stand-in for Unity's Header attribute (inspector only).
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string theHeader)
		{
		}
	}
}

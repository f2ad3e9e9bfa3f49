// Stand-in for Unity's RequireComponent attribute: AddComponent adds the required components first.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public class RequireComponent : Attribute
	{
		public Type m_Type0;
		public Type m_Type1;
		public Type m_Type2;

		public RequireComponent(Type theRequiredComponent)
		{
			m_Type0 = theRequiredComponent;
		}
	}
}

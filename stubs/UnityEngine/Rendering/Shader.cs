// Stand-in for Unity's Shader: a named handle; Find answers every name with the one shader of that name.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		private static readonly Dictionary<string, Shader> itsShaders = new Dictionary<string, Shader>();

		private Shader(string theName)
		{
			name = theName;
		}

		public static Shader Find(string theName)
		{
			Shader aShader;
			if (!itsShaders.TryGetValue(theName ?? "", out aShader))
			{
				aShader = new Shader(theName ?? "");
				itsShaders[theName ?? ""] = aShader;
			}
			return aShader;
		}
	}
}

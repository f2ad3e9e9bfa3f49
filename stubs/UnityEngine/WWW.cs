// Stand-in for Unity's WWW: only the URL escaping that the support panel calls.
namespace UnityEngine
{
	public class WWW
	{
		public static string EscapeURL(string theText)
		{
			return System.Uri.EscapeDataString(theText).Replace("%20", "+");
		}
	}
}

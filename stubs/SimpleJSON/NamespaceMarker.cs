// Stand-in for the SimpleJSON asset: the scripts only name its namespace in `using`; an empty namespace is not visible across assemblies.
namespace SimpleJSON
{
	public static class NamespaceMarker
	{
	}
}

// Stand-in for the InControl input asset: the scripts only name its namespace in `using`; an empty namespace is not visible across assemblies.
namespace InControl
{
	public static class NamespaceMarker
	{
	}
}

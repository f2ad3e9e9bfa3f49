// Stand-in for the TinyTeam.UI asset: the scripts only name its namespace in `using`; an empty namespace is not visible across assemblies.
namespace TinyTeam.UI
{
	public static class NamespaceMarker
	{
	}
}

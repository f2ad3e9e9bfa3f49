// Stand-in for Unity's SystemLanguage: the languages the scripts name.
namespace UnityEngine
{
	public enum SystemLanguage
	{
		Chinese = 6,
		English = 10,
		German = 15
	}
}

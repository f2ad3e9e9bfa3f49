// Stand-in for Unity's KeyCode: the keys the scripts ask for (values are not Unity's).
namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		A,
		B,
		D,
		E,
		F,
		G,
		M,
		N,
		P,
		R,
		S,
		T,
		U,
		V,
		Z,
		Space,
		Delete,
		Escape,
		UpArrow,
		DownArrow
	}
}

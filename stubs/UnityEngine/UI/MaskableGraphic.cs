// Stand-in for Unity's MaskableGraphic: a Graphic a Mask can clip (the flag is held as data).
namespace UnityEngine.UI
{
	public abstract class MaskableGraphic : Graphic
	{
	}
}

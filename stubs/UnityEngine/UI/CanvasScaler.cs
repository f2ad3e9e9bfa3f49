// Stand-in for Unity's CanvasScaler: the reference resolution and scale mode the scripts read, held as data.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class CanvasScaler : UIBehaviour
	{
		public Vector2 referenceResolution = new Vector2(800f, 600f);
	}
}

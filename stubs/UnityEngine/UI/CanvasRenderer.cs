// Stand-in for Unity's CanvasRenderer: the per-graphic colour and alpha held as data.
namespace UnityEngine
{
	public sealed class CanvasRenderer : Component
	{
		private Color itsColor = Color.white;

		public bool cull;

		public Color GetColor() { return itsColor; }
		public void SetColor(Color color) { itsColor = color; }
		public void SetAlpha(float alpha) { }
	}
}

// Stand-in for Unity's CanvasRenderer: the per-graphic colour and alpha held as data.
namespace UnityEngine
{
	public sealed class CanvasRenderer : Component
	{
		private Color itsColor = Color.white;
		private float itsAlpha = 1.0f;

		public bool cull;

		public Color GetColor() { return itsColor; }
		public void SetColor(Color color) { itsColor = color; }
		public float GetAlpha() { return itsAlpha; }
		public void SetAlpha(float alpha) { itsAlpha = alpha; }
	}
}

using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Xunit.Abstractions;
public class PaintScratchTests
{
	private readonly ITestOutputHelper itsOut;
	public PaintScratchTests(ITestOutputHelper theOut) { itsOut = theOut; }
	[Fact]
	public void Scratch()
	{
		using (TestScene aScene = new TestScene())
		{
			itsOut.WriteLine("before " + aScene.Get<TTData>().GetBrushColorHSLA(true));
			itsOut.WriteLine(aScene.Run("down itsColorPalette 0 -0.5 67.2", "up 0 -0.5 67.2", "wait 1", "down itsColorPalette 0 -0.5 67.2", "up 0 -0.5 67.2", "frames 3"));
			var sv = aScene.itsSession.FindObject("itsColorPalette").GetComponent<TTGuiScrollView>();
			foreach (var f in typeof(TTGuiScrollView).GetFields(System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Public))
				if (!f.FieldType.IsArray) itsOut.WriteLine("F " + f.Name + "=" + f.GetValue(sv)); else itsOut.WriteLine("F " + f.Name + " len " + ((System.Array)f.GetValue(sv))?.Length);
			itsOut.WriteLine("after " + aScene.Get<TTData>().GetBrushColorHSLA(true));
			foreach (var e in Engine.Exceptions) itsOut.WriteLine("EXC " + e);
		}
	}
}

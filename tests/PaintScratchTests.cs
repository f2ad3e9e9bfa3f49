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
			Transform c = aScene.itsSession.FindObject("itsColorPalette/Scrollview_Container").transform;
			for (int i = 0; i < c.childCount; i++)
				itsOut.WriteLine(i + " " + PointerInput.ScreenCenterOf(c.GetChild(i).gameObject) + " " + c.GetChild(i).GetComponent<UnityEngine.UI.Image>().color);
			itsOut.WriteLine("palette " + PointerInput.ScreenCenterOf(aScene.itsSession.FindObject("itsColorPalette")));
			itsOut.WriteLine("brushometer " + PointerInput.ScreenCenterOf(aScene.itsSession.FindObject("itsBrushometer")));
			itsOut.WriteLine("ws " + PointerInput.ScreenCenterOf(aScene.itsSession.FindObject("itsPanelWorkspace")));
		}
	}
}

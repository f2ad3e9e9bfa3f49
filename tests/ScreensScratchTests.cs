using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class ScreensScratchTests
{
	private readonly ITestOutputHelper itsOut;
	public ScreensScratchTests(ITestOutputHelper theOut) { itsOut = theOut; }

	[Fact]
	public void Scratch()
	{
		using (TestScene aScene = new TestScene())
		{
			TTSceneGraphCameraManager aManager = aScene.Get<TTSceneGraphCameraManager>();
			RectTransform aRt = aManager.itsRectTransformSimulatedDisplay1;
			Vector3[] c = new Vector3[4]; aRt.GetWorldCorners(c);
			itsOut.WriteLine("corners " + c[0] + " " + c[2] + " sr " + aScene.Get<TTGUI>().CanvasToScreenRect(aRt));
			TTGlobals.SetSettingSimulateExternalDisplays(true);
			aScene.Run("frames 2");
			foreach (var v in aScene.Get<TTSceneGraph>().GetSceneGraphCameras().Values) itsOut.WriteLine(v.GetDisplayID() + " " + v.GetCamera().rect + " " + v.GetCamera().pixelRect);
		}
	}
}

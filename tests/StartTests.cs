/*
 * Checks that the scene's object lookup still returns a deactivated panel input but null once it
 * is destroyed, and that an RGB colour with alpha survives a round trip through HSL.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void GetObjectFindsDeactivatedObjectsAndSkipsDestroyedOnes()
	{
		using (TestScene aScene = new TestScene())
		{
			TTGuiPanelInput anInput = aScene.Get<TTGuiPanelInput>();
			anInput.gameObject.SetActive(false);
			Assert.Same(anInput, aScene.Get<TTGuiPanelInput>());

			Object.Destroy(anInput.gameObject);
			// Unity destroys objects only at the end of the frame, so one frame must run before
			// the lookup can miss it.
			aScene.itsSession.RunFrames(1);
			Assert.Null(aScene.Get<TTGuiPanelInput>());
		}
	}

	[Fact]
	public void HslConversionKeepsColourAndAlpha()
	{
		Color aColor = new Color(0.2f, 0.6f, 0.9f, 0.4f);
		Color aBack = DORRATECUtility.HSL_to_RGB(DORRATECUtility.RGB_to_HSL(aColor));
		Assert.Equal(aColor.r, aBack.r, 3);
		Assert.Equal(aColor.g, aBack.g, 3);
		Assert.Equal(aColor.b, aBack.b, 3);
		Assert.Equal(0.4f, aBack.a, 3);
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class AnimationsTests
{
	private readonly ITestOutputHelper itsOut;

	public AnimationsTests(ITestOutputHelper theOut)
	{
		itsOut = theOut;
	}

	[Fact]
	public void Explore()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run("key N", "frames 2", "tap itsButtonOK", "frames 2");
			TTGuiInspectorAnimations aInsp = aScene.Get<TTGuiInspectorAnimations>();
			Vector3[] c = new Vector3[4];
			aInsp.GetComponent<RectTransform>().GetWorldCorners(c);
			itsOut.WriteLine("center " + UnityEngine.EventSystems.PointerInput.ScreenCenterOf(aInsp.gameObject) + " corners " + string.Join(" ", c));
			itsOut.WriteLine("norm " + aInsp.GetNormalizedControlSpacePosition(UnityEngine.EventSystems.PointerInput.ScreenCenterOf(aInsp.gameObject)) + " " + aInsp.GetNormalizedControlSpacePosition(UnityEngine.EventSystems.PointerInput.ScreenCenterOf(aInsp.gameObject) + new Vector2(10, 0)));
			itsOut.WriteLine(string.Join("\n", Engine.Exceptions.Select(e => e.ToString().Split('\n')[0] + e.ToString().Split('\n')[1])));
		}
	}
}

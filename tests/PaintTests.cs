/*
 * Drives a TestScene with scripted input commands such as waits, drags, taps, key events and
 * pointer events, then checks painting by reading the scene graph, the data and the GUI. Lines
 * returns only the current layer's lines. Points reads each line's private point list by
 * reflection, so most assertions count layers, lines and points after a script has run. Each test
 * builds its own scene in a using block and runs itsSettle first, so strokes land after the data
 * store has cleared itself.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// Painting from the start: lines, layers, brush colour and size, eraser, aim, picking, background, simulation.
public class PaintTests
{
	// TTDataStore clears its database 0.5 s after start: a user paints later than that
	private const string itsSettle = "wait 1";
	/// <summary>
	/// The last number is the step count: the first test expects a line of exactly 10 points from
	/// this stroke.
	/// </summary>
	private const string itsStroke = "drag itsPanelWorkspace 800 700 1200 900 10";

	private static List<TTSceneGraphLine> Lines(TestScene theScene)
	{
		// Only the current layer is read, so a line drawn into an earlier layer drops out of the
		// list once key N or the paint button makes a new current layer.
		TTSceneGraphLayer aLayer = theScene.Get<TTSceneGraph>().GetSceneGraphLayer(theScene.Get<TTData>().GetCurrentLayerID());
		// A missing current layer yields an empty list rather than null, so Assert.Empty and
		// Assert.Single work before anything is drawn.
		return aLayer == null ? new List<TTSceneGraphLine>() : aLayer.GetLines().Values.ToList();
	}

	private static List<TTLinePoint> Points(TTSceneGraphLine theLine)
	{
		// Reflection returns the list object held in the private field itsPoints; if that field is
		// renamed, GetField returns null and this throws NullReferenceException.
		return (List<TTLinePoint>)typeof(TTSceneGraphLine).GetField("itsPoints", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(theLine);
	}

	// A tap on the paint panel's palette where swatch theIndex is (the palette's scroll view takes the touch).
	private static void TapSwatch(TestScene theScene, int theIndex)
	{
		// The swatch is the theIndex-th child of the palette's scroll container, and the tap goes
		// to its screen centre.
		GameObject aSwatch = theScene.itsSession.FindObject("itsColorPalette/Scrollview_Container").transform.GetChild(theIndex).gameObject;
		Vector2 aAt = PointerInput.ScreenCenterOf(aSwatch);
		// Invariant culture keeps the decimal separator a dot, so the command parser gets the same
		// text on any machine locale.
		string aX = aAt.x.ToString(System.Globalization.CultureInfo.InvariantCulture);
		string aY = aAt.y.ToString(System.Globalization.CultureInfo.InvariantCulture);
		// Down and up use pointer 0 at the same point, and the half-second wait lets the scroll
		// view settle before the next command.
		theScene.Run("down itsColorPalette 0 " + aX + " " + aY, "up 0 " + aX + " " + aY, "wait 0.5");
	}

	#region jobs
	[Fact]
	public void ADragOnTheWorkspaceDrawsALineIntoANewLayerAndTwoFingersDrawTwo()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsSettle, itsStroke);
			Assert.Single(aScene.Get<TTSceneGraph>().GetSceneGraphRootLayers());
			TTSceneGraphLine aLine = Assert.Single(Lines(aScene));
			Assert.Equal(10, Points(aLine).Count);
			// More than 20 vertices shows that the ten points were turned into a real strip mesh
			// and not left empty.
			Assert.True(aLine.GetMesh().vertexCount > 20);
			// the wrapped world's clones show the same mesh
			Assert.Equal(3, aLine.GetClones().Length);
			Assert.All(aLine.GetClones(), c => Assert.Same(aLine.GetMesh(), c.GetComponentInChildren<MeshFilter>().sharedMesh));
			Assert.Contains("line 10 points", aScene.Run("show TTSceneGraph"));

			// Fingers 1 and 2 go down together, 700 px apart vertically, and then move in
			// lockstep, so both strokes are in progress at the same time.
			aScene.Run("down itsPanelWorkspace 1 300 300", "down itsPanelWorkspace 2 300 1000");
			for (int i = 1; i <= 6; i++)
			{
				aScene.Run("move 1 " + (300 + i * 60) + " 300", "move 2 " + (300 + i * 60) + " 1000");
			}
			aScene.Run("up 1 660 300", "up 2 660 1000");
			// && binds tighter than ||, so this counts the first line plus every line that has a
			// mesh and six points; 3 means each finger drew its own line.
			Assert.Equal(3, Lines(aScene).Count(l => l.GetMesh() != null && Points(l).Count == 6 || l == aLine));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void KeyNAndThePaintButtonMakeANewCurrentLayerWhileTheProChooserStaysHidden()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsSettle, itsStroke, "key N");
			TTSceneGraph aSceneGraph = aScene.Get<TTSceneGraph>();
			Assert.Equal(2, aSceneGraph.GetSceneGraphRootLayers().Count);
			TTSceneGraphNode aNew = Assert.Single(aSceneGraph.GetSceneGraphRootNodesSelected());
			Assert.Equal(aNew.GetID(), aScene.Get<TTData>().GetCurrentLayerID());
			// The new layer must start empty: the earlier stroke stays in the first layer.
			Assert.Empty(((TTSceneGraphLayer)aNew).GetLines());

			// animation mode: the layer area's paint button; the empty layer is taken, a drawn one is not
			aScene.Run(itsStroke, "tap itsButtonOK", "tap itsPanelLayerArea/itsButtonPaint");
			// A third root layer appears only because the current layer already held a line; an
			// empty current layer would have been reused.
			Assert.Equal(3, aSceneGraph.GetSceneGraphRootLayers().Count);
			Assert.Equal(TTData.eGuiMode.ePaint, aScene.Get<TTData>().GetGuiMode());
			Assert.Empty(Lines(aScene));
			// unpaid the HSL chooser (three-finger tap, gestures, pinch) is not shown: the palette is
			Assert.False(aScene.itsSession.FindObject("itsColorChooser").activeInHierarchy);
			Assert.True(aScene.itsSession.FindObject("itsPanelPaint/itsColorPalette").activeInHierarchy);
		}
	}

	[Fact]
	public void APaletteSwatchColoursTheNextLine()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsSettle);
			// the first touch snaps the scroll view to its row, the next picks the swatch
			TapSwatch(aScene, 7);
			TapSwatch(aScene, 7);
			aScene.Run(itsStroke);
			Color aColor = Assert.Single(Lines(aScene)).GetMesh().colors[0];
			// The precision argument rounds both values to 2 decimals, so small conversion
			// differences in the swatch colour still pass.
			Assert.Equal(0.87f, aColor.r, 2);
			Assert.Equal(0.17f, aColor.g, 2);
			Assert.Equal(0.49f, aColor.b, 2);
		}
	}

	[Fact]
	public void TheBrushometerMakesTheNextLineThickerOrThinner()
	{
		using (TestScene aScene = new TestScene())
		{
			// Strokes alternate with brushometer drags: the first drag moves up from -166 to -60
			// and the second moves down to -400, giving one line before and one after each change.
			aScene.Run(itsSettle, itsStroke, "drag itsBrushometer 0 -166 0 -60 10", itsStroke, "drag itsBrushometer 0 -166 0 -400 10", itsStroke);
			// A line's thickness is taken as the widest of its points, so thickness varying along
			// the stroke does not affect the comparison.
			float[] aThickness = Lines(aScene).Select(l => Points(l).Max(p => p.itsThickness)).ToArray();
			Assert.Equal(3, aThickness.Length);
			// Compared with the first line, the second is thicker after the upward drag and the
			// third is thinner after the downward drag.
			Assert.True(aThickness[1] > aThickness[0] && aThickness[2] < aThickness[0]);
			// Dragging to -400 goes far enough that the normalized brush size sits at its minimum.
			Assert.Equal(aScene.Get<TTData>().GetBrushSizeMin(), aScene.Get<TTData>().GetBrushSizeNormalized(), 3);
		}
	}

	[Fact]
	public void KeyEAndTheEraserButtonDrawEraserLines()
	{
		using (TestScene aScene = new TestScene())
		{
			// Holding E during the drag makes that stroke an eraser line; releasing E afterwards
			// returns to normal painting.
			aScene.Run(itsSettle, itsStroke, "keydown E", "drag itsPanelWorkspace 800 300 1200 400", "keyup E");
			// The eraser button is held with pointer 5 while finger 1 draws, and is released only
			// after the stroke ends.
			aScene.Run("press TTGuiPMPanelBrush/itsButtonEraser 5", "down itsPanelWorkspace 1 800 900", "move 1 900 950", "move 1 1000 1000", "up 1 1000 1000", "release itsButtonEraser 5");
			aScene.Run(itsStroke);
			// In drawing order: the normal first stroke, the key-E eraser, the button eraser, then
			// a normal line again after release.
			Assert.Equal(new[] { false, true, true, false }, Lines(aScene).Select(l => l.GetIsEraser()).ToArray());
			// Releasing both the key and the button must leave the eraser off, or later strokes
			// would erase.
			Assert.False(aScene.Get<TTData>().GetEraserActive());
			Assert.Contains("vertices eraser", aScene.Run("show TTSceneGraph"));
		}
	}

	[Fact]
	public void AimShowsAMarkerAndATrailWhileTouchingAndDrawsNothing()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsSettle, "press itsPanelPaint/itsButtonAim 5", "down itsPanelWorkspace 1 800 900", "move 1 900 950");
			Assert.Contains("itsPointerMarkerTemplateAim(Clone)", aScene.Run("show TTGuiHUD"));
			Assert.Contains("aimtrail_", aScene.Run("show TTAim"));
			aScene.Run("up 1 900 950", "release itsButtonAim 5");
			Assert.DoesNotContain("aimtrail_", aScene.Run("show TTAim"));

			aScene.Run("keydown A", "down itsPanelWorkspace 1 800 900", "move 1 900 950", "move 1 1000 1000");
			// each point once (down and two moves), the head as wide as the brush
			Vector3[] aTrail = aScene.Get<TTAim>().transform.GetChild(0).GetComponent<MeshFilter>().mesh.vertices;
			// Three touch positions (down and two moves) give two vertices each, so six in all.
			Assert.Equal(6, aTrail.Length);
			// The last two vertices form the head, whose width is the brush size scaled by half
			// the camera's orthographic size, compared to 3 decimals.
			Assert.Equal(aScene.Get<TTData>().GetBrushSize() * aScene.Get<TTCameraManager>().GetOrthographicSize() / 2f, Vector3.Distance(aTrail[4], aTrail[5]), 3);
			aScene.Run("up 1 900 950", "keyup A");
			Assert.False(aScene.Get<TTData>().GetAimingActive());
			// While aiming, no touch becomes a line, including the pointer strokes made while the
			// aim button was held.
			Assert.Empty(Lines(aScene));
		}
	}

	[Fact]
	public void KeyPPicksWhatTheRendererHoldsWhileThePickButtonNeedsPro()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsSettle);
			TTData aData = aScene.Get<TTData>();
			Color aBefore = aData.GetBrushColorHSLA(true);
			aScene.Run("press itsButtonColorPick 5", "down itsPanelWorkspace 1 800 900", "move 1 900 950", "up 1 900 950", "release itsButtonColorPick 5");
			// Without Pro the pick button does not start colour picking, so the brush colour stays
			// as it was.
			Assert.False(aData.GetColorPickingActive());
			Assert.Equal(aBefore, aData.GetBrushColorHSLA(true));

			// the stand-in renderer clears to black: black is picked and the next line is black
			aScene.Run("keydown P", "down itsPanelWorkspace 1 800 900", "move 1 900 950");
			Assert.Contains("PointerMarkerPickSolid: image rgba(0, 0, 0, 1)", aScene.Run("show TTGuiHUD"));
			aScene.Run("up 1 900 950", "keyup P", itsStroke);
			// the touch while the pick button was held drew a line of the old colour
			Assert.Equal(2, Lines(aScene).Count);
			// The line drawn before picking keeps the starting brush colour, white.
			Assert.Equal(Color.white, Lines(aScene)[0].GetMesh().colors[0]);
			Assert.Equal(Color.black, Lines(aScene)[1].GetMesh().colors[0]);
		}
	}

	[Fact]
	public void ABackgroundSwatchSetsTheBackgroundOfDataAndCameras()
	{
		using (TestScene aScene = new TestScene())
		{
			// The swatch is addressed by its RGBA name; the wait lets the change reach the data
			// and the cameras.
			aScene.Run(itsSettle, "tap itsButtonOK", "tap itsButtonBackground", "tap color_RGBA(0.596, 0.225, 0.206, 1.000)", "wait 0.5");
			// The green value differs from the swatch name in the third decimal, which the
			// 2-decimal precision below absorbs.
			Color aExpected = new Color(0.596f, 0.226f, 0.206f);
			// Data stores the background as HSLA, so it is converted to RGB before being compared.
			Color aData = DORRATECUtility.HSL_to_RGB(aScene.Get<TTData>().GetBackgroundColorHSLA(true));
			Color aCamera = aScene.Get<TTCameraManager>().GetCameraGraphics().GetCamera().backgroundColor;
			Assert.Equal(aExpected.r, aData.r, 2);
			Assert.Equal(aExpected.g, aCamera.g, 2);
			Assert.Equal(aExpected.b, aCamera.b, 2);
		}
	}

	[Fact]
	public void SimulatePaintDrawsACircleIntoTheCurrentLayerUntilStopped()
	{
		using (TestScene aScene = new TestScene())
		{
			// Key N first gives an empty current layer; the version button is tapped three times
			// before the simulate button is tapped.
			aScene.Run(itsSettle, "key N", "tap itsButtonOK", "tap itsButtonMainMenu", "tap itsButtonVersion", "tap itsButtonVersion", "tap itsButtonVersion",
				"tap itsButtonSimulatePaint", "wait 1");
			TTSceneGraphLine aLine = Assert.Single(Lines(aScene));
			// While simulation runs, the line is still being built and has no final mesh.
			Assert.Null(aLine.GetMesh());
			// The second tap stops simulation, and the two frames let the line finish into its
			// mesh.
			aScene.Run("tap itsButtonSimulatePaint", "frames 2");
			List<TTLinePoint> aPoints = Points(aLine);
			Assert.True(aPoints.Count > 50);
			Assert.NotNull(aLine.GetMesh());
			// the dummy circles 100 units around its turning parent
			Assert.All(aPoints, p => Assert.Equal(100f, new Vector2(p.itsPosition.x, p.itsPosition.y).magnitude, 0));
			aScene.Run("frames 5");
			// Five more frames add no points, which shows that stopping really ended the simulated
			// stroke.
			Assert.Equal(aPoints.Count, Points(aLine).Count);
		}
	}

	[Fact]
	public void InPencilModeTouchesWithoutPressureDrawNothing()
	{
		using (TestScene aScene = new TestScene())
		{
			// Pencil mode is switched on through the settings menus, then the normal stroke is
			// made with touches that carry no pressure.
			aScene.Run(itsSettle, "tap itsButtonOK", "tap itsButtonMainMenu", "tap itsPanelMenuMain/itsButtonGraphics", "tap itsPanelMenuSettings/itsButtonAdvanced",
				"tap itsPanelMenuSettingsAdvanced/itsButtonPencilMode", "tap itsPanelLayerArea/itsButtonPaint", itsStroke);
			// The setting is read back globally to confirm that the menu taps stored it.
			Assert.True(TTGlobals.GetSetting(TTSetting.PencilMode, 0));
			Assert.Empty(Lines(aScene));
		}
	}
	#endregion

	#region rules
	[Fact]
	public void PointsCloserThanTheBrushAllowsAreSkipped()
	{
		using (TestScene aScene = new TestScene())
		{
			// 30 moves of 2 px; the minimum distance is the brush size times half the view height (about 29 px)
			aScene.Run(itsSettle, "drag itsPanelWorkspace 800 700 860 700 30");
			int aCount = Points(Assert.Single(Lines(aScene))).Count;
			// With about 29 px between kept points, the 60 px drag keeps the first point and about
			// two more, so the range allows for rounding at the ends.
			Assert.InRange(aCount, 2, 4);
		}
	}

	[Fact]
	public void ALineDrawsInSubmeshesAndFinishesIntoOneMesh()
	{
		using (TestScene aScene = new TestScene())
		{
			// Eight moves of 80 px with the finger still down leave the line unfinished, so its
			// in-progress state can be inspected.
			aScene.Run(itsSettle, "down itsPanelWorkspace 1 300 300");
			for (int i = 1; i <= 8; i++)
			{
				aScene.Run("move 1 " + (300 + i * 80) + " 300");
			}
			TTSceneGraphLine aLine = Assert.Single(Lines(aScene));
			Transform aTransform = aLine.GetTransform();
			// No final mesh and no finalmesh child exist until the finger lifts.
			Assert.Null(aLine.GetMesh());
			Assert.DoesNotContain(aTransform.Cast<Transform>(), t => t.name == "finalmesh");
			// One frame after lifting is enough for the submeshes to be removed and the final mesh
			// built.
			aScene.Run("up 1 940 300", "frames 1");
			// the submeshes are gone, the end cap is hidden: what shows is the final mesh
			Assert.Equal(new[] { "finalmesh" }, aTransform.Cast<Transform>().Where(t => t != null && t.gameObject.activeSelf).Select(t => t.name).ToArray());
			// The final mesh must hold exactly the vertex count the line reports for itself.
			Assert.Equal(aLine.GetMesh().vertexCount, aLine.GetVertexCount());
		}
	}

	[Fact]
	public void AStrokeThatGotNoPointLeavesNoLine()
	{
		using (TestScene aScene = new TestScene())
		{
			// aiming starts while the finger is down before it moved: the stroke ends with no point
			aScene.Run(itsSettle, "down itsPanelWorkspace 1 800 900", "keydown A");
			// Both the current layer and the whole scene graph are checked, so the empty stroke
			// left no line in any layer.
			Assert.Empty(Lines(aScene));
			Assert.Empty(aScene.Get<TTSceneGraph>().GetSceneGraphLines());
			// a tap without moving is a dot: one point
			aScene.Run("up 1 800 900", "keyup A", "tap itsPanelWorkspace");
			// The tap adds a single-point line, so a stroke with one point still counts, unlike
			// one with none.
			Assert.Single(Points(Assert.Single(Lines(aScene))));
		}
	}
	#endregion
}

/*
 * Each test feeds TestScene.Run a script of key, pointer and frame commands, then checks the
 * selected root's animation clips, their key frames, the inspector's buttons and the scene dump.
 * Most tests start from itsLayerInAnimationMode. They then record in one of three ways: with R
 * held during a drag, with the inspector's record button held, or by feeding key frames straight
 * to TTAnimationManager while TTData's recording status is eRecording. Private fields such as a
 * clip's itsKeyFrames and the data store's itsDatabase are read by reflection, so renaming them
 * breaks these tests at run time, not at compile time. Most tests also require Engine.Exceptions
 * to stay empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Animations recorded, played, paused, sped up, offset and deleted through the player's scene.
public class AnimationsTests
{
	/// <summary>
	/// Script most tests start from: N makes a new layer and OK confirms it, with two frames after
	/// each step so it takes effect before the next command.
	/// </summary>
	private static readonly string[] itsLayerInAnimationMode = { "key N", "frames 2", "tap itsButtonOK", "frames 2" };

	/// <summary>
	/// Single() throws unless exactly one root node is selected, so every helper built on it fails
	/// at once when a test selects none or several.
	/// </summary>
	private static TTSceneGraphNode Selected(TestScene theScene)
	{
		return theScene.Get<TTSceneGraph>().GetSceneGraphRootNodesSelected().Single();
	}

	/// <summary>
	/// The list is fetched afresh on each call, while a clip reference a test keeps goes on
	/// changing as frames run.
	/// </summary>
	private static List<TTSceneGraphAnimation> Clips(TestScene theScene)
	{
		return Selected(theScene).GetNodeAnimations().GetAnimations();
	}

	/// <summary>
	/// GetField returns null if the field is renamed, so GetValue then throws
	/// NullReferenceException instead of returning key frames.
	/// </summary>
	private static TTAnimationKeyFrame[] KeyFrames(TTSceneGraphAnimation theClip)
	{
		return (TTAnimationKeyFrame[])typeof(TTSceneGraphAnimation).GetField("itsKeyFrames", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(theClip);
	}

	// Holds the inspector's record button (pointer 5) while the layer is dragged to the right.
	private static void RecordWithButton(TestScene theScene, string theDrag = "drag itsPanelWorkspace 1024 768 1324 768 30")
	{
		// Pointer 5 keeps the held button apart from pointer 0 of the drag; one more frame runs
		// after the release before the caller reads the clips.
		theScene.Run("press itsButtonRecordAnimation 5", theDrag, "release itsButtonRecordAnimation 5", "frames 1");
	}

	// Moves the layer with R held along the points (screen pixels), two frames a point, from (1024, 768).
	private static void RecordPath(TestScene theScene, IEnumerable<Vector2> thePoints)
	{
		// R goes down a frame before the press, so the key is already held when the movement
		// starts.
		theScene.Run("keydown R", "frames 1", "down itsPanelWorkspace 0 1024 768");
		// The release happens where the pointer last was; with no points at all it is at the
		// start, (1024, 768).
		Vector2 aLast = new Vector2(1024, 768);
		foreach (Vector2 aPoint in thePoints)
		{
			// Invariant formatting keeps the decimal separator a dot on every machine, so the
			// command text is the same whatever the culture.
			theScene.Run(FormattableString.Invariant($"move 0 {aPoint.x} {aPoint.y}"), "frames 1");
			aLast = aPoint;
		}
		theScene.Run(FormattableString.Invariant($"up 0 {aLast.x} {aLast.y}"), "keyup R", "frames 1");
	}

	private static IEnumerable<Vector2> Right(int theSteps)
	{
		// Steps of 40 px to the right of (1024, 768): Right(3) gives x 1064, 1104 and 1144, all at
		// y 768.
		return Enumerable.Range(1, theSteps).Select(i => new Vector2(1024 + 40 * i, 768));
	}

	[Fact]
	public void HoldingRWhileMovingTheLayerMakesItRepeatTheMovement()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsLayerInAnimationMode);
			aScene.Run("keydown R", "frames 1", "drag itsPanelWorkspace 1024 768 1324 768 30", "keyup R", "frames 1");

			// A plain R-drag yields exactly one clip, of type eTransform only.
			TTSceneGraphAnimation aClip = Clips(aScene).Single();
			Assert.Equal(new[] { TTAnimation.eAnimationType.eTransform }, aClip.GetAnimationTypes());
			// After recording, the node's recording position is back at zero, so what moves the
			// layer is the clip.
			Assert.Equal(Vector2.zero, Selected(aScene).GetNodeRecording().GetPositionLocal());
			List<float> aXs = new List<float>();
			// Forty single frames sample the clip's x to show that it moves and that it loops.
			for (int i = 0; i < 40; i++)
			{
				aScene.Run("frames 1");
				aXs.Add(aClip.GetPositionLocal().x);
			}
			// it moves right frame by frame, then starts again from the left
			Assert.True(aXs.Zip(aXs.Skip(1), (a, b) => b - a).Count(d => d > 0) > 20);
			// A single step below -100 is the jump from the end of the recorded path back to its
			// start.
			Assert.Contains(aXs.Zip(aXs.Skip(1), (a, b) => b - a), d => d < -100);
			// The scene graph dump names the clip with an animation_ prefix.
			Assert.Contains("animation_", aScene.Run("show TTSceneGraph"));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void SpaceAndRRecordALinearAnimationWhoseStrengthTheDragSets()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsLayerInAnimationMode);
			TTSceneGraphNode aLayer = Selected(aScene);
			aScene.Run("keydown Space", "keydown R", "frames 1", "drag itsPanelWorkspace 1024 768 1424 768 20", "keyup R", "keyup Space", "frames 1");

			TTSceneGraphAnimation aClip = Clips(aScene).Single();
			Assert.Equal(new[] { TTAnimation.eAnimationType.eLinearTransformHorizontal }, aClip.GetAnimationTypes());
			// 400 px to the right at 0.01 a pixel
			Assert.Equal(4f, aClip.GetLinearAnimationStrength(), 2);
			// Time and position are taken before three more frames run, to measure how far the
			// clip advances.
			float aTime = aClip.GetAnimationTimeCurrent();
			Vector2 aPosition = aClip.GetPositionLocal();
			aScene.Run("frames 3");
			// Three frames at 60 a second advance the time by 3/60 times the strength, wrapped to
			// the clip length: strength 4 adds 0.2, so 0.9 in a clip of length 1 becomes 0.1.
			Assert.Equal(Mathf.Repeat(aTime + 3 / 60f * aClip.GetLinearAnimationStrength(), aClip.GetAnimationLength()), aClip.GetAnimationTimeCurrent(), 3);
			// A horizontal linear animation leaves y alone and changes only x.
			Assert.Equal(aPosition.y, aClip.GetPositionLocal().y, 3);
			Assert.NotEqual(aPosition.x, aClip.GetPositionLocal().x);
			// a vertical drag: the borders are the view's bottom and top edges
			aScene.Run("keydown Space", "keydown R", "frames 1", "drag itsPanelWorkspace 1024 768 1024 1068 20", "keyup R", "keyup Space", "frames 1");
			// The vertical drag adds a second clip to the layer; Last() picks it.
			TTAnimationKeyFrame[] aVertical = KeyFrames(aLayer.GetNodeAnimations().GetAnimations().Last());
			// Key frames 1 and 2 hold the bottom and top edge, so their y distance is twice the
			// orthographic size, which in Unity is half the view's height.
			Assert.Equal(2 * aScene.Get<TTCameraManager>().GetOrthographicSize(), aVertical[2].itsPosition.y - aVertical[1].itsPosition.y, 1);

			// two fingers turning record a rotation about the first finger
			aScene.Run("keydown Space", "keydown R", "down itsPanelWorkspace 0 900 768", "down itsPanelWorkspace 1 1100 768");
			// Only finger 1 moves, so the turn is about finger 0 at (900, 768).
			aScene.Run("move 1 1100 800", "move 1 1095 850", "move 1 1090 900", "up 1 1090 900", "up 0 900 768", "keyup R", "keyup Space", "frames 1");
			Assert.Equal(TTAnimation.eAnimationType.eLinearTransformRotation, aLayer.GetNodeAnimations().GetAnimations().Last().GetAnimationTypes().Single());
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TheCrosshairTurnsRedWhereTheMovementReturnsAndTheLoopIsClosedThere()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsLayerInAnimationMode);
			// Seven steps right to x 1304, then four steps down to y 928; the path ends away from
			// where it began.
			List<Vector2> aAway = Right(7).Concat(Enumerable.Range(1, 4).Select(i => new Vector2(1304, 768 + 40 * i))).ToList();
			RecordPath(aScene, aAway);
			TTAnimationKeyFrame[] aOpen = KeyFrames(Clips(aScene).Last());
			// With the end 280 px right of and 160 px below the start, the first and last key
			// frames differ and the loop stays open.
			Assert.False(aOpen[0].IsTheSameAs(aOpen[aOpen.Length - 1]));

			// Delete drops this layer and N with OK makes a fresh one, so the second recording is
			// its only clip.
			aScene.Run("key Delete", "frames 2", "key N", "frames 2", "tap itsButtonOK", "frames 2");
			// The same path out, then seven steps left back to x 1024 and four up back to y 768,
			// ending exactly on the start point.
			List<Vector2> aBack = aAway.Concat(Enumerable.Range(1, 7).Select(i => new Vector2(1304 - 40 * i, 928))).Concat(Enumerable.Range(1, 4).Select(i => new Vector2(1024, 928 - 40 * i))).ToList();
			aScene.Run("keydown R", "frames 1", "down itsPanelWorkspace 0 1024 768");
			foreach (Vector2 aPoint in aBack)
			{
				aScene.Run(FormattableString.Invariant($"move 0 {aPoint.x} {aPoint.y}"), "frames 1");
			}
			// Checked while the pointer is still down: once the pointer is back at the start, the
			// dump lists the crosshair as shown in pure red.
			Assert.Contains("TTCrossHair shown rgba(1, 0, 0, 1)", aScene.Run("show TTSceneGraph"));
			aScene.Run("up 0 1024 768", "keyup R", "frames 1");
			TTAnimationKeyFrame[] aClosed = KeyFrames(Clips(aScene).Single());
			// Released on the start point, the recording's last key frame matches its first.
			Assert.True(aClosed[0].IsTheSameAs(aClosed[aClosed.Length - 1]));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void RecordingIsDroppedWithFewerThanThreeKeyFramesOrWithoutChange()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsLayerInAnimationMode);
			TTSceneGraphNode aLayer = Selected(aScene);
			// a move so short that only two key frames were taken
			aScene.Run("keydown R", "frames 1", "drag itsPanelWorkspace 1024 768 1124 768 2", "keyup R", "frames 1");
			Assert.Empty(aLayer.GetNodeAnimations().GetAnimations());

			// key frames that all hold the same values
			TTData aData = aScene.Get<TTData>();
			// Key frames go straight to the manager while the status is eRecording; switching the
			// status to eNone ends the recording.
			aData.SetRecordingAnimationStatus(TTData.eRecordingAnimationStatus.eRecording);
			for (int i = 0; i < 4; i++)
			{
				// Every call passes the same arguments, so no key frame differs from another and
				// the recording is dropped.
				aScene.Get<TTAnimationManager>().AddKeyFrame(aLayer.GetID(), new Vector2(10, 0), Quaternion.identity, 1f, 1f, 0.5f);
				aScene.Run("frames 4");
			}
			aData.SetRecordingAnimationStatus(TTData.eRecordingAnimationStatus.eNone);
			Assert.Empty(aLayer.GetNodeAnimations().GetAnimations());
			Assert.Empty(Engine.Exceptions);
		}
	}

	/// <summary>
	/// Records the points as key frames four frames apart, with the other arguments fixed, and
	/// returns the key frames of the layer's newest clip; if the recording was dropped, Last()
	/// throws on the empty list.
	/// </summary>
	private static TTAnimationKeyFrame[] Record(TestScene theScene, TTSceneGraphNode theLayer, Vector2[] thePath)
	{
		theScene.Get<TTData>().SetRecordingAnimationStatus(TTData.eRecordingAnimationStatus.eRecording);
		foreach (Vector2 aPoint in thePath)
		{
			theScene.Get<TTAnimationManager>().AddKeyFrame(theLayer.GetID(), aPoint, Quaternion.identity, 1f, 1f, 0.5f);
			theScene.Run("frames 4");
		}
		theScene.Get<TTData>().SetRecordingAnimationStatus(TTData.eRecordingAnimationStatus.eNone);
		return KeyFrames(theLayer.GetNodeAnimations().GetAnimations().Last());
	}

	[Fact]
	public void IdleKeyFramesAreDroppedOnlyBeforeTheFirstChange()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsLayerInAnimationMode);
			TTSceneGraphNode aLayer = Selected(aScene);
			// a rest before the movement goes, and the animation starts at time 0 with the first change
			Vector2[] aRestFirst = { Vector2.zero, Vector2.zero, new Vector2(10, 0), new Vector2(20, 0) };
			TTAnimationKeyFrame[] aFrames = Record(aScene, aLayer, aRestFirst);
			// Of (0,0), (0,0), (10,0), (20,0) only the first rest frame goes, leaving three key
			// frames, the first at time 0.
			Assert.Equal(aRestFirst.Skip(1), aFrames.Select(f => f.itsPosition));
			Assert.Equal(0f, aFrames[0].GetTime());

			// moving from the first key frame on (its time is 0), the rest that follows stays and the times stay
			Vector2[] aMoveFirst = { Vector2.zero, new Vector2(10, 0), new Vector2(10, 0), new Vector2(20, 0), new Vector2(30, 0) };
			aFrames = Record(aScene, aLayer, aMoveFirst);
			// With movement from the first key frame on, the repeated (10,0) in the middle is kept
			// and all five positions stay.
			Assert.Equal(aMoveFirst, aFrames.Select(f => f.itsPosition));
			Assert.Equal(0f, aFrames[0].GetTime());
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TheInspectorPausesPlaysSpeedsUpAndScratchesTheAnimation()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsLayerInAnimationMode);
			RecordWithButton(aScene);
			TTSceneGraphAnimation aClip = Clips(aScene).Single();

			// pause keeps the position
			aScene.Run("tap itsButtonPlayPause", "frames 1");
			Vector2 aPaused = aClip.GetPositionLocal();
			aScene.Run("frames 10");
			Assert.True(aClip.GetIsPaused());
			Assert.Equal(aPaused, aClip.GetPositionLocal());
			aScene.Run("tap itsButtonPlayPause", "frames 3");
			Assert.False(aClip.GetIsPaused());
			Assert.NotEqual(aPaused, aClip.GetPositionLocal());

			// two fingers to the left: faster (0.2 a finger's 10 px)
			aScene.Run("down TTGuiInspectorAnimations 1 0 0", "down TTGuiInspectorAnimations 2 0 20", "move 1 -10 0", "move 2 -10 20", "up 1 -10 0", "up 2 -10 20");
			Assert.Equal(1.4f, aClip.GetSpeed(), 3);

			// one finger holds the animation and scratches its offset
			aScene.Run("down TTGuiInspectorAnimations 1 0 0", "frames 1");
			float aTime = aClip.GetAnimationTimeCurrent();
			aScene.Run("move 1 -5 0", "frames 5");
			Assert.Equal(aTime, aClip.GetAnimationTimeCurrent());
			Assert.True(aClip.GetAnimationTimeOffset() > 0);
			aScene.Run("up 1 -5 0", "frames 2");
			Assert.NotEqual(aTime, aClip.GetAnimationTimeCurrent());

			// three fingers (staggered offset) are Pro: unpaid nothing changes
			float aOffset = aClip.GetAnimationTimeOffset();
			aScene.Run("down TTGuiInspectorAnimations 1 0 0", "down TTGuiInspectorAnimations 2 0 20", "down TTGuiInspectorAnimations 3 0 40", "move 1 -10 0", "move 2 -10 20", "move 3 -10 40", "up 1 -10 0", "up 2 -10 20", "up 3 -10 40");
			Assert.Equal(aOffset, aClip.GetAnimationTimeOffset());
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void DeletingTheLastAnimationStopsTheLayerWhereItWas()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsLayerInAnimationMode);
			RecordWithButton(aScene);
			// The second recording drags down 200 px instead of right, so the layer holds two
			// clips before the deletes.
			RecordWithButton(aScene, "drag itsPanelWorkspace 1024 768 1024 968 30");
			Assert.Equal(2, Clips(aScene).Count);

			// Each tap on delete removes one clip; after the second none remain, and the layer
			// must stay put for ten frames.
			aScene.Run("tap itsButtonDeleteAnimation", "frames 1");
			Assert.Equal(TTAnimation.eAnimationType.eTransform, Clips(aScene).Single().GetAnimationTypes().Single());
			aScene.Run("tap itsButtonDeleteAnimation", "frames 1");
			Assert.Empty(Clips(aScene));
			Vector2 aPosition = Selected(aScene).GetPositionLocal();
			aScene.Run("frames 10");
			Assert.Equal(aPosition, Selected(aScene).GetPositionLocal());
			// With no clip left, the dump shows the delete button as disabled.
			Assert.Contains("itsButtonDeleteAnimation: TTGuiButton, button disabled", aScene.Run("show TTGuiInspectorAnimations"));
			Assert.Empty(Engine.Exceptions);
		}
	}

	// the inspector hears the clip an R-key recording adds (play/pause and delete work) and the last one deleted
	[Fact]
	public void AfterAnRKeyRecordingTheInspectorsPlayPauseAndDeleteWork()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsLayerInAnimationMode);
			aScene.Run("keydown R", "frames 1", "drag itsPanelWorkspace 1024 768 1324 768 30", "keyup R", "frames 1");
			// This text is the dump's form for the delete button while enabled; the disabled form
			// reads "button disabled".
			Assert.Contains("itsButtonDeleteAnimation: TTGuiButton, button,", aScene.Run("show TTGuiInspectorAnimations"));
			aScene.Run("tap itsButtonPlayPause", "frames 1");
			Assert.True(Clips(aScene).Single().GetIsPaused());
			aScene.Run("tap itsButtonDeleteAnimation", "frames 1");
			Assert.Empty(Clips(aScene));
			Assert.Contains("itsButtonPlayPause: TTGuiButton, button disabled", aScene.Run("show TTGuiInspectorAnimations"));
		}
	}

	[Fact]
	public void AGroupAnimationMovesItsLayerAndALayerAreaDragRecordsDepth()
	{
		using (TestScene aScene = new TestScene())
		{
			// Two layers, then G groups them: the selected root becomes a TTSceneGraphEmpty, while
			// one layer stays selected inside it.
			aScene.Run("key N", "frames 2", "key N", "frames 2", "tap itsButtonOK", "frames 3", "key G", "frames 3");
			TTSceneGraphNode aGroup = Selected(aScene);
			Assert.IsType<TTSceneGraphEmpty>(aGroup);
			TTSceneGraphNode aLayer = aScene.Get<TTSceneGraph>().GetSceneGraphLayersSelected().Single();
			RecordWithButton(aScene);
			// The clip belongs to the group, yet the layer's world x changes as frames run,
			// because it moves with its parent.
			Assert.Single(aGroup.GetNodeAnimations().GetAnimations());
			Vector3 aWorld = aLayer.GetTransform().position;
			aScene.Run("frames 5");
			Assert.NotEqual(aWorld.x, aLayer.GetTransform().position.x);

			// After U the clip is read from the single selected root, so the depth recording must
			// leave exactly one root selected.
			aScene.Run("key U", "frames 3");
			// With R held, a drag in the layer area from y -1.5 to 150 and back records a single
			// eDepth clip.
			aScene.Run("keydown R", "frames 1", "drag itsPanelLayerArea 0 -1.5 0 150 20", "drag itsPanelLayerArea 0 150 0 -1.5 20", "keyup R", "frames 1");
			TTSceneGraphAnimation aDepth = Clips(aScene).Single();
			Assert.Equal(new[] { TTAnimation.eAnimationType.eDepth }, aDepth.GetAnimationTypes());
			float aDepthNow = aDepth.GetDepth();
			aScene.Run("frames 10");
			Assert.NotEqual(aDepthNow, aDepth.GetDepth());
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TheTimeManagersClockLoopsAtHundredSecondsAndStampsTheRecording()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsLayerInAnimationMode);
			TTTimeManager aClock = aScene.Get<TTTimeManager>();
			// Starting at 99.9 s, twelve frames at 60 a second give 100.1, which wraps to 0.1.
			aClock.SetTime(99.9f);
			aScene.Run("frames 12");
			Assert.Equal(0.1f, aClock.GetTime(), 3);

			RecordWithButton(aScene);
			float aStamp = aClock.GetTime();
			Guid aNode = Selected(aScene).GetID();
			// The node's single TTDrawCommandAnimationAdd is looked up in the data store's private
			// database.
			Dictionary<Guid, List<TTDrawCommandBase>> aDatabase = (Dictionary<Guid, List<TTDrawCommandBase>>)typeof(TTDataStore).GetField("itsDatabase", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(aScene.Get<TTDataStore>());
			TTDrawCommandAnimationAdd aCommand = aDatabase[aNode].OfType<TTDrawCommandAnimationAdd>().Single();
			// The command's time stamp lies between the wrapped clock value of 0.1 and the clock
			// after recording, so it comes from the looping clock.
			Assert.InRange(aCommand.itsTimeStamp, 0.1f, aStamp);
		}
	}
	/// <summary>
	/// Two new layers, each painted with a diagonal stroke, one from (600, 700) and one from (1200,
	/// 700), then OK.
	/// </summary>
	private static readonly string[] itsTwoPaintedLayersInAnimationMode = { "key N", "frames 2", "drag itsPanelWorkspace 600 700 700 800 10", "frames 2", "key N", "frames 2", "drag itsPanelWorkspace 1200 700 1300 800 10", "frames 2", "tap itsButtonOK", "frames 3" };

	[Fact]
	public void TwoLayersSelectedInTheLayerAreaEachGetTheirClipAndBothMove()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsTwoPaintedLayersInAnimationMode);
			// With S held, a drag in the layer area from y 1535 to 1 selects both layers, so there
			// are two selected roots.
			aScene.Run("keydown S", "drag itsPanelLayerArea 0 1535 0 1 20", "keyup S", "frames 3");
			List<TTSceneGraphNode> aRoots = aScene.Get<TTSceneGraph>().GetSceneGraphRootNodesSelected();
			Assert.Equal(2, aRoots.Count);
			// One R-drag over the first stroke records one clip on each selected root.
			aScene.Run("keydown R", "frames 1", "drag itsPanelWorkspace 650 750 950 750 30", "keyup R", "frames 1");

			List<TTSceneGraphAnimation> aClips = aRoots.Select(r => r.GetNodeAnimations().GetAnimations().Single()).ToList();
			List<float> aXs = aClips.Select(c => c.GetPositionLocal().x).ToList();
			aScene.Run("frames 5");
			for (int i = 0; i < 2; i++)
			{
				Assert.Equal(TTAnimation.eAnimationType.eTransform, aClips[i].GetAnimationTypes().Single());
				// Five frames after the recording, each clip has moved right.
				Assert.True(aClips[i].GetPositionLocal().x > aXs[i]);
			}
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TheTransparencySliderMovedWhileRecordingRecordsAnAlphaAnimation()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsTwoPaintedLayersInAnimationMode);
			TTSceneGraphNode aLayer = Selected(aScene);
			// With R held, dragging the transparency slider from x 100 to 0 records the fade.
			aScene.Run("keydown R", "frames 1", "drag itsSliderTransparency 100 0 0 0 20", "keyup R", "frames 1");

			TTSceneGraphAnimation aClip = Clips(aScene).Single();
			Assert.Equal(new[] { TTAnimation.eAnimationType.eAlpha }, aClip.GetAnimationTypes());
			// the layer's own alpha goes back to 1: the clip fades it, and the layer's meshes with it
			Assert.Equal(1f, aLayer.GetAlphaLocal());
			// Single picks the one mesh whose root node is the layer; its global alpha is where
			// the clip's fade shows.
			TTSceneGraphMesh aMesh = aScene.Get<TTSceneGraph>().GetSceneGraphMeshes().Values.Single(m => aScene.Get<TTSceneGraph>().GetRootNode(m) == aLayer);
			List<float> aAlphas = new List<float>();
			for (int i = 0; i < 12; i++)
			{
				aScene.Run("frames 1");
				aAlphas.Add(aMesh.GetAlphaGlobal());
			}
			// Over twelve frames the mesh's alpha must dip below 0.6 and fall on at least three of
			// the steps.
			Assert.Contains(aAlphas, a => a < 0.6f);
			Assert.True(aAlphas.Zip(aAlphas.Skip(1), (a, b) => b - a).Count(d => d < 0) >= 3);
			Assert.Empty(Engine.Exceptions);
		}
	}
}

using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Layers: layer cards, selection on the cards, depth, group/ungroup, delete and duplicate through the player.
public class LayersTests
{
	// the data store clears itself 0.5 s after start; three layers, then animation mode shows the layer area
	private static readonly string[] itsThreeLayers = { "wait 1", "key N", "key N", "key N", "frames 3", "tap itsButtonOK", "frames 3" };

	private static List<TTSceneGraphNode> Roots(TestScene theScene)
	{
		return theScene.Get<TTSceneGraph>().GetSceneGraphRootNodes().Where(n => n is TTSceneGraphLayer || n is TTSceneGraphEmpty).ToList();
	}

	// a node's card on the screen, as the layer cards' camera shows it (taps go on its lower part: a card overlaps the next higher one)
	private static Vector3 CardPosition(TestScene theScene, TTSceneGraphNode theNode)
	{
		TTGuiLayerArea anArea = theScene.Get<TTGuiLayerArea>();
		return anArea.itsCameraLayercards.WorldToScreenPoint(anArea.itsLayerCardRoot.GetComponentsInChildren<TTGuiLayerCardCollider>().Single(c => c.itsLayerID == theNode.GetID()).transform.position);
	}

	private static string TapCard(TestScene theScene, TTSceneGraphNode theNode)
	{
		Vector3 aCard = CardPosition(theScene, theNode);
		string aAt = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}", aCard.x, aCard.y - 30f);
		return theScene.Run("down itsPanelLayerArea 0 " + aAt, "up 0 " + aAt, "frames 3");
	}

	private static TTSceneGraphNode Lowest(TestScene theScene)
	{
		return Roots(theScene).OrderBy(n => n.GetDepth()).First();
	}

	[Fact]
	public void EachLayerHasACardAndTappingACardSelectsItsLayer()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsThreeLayers);
			Assert.Equal(3, Roots(aScene).Count);
			Assert.Equal(3, aScene.Get<TTGuiLayerArea>().itsLayerCardRoot.GetComponentsInChildren<TTGuiLayerCard>().Length);
			TTSceneGraphNode aLowest = Lowest(aScene);
			TapCard(aScene, aLowest);
			Assert.Equal(new[] { aLowest }, aScene.Get<TTSceneGraph>().GetSceneGraphNodesSelected());
			Assert.Contains("layer selected depth", aScene.Run("show TTSceneGraph"));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void DraggingUpOnTheLayerAreaRaisesTheSelectedLayerAboveTheNext()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsThreeLayers);
			TTSceneGraphNode aLowest = Lowest(aScene);
			TTSceneGraphNode aMiddle = Roots(aScene).OrderBy(n => n.GetDepth()).ElementAt(1);
			TapCard(aScene, aLowest);
			TTGuiLayerArea anArea = aScene.Get<TTGuiLayerArea>();
			Vector3 aCard = CardPosition(aScene, aLowest);
			// the depth follows the finger: the whole area's height is the depth range 0..1
			aScene.Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "drag itsPanelLayerArea {0} {1} {0} {2} 5", aCard.x, aCard.y - 30f, aCard.y - 30f + anArea.GetHeightWorld() * 0.45f));
			Assert.True(aLowest.GetDepth() > aMiddle.GetDepth(), aLowest.GetDepth() + " <= " + aMiddle.GetDepth());
			Assert.Equal(aLowest.GetDepth(), aScene.Get<TTDataStoreNodeDepthManager>().GetNodeDepth(aLowest.GetID()), 3);
		}
	}

	[Fact]
	public void GroupKeyPutsTheSelectedLayerInAGroupAndUngroupFreesIt()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsThreeLayers);
			List<TTSceneGraphNode> aOrder = Roots(aScene).OrderBy(n => n.GetDepth()).ToList();
			TTSceneGraphNode aLayer = aOrder[1];
			TapCard(aScene, aLayer);
			aScene.Run("key G", "frames 3");
			TTSceneGraph aGraph = aScene.Get<TTSceneGraph>();
			TTSceneGraphNode aGroup = aGraph.GetRootNode(aLayer);
			Assert.IsType<TTSceneGraphEmpty>(aGroup);
			Assert.Equal(aGroup.GetID(), aScene.Get<TTDataStore>().GetNode(aLayer.GetID()).GetParent());
			Assert.Contains("group selected", aScene.Run("show TTSceneGraph"));

			aScene.Run("key U", "frames 3");
			Assert.Same(aLayer, aGraph.GetRootNode(aLayer));
			Assert.Null(aGraph.GetSceneGraphNode(aGroup.GetID()));
			Assert.Null(aScene.Get<TTDataStore>().GetNode(aLayer.GetID()).GetParent());
			// the freed layer takes the group's place in the depth order
			Assert.Equal(aOrder, Roots(aScene).OrderBy(n => n.GetDepth()));
		}
	}

	[Fact]
	public void GroupKeyWithNothingSelectedMakesAnEmptyGroupThatUngroupRemoves()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsThreeLayers);
			RunTap(aScene, 300, 300);
			aScene.Run("key G", "frames 3");
			Assert.DoesNotContain("NaN", aScene.Run("show TTSceneGraph"));
			aScene.Run("key U", "frames 3");
			Assert.Equal(3, Roots(aScene).Count);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void DeleteKeyRemovesTheSelectedLayerFromSceneStoreAndCards()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsThreeLayers);
			TTSceneGraphNode aLayer = Lowest(aScene);
			TapCard(aScene, aLayer);
			aScene.Run("key Delete", "frames 3");
			Assert.Null(aScene.Get<TTSceneGraph>().GetSceneGraphNode(aLayer.GetID()));
			Assert.True(aScene.Get<TTDataStore>().GetNode(aLayer.GetID()) == null || aScene.Get<TTDataStore>().GetNode(aLayer.GetID()).GetIsDeleted());
			Assert.Equal(2, Roots(aScene).Count);
			Assert.Equal(2, aScene.Get<TTGuiLayerArea>().itsLayerCardRoot.GetComponentsInChildren<TTGuiLayerCard>().Length);
		}
	}

	[Fact]
	public void DuplicateKeyAddsALayerWithANewIdAndACard()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsThreeLayers);
			List<System.Guid> aBefore = Roots(aScene).Select(n => n.GetID()).ToList();
			TapCard(aScene, Lowest(aScene));
			aScene.Run("key D", "frames 3");
			List<TTSceneGraphNode> aAfter = Roots(aScene);
			Assert.Equal(4, aAfter.Count);
			TTSceneGraphNode aCopy = aAfter.Single(n => !aBefore.Contains(n.GetID()));
			Assert.IsType<TTSceneGraphLayer>(aCopy);
			Assert.NotNull(aScene.Get<TTDataStore>().GetNode(aCopy.GetID()));
			Assert.Equal(4, aScene.Get<TTGuiLayerArea>().itsLayerCardRoot.GetComponentsInChildren<TTGuiLayerCard>().Length);
		}
	}

	// two crossing strokes on two layers (the second one's layer drawn after N), then animation mode (layers baked)
	private static readonly string[] itsTwoCrossingLayers = { "wait 1", "drag itsPanelWorkspace 800 700 1200 900 10", "key N", "drag itsPanelWorkspace 800 900 1200 700 10", "frames 3", "tap itsButtonOK", "frames 3" };

	private static List<TTSceneGraphNode> Selected(TestScene theScene)
	{
		return theScene.Get<TTSceneGraph>().GetSceneGraphRootNodesSelected().ToList();
	}

	private static void RunTap(TestScene theScene, int theX, int theY)
	{
		theScene.Run("down itsPanelWorkspace 0 " + theX + " " + theY, "up 0 " + theX + " " + theY, "frames 3");
	}

	[Fact]
	public void TapsOnTheWorkspaceStepThroughOverlappingLayersAndATapOnEmptySpaceDeselects()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsTwoCrossingLayers);
			List<TTSceneGraphNode> aByNearness = Roots(aScene).OrderBy(n => n.GetDepthWorld()).ToList();
			// where the strokes cross: the nearest layer first, then the one below, then the nearest again
			RunTap(aScene, 1000, 800);
			Assert.Equal(new[] { aByNearness[0] }, Selected(aScene));
			RunTap(aScene, 1000, 800);
			Assert.Equal(new[] { aByNearness[1] }, Selected(aScene));
			RunTap(aScene, 1000, 800);
			Assert.Equal(new[] { aByNearness[0] }, Selected(aScene));
			RunTap(aScene, 300, 300);
			Assert.Empty(Selected(aScene));
			// 80 px above where both strokes cross: the selection tests the strokes' triangles, not the boxes around them
			RunTap(aScene, 1000, 880);
			Assert.Empty(Selected(aScene));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void HoldingSelectWhileDraggingABoxSelectsEveryLayerInIt()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsTwoCrossingLayers);
			RunTap(aScene, 300, 300);
			aScene.Run("keydown S", "down itsPanelWorkspace 0 700 600", "move 0 900 800", "move 0 1300 1000", "frames 2");
			Assert.Contains("SelectionBox: TTSelectionBox", aScene.Run("show TTSelectionBoxManager"));
			aScene.Run("wait 1.2", "up 0 1300 1000", "keyup S", "frames 3");
			Assert.Equal(2, Selected(aScene).Count);
			Assert.DoesNotContain("SelectionBox: TTSelectionBox", aScene.Run("show TTSelectionBoxManager"));
		}
	}

	[Fact]
	public void OneFingerMovesTwoFingersRotateAndScaleAndSWithArrowsScales()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsTwoCrossingLayers);
			TTSceneGraphNode aLayer = Selected(aScene).Single();
			Vector3 aStart = aLayer.GetPositionLocal();
			// 2 screen pixels are one world unit at the start zoom
			aScene.Run("drag itsPanelWorkspace 1000 800 1100 700 5", "frames 2");
			Assert.Equal(aStart.x + 50f, aLayer.GetPositionLocal().x, 1);
			Assert.Equal(aStart.y - 50f, aLayer.GetPositionLocal().y, 1);
			// fingers 200 px apart on a line end 447 px apart at 26.6 degrees
			aScene.Run("down itsPanelWorkspace 1 900 800", "down itsPanelWorkspace 2 1100 800", "move 1 850 750", "move 2 1150 850", "move 1 800 700", "move 2 1200 900", "up 1 800 700", "up 2 1200 900", "frames 2");
			Assert.Contains("scale 2.236 angle 26.6", aScene.Run("show TTSceneGraph"));
			aScene.Run("keydown S", "key UpArrow", "keyup S", "frames 2");
			Assert.Contains("scale 2.683 angle 26.6", aScene.Run("show TTSceneGraph"));
			aScene.Run("keydown S", "key DownArrow", "keyup S", "frames 2");
			Assert.Contains("scale 2.236 angle 26.6", aScene.Run("show TTSceneGraph"));
		}
	}

	[Fact]
	public void FKeyMirrorsTheSelectedLayerAndAThreeFingerTapMirrorsItAlongTheFingers()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsTwoCrossingLayers);
			TTSceneGraphLayer aLayer = (TTSceneGraphLayer)Selected(aScene).Single();
			Vector3 aStart = aLayer.GetPositionLocal();
			aScene.Run("key F", "frames 2");
			Assert.True(aLayer.GetIsFlipped());
			Assert.Equal(aStart.y, aLayer.GetPositionLocal().y, 1);
			// three fingers on the line y = 700 px (world y -34): mirrored about that line, flipped twice = turned by 180
			aScene.Run("down itsPanelWorkspace 1 900 700", "down itsPanelWorkspace 2 1000 700", "down itsPanelWorkspace 3 1100 700", "frames 2", "up 1 900 700", "up 2 1000 700", "up 3 1100 700", "frames 2");
			Assert.False(aLayer.GetIsFlipped());
			Assert.Equal(2f * -34f - aStart.y, aLayer.GetPositionLocal().y, 1);
			Assert.Contains("angle 180", aScene.Run("show TTSceneGraph"));
		}
	}

	// the inspector's flip button mirrors the selected layer as F does
	[Fact]
	public void TheInspectorsFlipButtonMirrorsTheSelectedLayer()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsTwoCrossingLayers);
			TTSceneGraphLayer aLayer = (TTSceneGraphLayer)Selected(aScene).Single();
			aScene.Run("tap itsButtonFlipNode", "frames 2");
			Assert.True(aLayer.GetIsFlipped());
			aScene.Run("tap itsButtonFlipNode", "frames 2");
			Assert.False(aLayer.GetIsFlipped());
		}
	}

	private static void BoxSelectBoth(TestScene theScene)
	{
		theScene.Run("keydown S", "down itsPanelWorkspace 0 700 600", "move 0 1300 1000", "wait 1.2", "up 0 1300 1000", "keyup S", "frames 3");
	}

	// select held, a drag on the layer area: its y counts 0..1 from its bottom (its pivot there), as UpdateSelection expects
	private static void DragWithSelect(TestScene theScene, float theX, float theY1, float theY2)
	{
		theScene.Run("keydown S", System.FormattableString.Invariant($"down itsPanelLayerArea 0 {theX} {theY1}"), System.FormattableString.Invariant($"move 0 {theX} {theY2}"), System.FormattableString.Invariant($"up 0 {theX} {theY2}"), "keyup S", "frames 3");
	}

	[Fact]
	public void HoldingSelectWhileDraggingOnTheLayerAreaSelectsTheLayersOfTheCardsInTheBox()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsTwoCrossingLayers);
			TTGuiLayerArea anArea = aScene.Get<TTGuiLayerArea>();
			Vector3 aCard = CardPosition(aScene, Lowest(aScene));
			// the cards' camera shows them on the layer area, the column beside the workspace
			Assert.InRange(aCard.x, 0.8f * Screen.width, 0.9f * Screen.width);
			DragWithSelect(aScene, aCard.x, 1f, Screen.height - 1f);
			Assert.Equal(2, Selected(aScene).Count);
			// over the lower card only (its upper edge is a twelfth of the area above its position)
			DragWithSelect(aScene, aCard.x, aCard.y, aCard.y + anArea.GetHeightWorld() / 6f);
			Assert.Equal(new[] { Lowest(aScene) }, Selected(aScene));
		}
	}

	[Fact]
	public void InspectorGroupsUngroupsAndDeletesTheSelectedLayers()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsTwoCrossingLayers);
			List<TTSceneGraphNode> aLayers = Roots(aScene);
			BoxSelectBoth(aScene);
			aScene.Run("tap itsButtonGroupNodeds", "frames 3");
			TTSceneGraphNode aGroup = Roots(aScene).Single();
			Assert.IsType<TTSceneGraphEmpty>(aGroup);
			Assert.All(aLayers, l => Assert.Equal(aGroup.GetID(), aScene.Get<TTDataStore>().GetNode(l.GetID()).GetParent()));
			// the group faded to half: ungrouped, the layers' meshes are shown whole again, as the layers
			aScene.Run("drag itsSliderTransparency 1070 768 1024 768 5", "frames 2");
			Assert.InRange(aGroup.GetAlphaLocal(), 0.45f, 0.55f);
			aScene.Run("tap itsButtonUngroupNodes", "frames 3");
			Assert.All(aLayers.SelectMany(l => ((TTSceneGraphLayer)l).GetMeshes().Values), m => Assert.Equal(1f, m.GetAlphaGlobal()));
			Assert.Equal(aLayers.Select(l => l.GetID()).OrderBy(i => i), Roots(aScene).Select(l => l.GetID()).OrderBy(i => i));
			Assert.All(aLayers, l => Assert.Null(aScene.Get<TTDataStore>().GetNode(l.GetID()).GetParent()));
			// both stay selected: one tap deletes both (the player hung here while destroying them)
			aScene.Run("tap itsButtonDeleteNodeSimpleMode", "frames 3");
			Assert.Empty(Roots(aScene));
			Assert.All(aLayers, l => Assert.True(aScene.Get<TTDataStore>().GetNode(l.GetID()) == null || aScene.Get<TTDataStore>().GetNode(l.GetID()).GetIsDeleted()));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void DeletingAGroupRemovesItsChildLayersFromTheDataStore()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsTwoCrossingLayers);
			List<TTSceneGraphNode> aLayers = Roots(aScene);
			BoxSelectBoth(aScene);
			aScene.Run("key G", "frames 3");
			TTSceneGraphNode aGroup = Roots(aScene).Single();
			aScene.Run("key Delete", "frames 3");
			Assert.Empty(Roots(aScene));
			Assert.All(aLayers, l => Assert.Null(aScene.Get<TTSceneGraph>().GetSceneGraphNode(l.GetID())));
			Assert.All(aLayers, l => Assert.True(aScene.Get<TTDataStore>().GetNode(l.GetID()) == null || aScene.Get<TTDataStore>().GetNode(l.GetID()).GetIsDeleted()));
			Assert.Null(aScene.Get<TTDataStore>().GetNode(aGroup.GetID()));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TransparencySliderSetsAlphaAndTheRewindSliderOfTheEditedLayerShowsFewerPoints()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsTwoCrossingLayers);
			TTSceneGraphNode aLayer = Selected(aScene).Single();
			// the slider spans 974..1074 px: half way
			aScene.Run("drag itsSliderTransparency 1070 768 1024 768 5", "frames 2");
			Assert.InRange(aLayer.GetAlphaLocal(), 0.45f, 0.55f);

			aScene.Run("tap itsButtonEditLayer", "frames 3");
			Assert.Equal(TTData.eGuiMode.ePaint, aScene.Get<TTData>().GetGuiMode());
			Assert.Equal(aLayer.GetID(), aScene.Get<TTData>().GetCurrentLayerID());
			aScene.Run("drag itsSliderRewind 1070 768 1010 768 5", "frames 2");
			Assert.Contains("line 10 points 32 vertices showing 4", aScene.Run("show " + aLayer.GetTransform().name));
			// rewound to nothing, the mode change removes the line; rewinding again skips its points
			aScene.Run("drag itsSliderRewind 1010 768 960 768 5", "tap itsButtonOK", "frames 3", "tap itsButtonEditLayer", "frames 3", "drag itsSliderRewind 960 768 1070 768 5");
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TheInspectorShowsTheTransparencySliderForOneSelectedLayerTheMultiSliderForTwoAndNoneForNone()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsTwoCrossingLayers);
			TTGuiInspectorActions anInspector = aScene.Get<TTGuiInspectorActions>();
			Assert.True(anInspector.itsSliderTransparency.gameObject.activeInHierarchy);
			RunTap(aScene, 300, 300);
			Assert.False(anInspector.itsSliderTransparency.gameObject.activeInHierarchy);
			Assert.False(anInspector.itsSliderTransparencyMulti.gameObject.activeInHierarchy);
			aScene.Run("drag itsSliderTransparency 1070 768 1024 768 5", "frames 2");
			BoxSelectBoth(aScene);
			Assert.True(anInspector.itsSliderTransparencyMulti.gameObject.activeInHierarchy);
			Assert.False(anInspector.itsSliderTransparency.gameObject.activeInHierarchy);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ZoomButtonHeldPansAndPinchesZWithArrowsZoomsAndADoubleTapResetsTheView()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run(itsTwoCrossingLayers);
			Camera aCamera = aScene.Get<TTCameraManager>().GetCameraGraphics().GetCamera();
			Vector2 aLayerAt = Selected(aScene).Single().GetPositionLocal();
			aScene.Run("press itsButtonTagtool 5", "drag itsPanelWorkspace 1000 800 800 700 5", "frames 2");
			Assert.Equal(new Vector3(100f, 50f, 0f), aCamera.transform.position);
			aScene.Run("down itsPanelWorkspace 1 900 800", "down itsPanelWorkspace 2 1100 800", "move 1 800 800", "move 2 1200 800", "up 1 800 800", "up 2 1200 800", "frames 30", "release itsButtonTagtool 5");
			Assert.Equal(192f, aCamera.orthographicSize, 1);
			// the layers stayed where they were
			Assert.Equal(aLayerAt, Selected(aScene).Single().GetPositionLocal());
			aScene.Run("keydown Z", "key UpArrow", "keyup Z", "frames 2");
			Assert.Equal(192f / 1.1f, aCamera.orthographicSize, 1);
			aScene.Run("keydown Z", "key DownArrow", "key DownArrow", "keyup Z", "frames 2");
			Assert.Equal(192f * 1.1f, aCamera.orthographicSize, 1);
			aScene.Run("tap itsButtonTagtool", "frames 5", "tap itsButtonTagtool", "frames 60");
			Assert.Equal(aScene.Get<TTCameraManager>().GetCameraGraphics().GetMaxZoomSize(), aCamera.orthographicSize, 1);
			Assert.Equal(Vector3.zero, aCamera.transform.position);
		}
	}

	// favourites (UseFavourites, debug menu): a favourite inside the selected group gets a control in the favourite list; a tap on
	// it selects it and the inspector then acts on the favourite only; a root favourite has none (the gestures handle roots)
	[Fact]
	public void AFavouriteInTheSelectedGroupIsListedAndATapSelectsItForTheInspector()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run("wait 1", "tap itsButtonVersion", "tap itsButtonVersion", "tap itsButtonVersion", "tap itsButtonEnableFavourites", "tap itsButtonClickAnywhere");
			aScene.Run(itsTwoCrossingLayers);
			TTSceneGraphNode aFavourite = Selected(aScene).Single();
			TTSceneGraphNode anOther = Roots(aScene).Single(n => n != aFavourite);
			// the inspector's animation slots show the clips of the favourite alone while it is selected, else of the group's tree
			int Slots() => aScene.Run("show itsAnimationSlots").Split("TTGuiAnimation,").Length - 1;
			string[] aRecord = { "press itsButtonRecordAnimation 5", "drag itsPanelWorkspace 1024 768 1024 968 30", "release itsButtonRecordAnimation 5", "frames 1" };
			aScene.Run(aRecord);
			aScene.Run("tap itsButtonFavouriteTrue", "frames 2");
			Assert.True(aFavourite.GetIsFavourite());
			TTGuiFavouriteList aList = aScene.Get<TTGuiFavouriteList>();
			Assert.Empty(aList.GetControls());
			BoxSelectBoth(aScene);
			aScene.Run("key G", "frames 3");
			aScene.Run(aRecord);
			Assert.Equal(2, Slots());
			TTGuiFavouriteControl aControl = Assert.Single(aList.GetControls()).Value;
			Assert.Equal(aFavourite.GetID(), aList.GetControls().Keys.Single());
			Assert.Same(aScene.Get<TTSnapshotManager>().GetSnapshotColorsReal(aFavourite.GetID()), aControl.itsIconImage.texture);
			// the control sits at the top of the favourites panel, at the screen's centre here
			aScene.Run("down itsPanelFavourites 0 1024 768", "up 0 1024 768", "frames 3");
			Assert.Equal(new[] { aFavourite }, aScene.Get<TTSceneGraph>().GetFavouritesSelected());
			Assert.Equal(TTSceneGraphColorManager.itsColorSelectedFavourite, aControl.itsImageSelection.color);
			Assert.Equal(1, Slots());
			aScene.Run("drag itsSliderTransparency 1070 768 1024 768 5", "frames 2");
			Assert.InRange(aFavourite.GetAlphaLocal(), 0.45f, 0.55f);
			Assert.Equal(1f, anOther.GetAlphaLocal());
			// a tap beside the controls deselects the favourite
			aScene.Run("down itsPanelFavourites 0 1024 300", "up 0 1024 300", "frames 3");
			Assert.Empty(aScene.Get<TTSceneGraph>().GetFavouritesSelected());
			Assert.Equal(2, Slots());
			aScene.Run("key U", "frames 3");
			Assert.Empty(aList.GetControls());
			Assert.Empty(Engine.Exceptions);
		}
	}
}

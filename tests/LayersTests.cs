using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Layers (issue 8): layer cards, selection on the cards, depth, group/ungroup, delete and duplicate through the player.
public class LayersTests
{
	// the data store clears itself 0.5 s after start; three layers, then animation mode shows the layer area
	private static readonly string[] itsThreeLayers = { "wait 1", "key N", "key N", "key N", "frames 3", "tap itsButtonOK", "frames 3" };

	private static List<TTSceneGraphNode> Roots(TestScene theScene)
	{
		return theScene.Get<TTSceneGraph>().GetSceneGraphRootNodes().Where(n => n is TTSceneGraphLayer || n is TTSceneGraphEmpty).ToList();
	}

	// taps the layer area on the lower part of a node's card (world = screen pixels; a card overlaps the next higher one)
	private static Vector3 CardPosition(TestScene theScene, TTSceneGraphNode theNode)
	{
		return theScene.Get<TTGuiLayerArea>().itsLayerCardRoot.GetComponentsInChildren<TTGuiLayerCardCollider>().Single(c => c.itsLayerID == theNode.GetID()).transform.position;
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
			TTSceneGraphNode aLayer = Lowest(aScene);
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
			Assert.Equal(3, Roots(aScene).Count);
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
}

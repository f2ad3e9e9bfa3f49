/*
 * Deck items are saved from the selected layer into folders under the scene's data path and loaded
 * back as new layers, either with the insert button or by dragging a card onto the workspace. The
 * tests check that items survive a restart of itsSession and can be reordered, deleted and copied
 * from shipped assets. They also check that items are refused when too new, when their data is
 * damaged or when their ID holds a path. Item folders are named after the deck's name and ID, so
 * renaming a deck moves its items. Cards are pressed at screen points worked out through the GUI
 * camera, and Pro limits and errors are read from the message system's text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Decks: save, load, restart, preinstalled items, reorder, delete, decks and their rules.
public class DecksTests
{
	/// <summary>
	/// Compared letter for letter with the message text, rich text colour tags included.
	/// </summary>
	private const string itsProLimitMessage = "Get <color=#ffffff>Tagtool Pro</color> to add more than 10 items to your deck!";

	#region helpers
	// Paints one line into a new layer and goes to animation mode, where the deck panel shows (unpaid).
	private static void PaintAndOpenDeck(TestScene theScene)
	{
		// the data store clears itself 0.5 s after start: paint after that
		theScene.Run("wait 1", "drag itsPanelWorkspace 600 500 900 700 10", "wait 0.3", "tap itsButtonOK", "wait 0.3");
	}

	/// <summary>
	/// The deck the add button fills in these tests, and the one selected again after an unpaid
	/// restart.
	/// </summary>
	private static TTDeck MyDeck(TestScene theScene)
	{
		return theScene.Get<TTDeckList>().GetMyDeck();
	}

	private static string ItemFolder(TestScene theScene, TTDeck theDeck, TTDeckItem theItem)
	{
		// decks/<deck name>_<deck ID>/<item ID> under the data path, so renaming a deck changes
		// every item's path.
		return Path.Combine(theScene.itsDataPath, "decks", theDeck.GetName() + "_" + theDeck.itsID, theItem.itsID);
	}

	// Screen point of a deck card's centre, seen through the GUI camera the deck list tests pointers with.
	internal static Vector2 ScreenOf(TestScene theScene, TTGuiDeckItem theCard)
	{
		// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners 0 and 2
		// are opposite and their mean is the card's centre.
		Vector3[] aCorners = new Vector3[4];
		theCard.GetRectTransform().GetWorldCorners(aCorners);
		return RectTransformUtility.WorldToScreenPoint(theScene.Get<TTGUI>().GetCamera(), (aCorners[0] + aCorners[2]) / 2f);
	}

	private static List<TTGuiDeckItem> Cards(TestScene theScene)
	{
		// Only cards bound to an item and active in the hierarchy count; other card objects under
		// the list are left out.
		return theScene.Get<TTGuiDeckItems>().GetComponentsInChildren<TTGuiDeckItem>().Where(c => c.GetDeckItem() != null && c.gameObject.activeInHierarchy).ToList();
	}

	private static void TapCard(TestScene theScene, TTGuiDeckItem theCard)
	{
		Vector2 aPoint = ScreenOf(theScene, theCard);
		// Down on the deck list and up at the same point, with no move between, is a tap rather
		// than a drag.
		theScene.Run("down itsDeckItems 0 " + aPoint.x + " " + aPoint.y, "up 0 " + aPoint.x + " " + aPoint.y);
	}

	private static string MessageText(TestScene theScene)
	{
		// The first non-empty Text under the message system, or "" when no message is showing.
		return theScene.Get<TTGuiMessageSystem>().GetComponentsInChildren<Text>().Select(t => t.text).FirstOrDefault(t => !string.IsNullOrEmpty(t)) ?? "";
	}

	private static List<string> Types(IEnumerable<TTDrawCommandBase> theCommands)
	{
		// Type names only, so command lists can be compared without relying on equality of the
		// commands.
		return theCommands.Select(c => c.GetType().Name).ToList();
	}
	#endregion

	#region jobs
	[Fact]
	public void AddButtonSavesTheSelectedLayerAsItemWithItsFilesAndCommands()
	{
		using (TestScene aScene = new TestScene())
		{
			PaintAndOpenDeck(aScene);
			aScene.Run("tap itsButtonAddItem");

			TTDeckItem anItem = Assert.Single(MyDeck(aScene).GetDeckItems());
			string aFolder = ItemFolder(aScene, MyDeck(aScene), anItem);
			Assert.True(File.Exists(Path.Combine(aFolder, "data.dat")));
			// The preview must start with the four PNG signature bytes.
			Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(Path.Combine(aFolder, "preview.png")).Take(4));
			Assert.Single(Cards(aScene));
			// save then load gives the same commands
			List<TTDrawCommandBase> aSaved = aScene.Get<TTDeckList>().LoadCommands(anItem.GetDeck(), anItem, anItem.GetVersion());
			List<TTDrawCommandBase> aStore = aScene.Get<TTDataStore>().GetNodeDrawCommands(anItem.itsRootCommandID);
			Assert.Contains("TTDrawCommandLineAddPoint", Types(aSaved));
			// The store's and the file's commands also match one by one, in order, in type and in
			// node ID.
			Assert.Equal(Types(aStore), Types(aSaved));
			Assert.Equal(aStore.Select(c => c.GetNodeID()), aSaved.Select(c => c.GetNodeID()));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void InsertButtonLoadsTheSelectedItemAsANewLayerWithTheSameLines()
	{
		using (TestScene aScene = new TestScene())
		{
			PaintAndOpenDeck(aScene);
			aScene.Run("tap itsButtonAddItem");
			TTDeckItem anItem = MyDeck(aScene).GetDeckItems()[0];
			// Tapping the card selects the item and opens the deck inspector, whose insert button
			// loads it.
			TapCard(aScene, Cards(aScene)[0]);
			Assert.True(aScene.Get<TTGuiInspectorDecks>().gameObject.activeSelf);
			aScene.Run("tap itsButtonInsert", "wait 0.2");

			TTSceneGraphNode aLoaded = Assert.Single(aScene.Get<TTSceneGraph>().GetSceneGraphRootNodesSelected());
			// The loaded copy is a new root with a fresh ID, but it has the same sequence of
			// command types.
			Assert.NotEqual(anItem.itsRootCommandID, aLoaded.GetID());
			List<TTDrawCommandBase> aOriginal = aScene.Get<TTDataStore>().GetNodeDrawCommands(anItem.itsRootCommandID);
			Assert.Equal(Types(aOriginal), Types(aScene.Get<TTDataStore>().GetNodeDrawCommands(aLoaded.GetID())));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void DraggingACardOntoTheWorkspaceInsertsItThereAtCardSize()
	{
		using (TestScene aScene = new TestScene())
		{
			PaintAndOpenDeck(aScene);
			aScene.Run("tap itsButtonAddItem");
			Vector2 aCard = ScreenOf(aScene, Cards(aScene)[0]);
			// The pointer first leaves the list for (1500, 1300), then is released at (800, 600),
			// where the item is inserted.
			aScene.Run("down itsDeckItems 0 " + aCard.x + " " + aCard.y, "move 0 1500 1300", "move 0 800 600", "up 0 800 600", "wait 0.2");

			TTSceneGraphNode aLoaded = Assert.Single(aScene.Get<TTSceneGraph>().GetSceneGraphRootNodesSelected());
			// The drop point in world space seen through the graphics camera; the new root must
			// sit there to one decimal and be scaled below 1.
			Vector3 aDrop = aScene.Get<TTCameraManager>().GetCameraGraphics().GetCamera().ScreenToWorldPoint(new Vector3(800, 600, 0));
			Assert.Equal(aDrop.x, aLoaded.GetPositionLocal().x, 1);
			Assert.Equal(aDrop.y, aLoaded.GetPositionLocal().y, 1);
			Assert.True(aLoaded.GetScaleLocal() < 1f);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ItemsAreListedAgainAfterRestartAndMyDeckIsReopenedUnpaid()
	{
		using (TestScene aScene = new TestScene())
		{
			PaintAndOpenDeck(aScene);
			aScene.Run("tap itsButtonAddItem");
			string anID = MyDeck(aScene).GetDeckItems()[0].itsID;
			TTDeck aDeck = aScene.Get<TTDeckList>().CreateDeck("Tour");
			aDeck.SetSelected();

			// Start() runs the session again on the same data path, so what follows is read back
			// from disk.
			aScene.itsSession.Start();
			aScene.Run("wait 0.2", "tap itsButtonOK");
			Assert.Equal(anID, Assert.Single(MyDeck(aScene).GetDeckItems()).itsID);
			Assert.Equal(anID, Assert.Single(Cards(aScene)).GetDeckItem().itsID);
			// the last opened deck is reopened only with Pro: unpaid it is My Deck again
			Assert.Same(MyDeck(aScene), aScene.Get<TTDeckList>().GetSelectedDeck());
			// Both decks load again: My Deck and Tour.
			Assert.Equal(2, aScene.Get<TTDeckList>().GetDecks().Count);
		}
	}

	[Fact]
	public void ShippedDeckItemsAreCopiedIntoMyDeckOnFirstStart()
	{
		// A throwaway folder for shipped assets; the finally block clears the variable and deletes
		// the folder, so later scenes see no shipped items.
		string aStreaming = Path.Combine(Path.GetTempPath(), "tagtool-streaming-" + Guid.NewGuid().ToString("N"));
		try
		{
			string anID;
			using (TestScene aScene = new TestScene())
			{
				PaintAndOpenDeck(aScene);
				aScene.Run("tap itsButtonAddItem");
				TTDeckItem anItem = MyDeck(aScene).GetDeckItems()[0];
				anID = anItem.itsID;
				// Shipped items lie as decks/<item ID>, with no deck-named folder between, unlike
				// saved ones.
				string aShipped = Path.Combine(aStreaming, "decks", anID);
				Directory.CreateDirectory(aShipped);
				foreach (string aFile in Directory.GetFiles(ItemFolder(aScene, MyDeck(aScene), anItem)))
				{
					File.Copy(aFile, Path.Combine(aShipped, Path.GetFileName(aFile)));
				}
			}
			// The next scene reads shipped items from this folder, copies the item into My Deck,
			// and the copied folder must hold commands.dat.
			Environment.SetEnvironmentVariable("TAGTOOL_STREAMING_ASSETS", aStreaming);
			using (TestScene aScene = new TestScene())
			{
				Assert.Equal(anID, Assert.Single(MyDeck(aScene).GetDeckItems()).itsID);
				Assert.True(File.Exists(Path.Combine(ItemFolder(aScene, MyDeck(aScene), MyDeck(aScene).GetDeckItems()[0]), "commands.dat")));
			}
		}
		finally
		{
			Environment.SetEnvironmentVariable("TAGTOOL_STREAMING_ASSETS", null);
			Directory.Delete(aStreaming, true);
		}
	}

	[Fact]
	public void DraggingACardDownTheListReordersTheItemsAndTheOrderIsSaved()
	{
		using (TestScene aScene = new TestScene())
		{
			PaintAndOpenDeck(aScene);
			// Three items saved from the same layer; the list shows the newest on top.
			aScene.Run("tap itsButtonAddItem", "tap itsButtonAddItem", "tap itsButtonAddItem");
			// the list shows the newest item on top
			List<TTGuiDeckItem> aCards = Cards(aScene);
			string aTop = aCards[0].GetDeckItem().itsID;
			Vector2 aFrom = ScreenOf(aScene, aCards[0]);
			// The target is 30 px below the third card's centre, past the last card.
			Vector2 aTo = ScreenOf(aScene, aCards[2]) - new Vector2(0, 30);
			// The pointer first moves sideways at the same height, then goes to the target and is
			// released there.
			aScene.Run("down itsDeckItems 0 " + aFrom.x + " " + aFrom.y, "move 0 1500 " + aFrom.y, "move 0 " + aTo.x + " " + aTo.y, "up 0 " + aTo.x + " " + aTo.y);

			List<TTDeckItem> anItems = MyDeck(aScene).GetDeckItems();
			// The top card moved to the bottom of the list becomes item 0 of the deck, orders are
			// renumbered 1, 2, 3, and the same order comes back after a restart.
			Assert.Equal(aTop, anItems[0].itsID);
			Assert.Equal(new[] { 1, 2, 3 }, anItems.Select(i => i.GetOrder()));
			Assert.Equal(aTop, Cards(aScene).Last().GetDeckItem().itsID);

			aScene.itsSession.Start();
			Assert.Equal(aTop, MyDeck(aScene).GetDeckItems()[0].itsID);
		}
	}

	[Fact]
	public void DeleteButtonRemovesTheSelectedItemAndItsFolder()
	{
		using (TestScene aScene = new TestScene())
		{
			PaintAndOpenDeck(aScene);
			aScene.Run("tap itsButtonAddItem");
			TTDeckItem anItem = MyDeck(aScene).GetDeckItems()[0];
			string aFolder = ItemFolder(aScene, MyDeck(aScene), anItem);
			TapCard(aScene, Cards(aScene)[0]);
			// Delete removes the tapped item from the deck and from the list, and deletes its
			// folder on disk.
			aScene.Run("tap itsButtonDelete");

			Assert.Empty(MyDeck(aScene).GetDeckItems());
			Assert.Empty(Cards(aScene));
			Assert.False(Directory.Exists(aFolder));
		}
	}

	[Fact]
	public void UnpaidMyDeckTakesTenItemsThenTheAddAndNewDeckButtonsShowProMessages()
	{
		using (TestScene aScene = new TestScene())
		{
			PaintAndOpenDeck(aScene);
			// Eleven taps: ten add items and the eleventh shows the Pro limit message instead.
			aScene.Run(Enumerable.Repeat("tap itsButtonAddItem", 11).ToArray());
			aScene.Run("wait 0.5");

			Assert.Equal(10, MyDeck(aScene).GetDeckItems().Count);
			Assert.Equal(itsProLimitMessage, MessageText(aScene));
			// the deck menu as the decks toggle opens it (the toggle shows paid only; the menu's add button checks the purchase itself)
			aScene.Run("tap itsButtonNo", "wait 0.5");
			aScene.Get<TTGuiMenuManager>().OpenMenuDecks(true);
			aScene.Run("tap itsButtonAddDeck", "wait 0.5");
			Assert.Equal("Get <color=#ffffff>Tagtool Pro</color> to create more decks!", MessageText(aScene));
			// Unpaid, adding a deck shows its own Pro message and no second deck is created.
			Assert.Single(aScene.Get<TTDeckList>().GetDecks());
		}
	}

	// the decks toggle opens the menu manager's deck menu, the one the deck panel listens to; unpaid it stays closed
	[Fact]
	public void TheDeckMenuIsOneMenuClosedUnpaidWhoseEntryRenamesAndDeletesADeck()
	{
		using (TestScene aScene = new TestScene())
		{
			PaintAndOpenDeck(aScene);
			TTDeck aDeck = aScene.Get<TTDeckList>().CreateDeck("Tour");
			TTGuiMenuManager aMenus = aScene.Get<TTGuiMenuManager>();
			// Unpaid, both the deck menu and the decks toggle start hidden.
			Assert.False(aMenus.itsPanelMenuDecks.activeInHierarchy);
			Assert.False(aScene.Get<TTGuiPanelDecks>().itsToggleDecks.gameObject.activeInHierarchy);
			aMenus.OpenMenuDecks(true);
			// More, then Rename on an entry, then typing Show renames the Tour deck and the label
			// the menu shows.
			aScene.Run("frames 2", "tap itsButtonMore", "tap itsButtonRename", "type Show", "frames 2");
			Assert.Equal("Show", aDeck.GetName());
			Assert.Contains("text \"Show\"", aScene.Run("show itsPanelMenuDecks"));
			// Trash asks yes or no; Yes deletes the deck, leaving only one.
			aScene.Run("tap itsButtonMore", "tap itsButtonTrash", "tap itsPanelMenuYesNo/itsButtonYes", "frames 2");
			Assert.Single(aScene.Get<TTDeckList>().GetDecks());
			aMenus.OpenMenuDecks(true);
			// Opened again, the menu no longer lists Show.
			Assert.DoesNotContain("text \"Show\"", aScene.Run("frames 2", "show itsPanelMenuDecks"));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void AnItemOfANewerVersionIsRefusedWithTheCodesMessage()
	{
		using (TestScene aScene = new TestScene())
		{
			PaintAndOpenDeck(aScene);
			aScene.Run("tap itsButtonAddItem");
			TTDeckItem anItem = MyDeck(aScene).GetDeckItems()[0];
			// The item is marked one version above what the serializer writes and saved, then the
			// restart loads it with that version.
			anItem.SetVersion(TTDeckItem.itsSerializerVersion + 1);
			aScene.Get<TTDeckList>().SaveDeckItemData(anItem);

			aScene.itsSession.Start();
			aScene.Run("wait 0.2", "tap itsButtonOK");
			int aRoots = aScene.Get<TTSceneGraph>().GetSceneGraphRootNodes().Count;
			TapCard(aScene, Cards(aScene)[0]);
			aScene.Run("tap itsButtonInsert", "wait 0.5");
			// Insert shows the newer-version message and adds no root node.
			Assert.Equal("Cannot load deck item cause it was created with a newer tagtool version.", MessageText(aScene));
			Assert.Equal(aRoots, aScene.Get<TTSceneGraph>().GetSceneGraphRootNodes().Count);
		}
	}

	[Fact]
	public void ADeckWhoseDataFileIsDamagedIsSkippedAtStart()
	{
		using (TestScene aScene = new TestScene())
		{
			TTDeck aDeck = aScene.Get<TTDeckList>().CreateDeck("Tour");
			// Tour's data file is emptied, so the restart must skip that deck without an
			// exception.
			File.WriteAllBytes(Path.Combine(aScene.itsDataPath, "decks", "Tour_" + aDeck.itsID, "data.dat"), new byte[0]);
			aScene.itsSession.Start();
			aScene.Run("wait 0.2");
			Assert.Empty(Engine.Exceptions);
		}
	}
	#endregion

	#region rules
	[Fact]
	public void ARewoundLayerSavesOnlyItsVisiblePoints()
	{
		using (TestScene aScene = new TestScene())
		{
			// A long diagonal stroke, so that the layer holds more than two line points.
			aScene.Run("wait 1", "drag itsPanelWorkspace 200 200 1400 1300 30", "wait 0.3", "tap itsButtonOK", "wait 0.3");
			Guid aLayer = aScene.Get<TTSceneGraph>().GetSceneGraphRootNodesSelected()[0].GetID();
			int aAll = aScene.Get<TTDataStore>().GetNodeDrawCommands(aLayer).Count(c => c is TTDrawCommandLineAddPoint);
			Assert.True(aAll > 2);
			// Rewinds the layer to two visible points; the item saves only those two, while the
			// store keeps every point.
			aScene.Get<TTSceneGraphLayerManager>().SetLayerPointCount(aLayer, 2);
			aScene.Run("tap itsButtonAddItem");

			TTDeckItem anItem = MyDeck(aScene).GetDeckItems()[0];
			List<TTDrawCommandBase> aSaved = aScene.Get<TTDeckList>().LoadCommands(anItem.GetDeck(), anItem, anItem.GetVersion());
			Assert.Equal(2, aSaved.Count(c => c is TTDrawCommandLineAddPoint));
			Assert.Equal(aAll, aScene.Get<TTDataStore>().GetNodeDrawCommands(aLayer).Count(c => c is TTDrawCommandLineAddPoint));
		}
	}

	[Fact]
	public void RenamingADeckMovesItsFolderWithItsItemsAndDeletingItRemovesIt()
	{
		using (TestScene aScene = new TestScene())
		{
			PaintAndOpenDeck(aScene);
			TTDeckList aList = aScene.Get<TTDeckList>();
			TTDeck aDeck = aList.CreateDeck("Tour");
			// Saves the selected layer as an item of Tour rather than of My Deck.
			aList.CreateDeckItem(aDeck);
			TTDeckItem anItem = aDeck.GetDeckItems()[0];
			// as the deck menu's rename entry does
			aList.RenameDeck(aDeck, "Show");
			aDeck.SetName("Show");
			aList.SaveDeckData(aDeck);
			// After the rename the Tour_ folder is gone, and the item's commands.dat sits under
			// the Show_ folder.
			Assert.False(Directory.Exists(Path.Combine(aScene.itsDataPath, "decks", "Tour_" + aDeck.itsID)));
			Assert.True(File.Exists(Path.Combine(ItemFolder(aScene, aDeck, anItem), "commands.dat")));

			// an item of this deck is deleted from this deck, not from My Deck
			aScene.Run("tap itsButtonAddItem");
			anItem.Destroy();
			Assert.Empty(aDeck.GetDeckItems());
			Assert.False(Directory.Exists(ItemFolder(aScene, aDeck, anItem)));
			Assert.Single(MyDeck(aScene).GetDeckItems());

			// After a restart the deck comes back under its new name; destroying it removes its
			// folder and selects My Deck again.
			aScene.itsSession.Start();
			TTDeck aLoaded = aScene.Get<TTDeckList>().GetDeckWithID(aDeck.itsID);
			Assert.Equal("Show", aLoaded.GetName());
			Assert.Equal(2, aScene.Get<TTDeckList>().GetDecks().Count);
			aLoaded.Destroy();
			Assert.False(Directory.Exists(Path.Combine(aScene.itsDataPath, "decks", "Show_" + aDeck.itsID)));
			Assert.Same(MyDeck(aScene), aScene.Get<TTDeckList>().GetSelectedDeck());
		}
	}

	[Fact]
	public void AnItemReceivedOverTheNetworkIsSavedIntoTheSelectedDeckAndATraversingIDIsRefused()
	{
		using (TestScene aScene = new TestScene())
		{
			PaintAndOpenDeck(aScene);
			aScene.Run("tap itsButtonAddItem");
			TTDeckList aList = aScene.Get<TTDeckList>();
			TTDeckItem aSent = MyDeck(aScene).GetDeckItems()[0];
			byte[] aPreview = aList.LoadScreenshot(aSent.GetDeck(), aSent);
			byte[] aCommands = aList.LoadDeckItemCommands(aSent.GetDeck(), aSent);

			// The same preview and commands are saved under two item IDs; the one with ../ creates
			// no folder outside decks and is not added, so My Deck ends with two items.
			aList.SaveDeckItemFromNetwork("received", aSent.itsRootCommandID.ToString(), aPreview, aCommands);
			aList.SaveDeckItemFromNetwork("../escaped", aSent.itsRootCommandID.ToString(), aPreview, aCommands);

			TTDeckItem aReceived = MyDeck(aScene).GetDeckItems().Single(i => i.itsID == "received");
			Assert.Same(MyDeck(aScene), aReceived.GetDeck());
			Assert.True(File.Exists(Path.Combine(ItemFolder(aScene, MyDeck(aScene), aReceived), "data.dat")));
			// Both items load with version 1 and must give the same command types.
			Assert.Equal(Types(aList.LoadCommands(aSent.GetDeck(), aSent, 1)), Types(aList.LoadCommands(MyDeck(aScene), aReceived, 1)));
			Assert.Equal(2, MyDeck(aScene).GetDeckItems().Count);
			Assert.False(Directory.Exists(Path.Combine(aScene.itsDataPath, "decks", "escaped")));
		}
	}

	[Fact]
	public void TwoImagesImportedAtOnceKeepTheirOwnPicturesInTheirDeckItems()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Run("wait 1");
			// Two pictures of different sizes, so that their bytes differ.
			byte[] aFirst = new Texture2D(4, 4).EncodeToPNG();
			byte[] aSecond = new Texture2D(8, 8).EncodeToPNG();
			// as the file chooser hands a picture over (it reads and deletes the file)
			System.Reflection.MethodInfo aChosen = typeof(TTController).GetMethod("HandleImageChosenUniversalPlatform", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			string aPath = Path.Combine(aScene.itsDataPath, "picture.png");
			File.WriteAllBytes(aPath, aFirst);
			aChosen.Invoke(aScene.Get<TTController>(), new object[] { aPath });
			Guid aFirstNode = aScene.Get<TTSceneGraph>().GetSceneGraphRootNodesSelected()[0].GetID();
			File.WriteAllBytes(aPath, aSecond);
			aChosen.Invoke(aScene.Get<TTController>(), new object[] { aPath });
			// Only the first picture's node is selected again, and SelectionChanged is called
			// before the item is made from it.
			aScene.Get<TTSceneGraph>().DeselectNodesSelected();
			aScene.Get<TTSceneGraph>().SetTreeSelected(aScene.Get<TTSceneGraph>().GetSceneGraphNode(aFirstNode), true);
			aScene.Get<TTSceneGraph>().SelectionChanged();
			aScene.Get<TTDeckList>().CreateDeckItem(MyDeck(aScene));

			TTDeckItem anItem = Assert.Single(MyDeck(aScene).GetDeckItems());
			TTDrawCommandIncludeFile aFile = aScene.Get<TTDeckList>().LoadCommands(MyDeck(aScene), anItem, 1).OfType<TTDrawCommandIncludeFile>().Single();
			// The item's included file must hold the first picture's bytes, not those of the
			// second, which came through the same path.
			Assert.Equal(aFirst, aFile.itsFileContent);
		}
	}

	[Fact]
	public void ACardDraggedAfterAPressBesideTheCardsLoadsNothing()
	{
		using (TestScene aScene = new TestScene())
		{
			PaintAndOpenDeck(aScene);
			aScene.Run("tap itsButtonAddItem");
			// The card is tapped twice before the stray press.
			TapCard(aScene, Cards(aScene)[0]);
			TapCard(aScene, Cards(aScene)[0]);
			int aRoots = aScene.Get<TTSceneGraph>().GetSceneGraphRootNodes().Count;
			// a press low in the list, below every card, then out onto the workspace
			aScene.Run("down itsDeckItems 0 1840 100", "move 0 1500 100", "move 0 800 600", "up 0 800 600", "wait 0.2");
			Assert.Equal(aRoots, aScene.Get<TTSceneGraph>().GetSceneGraphRootNodes().Count);
			Assert.Empty(Engine.Exceptions);
		}
	}
	#endregion
}

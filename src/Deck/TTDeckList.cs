/*
 * Keeps a persistent collection of decks of saved drawing items under the app's persistent data
 * folder, and loads, saves, renames and deletes them. Each deck is a folder named after its name
 * and ID holding a serialized deck file, and each item is a subfolder with its serialized data, a
 * PNG preview and brotli-compressed draw commands. Start loads the save data and all decks. On a
 * first run it creates the fixed "My Deck", copies the preinstalled decks into it and reloads.
 * Deck and item objects raise select, destroy and set-main actions that this class handles, and it
 * reports changes to listeners through its events.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using UnityEngine.UI;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO.Compression;


public class TTDeckList : DORRATECObject
{
  /// <summary>
  /// Fixed ID of the special "My Deck"; LoadDecksFromFile matches it with Contains, and the code
  /// also uses that deck as the trash.
  /// </summary>
  public static string itsMyDeckID = "a7jsl6523akj0981vb12";

  /// <summary>
  /// Kept sorted by ascending order after each AddDeck; it includes itsMyDeck when that deck was
  /// loaded from disk.
  /// </summary>
  private List<TTDeck> itsDecks = new List<TTDeck>();
  private TTDeck itsMyDeck;
  public System.Action EventDecksChanged;
  /// <summary>
  /// Raised with true after an item is removed, and with false after items are added or the main
  /// item changes.
  /// </summary>
  public System.Action<bool> EventDecksItemsChanged;
  public System.Action EventDeckSelectionChanged;
  public System.Action<Guid, List<TTDrawCommandBase>, Vector2, TTDataStore.eLoadType> EventLoadCommands;
  /// <summary>
  /// Holds the last opened deck ID; it stays null until Start loads or creates it.
  /// </summary>
  private TTDeckListSaveData itsSaveData;
  public TTDataStore itsDataStore;
  private TTSceneGraph itsSceneGraph;
  private TTSnapshotManager itsSnapshotManager;
  private TTGuiSpriteManager itsSpriteManager;
  private TTDeckConverter itsDeckConverter;

  public TTDeckList()
  {
  }

  /// <summary>
  /// Returns the live list itself, so any change a caller makes alters this object's state.
  /// </summary>
  public List<TTDeck> GetDecks()
  {
    return itsDecks;
  }

  /// <summary>
  /// The order matters: decks load before itsMyDeck is checked, and the scene services are fetched
  /// last, so methods that need the data store, scene graph or snapshots can't work until Start has
  /// finished.
  /// </summary>
  private void Start()
  {
    itsDeckConverter = DORRATECAccessor.GetObject<TTDeckConverter>();

    LoadSaveDataFromFile();
    LoadDecksFromFile();

    //move preinstalled decks to the correct place if myDeck is not yet created
    if (itsMyDeck == null)
    {
      // A missing itsMyDeck after loading means no deck folder carried its ID, so this is treated
      // as a first run.
      itsDeckConverter.StartConversion();

      itsMyDeck = new TTDeck();
      itsMyDeck.itsID = itsMyDeckID;
      itsMyDeck.SetName("My Deck");
      SaveDeckData(itsMyDeck);
      MovePreinstalledDecksToCorrectLocation();
      // Reloads from disk so the copied preinstalled item folders become items of the new deck.
      LoadDecksFromFile();
    }

    itsMyDeck.ActionSelect += HandleDeckSelect;

    if (itsSaveData == null)
    {
      itsSaveData = new TTDeckListSaveData();
      SaveDataToFile();
    }

    itsDataStore = DORRATECAccessor.GetObject<TTDataStore>();
    itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
    itsSnapshotManager = DORRATECAccessor.GetObject<TTSnapshotManager>();
    itsSpriteManager = DORRATECAccessor.GetObject<TTGuiSpriteManager>();
  }

  private string GetPathToSaveData()
  {
    // The save data sits as a plain file inside the decks folder, so the Directory.GetDirectories
    // scan in LoadDecksFromFile never takes it for a deck.
    return GetPathToDecks() + "/" + "savedata.dat";
  }

  /// <summary>
  /// Creates the decks folder on demand, so every path built from it can be written to.
  /// </summary>
  private string GetPathToDecks()
  {
    Debug.Log("GetPathToDecks1");
    string aPath = Application.persistentDataPath + "/" + "decks";
    if (!Directory.Exists(aPath))
    {
      Directory.CreateDirectory(aPath);
    }
    Debug.Log("GetPathToDecks2: " + aPath);
    return aPath;
  }

  private string GetPathToDeck(TTDeck theDeck)
  {
    // The folder name includes the deck's current name, so a deck's path changes whenever its name
    // does; see RenameDeck.
    return GetPathToDecks() + "/" + theDeck.GetName() + "_" + theDeck.itsID;
  }

  /// <summary>
  /// Unlike GetPathToDeck, this creates the deck folder first so the data file can be written.
  /// </summary>
  private string GetPathToDeckData(TTDeck theDeck)
  {
    string aDeck = GetPathToDecks() + "/" + theDeck.GetName() + "_" + theDeck.itsID;
    if (!Directory.Exists(aDeck))
    {
      Directory.CreateDirectory(aDeck);
    }
    return aDeck + "/" + "data.dat";
  }

  private string GetPathToDeckItem(TTDeck theDeck, TTDeckItem theDeckItem)
  {
    return GetPathToDeck(theDeck) + "/" + theDeckItem.itsID;
  }

  private string GetPathToDeckItemData(TTDeck theDeck, TTDeckItem theDeckItem)
  {
    string aDeckItem = GetPathToDeck(theDeck) + "/" + theDeckItem.itsID;
    if (!Directory.Exists(aDeckItem))
    {
      Directory.CreateDirectory(aDeckItem);
    }
    return aDeckItem + "/" + "data.dat";
  }

  /// <summary>
  /// The item getters below also create the item folder as a side effect, even when they are only
  /// used for reading or deleting.
  /// </summary>
  private string GetPathToDeckItemPreview(TTDeck theDeck, TTDeckItem theDeckItem)
  {
    string aDeckItem = GetPathToDeck(theDeck) + "/" + theDeckItem.itsID;
    if (!Directory.Exists(aDeckItem))
    {
      Directory.CreateDirectory(aDeckItem);
    }
    return aDeckItem + "/" + "preview.png";
  }

  private string GetPathToDeckItemCommands(TTDeck theDeck, TTDeckItem theDeckItem)
  {
    string aDeckItem = GetPathToDeck(theDeck) + "/" + theDeckItem.itsID;
    if (!Directory.Exists(aDeckItem))
    {
      Directory.CreateDirectory(aDeckItem);
    }
    return aDeckItem + "/" + "commands.dat";
  }

  private string GetPathToDeckListPreinstalled()
  {
    return Path.Combine(TTFileIO.GetStreaminAssetPath(), "decks");
  }

  public TTDeck GetMyDeck()
  {
    return itsMyDeck;
  }

  public void TrashSelectedWorkspaceItems()
  {
    // Snapshots the selected scene nodes into itsMyDeck; CreateDeckItem skips empty layers and
    // viewports for that deck.
    CreateDeckItem(itsMyDeck);
  }

  private void AddDeck(TTDeck theDeck)
  {
    // Each added deck is wired to this list so that destroying or selecting it runs the handlers
    // here.
    theDeck.ActionDestroy += HandleDeckDestroy;
    theDeck.ActionSelect += HandleDeckSelect;

    itsDecks.Add(theDeck);
    itsDecks.Sort(CompareDecks);
    EventDecksChanged?.Invoke();
  }

  private int CompareDecks(TTDeck theDeck1, TTDeck theDeck2)
  {
    // Sorts ascending by order; for example, orders 3, 1, 2 become 1, 2, 3.
    return theDeck1.GetOrder().CompareTo(theDeck2.GetOrder());
  }

  private int CompareDeckItems(TTDeckItem theDeckItem1, TTDeckItem theDeckItem2)
  {
    return theDeckItem1.GetOrder().CompareTo(theDeckItem2.GetOrder());
  }

  /// <summary>
  /// Starts at 0, so an empty list gives 0 and CreateDeck then gives the first deck order 1.
  /// </summary>
  private int GetHighestDeckOrder()
  {
    int aOrder = 0;

    foreach (TTDeck aDeck in itsDecks)
    {
      if (aDeck.GetOrder() > aOrder)
      {
        aOrder = aDeck.GetOrder();
      }
    }

    return aOrder;
  }

  private int GetHighestTrashOrder()
  {
    int aOrder = 0;

    foreach (TTDeckItem aDeckItem in itsMyDeck.GetDeckItems())
    {
      if (aDeckItem.GetOrder() > aOrder)
      {
        aOrder = aDeckItem.GetOrder();
      }
    }

    return aOrder;
  }

  private void RemoveDeck(TTDeck theDeck)
  {
    // Sorting and then reversing puts the highest order first, so after a removal the most
    // recently ordered remaining deck is selected; for example, orders 1, 2, 4 select the deck
    // with 4. If no deck is left, the selection falls back to itsMyDeck.
    itsDecks.Remove(theDeck);
    itsDecks.Sort(CompareDecks);
    itsDecks.Reverse();

    if (itsDecks.Count != 0)
    {
      TTDeck aDeck = itsDecks[0];
      aDeck.SetSelected();
    }
    else
    {
      itsMyDeck.SetSelected();
    }
  }

  private void RemoveDeckItem(TTDeckItem theDeckItem, TTDeck theDeck, bool theDestroying)
  {
    List<TTDeckItem> aDeckItems = theDeck.GetDeckItems();
    aDeckItems.Remove(theDeckItem);

    //set new main
    if (!theDestroying)
    {
      if (theDeck.GetDeckItems().Count == 1)
      {
        theDeck.GetDeckItems()[0].SetMain(true);
      }
      else if (theDeck.GetDeckItems().Count > 1)
      {
        bool aFoundMain = false;
        foreach (TTDeckItem aItem in theDeck.GetDeckItems())
        {
          if (aItem.GetIsMain())
          {
            aFoundMain = true;
            continue;
          }
        }
        if (!aFoundMain)
        {
          theDeck.GetDeckItems()[0].SetMain(true);
        }
      }
    }

    EventDecksItemsChanged?.Invoke(true);
  }

  private void LoadSaveDataFromFile()
  {
    if (!File.Exists(GetPathToSaveData()))
    {
      return;
    }

    // Deserializing the file replaces the in-memory save data completely; if the file is absent,
    // itsSaveData stays null for Start to create.
    using (FileStream aStream = File.OpenRead(GetPathToSaveData()))
    {
      BinaryFormatter aFormatter = new BinaryFormatter();
      itsSaveData = (TTDeckListSaveData)aFormatter.Deserialize(aStream);
    }
  }

  public void SaveDataToFile()
  {
    BinaryFormatter aFormatter = new BinaryFormatter();

    // The old file is deleted first because File.OpenWrite doesn't truncate, so a shorter new
    // payload would otherwise leave stale trailing bytes.
    if (File.Exists(GetPathToSaveData()))
    {
      File.Delete(GetPathToSaveData());
    }

    using (FileStream aStream = File.OpenWrite(GetPathToSaveData()))
    {
      aFormatter.Serialize(aStream, itsSaveData);
    }
  }

  private void MovePreinstalledDecksToCorrectLocation()
  {
    string aPath = GetPathToDeckListPreinstalled();
    Debug.Log("MovePreinstalledDecksToCorrectLocation1: " + aPath);
    if (aPath == string.Empty)
    {
      return;
    }

    Debug.Log("MovePreinstalledDecksToCorrectLocation2");
    string aDecksPath = GetPathToDecks();
    List<string> aDecks = new List<string>();
    if (Directory.Exists(aPath))
    {
      // Each subfolder of the preinstalled decks folder is copied as one item folder into
      // itsMyDeck's folder.
      aDecks = Directory.GetDirectories(aPath).ToDynList();
    }
    else
    {
      Debug.Log("Cannot find path for preinstalled decks: " + aPath);
      return;
    }

    Debug.Log("MovePreinstalledDecksToCorrectLocation3");

    foreach (string aDeck in aDecks)
    {
      Debug.Log("MovePreinstalledDecksToCorrectLocation4");
      DirectoryInfo aDirInfo = new DirectoryInfo(aDeck);
      string aNewPath = GetPathToDeck(itsMyDeck) + "/" + aDirInfo.Name;
      try
      {
        Debug.Log("MovePreinstalledDecksToCorrectLocation5");
        // A failed copy of one folder is logged and the loop moves on, so the remaining
        // preinstalled items are still copied.
        DirectoryCopy(aDeck, aNewPath, true);
      }
      catch (System.Exception e)
      {
        Debug.LogError("cannot move directory: " + aDeck + " to: " + aNewPath + ": " + e.ToString());
      }
    }
  }

  /// <summary>
  /// Must be called while theDeck still has its old name, since GetPathToDeck builds the source
  /// path from the current name; the target folder keeps the same ID suffix.
  /// </summary>
  public void RenameDeck(TTDeck theDeck, string theNewDeckName)
  {
    string[] aDeckNames = Directory.GetDirectories(GetPathToDecks());
    string aOriginalPath = GetPathToDeck(theDeck);
    string aNewPath = GetPathToDecks() + "/" + theNewDeckName + "_" + theDeck.itsID;
    try
    {
      Directory.Move(aOriginalPath, aNewPath);
    }
    catch (System.Exception e)
    {
      Debug.LogError("could rename file:" + aOriginalPath + " to " + aNewPath + ": " + e.ToString());
    }
  }

  private void LoadDecksFromFile()
  {
    // Rebuilds the list from scratch. Each subfolder of the decks folder is treated as a deck, and
    // a deck whose data file fails to read is logged and skipped along with its items.
    itsDecks.Clear();

    string[] aDeckNames = Directory.GetDirectories(GetPathToDecks());
    for (int i = 0; i < aDeckNames.Length; i++)
    {
      TTDeck aDeck = null;

      BinaryFormatter aFormatter = new BinaryFormatter();
      string aPath = aDeckNames[i] + "/" + "data.dat";
      try
      {
        using (FileStream aStreamDeck = File.OpenRead(aPath))
        {
          aDeck = (TTDeck)aFormatter.Deserialize(aStreamDeck);
          AddDeck(aDeck);
          // itsMyDeck is set here but still added to itsDecks as well, like any other deck.
          if (aDeck.itsID.Contains(itsMyDeckID))
          {
            itsMyDeck = aDeck;
          }
        }
      }
      catch (System.Exception e)
      {
        Debug.LogError("could not load deck from file:" + aPath + "/" + e.ToString());
      }

      if (aDeck == null)
      {
        continue;
      }

      // Each subfolder of a deck folder is read as one item, with its preview PNG decoded into a
      // clamped texture; a broken item is logged and left out without affecting the others.
      string[] aDeckItemNames = Directory.GetDirectories(aDeckNames[i]);
      for (int j = 0; j < aDeckItemNames.Length; j++)
      {
        string aDataPath = aDeckItemNames[j] + "/" + "data.dat";
        try
        {
          using (FileStream aStreamDeckItem = File.OpenRead(aDataPath))
          {
            TTDeckItem aDeckItem = (TTDeckItem)aFormatter.Deserialize(aStreamDeckItem);

            Texture2D aLoadedTex = new Texture2D(0, 0);
            aLoadedTex.LoadImage(LoadScreenshot(aDeck, aDeckItem));
            aLoadedTex.wrapMode = TextureWrapMode.Clamp;
            aDeckItem.SetTexture(aLoadedTex);
            aDeckItem.ActionDestroy += HandleDestroyDeckItem;
            aDeckItem.ActionSelect += HandleDeckItemSelect;
            aDeckItem.ActionSetMain += HandleDeckItemSetMain;

            aDeckItem.SetDeck(aDeck);
            aDeck.GetDeckItems().Add(aDeckItem);
            // Re-sorting after every insert keeps the items in order regardless of the order in
            // which the folders are listed.
            aDeck.GetDeckItems().Sort(CompareDeckItems);
          }
        }
        catch (System.Exception e)
        {
          Debug.LogError("could not load deck from file:" + aDataPath + "/" + e.ToString());
        }
      }

      // Renumbers the loaded items 1..n, which closes any gaps left by earlier deletions and
      // writes the new order back to each item file.
      RestoreOrder(aDeck);
    }
  }

  public void SaveDecksToFiles()
  {
    for (int i = 0; i < itsDecks.Count; i++)
    {
      SaveDeckData(itsDecks[i]);
    }
  }

  /// <summary>
  /// Rewrites the deck's data file; the delete before writing has the same reason as in
  /// SaveDataToFile.
  /// </summary>
  public void SaveDeckData(TTDeck theDeck)
  {
    string aPath = GetPathToDeckData(theDeck);
    BinaryFormatter aFormatter = new BinaryFormatter();

    if (File.Exists(aPath))
    {
      File.Delete(aPath);
    }

    using (FileStream aStream = File.OpenWrite(aPath))
    {
      aFormatter.Serialize(aStream, theDeck);
    }
  }

  /// <summary>
  /// The item is written into the folder of the deck it points to through GetDeck, so SetDeck must
  /// have been called first.
  /// </summary>
  public void SaveDeckItemData(TTDeckItem theDeckItem)
  {
    string aPath = GetPathToDeckItemData(theDeckItem.GetDeck(), theDeckItem);
    BinaryFormatter aFormatter = new BinaryFormatter();

    if (File.Exists(aPath))
    {
      File.Delete(aPath);
    }

    using (FileStream aStream = File.OpenWrite(aPath))
    {
      aFormatter.Serialize(aStream, theDeckItem);
    }
  }

  private void DeleteDeckFromFile(TTDeck theDeck)
  {
    string aDeckPath = GetPathToDeck(theDeck);
    try
    {
      if (Directory.Exists(aDeckPath))
      {
        // The deck folder is deleted recursively, which removes all of its item folders; a failure
        // is logged rather than thrown.
        Directory.Delete(aDeckPath, true);
      }
    }
    catch (System.Exception e)
    {
      Debug.LogError("could not delete folder: " + aDeckPath + ": " + e.ToString());
    }
  }

  /// <summary>
  /// The three files are deleted before the folder; the getters recreate the item folder when it is
  /// missing, and the recursive delete then removes it either way. The deck file is saved
  /// afterwards.
  /// </summary>
  private void DeleteDeckItemFromFile(TTDeckItem theDeckItem, TTDeck theDeck)
  {
    //delete files
    string aCommandPath = GetPathToDeckItemCommands(theDeck, theDeckItem);
    if (File.Exists(aCommandPath))
    {
      File.Delete(aCommandPath);
    }

    string aPreviewPath = GetPathToDeckItemPreview(theDeck, theDeckItem);
    if (File.Exists(aPreviewPath))
    {
      File.Delete(aPreviewPath);
    }

    string aDataPath = GetPathToDeckItemData(theDeck, theDeckItem);
    if (File.Exists(aDataPath))
    {
      File.Delete(aDataPath);
    }

    //delete folder for each item
    string aItemPath = GetPathToDeckItem(theDeck, theDeckItem);
    if (Directory.Exists(aItemPath))
    {
      Directory.Delete(aItemPath, true);
    }

    SaveDeckData(theDeck);
  }

  public void SaveScreenShot(TTDeck theDeck, TTDeckItem theDeckItem, byte[] theBytes)
  {
    string aPath = GetPathToDeckItemPreview(theDeck, theDeckItem);
    if (File.Exists(aPath))
    {
      File.Delete(aPath);
    }
    File.WriteAllBytes(aPath, theBytes);
  }

  public byte[] LoadScreenshot(TTDeck theDeck, TTDeckItem theDeckItem)
  {
    string aPath = GetPathToDeckItemPreview(theDeck, theDeckItem);
    // Throws if no preview file exists, and File.ReadAllBytes surfaces that as an exception to the
    // caller.
    byte[] aData = File.ReadAllBytes(aPath);
    return aData;
  }

  private void SaveCommands(TTDeck theDeck, TTDeckItem theDeckItem, List<TTDrawCommandBase> aListDrawCommands)
  {
    FileDataConverter aConverter = new FileDataConverter();
    // The commands are serialized to bytes first and then stored compressed; the item's data file
    // is written next to them.
    byte[] aCommands = TTDrawCommandBase.CommandsToBytes(aListDrawCommands, aConverter);

    SaveDeckItemCommands(theDeck, theDeckItem, aCommands);
    SaveDeckItemData(theDeckItem);
  }

  public void SaveDeckItemFromNetwork(string theDeckItemID, string theRootCommandID, byte[] theDataScreenshot, byte[] theDataDeckItem)
  {
    // GetSelectedDeck already falls back to itsMyDeck when nothing is selected.
    TTDeck aDeck = GetSelectedDeck();
    if (aDeck == null)
    {
      aDeck = itsMyDeck;
    }

    // The ID becomes a folder name, so it is checked before anything is written to disk.
    if (!IsDeckItemPathInsideDeck(aDeck, theDeckItemID))
    {
      Debug.LogError("invalid deck item id: " + theDeckItemID);
      return;
    }

    //to get preview path;
    TTDeckItem aNewItem = new TTDeckItem();
    aNewItem.itsID = theDeckItemID;
    aNewItem.SetDeck(aDeck);

    SaveScreenShot(aDeck, aNewItem, theDataScreenshot);
    Texture2D aLoadedTex = new Texture2D(0, 0);
    aLoadedTex.LoadImage(LoadScreenshot(aDeck, aNewItem));
    aLoadedTex.wrapMode = TextureWrapMode.Clamp;

    SaveDeckItemCommands(aDeck, aNewItem, theDataDeckItem);

    // The Guid constructor throws FormatException on a malformed string.
    Guid aRootCommandID = new Guid(theRootCommandID);
    TTDeckItem aDeckItem = AddDeckItemToSelectedDeck(theDeckItemID, aRootCommandID, aLoadedTex);
    SaveDeckItemData(aDeckItem);
  }

  /// <summary>
  /// Resolves both paths fully and accepts the ID only when the item's parent folder is exactly the
  /// deck folder. For example, "abc" resolves to &lt;deck&gt;/abc and passes, while "../x" resolves
  /// into the decks folder and "a/b" resolves one level too deep, so both fail. An empty or null ID
  /// fails at once.
  /// </summary>
  private bool IsDeckItemPathInsideDeck(TTDeck theDeck, string theDeckItemID)
  {
    if (string.IsNullOrEmpty(theDeckItemID))
    {
      return false;
    }
    string aDeckPath = Path.GetFullPath(GetPathToDeck(theDeck));
    string aItemPath = Path.GetFullPath(Path.Combine(aDeckPath, theDeckItemID));
    return string.Equals(Path.GetDirectoryName(aItemPath), aDeckPath, StringComparison.Ordinal);
  }

  public void SaveDeckItemCommands(TTDeck theDeck, TTDeckItem theDeckItem, byte[] theData)
  {
    string aPath = GetPathToDeckItemCommands(theDeck, theDeckItem);

    byte[] output = new byte[0];
    int[] used_out = new int[1];
    // used_out receives the compressed length from the library; output.Length is what gets logged
    // and written.
    bool success = brotli.compressBuffer(theData, ref output, used_out);
    if (!success)
    {
      DORRATECDebug.LogError("compression failed!", "brotli");
      // On failure nothing is written, so any earlier commands file for the item is left as it
      // was.
      return;
    }
    DORRATECDebug.LogInfo("compressed array from: " + theData.Length + " bytes to " + output.Length + " bytes", "brotli");

    File.WriteAllBytes(aPath, output);
  }

  public List<TTDrawCommandBase> LoadCommands(TTDeck theDeck, TTDeckItem theDeckItem, int theVersion)
  {
    List<TTDrawCommandBase> aDrawCommands = null;

    byte[] aData = LoadDeckItemCommands(theDeck, theDeckItem);

    FileDataConverter aConverter = new FileDataConverter(aData);
    // theVersion is the item's serializer version, which lets older saved command layouts be read.
    aDrawCommands = TTDrawCommandBase.BytesToCommands(aConverter, theVersion);

    return aDrawCommands;
  }

  public byte[] LoadDeckItemCommands(TTDeck theDeck, TTDeckItem theDeckItem)
  {
    string aPath = GetPathToDeckItemCommands(theDeck, theDeckItem);
    byte[] aData = File.ReadAllBytes(aPath);

    byte[] output = new byte[0];
    bool success = brotli.decompressBuffer(aData, ref output);
    if (success)
    {
      DORRATECDebug.LogInfo("decompressed buffer from " + aData.Length + " bytes to " + output.Length + " bytes", "brotli");
      return output;
    }

    DORRATECDebug.LogError("decompression failed! " + aData.Length, "brotli");
    // A null result tells the caller that decompression failed.
    return null;
  }

  public TTDeck CreateDeck(string theName)
  {
    TTDeck aDeck = new TTDeck();
    // New decks get a random GUID as ID and an order one above the current highest, so they sort
    // last; every deck is saved afterwards.
    aDeck.itsID = GetGUID();
    aDeck.itsName = theName;

    int aOrder = GetHighestDeckOrder();
    aDeck.SetOrder(aOrder + 1);

    AddDeck(aDeck);
    SaveDecksToFiles();
    return aDeck;
  }

  /// <summary>
  /// Starts from a copy of the layer's commands and removes the point commands past the visible
  /// count. For example, 10 point commands with 6 visible remove indices 6 to 9, so the saved item
  /// matches the rewound state.
  /// </summary>
  private List<TTDrawCommandBase> GetDrawCommandsForRewindedLayer(TTSceneGraphLayer theLayer)
  {
    List<TTDrawCommandBase> aCommandsUntilTheLayer = new List<TTDrawCommandBase>(itsDataStore.GetNodeDrawCommands(theLayer.GetID()));
    List<TTDrawCommandLineAddPoint> aPointCommands = theLayer.GetPointCommands();
    int aCommandCount = aPointCommands.Count;
    int aVisiblePointCount = theLayer.GetNumberOfVisiblePoints();
    for (int i = aVisiblePointCount; i < aCommandCount; i++)
    {
      TTDrawCommandLineAddPoint aCommand = aPointCommands[i];
      aCommandsUntilTheLayer.Remove(aCommand);
    }

    return aCommandsUntilTheLayer;
  }

  /// <summary>
  /// This is the core method in the whole deck list.
  /// It creates multiple deck items, one for every item node.
  /// It takes a snapshot and stores it to recreate it later.
  /// If a layer was rewinded, it only stores the commands until the rewinded state was reached.
  /// Also it removes alle commands that are not visible anymore.
  /// </summary>
  public string[] CreateDeckItem(TTDeck theDeck)
  {
    List<TTSceneGraphNode> rootNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();
    // An entry stays null for each node that is skipped or when theDeck is null.
    string[] resultIDs = new string[rootNodes.Count];

    for (int i = 0; i < rootNodes.Count; i++)
    {
      TTSceneGraphLayer layer = rootNodes[i] as TTSceneGraphLayer;

      // The filter below applies only to itsMyDeck; other decks accept every selected root node.
      if (theDeck == itsMyDeck)
      {
        if (layer != null && !layer.GetHasContent())
        {
          //dont add empty layers to trash
          continue;
        }

        if (rootNodes[i] is TTSceneGraphViewport)
        {
          continue;
        }
      }

      // The snapshot is refreshed first so the preview shows the node's current state.
      itsSnapshotManager.UpdateSnapshotForNode(rootNodes[i].GetID());
      Texture2D screenshot = itsSnapshotManager.GetSnapshotColorsReal(rootNodes[i].GetID());
      if (screenshot == null)
      {
        Debug.LogError("aScreenshot: is null!");
      }

      List<TTDrawCommandBase> dependentCommands = itsDataStore.GetNodeDrawCommands(rootNodes[i].GetID());
      if (layer != null)
      {
        dependentCommands = GetDrawCommandsForRewindedLayer(layer);
      }

      itsDataStore.GetLayerDrawCommandsDependencies(dependentCommands);

      TTDeck activeDeck = theDeck;
      if (activeDeck != null)
      {
        TTDeckItem aNewItem = new TTDeckItem();
        aNewItem.itsID = GetGUID();
        aNewItem.SetVersion(TTDeckItem.itsSerializerVersion);
        aNewItem.SetOrder(GetNextDeckitemOrderNumber(theDeck));
        aNewItem.itsRootCommandID = rootNodes[i].GetID();
        aNewItem.ActionDestroy += HandleDestroyDeckItem;
        aNewItem.ActionSelect += HandleDeckItemSelect;
        aNewItem.ActionSetMain += HandleDeckItemSetMain;
        aNewItem.SetTexture(screenshot);


        aNewItem.SetDeck(activeDeck);
        if (screenshot != null)
        {
          SaveScreenShot(activeDeck, aNewItem, screenshot.EncodeToPNG());
        }

        // The shown texture is decoded back from the saved PNG and replaces the snapshot texture
        // set above.
        Texture2D aLoadedTex = new Texture2D(0, 0);
        aLoadedTex.LoadImage(LoadScreenshot(activeDeck, aNewItem));
        aLoadedTex.wrapMode = TextureWrapMode.Clamp;
        aNewItem.SetTexture(aLoadedTex);

        activeDeck.GetDeckItems().Add(aNewItem);
        activeDeck.GetDeckItems().Sort(CompareDeckItems);

        //set new item as main if a new item was added to an empty deck
        if (activeDeck.GetDeckItems().Count == 1 && theDeck != itsMyDeck)
        {
          activeDeck.GetDeckItems()[0].SetMain(true);
        }

        SaveDeckData(activeDeck);

        // The same command list goes both to the data store's node-state call and into the saved
        // commands file.
        itsDataStore.StoreCurrentNodeStates(dependentCommands);
        SaveCommands(activeDeck, aNewItem, dependentCommands);

        resultIDs[i] = aNewItem.itsID;
      }
    }

    EventDecksItemsChanged?.Invoke(false);
    return resultIDs;
  }

  /// <summary>
  /// Item data isn't written here; SaveDeckItemFromNetwork saves it right after this call, and only
  /// the deck file is saved here.
  /// </summary>
  public TTDeckItem AddDeckItemToSelectedDeck(string theDeckItemID, Guid theRootCommandID, Texture2D theTexture)
  {
    TTDeckItem aNewItem = new TTDeckItem();
    aNewItem.itsID = theDeckItemID;
    aNewItem.SetTexture(theTexture);
    aNewItem.SetMain(false);
    aNewItem.itsRootCommandID = theRootCommandID;
    aNewItem.ActionDestroy += HandleDestroyDeckItem;
    aNewItem.ActionSelect += HandleDeckItemSelect;
    aNewItem.ActionSetMain += HandleDeckItemSetMain;

    TTDeck aTargetDeck = GetSelectedDeck();
    if (aTargetDeck == null)
    {
      aTargetDeck = itsMyDeck;
    }

    aNewItem.SetDeck(aTargetDeck);
    aNewItem.SetOrder(GetNextDeckitemOrderNumber(aTargetDeck));
    aTargetDeck.GetDeckItems().Add(aNewItem);
    aTargetDeck.GetDeckItems().Sort(CompareDeckItems);

    //set new item as main if a new item was added to an empty deck
    if (aTargetDeck.GetDeckItems().Count == 1 && aTargetDeck != itsMyDeck)
    {
      aTargetDeck.GetDeckItems()[0].SetMain(true);
    }
    SaveDeckData(aTargetDeck);
    EventDecksItemsChanged?.Invoke(false);

    return aNewItem;
  }

  /// <summary>
  /// Returns the highest item order plus one, or 1 for an empty deck; for example, orders 1, 3, 4
  /// give 5.
  /// </summary>
  private int GetNextDeckitemOrderNumber(TTDeck theDeck)
  {
    int aOrderNumber = 0;
    foreach (TTDeckItem aItem in theDeck.GetDeckItems())
    {
      if (aItem.GetOrder() > aOrderNumber)
      {
        aOrderNumber = aItem.GetOrder();
      }
    }
    return aOrderNumber + 1;
  }

  private void HandleDeckDestroy(TTDeck theDeck)
  {
    DestroyDeck(theDeck);
  }

  private void HandleDestroyDeckItem(TTDeckItem theDeckItem)
  {
    DestroyDeckItem(theDeckItem, theDeckItem.GetDeck());
  }

  /// <summary>
  /// Deselects every other deck, including itsMyDeck, then saves the chosen ID as the last opened
  /// deck.
  /// </summary>
  private void HandleDeckSelect(TTDeck theDeck)
  {
    foreach (TTDeck aDeck in itsDecks)
    {
      if (theDeck != aDeck)
      {
        aDeck.SetDeselected();
      }
    }


    if (theDeck != itsMyDeck)
    {
      itsMyDeck.SetDeselected();
    }

    SetLastSelectedDeckID(theDeck.itsID);
    EventDeckSelectionChanged?.Invoke();
  }

  /// <summary>
  /// Writes the save file at once, which requires Start to have created itsSaveData.
  /// </summary>
  public void SetLastSelectedDeckID(string theLastSelectedDeckID)
  {
    itsSaveData.SetLastOpenedDeckID(theLastSelectedDeckID);
    SaveDataToFile();
  }

  /// <summary>
  /// Returns an empty string before any save data exists.
  /// </summary>
  public string GetLastOpenedDeckID()
  {
    if (itsSaveData == null)
    {
      return string.Empty;
    }

    return itsSaveData.GetLastOpenedDeckID();
  }

  /// <summary>
  /// Returns the first deck whose name matches, or logs an error and returns null.
  /// </summary>
  public TTDeck GetDeckWithName(string theName)
  {
    foreach (TTDeck aDeck in itsDecks)
    {
      if (aDeck.itsName == theName)
      {
        return aDeck;
      }
    }
    Debug.LogError("No Deck with id: " + theName + " found!");
    return null;
  }

  public TTDeck GetDeckWithID(string theID)
  {
    // itsMyDeck is checked first, so it is found even if it isn't in itsDecks.
    if (itsMyDeck.itsID == theID)
    {
      return itsMyDeck;
    }

    foreach (TTDeck aDeck in itsDecks)
    {
      if (aDeck.itsID == theID)
      {
        return aDeck;
      }
    }
    Debug.LogError("No Deck with id: " + theID + " found!");
    return null;
  }

  /// <summary>
  /// Clears the main flag on every other item of the currently selected deck, then saves all decks.
  /// The item that raised the action is expected to have set itself as main.
  /// </summary>
  private void HandleDeckItemSetMain(TTDeckItem theDeckItem)
  {
    List<TTDeckItem> aItems = GetSelectedDeck().GetDeckItems();
    foreach (TTDeckItem aItem in aItems)
    {
      if (aItem != theDeckItem)
      {
        aItem.SetMain(false);
      }
    }

    EventDecksItemsChanged?.Invoke(false);
    SaveDecksToFiles();
  }

  private void HandleDeckItemSelect(TTDeckItem theDeckItem, Vector2 theWorldPosition, TTDataStore.eLoadType theLoadType)
  {
    // Items saved by a newer serializer version are refused with a message and nothing is loaded.
    if (theDeckItem.GetVersion() > TTDeckItem.itsSerializerVersion)
    {
      TTGuiMessageSystem aMessageSystem = DORRATECAccessor.GetObject<TTGuiMessageSystem>();
      TTGuiMessage aMessageItemFromDeck = new TTGuiMessage();
      aMessageItemFromDeck.itsShowBigTexture = false;
      aMessageItemFromDeck.itsTexture = itsSpriteManager.GetSpriteMessage().texture;
      aMessageItemFromDeck.itsMessage = "Cannot load deck item cause it was created with a newer tagtool version.";
      aMessageSystem.AddMessage(aMessageItemFromDeck, false);
      return;
    }

    List<TTDrawCommandBase> aDrawCommands = LoadCommands(theDeckItem.GetDeck(), theDeckItem, theDeckItem.GetVersion());
    if (aDrawCommands != null)
    {
      EventLoadCommands?.Invoke(theDeckItem.itsRootCommandID, aDrawCommands, theWorldPosition, theLoadType);
    }
  }

  /// <summary>
  /// Returns the first selected deck in order, or itsMyDeck when none is selected.
  /// </summary>
  public TTDeck GetSelectedDeck()
  {
    foreach (TTDeck aDeck in itsDecks)
    {
      if (aDeck.GetSelected())
      {
        return aDeck;
      }
    }

    return itsMyDeck;
  }

  private void DestroyDeck(TTDeck theDeck)
  {
    List<TTDeckItem> aDeckItemList = theDeck.GetDeckItems();
    // Iterates over a copy because DestroyDeckItem removes each item from the live list.
    foreach (TTDeckItem aItem in aDeckItemList.ToArray())
    {
      DestroyDeckItem(aItem, theDeck);
    }

    // The selection moves to another deck before the folder is deleted from disk.
    RemoveDeck(theDeck);
    DeleteDeckFromFile(theDeck);
  }

  /// <summary>
  /// Assigns orders 1..n in the current list order and saves every item's data file.
  /// </summary>
  private void RestoreOrder(TTDeck theDeck)
  {
    int aOrder = 1;
    foreach (TTDeckItem aDeckItem in theDeck.GetDeckItems())
    {
      aDeckItem.SetOrder(aOrder);
      SaveDeckItemData(aDeckItem);
      aOrder++;
    }
  }

  private void DestroyDeckItem(TTDeckItem theDeckItem, TTDeck theDeck)
  {
    // Passes true so that no new main item is chosen while the item is destroyed.
    RemoveDeckItem(theDeckItem, theDeck, true);
    RestoreOrder(theDeck);
    DeleteDeckItemFromFile(theDeckItem, theDeck);
  }

  /// <summary>
  /// Trims the trash to 29 items by removing from the front, the lowest orders and so the oldest
  /// items, and deleting their files. For example, 32 items lose 3. It runs before a new item is
  /// added, so the trash then holds at most 30.
  /// </summary>
  private void AdaptTrashSize()
  {
    List<TTDeckItem> aDeckItems = itsMyDeck.GetDeckItems();
    int aCountDeckItems = aDeckItems.Count;
    int aItemsToBeDeleted = aCountDeckItems - 29;
    if (aItemsToBeDeleted > 0)
    {
      for (int i = 0; i < aItemsToBeDeleted; i++)
      {
        TTDeckItem aDeckItem = aDeckItems[0];
        aDeckItems.Remove(aDeckItem);
        DeleteDeckItemFromFile(aDeckItem, itsMyDeck);
      }
    }
  }

  private void MoveDeckItemToTrash(TTDeckItem theDeckItem, TTDeck theDeck)
  {
    RemoveDeckItem(theDeckItem, theDeck, false);
    AdaptTrashSize();

    List<TTDeckItem> aTrashItems = itsMyDeck.GetDeckItems();
    int orderNumber = 0;
    // An empty trash starts at order 0; otherwise the item goes after the highest existing order,
    // so it sorts last.
    if (aTrashItems.Count == 0)
    {
      orderNumber = 0;
    }
    else
    {
      orderNumber = GetHighestTrashOrder() + 1;
    }

    theDeckItem.SetOrder(orderNumber);
    itsMyDeck.GetDeckItems().Add(theDeckItem);
    itsMyDeck.GetDeckItems().Sort(CompareDeckItems);

    // Both decks are saved because the item left one deck and joined the other.
    SaveDeckData(theDeck);
    SaveDeckData(itsMyDeck);
  }

  private string GetGUID()
  {
    return System.Guid.NewGuid().ToString();
  }

  /// <summary>
  /// Copies recursively; because CopyTo is called with overwrite false, an existing target file
  /// throws, and MovePreinstalledDecksToCorrectLocation catches that per folder.
  /// </summary>
  private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
  {
    // Get the subdirectories for the specified directory.
    DirectoryInfo dir = new DirectoryInfo(sourceDirName);

    if (!dir.Exists)
    {
      throw new DirectoryNotFoundException(
          "Source directory does not exist or could not be found: "
          + sourceDirName);
    }

    DirectoryInfo[] dirs = dir.GetDirectories();
    // If the destination directory doesn't exist, create it.
    if (!Directory.Exists(destDirName))
    {
      Directory.CreateDirectory(destDirName);
    }

    // Get the files in the directory and copy them to the new location.
    FileInfo[] files = dir.GetFiles();
    foreach (FileInfo file in files)
    {
      String temppath = Path.Combine(destDirName, file.Name);
      // Throws IOException if the file already exists in the target folder.
      file.CopyTo(temppath, false);
    }

    // If copying subdirectories, copy them and their contents to new location.
    if (copySubDirs)
    {
      foreach (DirectoryInfo subdir in dirs)
      {
        String temppath = Path.Combine(destDirName, subdir.Name);
        DirectoryCopy(subdir.FullName, temppath, copySubDirs);
      }
    }
  }
}

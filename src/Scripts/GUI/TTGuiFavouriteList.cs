/*
 * Builds a vertical column of favourite controls, one for each favourite node found under the
 * currently selected root nodes. The column is padded with empty slots up to eight rows. The whole
 * column is rebuilt on every scene-graph selection change. Controls repaint when the favourite
 * selection changes, and a finished snapshot swaps in a new icon. Rows are stacked by the running
 * offset itsInset, which finally sets this control's own height.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TTGuiFavouriteList : TTGuiControl
{
	/// <summary>
	/// Gap added after every row, favourite or slot, including the last one.
	/// </summary>
	public int itsSpacing = 10;
	public TTGuiFavouriteControl itsFavouriteControlTemplate;
	public GameObject itsSlotTemplate;

	TTSnapshotManager itsSnapshotManager;

	private TTDataStore itsDataStore;
	private TTSceneGraph itsSceneGraph;

	private float itsInset;

	public TTGuiButton itsButtonSelect;

	/// <summary>
	/// Keyed by node id so that snapshot events can find the matching control.
	/// </summary>
	private Dictionary<Guid, TTGuiFavouriteControl> itsFavouriteControls = new Dictionary<Guid, TTGuiFavouriteControl>();
	private List<GameObject> itsSlots = new List<GameObject>();

	private TTData itsData;


	/// <summary>
	/// Subscriptions only; the column stays empty until the first selection change calls
	/// UpdateButtons.
	/// </summary>
	public void Start()
	{
		itsSnapshotManager = DORRATECAccessor.GetObject<TTSnapshotManager>();
		itsSnapshotManager.EventSnapshotFinished += this.HandleEventSnapshotFinished;
		itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
		itsDataStore = DORRATECAccessor.GetObject<TTDataStore>();
        itsSceneGraph.EventSelectionChanged += this.HandleEventSelectionChanged;
		itsSceneGraph.EventFavouriteSelectionChanged += this.HandleEventFavouriteSelectionChanged;
		itsData = DORRATECAccessor.GetObject<TTData>();
		itsData.EventRecordingAnimationStatusChanged  += this.HandleEventRecordingAnimationStatusChanged;
	}

	public Dictionary<Guid, TTGuiFavouriteControl> GetControls()
	{
		return (this.itsFavouriteControls);
	}

	private void ClearFavouriteControls()
	{
		foreach (TTGuiFavouriteControl aGuiFavouriteControl in this.itsFavouriteControls.Values)
		{
			// Destroy the favourite control
			GameObject.Destroy(aGuiFavouriteControl.gameObject);
		}

		this.itsFavouriteControls.Clear();

		foreach(GameObject aSlot in this.itsSlots)
		{
			GameObject.Destroy(aSlot);
		}

		this.itsSlots.Clear();
	}

	/// <summary>
	/// Returns early if Start has not yet run. Old buttons are removed from the select button's
	/// not-to-lock list before their controls are destroyed.
	/// </summary>
	private void UpdateButtons()
	{
		if(itsDataStore==null)
		{
			return;
		}

		foreach(TTGuiFavouriteControl aControl in itsFavouriteControls.Values)
		{
			itsButtonSelect.RemoveButtonNotToLock(aControl.GetButton());
		}

		ClearFavouriteControls();

		List<TTSceneGraphNode> aSelectedRootNodes = this.itsSceneGraph.GetSceneGraphRootNodesSelected();
		// Restarts the layout from the top, because every control and slot is created again below.
		this.itsInset = 0;


		// Look in the tree for favoured nodes this recursivly
		foreach (TTSceneGraphNode aTTSceneGraphNode in aSelectedRootNodes)
		{
			List<TTSceneGraphNode> itsListOfFavourites = new List<TTSceneGraphNode>();
			GetFavouritesInTree(aTTSceneGraphNode, itsListOfFavourites);


			// The Gestures are handled by the gesture UI
			if(itsListOfFavourites.Contains(aTTSceneGraphNode))
			{
				itsListOfFavourites.Remove(aTTSceneGraphNode);
			}

			foreach (TTSceneGraphNode aFavouriteNode in itsListOfFavourites)
			{
				// Create the control for the object
				this.CreateFavouriteNode(aFavouriteNode);
			}
		}

		foreach(TTGuiFavouriteControl aControl in itsFavouriteControls.Values)
		{
			itsButtonSelect.AddControlNotToLock(aControl.GetButton());
		}		
		
		// Example: 3 favourites give 5 slots. With 8 or more favourites the result is zero or
		// negative and the loop adds no slots.
		int aCalculateSlots = 8-itsFavouriteControls.Count;
		
		// Needed to mantain workspace size
		for(int i = 0;i< aCalculateSlots;i++)
		{
			CreateAnimationSlot();
		}

		// Called after the rebuild so the blink markers on the new controls and slots are hidden
		// when no recording is running.
		HandleEventRecordingAnimationStatusChanged();

		// Example: 8 rows of height 80 with spacing 10 give 720, trailing gap included.
		itsRectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, itsInset);
	}

	/// <summary>
	/// Depth-first walk that adds the node before its children, so favourites are listed parent
	/// first and in child order.
	/// </summary>
	private void GetFavouritesInTree(TTSceneGraphNode theNode, List<TTSceneGraphNode> theFavouriteNodeList)
	{
		TTSceneGraphNode aNode = theNode as TTSceneGraphNode;
		if (aNode != null)
		{
			if (aNode.GetIsFavourite() == true)
			{
				theFavouriteNodeList.Add(aNode);
			}

			if (aNode.GetChildNodes().Count != 0)
			{
				foreach (TTSceneGraphNode aTTSceneGraphNode in aNode.GetChildNodes())
				{
					GetFavouritesInTree(aTTSceneGraphNode, theFavouriteNodeList);
				}
			}
		}
	}

	private void CreateFavouriteNode(TTSceneGraphNode theFavouriteNode)
	{
		int aCounter=0;
		TTGuiFavouriteControl aGuiFavouriteControl = GameObject.Instantiate(this.itsFavouriteControlTemplate);
		aGuiFavouriteControl.StartInternal();
		
		aGuiFavouriteControl.gameObject.SetActive(true);
		
		aGuiFavouriteControl.transform.SetParent(this.transform);
		
		aGuiFavouriteControl.transform.localPosition = Vector2.zero;

		RectTransform aRectTransform = aGuiFavouriteControl.GetRectTransform();
		// Placed at the current offset from the top and at the left edge; the offset then grows by
		// the row height plus spacing.
		aRectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, itsInset, aRectTransform.rect.height);
		aRectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, aRectTransform.rect.width);
		itsInset += aRectTransform.rect.height + itsSpacing;
		// Invert if left handed
		if (TTGlobals.GetSettingLeftHanded())
		{
			// A negative x scale mirrors the control horizontally in left-handed mode.
			aGuiFavouriteControl.transform.localScale = new Vector3(-1, 1, 1);
		}
		else
		{
			aGuiFavouriteControl.transform.localScale = new Vector3(1, 1, 1);
		}

		DORRATECUtility.SetLPZ(aGuiFavouriteControl.transform, 0);

		// The first icon is the real-color snapshot; HandleEventSnapshotFinished later replaces it
		// with the grayscale one.
		Texture2D aTexture = itsSnapshotManager.GetSnapshotColorsReal(theFavouriteNode.GetID());
		aCounter++;
		aGuiFavouriteControl.Init(aTexture, theFavouriteNode, "favourite" + aCounter);
		
		
		// Dictionary.Add throws if a control with the same node id already exists.
		itsFavouriteControls.Add(theFavouriteNode.GetID(), aGuiFavouriteControl);
	}

	/// <summary>
	/// Same vertical stacking as the favourite rows, but without a left inset or left-handed
	/// mirroring.
	/// </summary>
	private void CreateAnimationSlot()
	{
		GameObject aSlotObject = GameObject.Instantiate(this.itsSlotTemplate);
		aSlotObject.SetActive(true);

		aSlotObject.transform.SetParent(this.transform);
		aSlotObject.transform.localPosition = Vector2.zero;
		RectTransform aRectTransform = aSlotObject.GetComponent<RectTransform>();
		aRectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, itsInset, aRectTransform.rect.height);
		itsInset += aRectTransform.rect.height+itsSpacing;
		aSlotObject.transform.localScale = Vector3.one;
		DORRATECUtility.SetLPZ(aSlotObject.transform, 0);

		this.itsSlots.Add(aSlotObject);
	}

	private void HandleEventSelectionChanged(int theCount)
	{
		UpdateButtons();
	}

	private void HandleEventFavouriteSelectionChanged()
	{
		foreach (TTGuiFavouriteControl aGuiFavouriteControl in this.itsFavouriteControls.Values)
		{
			aGuiFavouriteControl.UpdateGraphicsRepresentation();
		}

	}

	private void HandleEventSnapshotFinished(Texture2D theSnapshotColorsReal, Texture2D theSnapshotColorsGrayscale, Guid theNodeID)
	{
		// Snapshots for nodes that have no control in the current column are ignored.
		if (this.itsFavouriteControls.ContainsKey(theNodeID))
		{
			TTGuiFavouriteControl aGuiFavouriteControl = this.itsFavouriteControls[theNodeID];
			aGuiFavouriteControl.SetTitleImage(theSnapshotColorsGrayscale);
		}
	}

	/// <summary>
	/// Starts from the number of selected roots and subtracts one for each empty root and one for
	/// each root with animations, so a root that is both counts twice. Example: 3 roots, one empty
	/// and another animated, give 1.
	/// </summary>
	private int CalculateNumberOfSlots()
	{
		int aCalculation = this.itsSceneGraph.GetSceneGraphRootNodesSelected().Count;
		int aCalculationWithReductions = aCalculation;

		foreach (TTSceneGraphNode aRootNode in this.itsSceneGraph.GetSceneGraphRootNodesSelected())
		{

			if(aRootNode is TTSceneGraphEmpty)
			{
				aCalculationWithReductions--;
			}

			TTSceneGraphAnimations aNodeAnimations = aRootNode.GetNodeAnimations();

			// Has Animations
			if (aNodeAnimations.GetAnimations().Count != 0)
			{
				aCalculationWithReductions--;
			}
		}

		return aCalculationWithReductions;
	}


	private void HandleEventRecordingAnimationStatusChanged() {
		// Acts only when no recording is running; any other status leaves the blink markers as
		// they are. The search includes inactive children.
		if(itsData.GetRecordingAnimationStatus()== TTData.eRecordingAnimationStatus.eNone) {

			for(int i = 0; i < itsSlots.Count; i ++) {
				itsSlots[i].GetComponentInChildren<TTGuiBlink>(true).gameObject.SetActive(false);
			}

			foreach(TTGuiFavouriteControl aGuiFavouriteControl in this.itsFavouriteControls.Values) {
				aGuiFavouriteControl.GetComponentInChildren<TTGuiBlink>(true).gameObject.SetActive(false);
			}
			
		}
	}
}

/*
 * Shows one favourite scene-graph node as a button with a snapshot icon and one dot per animation
 * of the node. The selection state is kept in the scene graph, not in this control: a tap flips it
 * there, and UpdateGraphicsRepresentation repaints the dots, the selection frame and the button
 * toggle from it. StartInternal must run before Init, because Init's repaint reads the scene
 * graph.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TTGuiFavouriteControl : TTGuiControl
{
	public VerticalLayoutGroup itsSubAnimationsLayoutGroup;

	public Image itsSubAnimationDot;

	public Image itsBackgroundImage;

	public RawImage itsIconImage;

	public Image itsImageSelection;

	public Sprite itsSpriteLonely;

	private List<Image> itsSubAnimations = new List<Image>();
	private TTSceneGraphNode itsFavouriteNode;
	public TTGuiButtonLongEvent itsButton;
	TTSceneGraph itsSceneGraph;
	TTData itsData;
	

	public TTGuiButton GetButton()
	{
		return (itsButton);
	}

	public override void StartInternal()
	{
		base.StartInternal();
		itsSceneGraph = DORRATECAccessor.GetObject<TTSceneGraph>();
		itsData = DORRATECAccessor.GetObject<TTData>();
		itsButton.SetImageTexture(itsSpriteLonely);
	}

	/// <summary>
	/// Creates one copy of the dot template per animation under the template's parent. Each copy is
	/// moved to the first sibling position, so the dots end up in reverse animation order. Dots
	/// from earlier calls are not removed.
	/// </summary>
	public void Init(Texture2D theTitleImage, TTSceneGraphNode theFavoriteNode, string theName)
	{
		this.itsFavouriteNode = theFavoriteNode;
		this.SetTitleImage(theTitleImage);

		TTSceneGraphAnimations aNodeAnimations = theFavoriteNode.GetNodeAnimations();

		Transform aLayoutTransform = this.itsSubAnimationDot.transform.parent;

		foreach (TTSceneGraphAnimation aAnimation in aNodeAnimations.GetAnimations())
		{
			Image aSubAnimation = GameObject.Instantiate(this.itsSubAnimationDot);
			aSubAnimation.gameObject.SetActive(true);

			aSubAnimation.transform.SetParent(aLayoutTransform);
			aSubAnimation.transform.localPosition = Vector2.zero;
			aSubAnimation.transform.localScale = Vector2.one;
			aSubAnimation.transform.SetAsFirstSibling();
			
			this.itsSubAnimations.Add(aSubAnimation);
		}

		UpdateGraphicsRepresentation();

	}

	public void SetTitleImage(Texture2D theTitleImage)
	{
		this.itsIconImage.texture = theTitleImage;
	}

	/// <summary>
	/// Reads the current state before any clearing. Outside select mode all favourites are cleared
	/// first, so a tap leaves at most this one selected.
	/// </summary>
	public void HandleEventButtonTap(object theObject, PointerEventData theData)
	{
		bool aIsSelect = itsSceneGraph.GetIsFavouriteSelected(this.itsFavouriteNode);

		// If not select activ deselect all
		if(!itsData.GetSelectActive())
		{
			itsSceneGraph.ClearFavouritesSelected();
		}
		
		Select(!aIsSelect);
	}

	/// <summary>
	/// Stores the state in the scene graph and then raises the favourite selection event that other
	/// controls repaint on.
	/// </summary>
	public void Select( bool theSelect)
	{
		itsSceneGraph.SetFavouriteSelected(this.itsFavouriteNode, theSelect);
		itsSceneGraph.FavouriteSelectionChanged();
	}

	/// <summary>
	/// Uses the selected or available color for every animation dot and for the selection frame,
	/// and mirrors the state on the button toggle.
	/// </summary>
	public void UpdateGraphicsRepresentation()
	{
		bool aSelected = itsSceneGraph.GetIsFavouriteSelected(this.itsFavouriteNode);
		foreach(Image aSubAnimation in this.itsSubAnimations)
		{
			// Toggle if selected
			if (aSelected)
			{
				aSubAnimation.color = TTSceneGraphColorManager.itsColorSelectedFavourite;
			}
			else
			{
				aSubAnimation.color = TTSceneGraphColorManager.itsColorAvailable;
			}
		}

		if (aSelected)
		{
			this.itsImageSelection.color = TTSceneGraphColorManager.itsColorSelectedFavourite;
		}
		else
		{
			this.itsImageSelection.color = TTSceneGraphColorManager.itsColorAvailable;
		}

		itsButton.SetToggled(aSelected);
	}
}

// Stand-in for the ScrollSnapRect asset: a paged ScrollRect (one page per child of its content) that snaps to
// the nearest page after a drag, with next/previous buttons and page selection icons.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollSnapRect : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
{
	public int startingPage = 0;
	public float fastSwipeThresholdTime = 0.3f;
	public int fastSwipeThresholdDistance = 100;
	public float decelerationRate = 10f;
	public GameObject prevButton;
	public GameObject nextButton;
	public Sprite unselectedPage;
	public Sprite selectedPage;
	public Transform pageSelectionIcons;

	private ScrollRect itsScrollRect;
	private RectTransform itsContainer;
	private bool itsHorizontal = true;
	private int itsPageCount;
	private int itsCurrentPage;
	private bool itsLerp;
	private Vector2 itsLerpTo;
	private readonly List<Vector2> itsPagePositions = new List<Vector2>();
	private bool itsDragging;
	private float itsTimeStamp;
	private Vector2 itsStartPosition;
	private int itsPreviousPageSelectionIndex = -1;
	private readonly List<Image> itsPageSelectionImages = new List<Image>();

	void Start()
	{
		Init();
		SetPage(startingPage);
		SetPageSelection(startingPage);

		if (nextButton != null && nextButton.GetComponent<Button>() != null)
		{
			nextButton.GetComponent<Button>().onClick.AddListener(() => { NextScreen(); });
		}
		if (prevButton != null && prevButton.GetComponent<Button>() != null)
		{
			prevButton.GetComponent<Button>().onClick.AddListener(() => { PreviousScreen(); });
		}
	}

	private void Init()
	{
		if (itsScrollRect != null)
		{
			return;
		}
		itsScrollRect = GetComponent<ScrollRect>();
		if (itsScrollRect == null)
		{
			return;
		}
		itsContainer = itsScrollRect.content;
		itsHorizontal = itsScrollRect.horizontal || !itsScrollRect.vertical;
		itsPageCount = itsContainer != null ? itsContainer.childCount : 0;
		SetPagePositions();

		itsPageSelectionImages.Clear();
		if (pageSelectionIcons != null)
		{
			for (int i = 0; i < pageSelectionIcons.childCount; i++)
			{
				itsPageSelectionImages.Add(pageSelectionIcons.GetChild(i).GetComponent<Image>());
			}
		}
	}

	// Page i sits one page size (this rect's width or height) further along the content.
	private void SetPagePositions()
	{
		itsPagePositions.Clear();
		RectTransform aRectTransform = GetComponent<RectTransform>();
		float aPageSize = aRectTransform == null ? 0f : itsHorizontal ? aRectTransform.rect.width : aRectTransform.rect.height;
		Vector2 aStart = itsContainer != null ? itsContainer.anchoredPosition : Vector2.zero;
		if (itsHorizontal)
		{
			aStart.x = 0f;
		}
		else
		{
			aStart.y = 0f;
		}
		for (int i = 0; i < itsPageCount; i++)
		{
			itsPagePositions.Add(itsHorizontal ? new Vector2(-i * aPageSize, aStart.y) : new Vector2(aStart.x, i * aPageSize));
		}
	}

	void Update()
	{
		if (!itsLerp || itsContainer == null)
		{
			return;
		}
		float aDecelerate = Mathf.Min(decelerationRate * Time.deltaTime, 1f);
		itsContainer.anchoredPosition = Vector2.Lerp(itsContainer.anchoredPosition, itsLerpTo, aDecelerate);
		if (Vector2.Distance(itsContainer.anchoredPosition, itsLerpTo) < 0.25f)
		{
			itsContainer.anchoredPosition = itsLerpTo;
			itsLerp = false;
			itsScrollRect.velocity = Vector2.zero;
		}
	}

	public void SetPage(int aPageIndex)
	{
		Init();
		if (itsPageCount == 0)
		{
			return;
		}
		aPageIndex = Mathf.Clamp(aPageIndex, 0, itsPageCount - 1);
		itsLerp = false;
		itsContainer.anchoredPosition = itsPagePositions[aPageIndex];
		itsCurrentPage = aPageIndex;
	}

	private void LerpToPage(int aPageIndex)
	{
		Init();
		if (itsPageCount == 0)
		{
			return;
		}
		aPageIndex = Mathf.Clamp(aPageIndex, 0, itsPageCount - 1);
		itsLerpTo = itsPagePositions[aPageIndex];
		itsLerp = true;
		itsCurrentPage = aPageIndex;
	}

	public void SetPageSelection(int aPageIndex)
	{
		Init();
		if (itsPreviousPageSelectionIndex == aPageIndex)
		{
			return;
		}
		if (itsPreviousPageSelectionIndex >= 0 && itsPreviousPageSelectionIndex < itsPageSelectionImages.Count && itsPageSelectionImages[itsPreviousPageSelectionIndex] != null)
		{
			itsPageSelectionImages[itsPreviousPageSelectionIndex].sprite = unselectedPage;
		}
		if (aPageIndex >= 0 && aPageIndex < itsPageSelectionImages.Count && itsPageSelectionImages[aPageIndex] != null)
		{
			itsPageSelectionImages[aPageIndex].sprite = selectedPage;
		}
		itsPreviousPageSelectionIndex = aPageIndex;
	}

	public void NextScreen()
	{
		LerpToPage(itsCurrentPage + 1);
		SetPageSelection(itsCurrentPage);
	}

	public void PreviousScreen()
	{
		LerpToPage(itsCurrentPage - 1);
		SetPageSelection(itsCurrentPage);
	}

	public int GetNearestPage()
	{
		Init();
		if (itsPageCount == 0)
		{
			return 0;
		}
		Vector2 aPosition = itsContainer.anchoredPosition;
		int aNearest = itsCurrentPage;
		float aDistance = float.MaxValue;
		for (int i = 0; i < itsPagePositions.Count; i++)
		{
			float aTest = Vector2.SqrMagnitude(aPosition - itsPagePositions[i]);
			if (aTest < aDistance)
			{
				aDistance = aTest;
				aNearest = i;
			}
		}
		return aNearest;
	}

	public void OnBeginDrag(PointerEventData aEventData)
	{
		Init();
		itsLerp = false;
		itsDragging = false;
	}

	public void OnEndDrag(PointerEventData aEventData)
	{
		if (itsContainer == null)
		{
			return;
		}
		float aDifference = itsHorizontal ? itsStartPosition.x - itsContainer.anchoredPosition.x : itsStartPosition.y - itsContainer.anchoredPosition.y;
		if (Time.time - itsTimeStamp < fastSwipeThresholdTime && Mathf.Abs(aDifference) > fastSwipeThresholdDistance && Mathf.Abs(aDifference) < GetPageSize())
		{
			if ((aDifference > 0) == itsHorizontal)
			{
				NextScreen();
			}
			else
			{
				PreviousScreen();
			}
		}
		else
		{
			LerpToPage(GetNearestPage());
			SetPageSelection(itsCurrentPage);
		}
		itsDragging = false;
	}

	public void OnDrag(PointerEventData aEventData)
	{
		if (itsContainer == null)
		{
			return;
		}
		if (!itsDragging)
		{
			itsDragging = true;
			itsTimeStamp = Time.time;
			itsStartPosition = itsContainer.anchoredPosition;
		}
		else
		{
			SetPageSelection(GetNearestPage());
		}
	}

	private float GetPageSize()
	{
		RectTransform aRectTransform = GetComponent<RectTransform>();
		return aRectTransform == null ? 0f : itsHorizontal ? aRectTransform.rect.width : aRectTransform.rect.height;
	}
}

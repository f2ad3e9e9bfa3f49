// Stand-in for the ScrollSnapRect asset: a paged ScrollRect (one page per child of its content) that sets its page
// and finds the nearest one; the page selection icons are not held, so SetPageSelection does nothing.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScrollSnapRect : MonoBehaviour
{
	private ScrollRect itsScrollRect;
	private RectTransform itsContainer;
	private bool itsHorizontal = true;
	private int itsPageCount;
	private readonly List<Vector2> itsPagePositions = new List<Vector2>();

	void Start()
	{
		SetPage(0);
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

	public void SetPage(int aPageIndex)
	{
		Init();
		if (itsPageCount == 0)
		{
			return;
		}
		aPageIndex = Mathf.Clamp(aPageIndex, 0, itsPageCount - 1);
		itsContainer.anchoredPosition = itsPagePositions[aPageIndex];
	}

	public void SetPageSelection(int aPageIndex)
	{
	}

	public int GetNearestPage()
	{
		Init();
		if (itsPageCount == 0)
		{
			return 0;
		}
		Vector2 aPosition = itsContainer.anchoredPosition;
		int aNearest = 0;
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
}

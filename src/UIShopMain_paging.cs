using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Page dots under a paged scroll view (shop, main menu, gifts, trophies). SetPaging binds the
/// scroll view and the page count; Update lights the dot of the page in view while
/// is_update_page is set, otherwise the owner calls ShowPage itself.
/// </summary>
public class UIShopMain_paging : MonoBehaviour
{
	public GameObject dot_prefab;

	public UIGrid grid;

	public Color color_active = Color.white;

	public Color color_inactive = Color.gray;

	/// <summary>
	/// Shows the dots even for a single page.
	/// </summary>
	[HideInInspector]
	public bool show_always = false;

	[HideInInspector]
	public bool is_update_page = true;

	/// <summary>
	/// Scroll position seen last, along the scroll's axis. An owner that shifts the content
	/// itself moves this by the same amount so that the shift is not read as a page change.
	/// </summary>
	[HideInInspector]
	public float Scroll_last_pos;

	private UIScrollView scroll;

	private UIPanel scroll_panel;

	private int pages_count;

	private List<GameObject> dots = new List<GameObject>();

	/// <summary>
	/// Zero or one page hides the dots unless show_always is set.
	/// </summary>
	public void SetPaging(UIScrollView scroll_view, int pages)
	{
		scroll = scroll_view;
		scroll_panel = scroll_view.GetComponent<UIPanel>();
		pages_count = pages;

		while (dots.Count < pages)
		{
			GameObject dot = NGUITools.AddChild(grid.gameObject, dot_prefab);
			dots.Add(dot);
		}
		for (int i = 0; i < dots.Count; i++)
		{
			dots[i].SetActive(i < pages);
		}
		grid.Reposition();

		Scroll_last_pos = ScrollPosition();
		ShowPage(PageAt(Scroll_last_pos));

		bool is_visible = show_always || pages > 1;
		if (gameObject.activeSelf != is_visible)
		{
			gameObject.SetActive(is_visible);
		}
	}

	public void ShowPage(int page)
	{
		for (int i = 0; i < pages_count && i < dots.Count; i++)
		{
			dots[i].GetComponent<UIWidget>().color = i == page ? color_active : color_inactive;
		}
	}

	private void Update()
	{
		if (scroll == null || pages_count < 1)
		{
			return;
		}
		float pos = ScrollPosition();
		if (pos == Scroll_last_pos)
		{
			return;
		}
		Scroll_last_pos = pos;
		if (is_update_page)
		{
			ShowPage(PageAt(pos));
		}
	}

	/// <summary>
	/// How far the view has moved from the start: right for a horizontal scroll, down for a
	/// vertical one.
	/// </summary>
	private float ScrollPosition()
	{
		if (scroll.movement == UIScrollView.Movement.Vertical)
		{
			return -scroll_panel.clipOffset.y;
		}
		return scroll_panel.clipOffset.x;
	}

	/// <summary>
	/// One page is one view wide (or high), and the nearest page wins. Example: a view 600 wide
	/// moved by 950 gives round(1.58) = index 2, clamped to the page count.
	/// </summary>
	private int PageAt(float pos)
	{
		Vector2 view = scroll_panel.GetViewSize();
		float size = scroll.movement == UIScrollView.Movement.Vertical ? view.y : view.x;
		if (size <= 0f || pages_count < 1)
		{
			return 0;
		}
		return Mathf.Clamp(Mathf.RoundToInt(pos / size), 0, pages_count - 1);
	}
}

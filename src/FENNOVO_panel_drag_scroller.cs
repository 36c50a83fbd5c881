using UnityEngine;

/// <summary>
/// Vertical dragging for the UIScrollView on its object. A drag moves the content; on release the
/// content is pulled back so that it, with Add_space_up above and Add_space_down below, covers
/// the panel's view. Content shorter than the view goes back to the top.
/// </summary>
public class FENNOVO_panel_drag_scroller : MonoBehaviour
{
	public float Add_space_up;
	public float Add_space_down;

	UIScrollView scroll;

	UIScrollView Scroll
	{
		get
		{
			if (scroll == null)
			{
				scroll = GetComponent<UIScrollView>();
			}
			return scroll;
		}
	}

	void OnDrag(Vector2 delta)
	{
		if (Scroll != null && Scroll.enabled)
		{
			Scroll.MoveRelative(Vector3.up * delta.y);
		}
	}

	void OnPress(bool pressed)
	{
		if (!pressed)
		{
			RestrictWithinBounds();
		}
	}

	void RestrictWithinBounds()
	{
		UIPanel panel = GetComponent<UIPanel>();
		if (Scroll == null || panel == null)
		{
			return;
		}
		Bounds b = Scroll.bounds;
		float contentTop = b.max.y + Add_space_up;
		float contentBottom = b.min.y - Add_space_down;
		// The view in the panel's space: the clip region moved by the clip offset.
		float viewHeight = panel.GetViewSize().y;
		float viewCenter = panel.baseClipRegion.y + panel.clipOffset.y;
		float viewTop = viewCenter + viewHeight / 2f;
		float viewBottom = viewCenter - viewHeight / 2f;
		float move = 0;
		if (contentTop - contentBottom <= viewHeight || viewTop > contentTop)
		{
			move = viewTop - contentTop;
		}
		else if (viewBottom < contentBottom)
		{
			move = viewBottom - contentBottom;
		}
		if (move != 0)
		{
			Scroll.MoveRelative(Vector3.up * move);
		}
	}
}

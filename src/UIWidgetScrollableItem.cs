using UnityEngine;

/// <summary>
/// A row of a UIWidgetScrollView: dragging the row scrolls the view.
/// </summary>
public class UIWidgetScrollableItem : MonoBehaviour
{
	public UIWidgetScrollView scroll_view;

	void OnDrag(Vector2 delta)
	{
		if (scroll_view != null)
		{
			scroll_view.Drag(delta);
		}
	}
}

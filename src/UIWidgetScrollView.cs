using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A scrolled list of widgets under root. FormWidgetList makes enough rows from a prefab; Set lays
/// the active widgets out one below another (or side by side when horizontal) and scrolls back
/// to the start. Rows carrying a UIWidgetScrollableItem pass their drags here, and the content
/// then moves within its length and the view of the UIPanel on this object.
/// </summary>
public class UIWidgetScrollView : MonoBehaviour
{
	public GameObject root;
	public bool horizontal;
	public float spacing;

	Vector3 rootStart;
	bool hasRootStart;
	float contentLength;
	float offset;

	/// <summary>
	/// Adds rows made from prefab under root until there are count of them; each row's T goes to
	/// items and its widget to widgets. With isScrollable, the new rows' drags scroll this view.
	/// </summary>
	public void FormWidgetList<T>(int count, List<T> items, List<UIWidget> widgets, GameObject prefab, bool isScrollable) where T : Component
	{
		while (items.Count < count)
		{
			GameObject go = NGUITools.AddChild(root, prefab);
			go.transform.localPosition = Vector3.zero;
			items.Add(go.GetComponent<T>());
			widgets.Add(go.GetComponent<UIWidget>());
			if (isScrollable)
			{
				go.AddMissingComponent<UIWidgetScrollableItem>().scroll_view = this;
			}
		}
	}

	public void Set(List<UIWidget> widgets)
	{
		float pos = 0;
		foreach (UIWidget w in widgets)
		{
			if (w == null || !w.gameObject.activeSelf)
			{
				continue;
			}
			if (horizontal)
			{
				w.SetRect(pos, -w.height, w.width, w.height);
				pos += w.width + spacing;
			}
			else
			{
				w.SetRect(0, -pos - w.height, w.width, w.height);
				pos += w.height + spacing;
			}
		}
		contentLength = pos > 0 ? pos - spacing : 0;
		offset = 0;
		MoveRoot();
	}

	/// <summary>Moves the content by a drag, in pixels.</summary>
	public void Drag(Vector2 delta)
	{
		float view = ViewLength();
		float max = Mathf.Max(0, contentLength - view);
		// Dragging up (or left) shows what lies further down (or right).
		offset = Mathf.Clamp(offset + (horizontal ? -delta.x : delta.y), 0, max);
		MoveRoot();
	}

	float ViewLength()
	{
		UIPanel panel = GetComponent<UIPanel>();
		if (panel == null)
		{
			return 0;
		}
		Vector2 size = panel.GetViewSize();
		return horizontal ? size.x : size.y;
	}

	void MoveRoot()
	{
		if (!hasRootStart)
		{
			rootStart = root.transform.localPosition;
			hasRootStart = true;
		}
		root.transform.localPosition = rootStart + (horizontal ? Vector3.left * offset : Vector3.up * offset);
	}
}

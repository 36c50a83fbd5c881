using UnityEngine;

/// <summary>
/// Finds, among a scroll view's blocks, the one nearest the middle of the view (moved by offset),
/// along x or, with is_x off, along y; PositOnNearest moves the content so that block sits there.
/// </summary>
public class FENNOVO_scroll_positioner : MonoBehaviour
{
	public bool is_x = true;

	public Transform GetNearestTransform(float offset, Transform[] blocks)
	{
		Transform nearest = null;
		float nearestDist = 0;
		float center = ViewCenter() + offset;
		foreach (Transform t in blocks)
		{
			if (t == null)
			{
				continue;
			}
			float dist = Mathf.Abs(AxisPos(t) - center);
			if (nearest == null || dist < nearestDist)
			{
				nearest = t;
				nearestDist = dist;
			}
		}
		return nearest;
	}

	public void PositOnNearest(float offset, Transform[] blocks)
	{
		Transform nearest = GetNearestTransform(offset, blocks);
		UIScrollView scroll = GetComponent<UIScrollView>();
		if (nearest == null || scroll == null)
		{
			return;
		}
		// Moving the content by d moves the view by -d in the content's space.
		float move = ViewCenter() + offset - AxisPos(nearest);
		scroll.MoveRelative(is_x ? Vector3.right * move : Vector3.up * move);
	}

	/// <summary>The middle of the panel's view in this object's space.</summary>
	float ViewCenter()
	{
		UIPanel panel = GetComponent<UIPanel>();
		if (panel == null)
		{
			return 0;
		}
		return is_x ? panel.baseClipRegion.x + panel.clipOffset.x : panel.baseClipRegion.y + panel.clipOffset.y;
	}

	float AxisPos(Transform t)
	{
		Vector3 p = transform.InverseTransformPoint(t.position);
		return is_x ? p.x : p.y;
	}
}

using System;
using UnityEngine;

/// <summary>
/// Raises OnSwipeDown when a press on this object's collider is dragged down further than
/// swipeLength, once a press.
/// </summary>
public class UISwipeEvent : MonoBehaviour
{
	public event Action OnSwipeDown;

	public float swipeLength = 100f;

	float dragY;
	bool isFired;

	void OnPress(bool pressed)
	{
		if (pressed)
		{
			dragY = 0;
			isFired = false;
		}
	}

	void OnDrag(Vector2 delta)
	{
		dragY += delta.y;
		if (!isFired && dragY <= -swipeLength)
		{
			isFired = true;
			if (OnSwipeDown != null)
			{
				OnSwipeDown();
			}
		}
	}
}

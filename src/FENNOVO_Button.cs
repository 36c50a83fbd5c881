using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A plain button: a click runs the code callback first, then the onClick list. While it is held,
/// the widget on its object is darkened.
/// </summary>
public class FENNOVO_Button : MonoBehaviour
{
	[NonSerialized]
	public Action callback;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	const float darkFactor = 0.75f;

	UIWidget widget;
	Color normalColor;
	bool isPressed;

	void OnClick()
	{
		if (callback != null)
		{
			callback();
		}
		EventDelegate.Execute(onClick);
	}

	void OnPress(bool pressed)
	{
		if (widget == null)
		{
			widget = GetComponent<UIWidget>();
		}
		if (widget == null || pressed == isPressed)
		{
			return;
		}
		isPressed = pressed;
		if (pressed)
		{
			normalColor = widget.color;
			widget.color = new Color(normalColor.r * darkFactor, normalColor.g * darkFactor, normalColor.b * darkFactor, normalColor.a);
		}
		else
		{
			widget.color = normalColor;
		}
	}

	/// <summary>
	/// A button hidden while held comes back in its normal colour.
	/// </summary>
	void OnDisable()
	{
		OnPress(false);
	}
}

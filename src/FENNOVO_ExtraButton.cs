/*
 * Skins an NGUI button from its ButtonType: the button's sliced sprite, the label colours and
 * whether clicks are accepted. It also lays out one or two labels inside the sprite, darkens the
 * sprite while the button is held, and on click runs callback and then the onClick delegates.
 * Awake is guarded by isAwaked and is called first by SwitchType, UpdateAnchors, PrepareLabel and
 * OnEnable, so whichever runs first still finds sprButton set. Each frame, Update eases the
 * darkening and copies each active label's child layout widget onto the label. Uniq skips all
 * skinning and label layout, so only darkening and clicks remain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using GameCore.Common;

public class FENNOVO_ExtraButton : MonoBehaviour
{
	/// <summary>
	/// Every value except Uniq picks a sprite and a label colour in SwitchType. Disable also turns
	/// clicks off.
	/// </summary>
	public enum ButtonType 
	{
		Main,
		MainExtra,
		MainAlternative,
		Additional,
		AlternativeDialog,
		Disable,
		Uniq
	}

	/// <summary>
	/// Set only from code. It runs before the onClick delegates.
	/// </summary>
	[NonSerialized]
	public Action callback;
	
	/// <summary>
	/// Awake reads this, so the Inspector value decides the first skin.
	/// </summary>
	public ButtonType CurrentType;
	/// <summary>
	/// Each label is either a UILabel or a widget carrying a FENNOVO_WidgetPositioner. With
	/// labelBottom null, the top label is centred over the whole button instead of using the upper
	/// half.
	/// </summary>
	public UIWidget labelTop;
	public UIWidget labelBottom;
	/// <summary>
	/// Child layout widgets created once in PrepareLabel. Update copies their rect onto the
	/// matching active UILabel.
	/// </summary>
	UIWidget wgtTop;
	UIWidget wgtBottom;
	/// <summary>
	/// When set, SwitchType leaves the label colours alone.
	/// </summary>
	public bool dontChangeColor;
	public bool FontSize32;
	/// <summary>
	/// Keeps the sprite darkened and makes OnClick ignore clicks, whatever isEnabled says.
	/// </summary>
	public bool darkAndInactive;
	/// <summary>
	/// Shifts the label right by this amount and narrows it by twice its absolute value. Positive
	/// values also left-align the text.
	/// </summary>
	public float horizontalTextMove;
	
	UI2DSprite sprButton;
	/// <summary>
	/// NGUI slice border in pixels, ordered left, bottom, right, top.
	/// </summary>
	static Vector4 V4sliceBorders = new Vector4(55,25,55,25);
	bool isAwaked = false;
	
	/// <summary>
	/// darkFactor runs from 0 to 1 at darkFactorSpeed per second. darkFactorMax is the share of
	/// brightness lost at 1.
	/// </summary>
	float darkFactor = 0;
	float darkFactorSpeed = 5;
	float darkFactorMax = 0.5f;
	
	bool isPressed;

	/// <summary>
	/// Shared label size unless FontSize32 is set. FENNOVO_WidgetPositioner also reads it.
	/// </summary>
	public static int fontSize = 26;

	
	
	/// <summary>
	/// Calls Awake first so sprButton exists even if this runs before the object woke. For Uniq,
	/// only the type is stored; sprite and isEnabled keep their earlier values.
	/// </summary>
	public void SwitchType(ButtonType ttype){
		Awake();
		CurrentType = ttype;
		if(CurrentType == ButtonType.Uniq){
			return;
		}
		switch (ttype) {
		case ButtonType.Main :
			sprButton.sprite2D = ActionManager.Icons.buttonMain;
			isEnabled = true;
			if (!dontChangeColor){
				UpdateLabelColors(ActionManager.Icons.colorMain, false);
			}
			break;
		case ButtonType.MainExtra :
			sprButton.sprite2D = ActionManager.Icons.buttonActive;
			isEnabled = true;
			if (!dontChangeColor){
				UpdateLabelColors(ActionManager.Icons.colorMain, false);
			}

			break;
		case ButtonType.MainAlternative :
			sprButton.sprite2D = ActionManager.Icons.buttonMainAdditional;
			isEnabled = true;
			if (!dontChangeColor){
				UpdateLabelColors(ActionManager.Icons.colorMainAdditional, false);
			}

			break;
		case ButtonType.Additional :
			sprButton.sprite2D = ActionManager.Icons.buttonInactive;
			isEnabled = true;
			if (!dontChangeColor){
				UpdateLabelColors(ActionManager.Icons.colorInactive, false);
			}

			break;
		case ButtonType.AlternativeDialog :
			sprButton.sprite2D = ActionManager.Icons.buttonWrongDecision;
			isEnabled = true;
			if (!dontChangeColor){
				UpdateLabelColors(ActionManager.Icons.colorWrongDecision, false);
			}

			break;
		// Disable is the only case that passes true, so a positioner label also tints its icon.
		case ButtonType.Disable :
			sprButton.sprite2D = ActionManager.Icons.buttonDisable;
			isEnabled = false;
			if (!dontChangeColor){
				UpdateLabelColors(ActionManager.Icons.colorDisable, true);
			}

			break;
		}
	}
	
	/// <summary>
	/// The flag is set before UpdateAnchors and SwitchType run, because both call Awake again;
	/// returning early here stops that recursion.
	/// </summary>
	void Awake(){
		if(isAwaked){
			return;
		}
		isAwaked = true;
		sprButton = GetComponent<UI2DSprite>();
		// Uniq keeps the sprite type and border exactly as authored.
		if(CurrentType == ButtonType.Uniq){
			return;
		}
		sprButton.type = UIBasicSprite.Type.Sliced;
		sprButton.border = V4sliceBorders;
		UpdateAnchors();
		SwitchType(CurrentType);
	}

	public void UpdateAnchors(){
		Awake();
		PrepareLabel(labelTop, true);
		PrepareLabel(labelBottom, false);
	}

	/// <summary>
	/// An active UILabel gets a child widget as its layout box, and Update copies that box onto the
	/// label every frame. Anything else, such as a FENNOVO_WidgetPositioner holder or an inactive
	/// label, is anchored directly.
	/// </summary>
	void PrepareLabel(UIWidget wgt, bool isTop){
		Awake();
		if(wgt == null){
			return;
		}
		UILabel label = wgt.GetComponent<UILabel>();
		// Non-label holders and inactive labels are anchored directly and get no layout widget.
		if (label == null || !label.gameObject.activeSelf){
			if (isTop){
				if (labelBottom == null){
					SetAnchorsCenter(wgt);
				}else{
					SetAnchorsTop(wgt);
				}
			}else{
				SetAnchorsBottom(wgt);
			}
			return;
		}
		if (FontSize32){
			label.GetComponent<UILabel>().fontSize = 32;
		}else{
			label.GetComponent<UILabel>().fontSize = fontSize;
		}
		label.pivot = UIWidget.Pivot.Center;
		// With one line and ShrinkContent, long text is scaled down to fit the box rather than
		// wrapping.
		label.overflowMethod = UILabel.Overflow.ShrinkContent;
		label.maxLineCount = 1;
		// NGUI AnchorPoint is a class, so clearing target on these references detaches the label's
		// own anchors. Update then places it by hand.
		UIRect.AnchorPoint left = label.leftAnchor;
		UIRect.AnchorPoint right = label.rightAnchor;
		UIRect.AnchorPoint bottom = label.bottomAnchor;
		UIRect.AnchorPoint top = label.topAnchor;
		Transform t = null;
		top.target = null;
		left.target = right.target = bottom.target = t;
		if(isTop){
			if(wgtTop == null){
				wgtTop = NGUITools.AddMissingComponent<UIWidget>(NGUITools.AddChild(gameObject));
			}
			if (labelBottom == null){
				SetAnchorsCenter(wgtTop);
			}else{
				SetAnchorsTop(wgtTop);
			}
		}else{
			if(wgtBottom == null){
				wgtBottom = NGUITools.AddMissingComponent<UIWidget>(NGUITools.AddChild(gameObject));
			}
			SetAnchorsBottom(wgtBottom);
		}
	}
	
	/// <summary>
	/// A UILabel just takes the colour. A positioner also receives the disabled flag, which it uses
	/// to tint its icon.
	/// </summary>
	void UpdateLabelColors(Color col, bool isDisabl){
		if(labelTop != null){
			if(labelTop.GetComponent<UILabel>() != null){
				labelTop.GetComponent<UILabel>().color = col;
			}else{
				if(labelTop.GetComponent<FENNOVO_WidgetPositioner>() != null){
					labelTop.GetComponent<FENNOVO_WidgetPositioner>().SetColor(col, isDisabl);
				}
			}
		}
		if(labelBottom != null){
			if(labelBottom.GetComponent<UILabel>() != null){
				labelBottom.GetComponent<UILabel>().color = ActionManager.Icons.colorMain;
			}else{
				if(labelBottom.GetComponent<FENNOVO_WidgetPositioner>() != null){
					labelBottom.GetComponent<FENNOVO_WidgetPositioner>().SetColor(col, isDisabl);
				}
			}
		}
	}
	
	/// <summary>
	/// At darkFactorSpeed 5 and 60 fps, each frame adds about 0.083, so full darkening takes about
	/// 0.2 s. At factor 1 with darkFactorMax 0.5, the RGB channels sit at 0.5.
	/// </summary>
	void Update(){
		if((isPressed && isEnabled) || darkAndInactive){
			if(darkFactor < 1){
				darkFactor += darkFactorSpeed * Time.deltaTime;
				if(darkFactor > 1){
					darkFactor = 1;
				}
			}
		}else{
			if(darkFactor > 0){
				darkFactor -= darkFactorSpeed * Time.deltaTime;
				if(darkFactor < 0){
					darkFactor = 0;
				}
			}
		}
		// Only an exact zero restores plain white. Any other value uses the blended colour.
		if(darkFactor == 0){
			sprButton.color = Color.white;
		}else{
			sprButton.color = Color.black + Color.white * (1 - darkFactorMax * darkFactor);
		}
		
		// Uniq never gets layout widgets, so there is nothing to copy.
		if(CurrentType == ButtonType.Uniq){
			return;
		}
		if(labelTop != null){
			UpdateLabel(labelTop.GetComponent<UILabel>(), wgtTop);
		}
		if(labelBottom != null){
			UpdateLabel(labelBottom.GetComponent<UILabel>(), wgtBottom);
		}
	}
	
	/// <summary>
	/// If the layout widget is missing, for example after a label was activated later,
	/// UpdateAnchors builds it and the copy waits a frame. Example: widget width 200 and move 10
	/// gives a label shifted +10 with width 180.
	/// </summary>
	void UpdateLabel(UILabel labl, UIWidget wgt){
		if(labl == null){
			return;
		}
		if(wgt == null){
			UpdateAnchors();
			return;
		}
		labl.transform.localPosition = wgt.transform.localPosition + Vector3.right * horizontalTextMove;
		labl.width = wgt.width - (int)(Mathf.Abs(horizontalTextMove) * 2);
		labl.height = wgt.height;
		if(horizontalTextMove > 0){
			labl.alignment = NGUIText.Alignment.Left;
		}
	}

	/// <summary>
	/// SwitchType sets this to false only for Disable. It also gates the pressed darkening.
	/// </summary>
	[NonSerialized]
	public bool isEnabled = true;

	/// <summary>
	/// NGUI sends OnClick, OnPress, OnDragOver and OnDragOut to the object whose collider was hit.
	/// </summary>
	void OnClick(){
		if(darkAndInactive){
			return;
		}
		if(isEnabled){
			if(callback != null){
				callback();
			}
			EventDelegate.Execute (this.onClick);
		}
	}

	public List<EventDelegate> onClick = new List<EventDelegate>();
	
	/// <summary>
	/// Resets darkening, so a button hidden while held returns unshaded. If a BoxCollider exists,
	/// it is refitted to the sprite.
	/// </summary>
	void OnEnable(){
		Awake();
		SetColorToNull();
		if(GetComponent<BoxCollider>() != null){
			sprButton.ResizeCollider();
		}
	}

	
	/// <summary>
	/// Lower half of the button, inset 15 on each side, from 17 above the bottom edge to 2 above
	/// the middle.
	/// </summary>
	void SetAnchorsBottom(UIWidget wgt){
		wgt.SetAnchor(sprButton.transform);
		wgt.leftAnchor.relative = wgt.bottomAnchor.relative = 0f;
		wgt.rightAnchor.relative = 1f;
		wgt.topAnchor.relative = 0.5f;
		wgt.leftAnchor.absolute = 15;
		wgt.rightAnchor.absolute = -15;
		wgt.bottomAnchor.absolute = 17;
		wgt.topAnchor.absolute = 2;
		wgt.ResetAndUpdateAnchors();
	}

	/// <summary>
	/// Whole button, inset 15 on the sides and bottom and 11 below the top.
	/// </summary>
	void SetAnchorsCenter(UIWidget wgt){
		wgt.SetAnchor(sprButton.transform);
		wgt.leftAnchor.relative = wgt.bottomAnchor.relative = 0f;
		wgt.rightAnchor.relative = wgt.topAnchor.relative = 1f;
		wgt.leftAnchor.absolute = 15;
		wgt.rightAnchor.absolute = -15;
		wgt.bottomAnchor.absolute = 15;
		wgt.topAnchor.absolute = -11;
		wgt.ResetAndUpdateAnchors();
	}

	/// <summary>
	/// Upper half, from 4 above the middle to 11 below the top edge, inset 15 on the sides.
	/// </summary>
	void SetAnchorsTop(UIWidget wgt){
		wgt.SetAnchor(sprButton.transform);
		wgt.leftAnchor.relative = 0f;
		wgt.bottomAnchor.relative = 0.5f;
		wgt.rightAnchor.relative = 1f;
		wgt.topAnchor.relative = 1f;
		wgt.leftAnchor.absolute = 15;
		wgt.rightAnchor.absolute = -15;
		wgt.bottomAnchor.absolute = 4;
		wgt.topAnchor.absolute = -11;
		wgt.ResetAndUpdateAnchors();
	}
	
	void OnPress(bool pressed){
		if(pressed){
			isPressed = true;
		}else{
			isPressed = false;
		}
		
	}
	
	/// <summary>
	/// Dragging a held pointer off the button clears the pressed state so the sprite brightens;
	/// dragging it back darkens it again.
	/// </summary>
	void OnDragOver(){
		isPressed = true;
	}
	
	void OnDragOut(){
		isPressed = false;
	}
	
	void SetColorToNull(){
		sprButton.color = Color.white;
		darkFactor = 0;
	}
}

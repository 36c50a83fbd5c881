/*
 * Skins a window frame in Awake. Its own sprite becomes a sliced border, an optional title bar is
 * anchored across the top edge, the title label is parented into that bar, and a close button with
 * a background child is anchored to the top-right corner. Depths stack upward: border, then title
 * bar and close background at +2, then label (title +2) and close button at +4. The title colour
 * is either the table colour or a rarity colour chosen by SwitchTitleColorArmor through
 * SwitchTitleColor. Update keeps the label 100 narrower than the title bar.
 */
using System;
using UnityEngine;

using GameCore.Common;

public class FENNOVO_TableFormat : MonoBehaviour
{
	public enum TitleColorType{
		Main,
		ArmorRang_1,
		ArmorRang_2,
		ArmorRang_3,
		ArmorRang_4,
		ArmorRang_5
	}
	
	public TitleColorType titleColor;
	
	public UI2DSprite sprTitle;
	public UILabel labelTitle;
	public UI2DSprite sprCloseButton;
	
	public bool notCentrizeTitleSpr;
	
	UI2DSprite sprBorder;
	UI2DSprite sprCloseButtonBg;
	
	static Vector4 V4sliceBorders = new Vector4(60,60,60,60);
	static Vector4 V4sliceTitle = new Vector4(60,0,60,0);

	static int fontSize = 28;
	
	/// <summary>
	/// Ranks 1 to 5 map to ArmorRang_1 to ArmorRang_5. Any other value, including 0 or negatives,
	/// uses Main.
	/// </summary>
	public void SwitchTitleColorArmor(int armorRang){
		switch(armorRang){
		case 1:
			SwitchTitleColor(TitleColorType.ArmorRang_1);
			break;
		case 2:
			SwitchTitleColor(TitleColorType.ArmorRang_2);
			break;
		case 3:
			SwitchTitleColor(TitleColorType.ArmorRang_3);
			break;
		case 4:
			SwitchTitleColor(TitleColorType.ArmorRang_4);
			break;
		case 5:
			SwitchTitleColor(TitleColorType.ArmorRang_5);
			break;
		default:
			SwitchTitleColor(TitleColorType.Main);
			break;
		}
	}

	/// <summary>
	/// With no label, this returns before storing titleColor, so the field keeps its earlier value.
	/// </summary>
	public void SwitchTitleColor(TitleColorType ctype){
		if(labelTitle == null){
			return;
		}
		titleColor = ctype;
		switch (ctype) {
		case TitleColorType.Main :
			labelTitle.color = ActionManager.Icons.colorTableTitle;
			break;
		case TitleColorType.ArmorRang_1 :
			labelTitle.color = GameCore.Tools.StringTools.GetRarityColor(1);
			break;
		case TitleColorType.ArmorRang_2 :
			labelTitle.color = GameCore.Tools.StringTools.GetRarityColor(2);
			break;
		case TitleColorType.ArmorRang_3 :
			labelTitle.color = GameCore.Tools.StringTools.GetRarityColor(3);
			break;
		case TitleColorType.ArmorRang_4 :
			labelTitle.color = GameCore.Tools.StringTools.GetRarityColor(4);
			break;
		case TitleColorType.ArmorRang_5 :
			labelTitle.color = GameCore.Tools.StringTools.GetRarityColor(5);
			break;
		}
	}

	bool isAwaked = false;

	void Awake(){
		if(isAwaked){
			return;
		}
		isAwaked = true;
		sprBorder = GetComponent<UI2DSprite>();
		sprBorder.sprite2D = ActionManager.Icons.sprTableBorder;
		sprBorder.type = UIBasicSprite.Type.Sliced;
		sprBorder.border = V4sliceBorders;

		if(sprTitle != null){
			if(!notCentrizeTitleSpr){
				// Subtracting x from itself moves the bar to x = 0 while keeping y and z.
				sprTitle.transform.localPosition += Vector3.left * sprTitle.transform.localPosition.x;
			}
			sprTitle.sprite2D = ActionManager.Icons.sprTableTitle;
			sprTitle.depth = sprBorder.depth + 2;
			sprTitle.type = UIBasicSprite.Type.Sliced;
			sprTitle.border = V4sliceTitle;
			sprTitle.height = sprTitle.sprite2D.texture.height;
			// The bar spans from 73 below to 55 above the frame's top edge, straddling it.
			UpdateAnchorPoint(sprTitle.bottomAnchor, transform, 1, -73);
			UpdateAnchorPoint(sprTitle.topAnchor, transform, 1, 55);
		}

		// The label needs sprTitle assigned, since it is reparented under the title bar. Its
		// anchors are cleared so it follows the bar through parenting.
		if(labelTitle != null){
			labelTitle.leftAnchor.target = null;
			labelTitle.rightAnchor.target = null;
			labelTitle.bottomAnchor.target = null;
			labelTitle.topAnchor.target = null;
			labelTitle.transform.parent = sprTitle.transform;
			labelTitle.transform.localScale = Vector3.one;
			labelTitle.height = fontSize + 2;
			labelTitle.transform.localPosition = Vector3.up * 5;
			labelTitle.fontSize = fontSize;
			labelTitle.color = ActionManager.Icons.colorTableTitle;
			labelTitle.depth = sprTitle.depth + 2;
			labelTitle.UpdateNGUIText();
		}

		// sprCloseButton is always styled, so it must be assigned. Its anchors give a 78×78 box
		// overhanging the corner by 23 to the right and 28 upward.
		sprCloseButton.sprite2D = ActionManager.Icons.sprTableClose;
		sprCloseButton.depth = sprBorder.depth  + 4;
		sprCloseButton.SetAnchor(transform);
		sprCloseButton.leftAnchor.relative = sprCloseButton.bottomAnchor.relative = 1;
		sprCloseButton.rightAnchor.relative = sprCloseButton.topAnchor.relative = 1;
		sprCloseButton.leftAnchor.absolute = -55;
		sprCloseButton.rightAnchor.absolute = 23;
		sprCloseButton.bottomAnchor.absolute = -50;
		sprCloseButton.topAnchor.absolute = 28;

		// The close button's first child must carry a UI2DSprite; it becomes the 76×76 background
		// drawn below the button.
		sprCloseButtonBg = sprCloseButton.transform.GetChild(0).GetComponent<UI2DSprite>();
		sprCloseButtonBg.sprite2D = ActionManager.Icons.sprTableCloseBg;
		sprCloseButtonBg.depth = sprBorder.depth + 2;
		sprCloseButtonBg.width = sprCloseButtonBg.height = 76;
		sprCloseButtonBg.transform.localPosition = Vector3.right * 2;
	}
	
	/// <summary>
	/// Sets the anchor fields only. Nothing here calls ResetAndUpdateAnchors.
	/// </summary>
	void UpdateAnchorPoint(UIRect.AnchorPoint anch, Transform target, float relative, int absolute){
		anch.target = target;
		anch.relative = relative;
		anch.absolute = absolute;
	}

	/// <summary>
	/// E.g. a title bar 400 wide gives a label 300 wide. This needs sprTitle whenever labelTitle is
	/// set.
	/// </summary>
	void Update(){
		if(labelTitle != null){
			labelTitle.width = sprTitle.width - 100;
		}
	}
}

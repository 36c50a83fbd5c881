/*
 * Styles a resource counter once in Awake: a sliced background of fixed height 34 from the shared
 * icon set. For Gold and Silver it also sets up a height-32 currency icon and a centred value
 * label anchored over the background, coloured by type. Special gets only the background, leaving
 * icon and label as authored.
 */
using System;
using UnityEngine;

using GameCore.Common;

public class FENNOVO_ResCounter : MonoBehaviour
{
	public enum CounterType
	{
		Special,
		Gold,
		Silver
	}
	public CounterType currentType;

	public UILabel labelValue;
	public UI2DSprite sprIco;

	static int fontSize = 26;
	static int heightSize = 34;
	static int standartIcoSize = 32;

	static Vector4 V4sliceBorders = new Vector4(12,12,12,12);
	/// <summary>
	/// Label anchor offsets, mapped x to left, y to right, z to bottom and w to top.
	/// </summary>
	static Vector4 V4textAnchors = new Vector4(16,-8,4,-3);
	
	UI2DSprite sprMain;
	bool isAwaked = false;

	void Awake(){
		if(isAwaked){
			return;
		}
		isAwaked = true;
		sprMain = GetComponent<UI2DSprite>();
		sprMain.sprite2D = ActionManager.Icons.counterBg;
		sprMain.type = UIBasicSprite.Type.Sliced;
		sprMain.border = V4sliceBorders;
		sprMain.height = heightSize;
		if(currentType == CounterType.Special){
			return;
		}
		sprIco.transform.localPosition = Vector3.zero;
		sprIco.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
		sprIco.height = standartIcoSize;
		labelValue.SetAnchor(sprMain.transform);
		labelValue.leftAnchor.relative = 0;
		labelValue.bottomAnchor.relative = 0;
		labelValue.rightAnchor.relative = 1;
		labelValue.topAnchor.relative = 1;
		labelValue.leftAnchor.absolute = (int)V4textAnchors.x;
		labelValue.rightAnchor.absolute = (int)V4textAnchors.y;
		labelValue.bottomAnchor.absolute = (int)V4textAnchors.z;
		labelValue.topAnchor.absolute = (int)V4textAnchors.w;
		labelValue.fontSize = fontSize;
		labelValue.alignment = NGUIText.Alignment.Center;
		labelValue.ResetAndUpdateAnchors();
		switch(currentType){
		case CounterType.Gold :
			sprIco.sprite2D = ActionManager.Icons.goldIcon;
			labelValue.color = ActionManager.Icons.colorGold;
			break;
		case CounterType.Silver :
			sprIco.sprite2D = ActionManager.Icons.silverIcon;
			labelValue.color = ActionManager.Icons.colorSilver;
			break;
		}
		// Width follows height through the texture rect, e.g. a 64×48 rect gives 1.33, so the icon
		// is about 43 wide at height 32.
		sprIco.aspectRatio = sprIco.sprite2D.textureRect.width / sprIco.sprite2D.textureRect.height;
	}


	void Update ()
	{
	}
}

/*
 * UpdatePositions does the layout. It runs once from Awake, and, when isUpdateAfterEnable is set,
 * again on each of five frames after every enable through the updTimes countdown. Labels are set
 * to single-line ResizeFreely so their width reflects their text. The icon is then offset so the
 * whole row is centred, and each label is pivoted against the icon's edge with a 3-unit gap.
 */
using UnityEngine;

using GameCore.Common;

/// <summary>
/// Lays out labelPrev, the icon and labelPost in one row centred on this object. FENNOVO_ExtraButton
/// also uses it to colour its labels.
/// </summary>
public class FENNOVO_WidgetPositioner : MonoBehaviour
{
	public enum IconType
	{
		Special,
		Gold,
		Silver
	}

	static int iconHeight = 30;
	static float spaces = 3;
	static float icoY;


	public IconType typeOfIcon;
	public UILabel labelPrev;
	public UI2DSprite sprIcon;
	public UILabel labelPost;
	public bool isUpdateAfterEnable;
	/// <summary>
	/// Frames of layout still to run; setting it from outside schedules more.
	/// </summary>
	public int updTimes;

	UIWidget currentWidget;
	bool isAwaked = false;

	void Awake(){
		if(isAwaked){
			return;
		}
		isAwaked = true;
		currentWidget = GetComponent<UIWidget>();
		UpdatePositions();
	}

	void OnEnable()
	{
		if(isUpdateAfterEnable){
			updTimes = 5;
		}
	}
	
	void Update(){
		if(updTimes > 0){
			updTimes--;
			UpdatePositions();
		}
	}
	
	public void UpdatePositions(){
		Awake();
		UpdateIcon();
		// Read after UpdateIcon so a new sprite's aspect-based width is used.
		float icoWidth = sprIcon.width;
		float widthPrev = 0;
		float widthPost = 0;
		
		if(labelPrev != null){
			labelPrev.overflowMethod = UILabel.Overflow.ResizeFreely;
			labelPrev.maxLineCount = 1;
			if(isSetButtonFont){
				labelPrev.fontSize = FENNOVO_ExtraButton.fontSize;
			}
			labelPrev.pivot = UIWidget.Pivot.Right;
			labelPrev.UpdateNGUIText();
			widthPrev = labelPrev.width + spaces;
		}
		if(labelPost != null){
			labelPost.overflowMethod = UILabel.Overflow.ResizeFreely;
			labelPost.maxLineCount = 1;
			if(isSetButtonFont){
				labelPost.fontSize = FENNOVO_ExtraButton.fontSize;
			}
			labelPost.pivot = UIWidget.Pivot.Left;
			labelPost.UpdateNGUIText();
			widthPost = labelPost.width + spaces;
		}
		// Example: widthPrev 50 and widthPost 30 give -40 + 50 = 10, so the icon sits at x 10.
		float icoOffset = -(widthPrev + widthPost) * 0.5f + widthPrev;
		sprIcon.transform.localPosition = Vector3.right * icoOffset + Vector3.up * icoY;
		if(labelPrev != null){
			labelPrev.transform.localPosition = Vector3.right * (sprIcon.transform.localPosition.x - icoWidth * 0.5f - spaces);
		}
		if(labelPost != null){
			labelPost.transform.localPosition = Vector3.right * (sprIcon.transform.localPosition.x + icoWidth * 0.5f + spaces);
		}

	}
	
	/// <summary>
	/// Labels take col. The icon takes the disabled icon colour when isDisable is set, otherwise
	/// white.
	/// </summary>
	public void SetColor(Color col, bool isDisable){
		if(labelPrev != null){
			labelPrev.color = col;
		}
		if(labelPost != null){
			labelPost.color = col;
		}
		sprIcon.color = isDisable ? ActionManager.Icons.colorDisableIco : Color.white;
	}

	/// <summary>
	/// When true, both labels take FENNOVO_ExtraButton.fontSize.
	/// </summary>
	public bool isSetButtonFont = true;
	
	/// <summary>
	/// Special leaves the icon's sprite and size as authored. Gold and Silver set the sprite and
	/// the aspect from its texture rect, with height 30.
	/// </summary>
	public void UpdateIcon(){
		if(typeOfIcon != IconType.Special){
			switch(typeOfIcon){
			case IconType.Gold :
				sprIcon.sprite2D = ActionManager.Icons.goldIcon;
				break;
			case IconType.Silver :
				sprIcon.sprite2D = ActionManager.Icons.silverIcon;
				break;
			}
			sprIcon.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
			sprIcon.aspectRatio = sprIcon.sprite2D.textureRect.width / sprIcon.sprite2D.textureRect.height;
			sprIcon.height  = iconHeight;
		}
	}
}

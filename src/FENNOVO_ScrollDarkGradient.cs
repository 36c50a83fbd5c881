/*
 * Each frame, moves the attached widget's alpha by speedAlpha toward maxAlpha or minAlpha,
 * depending on where the scroll view's content sits relative to its clip region. The step is per
 * frame, not scaled by time.
 */
using UnityEngine;

public class FENNOVO_ScrollDarkGradient : MonoBehaviour
{
	public UIScrollView scroll;
	static float maxAlpha = 0.61f;
	public float minAlpha;

	public float speedAlpha = 0.05f;

	void OnEnable(){
		if(GetComponent<UIWidget>().alpha > maxAlpha){
			GetComponent<UIWidget>().alpha = maxAlpha;
		}
	}

	void Update(){
		bool isBot = true;
		// Half of the content height beyond the clip height, e.g. 600 content in a 400 clip gives
		// 100. Zero or less means no overflow, so alpha fades to minAlpha.
		float checkPosY = (scroll.bounds.size.y - scroll.GetComponent<UIPanel>().baseClipRegion.w) * 0.5f;
		if(checkPosY > 0){
			// Content centre measured from the clip centre, less the clip softness plus 10. Alpha
			// rises only while this stays within checkPosY.
			float distToBot = -scroll.GetComponent<UIPanel>().clipOffset.y + scroll.bounds.center.y - scroll.GetComponent<UIPanel>().baseClipRegion.y;
			distToBot -= scroll.GetComponent<UIPanel>().clipSoftness.y - 10;
			if(distToBot > checkPosY){
				isBot = false;
			}
		}else{
			isBot = false;
		}
		if(isBot){
			if(GetComponent<UIWidget>().alpha < maxAlpha){
				GetComponent<UIWidget>().alpha += speedAlpha;
				if(GetComponent<UIWidget>().alpha > maxAlpha){
					GetComponent<UIWidget>().alpha = maxAlpha;
				}
			}
		}else{
			if(GetComponent<UIWidget>().alpha > minAlpha){
				GetComponent<UIWidget>().alpha -= speedAlpha;
				if(GetComponent<UIWidget>().alpha < minAlpha){
					GetComponent<UIWidget>().alpha = minAlpha;
				}
			}
		}
	}
}

/*
 * Sets a one-time background dimming alpha by DarkType (0.8, 0.7 or 0.6). It applies the value to
 * a UIPanel if one is present, otherwise to a UIWidget, then removes itself.
 */
using UnityEngine;

public class FENNOVO_back_darkness : MonoBehaviour {
	public enum DarkTypes {
		BG_main,
		BG_talking,
		BG_message,
	}
	public DarkTypes DarkType;
	
	private void Awake () {
		float alpha = 0f;
		
		switch (DarkType) {
		case DarkTypes.BG_main:
			alpha = 0.8f;
			break;
		case DarkTypes.BG_talking:
			alpha = 0.7f;
			break;
		case DarkTypes.BG_message:
			alpha = 0.6f;
			break;
		// Reached only by an enum value outside the three named ones.
		default:
			alpha = 1f;
			break;
		}
		
		if (GetComponent<UIPanel>() != null) {
			GetComponent<UIPanel>().alpha = alpha;
		}
		else if (GetComponent<UIWidget>() != null) {
			GetComponent<UIWidget>().alpha = alpha;
		}
		
		Destroy(this);
	}
}

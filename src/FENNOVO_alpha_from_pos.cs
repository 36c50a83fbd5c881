/*
 * Drives this widget's alpha from Tr_pos's local y: 0 at V_y_max rising to 1 at V_y_min, clamped
 * outside that range.
 */
using UnityEngine;

public class FENNOVO_alpha_from_pos : MonoBehaviour {
	public Transform Tr_pos;
	public float V_y_max;
	public float V_y_min;
	
	float val = 0;
	
	private void Start () {
	}
	
	private void Update () {
		// With a max of 100 and a min of 0, a y of 25 gives 0.75.
		val = (V_y_max - Tr_pos.localPosition.y) / (V_y_max - V_y_min);
		
		if (V_y_max < V_y_min) {
			val = 1 - val;
		}
		
		if (val < 0) {
			val = 0;
		}
		else if (val > 1) {
			val = 1;
		}
		
		GetComponent<UIWidget>().alpha = val;
	}
}

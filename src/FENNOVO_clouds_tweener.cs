/*
 * Keeps a looping cloud tween within a vertical band. Whenever the anchor's y plus the tween's
 * start y leaves the range -536 to 629, both ends of the tween shift back inside by the band
 * height of 1165.
 */
using UnityEngine;

public class FENNOVO_clouds_tweener : MonoBehaviour {
	private float V_min = -536;
	private float V_max = 629f;
	private float V_distance;
	
	public Transform Tr_anchor;
	
	TweenPosition TP;
	public float from = 0;
	
	void Awake () {
		V_distance = V_max - V_min;
		TP = GetComponent<TweenPosition>();
		// from sets the tween's starting phase, not a position.
		TP.tweenFactor = from;
	}
	
	void Update () {
		if (Tr_anchor.localPosition.y + TP.from.y > V_max) {
			TP.from 		-= Vector3.up * V_distance;
			TP.to 			-= Vector3.up * V_distance;
		}
		else if (Tr_anchor.localPosition.y + TP.from.y < V_min) {
			TP.from 		+= Vector3.up * V_distance;
			TP.to 			+= Vector3.up * V_distance;
		}
	}
}

/*
 * Shows a decoration once: Set activates the inactive object, restarts its own TweenAlpha in
 * reverse and plays TA_light forward. Set does nothing while the object is already active.
 * Disabling the component also deactivates its object, so the next Set shows it again.
 */
using UnityEngine;

public class FENNOVO_epic_decoration_manager : MonoBehaviour {
	public TweenAlpha TA_light;
	public Transform[] m_tr_fires = new Transform[6];
	public Transform[] m_tr_small_fires = new Transform[6];

	/// <summary>
	/// Holds a fire's position, scale and parallax.
	/// </summary>
	public class FireSettings {
		public Vector2 v2_pos;
		public float v_scale;
		public float v_parallax;
		
		public FireSettings (Vector2 v2, float v_s, float v_p) {
			v2_pos = v2;
			v_scale = v_s;
			v_parallax = v_p;
		}
	}
	
	private void OnDisable () {
		gameObject.SetActive(false);
	}
	
	public void Set (int var_num) {
		if (gameObject.activeSelf) {
			return;
		}
		gameObject.SetActive(true);
		var_num --;
		
		GetComponent<TweenAlpha>().ResetToBeginning();
		GetComponent<TweenAlpha>().tweenFactor = 0f;
		GetComponent<TweenAlpha>().PlayReverse();
		
		TA_light.ResetToBeginning();
		TA_light.tweenFactor = 0f;
		TA_light.PlayForward();
	}
}

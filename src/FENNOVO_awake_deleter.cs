/*
 * Destroys its whole GameObject as soon as it wakes.
 */
using UnityEngine;

public class FENNOVO_awake_deleter : MonoBehaviour {
	private void Awake () {
		Destroy(gameObject);
	}

	void Update () {
	
	}
}

/*
 * Moves this object by how far Tr has moved since Awake. It starts disabled, and disabling it
 * returns it to local zero.
 */
using UnityEngine;

public class FENNOVO_imitate_transform : MonoBehaviour {
	public Transform Tr;
	Vector3 Pos_start;
	
	private void Awake () {
		Pos_start = Tr.localPosition;
		enabled = false;
	}
	
	void Update () {
		transform.localPosition = Tr.localPosition - Pos_start;
	}
	
	public void OnDisable () {
		transform.localPosition = Vector3.zero;
	}
}

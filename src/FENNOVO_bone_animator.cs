/*
 * Caches the Animator in Awake and holds a stage number that is public but not serialized.
 */
using UnityEngine;


public class FENNOVO_bone_animator : MonoBehaviour {
	Animator Antr;
	
	[System.NonSerialized]
	public int stage;
	int change_number;
	
	void Awake () {
		Antr = GetComponent<Animator>();
	}
	
	void Update () {
	}
	
	public UILabel Test_label;
	
	public void ChangeStage () {
	}
}

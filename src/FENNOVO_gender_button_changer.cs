/*
 * Each time it is enabled, copies the man sprite when Player.gender is 0 and the woman sprite
 * otherwise.
 */
using UnityEngine;
using GameCore.Data;

public class FENNOVO_gender_button_changer : MonoBehaviour {
	public UI2DSprite Spr_man;
	public UI2DSprite Spr_woman;
	
	private void OnEnable () {
		gameObject.GetComponent<UI2DSprite>().sprite2D = Player.gender == 0 ? Spr_man.sprite2D : Spr_woman.sprite2D;
	}
}

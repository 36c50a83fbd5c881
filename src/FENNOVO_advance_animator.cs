/*
 * Extends an NGUI 2D sprite animation: Awake can rotate its frame list, and Update can fade the
 * sprite out after playback stops and can restart playback after a pause. Each Update feature is
 * off while its time field is 0. Both treat a sprite that is set while UI2DSpriteAnimation is not
 * playing as stopped. Component lookups are cached by the two _sv properties.
 */
using UnityEngine;
using System.Collections;

public class FENNOVO_advance_animator : MonoBehaviour {
	public Sprite Spr_first_frame;
	public float soft_end_time;
	public float reaped_every_time;
	public int FPS = 30;
	
	float end_animation_time;
	
	public int start_from_frame;
	
	public bool is_delete_on_start;
	
	public bool Is_need_update = true;
	
	private void Awake () {
		// Rotates the frames right by start_from_frame, so the last frames move to the front in
		// order: five frames a b c d e with a value of 2 become d e a b c.
		if (start_from_frame > 0) {
			var obj = new Sprite[start_from_frame];
			var spr = GetComponent<UI2DSpriteAnimation>();
			for (int i = 0; i < start_from_frame; i ++) {
				obj[i] = spr.frames[spr.frames.Length - 1 - i];
			}
			for (int i = spr.frames.Length - 1; i >= start_from_frame; i --) {
				spr.frames[i] = spr.frames[i - start_from_frame];
			}
			for (int i = 0; i < start_from_frame; i ++) {
				spr.frames[start_from_frame - i -1] = obj[i];
			}
		}
		
		// This runs after the rotation, so the frames stay rotated once the component is gone.
		if (is_delete_on_start) {
			Destroy (this);
		}
	}
	
	UI2DSprite Spr2D;
	UI2DSpriteAnimation Spr2Danim;
	UI2DSprite Spr2D_sv {
		get { if (Spr2D == null) { Spr2D = GetComponent<UI2DSprite>(); } return Spr2D; }
	}
	
	UI2DSpriteAnimation Spr2Danim_sv {
		get { if (Spr2Danim == null) { Spr2Danim = GetComponent<UI2DSpriteAnimation>(); } return Spr2Danim; }
	}
	
	private void Update () {
		if (soft_end_time != 0) {
			if (Spr2D_sv.sprite2D != null && !Spr2Danim_sv.isPlaying) {
				// Alpha drops by deltaTime / soft_end_time each frame, so a value of 0.5 fades the
				// sprite in about half a second; once alpha reaches 0 the sprite is cleared.
				if (Spr2D_sv.alpha == 0) {
					Spr2D_sv.sprite2D = null;
				}
				else {
					Spr2D_sv.alpha -= Time.deltaTime / soft_end_time;
					
					if (Spr2D_sv.alpha < 0f) {
						Spr2D_sv.alpha = 0f;
					}
				}
			}
			else {
				// While the animation plays, or once the sprite is cleared, alpha goes back to 1.
				if (Spr2D_sv.alpha != 1) {
					Spr2D_sv.alpha = 1;
				}
			}
		}
		
		if (reaped_every_time != 0) {
			if (Spr2D_sv.sprite2D != null && !Spr2Danim_sv.isPlaying) {
				// -1 means no stop time is recorded. The first stopped frame stores the time, and
				// after reaped_every_time seconds playback restarts from the first frame.
				if (end_animation_time == -1) {
					end_animation_time = Time.time;
				}
				else {
					if (Time.time - end_animation_time >= reaped_every_time) {
						end_animation_time = -1;
						
						Spr2Danim_sv.ResetToBeginning();
						Spr2Danim_sv.Play();
					}
				}
			}
			else {
				end_animation_time = -1;
			}
		}
	}
	
	public void PlayDelay (float delay) {
		StartCoroutine(PlayDelay_corutine(delay));
	}
	
	IEnumerator PlayDelay_corutine (float delay) {
		yield return new WaitForSeconds(delay);
		Spr2Danim_sv.Play();
	}
}

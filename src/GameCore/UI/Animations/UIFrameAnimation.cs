/*
 * Plays a sprite-sheet animation on a UI2DSprite by moving the material's main texture offset to
 * the current frame's cell, at fps frames per second. Awake hooks the render callback, so each
 * render applies the latest Offset. Play, Pause and Stop switch the playback state, and a positive
 * Loop_delay can hold the last frame between loops.
 */
using UnityEngine;

namespace GameCore.UI.Animations {
	[RequireComponent(typeof(UI2DSprite))]
	public class UIFrameAnimation: MonoBehaviour {

		public float fps = 30.0f;
		public float DimX;  
		public float DimY;
		public int FrameNum;
		public int FrameOffset;
		public float Loop_delay;
		public bool Loop;
		public bool play_on_awake;
		public bool keep_last_frame;
		
		float timer = 1.0f;
		int FrameCurrent;
		float delay;

		UI2DSprite sprite;
		Vector2 Offset = Vector2.zero;

		bool playing = true;

		public void Play() {
			FrameCurrent = 0;
			timer = 1.0f;
			playing = true;
			sprite.enabled = true;
			UpdateOffsetValue();
		}

		public void Pause() {
			playing = false;
		}

		public void Stop() {
			playing = false;
			sprite.enabled = false;
		}

		void Update(){
			if(delay>0) {
				delay -= Time.deltaTime;
				if(delay<=0) {
					delay = -1f;
				}
			} else if(playing) {
				// The timer drops by one unit per frame interval, and on reaching zero it gains
				// one, so leftover time carries into the next frame.
				timer -= Time.deltaTime *(fps);
				if (timer<= 0.0f) {
					timer++;
					FrameCurrent=(FrameCurrent+1) % FrameNum;
					if(FrameCurrent == 0 && !Loop) {
						if(keep_last_frame) {
							Pause();
						} else {
							Stop();
						}
						return;
					} else if(FrameCurrent == 0 && Loop && Loop_delay > 0 && delay != -1f) {
						delay = Loop_delay;
						FrameCurrent = FrameNum - 1;
					} else {
						UpdateOffsetValue();
						delay = 0f;
					}
				}
			}
		}

		void Awake() {
			sprite = gameObject.GetComponent<UI2DSprite>();
			sprite.mOnRender += OnRenderCallback;
			if(play_on_awake) {
				Play();
			}
		}

		private void UpdateOffsetValue() {
			// Cells are read row by row from the top. For example, with DimX 4, DimY 2 and frame
			// 5, x = (5 % 4) * 0.25 = 0.25 and y = 1 - (5 / 4 + 1) * 0.5 = 0.
			Offset = new Vector2((FrameCurrent + FrameOffset)%DimX * (1/(DimX)),(1-((FrameCurrent + FrameOffset)/(int)DimX+1)* (1/(DimY))));
		}

		void OnRenderCallback(Material mat)
		{
			mat.SetTextureOffset("_MainTex", Offset);
		}
	}

}

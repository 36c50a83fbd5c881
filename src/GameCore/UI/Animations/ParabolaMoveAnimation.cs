using UnityEngine;
using GameCore.UI.Common.Audio;

namespace GameCore.UI.Animations {
	/// <summary>
	/// Throws its object from where it stands to a target in local space along an arc that rises
	/// height units above the straight line, plays the landing sound and then removes itself.
	/// </summary>
	public class ParabolaMoveAnimation: MonoBehaviour {

		public float height = 100f;

		Vector3 start;
		Vector3 target;
		float time;
		float progress = -1f;
		UINetAudioSource landing_sound;

		/// <summary>
		/// landing_sound may be null.
		/// </summary>
		public void Play(Vector3 target, float time, UINetAudioSource landing_sound) {
			start = transform.localPosition;
			this.target = target;
			this.time = time;
			this.landing_sound = landing_sound;
			progress = 0f;
		}

		void Update() {
			if(progress < 0f) {
				return;
			}
			progress = time > 0f ? progress + Time.deltaTime / time : 1f;
			if(progress < 1f) {
				// 4p(1-p) is 0 at both ends and 1 halfway.
				transform.localPosition = Vector3.Lerp(start, target, progress) + Vector3.up * height * 4f * progress * (1f - progress);
			} else {
				transform.localPosition = target;
				if(landing_sound != null) {
					landing_sound.Play();
				}
				Destroy(this);
			}
		}
	}

}

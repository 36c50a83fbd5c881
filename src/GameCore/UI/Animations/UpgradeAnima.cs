using UnityEngine;

namespace GameCore.UI.Animations {
	/// <summary>
	/// The glow over a trained skill or stat. Play(delay) starts it after that many seconds.
	/// </summary>
	public class UpgradeAnima: EffectInitializer {

		float delay_left = -1f;

		public void Play(float delay) {
			if(delay <= 0f) {
				Play();
				return;
			}
			gameObject.SetActive(true);
			delay_left = delay;
		}

		void LateUpdate() {
			if(delay_left > 0f) {
				delay_left -= Time.deltaTime;
				if(delay_left <= 0f) {
					Play();
				}
			}
		}
	}

}

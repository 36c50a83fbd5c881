using UnityEngine;

namespace GameCore.UI.Animations {
	/// <summary>
	/// A big line of text (the fight's "Victory!" or "Defeat!") that appears at full strength and
	/// fades out over the given time, after which its object is hidden.
	/// </summary>
	public class FadingTextAnimation: MonoBehaviour {

		public UILabel label;

		float time_total;
		float time_left;

		public void Play(string text, Color color, float time) {
			gameObject.SetActive(true);
			label.text = text;
			label.color = color;
			label.alpha = 1f;
			time_total = time;
			time_left = time;
		}

		void Update() {
			if(time_left <= 0f) {
				return;
			}
			time_left -= Time.deltaTime;
			if(time_left > 0f) {
				label.alpha = time_left / time_total;
			} else {
				label.alpha = 0f;
				gameObject.SetActive(false);
			}
		}
	}

}

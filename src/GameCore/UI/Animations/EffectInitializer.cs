using UnityEngine;
using GameCore.Data;

namespace GameCore.UI.Animations {
	/// <summary>
	/// A one-shot effect made of the tweens and frame animations on its object and the active
	/// children. Play shows the object and restarts them all; after lifetime seconds the effect
	/// stops and the object is hidden again.
	/// </summary>
	public class EffectInitializer: MonoBehaviour, IAnimation {

		public float lifetime = 1f;

		float time_left = -1f;

		public virtual void Play() {
			gameObject.SetActive(true);
			// Inactive children keep their animations still, as the prefab has them.
			foreach(UITweener tween in GetComponentsInChildren<UITweener>()) {
				tween.PlayTweenAnimationFromStart(true);
			}
			foreach(UIFrameAnimation frames in GetComponentsInChildren<UIFrameAnimation>()) {
				frames.Play();
			}
			foreach(UI2DSpriteAnimation sprites in GetComponentsInChildren<UI2DSpriteAnimation>()) {
				sprites.ResetToBeginning();
				sprites.Play();
			}
			time_left = lifetime;
		}

		public void Stop() {
			time_left = -1f;
			foreach(UIFrameAnimation frames in GetComponentsInChildren<UIFrameAnimation>()) {
				frames.Stop();
			}
			gameObject.SetActive(false);
		}

		void Update() {
			if(time_left > 0f) {
				time_left -= Time.deltaTime;
				if(time_left <= 0f) {
					Stop();
				}
			}
		}
	}

}

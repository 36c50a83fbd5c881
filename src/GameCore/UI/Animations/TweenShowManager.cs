using UnityEngine;
using GameCore.Common;
using GameCore.Data;

namespace GameCore.UI.Animations {
	/// <summary>
	/// Opens and closes a window with the tweens on its object: showing the window plays them
	/// forward from the start, a close plays them backward and switches the window off once they
	/// have all stopped.
	/// </summary>
	public class TweenShowManager: MonoBehaviour {

		bool closing;

		void OnEnable() {
			closing = false;
			foreach(UITweener tween in GetComponents<UITweener>()) {
				tween.PlayTweenAnimationFromStart(true);
			}
		}

		void Update() {
			if(!closing) {
				return;
			}
			foreach(UITweener tween in GetComponents<UITweener>()) {
				if(tween.enabled) {
					return;
				}
			}
			closing = false;
			gameObject.SetActive(false);
		}

		public void closeEffect() {
			// A window that is not on screen has nothing to play and is switched off at once.
			if(!gameObject.activeInHierarchy) {
				gameObject.SetActive(false);
				return;
			}
			closing = true;
			foreach(UITweener tween in GetComponents<UITweener>()) {
				tween.PlayReverse();
			}
		}

		/// <summary>
		/// The same close as closeEffect, under the name the screens use for whole windows.
		/// </summary>
		public void closeEffectWindow() {
			closeEffect();
		}

		/// <summary>
		/// The same close as closeEffect, under the name the back buttons use.
		/// </summary>
		public void closeBack() {
			closeEffect();
		}

		public void PlayCloseSound() {
			AudioManager.PlaySound(AudioManager.SoundList.Close);
		}

		/// <summary>
		/// Puts the tweens back at their start, as a window that was never shown, without playing
		/// anything.
		/// </summary>
		public void HideReset() {
			closing = false;
			GeneralPrefs.SetTweensToNull(true, GetComponents<UITweener>());
		}
	}

}

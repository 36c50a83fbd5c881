using UnityEngine;
using GameCore.Data;

namespace GameCore.UI.Animations {
	/// <summary>
	/// Plays the tweens on its object forward from the start each time the object is shown.
	/// </summary>
	public class TweenShowEffect: MonoBehaviour {

		void OnEnable() {
			foreach(UITweener tween in GetComponents<UITweener>()) {
				tween.PlayTweenAnimationFromStart(true);
			}
		}
	}

}

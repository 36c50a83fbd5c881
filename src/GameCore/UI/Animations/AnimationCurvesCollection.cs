using UnityEngine;

namespace GameCore.UI.Animations {
	/// <summary>
	/// The easing curves that the screens give their tweens. The instance on the ActionManager
	/// object carries the curves that the inspector would set (normal, wave, standart_wave); the
	/// static ones serve code that has no instance at hand. wave and DeepWave rise from 0 to 1
	/// and fall back to 0, so a tween using one returns to its start; the "standart" wave ends at 1.
	/// </summary>
	public class AnimationCurvesCollection: MonoBehaviour {

		/// <summary>
		/// Straight from 0 to 1.
		/// </summary>
		public static AnimationCurve NormalScreen = Linear();

		/// <summary>
		/// From 0 to 1, slow at both ends.
		/// </summary>
		public static AnimationCurve StandartWave = EaseInOut();

		/// <summary>
		/// From 0 up to 1 at a third of the time, then slowly back to 0.
		/// </summary>
		public static AnimationCurve DeepWave = new AnimationCurve(new Keyframe(0f, 0f, 3f, 3f), new Keyframe(0.33f, 1f, 0f, 0f), new Keyframe(1f, 0f, -1.5f, -1.5f));

		public AnimationCurve normal = Linear();
		public AnimationCurve wave = new AnimationCurve(new Keyframe(0f, 0f, 2f, 2f), new Keyframe(0.5f, 1f, 0f, 0f), new Keyframe(1f, 0f, -2f, -2f));
		public AnimationCurve standart_wave = EaseInOut();

		static AnimationCurve Linear() {
			return new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
		}

		static AnimationCurve EaseInOut() {
			return new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(1f, 1f, 0f, 0f));
		}
	}

}

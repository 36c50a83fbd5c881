using UnityEngine;

namespace GameCore.UI.Animations {
	/// <summary>
	/// The blood splash shown where a hit lands. PlayInParent moves it under another object first.
	/// </summary>
	public class BloodSpliterAnim: EffectInitializer {

		/// <summary>
		/// local_position is in parent's space.
		/// </summary>
		public void PlayInParent(GameObject parent, Vector3 local_position) {
			transform.parent = parent.transform;
			transform.localPosition = local_position;
			Play();
		}
	}

}

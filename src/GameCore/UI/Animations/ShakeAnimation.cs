using UnityEngine;

namespace GameCore.UI.Animations {
	/// <summary>
	/// Shakes its object in place: Run jolts it by up to strength units, the jolts fade out over
	/// duration seconds and the object ends where it was before the first Run.
	/// </summary>
	public class ShakeAnimation: MonoBehaviour {

		public float strength = 10f;
		public float duration = 0.5f;

		Vector3 rest_position;
		float time_left;

		public void Run() {
			// A Run during a shake keeps the original rest position.
			if(time_left <= 0f) {
				rest_position = transform.localPosition;
			}
			time_left = duration;
		}

		void Update() {
			if(time_left <= 0f) {
				return;
			}
			time_left -= Time.deltaTime;
			if(time_left > 0f) {
				float power = strength * time_left / duration;
				transform.localPosition = rest_position + (Vector3)(Random.insideUnitCircle * power);
			} else {
				transform.localPosition = rest_position;
			}
		}

		void OnDisable() {
			if(time_left > 0f) {
				time_left = 0f;
				transform.localPosition = rest_position;
			}
		}
	}

}

using UnityEngine;

namespace GameCore.UI.Animations {
	/// <summary>
	/// A fireball that flies in a straight line in local space, turned along its path. Init sets
	/// the flight, Play shows the object and starts it; on arrival the object is hidden.
	/// </summary>
	public class FireBall: MonoBehaviour {

		Vector3 from;
		Vector3 to;
		float time;
		float progress = -1f;

		public void Init(Vector3 from, Vector3 to, float time) {
			this.from = from;
			this.to = to;
			this.time = time;
		}

		public void Play() {
			gameObject.SetActive(true);
			transform.localPosition = from;
			Vector3 direction = to - from;
			if(direction != Vector3.zero) {
				transform.localRotation = Quaternion.FromToRotation(Vector3.right, direction.normalized);
			}
			progress = 0f;
		}

		void Update() {
			if(progress < 0f) {
				return;
			}
			progress = time > 0f ? progress + Time.deltaTime / time : 1f;
			if(progress < 1f) {
				transform.localPosition = Vector3.Lerp(from, to, progress);
			} else {
				transform.localPosition = to;
				progress = -1f;
				gameObject.SetActive(false);
			}
		}
	}

}

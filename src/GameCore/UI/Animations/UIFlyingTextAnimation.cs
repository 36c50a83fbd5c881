/*
 * Spawns a text label from a prefab at an offset from another object and slides it 100 units up
 * before destroying it. Create places the clone and calls Set, which records the start point, and
 * Update then advances progress each frame.
 */
using UnityEngine;

namespace GameCore.UI.Animations {
	public class UIFlyingTextAnimation: MonoBehaviour {

		public UILabel label;

		Vector3 start;
		Vector3 end;
		float speed;
		float progress;

		public static void Create(GameObject root, GameObject relative, GameObject prefab, string text, Color color, Vector3 start_pos, Vector3 end_pos, float speed) {
			GameObject flying_text = NGUITools.AddChild(root, prefab);
			UIFlyingTextAnimation fly_anim = flying_text.GetComponent<UIFlyingTextAnimation>();
			flying_text.transform.position = relative.transform.position;
			flying_text.transform.localPosition += start_pos;
			
			fly_anim.Set(text, color, flying_text.transform.localPosition + Vector3.up * 100f, speed);
		}

		public void Set(string text, Color color, Vector3 target_location, float speed) {
			label.text = text;
			label.color = color;
			start = gameObject.transform.localPosition;
			end = target_location;
			this.speed = speed;
		}

		void Update() {
			// Progress grows by speed per second, so a speed of 2 finishes the move in 0.5 s. Once
			// it passes 1, the object is destroyed rather than moved further.
			progress += Time.deltaTime * speed;
			if(progress<=1f) {
				gameObject.transform.localPosition = Vector3.Lerp(start, end, progress);
			} else {
				Destroy(gameObject);
			}
		}

	}

}

/*
 * Jolts a widget by a random offset of up to 10 units and a small tilt. Each frame it then eases
 * the widget back toward its Awake position and toward no rotation, at rates sized to finish in
 * about half a second.
 */
using UnityEngine;

namespace GameCore.UI.Animations {
	[RequireComponent(typeof(UIWidget))]
	public class UIWidgetShakeAnimation: MonoBehaviour {

		UIWidget widget;
		Vector3 original_position;
		Quaternion original_rotation;

		float last_rotation_degree;

		float shift_lenght = 10;
		float back_time = 0.5f;

		void Awake() {
			widget = gameObject.GetComponent<UIWidget>();
			original_position = widget.transform.localPosition;
		}

		void Update() {
			if(widget.transform.localPosition!=original_position) {
				Vector3 direction = original_position - widget.transform.localPosition;
				widget.transform.localPosition += direction.normalized * Time.deltaTime * shift_lenght / back_time;
			}

			if(widget.transform.localRotation!=Quaternion.identity) {
				widget.transform.localRotation = Quaternion.RotateTowards(widget.transform.localRotation, Quaternion.identity, last_rotation_degree * Time.deltaTime / back_time);
			}
		}

		public void Run() {
			Vector3 shift = (Vector3)(Random.insideUnitCircle * shift_lenght);
			widget.transform.localPosition += shift;

			// The integer overload of Random.Range excludes its upper bound, so the tilt is a
			// whole number of degrees from -5 to 4. Its magnitude is kept so Update can return it
			// at a rate that ends in back_time.
			last_rotation_degree = Random.Range(-5, 5);
			widget.transform.localRotation = Quaternion.AngleAxis(last_rotation_degree, Vector3.forward);
			last_rotation_degree = Mathf.Abs(last_rotation_degree);
		}
	}

}

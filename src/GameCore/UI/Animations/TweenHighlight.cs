using UnityEngine;

namespace GameCore.UI.Animations {
	/// <summary>
	/// Tweens how strongly the widget on its object is lit up: value 0 shows the widget's own
	/// colour, 1 shows it turned fully white. The own colour is the one the widget had when the
	/// tween first ran.
	/// </summary>
	public class TweenHighlight: UITweener {

		public float from = 0f;
		public float to = 1f;

		float mValue;
		bool mBaseTaken;
		Color mBase = Color.white;

		public float value {
			get {
				return mValue;
			}
			set {
				mValue = value;
				UIWidget widget = GetComponent<UIWidget>();
				if(widget == null) {
					return;
				}
				if(!mBaseTaken) {
					mBaseTaken = true;
					mBase = widget.color;
				}
				Color lit = Color.Lerp(mBase, Color.white, Mathf.Clamp01(value));
				lit.a = mBase.a;
				widget.color = lit;
			}
		}

		protected override void OnUpdate(float factor, bool isFinished) {
			value = from * (1f - factor) + to * factor;
		}
	}

}

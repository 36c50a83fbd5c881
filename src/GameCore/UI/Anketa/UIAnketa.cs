/*
 * Fills a profile form from PanelData and, on Save, reads it back into a new PanelData held in
 * panel_data_sv, leaving the loaded copy untouched. Gender is kept as a string, with the female
 * toggle mapping to female and anything else to male. Show_error puts a message on the error label
 * and fades it in.
 */
using UnityEngine;
using GameCore.UI.Animations;
using GameCore.UI.Common;

namespace GameCore.UI.Anketa {
	public class UIAnketa: MonoBehaviour, UIRootNode {

		public UIInput Label_about;
		public UILabel Label_about_addition;

		public UIInput Label_name;
		public UIInput Label_city;
		public UIInput Label_birth_date;
		public UIInput Label_info;

		public UIToggle Toggle_female;
		public UIToggle Toggle_onlydate;

		public TweenAlpha TweenA_error;

		PanelData panel_data;
		public PanelData panel_data_sv;

		public void Set(PanelData data) {
			Label_about.characterLimit = data.about_max;
			Label_about.value = data.about;

			// Any value other than male, including null, makes the female toggle start active.
			if(data.gendre!="male") {
				Toggle_female.startsActive = true;
			}

			Label_name.value = data.name;
			Label_city.value = data.city;
			Label_birth_date.value = data.birth_date;
			Toggle_onlydate.startsActive = data.only_date;
			Label_info.value = data.info;

			// The hint under the about field repeats the same character limit applied above.
			Label_about_addition.text = "Отображается в профиле игрока, не более "+data.about_max.ToString()+" символов";

			panel_data = data;
		}

		public void Save() {
			PanelData data = new PanelData();
			data.about_max = Label_about.characterLimit;
			data.about = Label_about.value;

			if(Toggle_female.value) {
				data.gendre = "female";
			} else {
				data.gendre = "male";
			}
			Debug.Log(data.gendre);

			data.name = Label_name.value;
			data.city = Label_city.value;
			data.birth_date = Label_birth_date.value;
			data.info = Label_info.value;
			data.only_date = Toggle_onlydate.value;

			panel_data_sv = data;

		}

		public void Show_error(string error) {
			TweenA_error.GetComponent<UILabel>().text = error;
			// From and to are reset before each play, so the label fades from invisible to fully
			// visible every time.
			TweenA_error.from = 0;
			TweenA_error.to = 1f;
			TweenA_error.PlayForward();
		}

		public class PanelData {
			public int about_max;
			public string about;

			public string name;
			public string gendre;
			public string city;
			public string birth_date;
			public bool only_date;
			public string info;
		}
	}

}

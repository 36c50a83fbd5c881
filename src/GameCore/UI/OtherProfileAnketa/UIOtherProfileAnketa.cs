/*
 * Fills five labels from a PanelData and keeps that data so that closing can lead back to the
 * profile it describes. OnClose plays the close sound, then asks ActionManager for the
 * OtherProfile page of the stored profile_id, or calls the state's go-back when there is no usable
 * id.
 */
using UnityEngine;
using GameCore.Common;
using GameCore.UI.Common;

namespace GameCore.UI.OtherProfileAnketa
{
	/// <summary>
	/// Read-only view of another player's questionnaire (the "anketa").
	/// </summary>
	public class UIOtherProfileAnketa : MonoBehaviour, UIRootNode
	{
		public class PanelData
		{
			public int profile_id;
			public string about = string.Empty;
			public string name = string.Empty;
			public string gender = string.Empty;
			public string city = string.Empty;
			public string birth_date = string.Empty;
		}

		public UILabel Label_about;
		public UILabel Label_name;
		public UILabel Label_gender;
		public UILabel Label_city;
		public UILabel Label_birth_date;

		/// <summary>
		/// Set fills this in; it is null before the first Set, which sends OnClose down the go-back
		/// path.
		/// </summary>
		PanelData panel_data;

		public void Set(PanelData data)
		{
			panel_data = data;
			Label_about.text = data.about;
			Label_name.text = data.name;
			Label_gender.text = data.gender;
			Label_city.text = data.city;
			Label_birth_date.text = data.birth_date;
		}

		/// <summary>
		/// Back to the profile the questionnaire belongs to.
		/// </summary>
		public void OnClose()
		{
			AudioManager.PlaySound(AudioManager.SoundList.Close);
			// A profile_id of 0 or below counts as no profile. A PanelData left at its defaults
			// has profile_id 0, so closing it goes back instead of opening a profile.
			if (panel_data != null && panel_data.profile_id > 0)
			{
				ActionManager.RequestClass_add(ActionManager.RequestTypes.OtherProfile, panel_data.profile_id);
			}
			else
			{
				ActionManager.Instance.State.OtheProfileGoBack();
			}
		}
	}
}

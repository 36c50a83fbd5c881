/*
 * On click, opens the privacy policy web page, in Russian when the current language is Russian and
 * in English otherwise.
 */
using UnityEngine;
using I2.Loc;

namespace GameCore.UI.MainMenu
{
	public class UIMainMenu_PrivacyPolicyLook : MonoBehaviour
	{
		void OnClick()
		{
			if(FENNOVO_Localization.currentLang == FENNOVO_Localization.Langs.Russian)
			{
				Application.OpenURL("http://policy.example/ru/privacy-policy");
			}
			else
			{
				Application.OpenURL("http://policy.example/en/privacy-policy");
			}

		}
	}
}

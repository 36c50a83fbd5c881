/*
 * On enable, writes the current language's server code into the first child's UILabel.
 */
using UnityEngine;

public class FENNOVO_LocateRealm : MonoBehaviour 
{
	void OnEnable()
	{
		transform.GetChild(0).GetComponent<UILabel>().text = I2.Loc.FENNOVO_Localization.LangsToServerValue(I2.Loc.FENNOVO_Localization.currentLang);
	}

}

/*
 * Renders one clan history entry from a string dictionary. SetData reads the event code, two
 * player names, a data value and a date; missing keys stay empty and the code stays at -1. The
 * code picks a localization template, which receives the colored date and names, and unknown codes
 * show "---". Afterwards the row's widget and collider are sized to fit the label.
 */
using System.Collections.Generic;
using GameCore.Common;
using UnityEngine;
using GameCore.Tools;

using GameCore.UI.Clan;
using GameCore.Data;

public class UIClanHistory_ElementUnlimited : FENNOVO_UnlimitedList_Element
{
	public UILabel mainlabel;
	string cPlayer = "[5690AE]";
	string cNormal = "[9EA19E]";

	string cAlert = "[DD463E]";
	string cGood = "[42A94B]";

	public override void SetData(Dictionary<string,string> data)
	{
		
		int code = -1;
		string pname1 = string.Empty;
		string pname2 = string.Empty;
		string vl = string.Empty;
		string date = string.Empty;
		if(data.ContainsKey("code"))
		{ 
			// int.Parse throws on a non-numeric code; an absent key keeps -1 and falls to the
			// default branch.
			code = int.Parse(data["code"]);
		}
		if(data.ContainsKey("player_name"))
		{
			pname1 = data["player_name"];
		}
		if(data.ContainsKey("player_name2"))
		{
			pname2 = data["player_name2"];
		}
		if(data.ContainsKey("data"))
		{
			vl = data["data"];
		}
		if(data.ContainsKey("date"))
		{
			date = data["date"];
		}
		switch(code)
		{
			case 1://Clan founded
				mainlabel.text = string.Format(I2.Loc.ScriptLocalization.clan_history_founded, AddName(date, cNormal) + " " + AddName(pname1, cPlayer), AddName(vl, cNormal));
				break;
			case 2: //New player joined <нику> clan.
				mainlabel.text = string.Format(I2.Loc.ScriptLocalization.clan_history_addPlayer, AddName(date, cNormal) + " " + AddName(pname1, cPlayer),AddName(pname2, cPlayer));
				break;
			case 3: //Player exit
				// Equal names use the exitClan template with one name; different names use
				// exitClanForce, with the second name as another argument.
				if(pname1 == pname2)
				{
					mainlabel.text = string.Format(I2.Loc.ScriptLocalization.clan_history_exitClan, AddName(date, cNormal) + " " + AddName(pname1, cPlayer) + cAlert);
				}
				else
				{
					mainlabel.text = string.Format(I2.Loc.ScriptLocalization.clan_history_exitClanForce, AddName(date, cNormal) + " " + AddName(pname1, cPlayer) + cAlert,AddName(pname2, cPlayer));
				}
				break;
			case 4: //Player rank UP
				// vl holds a rank number and is lowered by one for GetRangName, e.g. "3" gives 2;
				// int.Parse throws if the data key is missing or non-numeric.
				mainlabel.text = string.Format(I2.Loc.ScriptLocalization.clan_history_rangPlus, AddName(date, cNormal) + " " + AddName(pname1, cPlayer) + cGood, AddName(pname2, cPlayer),
							StringTools.GetRangName(int.Parse(vl) - 1));
				break;
			case 5: //Player rank DOWN
				mainlabel.text = string.Format(I2.Loc.ScriptLocalization.clan_history_rangMinus, AddName(date, cNormal) + " " + AddName(pname1, cPlayer) + cAlert, AddName(pname2, cPlayer),
							StringTools.GetRangName(int.Parse(vl) - 1));
				break;
			case 6: //Name wos change to <словоA>.
				mainlabel.text = string.Format(I2.Loc.ScriptLocalization.clan_history_changeName, AddName(date, cNormal) + " " + AddName(pname1, cPlayer),Addtag(vl));
				break;
			case 7: //Description was changed
				mainlabel.text = string.Format(I2.Loc.ScriptLocalization.clan_history_changeAbout, AddName(date, cNormal) + " " + AddName(pname1, cPlayer), Addtag(vl));
				break;
			case 8:
				// Code 8 has no template: the data text follows the date in the good color.
				mainlabel.text = AddName(date, cNormal) + " " + cGood + vl;
				break;
			default:
				mainlabel.text = "---";
				break;
		}
		// Updating the label first makes its height current before sizing. The collider matches
		// the widget width and is 20 units taller, e.g. a 40-unit label gives a 60-unit collider.
		mainlabel.UpdateNGUIText();
		GetComponent<UIWidget>().height = mainlabel.height;
		GetComponent<BoxCollider>().size = Vector3.right * GetComponent<UIWidget>().width + Vector3.up * (GetComponent<UIWidget>().height + 20);

	}

	/// <summary>
	/// Wraps txt in the given color tag and switches back to cNormal, e.g. AddName(x, cPlayer)
	/// yields cPlayer + x + cNormal, so text after it is in the normal color.
	/// </summary>
	string AddName(string txt, string col)
	{
		return col + txt + cNormal;
	}
	string Addtag(string txt)
	{
		return "\"" + txt + "\"";
	}



	void OnDestroy()
	{

	}
	void Update ()
	{
	}
}

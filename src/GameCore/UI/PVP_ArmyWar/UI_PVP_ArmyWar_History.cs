/*
 * Fills a summary card for one finished army war from a JSON response and shows it. The card holds
 * the winner's crest and name, the start date, pluralized hero and clan counts, and up to ten
 * winning clan names. OnClose plays the card's close sound and effect.
 */
using UnityEngine;
using I2.Loc;
using MiniJSON;

namespace GameCore.UI.PVP_ArmyWar
{
public class UI_PVP_ArmyWar_History : MonoBehaviour
{
	public UI2DSprite sprGerb;
	public UILabel labelDate;
	public UILabel labelMembers;
	public UILabel labelWinnerArmy;
	public UILabel labelWinnerClans;

	public void Set (JSONObject response)
	{
		// winnerId is 1-based and defaults to the first army.
		sprGerb.sprite2D = UI_PVP_ArmyWar.Inst.Gerbs[response.DefGetInt("winnerId", 1)-1].sprite2D;
		labelWinnerArmy.text = UI.PVP_ArmyWar.UI_PVP_ArmyWar.GetArmyName(response.DefGetInt("winnerId", 1)-1, false, false);
		labelDate.text = Tools.StringTools.ReturnDate(response.DefGetInt("startTime", 0));
		int countHeroes = response.DefGetInt("countUsers", 0);
		int countClans = response.DefGetInt("countClans", 0);
		// GetCorrectNumberDescription chooses among the given localized forms by count, and the
		// chosen form receives the count through string.Format.
		string membersString = string.Format(Tools.StringTools.GetCorrectNumberDescription(countHeroes, ScriptLocalization.Get("Участвовал_1_герой"), ScriptLocalization.Get("Участвовало_2_героя"), ScriptLocalization.Get("Участвовало_много_героев")), countHeroes.ToString());
		membersString += " " + string.Format(Tools.StringTools.GetCorrectNumberDescription(countClans, ScriptLocalization.Get("из_1_клана"), ScriptLocalization.Get("из_2_кланов")), countClans.ToString());
		labelMembers.text = membersString;

		string winnerClanString = string.Empty;
		int countWinnerClans = response.DefGetInt("winnerClanCount", 0);
		// At most ten names are joined with commas. The trailing localized suffix depends on
		// winnerClanCount, not on how many names the array holds.
		if (response.ContainsKey("topCmdClans"))
		{
			MiniJSON.JSONArray listArr = response.GetArray("topCmdClans");
			int counter = 0;
			if (listArr.Length > 0)
			{
				winnerClanString = ScriptLocalization.Get("Кланы") + "\n";
                foreach (object jsonValue in listArr)
				{
					if (counter > 0)
						winnerClanString += ", ";
					winnerClanString += Tools.StringTools.RemoveTagsOnEnd(jsonValue.ToString());
					counter++;
					if (counter >= 10)
						break;
				}
			}
			if (countWinnerClans > 10)
			{
				winnerClanString += " " + ScriptLocalization.Get("и другие");
			}

		}
		labelWinnerClans.text = winnerClanString;

		gameObject.SetActive(true);
	}
	/// <summary>
	/// Returns early when the card is already hidden, so the close effect does not play a second
	/// time.
	/// </summary>
	public void OnClose()
	{
		if (!gameObject.activeSelf)
			return;

		GetComponent<Animations.TweenShowManager>().PlayCloseSound();
		GetComponent<Animations.TweenShowManager>().closeEffect();
	}
}

}

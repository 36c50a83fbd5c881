/*
 * Fills one row of the clan building bonus list from a BuildBonus and handles clicks on that row.
 * Set dims rows whose building is neither built nor under construction. It then builds one colored
 * multi-line label from the building name, any remaining build time, the bonus description and an
 * optional gold or silver bonus line. Finally it sizes the background to the label. Bonus
 * placeholders in the description are substituted twice: first by the scene's UIClanBuildingPanel,
 * then by PastBonusCount here. OnGoToBuild sends a Clan_build request only while the static
 * canGoToBuild flag is set, which the bonus list sets when the shown clan is the player's own.
 */
using GameCore.Common;
using System;
using GameCore.Data;
using GameCore.UI.Maniken;
using GameCore.Tools;
using FENNOVO;
using GameCore.UI;
using I2.Loc;

namespace GameCore.UI.Clan
{
	public class UIBuildingBonusPanel : UnityEngine.MonoBehaviour
	{
		public UnityEngine.GameObject background;
		[UnityEngine.SerializeField]
		UnityEngine.GameObject addBonusSilver;
		[UnityEngine.SerializeField]
		UnityEngine.GameObject addBonusGold;
		public UILabel allText;
		[UnityEngine.SerializeField]
		private UI2DSprite buildIcon;
		private BuildBonus build_bonus;
		private BuildingType type;
		public UILabel buildLevel;
		public UnityEngine.GameObject buildLevelPanel;
		/// <summary>
		/// Shared by every row; UIClanBonusPanel.Set(ClanBuildingsInfo) sets it before filling any
		/// row, so all rows follow the clan currently shown.
		/// </summary>
		public static bool canGoToBuild = false;
		public const string activeColor = "[C6C6C6]";
		public const string inactiveColor = "[575757]";
		public const string descriptionColor = "[969696]";
		public const string goldColor = "[F7C80E]";
		public const string silverColor = "[FFFFFF]";

		/// <summary>
		/// With a positive bonus, {dbonus} and {bonus} become a signed percentage and {tbonus} an
		/// unsigned one; for bonus 5 they read "+5" and "5" followed by the localized "%" string.
		/// With zero or a negative bonus, every placeholder becomes a fixed Russian word, or
		/// nothing in the case of {на}. Text without placeholders is returned unchanged.
		/// </summary>
		public string PastBonusCount(string str, float bonus)
		{
			string temppast = str;
			if(bonus > 0)
			{
				temppast = temppast.Replace("{на}", "на");
				temppast = temppast.Replace("{dbonus}", "+" + bonus.ToString() + I2.Loc.ScriptLocalization.Get("%"));
				temppast = temppast.Replace("{tbonus}", bonus.ToString() + I2.Loc.ScriptLocalization.Get("%"));
				temppast = temppast.Replace("{bonus}", "+" + bonus.ToString() + I2.Loc.ScriptLocalization.Get("%"));
			}
			else
			{
				temppast = temppast.Replace("{на}", string.Empty);
				temppast = temppast.Replace("{dbonus}", "Дает бонус");
				temppast = temppast.Replace("{tbonus}", "бонус");
				temppast = temppast.Replace("{bonus}", "бонус");
			}
			return temppast;
		}
		/// <summary>
		/// Runs the same substitution through the UIClanBuildingPanel held by the current scene
		/// state instead of through this row's own PastBonusCount.
		/// </summary>
		public string PastBonusValueCount(string str, float bonus)
		{
			return GameCore.Common.ActionManager.Instance.State.GetSceneComponent<UIClanBuildingPanel>().PastBonusCount(str, bonus);
		}
		public void Set(BuildBonus info)
		{
			build_bonus = info;
			string textColor = activeColor;
			string descColor = descriptionColor;
			// A building counts as present once it has a level or is under construction. Otherwise
			// the background is nearly invisible, the icon alpha drops to 100/255 and all text
			// uses inactiveColor.
			if(info.level > 0 || info.in_progress)
			{
				background.GetComponent<UI2DSprite>().alpha = 1f;
				buildIcon.color = new UnityEngine.Color32(255, 255, 255, 255);
			}
			else
			{
				background.GetComponent<UI2DSprite>().alpha = 0.01f;
				textColor = inactiveColor;
				descColor = inactiveColor;
				buildIcon.color = new UnityEngine.Color32(255, 255, 255, 100);
			}
			// build_id is 1-based, while BuildingType and the icons array start at 0, so build_id
			// 1 maps to type 0 and icons[0].
			BuildingType type = (BuildingType)(info.build_id - 1);
			allText.text = textColor + UIClanBuildingPanel.GetBuildingName(type);
			// Both branches append the same remaining build time in parentheses, so every building
			// under construction shows its countdown.
			if(info.in_progress && info.level < 1)
			{
				allText.text += descColor + " (" + StringTools.SecondsToCooldown(info.time_to_build) + ")";
			}
			else if(info.in_progress && info.level > 0)
			{
				allText.text += descColor + " (" + StringTools.SecondsToCooldown(info.time_to_build) + ")";
			}
			buildLevelPanel.SetActive(info.level > 0);
			buildLevel.text = info.level.ToString();
			string str = string.Empty;
			if(info.level > 0)
			{
				str = PastBonusValueCount(UIClanBuildingPanel.GetBuildingDescriptions((BuildingType)(info.build_id - 1)), info.bonus);
			}
			else
			{
				str = PastBonusValueCount(UIClanBuildingPanel.GetBuildingDescriptionsUnbuild((BuildingType)(info.build_id - 1)), info.bonus);
			}
			// Removes this color tag from the description so that descColor, chosen above, sets
			// the colour of the description.
			str = str.Replace("[896949]", string.Empty);
			allText.text += "\n" + descColor + PastBonusCount(str, info.bonus);
			buildIcon.sprite2D = UIClanBonusPanel.clanBuildingData.icons[info.build_id - 1];
			addBonusGold.SetActive(info.bonus_type == "gold");
			addBonusSilver.SetActive(info.bonus_type == "silver");
			if(info.bonus_type == "gold")
			{
				allText.text += "\n [F7C80E]" + "    " + I2.Loc.ScriptLocalization.Get("clan.build.goldBonus");
			}
			else if(info.bonus_type == "silver")
			{
				allText.text += "\n [FFFFFF]" + "    " + I2.Loc.ScriptLocalization.Get("clan.build.silverBonus");
			}
			allText.UpdateNGUIText();
			// UpdateNGUIText runs first so allText.height reflects the new text. The background is
			// the label height plus 25, with a floor of 125: a label 80 high gives 125, one 140
			// high gives 165. UIClanBonusPanel.Update stacks rows by these heights.
			background.GetComponent<UIWidget>().height = allText.height > 100 ? allText.height + 25 : 125;
		}
		public void OnGoToBuild()
		{
			if(!canGoToBuild)
			{
				return;
			}
			// Unbuilt buildings only get a tooltip; a built or in-progress one sends the clan id
			// and build_id to the Clan_build request.
			if(build_bonus.level > 0 || build_bonus.in_progress)
			{
				GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
				ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_build, new int[] { build_bonus.clan_info.id, build_bonus.build_id });
			}
			else
			{
				GameCore.UI.Tooltip.UITooltip.Show(I2.Loc.ScriptLocalization.tooltip_noBuilding);
			}
		}
	}
}

/*
 * Builds the clan building detail panel from a PanelData snapshot. set picks the localized name,
 * description and icon from build_id and animates the clan treasury. It then stacks action rows
 * (speed-up, gold and silver buffs, upgrade, build) through addUpgradePannel, which also resizes
 * the frame and moves the panel. The static inst property and CheckShown give other code the scene
 * instance and let it close the panel while the state machine is in ClanBuilPanel. OnClose returns
 * to the clan bonus panel, to a reloaded clan view when buildChanged is set, or to the cached clan
 * main panel.
 */
using UnityEngine;
using System.Collections.Generic;
using GameCore.Tools;
using GameCore.Common;
using I2.Loc;

using GameCore.UI.Animations;
using GameCore.UI.Common;
using GameCore.Data;


namespace GameCore.UI.Clan
{
	public class UIClanBuildingPanel : UIClanChildPanel,UIRootNode
	{
		#region SINGLETON

		private static UIClanBuildingPanel instValue;
		/// <summary>
		/// Looks up the panel through ActionManager's scene state on first use and caches it.
		/// Unity's == treats a destroyed component as null, so a destroyed instance is looked up
		/// again on the next access.
		/// </summary>
		public static UIClanBuildingPanel inst
		{
			get
			{
				if (instValue == null)
					instValue = ActionManager.Instance.State.GetSceneComponent<UIClanBuildingPanel>();
				return instValue;
			}
		}

		#endregion SINGLETON
		#region CHECK_SHOWN

		/// <summary>
		/// Returns true only when the state is ClanBuilPanel and the panel's GameObject is active.
		/// With isClose true it also runs OnClose before returning. Reading inst here may trigger
		/// the scene lookup.
		/// </summary>
		public static bool CheckShown(bool isClose) 
		{
			if (StateMachine.inst.state==StateMachine.GameState.ClanBuilPanel &&  UIClanBuildingPanel.inst.gameObject.activeSelf )
			{
				if (isClose)
				{
					inst.OnClose();
				}
				return true;
			}
			return false;
		}
		#endregion CHECK_SHOWN

		/// <summary>
		/// Snapshot of one building for set. Numeric fields default to -1 so set can treat them as
		/// absent. Costs and buffs produce action rows only when greater than zero, and gold_speed
		/// equal to -1 selects the speed-up row without a gold price.
		/// </summary>
		public class PanelData
		{
			public int build_id;
			public int level;
			public int level_max;
			public bool in_progress;
			public int time_to_build;
			public ClanInfo clan_info = new ClanInfo();
			/// <summary>
			/// Percent filled in by PastBonusCount; a value of zero or less is logged as an error
			/// and the description text is left unformatted.
			/// </summary>
			public float bonus = -1f;
			public float next_bonus = -1f;
			/// <summary>
			/// Compared against "gold" and "silver" in set; any other value, including this
			/// default, shows no active-bonus line.
			/// </summary>
			public string bonus_type = "null";
			public int upgrade_silver = -1;
			public int upgrade_gold = -1;
			public int gold_speed = -1;
			public int gold_build = -1;
			public int buff_gold = -1;
			public int buff_silver = -1;
			/// <summary>
			/// Total build duration handed to the speed-up row together with time_to_build.
			/// </summary>
			public int build_length = 1;
			/// <summary>
			/// Buff duration in seconds; set shows it in whole hours by integer division, e.g. 5400
			/// shows as 1.
			/// </summary>
			public int buff_gold_time = -1;
			public int buff_silver_time = -1;
			/// <summary>
			/// Seconds left on the active bonus, formatted by StringTools.SecondsToCooldown in the
			/// gold or silver bonus line.
			/// </summary>
			public int time_to_buff = -1;
		}

		public PanelData panel_data;

		public Color cSilverBonus;
		public Color cGoldBonus;
		public Color cNoBonus;
		public Color cNoBonusLight;

		/// <summary>
		/// NGUI color tag put in front of descriptions and row captions.
		/// </summary>
		public static string strColorBuildProccess = "[969696]"; // серый чувак.

		[TextAreaAttribute] public string[] buildDescriptionsUnbuild; //для неотстроенных строений
		
		[TextAreaAttribute] public string[] buildDescriptions;
		[TextAreaAttribute] public string[] upgradeDescriptions;
		/// <summary>
		/// Derived in set as build_id - 1, so build_id 1 maps to the first BuildingType value.
		/// </summary>
		private BuildingType type;

		/// <summary>
		/// Maps a building type to its localized name; a type other than the five listed returns an
		/// empty string.
		/// </summary>
		public static string GetBuildingName(BuildingType T)
		{
			switch (T)
			{
				case BuildingType.Academy:			return ScriptLocalization.clan_build_academy;
				case BuildingType.WisdomArchive:	return ScriptLocalization.clan_build_archive;
				case BuildingType.MagicShop:		return ScriptLocalization.clan_build_magic;
				case BuildingType.TrophyHall:		return ScriptLocalization.clan_build_trophy;
				case BuildingType.Armory:			return ScriptLocalization.clan_build_weaponary;
			}
			return string.Empty;
		}
		
		/// <summary>
		/// Localized description for a building with level 0, with the same empty-string fallback.
		/// </summary>
		public static string GetBuildingDescriptionsUnbuild(BuildingType T) //для неотстроенных строений
		{
			switch (T)
			{
				case BuildingType.Academy:			return ScriptLocalization.clan_build_academyDescr;
				case BuildingType.WisdomArchive:	return ScriptLocalization.clan_build_archiveDescr;
				case BuildingType.MagicShop:		return ScriptLocalization.clan_build_magicDescr;
				case BuildingType.TrophyHall:		return ScriptLocalization.clan_build_trophyDescr;
				case BuildingType.Armory:			return ScriptLocalization.clan_build_weaponaryDescr;
			}
			return string.Empty;
		}
		
		/// <summary>
		/// Localized bonus text that PastBonusCount uses as a format string, with {0} receiving the
		/// bonus percent.
		/// </summary>
		public static string GetBuildingDescriptions(BuildingType T)
		{
			switch (T)
			{
				case BuildingType.Academy:			return ScriptLocalization.clan_build_bonus_expClan;
				case BuildingType.WisdomArchive:	return ScriptLocalization.clan_build_bonus_expSelf;
				case BuildingType.MagicShop:		return ScriptLocalization.clan_build_bonus_silver;
				case BuildingType.TrophyHall:		return ScriptLocalization.clan_build_bonus_paramsTrophy;
				case BuildingType.Armory:			return ScriptLocalization.clan_build_bonus_expReforge;
			}
			return string.Empty;
		}

		/// <summary>
		/// Returns the same terms as GetBuildingDescriptions; set fills them with next_bonus for
		/// the upgrade and build rows.
		/// </summary>
		public static string GetBuildingUpgradeDescriptions(BuildingType T)
		{
			switch (T)
			{
				case BuildingType.Academy:			return ScriptLocalization.clan_build_bonus_expClan;
				case BuildingType.WisdomArchive:	return ScriptLocalization.clan_build_bonus_expSelf;
				case BuildingType.MagicShop:		return ScriptLocalization.clan_build_bonus_silver;
				case BuildingType.TrophyHall:		return ScriptLocalization.clan_build_bonus_paramsTrophy;
				case BuildingType.Armory:			return ScriptLocalization.clan_build_bonus_expReforge;
			}
			return string.Empty;
		}


		public enum BonusType { empty = 0, Silver, Gold }

		//ссылки на объекты
		public UILabel caption;
		public UILabel description;
		public GameObject objResAnchor;
		public UILabel gold;
		public UILabel silver;
		public UILabel levelText;
		public Sprite[] icons;
		public UI2DSprite buildIcon;
		public GameObject additionalCheckText;
		public UI2DSprite icoCheckText;
		public GameObject boarderFrame;
		public GameObject upgradePanels;
		public GameObject upgradePanelPrefub;

		/// <summary>
		/// Rows spawned by addUpgradePannel; its Count decides where the next row goes and how tall
		/// the frame becomes.
		/// </summary>
		public List<GameObject> upPanels = new List<GameObject>();

		public string waitTime(int seconds)
		{
			return ((seconds / 3600).ToString() + ":" + (seconds / 60).ToString() + ":" + (seconds % 60).ToString());
		}
		
		/// <summary>
		/// Treats str as a format string. {0} becomes "+" plus the bonus plus the localized percent
		/// term, in the gold color and followed by the normal color, e.g. bonus 5 gives "+5" and
		/// the percent term. With a bonus of zero or less it logs an error and returns str
		/// unchanged, braces included.
		/// </summary>
		public string PastBonusCount(string str, float bonus)
		{
			string STR = str;
			if(bonus <= 0)
			{
				Debug.LogError("UIClanBuildingPanel: Wrong BONUS = "+bonus);
			}
			else
			{
				STR = string.Format(StringTools.GetColorHash(cNoBonus) + str, StringTools.GetColorHash(cGoldBonus) + "+" + bonus.ToString() + ScriptLocalization.Get("%") + StringTools.GetColorHash(cNoBonus));
			}
			return STR;
		}
		
		/// <summary>
		/// Fills every widget from pdata and keeps pdata in panel_data, which OnClose later reads
		/// for the clan id.
		/// </summary>
		public void set(PanelData pdata)
		{
			panel_data = pdata;
			// build_id is 1-based; the enum cast and the icons index both subtract 1, so build_id
			// must lie between 1 and icons.Length.
			type = (BuildingType)(pdata.build_id - 1);

			caption.text = GetBuildingName(type);
			// Hides the level badge's parent for a building with level 0.
			levelText.gameObject.transform.parent.gameObject.SetActive(pdata.level > 0);
			levelText.text = pdata.level.ToString() + " " + ScriptLocalization.stats_levelShort + ".";

			buildIcon.sprite2D = icons[pdata.build_id-1];
			buildIcon.color=Color.white;
			// A building that is neither built nor under construction gets the cNoBonus tint; one
			// under construction stays white.
			if(pdata.level<1 && !pdata.in_progress)
			{
				buildIcon.color=cNoBonus;
			}
			
			// A building with level 0 uses the unbuilt wording. Both branches fill the percent
			// from pdata.bonus.
			if(pdata.level<1)
			{
				description.text = strColorBuildProccess+PastBonusCount(GetBuildingDescriptionsUnbuild((BuildingType)(pdata.build_id - 1)),pdata.bonus);
			}
			else
			{
				description.text = strColorBuildProccess+PastBonusCount(GetBuildingDescriptions((BuildingType)(pdata.build_id - 1)),pdata.bonus);
			}
			Debug.Log("Задать значения в казне клана: золото="+pdata.clan_info.clanGold+" серебро="+pdata.clan_info.clanSilver);
			// Treasury amounts are animated by TweenValue on each label rather than written into
			// the text.
			gold.gameObject.GetComponent<TweenValue>().Play(pdata.clan_info.clanGold);
			silver.gameObject.GetComponent<TweenValue>().Play(pdata.clan_info.clanSilver);


			// Destroys the rows from any previous call before new ones are added; without it, rows
			// would pile up and the frame would keep growing.
			addUpgradePannel(null);
			additionalCheckText.SetActive(false);
			icoCheckText.gameObject.SetActive(false);
			// The treasury resource anchor is shown only for a clan_rank_id of 2 or less.
			GeneralPrefs.SetObjActive(objResAnchor,panel_data.clan_info.clan_rank_id<=2);

			// A rank id above 7 stops here. There is no bonus line and there are no action rows,
			// and this call does not activate upgradePanels. The frame keeps the empty-list size
			// from the clearing call.
			if(pdata.clan_info.clan_rank_id>7)
			{
				Debug.Log("покинуть метод");
				return;
			}
			
			// An active gold bonus shows +100% with its remaining time. This also activates
			// additionalCheckText, which the gold buff row below reads to choose the extend or the
			// activate wording.
			if( pdata.bonus_type == "gold")
			{
				description.text += "\n";
				additionalCheckText.SetActive(true);
				additionalCheckText.GetComponent<UILabel>().text = "    " +
																	ScriptLocalization.main_bonus + " +100" + ScriptLocalization.Get("%") + " (" +
																	StringTools.SecondsToCooldown(pdata.time_to_buff) + ")"; // time in seconds -> format
				additionalCheckText.GetComponent<UILabel>().color = cGoldBonus;
				icoCheckText.color = cGoldBonus;
				icoCheckText.gameObject.SetActive(true);
			}
			else if(pdata.bonus_type == "silver")
			{
				// An active silver bonus works the same way, with +30% and the silver color.
				description.text += "\n";
				additionalCheckText.SetActive(true);
				additionalCheckText.GetComponent<UILabel>().text = "    " +
																	ScriptLocalization.main_bonus + " +30" + ScriptLocalization.Get("%") + " (" +
																	StringTools.SecondsToCooldown(pdata.time_to_buff) + ")"; // time in seconds -> format
				additionalCheckText.GetComponent<UILabel>().color = cSilverBonus;
				icoCheckText.color = cSilverBonus;
				icoCheckText.gameObject.SetActive(true);
			}
			else if(pdata.level < 1 && !pdata.in_progress)
			{
				// With no bonus and nothing built or in progress, the no-build tooltip is shown in
				// the light color, without the icon.
				description.text += "\n";
				additionalCheckText.SetActive(true);
				additionalCheckText.GetComponent<UILabel>().text = ScriptLocalization.clan_tooltip_noBuild;
				additionalCheckText.GetComponent<UILabel>().color = cNoBonusLight;
			}
			
			// обработка действий и продлить
			#region BONUS_BEHAIVIOR
			if(pdata.gold_speed > 0)
			{
				// Speed-up row with a gold price, offered while gold_speed is positive. The
				// caption says building or upgrading depending on whether the level is still 0.
				UIBuildUpgrade.UpgradeInfo sui = new UIBuildUpgrade.UpgradeInfo();
				sui.clan_info = pdata.clan_info;
				sui.uType = UIBuildUpgrade.UpgradeType.speed;
				sui.buildType = pdata.build_id;
				sui.upgradeCount = pdata.gold_speed;
				if(pdata.level<1)
				{
					sui.description =strColorBuildProccess+ ScriptLocalization.clan_build_building +":";
					sui.progressText = strColorBuildProccess+ScriptLocalization.clan_build_building +":";
				}
				else
				{
					sui.description = strColorBuildProccess+ScriptLocalization.clan_build_upgrading +":";
					sui.progressText = strColorBuildProccess+ScriptLocalization.clan_build_upgrading +":";
				}
				sui.secToComplete = pdata.time_to_build;
				sui.secLength = pdata.build_length;
				sui.buttonText = ScriptLocalization.main_speedUp;
				sui.levelUp = true;
				sui.goldValue = true;
				addUpgradePannel(sui);
			}
			// Speed-up row without a price, added when time remains and gold_speed is exactly -1.
			// It never appears together with the row above, since gold_speed cannot be both
			// positive and -1. upgradeCount is not set here; gold_speed is passed instead.
			if(pdata.time_to_build > 0 && pdata.gold_speed == -1)
			{
				UIBuildUpgrade.UpgradeInfo sui = new UIBuildUpgrade.UpgradeInfo();
				sui.clan_info = pdata.clan_info;
				sui.uType = UIBuildUpgrade.UpgradeType.speed;
				sui.buildType = pdata.build_id;
				sui.gold_speed = pdata.gold_speed;
				if(pdata.level<1)
				{
					sui.description =strColorBuildProccess+ ScriptLocalization.clan_build_building +":";
					sui.progressText = strColorBuildProccess+ScriptLocalization.clan_build_building +":";
				}
				else
				{
					sui.description = strColorBuildProccess+ScriptLocalization.clan_build_upgrading +":";
					sui.progressText = strColorBuildProccess+ScriptLocalization.clan_build_upgrading +":";
				}
				sui.secToComplete = pdata.time_to_build;
				sui.secLength = pdata.build_length;
				sui.buttonText = ScriptLocalization.main_speedUp;
				sui.levelUp = true;
				sui.goldValue = true;
				addUpgradePannel(sui);
			}
			// Gold buff row. The duration is shown in whole hours, e.g. buff_gold_time 7200 shows
			// 2. The +100% caption goes into clan_build_bonusAdditional, followed by either the
			// extend or the activate template.
			if(pdata.buff_gold > 0)
			{
				UIBuildUpgrade.UpgradeInfo sui = new UIBuildUpgrade.UpgradeInfo();
				sui.clan_info = pdata.clan_info;
				sui.uType = UIBuildUpgrade.UpgradeType.buff;
				sui.buildType = pdata.build_id;
				string ssTimeToBuffAdditional = string.Format(StringTools.GetColorHash(cNoBonusLight) + "{0}{1}", (pdata.buff_gold_time / 3600), ScriptLocalization.main_time_hours);
				string ssBonusAdditionalCaption = StringTools.GetColorHash(cNoBonusLight) + " +100" + ScriptLocalization.Get("%") + "\n" + StringTools.GetColorHash(cNoBonus);

				// additionalCheckText is active after a gold or silver bonus line or the no-build
				// tooltip; in those cases the extend wording is used.
				if(additionalCheckText.gameObject.activeSelf)
				{
					sui.description = StringTools.GetColorHash(cNoBonus) + string.Format(ScriptLocalization.clan_build_bonusAdditional,ssBonusAdditionalCaption) +
																				string.Format(ScriptLocalization.clan_build_bonusExtend, ssTimeToBuffAdditional);
				}
				else
				{
					sui.description = StringTools.GetColorHash(cNoBonus) + string.Format(ScriptLocalization.clan_build_bonusAdditional, ssBonusAdditionalCaption) +
																				string.Format(ScriptLocalization.clan_build_bonusActivate, ssTimeToBuffAdditional);
				}
				sui.buttonText = ScriptLocalization.clan_build_buy;
				sui.levelUp = false;
				sui.goldValue = true;
				sui.upgradeCount = pdata.buff_gold;
				addUpgradePannel(sui);
			}
			// The silver buff row always uses the extend wording, and goldValue false marks its
			// price as silver.
			if(pdata.buff_silver > 0)
			{
				UIBuildUpgrade.UpgradeInfo sui = new UIBuildUpgrade.UpgradeInfo();
				sui.clan_info = pdata.clan_info;
				sui.uType = UIBuildUpgrade.UpgradeType.buff;
				sui.buildType = pdata.build_id;
				string ssTimeToBuffAdditional = string.Format(StringTools.GetColorHash(cNoBonusLight) + "{0}{1}", (pdata.buff_silver_time / 3600), ScriptLocalization.main_time_hours);
				string ssBonusAdditionalCaption = StringTools.GetColorHash(cNoBonusLight) + " +30" + ScriptLocalization.Get("%") + "\n" + StringTools.GetColorHash(cNoBonus);
				sui.description = StringTools.GetColorHash(cNoBonus) + string.Format(ScriptLocalization.clan_build_bonusAdditional,ssBonusAdditionalCaption) +
																		string.Format(ScriptLocalization.clan_build_bonusExtend,ssTimeToBuffAdditional);
				sui.buttonText = ScriptLocalization.clan_build_buy;
				sui.levelUp = false;
				sui.goldValue = false;
				sui.upgradeCount = pdata.buff_silver;
				addUpgradePannel(sui);
			}
			// Upgrade row. When both prices are positive, the gold price is used. The caption
			// shows the next level's bonus from next_bonus.
			if(pdata.upgrade_gold > 0 || pdata.upgrade_silver > 0)
			{
				UIBuildUpgrade.UpgradeInfo sui = new UIBuildUpgrade.UpgradeInfo();
				sui.clan_info = pdata.clan_info;
				sui.uType = UIBuildUpgrade.UpgradeType.upgrade;
				sui.buildType = pdata.build_id;
				sui.levelUp = true;
				sui.goldValue = pdata.upgrade_gold > 0 ? true:false;
				if(sui.goldValue)
					sui.upgradeCount = pdata.upgrade_gold;
				else
					sui.upgradeCount = pdata.upgrade_silver;
				sui.description = PastBonusCount(GetBuildingUpgradeDescriptions((BuildingType)(pdata.build_id - 1)),pdata.next_bonus);
				sui.buttonText = ScriptLocalization.clan_build_upgrade;
				addUpgradePannel(sui);
			}
            // Only clan_rank_id 1 and 2 get the build row. The treasury block also moves by 10
            // units, keeping the same span between its top and bottom anchors (76/-62 against
            // 66/-72).
            if(panel_data.clan_info.clan_rank_id==1 || panel_data.clan_info.clan_rank_id==2)
			{
				// The build row needs a positive gold price and no construction in progress. A
				// building that is already built gets the upgrade wording; an unbuilt one gets a
				// plain "+N%" bonus line.
				if(pdata.gold_build > 0 && !pdata.in_progress)
				{
					UIBuildUpgrade.UpgradeInfo sui = new UIBuildUpgrade.UpgradeInfo();
					sui.clan_info = pdata.clan_info;
					sui.uType = UIBuildUpgrade.UpgradeType.build;
					sui.buildType = pdata.build_id;
					sui.upgradeCount = pdata.gold_build;
					if(pdata.level>0)
					{
						sui.description = PastBonusCount(GetBuildingUpgradeDescriptions((BuildingType)(pdata.build_id - 1)),pdata.next_bonus);
					}
					else
					{
						sui.description = StringTools.GetColorHash(cNoBonus)+ScriptLocalization.main_bonus+": +" + StringTools.GetColorHash(cNoBonusLight)+""+pdata.next_bonus+ScriptLocalization.Get("%");
					}
					sui.buttonText = ScriptLocalization.clan_build_buildIt;
					sui.levelUp = true;
					sui.goldValue = true;
					addUpgradePannel(sui);
				}
				gold.transform.parent.parent.GetComponent<UIWidget>().topAnchor.absolute = 76;
				gold.transform.parent.parent.GetComponent<UIWidget>().bottomAnchor.absolute = -62;
			}
			else //Уберает возможность улучшения и прокачки у рядового состава Временный вариант
			{
				gold.transform.parent.parent.GetComponent<UIWidget>().topAnchor.absolute = 66;
				gold.transform.parent.parent.GetComponent<UIWidget>().bottomAnchor.absolute = -72;
			}

			#endregion BONUS_BEHAIVIOR
			// Reached only for rank ids of 7 or less; shows the container that holds the rows.
			upgradePanels.SetActive(true);
		}


		

		/// <summary>
		/// Passing null destroys all rows and empties upPanels; any other value adds one prefab row
		/// under upgradePanels. Frame and position are recomputed either way. Height is 60 + (rows
		/// + 1) * 124, so an empty list gives 184 and one row gives 308. The panel's y is 88 - (563
		/// - height) / 2, which gives -101.5 and -39.5 for those two cases.
		/// </summary>
		public void addUpgradePannel(UIBuildUpgrade.UpgradeInfo sui)
		{
			float step = 124f;

			if( sui == null)
			{
				for(int i = 0; i < upPanels.Count ;i++)
				{
					Destroy(upPanels[i]);
				}
				upPanels.Clear();
			}
			else
			{
				GameObject go = NGUITools.AddChild(upgradePanels,upgradePanelPrefub);
				go.SetActive(true);
				// Row i sits at y = -24 - i * 124, e.g. the third row (i = 2) sits at -272.
				go.transform.localPosition = new Vector3(0f,-24f - upPanels.Count * step,0f);
				go.GetComponent<UIBuildUpgrade>().Set(sui);
				upPanels.Add(go);
			}

			int new_height = (int)(60 + (upPanels.Count + 1) * step);
			boarderFrame.GetComponent<UI2DSprite>().height = new_height;
			this.transform.localPosition = Vector3.up * (88 - (563 - new_height)*0.5f);
		}
		
		/// <summary>
		/// Checks three exits in order. Coming from the bonus panel, it refreshes that panel,
		/// switches back to it and leaves buildChanged untouched. Otherwise, if a building changed,
		/// it issues a ClanShow request for panel_data.clan_info.id and resets the flag. Failing
		/// both, it shows the cached clan main panel without a request.
		/// </summary>
		public void OnClose()
		{
			AudioManager.PlaySound(AudioManager.SoundList.Close);

            if (StateMachine.BackState==StateMachine.GameState.ClanBonuses)
            {
				ActionManager.Instance.State.GetSceneComponent<UIClanBonusPanel>().Set();
				ActionManager.Instance.State.state=StateMachine.GameState.ClanBonuses;
				return;
            }
            if (buildChanged)
            {
				GameCore.Common.ActionManager.RequestClass_add(GameCore.Common.ActionManager.RequestTypes.ClanShow, panel_data.clan_info.id);
				buildChanged=false;
            }
            else
            {
				Debug.Log("Возврат из зданий в клан");
				ActionManager.Instance.State.GetSceneComponent<UIClanMain>().ShowMainPanelCash();
				
            }
		}

		/// <summary>
		/// Plays the close sound and leaves the hiding to TweenShowManager.closeBack, without
		/// OnClose's state-dependent routing.
		/// </summary>
		public void OnCloseOld ()
		{
			AudioManager.PlaySound(AudioManager.SoundList.Close);
			gameObject.GetComponent<TweenShowManager>().closeBack();
		}
		/// <summary>
		/// Set outside this class; OnClose reads it to choose between a ClanShow request and the
		/// cached clan view.
		/// </summary>
		public bool buildChanged;
	}
}

/*
 * Fills and drives the character info window on a profile screen. SetAboutWindow takes one
 * PanelData record and writes the name, level, language, avatar, gender icon, either resources or
 * last visit, clan details and activity counters into NGUI labels with colour tags.
 * UpdateAboutTextField word-wraps the free-text about field across a fixed list of labels by
 * measuring each label's rendered width against a pixel limit. The record is kept in panel_data,
 * and the about, city and country edit dialogs read and change it later. Button handlers and the
 * loyalty and gift updates read or write the shared UIProfileMain.static_panel_data instead.
 * SetButtonsEvents wires the handlers only once.
 */
#region

using System;
using System.Collections.Generic;
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.Tools;
using GameCore.Tools.Memory;
using GameCore.UI.ShopMain;
using I2.Loc;
using UnityEngine;

#endregion

namespace GameCore.UI.ProfileMain
{
    public class UIProfileMain_CharInfoAbout : MonoBehaviour
    {
        /// <summary>
        /// Cache behind the inst property, filled on first access.
        /// </summary>
        private static UIProfileMain_CharInfoAbout instValue;

        /// <summary>
        /// Root and scale tween of the character info panel; Show/HideCharInfo use the root's
        /// UIPanel alpha to decide whether to animate.
        /// </summary>
        [Header(" == ОКНО ИНФОРМАЦИИ О ПЕРСОНАЖЕ == ", order = 1)]
        public GameObject Obj_panel_char_info;
        public TweenScale Obj_panel_char_info_TS;
        public GameObject obj_info_changeRank;

        public GameObject obj_info_res_separator;
        public GameObject obj_info_clan_separator;
        public UI2DSprite sprGender;
        public UI2DSprite sprAvatar;
        public UI2DSprite sprClanGerb;
        public UILabel L_info_name;
        public UILabel L_info_lang;
        public UILabel L_info_from_country;
        public UILabel L_info_from_town;
        public UILabel L_info_exp;
        public UILabel L_info_last_visit;
        public UILabel L_info_premium;
        public UILabel L_info_money_gold;
        public UILabel L_info_money_silver;
        public UILabel L_info_keys;
        public UILabel L_info_clan;
        public UILabel L_info_clan_name;
        public UILabel L_info_clan_stat;
        public UILabel L_info_clan_date;
        public UILabel L_info_clan_loyality;
        public UILabel L_info_gifts;
        public UILabel L_info_training;
        public UILabel L_info_skills;
        public UILabel L_info_amulet;

        public GameObject Obj_anchor_char_info;

        [Header(" == ОСНОВНЫЕ КНОПКИ == ", order = 1)]
        public FENNOVO_ExtraButton Button_info_training;

        public FENNOVO_ExtraButton Button_info_ability;
        public FENNOVO_ExtraButton Button_info_amulet;
        public FENNOVO_ExtraButton Button_info_gift;
        public UIButton B_char_info_close;

        /// <summary>
        /// Labels that receive the wrapped about text. The first one also carries the localized
        /// heading, and the last one is never filled with words, so the list needs at least two
        /// entries.
        /// </summary>
        [Header(" == НАСТРАИВАЕМОЕ ПОЛЕ О СЕБЕ == ", order = 1)]
        public List<UILabel> listAboutLabels = new List<UILabel>();
        public GameObject objChangeAbout;
        /// <summary>
        /// Pixel width a wrapped about label may reach before the next word moves to the following
        /// label.
        /// </summary>
        private const int maxWidth = 285;
        /// <summary>
        /// Set from PanelData.me; controls whether the about edit button is shown and whether an
        /// empty about field still shows its heading.
        /// </summary>
        private bool showEditButton;

        [Header(" == О СЕБЕ И ГОРОД == ", order = 1)]
        public GameObject aboutProfileDialog;

        public GameObject fromProfileDialog;
        public UILabel fromProfileDialogTitle;
        public UIInput ProfileAboutInput;
        public UIInput ProfileFromInput;
        public FENNOVO_VerticalSortingTool charInfoSortingTool;
        /// <summary>
        /// Colour tag prefixes set by SetTextColors. A label whose text equals colorText is treated
        /// as holding no words yet.
        /// </summary>
        private string textValue;
        private string colorFieldName;
        private string colorText;

        /// <summary>
        /// Record passed to SetAboutWindow; the edit dialogs read it and write their results back
        /// into it.
        /// </summary>
        private UIProfileMain.PanelData panel_data;

        /// <summary>
        /// Chooses which field WriteMessageFrom writes, since the city and country dialogs share
        /// one input. OnChangeFrom and OnChangeFromCountry set it.
        /// </summary>
        private bool isWriteCountry;

        /// <summary>
        /// Looks the component up on the same GameObject as UIProfileMain.inst the first time it is
        /// needed, so both components must sit on that object.
        /// </summary>
        public static UIProfileMain_CharInfoAbout inst
        {
            get
            {
                if (instValue == null)
                    instValue = UIProfileMain.inst.GetComponent<UIProfileMain_CharInfoAbout>();

                return instValue;
            }
        }

        /// <summary>
        /// While the clan name label is active in the hierarchy, it is marked as changed every
        /// frame, which makes NGUI rebuild its geometry continuously.
        /// </summary>
        private void Update()
        {
            if (L_info_clan_name.gameObject.activeInHierarchy)
                L_info_clan_name.MarkAsChanged();
        }

        /// <summary>
        /// Word-wraps newValue across listAboutLabels. Every label is first hidden and reset to the
        /// bare text colour. Then the heading goes into label 0, and words are appended one at a
        /// time, each measured after UpdateNGUIText. A word that pushes a label past maxWidth is
        /// taken back out and starts the next label. Once label_number reaches the last index, the
        /// loop stops and the remaining words are not shown.
        /// </summary>
        private void UpdateAboutTextField(string newValue)
        {
            textValue = newValue;
            // A null value is treated as empty so that Split and the comparisons below work.
            if (textValue == null)
                textValue = string.Empty;

            var arraySplit = textValue.Split(' ');
            foreach (var item in listAboutLabels)
            {
                item.gameObject.SetActive(false);
                item.text = colorText;
            }

            GeneralPrefs.SetObjActive(objChangeAbout, showEditButton);
            LogDisplay.LogD("objChangeAbout SET ACTIVE " + showEditButton);

            // With no text on someone else's profile, the whole block stays hidden. On the user's
            // own profile, the heading and the edit button still appear.
            if (textValue == string.Empty && !showEditButton)
                return;

            listAboutLabels[0].gameObject.SetActive(true);
            listAboutLabels[0].text = colorFieldName + string.Format(ScriptLocalization.profile_about, ":" + colorText);

            // Wrapping starts in label 0, so the first words share a line with the heading.
            var label_number = 0;
            for (var i = 0; i < arraySplit.Length; i++)
            {
                if (label_number >= listAboutLabels.Count - 1)
                    break;

                var item = listAboutLabels[label_number];

                string preText = item.text;
                // A space is added only when the label already holds a word or the heading; a
                // label that still equals colorText gets the word with no leading space.
                if(item.text != colorText)
                    item.text += " ";
                item.text += arraySplit[i];
                if (item.gameObject.activeSelf == false)
                    item.gameObject.SetActive(true);

                // Forces NGUI to recompute the label's text layout so that width reflects the text
                // just appended.
                item.UpdateNGUIText();

                if (item.width > maxWidth)
                {
                    item.text = preText;
                    label_number++;
                    // Example with four labels: when label 1 overflows, label_number becomes 2 and
                    // the word moves there. When label 2 overflows, label_number becomes 3, which
                    // fails this test, so nothing more is placed and the next loop pass breaks.
                    if (label_number < listAboutLabels.Count - 1)
                    {
                        listAboutLabels[label_number].gameObject.SetActive(true);
                        listAboutLabels[label_number].text += arraySplit[i];

                        var strEndWord = string.Empty;
                        // A single word too wide for an empty label is cut from the end, one
                        // character at a time, until the label fits. The removed characters are
                        // collected in order in strEndWord.
                        while (listAboutLabels[label_number].width > maxWidth)
                        {
                            int length = listAboutLabels[label_number].text.Length;
                            strEndWord = listAboutLabels[label_number].text[length - 1] + strEndWord;
                            listAboutLabels[label_number].text = listAboutLabels[label_number].text.Substring(0, length - 1);
                            listAboutLabels[label_number].UpdateNGUIText();
                        }
                        // The cut-off tail replaces the current word, and i-- makes the loop
                        // handle it again. On that pass it overflows the now-full label and moves
                        // on to the next one. Example: "abcdefXYZ" leaves "abcdef" here and
                        // retries "XYZ".
                        if(strEndWord != string.Empty)
                        {
                            arraySplit[i] = strEndWord;
                            i--;
                        }
                    }
                }
            }

            // The edit button is parented to the last label reached. It sits near the left edge
            // when that label holds no words, and otherwise 5 pixels right of the text, in both
            // cases raised by 4.
            if (showEditButton)
            {
                objChangeAbout.transform.parent = listAboutLabels[label_number].transform;
                if (listAboutLabels[label_number].text == colorText)
                    objChangeAbout.transform.localPosition = Vector3.right * -4 + Vector3.up * 4;
                else
                    objChangeAbout.transform.localPosition = Vector3.right * (listAboutLabels[label_number].width + 5) + Vector3.up * 4;
            }
        }

        /// <summary>
        /// Both arguments are colour tag prefixes. They must be set before UpdateAboutTextField
        /// runs, because it uses them for every label reset and for the heading.
        /// </summary>
        public void SetTextColors(string cFieldName, string cText)
        {
            colorFieldName = cFieldName;
            colorText = cText;
        }

        /// <summary>
        /// Animates only when the panel is fully opaque, so calling this while hidden or mid-fade
        /// does nothing.
        /// </summary>
        public void HideCharInfo()
        {
            if (Obj_panel_char_info.GetComponent<UIPanel>().alpha == 1.0f)
            {
                AudioManager.PlaySound(AudioManager.SoundList.WindowOpens);
                UIProfileMain.inst.TweenAnimation(Obj_panel_char_info, false, Obj_panel_char_info.GetComponent<UIPanel>().alpha, Obj_panel_char_info_TS);
            }
        }

        /// <summary>
        /// Runs only from fully transparent. It first closes the trophies big panel and item info,
        /// then activates the panel before starting the show tween, and passes -1 where
        /// HideCharInfo passes the current alpha.
        /// </summary>
        public void ShowCharInfo()
        {
            if (Obj_panel_char_info.GetComponent<UIPanel>().alpha == 0)
            {
                AudioManager.PlaySound(AudioManager.SoundList.WindowOpens);
                UIProfileMain.Trophies.HideBigPanel();
                UIProfileMain.inst.HideItemInfo();
                Obj_panel_char_info.SetActive(true);
                UIProfileMain.inst.TweenAnimation(Obj_panel_char_info, true, -1, Obj_panel_char_info_TS);
            }
        }

        /// <summary>
        /// инициализирует окно информации о персонаже
        /// </summary>
        public void SetAboutWindow(UIProfileMain.PanelData data)
        {
            // Stored before anything else so the city and country updates and the edit dialogs
            // work on this record.
            panel_data = data;
            SetTextColors(UIProfileMain.ColorSpritePrefabCollection.colorCharInfoField.GetColorHash(), UIProfileMain.ColorSpritePrefabCollection.colorCharInfoText.GetColorHash());

            // Must be set before UpdateAboutTextField, which reads it to decide on the edit button
            // and the empty case.
            showEditButton = data.me;
            UpdateAboutTextField(data.about);
            L_info_name.text = UIProfileMain.ColorSpritePrefabCollection.colorCharInfoName.GetColorHash() + data.Str_name + ", " + string.Format(ScriptLocalization.Get("stats.level_0"), data.level.ToString());
            L_info_lang.text = "[969696]" + ScriptLocalization.Get("Язык") + ": [aac1d4]" + FENNOVO_Localization.LangsToStringValue(data.lang);
            // A child label at path "Spr/L" shows the server form of the language next to the
            // readable name.
            L_info_lang.transform.Find("Spr/L").GetComponent<UILabel>().text = FENNOVO_Localization.LangsToServerValue(data.lang);

            UpdateAvatar(data.Str_avatar);
            UIProfileMain.inst.SetPanelDataFrom();
            UIProfileMain.inst.SetPanelDataFromCountry();

            sprGender.gameObject.SetActive(false);
            // Gender comes from the avatar string: any avatar name containing "avatar1" gets the
            // female icons, and all others get the male ones. The result also picks the last-visit
            // wording below.
            var isMan = !data.Str_avatar.Contains("avatar1");
            if (isMan)
            {
                sprGender.sprite2D = data.isOnline
                    ? ActionManager.Icons.sprGenderMenOnline
                    : ActionManager.Icons.sprGenderMenOffline;
            }
            else
            {
                sprGender.sprite2D = data.isOnline
                    ? ActionManager.Icons.sprGenderWomenOnline
                    : ActionManager.Icons.sprGenderWomenOffline;
            }
            // The widget is sized to the chosen sprite's texture so that online and offline icons
            // keep their own dimensions.
            sprGender.width = sprGender.sprite2D.texture.width;
            sprGender.height = sprGender.sprite2D.texture.height;
            sprGender.gameObject.SetActive(true);

            if (data.me)
            {
                // An exp_to_level of 0 is taken to mean the top level, so the maximum-level text
                // replaces the "current / needed" pair.
                if (data.exp_to_level != 0)
                    L_info_exp.text = "[969696]" + ScriptLocalization.main_res_exp + ": [aac1d4]" + data.exp.CookNumStringShort() + " / " + data.exp_to_level.CookNumStringShort();
                else
                    L_info_exp.text = "[b9d2e6]" + ScriptLocalization.main_stats_maxLevel;
            }

            // Experience, gold, silver and keys appear only on the user's own profile; last visit
            // appears only on other players' profiles.
            obj_info_res_separator.SetObjActive(data.me);
            L_info_exp.gameObject.SetObjActive(data.me);
            L_info_money_gold.gameObject.SetObjActive(data.me);
            L_info_money_silver.gameObject.SetObjActive(data.me);
            L_info_keys.gameObject.SetObjActive(data.me);
            L_info_last_visit.gameObject.SetObjActive(!data.me);

            if (data.me)
            {
                // Values come from the local Player state, not from PanelData, because this branch
                // only runs for the user's own profile.
                L_info_money_gold.text = UIProfileMain.ColorSpritePrefabCollection.colorCharInfoField.GetColorHash() + ScriptLocalization.main_res_gold + ": " + UIProfileMain.ColorSpritePrefabCollection.colorCharInfoValue.GetColorHash() + Player.gold;
                L_info_money_silver.text = UIProfileMain.ColorSpritePrefabCollection.colorCharInfoField.GetColorHash() + ScriptLocalization.main_res_silver + ": " + UIProfileMain.ColorSpritePrefabCollection.colorCharInfoValue.GetColorHash() + Player.silver;
                L_info_keys.text = UIProfileMain.ColorSpritePrefabCollection.colorCharInfoField.GetColorHash() + ScriptLocalization.main_res_keyCollected + ": " + UIProfileMain.ColorSpritePrefabCollection.colorCharInfoValue.GetColorHash() + Player.keys;
            }
            else
            {
                L_info_last_visit.text = UIProfileMain.ColorSpritePrefabCollection.colorCharInfoField.GetColorHash();
                L_info_last_visit.text += isMan ? ScriptLocalization.player_stats_lastVisit_M.FirstCharToUp() : ScriptLocalization.player_stats_lastVisit_W.FirstCharToUp();
                var colorValue = UIProfileMain.ColorSpritePrefabCollection.colorCharInfoValue.GetColorHash();
                // A player flagged as inactive has the last-visit value drawn in the warning
                // colour.
                if (data.isWarningNotActive)
                    colorValue = UIProfileMain.ColorSpritePrefabCollection.colorCharWarning.GetColorHash();
                L_info_last_visit.text += ": " + colorValue + data.last_visit;
            }

            // A null clan_name hides the clan rows. An empty string still counts as being in a
            // clan.
            var showClan = data.clan_name != null;
            obj_info_clan_separator.SetObjActive(showClan);
            L_info_clan.gameObject.SetObjActive(showClan);
            L_info_clan_stat.gameObject.SetObjActive(showClan);
            L_info_clan_date.gameObject.SetObjActive(showClan);
            L_info_clan_loyality.gameObject.SetObjActive(showClan);
            if (showClan)
            {
                L_info_clan.text = UIProfileMain.ColorSpritePrefabCollection.colorCharInfoField.GetColorHash() + ScriptLocalization.main_category_clan + ": ";
                L_info_clan_name.text = UIProfileMain.ColorSpritePrefabCollection.colorCharInfoValue.GetColorHash() + data.clan_name;
                // The rank id is reduced by 1 before lookup, so an id of 1 gives
                // StringTools.GetRangName(0).
                L_info_clan_stat.text = UIProfileMain.ColorSpritePrefabCollection.colorCharInfoField.GetColorHash() + ScriptLocalization.clan_rang_field + ": " + UIProfileMain.ColorSpritePrefabCollection.colorCharInfoValue.GetColorHash() + StringTools.GetRangName(data.clan_rank_id -1);
                // GetCorrectNumberDescription picks one of three plural forms for the day count,
                // and the count is then formatted into it. The result is nested inside the
                // daysInClan template.
                var daysInClanStr = UIProfileMain.ColorSpritePrefabCollection.colorCharInfoValue.GetColorHash() + String.Format(data.days_in_clan.GetCorrectNumberDescription(ScriptLocalization.numeric_countDays_1, ScriptLocalization.numeric_countDays_2, ScriptLocalization.numeric_countDays_many), data.days_in_clan.ToString());
                L_info_clan_date.text = UIProfileMain.ColorSpritePrefabCollection.colorCharInfoField.GetColorHash() + string.Format(ScriptLocalization.player_stats_daysInClan, daysInClanStr);

                // The loyalty upgrade control replaces the info control only for the user's own
                // profile, outside the trial period, and below 100.
                var showIncreaseLoyalBttn = !data.isClanTestPeriod && data.me && data.clan_loyalty < 100;
                L_info_clan_loyality.transform.Find("info").SetObjActive(!showIncreaseLoyalBttn);
                L_info_clan_loyality.transform.Find("upgrade").SetObjActive(showIncreaseLoyalBttn);

                // During the trial period, the loyalty row shows only the trial text, in the field
                // colour or in the warning colour when flagged.
                if (data.isClanTestPeriod)
                {
                    var colorValue = UIProfileMain.ColorSpritePrefabCollection.colorCharInfoField.GetColorHash();
                    if (data.isWarningTestPeriod)
                        colorValue = UIProfileMain.ColorSpritePrefabCollection.colorCharWarning.GetColorHash();
                    L_info_clan_loyality.text = colorValue + ScriptLocalization.player_stats_clanTestPeriod;
                }
                else
                {
                    var colorValue = UIProfileMain.ColorSpritePrefabCollection.colorCharInfoValue.GetColorHash();
                    // Loyalty is drawn in the warning colour when flagged low or when an upgrade
                    // is offered.
                    if (data.isWarningLowLoaylity || showIncreaseLoyalBttn)
                        colorValue = UIProfileMain.ColorSpritePrefabCollection.colorCharWarning.GetColorHash();
                    L_info_clan_loyality.text = UIProfileMain.ColorSpritePrefabCollection.colorCharInfoField.GetColorHash() + ScriptLocalization.player_stats_clanLoylity + ": " + colorValue + data.clan_loyalty + ScriptLocalization.Get("%");
                }

                // Кнопка смена ранга в клане
                obj_info_changeRank.SetObjActive(data.can_change_clan_rank);
                
                sprClanGerb.sprite2D = IconCollection.GetClanHerb(data.clan_gerb_id);
            }

            // Activity counters use fixed colour tags rather than the colour collection;
            // DecrementGifts rebuilds the gifts line in the same format.
            L_info_training.text = "[6d8ea9]" + ScriptLocalization.main_category_training + " [b9d2e6](" + data.training_times + ")";
            L_info_skills.text = "[6d8ea9]" + ScriptLocalization.main_category_abilities + " [b9d2e6](" + data.skillup_times + ")";
            L_info_gifts.text = "[6d8ea9]" + ScriptLocalization.main_category_gifts + " [b9d2e6](" + data.gift_times + ")";
            L_info_amulet.text = "[6d8ea9]" + ScriptLocalization.main_category_amulet + " [b9d2e6](" + data.amulet_times + ")";
        }

        /// <summary>
        /// The actual sprite lookup is delegated to GetSmallAvatar, which is given the target
        /// sprite and the avatar string.
        /// </summary>
        public void UpdateAvatar(string ava)
        {
            ActionManager.Instance.State.TUT_Mnaiken.GetSmallAvatar(sprAvatar, ava);
        }

        /// <summary>
        /// A null argument hides the premium row; any other string, including an empty one, shows
        /// it with that text.
        /// </summary>
        public void UpdatePremium(string text = null)
        {
            L_info_premium.gameObject.SetObjActive(text != null);
            if (text != null)
                L_info_premium.text = text;
        }

        /// <summary>
        /// Does nothing until SetAboutWindow has stored a record. The city row is shown on the
        /// user's own profile even when empty, so it can be edited, and on other profiles only when
        /// a city is set. The first child is shown only on the user's own profile.
        /// </summary>
        public void SetPanelDataFrom()
        {
            if (panel_data == null)
                return;
            L_info_from_town.text = "[969696]" + ScriptLocalization.Get("Город") + ": [aac1d4]" + panel_data.city;
            L_info_from_town.gameObject.SetObjActive(panel_data.me || !string.IsNullOrEmpty(panel_data.city));
            L_info_from_town.transform.GetChild(0).gameObject.SetObjActive(panel_data.me);
        }

        /// <summary>
        /// Same rules as SetPanelDataFrom, applied to the country row.
        /// </summary>
        public void SetPanelDataFromCountry()
        {
            if (panel_data == null)
                return;
            L_info_from_country.text = "[969696]" + ScriptLocalization.Get("Страна") + ": [aac1d4]" + panel_data.country;
            L_info_from_country.gameObject.SetObjActive(panel_data.me || !string.IsNullOrEmpty(panel_data.country));
            L_info_from_country.transform.GetChild(0).gameObject.SetObjActive(panel_data.me);
        }

        /// <summary>
        /// Updates the loyalty row after a change. The upgrade control shows only when loyalty is
        /// under 100 and a positive price is given. The same values are copied into the shared
        /// static_panel_data, not panel_data, and then passed to the UIProfileMain_LoyalityUpgrade
        /// component, which must be on this GameObject.
        /// </summary>
        public void SetLoyalityData(int loyal, int price, string nextVal)
        {
            var showIncreaseLoyalBttn = loyal < 100 && price > 0;
            L_info_clan_loyality.transform.Find("info").SetObjActive(!showIncreaseLoyalBttn);
            L_info_clan_loyality.transform.Find("upgrade").SetObjActive(showIncreaseLoyalBttn);
                
            var colorValue = UIProfileMain.ColorSpritePrefabCollection.colorCharInfoValue.GetColorHash();
            if (showIncreaseLoyalBttn)
                colorValue = UIProfileMain.ColorSpritePrefabCollection.colorCharWarning.GetColorHash();
            L_info_clan_loyality.text = UIProfileMain.ColorSpritePrefabCollection.colorCharInfoField.GetColorHash() + ScriptLocalization.player_stats_clanLoylity + ": " + colorValue + loyal + ScriptLocalization.Get("%");
            
            UIProfileMain.static_panel_data.clanLoyalityUpgradeVal = nextVal;
            UIProfileMain.static_panel_data.clanLoyalityUpgradePrice = price;
            UIProfileMain.static_panel_data.clan_loyalty = loyal;
            
            GetComponent<UIProfileMain_LoyalityUpgrade>().SetData(nextVal, price, loyal, true);
        }
        
        /// <summary>
        /// A non-empty training onClick list means the handlers are already attached, so later
        /// calls return at once and no handler is added twice. The false argument keeps each
        /// delegate attached after it fires.
        /// </summary>
        public void SetButtonsEvents()
        {
            if (Button_info_training.onClick.Count > 0)
                return;
            EventDelegate.Add(Button_info_training.onClick, () =>
            {
                if (UIProfileMain.static_panel_data != null)
                {
                    AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                    AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.1f);
                    // -2 is sent as the target for the user's own profile; otherwise the viewed
                    // profile's id is sent.
                    if (UIProfileMain.static_panel_data.me)
                        ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Training_Player, -2);
                    else
                        ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Training_Player,
                            UIProfileMain.static_panel_data.profile_id);
                }
            }, false);

            EventDelegate.Add(Button_info_ability.onClick, () =>
            {
                if (UIProfileMain.static_panel_data != null)
                {
                    AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                    AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.1f);
                    if (UIProfileMain.static_panel_data.me)
                        ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Abilities, -2);
                    else
                        ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Abilities,
                            UIProfileMain.static_panel_data.profile_id);
                }
            }, false);

            EventDelegate.Add(Button_info_amulet.onClick, () =>
            {
                if (UIProfileMain.static_panel_data != null)
                {
                    AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                    AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.1f);
                    if (UIProfileMain.static_panel_data.me)
                    {
                        Log.WriteToScreen("GOTO MY AMULET");
                        ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Amulet, -2);
                    }
                    else
                    {
                        // The player name comes from panel_data, while the request target comes
                        // from static_panel_data.profile_id.
                        Log.WriteToScreen("GOTO AMULET ID = " + panel_data.profile_id);
                        UIShopMain_amulet.player_name = panel_data.Str_name;
                        ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Amulet,
                            UIProfileMain.static_panel_data.profile_id);
                    }
                }
                else
                    Log.WriteToScreen("ERROR! panel_data = null!!");
            }, false);

            EventDelegate.Add(Button_info_gift.onClick, () =>
            {
                if (UIProfileMain.static_panel_data != null)
                {
                    AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                    // The gift list is loaded through a queued ProfileGiftRequest tagged "pgifts",
                    // not through RequestClass_add like the other buttons.
                    ActionManager.RequestAdd(() => { ActionManager.Request<ProfileGiftRequest>().Send(); }, "pgifts");
                }
            }, false);
            // Cleared before adding so that the close button holds exactly one handler, which
            // toggles the panel through UIProfileMain.
            B_char_info_close.onClick.Clear();
            EventDelegate.Add(B_char_info_close.onClick, () => { UIProfileMain.inst.ShowHideCharInfo(); });
        }

        /// <summary>
        /// прятать кнопки при закрытии возможности для Shop
        /// </summary>
        /// <param name="data"></param>
        public void SetButtonsVisble(UIProfileMain.PanelData data)
        {
            //кнопка "умения"
            if (UIShopMain.Is_ability_on)
            {
                // Gift and ability share a row. When abilities are on, the gift button's right
                // edge is anchored to the middle. The change is applied only when the ability
                // button was hidden, so repeated calls change nothing.
                if (Button_info_ability.gameObject.activeSelf == false)
                {
                    Button_info_ability.gameObject.SetActive(true);
                    Button_info_gift.GetComponent<UIWidget>().rightAnchor.relative = 0.5f;
                    Button_info_gift.GetComponent<UIWidget>().rightAnchor.absolute = 0;
                    Button_info_gift.GetComponent<UI2DSprite>().ResizeCollider();
                }
            }
            else
            {
                GeneralPrefs.SetObjActive(Button_info_ability.gameObject, false);
                // Without abilities, the gift button spans the row. Its right inset mirrors the
                // left one: a left absolute of 10 gives a right absolute of -10.
                Button_info_gift.GetComponent<UIWidget>().rightAnchor.relative = 1;
                Button_info_gift.GetComponent<UIWidget>().rightAnchor.absolute =
                    -Button_info_gift.GetComponent<UIWidget>().leftAnchor.absolute;
                Button_info_gift.GetComponent<UI2DSprite>().ResizeCollider();
            }

            //кнопка "амулет"
            if (UIShopMain.Is_amulet_on)
            {
                GeneralPrefs.SetObjActive(Button_info_amulet.gameObject, true);
                Button_info_training.GetComponent<UIWidget>().rightAnchor.relative = 0.5f;
                Button_info_training.GetComponent<UIWidget>().rightAnchor.absolute = 0;
                Button_info_training.GetComponent<UI2DSprite>().ResizeCollider();
            }
            else
            {
                GeneralPrefs.SetObjActive(Button_info_amulet.gameObject, false);
                Button_info_training.GetComponent<UIWidget>().rightAnchor.relative = 1;
                Button_info_training.GetComponent<UIWidget>().rightAnchor.absolute =
                    -Button_info_training.GetComponent<UIWidget>().leftAnchor.absolute;
                Button_info_training.GetComponent<UI2DSprite>().ResizeCollider();
            }
        }

        /// <summary>
        /// Always sends the new about text and stores it in panel_data. The visible labels are
        /// rebuilt and re-sorted only when the text has fewer than 28 characters.
        /// </summary>
        public void WriteMessageAbout()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            Debug.Log("ProfileAboutInput.value:" + ProfileAboutInput.value);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.ProfileMain_About, ProfileAboutInput.value);
            if (ProfileAboutInput.value.ToCharArray().Length < 28)
            {
                UpdateAboutTextField(ProfileAboutInput.value);
                charInfoSortingTool.SortItems();
            }

            aboutProfileDialog.SetActive(false);
            panel_data.about = ProfileAboutInput.value;
        }

        public void OnChangeAbout()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            Debug.Log("ProfileAboutInput.value " + ProfileAboutInput.value + " panel_data.about " + panel_data.about);
            // The dialog opens pre-filled with the stored about text, not with what was last
            // typed.
            ProfileAboutInput.value = panel_data.about;
            aboutProfileDialog.SetActive(true);
        }

        /// <summary>
        /// The request is queued, and the lambda reads isWriteCountry and the input value when it
        /// runs, not at click time. The dialog closes immediately. This method writes panel_data
        /// but does not refresh the city or country labels.
        /// </summary>
        public void WriteMessageFrom()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            Debug.Log("ProfileAboutInput.value:" + ProfileFromInput.value);
            ActionManager.RequestAdd(() =>
            {
                if (isWriteCountry)
                {
                    ActionManager.Request<ProfileMainRequest>().SendProfileMain_country_info(ProfileFromInput.value);
                    panel_data.country = ProfileFromInput.value;
                }
                else
                {
                    ActionManager.Request<ProfileMainRequest>().SendProfileMain_from_info(ProfileFromInput.value);
                    panel_data.city = ProfileFromInput.value;
                }
            });

            fromProfileDialog.SetActive(false);
        }

        /// <summary>
        /// Opens the shared dialog for the city. Because isWriteCountry is false here, a later
        /// WriteMessageFrom sends the value as the city.
        /// </summary>
        public void OnChangeFrom()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            Debug.Log("ProfileFromInput.value " + ProfileFromInput.value + " panel_data.about " + panel_data.city);
            ProfileFromInput.value = panel_data.city;
            fromProfileDialog.SetActive(true);
            isWriteCountry = false;
            fromProfileDialogTitle.text = ScriptLocalization.Get("Город");
        }

        /// <summary>
        /// Opens the shared dialog for the country and sets isWriteCountry so that WriteMessageFrom
        /// sends a country update.
        /// </summary>
        public void OnChangeFromCountry()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            Debug.Log("ProfileFromInput.value " + ProfileFromInput.value + " panel_data.about " + panel_data.country);
            ProfileFromInput.value = panel_data.country;
            fromProfileDialog.SetActive(true);
            isWriteCountry = true;
            fromProfileDialogTitle.text = ScriptLocalization.Get("Страна");
        }

        /// <summary>
        /// Opens an info text panel whose key depends on whether the clan trial period is running.
        /// </summary>
        public void ShowClanLoyalityInfo()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            if (panel_data.isClanTestPeriod)
                ActionManager.RequestClass_add(ActionManager.RequestTypes.PanelInfoText, "trial_period");
            else
                ActionManager.RequestClass_add(ActionManager.RequestTypes.PanelInfoText, "constancy_clan");
        }

        /// <summary>
        /// Static helper that lowers the shared gift counter by one and redraws the gifts label
        /// through inst in the same format SetAboutWindow uses.
        /// </summary>
        public static void DecrementGifts()
        {
            UIProfileMain.static_panel_data.gift_times--;
            inst.L_info_gifts.text = "[6d8ea9]" + ScriptLocalization.main_category_gifts + " [b9d2e6](" + UIProfileMain.static_panel_data.gift_times + ")";
        }
    }
}

/*
 * Loads another player's full profile, either by id or by a name search, and shows it in the
 * profile panel. Both entry points start the same coroutine; only the URL and the optional POST
 * form differ. The coroutine copies many player_profile fields into a PanelData. It builds trophy
 * and rune lists with image downloads from static-data URLs. Then it sets the panel and switches
 * the game state. is_request_wait is cleared at the end, whatever the reply was.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;
using GameCore.UI.OtherProfile;
using GameCore.UI.MainMenu;

namespace GameCore.Net
{
    public class OtherProfileRequest : MonoBehaviour
    {
        /// <summary>
        /// Only SendOtherProfile sets this. A search by name takes the found player's id from the
        /// reply instead.
        /// </summary>
        public int saved_id;

        /// <summary>
        /// Requests by id with no form.
        /// </summary>
        public void SendOtherProfile(int profile_id)
        {
            saved_id = profile_id;
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/player?id=" + profile_id,
                null
                    ));
        }

        /// <summary>
        /// Sends the name as a form field; saved_id is not touched here, so it keeps whatever an
        /// earlier id request stored.
        /// </summary>
        public void SendOtherProfile_find(string name)
        {
            WWWForm form = new WWWForm();
            form.AddField("name", name);
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/best/searchPlayer",
                form
                    ));
        }
        
        /// <summary>
        /// Unlike the other requests here, there is no Request_number check.
        /// </summary>
        private IEnumerator ProcessRequest(string url, WWWForm form)
        {
            JSONWWW www = new JSONWWW(url, form);
            while (www.processing) yield return 0;
            JSONObject response = www.GetResponse();
            www.Dispose();

            // A null response skips everything but the final flag reset.
            if (response != null)
            {
                UIOtherProfile.PanelData data = new UIOtherProfile.PanelData();

                // Without player_profile, nothing is shown and the state stays as it was; only the
                // flag is cleared.
                if (response.ContainsKey("player_profile"))
                {
                    JSONObject player_json = response.GetObject("player_profile");

                    // Falls back to saved_id when the reply has no id: a by-id request for 42 with
                    // no id in the reply gets 42. A name search in that case gets the last id
                    // asked for, or 0 if none was.
                    data.profile_id = player_json.ContainsKey("id") ? player_json.GetInt("id") : saved_id;
                    data.name = player_json.GetString("name");
                    data.avatar_str = player_json.GetString("avatar");
                    data.level = player_json.GetInt("level");
                    data.exp = player_json.GetInt("exp");
                    data.exp_to_level = player_json.GetInt("exp_to_level");
                    data.strength = player_json.GetInt("strength");
                    data.health = player_json.GetInt("health");
                    data.defense = player_json.GetInt("defense");
                    data.gifts_count = player_json.GetInt("gifts_count");
                    data.items_wearing = player_json.GetInt("items_wearing");
                    data.items_wearing_max = player_json.GetInt("items_wearing_max");
                    data.items_chest = player_json.GetInt("items_chest");
                    data.items_chest_max = player_json.GetInt("items_chest_max");
                    data.is_friend = player_json.GetBoolean("is_friend");
                    data.amulet_level = player_json.GetInt("amulet_level");
                    data.amulet_level_max = player_json.GetInt("amulet_level_max");
                    data.training_times = player_json.GetInt("training_times");
                    data.skillup_times = player_json.GetInt("skillup_times");
                    data.trophies_count = player_json.GetInt("trophies_count");
                    // When the key is absent, data.trophies keeps the PanelData default and no
                    // trophy images are requested.
                    if (player_json.ContainsKey("trophies"))
                    {
                        data.trophies = new List<UIOtherProfile.Trophy_item>();
                        JSONArray trophies = player_json.GetArray("trophies");
                        foreach (object trophie in trophies)
                        {
                            JSONObject trophie_json = new JSONObject(trophie);
                            UIOtherProfile.Trophy_item trophie_tr = new UIOtherProfile.Trophy_item();

                            // Each trophy starts its own image download from the relative path in
                            // img, turned into a full URL by NetHelper.
                            trophie_tr.img = new WWWWrapped(NetHelper.FormStaticDataURL(trophie_json.GetString("img")));

                            data.trophies.Add(trophie_tr);
                        }
                        Debug.Log("Количество трофеев: " + data.trophies.Count);
                    }
                    data.clan_id = player_json.GetInt("clan_id");
                    data.clan_name = player_json.GetString("clan_name");
                    data.clan_rank_id = player_json.GetInt("clan_rank_id");
                    data.days_in_clan = player_json.GetInt("days_in_clan");
                    data.clan_loyalty = player_json.GetInt("clan_loyalty");
                    // Missing can_change_clan_rank means the rank cannot be changed.
                    if (player_json.ContainsKey("can_change_clan_rank"))
                    {
                        data.can_change_clan_rank = player_json.GetBoolean("can_change_clan_rank");
                    }
                    else {
                        data.can_change_clan_rank = false;
                    }

                  
                    // These three warning flags are read without a ContainsKey check, unlike
                    // can_change_clan_rank.
                    data.isWarningLowLoaylity = player_json.GetBoolean("low_clan_const");
                    Debug.LogError("data.isWarningLowLoaylity = " + data.isWarningLowLoaylity);
                    data.isWarningNotActive = player_json.GetBoolean("not_active");
                    Debug.LogError("data.isWarningNotActive = " + data.isWarningNotActive);
                    data.isWarningTestPeriod = player_json.GetBoolean("test_period");
                    Debug.LogError("data.isWarningTestPeriod = " + data.isWarningTestPeriod);

                    // Runes also carry a place value, which is kept alongside the image so the
                    // panel can position each rune.
                    if (player_json.ContainsKey("runes"))
                    {
                        data.runes = new List<UIOtherProfile.Rune_item>();
                        JSONArray runes = player_json.GetArray("runes");
                        foreach (object rune in runes)
                        {
                            JSONObject rune_json = new JSONObject(rune);
                            UIOtherProfile.Rune_item rune_tr = new UIOtherProfile.Rune_item();
                            rune_tr.place = rune_json.GetInt("place");
                            rune_tr.img = new WWWWrapped(NetHelper.FormStaticDataURL(rune_json.GetString("img")));


                            data.runes.Add(rune_tr);
                        }
                        Debug.Log("Количество рун: " + data.runes.Count);
                    }
                    data.premium_time = player_json.GetString("premium_time");
                    data.about = player_json.GetString("about");

                    data.last_get = player_json.GetString("last_get");


                    // Set comes before the state switch, so the panel already holds the new data
                    // when the state change takes effect.
                    ActionManager.Instance.State.GetSceneComponent<UIOtherProfile>().Set(data);
                    ActionManager.Instance.State.state = StateMachine.GameState.OtherProfile;
                }
            }
            Debug.Log("Finish Request Other Profile");
            ActionManager.is_request_wait = false;
        }
    }
}

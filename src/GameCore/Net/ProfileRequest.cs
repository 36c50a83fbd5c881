/*
 * Fetches profile screens from the game server and turns each JSON reply into data for the
 * matching profile UI panel. Every public Send method starts its own coroutine on ProcessRequest
 * with a different API path, so several requests can be in flight at once. ProcessRequest waits
 * for the JSON reply and picks a branch by the first top-level key it recognises. The branch
 * downloads any images it needs, hands the results to the panel found through ActionManager's
 * current state and, in every branch but the main profile one, switches the game state so that
 * panel is shown. Ability replies go to two helper methods, and isAllWWWDone lets the trophy
 * branches wait on a batch of downloads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

using GameCore.Data;
using GameCore.UI;
using GameCore.UI.Profile;
using static GameCore.Common.StateMachine;
using GameCore.Common;
using GameCore.Tools;


namespace GameCore.Net
{
    /// <summary>
    /// Must sit on an active GameObject because every request runs as a Unity coroutine started
    /// with StartCoroutine; all per-request data lives inside each coroutine, so the component
    /// keeps no fields of its own.
    /// </summary>
    public class ProfileRequest : MonoBehaviour
    {
        public void SendView()
        {
            StartCoroutine(ProcessRequest("/api/profile"));
        }

        public void SendAvatar()
        {
            StartCoroutine(ProcessRequest("/api/profile/avatar"));
        }

        public void SendOutfit()
        {
            StartCoroutine(ProcessRequest("/api/profile/outfit"));
        }

		public void SendItemView(int id)
		{
			StartCoroutine(ProcessRequest("/api/profile/item?id=" + id));
		}

		public void SendChest()
		{
			StartCoroutine(ProcessRequest("/api/profile/chest"));
		}

		public void SendSkills()
		{
			StartCoroutine(ProcessRequest("/api/profile/ability")); 
		}

		public void SendSkillInfo(string skill_name)
		{
			StartCoroutine(ProcessRequest("/api/profile/ability_info?type=" + skill_name));
		}

		/// <summary>
		/// Both arguments are joined into the query string as they are, with back written as its
		/// decimal text; for example type rage with back 1 gives
		/// abilityUpgrade?type=rage&amp;back=1.
		/// </summary>
		public void SendSkillUpgrade(string type, int back)
		{
			StartCoroutine(ProcessRequest("/api/profile/abilityUpgrade?type=" + type + "&back=" + back));
		}

		public void SendTrophies()
		{
			StartCoroutine(ProcessRequest("/api/profile/trophies"));
		}

		public void SendTrophyView(int id)
		{
			StartCoroutine(ProcessRequest("/api/profile/trophy_info?id=" + id));
		}

		/// <summary>
		/// Runs one request from start to UI update, with url taken as a path relative to
		/// AppplicationData.server_api. If the reply is null or carries none of the recognised
		/// keys, the coroutine ends without touching the UI or the game state. Keys are tested in
		/// this order and only the first match is handled, so a reply holding several of them is
		/// treated as the earliest.
		/// </summary>
		IEnumerator ProcessRequest(string url)
        {
            JSONWWW www_ = new JSONWWW(AppplicationData.server_api + url);
            // Yielding 0 resumes on the next frame, so this polls the request once per frame until
            // it finishes.
            while (www_.processing) { yield return 0; }

            JSONObject response = www_.GetResponse();
            www_.Dispose();

            if (response != null)
            {
                if (response.ContainsKey("profile")) // профиль
                {
                    JSONObject profile = response.GetObject("profile");
                    JSONArray player_runes = profile.GetArray("runes");
                    JSONObject player = response.GetObject("player");

                    List<UIProfile.RuneInfo> rune_list = new List<UIProfile.RuneInfo>()
                    ;
                    Texture2D avatar_image = null;
                    // The avatar is not downloaded as a texture here; the avatar string is applied
                    // to the UIProfile avatar prefab by CharacterImgHelp, and the Texture2D
                    // argument given to Set below is left null.
                    CharacterImgHelp.WearAvatar(profile.GetString("avatar"), ActionManager.Instance.State.GetSceneComponent<UIProfile>().Obj_avatar_img_prefab);

					List<UITrophyScrollView.TrophyInfo> profile_trophies = new List<UITrophyScrollView.TrophyInfo>();

                    // The clan rank id is shifted down by one before the name lookup, so
                    // clan_rank_id 3 asks GetRangName for 2. This branch fills the panel but does
                    // not change the game state.
                    ActionManager.Instance.State.GetSceneComponent<UIProfile>().Set(
                         avatar_image, profile.GetString("name"),
                         profile.GetInt("level"), profile.GetString("description"),
                         profile.GetInt("exp"), profile.GetInt("exp_to_level"),
                         profile.GetInt("strength"), profile.GetInt("health"), profile.GetInt("defense"),
                         profile.GetString("clan_name"), 
						 StringTools.GetRangName(profile.GetInt("clan_rank_id") - 1),
                         profile.GetInt("days_in_clan"), profile.GetInt("clan_loyalty"),
                         player.GetInt("gold"), player.GetLong("silver"),
                         rune_list, profile_trophies);
					
					yield break;
                }

                else if (response.ContainsKey("profile_avatar"))  // аватар профиля
                {
                    // No field of the avatar reply is read; the panel refreshes itself through its
                    // own Set and is then shown by switching state.
                    ActionManager.Instance.State.GetSceneComponent<UIProfileAvatar>().Set();
                    ActionManager.Instance.State.state = GameState.ProfileAvatar;
                    yield break;
                }

                else if (response.ContainsKey("profile_outfit"))    // снаряжение
                {
                    JSONObject profile_outfit = response.GetObject("profile_outfit");

                    JSONArray items = profile_outfit.GetArray("items");
                    List<UIProfileItemScrollView.ItemInfo> items_list = new List<UIProfileItemScrollView.ItemInfo>();
                    // Each ItemInfo is also the key to its pending icon download; every download
                    // is started in the loop below before any is awaited, so the icons load side
                    // by side.
                    Dictionary<UIProfileItemScrollView.ItemInfo, WWW> items_icon_uri = new Dictionary<UIProfileItemScrollView.ItemInfo, WWW>();
                    foreach (object item_obj in items)
                    {
                        // Each array element is a raw MiniJSON dictionary, wrapped so the typed
                        // getters can be used on it.
                        JSONObject item = new JSONObject(item_obj as Dictionary<string, object>);
                        UIProfileItemScrollView.ItemInfo info = new UIProfileItemScrollView.ItemInfo();
                        info.id = item.GetInt("id");
                        info.name = item.GetString("name");
                        info.upgrade = item.GetInt("grind");
                        info.quality = item.GetInt("quality");
                        info.level = item.GetInt("level");
                        info.level_max = item.GetInt("level_max");
                        items_list.Add(info);
                        items_icon_uri.Add(info, new WWW(NetHelper.FormStaticDataURL(item.GetString("img"))));
                    }
                    List<UIProfileItemScrollView.ItemInfo> items_remove_list = new List<UIProfileItemScrollView.ItemInfo>();
                    // Polls the pending downloads once per frame. A finished one has its texture
                    // copied onto its ItemInfo, which is the same object held in items_list, and
                    // is then disposed and dropped. With an empty items array the dictionary
                    // starts empty and this loop is skipped.
                    while (items_icon_uri.Count > 0)
                    {
                        foreach (UIProfileItemScrollView.ItemInfo item_info in items_icon_uri.Keys)
                        {
                            if (items_icon_uri[item_info].isDone)
                            {
                                item_info.texture = items_icon_uri[item_info].texture;
                                items_icon_uri[item_info].Dispose();
                                // Finished keys are only collected during the scan and removed
                                // afterwards, because removing from the dictionary while
                                // enumerating its Keys would throw.
                                items_remove_list.Add(item_info);
                            }
                        }
                        foreach (UIProfileItemScrollView.ItemInfo item_info in items_remove_list)
                        {
                            items_icon_uri.Remove(item_info);
                        }
                        items_remove_list.Clear();

                        // Yields only while downloads remain, so the final pass costs no extra
                        // frame; Unity treats the yielded count as a plain one-frame wait.
                        if (items_icon_uri.Count > 0)
                            yield return items_icon_uri.Count;
                    }

                    ActionManager.Instance.State.GetSceneComponent<UIProfileOutfit>().Set(items_list);
                    ActionManager.Instance.State.state = GameState.ProfileOutfit;
                    yield break;
                }

                else if (response.ContainsKey("profile_item"))  // предмет текущего игрока
                {
                    JSONObject profile_item = response.GetObject("profile_item");
                    // The rune is optional; when it is absent no rune image request is made, and a
                    // bonus of 0 with a null rune texture is passed to the panel.
                    JSONObject rune  = profile_item.GetObject("rune");

                    WWW www1 = new WWW(NetHelper.FormStaticDataURL(profile_item.GetString("img")));
                    WWW www2 = (rune == null) ? null: new WWW(NetHelper.FormStaticDataURL(rune.GetString("img")));
                    // Waits until the item image and, when a rune exists, the rune image have both
                    // finished.
                    while (!www1.isDone || ((www2 != null) && (!www2.isDone))) { yield return 0; }

                    Texture2D item_texture = www1.texture;
                    www1.Dispose();
                    Texture2D rune_texture = null;
                    if (rune != null)
                    {
                        rune_texture = www2.texture;
                        www2.Dispose();
                    }

                    ActionManager.Instance.State.GetSceneComponent<UIProfileItem>().Set(
                         profile_item.GetInt("id"), profile_item.GetString("name"), item_texture,
                         profile_item.GetInt("quality"),
                         profile_item.GetString("place_holder"),
                         profile_item.GetInt("level"), profile_item.GetInt("level_max"),
                         profile_item.GetInt("points"), profile_item.GetInt("points_next"),
                         profile_item.GetInt("strength"), profile_item.GetInt("health"), profile_item.GetInt("defense"), profile_item.GetInt("grind"),
                         (rune == null) ? 0 : rune.GetInt("bonus"), rune_texture
                        );
                    ActionManager.Instance.State.state = GameState.ProfileItem;
                    yield break;
                }

                else if (response.ContainsKey("profile_chest"))     // сундук игрока
                {
                    JSONObject profile_chest = response.GetObject("profile_chest");

                    JSONArray items = profile_chest.GetArray("items");
                    List<UIProfileChestItemScrollView.ItemInfo> items_list = new List<UIProfileChestItemScrollView.ItemInfo>();
                    Dictionary<UIProfileChestItemScrollView.ItemInfo, WWW> items_icon_uri = new Dictionary<UIProfileChestItemScrollView.ItemInfo, WWW>();
                    // A missing items array is tolerated here and leads to an empty chest list.
                    if (items != null)
                    {
                        foreach (object item_obj in items)
                        {
                            JSONObject item = new JSONObject(item_obj as Dictionary<string, object>);
                            UIProfileChestItemScrollView.ItemInfo info = new UIProfileChestItemScrollView.ItemInfo();
                            info.id = item.GetInt("id");
                            info.name = item.GetString("name");
                            info.grind = item.GetInt("grind");
                            info.quality = item.GetInt("quality");
                            info.level = item.GetInt("level");
                            info.level_max = item.GetInt("level_max");
                            info.best = item.GetInt("best");
                            // A rune's image is awaited right here with yield return www, so items
                            // with runes are handled one after another, and that item's icon
                            // request only starts once its rune image has arrived.
                            if (item.ContainsKey("rune"))
                            {
                                JSONObject rune = item.GetObject("rune");
                                info.rune_bonus = rune.GetInt("bonus");
                                WWW www = new WWW(NetHelper.FormStaticDataURL(rune.GetString("img")));
                                yield return www;
                                info.rune_texture = www.texture;
                                www.Dispose();
                            }
                            else
                            {
                                info.rune_bonus = 0;
                                info.rune_texture = null;
                            }
                            items_list.Add(info);
                            items_icon_uri.Add(info, new WWW(NetHelper.FormStaticDataURL(item.GetString("img"))));
                        }
                    }
                    List<UIProfileChestItemScrollView.ItemInfo> items_remove_list = new List<UIProfileChestItemScrollView.ItemInfo>();
                    // Same polling and deferred removal as the outfit branch, filling texture on
                    // each chest ItemInfo.
                    while (items_icon_uri.Count > 0)
                    {
                        foreach (UIProfileChestItemScrollView.ItemInfo item_info in items_icon_uri.Keys)
                        {
                            if (items_icon_uri[item_info].isDone)
                            {
                                item_info.texture = items_icon_uri[item_info].texture;
                                items_icon_uri[item_info].Dispose();
                                items_remove_list.Add(item_info);
                            }
                        }
                        foreach (UIProfileChestItemScrollView.ItemInfo item_info in items_remove_list)
                        {
                            items_icon_uri.Remove(item_info);
                        }
                        items_remove_list.Clear();

                        if (items_icon_uri.Count > 0)
                            yield return items_icon_uri.Count;
                    }

                    ActionManager.Instance.State.GetSceneComponent<UIProfileChest>().Set(
                         items_list
                        );
                    ActionManager.Instance.State.state = GameState.ProfileChest;
                    yield break;
                }

                else if (response.ContainsKey("profile_abilities")) // способности
                {
                    ProcessProfileAbilities(response);
                    yield break;
                }

                else if (response.ContainsKey("profile_ability_info")) // информация о способности
                {
                    ProcessProfileInfoAbilities(response);
                    yield break;
                }
				else if (response.ContainsKey("profile_trophies"))
				{
					JSONArray profile_trophies = response.GetArray("profile_trophies");

					List<UIProfileTrophyList.TrophyInfo> trophies_info = new List<UIProfileTrophyList.TrophyInfo>();
					Dictionary<UIProfileTrophyList.TrophyInfo, WWW> trophies_icon = new Dictionary<UIProfileTrophyList.TrophyInfo, WWW>();
					foreach (object trophy_obj in profile_trophies)
					{
						UIProfileTrophyList.TrophyInfo trophy_info = new UIProfileTrophyList.TrophyInfo();
						JSONObject trophy_JSON = new JSONObject(trophy_obj as Dictionary<string, object>);
						trophy_info.name = trophy_JSON.GetString("name");
						trophy_info.id = trophy_JSON.GetInt("id");
						trophy_info.bonus_stat = trophy_JSON.GetInt("bonus_stats");
						trophy_info.bonus_exp = trophy_JSON.GetInt("exp");
						trophy_info.bonus_silver = trophy_JSON.GetInt("silver");
						trophy_info.bonus_diamond = trophy_JSON.GetInt("diamond");
						trophies_info.Add(trophy_info);
						// Trophy icons are fetched from server_api plus the img path, not through
						// NetHelper.FormStaticDataURL as item icons are.
						trophies_icon.Add(trophy_info, new WWW(AppplicationData.server_api + trophy_JSON.GetString("img")));
					}
					List<WWW> www_list = new List<WWW>(trophies_icon.Values);
					// All icon downloads are started first and then awaited together; textures are
					// read only once every request has finished. An empty trophy list passes this
					// check at once.
					while (!isAllWWWDone(www_list)) { yield return 0; }
					foreach (UIProfileTrophyList.TrophyInfo trophy_info in trophies_icon.Keys)
					{
						trophy_info.icon = trophies_icon[trophy_info].texture;
						trophies_icon[trophy_info].Dispose();
					}

					ActionManager.Instance.State.GetSceneComponent<UIProfileTrophyList>().Set(trophies_info);
					ActionManager.Instance.State.state = GameState.ProfileTrophiesList;

					yield break;
				}
				else if (response.ContainsKey("profile_trophy"))
				{
					JSONObject profile_trophy = response.GetObject("profile_trophy");

					List<WWW> www_list = new List<WWW>();
					// The order of these two requests matters: index 0 is the trophy image and
					// index 1 the lair image, read back below as the small and big textures.
					www_list.Add(new WWW(AppplicationData.server_api + profile_trophy.GetString("trophy_img")));
					www_list.Add(new WWW(AppplicationData.server_api + profile_trophy.GetString("lair_img")));
					while (!isAllWWWDone(www_list)) { yield return 0; }

					Texture2D small_texture = www_list[0].texture;
					www_list[0].Dispose();
					Texture2D big_texture = www_list[1].texture;
					www_list[1].Dispose();

					ActionManager.Instance.State.GetSceneComponent<UIProfileTrophyView>().Set(
						profile_trophy.GetString("name"),
						small_texture, big_texture,
						profile_trophy.GetInt("id"),
						profile_trophy.GetString("location"),
						profile_trophy.GetString("description")
					);
					ActionManager.Instance.State.state = GameState.ProfileTrophyView;

					yield break;
				}
            }
        }

        /// <summary>
        /// Reads five fixed sub-objects, rage, punch, block, protect and dodge, each giving
        /// percent, bonus, level, level_max, gold and silver. The 30 values must stay in this order
        /// to line up with the parameters of UIProfileSkills.Set.
        /// </summary>
        void ProcessProfileAbilities(JSONObject response)
        {
            JSONObject profile_abilities = response.GetObject("profile_abilities");
            JSONObject rage = profile_abilities.GetObject("rage");
            JSONObject punch = profile_abilities.GetObject("punch");
            JSONObject block = profile_abilities.GetObject("block");
            JSONObject protect = profile_abilities.GetObject("protect");
            JSONObject dodge = profile_abilities.GetObject("dodge");

            ActionManager.Instance.State.GetSceneComponent<UIProfileSkills>().Set(
                rage.GetInt("percent"), rage.GetInt("bonus"),
                rage.GetInt("level"), rage.GetInt("level_max"), rage.GetInt("gold"), rage.GetInt("silver"),
                punch.GetInt("percent"), punch.GetInt("bonus"),
                punch.GetInt("level"), punch.GetInt("level_max"), punch.GetInt("gold"), punch.GetInt("silver"),
                block.GetInt("percent"), block.GetInt("bonus"),
                block.GetInt("level"), block.GetInt("level_max"), block.GetInt("gold"), block.GetInt("silver"),
                protect.GetInt("percent"), protect.GetInt("bonus"),
                protect.GetInt("level"), protect.GetInt("level_max"), protect.GetInt("gold"), protect.GetInt("silver"),
                dodge.GetInt("percent"), dodge.GetInt("bonus"),
                dodge.GetInt("level"), dodge.GetInt("level_max"), dodge.GetInt("gold"), dodge.GetInt("silver"));

            ActionManager.Instance.State.state = GameState.ProfileSkills;
        }

        /// <summary>
        /// Passes eight fields of a single ability, including its type and description text, to the
        /// skill-info panel and then shows that panel.
        /// </summary>
        void ProcessProfileInfoAbilities(JSONObject response)
        {
            JSONObject profile_ability_info = response.GetObject("profile_ability_info");

            ActionManager.Instance.State.GetSceneComponent<UIProfileSkillInfo>().Set(
                    profile_ability_info.GetString("type"),
                    profile_ability_info.GetString("desc"),
                    profile_ability_info.GetInt("bonus"),
                    profile_ability_info.GetInt("percent"),
                    profile_ability_info.GetInt("gold"),
                    profile_ability_info.GetInt("silver"),
                    profile_ability_info.GetInt("level"),
                    profile_ability_info.GetInt("level_max")
                );
            ActionManager.Instance.State.state = GameState.ProfileSkillInfo;
        }

		/// <summary>
		/// Returns false as soon as one request is unfinished and true otherwise, including for an
		/// empty list.
		/// </summary>
		private bool isAllWWWDone(List<WWW> list)
		{
			foreach (WWW www in list)
			{
				if (!www.isDone)
				{
					return false;
				}
			}
			return true;
		}
    }
}

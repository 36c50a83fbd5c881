using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using GameCore.Common;
using GameCore.Data;
using GameCore.UI.CommonPanel;
using GameCore.UI.ProfileMain;
using GameCore.UI.Tooltip;

namespace GameCore.Net
{
    /// <summary>
    /// The requests of the main profile screen (UIProfileMain): the player's own profile and
    /// another player's, the items worn and in the chest, the trophies, the clan loyalty and the
    /// about, city and country texts. Each reply is handed to the screen once its scene is ready;
    /// a reply to an older request is dropped.
    /// </summary>
    public class ProfileMainRequest : MonoBehaviour
    {
        enum RequestType
        {
            Main,       // a profile: id -1 is the player's own
            Chest,      // the chest, opened on the own profile
            Items,      // an item worn, taken off, thrown away or opened: outfit and chest again
            Join,       // chest items merged into the worn ones
            Trophies,
            Loyalty,
            Info        // about, city or country saved
        }

        const string Scene_name = "UIProfileMain";

        private static ProfileMainRequest InstVal = null;
        public static ProfileMainRequest Inst
        {
            get
            {
                if (InstVal == null) InstVal = ActionManager.Request<ProfileMainRequest>();
                return InstVal;
            }
        }

        public void SendProfileMain()
        {
            Send("/api/profile/main", null, RequestType.Main, -1);
        }

        public void SendProfileOther(int id)
        {
            Send("/api/player/main?id=" + id, null, RequestType.Main, id);
        }

        public void SendProfileMain_chest()
        {
            Send("/api/profile/chestItems", null, RequestType.Chest, -1);
        }

        public void SendProfileMain_wear_strip_item(bool is_wear, int item_id)
        {
            Send((is_wear ? "/api/profile/wearItem?id=" : "/api/profile/stripItem?id=") + item_id, null, RequestType.Items, -1);
        }

        public void SendProfileMain_delete_item(int item_id)
        {
            Send("/api/profile/deleteItem?id=" + item_id, null, RequestType.Items, -1);
        }

        /// <summary>
        /// A key (is_key) is used, a chest is opened.
        /// </summary>
        public void SendProfileMain_open_chest(bool is_key, int item_id)
        {
            Send((is_key ? "/api/profile/useKey?id=" : "/api/profile/openChest?id=") + item_id, null, RequestType.Items, -1);
        }

        public void SendProfileMain_join_item(int item_id)
        {
            Send("/api/profile/joinItem?id=" + item_id, null, RequestType.Join, -1);
        }

        public void SendProfileMain_join_all_items()
        {
            Send("/api/profile/joinAllItems", null, RequestType.Join, -1);
        }

        /// <summary>
        /// A negative id asks for the player's own trophies.
        /// </summary>
        public void SendProfileMain_trophies(int profile_id)
        {
            if (profile_id < 0)
            {
                Send("/api/profile/trophiesInfo", null, RequestType.Trophies, -1);
            }
            else
            {
                Send("/api/player/trophiesInfo?id=" + profile_id, null, RequestType.Trophies, profile_id);
            }
        }

        public void SendProfileMain_UpgradeLoyality()
        {
            Send("/api/profile/upgradeLoyalty", null, RequestType.Loyalty, -1);
        }

        public void SendProfileMain_about_info(string about)
        {
            WWWForm form = new WWWForm();
            form.AddField("about", about);
            Send("/api/profile/changeAbout", form, RequestType.Info, -1);
        }

        public void SendProfileMain_from_info(string city)
        {
            WWWForm form = new WWWForm();
            form.AddField("city", city);
            Send("/api/profile/changeCity", form, RequestType.Info, -1);
        }

        public void SendProfileMain_country_info(string country)
        {
            WWWForm form = new WWWForm();
            form.AddField("country", country);
            Send("/api/profile/changeCountry", form, RequestType.Info, -1);
        }

        void Send(string url, WWWForm form, RequestType type, int id)
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + url, form, type, id));
        }

        /// <summary>
        /// Loads the profile scene while the request is in flight. A reply that cannot be read
        /// asks for a resend; a server error shows its message.
        /// </summary>
        IEnumerator ProcessRequest(string url, WWWForm form, RequestType type, int id)
        {
            int number = ActionManager.Request_number;
            StateMachine.LoadScene(Scene_name);

            JSONWWW www = new JSONWWW(url, form);
            while (www.processing) yield return 0;
            JSONObject response = www.GetResponse();
            www.Dispose();

            if (number != ActionManager.Request_number) yield break;
            if (response == null)
            {
                ActionManager.is_need_resend = true;
                ActionManager.is_request_wait = false;
                yield break;
            }

            while (!ActionManager.Instance.State.SceneReady(Scene_name, number))
            {
                yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
            }
            if (number != ActionManager.Request_number) yield break;

            if (response.ContainsKey("error"))
            {
                string message = response.GetObject("error").GetString("message");
                if (message.Length > 0) UITooltip.Show(message);
            }
            else
            {
                switch (type)
                {
                case RequestType.Main:
                    if (response.ContainsKey("profile_main")) SetProfile(response, id);
                    break;
                case RequestType.Chest:
                    if (response.ContainsKey("chest"))
                    {
                        UIProfileMain.Chest.SetChest(ParseChest(response.GetObject("chest")));
                        if (StateMachine.currentState == StateMachine.GameState.ProfileMain) UIProfileMain.inst.ShowChest();
                    }
                    break;
                case RequestType.Items:
                    // Hidden first, so that the outfit does not refresh the window of the item
                    // just moved.
                    UIProfileMain.inst.HideItemInfo();
                    if (response.ContainsKey("outfit")) UIProfileMain.inst.Set_outfits(ParseOutfit(response.GetArray("outfit")));
                    if (response.ContainsKey("chest")) UIProfileMain.Chest.SetChest(ParseChest(response.GetObject("chest")));
                    break;
                case RequestType.Join:
                    // "chest" is the chest after the merge; "items" the worn items that grew.
                    if (response.ContainsKey("chest"))
                    {
                        UIProfileMain.inst.HideItemInfo();
                        UIProfileMain.inst.chest_new = ParseChest(response.GetObject("chest"));
                        UIProfileMain.Chest.ShowDialog_join_all(ParseItems(response.GetArray("items")));
                    }
                    break;
                case RequestType.Trophies:
                    if (response.ContainsKey("trophies")) SetTrophies(response.GetArray("trophies"));
                    break;
                case RequestType.Loyalty:
                    if (response.ContainsKey("clan_loyalty"))
                    {
                        UIProfileMain.inst.SetLoyalityData(response.GetInt("clan_loyalty"), response.GetInt("clan_loyalty_price"), response.GetString("clan_loyalty_next"));
                    }
                    break;
                case RequestType.Info:
                    break;
                }
            }
            ActionManager.is_request_wait = false;
        }

        /// <summary>
        /// Fills the screen and switches to it. Another player's profile is kept for the back
        /// button; the own profile starts the back history anew.
        /// </summary>
        void SetProfile(JSONObject response, int id)
        {
            bool me = id < 0;
            JSONObject p = response.GetObject("profile_main");
            UIProfileMain.PanelData data = new UIProfileMain.PanelData();

            data.me = me;
            data.profile_id = me ? Player.player_id : id;
            data.Str_avatar = p.DefGetString("avatar", me ? Player.str_avatar : string.Empty);
            data.Str_name = p.GetString("name");
            data.Str_kingStatus = p.GetString("king_status");
            data.lang = p.ContainsKey("lang") ? I2.Loc.FENNOVO_Localization.GetLangByString(p.GetString("lang")) : I2.Loc.FENNOVO_Localization.currentLang;
            data.canJoinAll = p.GetBoolean("can_join_all");
            JSONArray trophies = p.GetArray("trophies");
            if (trophies != null)
            {
                foreach (object o in trophies)
                {
                    JSONObject t = new JSONObject(o);
                    UIProfileMain.TrophyData trophy = new UIProfileMain.TrophyData();
                    trophy.id = t.GetInt("id");
                    trophy.level = t.GetInt("level");
                    data.trophies.Add(trophy);
                }
            }
            data.trophies_count_max = p.GetInt("trophies_count_max");
            data.exp = p.GetInt("exp");
            data.exp_to_level = p.GetInt("exp_to_level");
            data.level = p.GetInt("level");
            data.strength = p.GetInt("strength");
            data.health = p.GetInt("health");
            data.defense = p.GetInt("defense");
            data.about = p.GetString("about");
            data.city = p.GetString("city");
            data.country = p.GetString("country");
            // No clan is a null name: the info panel hides its clan block only then.
            string clan_name = p.GetString("clan_name");
            data.clan_name = clan_name.Length > 0 ? clan_name : null;
            data.clan_id = p.GetInt("clan_id");
            data.clan_rank_id = p.GetInt("clan_rank_id");
            data.clan_gerb_id = p.GetInt("clan_gerb_id");
            data.days_in_clan = p.GetInt("days_in_clan");
            data.clan_loyalty = p.GetInt("clan_loyalty");
            data.clanLoyalityUpgradePrice = p.GetInt("clan_loyalty_price");
            data.clanLoyalityUpgradeVal = p.GetString("clan_loyalty_next");
            data.isClanTestPeriod = p.GetBoolean("clan_test_period");
            data.can_change_clan_rank = p.GetBoolean("can_change_clan_rank");
            data.control_club_invite = p.GetBoolean("control_club_invite");
            data.isWarningNotActive = p.GetBoolean("not_active");
            data.isWarningLowLoaylity = p.GetBoolean("low_clan_const");
            data.isWarningTestPeriod = p.GetBoolean("test_period");
            data.last_visit = p.GetString("last_visit");
            data.isOnline = p.GetBoolean("is_online");
            data.training_times = p.GetInt("training_times");
            data.skillup_times = p.GetInt("skillup_times");
            data.gift_times = p.GetInt("gift_times");
            data.amulet_times = p.GetInt("amulet_times");
            data.unread_post = p.GetInt("unread_post");
            // The screen writes this count into the player's own chest badge, so another
            // player's profile keeps the player's count, whatever the reply says.
            data.chest_items = me ? p.DefGetInt("chest_items", Player.highlight_chest_num) : Player.highlight_chest_num;
            // No premium is a null text.
            string premium = p.GetString("premium");
            data.Str_premium = premium.Length > 0 ? premium : null;
            data.banTime = p.DefGetInt("ban_time", -1);
            data.blockTime = p.GetInt("block_time");
            data.isModerEdit = p.GetBoolean("moder_edit");
            data.isModerView = p.GetBoolean("moder_view");

            if (!me) UIProfileMain.otherProfileId = id;
            UIProfileMain.inst.Set(data);
            UIProfileMain.inst.Set_outfits(ParseOutfit(response.GetArray("outfit")));
            if (response.ContainsKey("chest")) UIProfileMain.Chest.SetChest(ParseChest(response.GetObject("chest")));

            if (me)
            {
                ActionManager.Instance.State.state = StateMachine.GameState.ProfileMain;
                UICommonPanel.listPrevState.Clear();
            }
            else
            {
                ActionManager.Instance.State.state = StateMachine.GameState.OtherProfile;
                UICommonPanel.AddPrevStateElement(id);
            }
        }

        /// <summary>
        /// The trophies' details, kept by the trophy part of the screen, which then opens its big
        /// panel.
        /// </summary>
        void SetTrophies(JSONArray trophies)
        {
            UIProfileMain.Trophies.L_data_trophies.Clear();
            foreach (object o in trophies)
            {
                JSONObject t = new JSONObject(o);
                UIProfileMain_trophies.PanelData_trophies trophy = new UIProfileMain_trophies.PanelData_trophies();
                trophy.id = t.GetInt("id");
                trophy.name = t.GetString("name");
                trophy.description = t.GetString("description");
                trophy.bonus_stats = t.GetInt("bonus_stats");
                trophy.bonus_exp = t.GetInt("bonus_exp");
                trophy.bonus_silver = t.GetInt("bonus_silver");
                trophy.bonus_diamond = t.GetInt("bonus_diamond");
                UIProfileMain.Trophies.L_data_trophies.Add(trophy);
            }
            UIProfileMain.Trophies.ShowTrophies();
        }

        /// <summary>
        /// Eight slots by slot_id (1 to 8); a slot the reply leaves out is empty (id 0).
        /// </summary>
        static UIProfileMain_WearItems.PanelData_outfit ParseOutfit(JSONArray items)
        {
            UIProfileMain_WearItems.PanelData_outfit outfit = new UIProfileMain_WearItems.PanelData_outfit();
            foreach (UIProfileMain_WearItems.PanelData_item item in ParseItems(items))
            {
                if (item.slot_id >= 1 && item.slot_id <= 8) outfit.item[item.slot_id - 1] = item;
            }
            for (int i = 0; i < 8; i++)
            {
                if (outfit.item[i] == null)
                {
                    outfit.item[i] = new UIProfileMain_WearItems.PanelData_item();
                    outfit.item[i].slot_id = i + 1;
                }
            }
            return outfit;
        }

        static UIProfileMain_Chest.PanelData_chest ParseChest(JSONObject chest)
        {
            UIProfileMain_Chest.PanelData_chest data = new UIProfileMain_Chest.PanelData_chest();
            data.item_list = ParseItems(chest.GetArray("items"));
            return data;
        }

        static List<UIProfileMain_WearItems.PanelData_item> ParseItems(JSONArray items)
        {
            List<UIProfileMain_WearItems.PanelData_item> list = new List<UIProfileMain_WearItems.PanelData_item>();
            if (items == null) return list;
            foreach (object o in items)
            {
                list.Add(ParseItem(new JSONObject(o)));
            }
            return list;
        }

        /// <summary>
        /// type_id: 1 equipment, 5 chest, 6 key, 9 mithril. The rune's bonus comes in "rune" as in
        /// the shop's replies.
        /// </summary>
        static UIProfileMain_WearItems.PanelData_item ParseItem(JSONObject item)
        {
            UIProfileMain_WearItems.PanelData_item it = new UIProfileMain_WearItems.PanelData_item();
            it.id = item.GetInt("id");
            it.item_id = item.GetInt("item_id");
            it.type_id = item.GetInt("type_id");
            it.slot_id = item.GetInt("slot_id");
            it.name = item.GetString("name");
            it.quality = item.GetInt("quality");
            it.level = item.GetInt("level");
            it.level_max = item.GetInt("level_max");
            it.points = item.GetInt("points");
            it.points_next = item.GetInt("points_next");
            it.strength = item.GetInt("strength");
            it.health = item.GetInt("health");
            it.defense = item.GetInt("defense");
            it.grind = item.GetInt("grind");
            it.ore_point = item.GetInt("ore_point");
            it.rune_id = item.GetInt("rune_id");
            if (item.ContainsKey("rune")) it.rune_bonus = item.GetObject("rune").GetInt("bonus");
            it.count = item.GetInt("count");
            it.best = item.GetInt("best");
            it.best_store_id = item.GetInt("best_store_id");
            it.can_equip = item.GetBoolean("can_equip");
            it.can_reforge = item.GetBoolean("can_reforge");
            it.can_trash = item.GetBoolean("can_trash");
            return it;
        }
    }
}

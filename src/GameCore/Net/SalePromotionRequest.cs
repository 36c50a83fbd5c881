/*
 * Fetches the current sale offer and the gold-chest state from the server and shows them in the
 * UI_SalePromotion scene. Send uses ProcessRequest for the offer. The four gold-chest methods
 * differ only in the endpoint they pass to ProcessRequestGoldChests. Both coroutines load the
 * scene, poll the request, wait for the scene to be ready for the captured
 * ActionManager.Request_number, and drop the result if that number has moved on. The offer path
 * either fills the promotion panel or turns the sale off in the main menu. The chest path may
 * first show a reward panel and always refreshes the chest panel from the same response.
 */
using UnityEngine;
using System.Collections;
using GameCore.Common;
using GameCore.Data;
using I2.Loc;
using MiniJSON;
using GameCore.UI;
using GameCore.UI.MainMenu;

namespace GameCore.Net
{
    public class SalePromotionRequest : MonoBehaviour
    {
        public void Send()
        {
            Debug.Log("=== SEND");

            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/main/getOffer"));
        }
        public void SendGoldChest()
        {
            Debug.Log("=== SEND GOLD CHEST");

            StartCoroutine(ProcessRequestGoldChests(AppplicationData.server_api + "/api/goldChest"));
        }

        /// <summary>
        /// Despite the name, this posts to goldChest/open.
        /// </summary>
        public void SendGoldChest_OpenKey()
        {
            Debug.Log("=== SEND GOLD CHEST");
            StartCoroutine(ProcessRequestGoldChests(AppplicationData.server_api + "/api/goldChest/open"));
        }

        /// <summary>
        /// Despite the name, this posts to goldChest/buyKey.
        /// </summary>
        public void SendGoldChest_OpenGold()
        {
            Debug.Log("=== SEND GOLD CHEST");
            StartCoroutine(ProcessRequestGoldChests(AppplicationData.server_api + "/api/goldChest/buyKey"));
        }

        public void SendGoldChest_Refresh()
        {
            Debug.Log("=== SEND REFRESH CHEST");
            StartCoroutine(ProcessRequestGoldChests(AppplicationData.server_api + "/api/goldChest/refresh"));
        }
        IEnumerator ProcessRequest(string url)
        {
            // Captured before the first yield so a newer request can be detected after the waits.
            int Request_number = ActionManager.Request_number;
            StateMachine.LoadScene("UI_SalePromotion");
            JSONWWW www = new JSONWWW(url);
            while (www.processing)
                yield return 0;

            JSONObject response = www.GetResponse();

            www.Dispose();

            // Waits in V_waitfor_scene steps until the promotion scene is ready for this request
            // number.
            while (!ActionManager.Instance.State.SceneReady("UI_SalePromotion", Request_number))
                yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
            if (Request_number != ActionManager.Request_number)
                yield break;

            if (response != null)
            {
                Debug.Log("Данные для акции получены");

                

                UI_SalePromotion.PanelData data = new UI_SalePromotion.PanelData();

                data.title = response.GetString("name");
                data.description = response.GetString("text");
                // Newlines become spaces, so a text of "A\nB" is shown as "A B".
                data.description = data.description.Replace('\n',' ');
                data.duration = response.GetString("finish_day");
                // isLastDay is set only when the key is present, otherwise it keeps its PanelData
                // default.
                if (response.ContainsKey("last_day"))
                {
                    data.isLastDay = response.GetBoolean("last_day");
                }

                data.isGoldChests = response.DefGetBool("gold_chest", false);

                // An offer with both name and text empty means there is no active sale, so the
                // main menu hides its sale entry instead of opening the panel.
                if (data.title.Length < 1 && data.description.Length < 1)
                {
                    ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().DeactivateSale();
                }
                else
                {
                    UI_SalePromotion.Set(data);
                }



            }

            // Reached after a null response as well; a stale request leaves earlier, at the yield
            // break.
            ActionManager.is_request_wait = false;
        }


        /// <summary>
        /// Shared by all four gold-chest actions; the server reply carries both an optional reward
        /// and the chest state.
        /// </summary>
        IEnumerator ProcessRequestGoldChests(string url)
        {
            int Request_number = ActionManager.Request_number;
            StateMachine.LoadScene("UI_SalePromotion");
            JSONWWW www = new JSONWWW(url);
            while (www.processing)
                yield return 0;

            JSONObject response = www.GetResponse();
            www.Dispose();

            while (!ActionManager.Instance.State.SceneReady("UI_SalePromotion", Request_number))
                yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
            if (Request_number != ActionManager.Request_number)
                yield break;

            if (response != null)
            {
                Debug.Log("Данные для золотых сундуков получены");

                // Only some chest actions return a reward, and without one only the chest panel is
                // refreshed below.
                bool hasReward = response.ContainsKey("reward");

                if (hasReward)
                {
                    Debug.Log("GOLD CHEST OPEN REWARD");
                    
                    UIReward_v4.PanelData rewardData = new UIReward_v4.PanelData();


                    JSONObject reward = response.GetObject("reward");

                    rewardData.type = UIReward_v4.RewardType.GoldChest;

                    // Missing currency amounts default to 0 rather than failing.
                    rewardData.gold = reward.DefGetInt("gold", 0);
                    rewardData.silver = reward.DefGetInt("silver", 0);
                    rewardData.exp = reward.DefGetInt("exp", 0);

                    string type = reward.GetString("type");

                    // Types not listed here, such as rune or item_grind, set no flags in the
                    // switch and are handled only by the items block below.
                    switch (type)
                    {
                        case "amulet_level":
                            rewardData.amulet_level = 1;
                            break;
                        case "train":
                            // A super train reward covers every stat. Otherwise each named skill
                            // sets its own flag; for skills ["health","strength"] train_health and
                            // train_strength become 1 and train_defense keeps its default.
                            if (reward.GetBoolean("super"))
                            {
                                rewardData.train_all = 1;
                            }
                            else
                            {
                                JSONArray skills = reward.GetArray("skills");
                                foreach (object elem in skills)
                                {
                                    string part = (string)elem;
                                    if (part == "health") rewardData.train_health = 1;
                                    if (part == "defense") rewardData.train_defense = 1;
                                    if (part == "strength") rewardData.train_strength = 1;
                                }
                            }
                            break;
                        case "ability":
                            // Same pattern as train, but for the six ability flags, where
                            // "healing" maps to ability_heal.
                            if (reward.GetBoolean("super"))
                            {
                                rewardData.ability_all = 1;
                            }
                            else
                            {
                                JSONArray skills = reward.GetArray("skills");
                                foreach (object elem in skills)
                                {
                                    string part = (string)elem;

                                    if (part == "rage") rewardData.ability_rage = 1;
                                    if (part == "punch") rewardData.ability_punch = 1;
                                    if (part == "block") rewardData.ability_block = 1;
                                    if (part == "protect") rewardData.ability_protect = 1;
                                    if (part == "dodge") rewardData.ability_dodge = 1;
                                    if (part == "healing") rewardData.ability_heal = 1;
                                }
                            }
                            break;
                    }
                    if (reward.ContainsKey("items"))
                    {
                        // The three booleans tell FillItemsData whether the items are runes, grind
                        // upgrades or level upgrades, based on the reward type.
                        rewardData.FillItemsData(reward.GetArray("items"), type == "rune", type == "item_grind", type == "item_level");
                        // A super flag on an item_grind or item_level reward also marks the
                        // whole-inventory variant.
                        if (reward.GetBoolean("super"))
                        {
                            if (type == "item_grind")
                            {
                                rewardData.item_grind_all = 1;
                            }
                            else if (type == "item_level")
                            {
                                rewardData.item_levelup_all = 1;
                            }
                        }

                    }

                    // The reward panel is set before the chest panel is refreshed.
                    UIReward_v4.inst.Set(rewardData);

                }




                UI_SalePromotion.PanelData data = new UI_SalePromotion.PanelData();
                // The chest panel data is built from the whole response, so this runs whether or
                // not a reward was present.
                UI_SalePromotion.SetGold(new UI_SalePromotion.PanelDataGoldChest(response));

            }

            ActionManager.is_request_wait = false;
        }

    }
}

/*
 * Queues store, training, amulet, rune, grind, ability and premium requests for the UIShopMain
 * scene, and turns each JSON reply into the data objects that scene shows. Each Send method only
 * builds a RequestClass and appends it to requsts. Update then starts ProcessRequest for the first
 * queued entry once JSONWWW reports enough time since the last request. ProcessRequest loads the
 * scene when needed and waits for the reply and for the scene. It drops the reply if
 * ActionManager.Request_number has moved on, and otherwise runs every branch whose type and
 * response keys match. Static state in UIShopMain, UICommonPanel, Player and ActionManager carries
 * results and flags between requests.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using GameCore.Common;
using GameCore.Data;
using GameCore.UI.ShopMain;
using I2.Loc;
using GameCore.UI.Common;
using GameCore.UI.Tooltip;
using GameCore.Tools;
using GameCore.UI.CommonPanel;
using GameCore.UI.ProfileMain;

namespace GameCore.Net
{
    public class ShopMainRequest : MonoBehaviour
    {

        /// <summary>
        /// Pending requests: the Send methods append to it and Update consumes it.
        /// </summary>
        List<RequestClass> requsts = new List<RequestClass>();
        private int last_premium_time = 0;
        private int V_resend_request_count = 0;

        /// <summary>
        /// Unity calls this every frame. A request starts only when one is queued and
        /// JSONWWW.TimeFromLastRequest has reached 0.2.
        /// </summary>
        void Update()
        {
            if ((requsts.Count > 0)&&(JSONWWW.TimeFromLastRequest>=0.2f))
            {
                StartCoroutine(ProcessRequest(requsts[0]));
                // Clear runs right after index 0 is started. Any other entries added during the
                // same wait are dropped, so when several sends happen before the gap elapses only
                // the earliest one runs.
                requsts.Clear();
            }
        }

        /// <summary>
        /// Asks for the store categories with id 0, the one id that makes ProcessRequest both load
        /// the shop scene and pass the categories to UIShopMain.Set.
        /// </summary>
        public void SendShopMain()
        {
            SendShopMain(0);
        }

        /// <summary>
        /// The id travels in RequestClass.id and steers the Main branch of ProcessRequest. With 1,
        /// scene loading and waiting are skipped and only the static category flags are refreshed.
        /// With 0, the categories are also shown. Any other value loads the scene but never calls
        /// Set.
        /// </summary>
        public void SendShopMain(int id)
        {
            RequestClass rc = new RequestClass("/api/store", null, RequestType.Main, id);
            requsts.Add(rc);
        }       

        /// <summary>
        /// Asks for the set quality tiers; the Sets branch does not read the -1 id.
        /// </summary>
        public void SendShopMain_Sets()
        {
            RequestClass rc = new RequestClass("/api/store/sets_quality", null, RequestType.Sets, -1);
            requsts.Add(rc);
        }

        /// <summary>
        /// num is sent as type_id and also kept as the request id, which the Set_num branch copies
        /// into the quality field of every returned set.
        /// </summary>
        public void SendShopMain_Set(int num)
        {
            RequestClass rc = new RequestClass("/api/store/sets?type_id=" + num.ToString(), null, RequestType.Set_num, num);
            requsts.Add(rc);
        }

        /// <summary>
        /// Asks for the contents of one set; the reply becomes a SetItemsData whose items carry
        /// place numbers.
        /// </summary>
        public void SendShopMain_Set_Store(int id)
        {
            RequestClass rc = new RequestClass("/api/store/set?id=" + id.ToString(), null, RequestType.Set_store, id);
            requsts.Add(rc);
        }
        /// <summary>
        /// Always asks with category=cloth. item_id is kept as the request id, but the
        /// Set_store_one_item branch takes everything it shows from the reply.
        /// </summary>
        public void SendShopMain_Set_Store_one_item(int item_id)
        { 
            RequestClass rc = new RequestClass("/api/store/item?id=" + item_id.ToString()+ "&category=cloth", null, RequestType.Set_store_one_item, item_id);
            requsts.Add(rc);
        }



        /// <summary>
        /// Buys a whole set. A reply with a success object passes its message to the sets scene. An
        /// error with code 3 lets the gold dialog resend this URL with a gold flag.
        /// </summary>
        public void SendShopMain_Set_Store_buySet(int id)
        {
            RequestClass rc = new RequestClass("/api/store/buySet?id=" +  id.ToString(), null, RequestType.BuySet, id);
            requsts.Add(rc);
        }

        /// <summary>
        /// Buys one item; on success the handler shows the message, waits half a second and then
        /// reports the purchase to the scene.
        /// </summary>
        public void SendShopMain_Set_Store_buyItem(int id)
        {
            RequestClass rc = new RequestClass("/api/store/buyItem?id=" + id.ToString(), null, RequestType.BuyItem, id);
            requsts.Add(rc);
        }

        /// <summary>
        /// A negative id asks for the player's own amulet, which is read from the amulet object. A
        /// zero or positive id asks for another player's amulet, which is answered with
        /// amulet_compare. Example: id -1 goes to /api/amulet, id 57 to /api/amulet/player?id=57.
        /// </summary>
        public void SendShopMain_amulet(int id)
        {
            RequestClass rc = null;
            if (id<0)
            {
                rc = new RequestClass("/api/amulet", null, RequestType.Amulet, id);
            }
            else
            {
                rc = new RequestClass("/api/amulet/player?id=" + id.ToString(), null, RequestType.AmuletOtherPlayer, id);
            }
            requsts.Add(rc);
        }

        /// <summary>
        /// Uses the own-amulet endpoint but a separate type, so ProcessRequest shows the result in
        /// the arena amulet state. Since -3 is negative, it also selects the own-amulet parsing
        /// path.
        /// </summary>
        public void SendShopMain_amulet_arena()
        {
            RequestClass rc = null;
            
                rc = new RequestClass("/api/amulet", null, RequestType.AmuletArena, -3);
            
            requsts.Add(rc);
        }

        /// <summary>
        /// Sets bloack_update_stats before queueing. ProcessRequest resets that flag for every type
        /// except AmuletUpgrade and Rune_Buy, so for this request it stays set while the upgrade
        /// runs. The reply is shown under UIShopMain.last_id, not the -1 stored here.
        /// </summary>
        public void SendShopMain_amulet_upgrade()
        {
            UICommonPanel.bloack_update_stats = true;
            RequestClass rc = new RequestClass("/api/amulet/upgrade", null, RequestType.AmuletUpgrade, -1);
            requsts.Add(rc);
        }

        /// <summary>
        /// Shorthand for the player's own training data, using id -1.
        /// </summary>
        public void SendShopMain_training()
        {
            SendShopMain_training(-1);
        }

        /// <summary>
        /// Negative ids read the player's own training. Other ids read another player's training,
        /// and that reply then hides the resource panel and records OtherPlayerProfile as a
        /// previous state.
        /// </summary>
        public void SendShopMain_training(int id)
        {
            RequestClass rc = null;
            if (id < 0)
            {
                rc = new RequestClass("/api/profile/train", null, RequestType.Training, id);
            }
            else
            {
                rc = new RequestClass("/api/player/train?id=" + id.ToString(), null, RequestType.TrainingOtherPlayer, id);
            }
            requsts.Add(rc);
        }

        /// <summary>
        /// par is appended as the skill value just as given. The reply is shown under
        /// UIShopMain.last_id.
        /// </summary>
        public void SendShopMain_training(string par)
        {
            RequestClass rc = new RequestClass("/api/profile/trainUpgrade?skill=" + par, null, RequestType.TrainingUpgrade, -1);
            requsts.Add(rc);
        }

        /// <summary>
        /// Full blacksmith list; id -1 keeps every returned item.
        /// </summary>
        public void SendShopMain_grind()
        {
            RequestClass rc = new RequestClass("/api/store/blacksmith", null, RequestType.Grind, -1);
            requsts.Add(rc);
        }

        /// <summary>
        /// Same endpoint as SendShopMain_grind, but id is kept as a filter. Only the item whose id
        /// matches is passed on, and Set_grind is called with its second argument true.
        /// </summary>
        public void SendShopMain_grind_one_item(int id)
        {
            RequestClass rc = new RequestClass("/api/store/blacksmith", null, RequestType.Grind_one_tem, id);
            requsts.Add(rc);
        }

        /// <summary>
        /// Grinds the item with this id. The request id is -1, so the whole returned list is shown
        /// afterwards.
        /// </summary>
        public void SendShopMain_grind(int id)
        {
            RequestClass rc = new RequestClass("/api/store/grind?id=" + id.ToString(), null, RequestType.Grind, -1);
            requsts.Add(rc);
        }

        /// <summary>
        /// The grind target goes into the URL while item_id becomes the filter, so after grinding
        /// only the entry whose id equals item_id is shown.
        /// </summary>
        public void SendShopMain_grind_one_item(int id, int item_id)
        {
            RequestClass rc = new RequestClass("/api/store/grind?id=" + id.ToString(), null, RequestType.Grind_one_tem, item_id);
            requsts.Add(rc);
        }

        /// <summary>
        /// Lists the items that can take runes. The reply goes through the blacksmith parser, which
        /// reads store_item_runes.
        /// </summary>
        public void SendShopMain_rune()
        {
            RequestClass rc = new RequestClass("/api/store/runes", null, RequestType.Rune_Items, -1);
            requsts.Add(rc);
        }

        /// <summary>
        /// Rune choices for one item opened from the shop; the reply sets UIShopMain.last_id to -1.
        /// </summary>
        public void SendShopMain_rune(int id)
        {
            RequestClass rc = new RequestClass("/api/store/runeItem?id=" + id.ToString(), null, RequestType.Rune_runes, id);
            requsts.Add(rc);
        }

        /// <summary>
        /// Same endpoint as SendShopMain_rune(int), but the reply sets UIShopMain.last_id to -2.
        /// That value later makes an empty grind or rune item list return to the profile instead of
        /// the shop main view.
        /// </summary>
        public void SendShopMain_rune_profile(int id)
        {
            RequestClass rc = new RequestClass("/api/store/runeItem?id=" + id.ToString(), null, RequestType.Rune_runes_profile, id);
            requsts.Add(rc);
        }

        /// <summary>
        /// Buys rune_id for item id. The request keeps rune_id, not id, as its id: the reply marks
        /// the rune data as a purchase of that rune and compares it with the item's new rune_id. It
        /// sets bloack_update_stats, which ProcessRequest leaves set for this type.
        /// </summary>
        public void SendShopMain_rune(int id, int rune_id)
        {
            UICommonPanel.bloack_update_stats = true;
          RequestClass rc = new RequestClass("/api/store/buyRune?id=" + id.ToString() + "&rune_id=" + rune_id.ToString(), null, RequestType.Rune_Buy, rune_id);
            requsts.Add(rc);
        }


        /// <summary>
        /// Fetches the items that can be joined with ore; id -1 keeps every returned item.
        /// </summary>
        public void SendShopMain_mifril()
        {
            RequestClass rc = new RequestClass("/api/profile/getItemsForJoinOre", null, RequestType.Mifril, -1);
            requsts.Add(rc);
        }

        /// <summary>
        /// num is sent as to_id. The MifrilUp branch reads the cloth_before, cloth and player
        /// objects from the reply without checking for them.
        /// </summary>
        public void SendShopMain_mifril_upgrade(int num)
        {
            RequestClass rc = null;
            rc = new RequestClass("/api/profile/joinOre?to_id=" + num.ToString(), null, RequestType.MifrilUp, -1);
            requsts.Add(rc);
        }

        /// <summary>
        /// Negative ids read the player's own abilities; other ids read another player's abilities
        /// and hide the resource panel when shown.
        /// </summary>
        public void SendShopMain_abilities(int id)
        {
            RequestClass rc = null;
            if (id < 0)
            {
                rc = new RequestClass("/api/profile/ability", null, RequestType.Abilities, id);
            }
            else
            {
                rc = new RequestClass("/api/player/ability?id=" + id.ToString(), null, RequestType.AbilitiesOther, id);
            }
            requsts.Add(rc);
        }

        /// <summary>
        /// Maps num to the ability in the URL: 0 rage, 1 punch, 2 block, 3 protect, 4 dodge, and
        /// any other value, negatives included, healing. The same order fills
        /// Ability_data.abilities slots 0 to 5 when the reply arrives.
        /// </summary>
        public void SendShopMain_abilities_upgrade(int num)
        {
            RequestClass rc = null;
            if (num == 0)
            {
                rc = new RequestClass("/api/profile/abilityUpgrade?type=rage", null, RequestType.AbilitiesUpgrade, -1);
            }
            else if (num == 1)
            {
                rc = new RequestClass("/api/profile/abilityUpgrade?type=punch", null, RequestType.AbilitiesUpgrade, -1);
            }
            else if (num == 2)
            {
                rc = new RequestClass("/api/profile/abilityUpgrade?type=block", null, RequestType.AbilitiesUpgrade, -1);
            }
            else if (num == 3)
            {
                rc = new RequestClass("/api/profile/abilityUpgrade?type=protect", null, RequestType.AbilitiesUpgrade, -1);
            }
            else if (num == 4)
            {
                rc = new RequestClass("/api/profile/abilityUpgrade?type=dodge", null, RequestType.AbilitiesUpgrade, -1);
            }
            else
            {
                rc = new RequestClass("/api/profile/abilityUpgrade?type=healing", null, RequestType.AbilitiesUpgrade, -1);
            }
            requsts.Add(rc);
        }

        /// <summary>
        /// Lists the premium offers; handled by the premium branch only.
        /// </summary>
        public void SendShopMain_premium()
        {
            RequestClass rc = new RequestClass("/api/store/premium", null, RequestType.Premium, -1);
            requsts.Add(rc);
        }

        /// <summary>
        /// Buys premium offer id, sent as a form field. On success the id builds the time text and
        /// picks objAnimationPrefabs[id - 1], so id 1 selects index 0.
        /// </summary>
        public void SendShopMain_premium(int id)
        {
            UnityEngine.WWWForm form = new UnityEngine.WWWForm();
            form.AddField("id", id);
            RequestClass rc = new RequestClass("/api/store/premium", form, RequestType.PremiumBuy, id);
            requsts.Add(rc);
        }
       


        /// <summary>
        /// Coroutine started by Update for a single request. It sends the URL to
        /// AppplicationData.server_api and waits for the reply. It then handles a missing reply or
        /// an error with code 3, and after that runs the type branches below in order. A type can
        /// match more than one branch: PremiumBuy is parsed as premium data and then as a purchase.
        /// </summary>
        IEnumerator ProcessRequest(RequestClass rc)
        {
            // Snapshot of the global request counter. If ActionManager.Request_number differs
            // after the waits, the reply is discarded before any UI is touched.
            int Request_number = ActionManager.Request_number;


            // Only Rune_Buy and AmuletUpgrade keep bloack_update_stats, which their Send methods
            // set to true. Every other request resets it to false when it starts.
            if ((rc.type != RequestType.Rune_Buy) && (rc.type != RequestType.AmuletUpgrade)) UICommonPanel.bloack_update_stats = false;
            // Every request except Main with id 1 loads the shop scene before the network wait
            // begins.
            if ((rc.type != RequestType.Main) || (rc.id != 1)) StateMachine.LoadScene("UIShopMain");


            Log.WriteToScreen("REQUEST SEND = " + rc.url);

            // form is null except for PremiumBuy and retries of it. The loop yields one frame at a
            // time until JSONWWW finishes.
            JSONWWW www = new JSONWWW(AppplicationData.server_api + rc.url, rc.form);
            while (www.processing) yield return 0;

            Log.WriteToScreen("REQUEST GET = " + www.GetTextWWW());

            JSONObject response = www.GetResponse();
            // With no parsed reply, ActionManager is told to resend and the request lock is
            // released. This runs before the Request_number test, so it also applies to a reply
            // that is no longer current.
            if (response == null)
            {
                ActionManager.is_need_resend = true;
                ActionManager.is_request_wait = false;
                yield break;
            }


            // Waits in V_waitfor_scene steps until the scene loaded above reports ready for this
            // Request_number. Main with id 1 never loaded it and skips the wait.
            if ((rc.type != RequestType.Main) || (rc.id != 1))
            {
                while (!(ActionManager.Instance.State.SceneReady("UIShopMain", Request_number)))
                {
                    yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
                }
            }

            // A changed counter marks the reply as stale; the coroutine ends without touching the
            // UI.
            if (Request_number != ActionManager.Request_number) yield break;

            // Only error code 3 is handled here. Any other error falls through; each branch below
            // acts only when its own keys are present, and the amulet branch also checks for
            // error.
            if ((response.ContainsKey("error")))
                if (JSONWWW.V_last_request_error == 3)
                {
                    // Confirm action of the gold dialog: it clones the request with the same form,
                    // type and id and queues it again with a gold flag.
                    System.Action V_action_yes = new System.Action(() =>
                    {
                        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                        RequestClass rc1 = new RequestClass();
                        rc1.form = rc.form;
                        rc1.id = rc.id;
                        rc1.type = rc.type;
                        rc1.url = rc.url;

                        // Adds gold as a query parameter. Example: /api/store/buyItem?id=5 becomes
                        // /api/store/buyItem?id=5&gold, while /api/amulet/upgrade becomes
                        // /api/amulet/upgrade?gold. Every URL built here starts with /, so a ?
                        // never sits at index 0.
                        if (rc1.url.IndexOf("?") > 0) rc1.url += "&gold"; else rc1.url += "?gold";
                        // The retry is queued whether or not Player.gold covers
                        // JSONWWW.V_need_gold; the check below only chooses a sound.
                        requsts.Add(rc1);
                        if (Player.gold >= JSONWWW.V_need_gold)
                        {
                            if ((rc.type == RequestType.TrainingUpgrade))
                            {
                                AudioManager.PlaySound(AudioManager.SoundList.TrainParams);
                            }
                            else if ((rc.type == RequestType.AbilitiesUpgrade))
                            {
                                Debug.Log("BAM");
                            }
                        }
                    });
                    System.Action V_action_no = new System.Action(() =>
                    {
                        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                    });
                    string V_msg = "[center]Вам не хватает [img=18]/view/image/icons/silver.png[/img]" + JSONWWW.V_need_silver.ToString() + ".[br] Доплата: [img=18]/view/image/icons/gold.png[/img]" + JSONWWW.V_need_gold.ToString() + "[/center]";
                    // The dialog gets the confirm action and the silver and gold amounts from the
                    // failed request. This coroutine queues nothing itself; only the confirm
                    // action adds the retry.
                    UIGoldDialog.ShowDialogSilver(V_action_yes, JSONWWW.V_need_silver, JSONWWW.V_need_gold);
                   
                    // The request ends here, so none of the type branches run for this reply.
                    ActionManager.is_request_wait = false;
                    yield break; 
                }

            Log.WriteToScreen("REQUEST SUCCESS! " + rc.type.ToString());

            // Each quality tier becomes a SetData. highlight sets the notification only when the
            // key exists, and discount defaults to false.
            if ((rc.type == RequestType.Sets) && (response.ContainsKey("store_sets_quality")))
            {
                JSONArray Categories_json = response.GetArray("store_sets_quality");
                List<UIShopMain.SetData> Items = new List<UIShopMain.SetData>();
                foreach (var Category_js in Categories_json)
                {
                    JSONObject Category = new JSONObject(Category_js);

                    UIShopMain.SetData newItem = new UIShopMain.SetData();
                    newItem.id = Category.GetInt("id");
                    newItem.name = Category.GetString("name");
                    
                    newItem.disabled = Category.GetBoolean("disabled");
                    if (Category.ContainsKey("highlight")) newItem.notification = Category.GetBoolean("highlight");
                    newItem.desc = Category.GetString("desc");
                    newItem.isPromoSale = Category.DefGetBool("discount", false);
                    // Upper-cases only the first character of the description, so "light armour"
                    // becomes "Light armour". Null or empty descriptions are left as they are.
                    if (!string.IsNullOrEmpty(newItem.desc))
                        newItem.desc = newItem.desc[0].ToString().ToUpper() + newItem.desc.Substring(1);

                    Items.Add(newItem);
                }
                ActionManager.Instance.State.GetScene("UIShopMain").GetComponent<UIShopMain>().Set_sets(Items);
                ActionManager.Instance.State.state = StateMachine.GameState.Shop_main;
            }
            
            // Sets of one type, read from store_sets.sets; rc.id is the type number that
            // SendShopMain_Set sent.
            if ((rc.type == RequestType.Set_num) && (response.ContainsKey("store_sets")))
            {
                JSONArray Categories_json = response.GetObject("store_sets").GetArray("sets");
                List<UIShopMain.SetData> Items = new List<UIShopMain.SetData>();
                foreach (var Category_js in Categories_json)
                {
                    JSONObject Category = new JSONObject(Category_js);

                    UIShopMain.SetData newItem = new UIShopMain.SetData();
                    newItem.id = Category.GetInt("id");
                    newItem.name = Category.GetString("name");
                    newItem.quality = rc.id;
                    newItem.isPromoSale = Category.DefGetBool("discount", false);
                    // Sets with id 4 or 22 are never added to the list.
                    if ((newItem.id != 4) && (newItem.id != 22))
                    Items.Add(newItem);
                }
                
                ActionManager.Instance.State.GetScene("UIShopMain").GetComponent<UIShopMain>().Set_set_num(Items);
                ActionManager.Instance.State.state = StateMachine.GameState.Shop_main;
            }

            // One set with its items. chest_space is copied only when present, and prices go
            // through GetPrice, so a missing silver or gold becomes 0.
            if ((rc.type == RequestType.Set_store) && (response.ContainsKey("store_set")))
            {
                JSONObject store_set = response.GetObject("store_set");

                JSONObject set_json = store_set.GetObject("set");
                JSONArray items_json = store_set.GetArray("items");

                UIShopMain.SetItemsData newItem = new UIShopMain.SetItemsData();
                if (store_set.ContainsKey("chest_space")) newItem.V_chest_free_space = store_set.GetInt("chest_space");
                newItem.id = set_json.GetInt("id");
                newItem.type_id = set_json.GetInt("type_id");
                newItem.price=GetPrice(set_json);
                newItem.name = set_json.GetString("name");
                newItem.avatar = set_json.GetString("img");
                newItem.desc = set_json.GetString("desc");
                newItem.isPromoSale = set_json.DefGetBool("discount", false);

                // place numbers items from 1 in reply order.
                int place=1;
                foreach (var item_js in items_json)
                {
                    JSONObject item = new JSONObject(item_js);
                    UIShopMain.SetItemsData_items new_item_s = new UIShopMain.SetItemsData_items();

                    new_item_s.id = item.GetInt("id");
                    new_item_s.name = item.GetString("name");
                    new_item_s.level = item.GetInt("level");
                    new_item_s.level_max = item.GetInt("level_max");
                    new_item_s.quality = item.GetInt("quality");
                    new_item_s.price=GetPrice(item);
                    new_item_s.best = item.GetInt("best");
                    new_item_s.strength = item.GetInt("strength");
                    new_item_s.health = item.GetInt("health");
                    new_item_s.defense = item.GetInt("defense");
                    new_item_s.isPromoSale = item.DefGetBool("discount", false);
                    new_item_s.place = place;
                    place++;

                    newItem.items.Add(new_item_s);
                }

                // With eight or more items, the items at indexes 6 and 7 trade places, and then
                // their place values are swapped back so that place still follows list position.
                // Example: items A to H with places 1 to 8 end with H at index 6 holding place 7
                // and G at index 7 holding place 8.
                if (newItem.items.Count > 7)
                {
                    UIShopMain.SetItemsData_items V_type_item = newItem.items[6];
                    newItem.items[6] = newItem.items[7];
                    newItem.items[7] = V_type_item;
                    int V_type_place = newItem.items[6].place;
                    newItem.items[6].place = newItem.items[7].place;
                    newItem.items[7].place = V_type_place;
                }

                ActionManager.Instance.State.GetScene("UIShopMain").GetComponent<UIShopMain>().Set_set_items(newItem);

                ActionManager.Instance.State.state = StateMachine.GameState.Shop_main;
            }
            // Single-item view: only id, name, levels, quality, price and best are read; the stat
            // fields keep their defaults.
            if ((rc.type == RequestType.Set_store_one_item) && (response.ContainsKey("store_item")))
            {
                JSONObject store_item = response.GetObject("store_item");
                JSONObject item_json = store_item.GetObject("item");

                UIShopMain.SetItemsData_items newItem = new UIShopMain.SetItemsData_items();

                newItem.id = item_json.GetInt("id");
                newItem.name = item_json.GetString("name");
                newItem.level = item_json.GetInt("level");
                newItem.level_max = item_json.GetInt("level_max");
                newItem.quality = item_json.GetInt("quality");
                newItem.price = GetPrice(item_json);
                newItem.best = item_json.GetInt("best");


                Debug.Log("Активируем магазин с одним предметом для покупки");
                ActionManager.Instance.State.GetScene("UIShopMain").GetComponent<UIShopMain>().Set_set_items_one_item(newItem);
                ActionManager.Instance.State.state = StateMachine.GameState.Shop_main;
            }


            // Four amulet types share this parser. It needs amulet or amulet_compare in the reply
            // and no error key; otherwise it does nothing.
            if ((rc.type == RequestType.Amulet)||(rc.type == RequestType.AmuletUpgrade)
                ||(rc.type == RequestType.AmuletOtherPlayer) || (rc.type == RequestType.AmuletArena))
            {
                if ((response.ContainsKey("amulet")) || (response.ContainsKey("amulet_compare")))
                {
                    Log.WriteToScreen("=REQUEST AMULET SUCCESS! " + rc.type.ToString());
                    
                
                if (!response.ContainsKey("error"))
                {
                    Log.WriteToScreen("==REQUEST AMULET SUCCESS! " + rc.type.ToString());
                    UIShopMain.SetAmuletData Amulet_data = new UIShopMain.SetAmuletData();
                    Amulet_data.id = rc.id;
                    // An upgrade reply is tied to the amulet view that was open, identified by
                    // UIShopMain.last_id, and flagged as an upgrade.
                    if (rc.type == RequestType.AmuletUpgrade)
                    {
                        Amulet_data.id = UIShopMain.last_id;
                        Amulet_data.is_upgraded = true;
                    }
                    // The path follows rc.id, not Amulet_data.id. Own, arena (-3) and upgrade (-1)
                    // requests read the amulet object. Non-negative ids come from
                    // AmuletOtherPlayer and read amulet_compare, where quality_max sits at the top
                    // level and the other values come from player_amulet.
                    if (rc.id < 0)
                    {
                        JSONObject amulet=response.GetObject("amulet");
                        Amulet_data.quality_max = amulet.GetInt("quality_max");
                        Amulet_data.quality_current = amulet.GetInt("quality_current");
                        Amulet_data.stat_bonus = amulet.GetInt("stat_bonus");
                        Amulet_data.silver_bonus = amulet.GetInt("silver_bonus");
                        Amulet_data.exp_bonus = amulet.GetInt("exp_bonus");
                        Amulet_data.quality_max = amulet.GetInt("quality_max");
                        Amulet_data.isPromoSale = amulet.DefGetBool("discount", false);
                        Amulet_data.price = GetPrice(amulet);
                        Amulet_data.upgraded_stat = amulet.GetInt("upgraded_stat");
                        Amulet_data.upgraded_silver = amulet.GetInt("upgraded_silver");
                        Amulet_data.upgraded_exp = amulet.GetInt("upgraded_exp");

                        Amulet_data.require_level = amulet.GetInt("require_level");
                    }
                    else
                    {
                        Amulet_data.id = rc.id;
                        JSONObject amulet = response.GetObject("amulet_compare");
                        JSONObject my_amulet = amulet.GetObject("my_amulet");
                        JSONObject player_amulet = amulet.GetObject("player_amulet");
                        Amulet_data.quality_max = amulet.GetInt("quality_max");
                        Amulet_data.quality_current = player_amulet.GetInt("quality_current");
                        Amulet_data.stat_bonus = player_amulet.GetInt("stat_bonus");
                        Amulet_data.silver_bonus = player_amulet.GetInt("silver_bonus");
                        Amulet_data.exp_bonus = player_amulet.GetInt("exp_bonus");

                        // For another player's amulet, the upgraded_* fields hold that player's
                        // current bonuses and not next-level values.
                        Amulet_data.quality_player = player_amulet.GetInt("quality_current");
                        Amulet_data.upgraded_stat = player_amulet.GetInt("stat_bonus");
                        Amulet_data.upgraded_silver = player_amulet.GetInt("silver_bonus");
                        Amulet_data.upgraded_exp = player_amulet.GetInt("exp_bonus");

                        Amulet_data.best = player_amulet.GetInt("best"); Debug.Log("BBBBBBBest: "+player_amulet.GetInt("best"));
                    }
                    Log.WriteToScreen("===REQUEST AMULET SUCCESS! " + rc.type.ToString());
                    // Arena display covers an arena request, or an upgrade made while already in
                    // the arena amulet state. The common panel is emptied, its resources are
                    // hidden and its footer is turned off.
                    if ((rc.type == RequestType.AmuletArena) 
                        || (((rc.type == RequestType.AmuletUpgrade)) && (ActionManager.Instance.State.state == StateMachine.GameState.Shop_main_anulet_arena)))
                    {
                        ActionManager.Instance.State.GetScene("UIShopMain").GetComponent<UIShopMain>().Set_amulet(Amulet_data);
                        Debug.Log("azazaza");
                        ActionManager.Instance.State.state = StateMachine.GameState.Shop_main_anulet_arena;
                        ActionManager.Instance.State.CommonPanels.GetComponent<UICommonPanel>().SetNull();
                        ActionManager.Instance.State.CommonPanels.GetComponent<UICommonPanel>().SetHideResources();
                        ActionManager.Instance.State.CommonPanels.GetComponent<UICommonPanel>().CommonPanel_footer.SetActive(false);
                    }
                    else
                    {
                        // Shop display: the data goes to the UIShopMain component before LoadScene
                        // is called again. The coroutine then waits a second time for the scene to
                        // be ready with the same Request_number before switching to Shop_main.
                        Log.WriteToScreen("#### REQUEST AMULET SUCCESS! " + rc.type.ToString());
                        ActionManager.Instance.State.GetSceneComponent<UIShopMain>().Set_amulet(Amulet_data);
                        StateMachine.LoadScene("UIShopMain");
                        while (!(ActionManager.Instance.State.SceneReady("UIShopMain", Request_number)))
                        {
                            yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
                        }
                        ActionManager.Instance.State.state = StateMachine.GameState.Shop_main;
                        // Viewing another player's amulet hides the resource panel, and
                        // AmuletOtherPlayer records OtherPlayerProfile as a previous-state
                        // element.
                        if (rc.id >= 0)
                        {
                            ActionManager.Instance.State.CommonPanels.GetComponent<UICommonPanel>().SetHideResources();
                        }
                        if (rc.type == RequestType.AmuletOtherPlayer) UICommonPanel.AddPrevStateElement(UICommonPanel.PrevStatesList.OtherPlayerProfile);
                        
                    }
                    
                }

                }
            }

            

            // Own training, its upgrade and another player's training share this parser; the reply
            // must hold profile_train or player_train.
            if ((rc.type == RequestType.Training)||(rc.type == RequestType.TrainingUpgrade)||(rc.type == RequestType.TrainingOtherPlayer))
            {
                if ((response.ContainsKey("profile_train")) || (response.ContainsKey("player_train")))
                {
                    UIShopMain.SetTriningData Training_data = new UIShopMain.SetTriningData();
                    Training_data.id = rc.id;
                    Debug.Log("Получены данные о тренировке!!!");
                    // An upgrade is shown under the last opened view id instead of the -1 it was
                    // sent with.
                    if (rc.type == RequestType.TrainingUpgrade)
                    {
                       
                        Training_data.id = UIShopMain.last_id;
                    }
                    JSONObject training = null;
                    if ((response.ContainsKey("profile_train")))
                    {
                        training = response.GetObject("profile_train");
                    }
                    // This is checked after profile_train, so if both keys arrive player_train is
                    // used.
                    if ((response.ContainsKey("player_train")))
                    {
                        training = response.GetObject("player_train");
                    }
                    // The Par slots are fixed: 0 strength, 1 health, 2 defense. A missing key
                    // leaves that slot as SetTriningData created it.
                    if (training.ContainsKey("strength"))
                    {
                        Training_data.Par[0] = GetTrainingPar(training.GetObject("strength"));
                    }
                    if (training.ContainsKey("health"))
                    {
                        Training_data.Par[1] = GetTrainingPar(training.GetObject("health"));
                    }
                    if (training.ContainsKey("defense"))
                    {
                        Training_data.Par[2] = GetTrainingPar(training.GetObject("defense"));
                    }
                    
                    ActionManager.Instance.State.GetScene("UIShopMain").GetComponent<UIShopMain>().Set_training(Training_data);
                    ActionManager.Instance.State.state = StateMachine.GameState.Shop_main;
                    // Non-negative ids mean another player's training: the resource panel is
                    // hidden, and TrainingOtherPlayer records OtherPlayerProfile as a previous
                    // state.
                    if (rc.id >= 0)
                    {
                        ActionManager.Instance.State.CommonPanels.GetComponent<UICommonPanel>().SetHideResources();
                    }
                    if (rc.type == RequestType.TrainingOtherPlayer) UICommonPanel.AddPrevStateElement(UICommonPanel.PrevStatesList.OtherPlayerProfile);
                }
            }

            // Blacksmith lists, single-item grinds and rune-able items share one parser;
            // store_items_grind is used if both arrays are present.
            if ((rc.type == RequestType.Grind) || (rc.type == RequestType.Grind_one_tem) || (rc.type == RequestType.Rune_Items))
            {
                if ((response.ContainsKey("store_items_grind")) || (response.ContainsKey("store_item_runes")))
                {


                    JSONArray items_json = new JSONArray();
                    if (response.ContainsKey("store_items_grind")) items_json = response.GetArray("store_items_grind");
                    else if (response.ContainsKey("store_item_runes")) items_json = response.GetArray("store_item_runes");

                    UIShopMain.SetGrindData newItems = new UIShopMain.SetGrindData();
                    foreach (var item_js in items_json)
                    {
                        JSONObject item = new JSONObject(item_js);
                        UIShopMain.GrindItem newItem = new UIShopMain.GrindItem();

                        // Only id and name are read without a check. Every other field is copied
                        // when present, and a missing silver or gold becomes 0.
                        newItem.id = item.GetInt("id");
                        newItem.name = item.GetString("name");
                        if (item.ContainsKey("item_id")) newItem.item_id = item.GetInt("item_id");
                        if (item.ContainsKey("level")) newItem.level = item.GetInt("level");
                        if (item.ContainsKey("level_max")) newItem.level_max = item.GetInt("level_max");
                        if (item.ContainsKey("ore_point")) newItem.ore_point = item.GetInt("ore_point");
                        if (item.ContainsKey("points")) newItem.points = item.GetInt("points");
                        if (item.ContainsKey("points_next")) newItem.points_next = item.GetInt("points_next");
                        if (item.ContainsKey("quality")) newItem.quality = item.GetInt("quality");
                        if (item.ContainsKey("rune_id")) newItem.rune_id = item.GetInt("rune_id");
                        if (item.ContainsKey("slot_id")) newItem.slot_id = item.GetInt("slot_id");
                        if (item.ContainsKey("sum_stats")) newItem.sum_stats = item.GetInt("sum_stats");
                        if (item.ContainsKey("total_bonus")) newItem.total_bonus = item.GetInt("total_bonus");
                        if (item.ContainsKey("rune")) newItem.rune_bonus = item.GetObject("rune").GetInt("bonus");
                        if (item.ContainsKey("grind")) newItem.grind = item.GetInt("grind");

                        if (item.ContainsKey("silver")) newItem.price.silver = item.GetInt("silver"); else newItem.price.silver = 0;
                        if (item.ContainsKey("gold")) newItem.price.gold = item.GetInt("gold"); else newItem.price.gold = 0;

                        newItem.isPromoSale = item.DefGetBool("discount", false);

                        // rc.id -1 keeps every item; any other value keeps only the item whose id
                        // equals it. Example: rc.id 42 with items 40, 42 and 45 keeps just 42. If
                        // none matches, the list is empty and the no-items path below runs.
                        if (rc.id == -1)
                           newItems.items.Add(newItem);
                        else
                        {
                            if (rc.id == newItem.id)
                                newItems.items.Add(newItem);
                        }
                        
                    }
                    // With nothing to show, the tooltip is chosen by type. If the scene is not on
                    // its main view, a last_id of -2 or lower (set by the profile rune view)
                    // requests ProfileMain_Fast, while higher values call Back_To_Main. Example:
                    // last_id -1 returns to the shop main view.
                    if (newItems.items.Count <= 0)
                    {
                        if (rc.type == RequestType.Rune_Items) UITooltip.Show(ScriptLocalization.tooltip_rune_noItems);
                        else UITooltip.Show(ScriptLocalization.tooltip_grind_noItems);
                        Debug.Log("LAST ID " + UIShopMain.last_id.ToString());
                        if (ActionManager.Instance.State.GetSceneComponent<UIShopMain>().GetThisType != UIShopMain.SceneType.Main)
                        {
                            if (UIShopMain.last_id > -2)
                                ActionManager.Instance.State.GetScene("UIShopMain").GetComponent<UIShopMain>().Back_To_Main();
                            else 
                                ActionManager.RequestClass_add(ActionManager.RequestTypes.ProfileMain_Fast);
                        }
                    }
                    else
                    {

                        // Grind_one_tem reuses Set_grind with its second argument true.
                        if (rc.type == RequestType.Grind)
                        {
                            ActionManager.Instance.State.GetScene("UIShopMain").GetComponent<UIShopMain>().Set_grind(newItems);
                        }
                        else if (rc.type == RequestType.Rune_Items)
                        {
                            ActionManager.Instance.State.GetScene("UIShopMain").GetComponent<UIShopMain>().Set_rune_items(newItems);
                        }
                        else if (rc.type == RequestType.Grind_one_tem)
                        {
                            ActionManager.Instance.State.GetScene("UIShopMain").GetComponent<UIShopMain>().Set_grind(newItems, true);
                        }
                        ActionManager.Instance.State.state = StateMachine.GameState.Shop_main;
                    }
                }
            }

            // The joinOre reply is read without key checks. cloth_before and cloth are parsed as
            // the item before and after, in that order, and the player's three stats are
            // overwritten from player.
            if (rc.type == RequestType.MifrilUp)
            {

                UIShopMain.ItemMifrilStats it_mf = new UIShopMain.ItemMifrilStats();

                it_mf.oldnewItem.Add(ParseMyItem(response.GetObject("cloth_before")));
                it_mf.oldnewItem.Add(ParseMyItem(response.GetObject("cloth")));

                ActionManager.Instance.State.GetScene("UIShopMain").GetComponent<UIShopMain>().UpItemMifril(it_mf);
                Player.strength = response.GetObject("player").GetInt("strength");
                Player.health = response.GetObject("player").GetInt("health");
                Player.defense = response.GetObject("player").GetInt("defense");
            }
            // Same item parsing as the blacksmith list, except that name is optional.
            // SendShopMain_mifril always sends id -1, so every item is kept.
            if ((rc.type == RequestType.Mifril) && (response.ContainsKey("items")))
            {


                JSONArray items_json = new JSONArray();
                items_json = response.GetArray("items");

                UIShopMain.SetGrindData newItems = new UIShopMain.SetGrindData();
                foreach (var item_js in items_json)
                {
                    JSONObject item = new JSONObject(item_js);
                    UIShopMain.GrindItem newItem = new UIShopMain.GrindItem();

                    newItem.id = item.GetInt("id");
                    if (item.ContainsKey("name")) newItem.name = item.GetString("name");
                    if (item.ContainsKey("item_id")) newItem.item_id = item.GetInt("item_id");
                    if (item.ContainsKey("level")) newItem.level = item.GetInt("level");
                    if (item.ContainsKey("level_max")) newItem.level_max = item.GetInt("level_max");
                    if (item.ContainsKey("ore_point")) newItem.ore_point = item.GetInt("ore_point");
                    if (item.ContainsKey("points")) newItem.points = item.GetInt("points");
                    if (item.ContainsKey("points_next")) newItem.points_next = item.GetInt("points_next");

                    if (item.ContainsKey("quality")) newItem.quality = item.GetInt("quality");
                    if (item.ContainsKey("rune_id")) newItem.rune_id = item.GetInt("rune_id");
                    if (item.ContainsKey("slot_id")) newItem.slot_id = item.GetInt("slot_id");

                    if (item.ContainsKey("sum_stats")) newItem.sum_stats = item.GetInt("sum_stats");
                    if (item.ContainsKey("total_bonus")) newItem.total_bonus = item.GetInt("total_bonus");

                    if (item.ContainsKey("rune")) newItem.rune_bonus = item.GetObject("rune").GetInt("bonus");

                    if (item.ContainsKey("grind")) newItem.grind = item.GetInt("grind");

                    if (item.ContainsKey("silver")) newItem.price.silver = item.GetInt("silver"); else newItem.price.silver = 0;
                    if (item.ContainsKey("gold")) newItem.price.gold = item.GetInt("gold"); else newItem.price.gold = 0;

                    newItem.isPromoSale = item.DefGetBool("discount", false);

                    if (rc.id == -1)
                        newItems.items.Add(newItem);
                    else
                    {
                        if (rc.id == newItem.id)
                            newItems.items.Add(newItem);
                    }

                }
                // With no items and the game outside Shop_main, the tooltip is anchored to the
                // profile item window's wear button at offset 0, 100. Inside the shop, the empty
                // list is passed to Set_mifril_items.
                if (newItems.items.Count <= 0)
                {
                    if (rc.type == RequestType.Mifril) 
                    {

                        if (StateMachine.currentState != StateMachine.GameState.Shop_main)
                        {
                            UITooltip.Show(ScriptLocalization.Get("error.noItemsForMifril"),
                                UIProfileMain.ItemInfoWindow.btnWearIt.transform, 0, 100);
                        }
                        else
                        {
                            ActionManager.Instance.State.GetScene("UIShopMain").GetComponent<UIShopMain>().Set_mifril_items(newItems); 
                        }
                    }
                    else
                    {
                        UITooltip.Show(ScriptLocalization.Get("error.noItemsForUpgrade"));
                        if (ActionManager.Instance.State.GetSceneComponent<UIShopMain>().GetThisType != UIShopMain.SceneType.Main)
                        {
                            if (UIShopMain.last_id > -2)
                                ActionManager.Instance.State.GetScene("UIShopMain").GetComponent<UIShopMain>().Back_To_Main();
                            else
                                ActionManager.RequestClass_add(ActionManager.RequestTypes.ProfileMain_Fast);
                        }
                    }
                     
                }
                else
                {

                    if (rc.type == RequestType.Mifril)
                    {
                        ActionManager.Instance.State.GetScene("UIShopMain").GetComponent<UIShopMain>().Set_mifril_items(newItems);
                    }
                    ActionManager.Instance.State.state = StateMachine.GameState.Shop_main;
                }
            }

            // Rune store for one item, opened from the shop, from the profile, or refreshed after
            // a purchase. The item object and the runes array are both read from store_item_rune
            // without checks.
            if ((rc.type == RequestType.Rune_runes) || (rc.type == RequestType.Rune_runes_profile) || (rc.type == RequestType.Rune_Buy))
            {
                if ((response.ContainsKey("store_item_rune")))
                {
                    Debug.Log("Получен ответ на РУНЫ");
                    JSONObject parentObject = response.GetObject("store_item_rune");

                    JSONObject item = parentObject.GetObject("item");
                    JSONArray runes_json = parentObject.GetArray("runes");

                    UIShopMain.SetRuneData newItems = new UIShopMain.SetRuneData();

                    // last_id records where the rune view was opened from: -2 for the profile, -1
                    // for the shop. A purchase leaves the current value.
                    if (rc.type == RequestType.Rune_runes_profile) UIShopMain.last_id = -2;
                    if (rc.type == RequestType.Rune_runes) UIShopMain.last_id = -1;
                    // For a purchase, rc.id is the bought rune_id; it is passed on with is_buy
                    // set.
                    if (rc.type == RequestType.Rune_Buy)
                    {
                        newItems.id = rc.id;
                        newItems.is_buy = true;
                    }

                    newItems.Item.id = item.GetInt("id");
                    newItems.Item.item_id = item.GetInt("item_id");
                    newItems.Item.level = item.GetInt("level");
                    newItems.Item.level_max = item.GetInt("level_max");
                    newItems.Item.name = item.GetString("name");
                    newItems.Item.ore_point = item.GetInt("ore_point");
                    newItems.Item.points = item.GetInt("points");
                    newItems.Item.quality = item.GetInt("quality");
                    newItems.Item.rune_id = item.GetInt("rune_id");
                    // rune_bonus falls back to 0 when the item has no rune; the other item fields
                    // are read without key checks.
                    if (item.ContainsKey("rune")) newItems.Item.rune_bonus = item.GetObject("rune").GetInt("bonus");
                    else newItems.Item.rune_bonus = 0;
                    newItems.Item.slot_id = item.GetInt("slot_id");
                    newItems.Item.sum_stats = item.GetInt("sum_stats");
                    newItems.Item.total_bonus = item.GetInt("total_bonus");
                    newItems.Item.grind = item.GetInt("grind");

                      




                    foreach (var item_js in runes_json)
                    {
                        JSONObject new_item_json = new JSONObject(item_js);

                        UIShopMain.RuneItem new_item = new UIShopMain.RuneItem();

                        new_item.id = new_item_json.GetInt("id");
                        new_item.name = new_item_json.GetString("name");
                        new_item.bonus = new_item_json.GetInt("bonus");
                        // A rune with a missing silver or gold price counts that price as 0.
                        if (new_item_json.ContainsKey("silver")) new_item.price.silver = new_item_json.GetInt("silver"); else new_item.price.silver = 0;
                        if (new_item_json.ContainsKey("gold")) new_item.price.gold = new_item_json.GetInt("gold"); else new_item.price.gold = 0;
                        new_item.isPromoSale = new_item_json.DefGetBool("discount", false);

                       

                        newItems.Rune_list.Add(new_item);
                    }
                    // The better-rune message appears only for a purchase with a success object
                    // whose reported item rune_id is greater than the requested rune_id.
                    if ((rc.type == RequestType.Rune_Buy) && response.ContainsKey("success") && (newItems.Item.rune_id > rc.id))
                    {
                        ActionManager.Instance.State.GetSceneComponent<UIShopMain>().Scene_main.BetterRuneBought(response.GetObject("success").GetString("message"));
                    }
                    // Set_rune_store is called in both cases, so an empty rune list still reaches
                    // the scene.
                    if (newItems.Rune_list.Count <= 0)
                    {
                        Debug.Log("Получен ответ на РУНЫ - Нет рун для покупки");
                        ActionManager.Instance.State.GetScene("UIShopMain").GetComponent<UIShopMain>().Set_rune_store(newItems);
                        ActionManager.Instance.State.state = StateMachine.GameState.Shop_main;
                    }
                    else
                    {
                        ActionManager.Instance.State.GetScene("UIShopMain").GetComponent<UIShopMain>().Set_rune_store(newItems);
                        ActionManager.Instance.State.state = StateMachine.GameState.Shop_main;
                    }

                }
            }

            // Own abilities, an upgrade and another player's abilities share this parser;
            // player_abilities is used when both keys are present.
            if ((rc.type == RequestType.Abilities)|| (rc.type == RequestType.AbilitiesUpgrade)|| (rc.type == RequestType.AbilitiesOther))
            {
                if ((response.ContainsKey("profile_abilities"))|| (response.ContainsKey("player_abilities")))
                {
                    JSONObject Ability = null;
                    if ((response.ContainsKey("profile_abilities")))
                    {
                        Ability = response.GetObject("profile_abilities");
                    }
                    if ((response.ContainsKey("player_abilities")))
                    {
                        Ability = response.GetObject("player_abilities");
                    }
                    UIShopMain.SetAbilityItem Ability_data = new UIShopMain.SetAbilityItem();
                    Ability_data.id = rc.id;
                    if (rc.type == RequestType.AbilitiesUpgrade)
                    {
                        Ability_data.id = UIShopMain.last_id;
                    }
                    // Slots match SendShopMain_abilities_upgrade: 0 rage, 1 punch, 2 block, 3
                    // protect, 4 dodge, 5 healing. The first five are read without a check;
                    // healing is copied only when its key exists.
                    Ability_data.abilities[0] = GetAbilityPar(Ability.GetObject("rage"));
                    Ability_data.abilities[1] = GetAbilityPar(Ability.GetObject("punch"));
                    Ability_data.abilities[2] = GetAbilityPar(Ability.GetObject("block"));
                    Ability_data.abilities[3] = GetAbilityPar(Ability.GetObject("protect"));
                    Ability_data.abilities[4] = GetAbilityPar(Ability.GetObject("dodge"));
                    if (Ability.ContainsKey("healing"))
                    {
                        Ability_data.abilities[5] = GetAbilityPar(Ability.GetObject("healing"));
                    }
                    ActionManager.Instance.State.GetScene("UIShopMain").GetComponent<UIShopMain>().Set_ability_store(Ability_data);
                    ActionManager.Instance.State.state = StateMachine.GameState.Shop_main;
                    // As with training, non-negative ids hide the resource panel, and
                    // AbilitiesOther records OtherPlayerProfile as a previous state.
                    if (rc.id >= 0)
                    {
                        ActionManager.Instance.State.CommonPanels.GetComponent<UICommonPanel>().SetHideResources();
                    }
                    if (rc.type == RequestType.AbilitiesOther) UICommonPanel.AddPrevStateElement(UICommonPanel.PrevStatesList.OtherPlayerProfile);
                }

            }



            // Set by the premium branch and read by the purchase branch below to choose between
            // the update text and the buy text.
            bool is_premium_update=false;
            if ((rc.type == RequestType.Premium)||(rc.type == RequestType.PremiumBuy))
            {
                if ((response.ContainsKey("premium")))
                {
                    JSONObject out_premium_json = response.GetObject("premium");

                    // A purchase reply also carries the player's new stats, which replace
                    // Player.strength, health and defense.
                    if (rc.type == RequestType.PremiumBuy)
                    {
                        JSONObject pl = response.GetObject("player");
                        Player.strength = pl.GetInt("strength");
                        Player.health = pl.GetInt("health");
                        Player.defense = pl.GetInt("defense");
                        Debug.Log(Player.strength+"   "+Player.health+"   "+Player.defense);
                    }


                    JSONArray premium_json = out_premium_json.GetArray("items");

                    UIShopMain.SetPremiumItem newItems = new UIShopMain.SetPremiumItem();
                    // Read before Player.PremiumTime is overwritten on the next lines.
                    is_premium_update = Player.isPremiumActive;
                    newItems.premium_left = out_premium_json.GetInt("premium_time");
                    Player.PremiumTime = newItems.premium_left;
                    
                    // The scene gets the offer list either way; an empty items array gives an
                    // empty Prem_list.
                    if (premium_json.Length>0)
                    {
                        foreach (var item_js in premium_json)
                        {
                            JSONObject item = new JSONObject(item_js);

                            UIShopMain.PremiumItem new_item = new UIShopMain.PremiumItem();

                            new_item.id = item.GetInt("id");
                            new_item.time = item.GetString("time");
                            new_item.active = item.GetBoolean("active");
                            Log.Write("premium id={0}, time = {1}", new_item.id,new_item.time);

                            if (item.ContainsKey("silver")) new_item.price.silver = item.GetInt("silver"); else new_item.price.silver = 0;
                            if (item.ContainsKey("gold")) new_item.price.gold = item.GetInt("gold"); else new_item.price.gold = 0;
                            new_item.isPromoSale = item.DefGetBool("discount", false);

                            newItems.Prem_list.Add(new_item);
                        }
                        ActionManager.Instance.State.GetScene("UIShopMain").GetComponent<UIShopMain>().Set_premium_store(newItems);
                        ActionManager.Instance.State.state = StateMachine.GameState.Shop_main;
                    }
                    else
                    {
                        newItems.Prem_list.Clear();
                        ActionManager.Instance.State.GetScene("UIShopMain").GetComponent<UIShopMain>().Set_premium_store(newItems);
                        ActionManager.Instance.State.state = StateMachine.GameState.Shop_main;
                        Debug.Log("Нет возможности продлить премиум");
                    }

                }

            }


            // Purchase confirmations run only when the reply has a success object. PremiumBuy
            // reaches this point after the premium branch has already refreshed the offers.
            if ((rc.type == RequestType.BuySet) || (rc.type == RequestType.BuyItem) || (rc.type == RequestType.PremiumBuy ))
            {
                if ((response.ContainsKey("success")))
                {
                    JSONObject success = response.GetObject("success");

                    if (rc.type == RequestType.BuySet)
                    {
                        ActionManager.Instance.State.GetSceneComponent<UIShopMain>().Scene_sets.SetBought(success.GetString("message"));
                    }
                    else if (rc.type == RequestType.BuyItem)
                    {
                        ActionManager.Instance.State.GetSceneComponent<UIShopMain>().Scene_sets.ItemBought(success.GetString("message"));
                        // The coroutine waits half a second between ItemBought and
                        // ItemBoughtSuccess; ActionManager.is_request_wait stays set during the
                        // pause.
                        yield return new WaitForSeconds(0.5f);
                        ActionManager.Instance.State.GetSceneComponent<UIShopMain>().ItemBoughtSuccess();

                    }
                    else if (rc.type == RequestType.PremiumBuy)
                    {
                        // The text is chosen by is_premium_update from the premium branch and
                        // formatted with the time string for offer rc.id.
                        string V_addtext;
                        if (is_premium_update)
                        {
                            V_addtext = ScriptLocalization.tooltip_premium_update;
                        }
                        else
                        {
                            V_addtext = ScriptLocalization.tooltip_premium_buy;
                        }
                        ActionManager.Instance.State.GetSceneComponent<UIShopMain>().speakBubbleAddmessage(
                            string.Format(V_addtext, StringTools.GetPremiumTimeString(rc.id)) + "!");
                        // Offer ids map to animation prefabs shifted by one, so id 1 clones
                        // objAnimationPrefabs[0]; the clone is activated.
                        ActionManager.Instance.State.GetSceneComponent<UIShopMain>().Scene_premium.objAnimationPrefabs[rc.id-1].GetComponent<FENNOVO_ObjectCore>().CloneThis().SetActive(true);
                    }
                }
            }
            

            // Each category name is collected in reply order. Is_on_to_off is called first, and
            // five names then raise static UIShopMain flags.
            if ((rc.type == RequestType.Main) && (response.ContainsKey("store_categories")))
            {
                JSONArray Categories_json = response.GetArray("store_categories");

                UIShopMain.SetMainStore newItems = new UIShopMain.SetMainStore();
                UIShopMain.Is_on_to_off();

                if (Categories_json.Length==0)
                {
                    JSONObject Ability = response.GetObject("profile_abilities");
                }
                else
                {
                    foreach (var Category_js in Categories_json)
                    {
                        JSONObject Category = new JSONObject(Category_js);
                        newItems.Categories.Add(Category.GetString("category"));
                        // blacksmith, runes and premium raise Is_grind_on, Is_rune_on and
                        // Is_premium_on; ability and amulet raise Is_ability_on and Is_amulet_on.
                        // Other names are still added to Categories but raise no flag.
                        if (Category.GetString("category") == "blacksmith")
                        {
                            UIShopMain.Is_grind_on = true;
                        }
                        else if (Category.GetString("category") == "runes")
                        {
                            UIShopMain.Is_rune_on = true;
                        }
                        else if (Category.GetString("category") == "premium")
                        {
                            UIShopMain.Is_premium_on = true;
                        }
                        if (Category.GetString("category") == "ability")
                        {
                            UIShopMain.Is_ability_on = true;
                        }
                        else if (Category.GetString("category") == "amulet")
                        {
                            UIShopMain.Is_amulet_on = true;
                        }
                    }
                }
                // Each of the eight named categories joins PromoSaleCategories only when its key
                // is present and true.
                if (response.ContainsKey("discounts"))
                {
                    JSONObject discounts_js = response.GetObject("discounts");

                    AddStringToListByJSON(discounts_js, "ability", newItems.PromoSaleCategories);
                    AddStringToListByJSON(discounts_js, "amulet", newItems.PromoSaleCategories);
                    AddStringToListByJSON(discounts_js, "cloth", newItems.PromoSaleCategories);
                    AddStringToListByJSON(discounts_js, "train", newItems.PromoSaleCategories);
                    AddStringToListByJSON(discounts_js, "grind", newItems.PromoSaleCategories);
                    AddStringToListByJSON(discounts_js, "premium", newItems.PromoSaleCategories);
                    AddStringToListByJSON(discounts_js, "runes", newItems.PromoSaleCategories);
                    AddStringToListByJSON(discounts_js, "artefact", newItems.PromoSaleCategories);
                }

                // Only id 0 hands the result to UIShopMain.Set and enters Shop_main. With id 1,
                // the static flags set above are the only effect.
                if (rc.id == 0)
                {
                    
                    ActionManager.Instance.State.GetScene("UIShopMain").GetComponent<UIShopMain>().Set(newItems);
                    ActionManager.Instance.State.state = StateMachine.GameState.Shop_main;
                }
            }

            // Releases the request lock on the normal path, after every branch has run.
            ActionManager.is_request_wait = false;
        }

        /// <summary>
        /// Adds str to l when obj holds str set to true. Example: with runes true and cloth false,
        /// only runes is added; a missing key adds nothing.
        /// </summary>
        private void AddStringToListByJSON(JSONObject obj, string str, List<string> l)
        {
            if (obj.ContainsKey(str) && obj.GetBoolean(str)) l.Add(str);
        }

        /// <summary>
        /// Builds one training slot. value and both prices default to 0 when absent, level and
        /// level_max are read without a check, and discount defaults to false.
        /// </summary>
        public UIShopMain.TrainingPar GetTrainingPar(JSONObject item)
        {
            UIShopMain.TrainingPar New_par = new UIShopMain.TrainingPar();

            if (item.ContainsKey("value")) New_par.value = item.GetInt("value");
            else New_par.value = 0;
            New_par.level = item.GetInt("level");
            New_par.level_max = item.GetInt("level_max");
            if (item.ContainsKey("silver")) New_par.price.silver = item.GetInt("silver");
            else New_par.price.silver = 0;
            if (item.ContainsKey("gold")) New_par.price.gold = item.GetInt("gold");
            else New_par.price.gold = 0;

            New_par.isPromoSale = item.DefGetBool("discount", false);

            return New_par;
        }

        /// <summary>
        /// Parses an owned item the way the blacksmith and mifril lists do, but without prices;
        /// only id is read without a check. Used for the before and after items of a mifril
        /// upgrade.
        /// </summary>
        public UIShopMain.GrindItem ParseMyItem(JSONObject item)
        {
            UIShopMain.GrindItem newItem = new UIShopMain.GrindItem();

            newItem.id = item.GetInt("id");
            if (item.ContainsKey("name")) newItem.name = item.GetString("name");
            if (item.ContainsKey("item_id")) newItem.item_id = item.GetInt("item_id");
            if (item.ContainsKey("level")) newItem.level = item.GetInt("level");
            if (item.ContainsKey("level_max")) newItem.level_max = item.GetInt("level_max");
            if (item.ContainsKey("ore_point")) newItem.ore_point = item.GetInt("ore_point");
            if (item.ContainsKey("points")) newItem.points = item.GetInt("points");
            if (item.ContainsKey("points_next")) newItem.points_next = item.GetInt("points_next");
            if (item.ContainsKey("quality")) newItem.quality = item.GetInt("quality");
            if (item.ContainsKey("rune_id")) newItem.rune_id = item.GetInt("rune_id");
            if (item.ContainsKey("slot_id")) newItem.slot_id = item.GetInt("slot_id");
            if (item.ContainsKey("sum_stats")) newItem.sum_stats = item.GetInt("sum_stats");
            if (item.ContainsKey("total_bonus")) newItem.total_bonus = item.GetInt("total_bonus");

            if (item.ContainsKey("rune")) newItem.rune_bonus = item.GetObject("rune").GetInt("bonus");
            if (item.ContainsKey("grind")) newItem.grind = item.GetInt("grind");

            newItem.isPromoSale = item.DefGetBool("discount", false);

            return newItem;
        }

        /// <summary>
        /// Builds one ability entry and logs its JSON. The reply's next_bonus and next_percent fill
        /// bonus_next and percent_next. heal and heal_next are read together only when heal exists,
        /// and missing prices become 0.
        /// </summary>
        public UIShopMain.AbilityItem GetAbilityPar(JSONObject item)
        {
            UIShopMain.AbilityItem New_par = new UIShopMain.AbilityItem();
            Debug.LogWarning("ABILITY JSON = " + item.ToString());
            New_par.name = item.GetString("name");
            New_par.desc = item.GetString("desc");
            New_par.level = item.GetInt("level");
            New_par.level_max = item.GetInt("level_max");
            New_par.bonus = item.GetInt("bonus");
            New_par.bonus_next = item.GetInt("next_bonus");
            New_par.percent = item.GetInt("percent");
            New_par.percent_next = item.GetInt("next_percent");

            if (item.ContainsKey("heal"))
            {
                New_par.heal = item.GetInt("heal");
                New_par.heal_next = item.GetInt("heal_next");
            }

            if (item.ContainsKey("silver")) New_par.price.silver = item.GetInt("silver");
            else New_par.price.silver = 0;
            if (item.ContainsKey("gold")) New_par.price.gold = item.GetInt("gold");
            else New_par.price.gold = 0;

            New_par.isPromoSale = item.DefGetBool("discount", false);

            return New_par;
        }

        /// <summary>
        /// A missing silver or gold counts as 0. Example: an object with only gold 5 gives silver 0
        /// and gold 5.
        /// </summary>
        public UIShopMain.PriceClass GetPrice(JSONObject item)
        {
            UIShopMain.PriceClass result = new UIShopMain.PriceClass();

            if (item.ContainsKey("silver")) result.silver = item.GetInt("silver");
            else result.silver = 0;
            if (item.ContainsKey("gold")) result.gold = item.GetInt("gold");
            else result.gold = 0;

            return result;
        }

        /// <summary>
        /// Chooses which branch of ProcessRequest reads a reply. One type can come from several
        /// endpoints; Grind, for example, comes from both the blacksmith list and the grind action.
        /// </summary>
        enum RequestType { Main, Sets, Mifril, MifrilUp,
                           Set_num, Set_store, Set_store_one_item, Amulet,AmuletArena, AmuletUpgrade, AmuletOtherPlayer,
                           Training, TrainingUpgrade, TrainingOtherPlayer, Grind, Grind_one_tem, Rune_Items, Rune_runes, 
                           Rune_runes_profile, Rune_Buy, Abilities, AbilitiesUpgrade, AbilitiesOther, 
                           BuySet, BuyItem, Premium, PremiumBuy

        }

        /// <summary>
        /// One queued call. url is relative to AppplicationData.server_api, and form is set only
        /// for premium purchases. What id means depends on the type: a negative marker for the
        /// player's own view, a player, set, item or type id, a filter for item lists, or the
        /// bought rune_id.
        /// </summary>
        class RequestClass
        {
            public string url;
            public WWWForm form;
            public RequestType type;
            public int id = -1;

            public RequestClass(string url_set, WWWForm form_set, RequestType type_set, int id_set)
            {
                url = url_set;
                form = form_set;
                type = type_set;
                id = id_set;
            }

            /// <summary>
            /// Empty constructor used by the gold retry, which fills the fields one by one from the
            /// failed request.
            /// </summary>
            public RequestClass()
            {
            }
        }

    }
}

/*
 * Sends shop GET requests to the game server and turns each JSON reply into a filled shop screen
 * and a game-state change. Each public Send method only builds a URL under
 * AppplicationData.server_api and starts the ProcessRequest coroutine on this component. The work
 * therefore runs across frames and stops if the GameObject is deactivated or destroyed.
 * ProcessRequest waits for the JSONWWW reply and branches on the top-level keys the reply holds.
 * Each branch downloads its icons in parallel, waits until NetHelper.isAllWWWDone reports them
 * finished, copies the textures into info objects, disposes the downloads, calls Set on a scene UI
 * component from ActionManager.Instance.State, and then sets the state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameCore.Common;
using GameCore.Data;
using MiniJSON;
using GameCore.UI.Shop;
using UnityEngine;

namespace GameCore.Net
{
    /// <summary>
    /// StartCoroutine needs this component on an active GameObject. Several requests can run at
    /// once, each as its own coroutine with its own locals, and whichever finishes last sets the
    /// final state.
    /// </summary>
    public class ShopRequest : MonoBehaviour{

        /// <summary>
        /// NonSerialized keeps this public field out of Unity serialization and the inspector, so
        /// it is not saved with the scene or prefab.
        /// </summary>
        [NonSerialized]
        public string back;

        public void Send()
        {
            // Issues the same store request as Send(int) with a type of 0.
            Send(0);
        }

        public void Send(int type)
        {
            // Requests the store root; a reply holding store_categories only switches to the Shop
            // state and fills no panel.
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/store", null));
        }

        public void SendEquipmentItemView(int item_id)
        {
            // item_id is an int, so the concatenated query needs no escaping; the category is
            // fixed to cloth.
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/store/item?id=" + item_id + "&category=cloth", null));
        }

        public void SendEquipmentFittingRoom(int type_id)
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/fittingRoom?type_id=" + type_id, null));
        }

        public void SendEquipmentFittingRoomRandomSet(int type_id)
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/fittingRoom/random?type_id=" + type_id, null));
        }

        public void SendEquipmentFittingRoomItemType(int category_id, int item_type)
        {
            // category_id is sent as type_id and item_type as slot_id.
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/fittingRoom/setSlot?type_id=" + category_id + "&slot_id=" + item_type, null));
        }

        public void SendEquipmentFittingRoomItem(int category_id, int item_id)
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/fittingRoom/setItem?type_id=" + category_id + "&item_id=" + item_id, null));
        }

        public void SendRuneItemView(int item_id)
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/store/runeItem?id=" + item_id, null));
        }

        public void SendRuneBuy(int item_id, int rune_id)
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/store/buyRune?id=" + item_id + "&rune_id=" + rune_id, null));
        }

        public void SendBlacksmith()
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/store/blacksmith", null));
        }

        public void SendBlacksmithGrind(int id)
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/store/grind?id=" + id, null));
        }

        public void SendBlacksmithSingleItem(int id)
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/store/grindItem?id=" + id, null));
        }

        /// <summary>
        /// The reply keys, not the calling Send method, decide which screen is built. store_item
        /// and fitting_room are checked independently. After them only the first match among
        /// store_item_rune, store_items_grind and store_item_grind runs.
        /// </summary>
        IEnumerator ProcessRequest(string url, WWWForm form)
        {
            var www = new JSONWWW(url, form);
            while (www.processing)
            {
                // Yielding 0 resumes the coroutine on the next frame, so the request is polled
                // once per frame.
                yield return 0;
            }
            var response = www.GetResponse();
            // The response is read before Dispose, so the parsed reply survives the release of the
            // request.
            www.Dispose();
            // With a null response no panel is set and the state is left unchanged.
            if (response != null)
            {
                if (response.ContainsKey("store_categories"))
                {
                    ActionManager.Instance.State.state = StateMachine.GameState.Shop;
                    // yield break ends the coroutine here, so any other keys in the same reply are
                    // ignored.
                    yield break;
                }
                if (response.ContainsKey("store_item"))
                {
                    // The nested iterator is stepped here, yielding to Unity each frame, and this
                    // coroutine does not go on until the item view is set.
                    var store_item_process = ProcessStoreItem(response).GetEnumerator();
                    while (store_item_process.MoveNext())
                    {
                        yield return store_item_process.Current;
                    }
                }
                // This check is not an else branch. A reply carrying both store_item and
                // fitting_room builds both views in that order, and the later state assignment
                // wins.
                if (response.ContainsKey("fitting_room"))
                {
                    var fitting_room_process = ProcessFittingRoom(response).GetEnumerator();
                    while (fitting_room_process.MoveNext())
                    {
                        yield return fitting_room_process.Current;
                    }
                }
                // This starts the else-if chain, so a reply holding several of these keys is
                // handled only by the first one found.
                if (response.ContainsKey("store_item_rune"))
                {
                    var store_item_rune = response.GetObject("store_item_rune");
                    var item = store_item_rune.GetObject("item");
                    var rune = item.GetObject("rune");
                    var runes = store_item_rune.GetArray("runes");
                    // infos and icons are kept index-aligned: the icon for infos[i] is always
                    // icons[i].
                    var infos = new List<UIShopRuneItemView.RuneInfo>();
                    var icons = new List<WWW>();
                    if (runes != null)
                    {
                        foreach (var e in runes)
                        {
                            var info = new UIShopRuneItemView.RuneInfo();
                            var obj = new JSONObject(e as Dictionary<string, object>);
                            info.id = obj.GetInt("id");
                            info.name = obj.GetString("name");
                            info.bonus = obj.GetInt("bonus");
                            info.price = obj.GetInt("gold");
                            infos.Add(info);
                            icons.Add(new WWW(NetHelper.FormStaticDataURL(obj.GetString("img"))));
                        }
                    }
                    // The item icon, and then the equipped rune icon, are appended after every
                    // rune option icon. With 3 options and a rune, icons holds 5 entries: 0 to 2
                    // are options, 3 is the item and 4 is the rune.
                    var item_icon = new WWW(NetHelper.FormStaticDataURL(item.GetString("img")));
                    icons.Add(item_icon);
                    WWW rune_icon = null;
                    if (rune != null)
                    {
                        rune_icon = new WWW(NetHelper.FormStaticDataURL(rune.GetString("img")));
                        icons.Add(rune_icon);
                    }
                    while (!NetHelper.isAllWWWDone(icons))
                    {
                        yield return 0;
                    }
                    // The loop stops at infos.Count, so the trailing item and rune downloads are
                    // read and disposed separately below.
                    for (int i = 0; i < infos.Count; ++i)
                    {
                        infos[i].icon = icons[i].texture;
                        icons[i].Dispose();
                    }
                    var item_texture = item_icon.texture;
                    item_icon.Dispose();
                    // rune_icon exists only when rune is non-null, so both the texture read and
                    // the Dispose are guarded by the same test.
                    var rune_texture = rune == null ? null : rune_icon.texture;
                    if (rune != null)
                        rune_icon.Dispose();
                    ActionManager.Instance.State.GetSceneComponent<UIShopRuneItemView>().Set(
                        item.GetInt("id"),
                        item.GetString("name"),
                        item.GetInt("quality"),
                        item.GetInt("level"),
                        item.GetInt("level_max"),
                        item.GetInt("grind"),
                        item_texture,
                        rune == null ? 0 : rune.GetInt("bonus"),
                        rune_texture,
                        infos
                        );
                    ActionManager.Instance.State.state = StateMachine.GameState.ShopRuneItemView;
                }
                else if (response.ContainsKey("store_items_grind"))
                {
                    var store_items_grind = response.GetArray("store_items_grind");
                    var infos = new List<UIShopBlacksmith.ItemInfo>();
                    var icons = new List<WWW>();
                    // Rune downloads are keyed by the info object they belong to, so each texture
                    // returns to its own item. Items without a rune get no entry.
                    var rune_icons = new Dictionary<UIShopBlacksmith.ItemInfo, WWW>();
                    if (store_items_grind != null)
                    {
                        foreach (var x in store_items_grind)
                        {
                            var obj = new JSONObject(x);
                            var rune = obj.GetObject("rune");
                            var info = new UIShopBlacksmith.ItemInfo();
                            info.id = obj.GetInt("id");
                            info.name = obj.GetString("name");
                            info.level = obj.GetInt("level");
                            info.level_max = obj.GetInt("level_max");
                            info.quality = obj.GetInt("quality");
                            info.gold = obj.GetInt("gold");
                            info.silver = obj.GetInt("silver");
                            info.grind = obj.GetInt("grind");
                            if (rune != null)
                            {
                                info.rune_bonus = rune.GetInt("bonus");
                                rune_icons.Add(info, new WWW(NetHelper.FormStaticDataURL(rune.GetString("img"))));
                            }
                            else
                            {
                                info.rune_bonus = 0;
                                info.rune_icon = null;
                            }
                            infos.Add(info);
                            icons.Add(new WWW(NetHelper.FormStaticDataURL(obj.GetString("img"))));
                        }
                    }
                    // Rune downloads go after all item icons, so the first infos.Count entries
                    // still match infos. With two items where only the second has a rune, icons is
                    // [item0, item1, rune1].
                    icons.AddRange(rune_icons.Values);
                    while (!NetHelper.isAllWWWDone(icons))
                    {
                        yield return 0;
                    }
                    for (int i = 0; i < infos.Count; ++i)
                    {
                        // textureNonReadable creates textures without a CPU-readable copy, unlike
                        // the other branches, which use texture.
                        infos[i].icon = icons[i].textureNonReadable;
                        icons[i].Dispose();
                    }
                    // These are the same WWW objects that sit past infos.Count in icons, so they
                    // are read and disposed here rather than in the loop above.
                    foreach (var x in rune_icons.Keys)
                    {
                        x.rune_icon = rune_icons[x].textureNonReadable;
                        rune_icons[x].Dispose();
                    }
                    ActionManager.Instance.State.GetSceneComponent<UIShopBlacksmith>().Set(
                        infos
                        );
                    ActionManager.Instance.State.state = StateMachine.GameState.ShopBlacksmith;
                }
                else if (response.ContainsKey("store_item_grind"))
                {
                    var store_item_grind = response.GetObject("store_item_grind");
                    var rune = store_item_grind.GetObject("rune");
                    var icons = new List<WWW>();
                    // The item icon is always at index 0 and the optional rune icon at index 1.
                    var www_item = new WWW(NetHelper.FormStaticDataURL(store_item_grind.GetString("img")));
                    icons.Add(www_item);
                    WWW www_rune = null;
                    if (rune != null)
                    {
                        www_rune = new WWW(NetHelper.FormStaticDataURL(rune.GetString("img")));
                        icons.Add(www_rune);
                    }
                    while (!NetHelper.isAllWWWDone(icons))
                    {
                        yield return 0;
                    }
                    var item_texture = www_item.texture;
                    www_item.Dispose();
                    // With no rune, the view receives a null rune texture and a bonus of 0.
                    Texture2D rune_texture = null;
                    if (rune != null)
                    {
                        rune_texture = www_rune.texture;
                        www_rune.Dispose();
                    }
                    ActionManager.Instance.State.GetSceneComponent<UIShopBlacksmithSingleItem>().Set(
                        store_item_grind.GetInt("id"),
                        item_texture,
                        store_item_grind.GetString("name"),
                        store_item_grind.GetInt("grind"),
                        store_item_grind.GetInt("quality"),
                        store_item_grind.GetInt("level"),
                        store_item_grind.GetInt("level_max"),
                        rune_texture,
                        rune == null ? 0 : rune.GetInt("bonus"),
                        store_item_grind.GetInt("gold"),
                        store_item_grind.GetInt("silver")
                        );
                    ActionManager.Instance.State.state = StateMachine.GameState.ShopBlacksmithSingleItem;
                }
            }
        }

        /// <summary>
        /// ProcessRequest steps this iterator, so its yields become frame waits of the outer
        /// coroutine. The icons sit at fixed positions: 0 is the store item, 1 is my_item and 2 is
        /// my_item's rune when present. These URLs are formed by prefixing server_api to the img
        /// path.
        /// </summary>
        IEnumerable ProcessStoreItem(JSONObject response)
        {
            var store_item = response.GetObject("store_item");
            var item = store_item.GetObject("item");
            var my_item = store_item.GetObject("my_item");
            // The rune is read from my_item, not from the store item.
            var rune = my_item.GetObject("rune");
            var icons = new List<WWW>();
            icons.Add(new WWW(AppplicationData.server_api + item.GetString("img")));
            icons.Add(new WWW(AppplicationData.server_api + my_item.GetString("img")));
            if (rune != null)
            {
                icons.Add(new WWW(AppplicationData.server_api + rune.GetString("img")));
            }
            while (!NetHelper.isAllWWWDone(icons))
            {
                yield return 0;
            }
            var item_texture = icons[0].texture;
            icons[0].Dispose();
            var my_item_texture = icons[1].texture;
            icons[1].Dispose();
            // Index 2 exists only when a rune was added, so both the read and the Dispose check
            // rune first.
            var rune_texture = rune == null ? null : icons[2].texture;
            if (rune != null)
                icons[2].Dispose();
            // The store item's fields come first and my_item's fields follow, each with its own
            // texture.
            ActionManager.Instance.State.GetSceneComponent<UIShopEquipmentItemView>().Set(
                item.GetInt("id"),
                item.GetInt("set_id"),
                item.GetString("name"),
                item.GetInt("quality"),
                item.GetInt("level"),
                item.GetInt("level_max"),
                item.GetString("desc"),
                item.GetInt("strength"),
                item.GetInt("health"),
                item.GetInt("defense"),
                item.GetInt("best"),
                item.GetInt("gold"),
                item_texture,
                my_item.GetInt("id"),
                my_item.GetString("name"),
                my_item.GetInt("quality"),
                my_item.GetInt("level"),
                my_item.GetInt("level_max"),
                rune_texture,
                rune == null ? 0 : rune.GetInt("bonus"),
                my_item.GetInt("strength"),
                my_item.GetInt("health"),
                my_item.GetInt("defense"),
                my_item_texture
                );
            ActionManager.Instance.State.state = StateMachine.GameState.ShopEquipmentItemView;
        }

        /// <summary>
        /// Slot items get an icon download, while set entries carry only id, set_id, name and best
        /// with no icon. The main icon is appended after all slot icons.
        /// </summary>
        IEnumerable ProcessFittingRoom(JSONObject response)
        {
            var fitting_room = response.GetObject("fitting_room");
            var slot = fitting_room.GetObject("slot");
            var items = slot.GetArray("items");
            var item = fitting_room.GetObject("item");
            var main = fitting_room.GetObject("main");
            var set = fitting_room.GetArray("set");
            var infos = new List<UIShopEquipmentFittingRoom.ItemInfo>();
            var icons = new List<WWW>();
            // A missing items array leaves infos empty, and only the main icon is downloaded.
            if (items != null)
            {
                foreach (var x in items)
                {
                    var obj = new JSONObject(x as Dictionary<string, object>);
                    var info = new UIShopEquipmentFittingRoom.ItemInfo();
                    info.id = obj.GetInt("id");
                    info.set_id = obj.GetInt("set_id");
                    infos.Add(info);
                    icons.Add(new WWW(NetHelper.FormStaticDataURL(obj.GetString("img"))));
                }
            }
            var infos_set = new List<UIShopEquipmentFittingRoom.ItemInfo>();
            if (set != null)
            {
                foreach (var x in set)
                {
                    var obj = new JSONObject(x as Dictionary<string, object>);
                    var info = new UIShopEquipmentFittingRoom.ItemInfo();
                    info.id = obj.GetInt("id");
                    info.set_id = obj.GetInt("set_id");
                    info.name = obj.GetString("name");
                    info.best = obj.GetInt("best");
                    infos_set.Add(info);
                }
            }
            // The main icon goes after the slot item icons. With 4 slot items it sits at index 4,
            // which the loop below never reaches.
            var main_www = new WWW(NetHelper.FormStaticDataURL(main.GetString("img")));
            icons.Add(main_www);
            while (!NetHelper.isAllWWWDone(icons))
            {
                yield return 0;
            }
            for (int i = 0; i < infos.Count; ++i)
            {
                infos[i].icon = icons[i].texture;
                icons[i].Dispose();
            }
            var main_texture = main_www.texture;
            main_www.Dispose();
            // Besides the main and item data, the view gets the slot's id, name and the next_slot
            // and prev_slot values.
            ActionManager.Instance.State.GetSceneComponent<UIShopEquipmentFittingRoom>().Set(
                main.GetInt("gold"),
                main_texture,
                main.GetInt("type_id"),
                item.GetInt("id"),
                item.GetString("name"),
                item.GetInt("quality"),
                item.GetInt("level"),
                item.GetInt("level_max"),
                slot.GetInt("id"),
                slot.GetString("name"),
                slot.GetInt("next_slot"),
                slot.GetInt("prev_slot"),
                infos,
                infos_set
                );
            ActionManager.Instance.State.state = StateMachine.GameState.ShopEquipmentFittingRoom;
        }
    }
}

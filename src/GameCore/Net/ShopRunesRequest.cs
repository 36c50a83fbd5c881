/*
 * Requests the rune-store item list and builds the list screen from the reply. It downloads each
 * item's icon, plus its rune's icon when the item has one, and fills UIShopRuneItemList. Only
 * after all downloads finish does it switch to the ShopRuneItemList state. A null reply or one
 * without store_item_runes changes nothing.
 */
using System.Collections;
using System.Collections.Generic;
using GameCore.Common;
using GameCore.Data;
using MiniJSON;
using GameCore.UI.Shop;
using UnityEngine;

namespace GameCore.Net
{
    public class ShopRunesRequest : MonoBehaviour {

        public void Send()
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/store/runes", null));
        }

        IEnumerator ProcessRequest(string url, WWWForm form)
        {
            var www = new JSONWWW(url, form);
            while (www.processing)
            {
                yield return 0;
            }
            var response = www.GetResponse();
            www.Dispose();
            if (response != null)
            {
                if (response.ContainsKey("store_item_runes"))
                {
                    var store_item_runes = response.GetArray("store_item_runes");
                    var infos = new List<UIShopRuneItemList.ItemInfo>();
                    var icons = new List<WWW>();
                    // Rune downloads are keyed by the info object, so each texture returns to the
                    // item that owns it. Items without a rune get no entry.
                    var rune_icons = new Dictionary<UIShopRuneItemList.ItemInfo, WWW>();
                    if (store_item_runes != null)
                    {
                        foreach (var x in store_item_runes)
                        {
                            var obj = new JSONObject(x as Dictionary<string, object>);
                            var rune = obj.GetObject("rune");
                            var info = new UIShopRuneItemList.ItemInfo();
                            info.id = obj.GetInt("id");
                            info.name = obj.GetString("name");
                            info.quality = obj.GetInt("quality");
                            info.level = obj.GetInt("level");
                            info.level_max = obj.GetInt("level_max");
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
                    // Rune icons are appended after all item icons, so icons[i] matches infos[i]
                    // for i below infos.Count. With three items where only the first has a rune,
                    // icons is [item0, item1, item2, rune0].
                    icons.AddRange(rune_icons.Values);
                    while (!NetHelper.isAllWWWDone(icons))
                    {
                        yield return 0;
                    }
                    for (int i = 0; i < infos.Count; ++i)
                    {
                        infos[i].icon = icons[i].texture;
                        icons[i].Dispose();
                    }
                    // The rune downloads past infos.Count are disposed here, through the
                    // dictionary, instead of in the loop above.
                    foreach (var x in rune_icons.Keys)
                    {
                        x.rune_icon = rune_icons[x].texture;
                        rune_icons[x].Dispose();
                    }
                    ActionManager.Instance.State.GetSceneComponent<UIShopRuneItemList>().Set(
                        infos
                        );
                    ActionManager.Instance.State.state = StateMachine.GameState.ShopRuneItemList;
                }
            }
        }
    }
}

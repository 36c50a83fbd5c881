/*
 * Shows one shop equipment set with its items. Send asks the set view for cached data and then
 * fetches the set description from the server. If the view reports a cache hit, the reply is still
 * awaited and disposed but otherwise ignored. If not, the coroutine downloads every item icon plus
 * the set image, waits until all of them finish, copies the textures into the item infos, and
 * hands a PanelData to the view.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameCore.UI.Shop;
using GameCore.Common;
using I2.Loc;
using GameCore.Data;
using MiniJSON;

namespace GameCore.Net
{
    public class ShopEquipmentSetRequest : MonoBehaviour
    {
        public void Send(int set_id)
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/store/set?id=" + set_id, null, set_id));
        }

        IEnumerator ProcessRequest(string url, WWWForm form, int set_id)
        {
            // Set(set_id) returns whether the view already has this set; it runs before the
            // request, so cached content can appear at once.
            bool cached_data = ActionManager.Instance.State.GetSceneComponent<UIShopEquipmentSetView>().Set(set_id);
            
            JSONWWW www = new JSONWWW(url, form);
            while (www.processing)
                yield return 0;

            JSONObject response = www.GetResponse();

            www.Dispose();

            if (cached_data)
            {
                yield break;
            }

            if (response != null)
            {
                if (response.ContainsKey("store_set"))
                {
                    JSONObject store_set = response.GetObject("store_set");
                    JSONObject set = store_set.GetObject("set");
                    JSONArray items = store_set.GetArray("items");

                    List<UIShopEquipmentSetView.ItemInfo> infos = new List<UIShopEquipmentSetView.ItemInfo>();

                    // Icons are added in the same order as infos, so icons[i] matches infos[i] for
                    // each item.
                    List<WWW> icons = new List<WWW>();

                    if (items != null)
                        foreach (object elem in items)
                        {
                            JSONObject data = new JSONObject(elem as Dictionary<string, object>);
                            UIShopEquipmentSetView.ItemInfo item_info = new UIShopEquipmentSetView.ItemInfo();
                            
                            item_info.id = data.GetInt("id");
                            item_info.level = data.GetInt("level");
                            item_info.level_max = data.GetInt("level_max");
                            item_info.name = data.GetString("name");
                            item_info.quality_id = data.GetInt("quality");
                            item_info.price = data.GetInt("gold");
                            item_info.best = data.GetInt("best");
                            // Each item's icon download starts right away, so all downloads run in
                            // parallel.
                            WWW best_item_icon = new WWW(NetHelper.FormStaticDataURL(data.GetString("img")));

                            infos.Add(item_info);
                            icons.Add(best_item_icon);
                        }

                    WWW set_img_www = new WWW(NetHelper.FormStaticDataURL(set.GetString("img")));
                    // The set image is appended after the item icons, so with 3 items it sits at
                    // index 3 and the loop below, bounded by infos.Count, does not reach it.
                    icons.Add(set_img_www);
                    // Polls once per frame until every download in the list has finished.
                    while (!NetHelper.isAllWWWDone(icons))
                        yield return 0;

                    for (int i = 0; i < infos.Count; i++)
                    {
                        infos[i].icon = icons[i].texture;
                        icons[i].Dispose();
                    }

                    // The texture is read before Dispose, and only the texture is kept.
                    Texture2D set_texture = set_img_www.texture;
                    set_img_www.Dispose();
                    
                    UIShopEquipmentSetView.PanelData data2 = new UIShopEquipmentSetView.PanelData();

                    data2.category_id = set.GetInt("type_id");
                    data2.set_id = set.GetInt("id");
                    data2.set_name = set.GetString("name");
                    data2.set_price = set.GetInt("gold");

                    data2.set_icon = set_texture;
                    
                    data2.item_infos = infos;

                    // This overload with full PanelData fills the view, and then the game state
                    // switches to the set screen.
                    ActionManager.Instance.State.GetSceneComponent<UIShopEquipmentSetView>().Set(data2);
                    ActionManager.Instance.State.state = StateMachine.GameState.ShopEquipmentSetView;
                    yield break;

                        



                }
            }

        }
    }
}

/*
 * Shows the list of equipment sets in one shop category. Send asks the UIShopEquipmentSets view
 * whether it already has data for the category, then requests the sets. On a cache hit the reply
 * is disposed and dropped. Otherwise one icon download starts for each set, the coroutine waits
 * for all of them, and it passes the set infos with their textures to the view before switching
 * the game state.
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
    public class ShopEquipmentSetsRequest : MonoBehaviour
    {
        public void Send(int category_id)
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/store/sets?type_id=" + category_id, null, category_id));
        }

        IEnumerator ProcessRequest(string url, WWWForm form, int category_id)
        {
            // Set(category_id) reports whether cached data already covers this category, and it
            // runs before the network wait.
            bool cached_data = ActionManager.Instance.State.GetSceneComponent<UIShopEquipmentSets>().Set(category_id);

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
                if (response.ContainsKey("store_sets"))
                {
                    JSONObject store_sets = response.GetObject("store_sets");
                    JSONArray sets = store_sets.GetArray("sets");

                    List<UIShopEquipmentSets.SetInfo> infos = new List<UIShopEquipmentSets.SetInfo>();

                    // infos and icons grow together, one entry per set, so index i refers to the
                    // same set in both lists.
                    List<WWWWrapped> icons = new List<WWWWrapped>();

                    if (sets != null)
                        foreach (object elem in sets)
                        {
                            JSONObject data = new JSONObject(elem as Dictionary<string, object>);
                            UIShopEquipmentSets.SetInfo set_info = new UIShopEquipmentSets.SetInfo();
                            set_info.id = data.GetInt("id");

                            set_info.name = data.GetString("name");
                            
                            WWWWrapped www2 = new WWWWrapped(NetHelper.FormStaticDataURL(data.GetString("img")));

                            infos.Add(set_info);
                            icons.Add(www2);

                        }

                    // Polls each frame until every icon request has completed.
                    while (!NetHelper.isAllWWWDone(icons))
                        yield return 0;

                    for (int i = 0; i < infos.Count; i++)
                    {
                        // The texture is read before the request is disposed.
                        infos[i].icon = icons[i].texture;
                        icons[i].Dispose();
                    }

                    // The category id passed to the view is the "type_id" from the response, not
                    // the category_id argument.
                    ActionManager.Instance.State.GetSceneComponent<UIShopEquipmentSets>().Set(store_sets.GetInt("type_id"), infos);
                    ActionManager.Instance.State.state = StateMachine.GameState.ShopEquipmentSets;
                    yield break;
                }
            }

        }
    }
}

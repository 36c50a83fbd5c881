/*
 * Requests the equipment set-quality categories. It fills UIShopEquipmentCategories with one entry
 * per enabled category and its downloaded icon, then switches to the ShopEquipmentCategories
 * state. The panel's parameterless Set is called before the request starts.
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
    public class ShopSetQualityRequest : MonoBehaviour {

        public void Send()
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/store/sets_quality", null));
        }

        IEnumerator ProcessRequest(string url, WWWForm form)
        {
            // This runs before the request, so it happens even when the reply later turns out null
            // or lacks store_sets_quality.
            ActionManager.Instance.State.GetSceneComponent<UIShopEquipmentCategories>().Set();
            var www = new JSONWWW(url, form);
            while (www.processing)
            {
                yield return 0;
            }
            var response = www.GetResponse();
            www.Dispose();
            if (response != null)
            {
                if (response.ContainsKey("store_sets_quality"))
                {
                    var store_set_quality = response.GetArray("store_sets_quality");
                    var data = new UIShopEquipmentCategories.PanelData();
                    data.infos = new List<UIShopEquipmentCategories.ItemCategoryInfo>();
                    var icons = new List<WWW>();
                    if (store_set_quality != null)
                    {
                        foreach (var x in store_set_quality)
                        {
                            var obj = new JSONObject(x as Dictionary<string, object>);
                            // A disabled entry adds neither an info nor an icon, which keeps the
                            // two lists index-aligned. With three entries where the second is
                            // disabled, both lists hold two items.
                            if (obj.GetBoolean("disabled")) continue;
                            var info = new UIShopEquipmentCategories.ItemCategoryInfo();
                            info.id = obj.GetInt("id");
                            info.name = obj.GetString("name");
                            info.description = obj.GetString("desc");
                            data.infos.Add(info);
                            icons.Add(new WWW(NetHelper.FormStaticDataURL(obj.GetString("img"))));
                        }
                    }
                    while (!NetHelper.isAllWWWDone(icons))
                    {
                        yield return 0;
                    }
                    for (int i = 0; i < data.infos.Count; ++i)
                    {
                        // Each downloaded texture goes to the info at the same index, and its WWW
                        // is then disposed.
                        data.infos[i].icon = icons[i].texture;
                        icons[i].Dispose();
                    }
                    ActionManager.Instance.State.GetSceneComponent<UIShopEquipmentCategories>().Set(
                        data
                        );
                    ActionManager.Instance.State.state = StateMachine.GameState.ShopEquipmentCategories;
                }
            }
        }
    }
}

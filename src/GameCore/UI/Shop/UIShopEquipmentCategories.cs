using System.Collections.Generic;
using GameCore.Common;
using GameCore.Net;
using GameCore.UI.Common;
using UnityEngine;

namespace GameCore.UI.Shop
{
    /// <summary>
    /// Quality categories of the equipment sets. A row's children "Icon", "Name" and "Description"
    /// show the category; a tap on the row opens its sets.
    /// </summary>
    public class UIShopEquipmentCategories : MonoBehaviour, UIRootNode
    {
        public class PanelData
        {
            public List<ItemCategoryInfo> infos;
        }

        public class ItemCategoryInfo
        {
            public int id;
            public string name;
            public string description;
            public Texture2D icon;
        }

        public GameObject category_prefab;
        public UIGrid grid;
        public UIButton button_back;

        List<Transform> rows = new List<Transform>();

        void Awake()
        {
            EventDelegate.Add(button_back.onClick, OnBack);
        }

        /// <summary>
        /// Called before the request goes out: the old rows are hidden until the new list comes.
        /// </summary>
        public void Set()
        {
            foreach (Transform row in rows)
            {
                row.gameObject.SetActive(false);
            }
        }

        public void Set(PanelData data)
        {
            UIShopRows.Show(rows, data.infos, grid, category_prefab, (row, info) =>
            {
                row.Find("Icon").GetComponent<UITexture>().mainTexture = info.icon;
                row.Find("Name").GetComponent<UILabel>().text = info.name;
                row.Find("Description").GetComponent<UILabel>().text = info.description;
                UIShopRows.SetClick(row, () => { OnCategory(info.id); });
            });
        }

        void OnCategory(int category_id)
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.Request<ShopEquipmentSetsRequest>().Send(category_id);
        }

        public void OnBack()
        {
            AudioManager.PlaySound(AudioManager.SoundList.Close);
            ActionManager.Request<ShopRequest>().Send();
        }
    }
}

/*
 * Fills the gold shop panel. Set replaces the incoming price list with the product list from
 * PurchaseDataCollector, sorts it by gold amount and hands each entry to the item at the same
 * index. It then asks IABModule for store data on those product ids. DuplicateitemsToParent copies
 * the filled items elsewhere as links back to the shop, and the originals keep references to their
 * copies so later updates reach both. Disabling the panel hides any payment progress dialog.
 */
using System;
using System.Collections.Generic;
using GameCore.Common;
using GameCore.UI.Common;
using GameCore.UI.Gold;
using GameCore.Net;
using GameCore.Tools;
using I2.Loc;
using UnityEngine;
using Prime31;
using GameCore.Data;
using GameCore.UI.Maniken;


namespace GameCore.UI.Gold
{
    public class UIGold : MonoBehaviour, UIRootNode
    {
        public class PanelData
        {
            public List<PanelData_Price> price;
        }

        public class PanelData_Price
        {
            public string product_id;
            public int gold;
            public int bonus;
            public string price;
            public int mark;
            
        }

        public UIGold_Item[] item_list;

        PanelData panel_data;

        /// <summary>
        /// Static, so every panel shares it: maps a product id to its gold amount, and a later Set
        /// overwrites the entry for an id already seen.
        /// </summary>
        static Dictionary<string, int> products_sort_rating = new Dictionary<string, int>();

        public void Set(PanelData data)
        {
            Log.Write("UIGold.Set");

			// Whatever price list the caller put in data is discarded here.
			data.price = PurchaseDataCollector.GetProductList();
            
            #region sorting products
            List<string> ids_to_click = new List<string>();

            foreach (var p in data.price)
            {
                ids_to_click.Add(p.product_id);
                products_sort_rating[p.product_id] = p.gold;
            }
            #endregion
            
            panel_data = data;
            
            // this should be sorted and ending with the big ones
            panel_data.price.Sort(ComparePrices);
            
            for (int i = 0; i < panel_data.price.Count; i ++)
            {
                Log.Write("product_id = {0}", panel_data.price[i].product_id);
                // item_list needs at least as many entries as there are prices; items beyond the
                // price count keep their earlier contents.
                item_list[i].Set(panel_data.price[i]);
            }
            
            IABModule.RequestProductData(ids_to_click.ToArray(), new Action<List<global::Prime31.IAPProduct>>(DrawPurchaseList));
        }

        public void Close()
        {
            GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.Close);
            
            ActionManager.RequestClass_add (ActionManager.RequestTypes.MainMenu);
        }

        /// <summary>
        /// Call after Set, because each clone is filled from the original's priceData. Cloned
        /// buttons get a UIDragScrollView so dragging them scrolls the new parent. Clicking one
        /// requests the gold shop screen instead of buying.
        /// </summary>
        public void DuplicateitemsToParent(GameObject newParentObj)
        {
			Debug.Log("item_list.Length = " + item_list.Length);
			for (int i = 0; i < item_list.Length; i++)
            {
                var go = NGUITools.AddChild(newParentObj, item_list[i].gameObject);
                go.transform.localPosition = item_list[i].transform.localPosition;
				NGUITools.AddMissingComponent<UIDragScrollView>(go.transform.Find("button").gameObject);
				Debug.Log("AAA 3");
                go.GetComponent<UIGold_Item>().Set(item_list[i].priceData);
				EventDelegate.Add(go.transform.Find("button").GetComponent<FENNOVO_ExtraButton>().onClick, () => { GameCore.Common.ActionManager.RequestClass_add(GameCore.Common.ActionManager.RequestTypes.Shop_Gold); });
				
                // Stored so that a later UIGold_Item.Set on the original also updates this copy.
                item_list[i].cloneObject = go.GetComponent<UIGold_Item>();
            }
        }

        private void DrawPurchaseList(List<global::Prime31.IAPProduct> list)
        {
			if (list != null)
            {
            }
        }
        
        static int CompareProducts(global::Prime31.IAPProduct a, global::Prime31.IAPProduct b)
        {
            if (a == null && b == null)
                return 0;
            else if (products_sort_rating.ContainsKey(a.productID) && products_sort_rating.ContainsKey(b.productID))
            {
                return products_sort_rating[a.productID].CompareTo(products_sort_rating[b.productID]);
            }
            else
                return 0;
                
        }
        
        /// <summary>
        /// Sorts ascending by gold, e.g. 100, 500, 1200; two null entries compare equal.
        /// </summary>
        static int ComparePrices(PanelData_Price a, PanelData_Price b)
        {
            if (a == null && b == null)
                return 0;
            else
            {
                return a.gold.CompareTo(b.gold);
            }
                
        }
        
        void OnDisable()
        {
            PaymentProgressDialog.Hide();
        }
    }
}

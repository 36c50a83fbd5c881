/*
 * Displays one gold pack. Set fills the mark, gold, bonus and price texts and forwards the same
 * data to a linked copy if one exists. Buying shows the progress dialog and calls IABModule with
 * the pack's product id. In the editor, an Admin_100G request carrying the gold amount is sent
 * instead. For half a second after Set or OnEnable, Update keeps measuring the gold label and
 * shrinks it if it grows wider than maxGoldWidth.
 */
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore.UI.Gold
{
    public class UIGold_Item : MonoBehaviour
    {
        private const int maxGoldWidth = 220;
        
        public FENNOVOLabel gold_value;
        public UILabel gold_bonus;
        public UILabel price;
        [NonSerialized]
        public UIGold.PanelData_Price priceData;
        [NonSerialized]
        public UIGold_Item cloneObject;
        
        public UI2DSprite mark_best_buy;
        public UI2DSprite mark_famous;
        public UILabel mark_label;

        string id;
        int gold_amount;

        float upTimer = 0;

        public void Set(UIGold.PanelData_Price price)
        {
            
            #region marks
            Debug.Log($"Set price gold: {price.gold}");
            Debug.Log($"Set mark gold: {price.mark}");
            // A mark of 1 enables mark_famous and a mark of 2 enables mark_best_buy, each with its
            // own label text; any other value hides both and clears the label.
            if(price.mark == 1)
            {
                mark_famous.enabled = true;
                mark_best_buy.enabled = false;
                mark_label.text = ScriptLocalization.shop_gold_label;
            }
            else if(price.mark == 2)
            {
                mark_famous.enabled = false;
                mark_best_buy.enabled = true;
                mark_label.text = ScriptLocalization.shop_gold_label2;
            }
            else
            {
                mark_famous.enabled = false;
                mark_best_buy.enabled = false;
                mark_label.text = string.Empty;
            }
            #endregion

            #region gold text
            var lbl = gold_value.GetComponent<UILabel>();
            // ResizeFreely lets the label take its natural width first, so CheckTextWidth can
            // measure it during the next half second.
            lbl.overflowMethod = UILabel.Overflow.ResizeFreely;
            lbl.text = string.Format(ScriptLocalization.main_res_ofGold, price.gold);
            lbl.UpdateNGUIText();

            upTimer = 0.5f;
            #endregion

            #region bonus text
            gold_bonus.text = string.Format(ScriptLocalization.shop_gold_asGift, "+" + price.bonus);
			#endregion

            #region price text
			var data = PurchaseDataCollector.GetData(price.product_id);

            Log.Write("UIGold_item id={0}, pd = {1}", price.product_id, data);

            // The store's price string is used when present; the entry's own price text is used
            // only when the store gives none.
            if (data != null && !string.IsNullOrEmpty(data.price_string))
                this.price.text = data.price_string;
			else
                this.price.text = price.price;
            #endregion
                
            id = price.product_id;
            gold_amount = price.gold;
            
            priceData = price;
            
            if (cloneObject != null)
            {
                cloneObject.Set(price);
            }
            
        }

        public void GoldBuy()
        {
            GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
			if (Application.isEditor)
			{
				ActionManager.RequestClass_add(ActionManager.RequestTypes.Admin_100G, gold_amount, new string[] {});
			}
			else
			{
	            StartCoroutine(GoldBuyProcess());
			}
        }

        IEnumerator GoldBuyProcess()
        {
            PaymentProgressDialog.Show();
            // Waits one frame after showing the progress dialog before the purchase call starts.
            yield return null;
            IABModule.PurchaseProduct(id, string.Empty);
        }

        void OnEnable()
        {
            // Re-enabling restarts the half-second width check.
            upTimer = 0.5f;
        }

        void Update() 
        { 
            if (upTimer > 0)
            {
                upTimer -= Time.deltaTime;
                CheckTextWidth();
            }
        }

        /// <summary>
        /// For example, a label measured at 260 switches to ShrinkContent at width 220, so the text
        /// scales down to fit; a label at 200 is left alone.
        /// </summary>
        private void CheckTextWidth()
        {
            var lbl = gold_value.GetComponent<UILabel>();

            lbl.UpdateNGUIText();
			if (lbl.width > maxGoldWidth)
            {
                lbl.overflowMethod = UILabel.Overflow.ShrinkContent;
                lbl.width = maxGoldWidth;
                lbl.UpdateNGUIText();
            }
        }
    }
}

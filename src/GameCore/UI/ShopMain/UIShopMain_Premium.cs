/*
 * Sets up the premium shop tab: buy buttons, duration labels, sale badges, prices and a title that
 * shows the remaining premium time. Init_premium enables or disables four buttons from each item's
 * active flag. It then rewires each item's button to a handler that checks payment and gold, plays
 * sounds and queues a premium shop request through ActionManager. SetButtonBuy fills each button's
 * currency icon, price and optional old price, finding the child objects by name. The static
 * timerCurrentValue is shared by every instance and is read inside the click handler.
 */
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore.UI.ShopMain
{
    public class UIShopMain_Premium : MonoBehaviour
    {
        /// <summary>
        /// Matched by position k with button_labels, timerValue and the premium list.
        /// </summary>
        public FENNOVO_ExtraButton[] buttons_buy;
        public UILabel[] button_labels;

        public GameObject[] objAnimationPrefabs;

        /// <summary>
        /// Days for each button, converted to seconds when the click handler is built.
        /// </summary>
        public int[] timerValue;
        public UILabel Title;

        /// <summary>
        /// Limit in seconds for the purchase sound check: 5184000 / 86400 = 60 days.
        /// </summary>
        private int maxTimerValue = 5184000;

        /// <summary>
        /// Remaining premium time as text. It is cleared when no premium is left.
        /// </summary>
        public string TimePremium = string.Empty;

        public void Init_premium(UIShopMain.SetPremiumItem premium_data)
        {
            List<UIShopMain.PremiumItem> _prem_list = new List<UIShopMain.PremiumItem>();
            _prem_list = premium_data.Prem_list;
            // Exactly four items are read here, so Prem_list, buttons_buy and their parents must
            // have at least four entries.
            for (int i = 0; i < 4; i++)
            {
                if (!_prem_list[i].active)
                {
                    buttons_buy[i].SwitchType(FENNOVO_ExtraButton.ButtonType.Disable);
                }
                else
                {
                    buttons_buy[i].SwitchType(FENNOVO_ExtraButton.ButtonType.Main);
                }
            }
            int k = 0;
            foreach (UIShopMain.PremiumItem item in premium_data.Prem_list)
            {
                // NGUI colour tags. Gray starts the label and the [-] added after the time ends
                // it.
                this.button_labels[k].text = "[919192]" + string.Format(ScriptLocalization.shop_premium_time, item.time + "[-]");
                // The sale badge shows only on promo items. The purchase mark shows otherwise and
                // is skipped when the parent has no such child.
                GeneralPrefs.SetObjActive(this.buttons_buy[k].transform.parent.Find("SaleBadge"), item.isPromoSale);
                SetActiveIfExist(this.buttons_buy[k].transform.parent.Find("purchase_mark"), !item.isPromoSale);
                // Cleared first so that calling Init_premium again does not stack handlers on the
                // button.
                this.buttons_buy[k].onClick.Clear();

                // Copied into locals so each closure keeps this item's id, price and duration.
                int Num = item.id;
                int gold_try = item.price.gold;
                // Days to seconds. For example, 30 gives 30 * 86400 = 2592000.
                int timeValue = timerValue[k] * 24 * 60 * 60;
                this.buttons_buy[k].onClick.Add(new EventDelegate(delegate()
                {
                    // CanPay is given the gold price and zero for the other two amounts. A false
                    // result ends the click without a sound.
                    if (!GameCore.Tools.PaymentVerificator.CanPay(gold_try, 0, 0))
                    {
                        return;
                    }

                    AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

                    // With too little gold, nothing is queued. The purchase sound plays only when
                    // timeValue plus timerCurrentValue stays within the limit. For example, 40
                    // days held plus a 30-day button makes 70 days, so there is no sound, but the
                    // request is still queued.
                    if (Player.gold >= gold_try)
                    {
                        if (timeValue + UIShopMain_Premium.timerCurrentValue <= maxTimerValue)
                            AudioManager.PlaySound(AudioManager.SoundList.BuyPremium, 0.1f);
                        ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Premium, Num);
                    }
                    else
                    {
                        return;
                    }
                }));
                // buy_prem_op is true when no premium time is left, which picks the label format.
                this.SetButtonBuy(item.price, this.buttons_buy[k].transform, true, premium_data.premium_left == 0);
                k++;
            }
            // Under one day (86400 s) the short cooldown text is used; otherwise the long one is
            // used.
            if (premium_data.premium_left < 86400)
            {
                TimePremium = StringTools.SecondsToCooldown(premium_data.premium_left);
            }
            else
            {
                TimePremium = StringTools.SecondsToLongCooldown(premium_data.premium_left);
            }
            Debug.Log(TimePremium);
            // With premium active, the title shows the time in green inside white text at size 24.
            // Without premium, it shows the plain title at size 28.
            if (premium_data.premium_left != 0)
            {
                Title.fontSize = 24;
                Title.text = "[FFFFFF]" + ScriptLocalization.shop_category_premium + " ([00ff54]" + TimePremium + "[FFFFFF])";
            }
            else
            {
                Title.fontSize = 28;
                TimePremium = string.Empty;
                Title.text = ScriptLocalization.shop_category_premium;
            }
        }

        /// <summary>
        /// Hides the button when both gold and silver are zero. Gold takes precedence, and silver
        /// is shown only when gold is 0. An old price above zero hides the plain Label and shows
        /// "Positioner 2" and Spr_line with the old amount; otherwise the reverse. Currency sprites
        /// come from a UIShopMain on this object's parent.
        /// </summary>
        public void SetButtonBuy(UIShopMain.PriceClass price, Transform Button, bool prem, bool buy_prem_op)
        {
            if ((price.gold == 0) && (price.silver == 0))
            {
                Button.gameObject.SetActive(false);
                return;
            }

            if (!Button.gameObject.activeSelf)
            {
                Button.gameObject.SetActive(true);
            }

            if (prem)
            {
                // The chosen format gets an empty argument and a leading space.
                string label = buy_prem_op ? ScriptLocalization.shop_buy : ScriptLocalization.shop_premium_buy;
                label = " " + string.Format(label, "");
                Button.Find("Label").GetComponent<UILabel>().text = label;
            }

            if (price.gold > 0)
            {
                Button.Find("Positioner").Find("Spr").GetComponent<UI2DSprite>().sprite2D = transform.parent.GetComponent<UIShopMain>().Spr_gold;
                Button.Find("Positioner").Find("Label").GetComponent<UILabel>().text = price.gold.ToString();
                if (price.old_gold > 0)
                {
                    GeneralPrefs.SetObjActive(Button.Find("Label").gameObject, false);
                    GeneralPrefs.SetObjActive(Button.Find("Positioner 2").gameObject, true);
                    GeneralPrefs.SetObjActive(Button.Find("Spr_line").gameObject, true);
                    Button.Find("Positioner 2").Find("Spr").GetComponent<UI2DSprite>().sprite2D = transform.parent.GetComponent<UIShopMain>().Spr_gold;
                    Button.Find("Positioner 2").Find("Label").GetComponent<UILabel>().text = price.old_gold.ToString();
                }
                else
                {
                    GeneralPrefs.SetObjActive(Button.Find("Label").gameObject, true);
                    GeneralPrefs.SetObjActive(Button.Find("Positioner 2").gameObject, false);
                    GeneralPrefs.SetObjActive(Button.Find("Spr_line").gameObject, false);
                }
            }
            else
            {
                Button.Find("Positioner").Find("Spr").GetComponent<UI2DSprite>().sprite2D = transform.parent.GetComponent<UIShopMain>().Spr_silver;
                Button.Find("Positioner").Find("Label").GetComponent<UILabel>().text = price.silver.ToString();
                if (price.old_silver > 0)
                {
                    GeneralPrefs.SetObjActive(Button.Find("Label").gameObject, false);
                    GeneralPrefs.SetObjActive(Button.Find("Positioner 2").gameObject, true);
                    GeneralPrefs.SetObjActive(Button.Find("Spr_line").gameObject, true);
                    Button.Find("Positioner 2").Find("Spr").GetComponent<UI2DSprite>().sprite2D = transform.parent.GetComponent<UIShopMain>().Spr_silver;
                    Button.Find("Positioner 2").Find("Label").GetComponent<UILabel>().text = price.old_silver.ToString();
                }
                else
                {
                    GeneralPrefs.SetObjActive(Button.Find("Label").gameObject, true);
                    GeneralPrefs.SetObjActive(Button.Find("Positioner 2").gameObject, false);
                    GeneralPrefs.SetObjActive(Button.Find("Spr_line").gameObject, false);
                }
            }
            // Re-lays out the price icon and label after the text changes.
            Button.Find("Positioner").GetComponent<FENNOVO_WidgetPositioner>().UpdatePositions();
        }

        /// <summary>
        /// Transform.Find returns null for a missing child, so this skips absent objects.
        /// </summary>
        private void SetActiveIfExist(Transform t, bool isActive)
        {
            if (t == null)
            {
                return;
            }

            GeneralPrefs.SetObjActive(t, isActive);
        }

        /// <summary>
        /// Static, so every instance shares one value. The buy handler adds it to timeValue.
        /// </summary>
        public static int timerCurrentValue = 0;
    }
}

/*
 * Shows one rune offer (icon, name, bonus and price). When clicked, it passes its stored id to the
 * owning rune item view.
 */
using GameCore.UI.Common;
using GameCore.UI.ShopMain;
using System;
using UnityEngine;

namespace GameCore.UI.Shop
{
    public class UIShopRuneFrame : MonoBehaviour
    {
        public UITexture icon;
        public UILabel name_label;
        public UILabel bonus_label;
        public UILabel price_label;

        /// <summary>
        /// Assigned in code by the view that creates this frame. It must be set before any click,
        /// because OnClick uses it without a check.
        /// </summary>
        [NonSerialized]
        public UIShopRuneItemView panel;

        int id;

        public void Set(int id, string name, Texture2D icon, int bonus, int price)
        {
            this.id = id;

            this.name_label.text = name;
            this.icon.mainTexture = icon;
            this.bonus_label.text = string.Format("{0}: +{1} {2}", Localization.Get("Bonus"), bonus, Localization.Get("to_stats"));
            this.price_label.text = price.ToString();
        }

        /// <summary>
        /// Invoked by NGUI's click message on this object.
        /// </summary>
        void OnClick()
        {
            panel.BuyRune(id);
        }
    }
}

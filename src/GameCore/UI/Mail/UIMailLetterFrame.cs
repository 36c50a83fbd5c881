/*
 * Shows one letter with its author, date, text and optional gift icon, then lays out and resizes
 * its background. Set stores the letter and author ids and builds the two widget lists on the
 * first call only. It then fills the labels and toggles the gift and its buttons. Finally it
 * arranges the gift and the text and stretches the background around all four widgets. AcceptGift
 * and RejectGift have empty bodies.
 */
using GameCore.Data;
using GameCore.Tools;
using UnityEngine;
using System.Collections.Generic;

namespace GameCore.UI.Mail
{
    public class UIMailLetterFrame : MonoBehaviour
    {
        public UILabel name_label;
        public UILabel date_label;
        public UILabel text_label;
        public UITexture gift;

        public GameObject buttons_root;

        public UISprite background;


        /// <summary>
        /// These are the four widgets the background is resized to enclose; the list is built
        /// lazily in Set.
        /// </summary>
        private List<UIWidget> widgets_for_fit;
        /// <summary>
        /// Only the gift and the text are repositioned, passed to Arrange with the gift first.
        /// </summary>
        private List<UIWidget> widgets_for_arrange;

        private int id;
        private int author_id;

        public void Set(UIMailLetterList.PostInfo info)
        {
            this.id = info.id;
            this.author_id = info.author_id;

            // The widget references never change, so the lists are built once and reused on every
            // later Set.
            if (null == widgets_for_fit)
            {
                widgets_for_fit = new List<UIWidget>();
                widgets_for_fit.Add(name_label);
                widgets_for_fit.Add(date_label);
                widgets_for_fit.Add(text_label);
                widgets_for_fit.Add(gift);

                widgets_for_arrange = new List<UIWidget>();
                widgets_for_arrange.Add(gift);
                widgets_for_arrange.Add(text_label);
            }


            name_label.text = info.author_name;
            date_label.text = info.date;
            text_label.text = info.text;

            // A null icon means the letter has no gift, so the icon and the accept/reject buttons
            // are both hidden.
            if (null == info.gift_icon)
            {
                if (gift.gameObject.activeSelf)
                {
                    gift.gameObject.SetActive(false);
                }
                GameCore.Data.GeneralPrefs.SetObjActive(buttons_root, false);
            }
            else
            {
                if (!gift.gameObject.activeSelf)
                {
                    gift.gameObject.SetActive(true);
                }
                gift.mainTexture = info.gift_icon;

                // buttons_root follows gift_controls when a gift is present. A letter without a gift
                // hides it.
                GameCore.Data.GeneralPrefs.SetObjActive(buttons_root, info.gift_controls);
            }

            // Arrange runs before ResizeToFit so the background is sized to the widgets' new
            // positions. A hidden gift widget remains in both lists.
            WidgetHelper.Arrange(widgets_for_arrange, 10);
            WidgetHelper.ResizeToFit(background, widgets_for_fit, 15);
        }

        // Нажатие на кнопку "Принять подарок"
        public void AcceptGift()
        {
        }

        // Нажатие на кнопку "Отказаться от подарка"
        public void RejectGift()
        {
        }
    }
}

/*
 * Prepares the letter-writing screen for one receiver. Set writes the title and can clear the
 * text. It then switches between gift mode and plain mode: gift mode shows the toggles, disables
 * the gift button and sets the icon, while plain mode hides the toggles and clears the gift. Gold
 * and silver are displayed only for positive amounts. Commit finds which gift toggle is on but
 * sends nothing, and BackToLetterList has an empty body.
 */
using GameCore.UI.Common;
using UnityEngine;

namespace GameCore.UI.Mail
{
    public class UIMailNewLetter : MonoBehaviour, UIRootNode
    {
        public UIInput input;

        public UISprite gold_icon;
        public UILabel gold_value;

        public UISprite silver_icon;
        public UILabel silver_value;

        //Действия подарка
        public UIToggle[] gift_toggles;
        public GameObject gift_toggles_root;

        public UITexture gift_texture;
        public UISprite gift_button;

        public UILabel title_label;

        /// <summary>
        /// This is the receiver id stored by Set.
        /// </summary>
        private int id;
        private int gift_id;

        public void Set(int id, string name, int gold, int silver, int gift_id, Texture2D gift_texture, bool clear_input)
        {
            this.id = id;

            title_label.text = string.Format("{0} {1}", Localization.Get("Posts_for"), name);

            if (clear_input)
            {
                input.value = string.Empty;
            }

            //Если отправляем письмо с подарком
            if (gift_id != 0 && null != gift_texture)
            {
                // Gift mode needs both a non-zero id and a texture. If either is missing, the else
                // branch runs, which resets gift_id to 0 and clears the icon.
                gift_button.enabled = false;
                if (!gift_toggles_root.activeSelf)
                {
                    gift_toggles_root.SetActive(true);
                }
                this.gift_texture.mainTexture = gift_texture;
                this.gift_id = gift_id;
            }

            //Если отправляем просто письмо
            else
            {
                gift_button.enabled = true;
                if (gift_toggles_root.activeSelf)
                {
                    gift_toggles_root.SetActive(false);
                }
                // With gift_id at 0, Commit skips reading the toggles.
                this.gift_id = 0;
                this.gift_texture.mainTexture = null;
            }
            // A zero or negative amount hides both the icon and the label, though the label text
            // is still written.
            GameCore.Data.GeneralPrefs.SetObjActive(silver_icon.gameObject, silver > 0);
            GameCore.Data.GeneralPrefs.SetObjActive(silver_value.gameObject, silver > 0);
            silver_value.text = silver.ToString();

            GameCore.Data.GeneralPrefs.SetObjActive(gold_icon.gameObject, gold > 0);
            GameCore.Data.GeneralPrefs.SetObjActive(gold_value.gameObject, gold > 0);
            gold_value.text = gold.ToString();
        }

        public void Commit()
        {
            int choice = 0;
            // The toggles are read only when a gift is attached. The first toggle that is on wins,
            // and if none is on the index stays 0.
            if (gift_id > 0)
            {
                for (int i = 0; i < gift_toggles.Length; i++)
                {
                    if (gift_toggles[i].value)
                    {
                        choice = i;
                        break;
                    }
                }
            }

            Debug.Log("gift_id=" + gift_id);
        }

        public void BackToLetterList()
        {
        }
    }
}

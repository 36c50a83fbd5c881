/*
 * Shows a player's name and rating in a compact row and keeps the player's id from the same
 * PlayerData.
 */
using UnityEngine;
using GameCore.Tools;
using GameCore.Data;
using GameCore.Common;

namespace GameCore.UI.WhoOnline
{
    public class UIWhoOnline_scroll_small : MonoBehaviour
    {
        private int id;

        public UI2DSprite icon_avatar;
        public UI2DSprite icon_button;

        public Sprite sprite_checkmark;
        
        public UILabel label_name;

        public UILabel label_rating;
        
        /// <summary>
        /// Unlike the long row, no avatar or online mark is set here.
        /// </summary>
        public void Set (UIWhoOnline.PlayerData data)
        {
            id = data.id;

            label_name.text = data.name ;

            label_rating.text = data.rating.ToString();
        }

        public void OnView()
        {
        }

        public void OnCheck ()
        {
        }
    }
}

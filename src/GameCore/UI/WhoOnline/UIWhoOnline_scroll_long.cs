/*
 * Fills one long list row from a UIWhoOnline.PlayerData and, when tapped, opens that player's
 * profile through ActionManager.
 */
using UnityEngine;
using GameCore.Tools;
using GameCore.Data;
using GameCore.Common;

namespace GameCore.UI.WhoOnline
{
    public class UIWhoOnline_scroll_long : MonoBehaviour
    {
        private int id;

        public UI2DSprite icon_avatar;

        public UILabel label_name;

        public UILabel label_rating;

        public UI2DSprite online_mark;

        public void Set(UIWhoOnline.PlayerData data)
        {
            id = data.id;

            label_name.text = data.name;
            label_rating.text = data.rating.ToString();

            ActionManager.Instance.State.TUT_Mnaiken.GetSmallAvatar(icon_avatar, data.avatar_str);

            GeneralPrefs.SetObjActive(online_mark.gameObject, data.online);
        }


        /// <summary>
        /// An id of 0, as on the blank entries UIWhoOnline.SetNull creates, does nothing; the local
        /// player's own id opens ProfileMain with the shop flagged as theirs, and any other id
        /// opens OtherProfile with the shop flag cleared.
        /// </summary>
        public void OnView()
        {
            if (id != 0)
            {
                if (id == Player.player_id)
                {
                    ActionManager.Instance.State.GetSceneComponent<UI.ShopMain.UIShopMain>().IsMyShop = true;
                    ActionManager.RequestClass_add(ActionManager.RequestTypes.ProfileMain);
                }
                else
                {
                    Debug.Log("show player " + id);
                    ActionManager.Instance.State.GetSceneComponent<UI.ShopMain.UIShopMain>().IsMyShop = false;
                    ActionManager.RequestClass_add(ActionManager.RequestTypes.OtherProfile, id);
                }
            }
        }
    }
}

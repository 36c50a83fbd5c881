using GameCore.Common;
using GameCore.Net;
using UnityEngine;

namespace GameCore.UI.Shop
{
    /// <summary>
    /// One entry of the equipment set list; a tap opens that set.
    /// </summary>
    public class UIShopEquipmentSet : MonoBehaviour
    {
        public UITexture icon;
        public UILabel name_label;

        int id;

        public void Set(int id, Texture2D icon, string name)
        {
            this.id = id;
            this.icon.mainTexture = icon;
            name_label.text = name;
        }

        void OnClick()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.Request<ShopEquipmentSetRequest>().Send(id);
        }
    }
}

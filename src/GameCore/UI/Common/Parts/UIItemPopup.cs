using GameCore.Common;
using GameCore.Tools;
using GameCore.UI.ArenaPanel;
using UnityEngine;

namespace GameCore.UI.Common.Parts
{
    /// <summary>
    /// Shows an item picked up from the arena loot until the player closes it.
    /// </summary>
    public class UIItemPopup : MonoBehaviour
    {
        public UITexture icon;
        public UILabel name_label;
        public UILabel quality_label;
        public UIButton button_close;

        void Awake()
        {
            EventDelegate.Add(button_close.onClick, OnClose);
        }

        /// <summary>
        /// The texture falls back to the finished icon download when none was taken from it yet.
        /// </summary>
        public void Set(UIArenaPanel.PanelDataItemInfo item)
        {
            name_label.text = item.name;
            quality_label.text = StringTools.GetQualityString(item.quality, item.level, item.level_max, 0);
            if (item.texture != null)
            {
                icon.mainTexture = item.texture;
            }
            else if (item.icon != null)
            {
                icon.mainTexture = item.icon.texture;
            }
        }

        public void OnClose()
        {
            AudioManager.PlaySound(AudioManager.SoundList.Close);
            gameObject.SetActive(false);
        }
    }
}

using UnityEngine;

namespace GameCore.UI.Shop
{
    /// <summary>
    /// The rune set into an item: its icon and bonus. An item without a rune (bonus 0, no icon)
    /// shows the frame empty.
    /// </summary>
    public class UIRuneFrame : MonoBehaviour
    {
        public UITexture icon;
        public UILabel bonus_label;

        public void Set(int bonus, Texture2D rune_icon)
        {
            bool has_rune = bonus > 0 || rune_icon != null;
            icon.mainTexture = rune_icon;
            icon.gameObject.SetActive(has_rune);
            bonus_label.text = has_rune ? string.Format("+{0}", bonus) : string.Empty;
        }
    }
}

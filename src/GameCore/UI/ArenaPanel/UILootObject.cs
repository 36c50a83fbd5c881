/*
 * Holds one loot entry's amount, currency and item data. It shows the entry's texture either
 * directly or, through the WWW overload, once the download finishes.
 */
namespace GameCore.UI.ArenaPanel {
    using UnityEngine;

    public class UILootObject : MonoBehaviour {
        public UITexture texture;
        /// <summary>
        /// The pending download. It is non-null only between the WWW overload of Set and its
        /// completion in Update.
        /// </summary>
        WWW www;
        public int amount;
        public string currency;
        public UIArenaPanel.PanelDataItemInfo item_data;

        public void Set(WWW texture, float scale, int depth, int amount, string currency, UIArenaPanel.PanelDataItemInfo item_data) {
            this.amount = amount;
            this.currency = currency;
            www = texture;
            this.texture.transform.localScale = Vector3.one * scale;
            this.texture.enabled = true;
            this.texture.depth = depth;
            this.item_data = item_data;
        }

        public void Set(Texture2D texture, float scale, int depth, int amount, string currency, UIArenaPanel.PanelDataItemInfo item_data) {
            this.amount = amount;
            this.currency = currency;
            this.texture.mainTexture = texture;
            this.texture.transform.localScale = Vector3.one * scale;
            this.texture.enabled = true;
            this.texture.depth = depth;
            this.item_data = item_data;
        }

        void Update() {
            // Polled each frame. When the download is done, the texture is also stored on
            // item_data, and the request is disposed and cleared so this block runs only once.
            if (www != null && www.isDone) {
                texture.mainTexture = www.texture;
                item_data.texture = (Texture2D)texture.mainTexture;
                www.Dispose();
                www = null;
            }
        }
    }
}

/*
 * Holds one gift's id, icon and price. On Use it passes all three to the scene's UIMailLetterList,
 * which stores them and opens the new-letter screen.
 */
using GameCore.Common;
using UnityEngine;


namespace GameCore.UI.Mail
{
    public class UIMailGiftFrame : MonoBehaviour
    {
        public UITexture icon;

        private int id;
        private int gold;

        public void Set(int id, Texture2D texture, int gold)
        {
            this.gold = gold;
            this.id = id;
            icon.mainTexture = texture;
        }

		public void Use()
		{
            // The icon is read back from the UITexture and cast to Texture2D, so it relies on Set
            // having been given a Texture2D.
            ActionManager.Instance.State.GetSceneComponent<UIMailLetterList>().SetGift(id, (Texture2D)this.icon.mainTexture, this.gold);
		}
	}
}

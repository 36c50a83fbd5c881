/*
 * Shows an offer of the remaining gold for a silver price. Set writes the buy button caption and
 * the description, and the buy button sends GoldLairGoldRequest. Update waits for the boss image
 * download and turns it into the sprite.
 */
using GameCore.Data;
using GameCore.Net;
using GameCore.Common;
using GameCore.UI.Common;
using UnityEngine;

namespace GameCore.UI.GoldLairGold
{
    public class UIGoldLairGold : MonoBehaviour, UIRootNode
    {
        public class PanelData
        {
            public int gold_left;
            public int silver_price;
            public WWWWrapped boss;
            public string description=string.Empty;
        }
        
        public UIButton Button_buy;
        public UIButton Button_back;
        public UI2DSprite Spr_boss;
        public UILabel Label_description;

        PanelData panel_data;

        public void Set(PanelData data)
        {
            Button_buy.transform.Find("Label").GetComponent<UILabel>().text="Выкупить "+data.gold_left.ToString()+" золота за "+data.silver_price.ToString()+" серебра";
            Label_description.text=data.description;
            panel_data = data;

        }

        void Start()
        {
            EventDelegate.Add(Button_back.onClick, () => { ActionManager.RequestAdd(() => { ActionManager.Request<GameCore.Net.Gold.GoldProductList>().Send(); }); });
            EventDelegate.Add(Button_buy.onClick, () => { Buy(); });
        }
        
      
        
        void Update () 
        { 
            // Polled each frame until the download finishes. The wrapper is then disposed and
            // cleared, so this block runs only once for each boss download.
            if (panel_data != null && panel_data.boss != null && panel_data.boss.isDone)
            {
                if (!Spr_boss.gameObject.activeSelf)
                {
                    Spr_boss.gameObject.SetActive(true);
                }
                // The texture is taken out before Dispose.
                var tex = panel_data.boss.texture;
                panel_data.boss.Dispose();
                panel_data.boss = null;

                // The sprite covers the whole texture, with its pivot at the bottom-left corner
                // (Vector2.zero).
                Spr_boss.sprite2D = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
            }
        }

        private void Buy()
        {
            ActionManager.RequestAdd(() => { ActionManager.Request<GoldLairGoldRequest>().SendGoldLairGoldBuy(); });
        }
        
    }
}

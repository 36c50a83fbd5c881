/*
 * Shows a notice that gold is short, its text set each time the panel is enabled. The buy button
 * hides the panel and asks ActionManager for the gold shop screen; the close button only hides it.
 * Both handlers are wired once, in Awake.
 */
using GameCore.Common;
using GameCore.UI.Common;
using I2.Loc;
using UnityEngine;

namespace GameCore.UI.Common.Parts
{
    /// <summary>
    /// Tells the player that gold is short and offers the gold shop. Nothing is bought here.
    /// </summary>
    public class UIBuyExtraGold : MonoBehaviour, UIRootNode
    {
        public UILabel label_message;
        public UIButton button_buy;
        public UIButton button_close;

        void Awake()
        {
            EventDelegate.Add(button_buy.onClick, OnBuy);
            EventDelegate.Add(button_close.onClick, OnClose);
        }

        void OnEnable()
        {
            // Set on every enable rather than once, so each reopening reads the localized text
            // afresh.
            label_message.text = ScriptLocalization.Get("Недостаточно золота");
        }

        public void OnBuy()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            // Hidden before the shop is requested, so the notice is not left open behind the shop.
            gameObject.SetActive(false);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Gold);
        }

        public void OnClose()
        {
            AudioManager.PlaySound(AudioManager.SoundList.Close);
            gameObject.SetActive(false);
        }
    }
}

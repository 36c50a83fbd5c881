/*
 * Drives the clan-loyalty upgrade dialog. OnActivate opens it and fills it from
 * UIProfileMain.static_panel_data, OnUpgrade checks the price and queues a server request, and
 * SetData is the entry point for later values, optionally with a pulse animation. The stored price
 * in gold is shared state: it gates OnUpgrade, and the animation callback reads it to close the
 * dialog once no further upgrade costs anything.
 */
namespace GameCore.UI.ProfileMain
{
    using System;
    using GameCore.Common;
    using GameCore.Data;
    using GameCore.Net;
    using GameCore.Tools;
    using GameCore.UI.Animations;
    using I2.Loc;
    using UnityEngine;

    public class UIProfileMain_LoyalityUpgrade : MonoBehaviour
    {
        public GameObject loyalityUpgradeProfileDialog;
        public UILabel currentValueDescr;
        public UILabel currentValue;
        public UILabel nextValue;
        public UILabel price;
        public UILabel description;
        /// <summary>
        /// Price of the next upgrade, set by SetData; zero means no further upgrade is offered.
        /// </summary>
        private int gold;

        public void OnActivate()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            this.loyalityUpgradeProfileDialog.SetActive(true);
            // Opening fills the labels directly with no animation; the pulse is only played when
            // SetData is called with withAnim true.
            this.SetData(UIProfileMain.static_panel_data.clanLoyalityUpgradeVal, UIProfileMain.static_panel_data.clanLoyalityUpgradePrice, UIProfileMain.static_panel_data.clan_loyalty, false);
        }

        public void OnHide()
        {
            this.loyalityUpgradeProfileDialog.GetComponent<TweenShowManager>().closeEffectWindow();
        }

        public void OnUpgrade()
        {
            // An enabled TweenScale means the pulse from a previous upgrade is still playing, so
            // taps are ignored until it ends.
            if (this.currentValue.GetComponent<TweenScale>().enabled)
            {
                return;
            }
            if (this.gold != 0)
            {
                if (PaymentVerificator.CanPay(this.gold, 0, 0))
                {
                    AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                    // The request is queued through ActionManager rather than sent at once.
                    ActionManager.RequestAdd(() => ActionManager.Request<ProfileMainRequest>().SendProfileMain_UpgradeLoyality());
                }
            }
        }

        private void OnDisable()
        {
            this.loyalityUpgradeProfileDialog.SetActive(false);
        }

        private void OnEnable()
        {
            // Rebuilt on every enable as four bullet lines; the figures 10, 3 and 150 are passed
            // into the localized format strings, each followed by the localized "%" sign.
            this.description.text = "• " + ScriptLocalization.Get("Влияет на получаемый клановый опыт");
            this.description.text += "\n• " + string.Format(ScriptLocalization.Get("Начальная верность 0"), "10" + ScriptLocalization.Get("%"));
            this.description.text += "\n• " + string.Format(ScriptLocalization.Get("Каждый день в клане повышает верность на 0"), "3" + ScriptLocalization.Get("%"));
            this.description.text += "\n• " + string.Format(ScriptLocalization.Get("Максимальная верность 0"), "150" + ScriptLocalization.Get("%"));
            // Resets the color and scale tweens of the value label so a pulse interrupted by
            // closing does not resume on reopen.
            GeneralPrefs.SetTweensToNull(true, new UITweener[] { this.currentValue.GetComponent<TweenColor>(), this.currentValue.GetComponent<TweenScale>() });
        }

        public void SetData(string val, int priceVal, int curValue, bool withAnim)
        {
            Debug.Log("OnUpgradeLoyality");
            this.gold = priceVal;
            this.currentValueDescr.text = ScriptLocalization.Get("Ваша верность клану");
            // With a zero price, nextValue and price keep whatever text they had before; only the
            // button's collider is switched off.
            if (priceVal != 0)
            {
                this.nextValue.text = string.Format(ScriptLocalization.Get("Поднять вашу верность до 0"), val);
                this.price.text = priceVal.ToString();
            }
            // The clickable collider sits two levels above the price label; disabling it makes the
            // upgrade button inert when there is nothing to buy.
            this.price.transform.parent.parent.GetComponent<BoxCollider>().enabled = priceVal != 0;
            if (withAnim)
            {
                // The handler is attached once and reused for later calls, so it reads this.gold
                // when the tween ends, not when it was added.
                if (this.currentValue.GetComponent<TweenScale>().onFinished.Count == 0)
                {
                    EventDelegate.Add(this.currentValue.GetComponent<TweenScale>().onFinished, () => {
                    TweenScale sc = currentValue.GetComponent<TweenScale>();
                    // A factor near 1 means the forward pulse just ended, so it plays in reverse
                    // after 0.2 s. Otherwise the reverse pass has finished, so delays go back to
                    // 0. If the price is now 0, for example because the maximum was reached, the
                    // dialog closes.
                    if (sc.tweenFactor >= 0.99f) {
                        TweenColor cc = currentValue.GetComponent<TweenColor>();
                        cc.delay = sc.delay = 0.2f;
                        GeneralPrefs.PlayTweenAnimationsReverse(new UITweener[] { cc, sc });
                    }
                    else {
                        TweenColor cc = currentValue.GetComponent<TweenColor>();
                        cc.delay = sc.delay = 0.0f;
                        if (this.gold == 0) {
                            this.OnHide();
                        }
                    }
                });
                }
                GeneralPrefs.PlayTweenAnimations(new UITweener[] { this.currentValue.GetComponent<TweenColor>(), this.currentValue.GetComponent<TweenScale>() });
                // The displayed number is animated toward curValue by TweenValue instead of being
                // written directly.
                this.currentValue.GetComponent<TweenValue>().Play(curValue);
            }
            else
            {
                this.currentValue.text = curValue.ToString() + ScriptLocalization.Get("%");
            }
        }
    }
}

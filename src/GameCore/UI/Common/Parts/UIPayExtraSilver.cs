using System;
using System.Collections;
using GameCore.Common;
using GameCore.UI.Common;
using I2.Loc;
using UnityEngine;

namespace GameCore.UI.Common.Parts
{
    /// <summary>
    /// Offers to cover a silver shortfall with gold. Paying runs the stored request again with the
    /// gold flag; whether it goes through is the server's answer, not this panel's.
    /// </summary>
    public class UIPayExtraSilver : MonoBehaviour, UIRootNode
    {
        public class PanelData
        {
            public int need_silver;
            /// <summary>
            /// The coroutine that made the request, started again with the flagged URL.
            /// </summary>
            public Func<string, IEnumerator> processor;
            public string request_url;
        }

        public UILabel label_message;
        public UIButton button_pay;
        public UIButton button_close;

        PanelData panel_data;

        void Awake()
        {
            EventDelegate.Add(button_pay.onClick, OnPay);
            EventDelegate.Add(button_close.onClick, OnClose);
        }

        public void Set(PanelData data)
        {
            panel_data = data;
            label_message.text = string.Format(ScriptLocalization.main_notEnought, data.need_silver.ToString());
        }

        /// <summary>
        /// The retry runs on ActionManager, so it outlives this panel being hidden. Example:
        /// "/api/profile/trainUpgrade?skill=health" is sent again as "...?skill=health&amp;gold".
        /// </summary>
        public void OnPay()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            gameObject.SetActive(false);
            if (panel_data == null || panel_data.processor == null)
            {
                return;
            }
            string url = panel_data.request_url + (panel_data.request_url.IndexOf("?") > 0 ? "&gold" : "?gold");
            ActionManager.Instance.StartCoroutine(panel_data.processor(url));
        }

        public void OnClose()
        {
            AudioManager.PlaySound(AudioManager.SoundList.Close);
            gameObject.SetActive(false);
        }
    }
}

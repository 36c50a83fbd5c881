/*
 * Shows a "request in progress" dialog during store purchases. Static Show and Hide calls act on
 * the one instance registered in Awake. The dialog hides itself after a timeout.
 */
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.Tools;
using GameCore.UI.Common;
using GameCore.UI.Gold;
using GameCore.UI.Maniken;
using UnityEngine;

namespace GameCore.UI.Gold
{
    public class PaymentProgressDialog : MonoBehaviour
    {
        private static PaymentProgressDialog instance = null;

        public GameObject dialog;
        public UILabel label;

        float last_show = 0;
        /// <summary>
        /// Seconds in real time: if the dialog is shown at 100 s, it hides on the first Update
        /// after 110 s.
        /// </summary>
        float timeout = 10;

        void Awake()
        {
            instance = this;

            Hide();
        }

        public static void Show()
        {
            if(instance != null)
            {
                // The localized format string gets the store name: Google on Android and Apple on
                // any other platform.
                instance.label.text = string.Format(I2.Loc.ScriptLocalization.Get("Идет обработка запроса к"), (Application.platform == RuntimePlatform.Android ? "Google" : "Apple"));
                instance.dialog.SetObjActive(true);
                instance.last_show = Time.realtimeSinceStartup;
            }
        }

        public static void Hide()
        {
            if(instance != null)
            {
                instance.dialog.SetObjActive(false);
            }
        }

        void Update()
        {
            if(dialog.activeSelf)
            {
                if(Time.realtimeSinceStartup - last_show > timeout)
                {
                    Hide();
                }
            }
        }
    }
}

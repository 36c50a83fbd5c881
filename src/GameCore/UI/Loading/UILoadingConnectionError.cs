/*
 * Controls a single connection-error panel: Awake registers the instance and hides it, Show
 * activates it from anywhere, and CheckProgress shows it when the same loading progress value is
 * reported too many times in a row. Close hides it and, when no requests are queued and
 * isResendMainIfEmpty is set, asks the state to init the main scene.
 */
using UnityEngine;
using GameCore.UI.Common;
using GameCore.Tools;
using GameCore.Common;
using GameCore.Data;

namespace GameCore.UI.Loading
{
    public class UILoadingConnectionError : MonoBehaviour
    {
        /// <summary>
        /// Ресендить при закрытии диалога в медоте Close,
        /// если не было обновление меню в случаях:
        /// при входе в игру,
        /// при создании нового акканута,
        /// при рестарте игры,
        /// при логине в аккаунт
        /// </summary>
        public static bool isResendMainIfEmpty = false;

        private static UILoadingConnectionError instance;

        public static bool isErrorShown
        {
            get
            {
                if (instance == null)
                    return false;
                else
                    return instance.gameObject.activeInHierarchy;
            }
        }

        public static void CloseInstance()
        {
            if (instance != null)
                instance.Close();
        }

        void Awake()
        {
            instance = this;
            GetComponent<UIPanel>().alpha = 1;
            // The panel starts hidden; alpha is forced to 1 first so it is fully opaque whenever
            // it is later activated.
            Close();
        }

        public static void Show()
        {
            Show(null);
        }
        public static void Show(string message)
        {
            if (message != null)
                if (!AppplicationData.isReleaseVersion())
                {
                    NGUIDebug.Log("NO INTERNET: " + message);
                    NGUIDebug.Log("NO INTERNET: " + message);
                }

            Log.Write("UILoadingConnectionError.Show");
            if (instance != null)
                GeneralPrefs.SetObjActive(instance.gameObject);
        }
        public void Close()
        {
            // Every Close restarts the stall count, including the Close that CheckProgress
            // triggers when progress moves.
            countStopped = 0;
            if (gameObject.activeSelf)
            {
                GeneralPrefs.SetObjActive(gameObject, false);
                if (ActionManager.RequestCount == 0)
                {
                    if (isResendMainIfEmpty)
                        ActionManager.Instance.State.InitMainScene();
                }
            }
        }
        public static float lastProgress;
        public static int countStopped;
        public static void CheckProgress(float newVal)
        {
            if (lastProgress == newVal)
            {
                countStopped++;
                // Counts identical consecutive reports: the 21st call with an unchanged value
                // shows the panel, and each further unchanged call shows it again.
                if (countStopped > 20)
                    Show();
            }
            else
            {
                lastProgress = newVal;
                instance.Close();
            }
        }
    }
}

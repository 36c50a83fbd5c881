/*
 * Drives a persistent loading overlay that also hosts a no-internet panel, a system-requirements
 * screen and a black screen used to block input during social login. The instance is located by
 * path under scenes_not_unload and cached. BlockLogin shows the black screen only when
 * isLoginSocialNetworks is set and the flash state is not in play; Update lifts the block once
 * ActionManager has no requests left, and UnblockLogin always clears the social-login flag.
 */
using UnityEngine;
using I2.Loc;

using GameCore.UI.Common;
using GameCore.Tools;
using GameCore.Common;
using Odnoklassniki;
using GameCore.Net;
using GameCore.Data;

namespace GameCore.UI
{
#pragma warning disable 649

    public class UILoading : MonoBehaviour
    {
        public GameObject objSystemNoInternet;
        public GameObject objSystemRequirements;
        public UILabel labelSystemRequirements;

        public GameObject objBlackScreen;

        private static UILoading instValue = null;

        public static UILoading inst
        {
            get
            {
                if (instValue == null)
                {
                    // Requires an object named scenes_not_unload with a child named Loading
                    // carrying this component.
                    instValue = GameObject.Find("scenes_not_unload").transform.Find("Loading").GetComponent<UILoading>();
                }
                return instValue;
            }
        }

        /// <summary>
        /// Button caption chosen by platform: one string on Android, the other on every other
        /// platform.
        /// </summary>
        public static string textSystemRequirementsButton
        {
            get
            {
                if (Application.platform == RuntimePlatform.Android)
                    return "В Google Play";
                else
                    return "В AppStore";
            }
        }

        void Awake()
        {
            GeneralPrefs.SetObjActive(objBlackScreen, false);
            GeneralPrefs.SetObjActive(objSystemNoInternet, false);
            // Also hides the connection-error panel if its instance has already registered.
            UI.Loading.UILoadingConnectionError.CloseInstance();
        }
        public void ShowSystemRequirementsError()
        {
            // Every child is hidden first so only objSystemRequirements is left showing once the
            // root is activated.
            foreach (Transform child in transform)
            {
                GeneralPrefs.SetObjActive(child, false);
            }
            labelSystemRequirements.text = "[492C2A]Нам очень жаль, но игра Godlands не может быть запущена, так как ваше устройство не отвечает минимальным системным требованиям. \n\nНажмите кнопку Поддержка, \nчтобы узнать детали.";
            GeneralPrefs.SetObjActive(objSystemRequirements);
            GeneralPrefs.SetObjActive(gameObject);
        }
        public void ShowSystemRequirementsErrorSpace()
        {
            foreach (Transform child in transform)
            {
                GeneralPrefs.SetObjActive(child, false);
            }
            labelSystemRequirements.text = string.Empty;
            GeneralPrefs.SetObjActive(objSystemRequirements);
            GeneralPrefs.SetObjActive(gameObject);
        }

        public void Leave()
        {
            // Requests already held by ActionManager go through UnActualizeRequests before a fresh
            // MainMenu request is queued.
            ActionManager.UnActualizeRequests();
            ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        }


        public void GoToGoolePlay()
        {
            Application.OpenURL("https://play.google.com/store/apps/details?id=YOUR_APP_PACKAGE");
        }
        public void GoToMarket()
        {
            UI.Notification.UINotification.GoToMarketStatic();
        }
        public void CloseApp()
        {
            Application.Quit();
        }

        public void GoToUrlRequirements()
        {
            Application.OpenURL("http://game-site.example/ru/requirements");
        }

        public void SkipNoRamDialog()
        {
            _TEMP_BundleSpriteLoader.inst.Awake_Executing();
            transform.Find("dialog_no_Ram").gameObject.SetActive(false);
        }

        #region block actions in login
        public static bool isLoginSocialNetworks = false;
        /// <summary>
        /// Set to true only by BlockLogin, so UnblockLogin removes the black screen only if this
        /// class put it up.
        /// </summary>
        private static bool isBlockedByLogin;
        public void BlockLogin()
        {
            if (!isLoginSocialNetworks)
                return;

            if (ActionManager.Instance.State.Flash.is_in_play_sv)
                return;

            isBlockedByLogin = true;
            GeneralPrefs.SetObjActive(objBlackScreen);
        }
        public void UnblockLogin()
        {
            if (isLoginSocialNetworks)
                if (isBlockedByLogin)
                {
                    isBlockedByLogin = false;
                    GeneralPrefs.SetObjActive(objBlackScreen, false);
                }
            // The flag is cleared even when no block was shown, so the next social login must set
            // it again.
            isLoginSocialNetworks = false;
        }
        void Update()
        {
            if (isLoginSocialNetworks)
                if (isBlockedByLogin)
                {
                    // Polls each frame and unblocks as soon as the request list is empty.
                    if (ActionManager.List_requests.Count == 0)
                        UnblockLogin();
                }
        }

        #endregion
    }
}

#pragma warning restore 649

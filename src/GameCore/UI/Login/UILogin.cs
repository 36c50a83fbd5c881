/*
 * Runs the login screen as a two-stage form: stage 0 shows the new-game button with the login
 * panel hidden, stage 1 shows the login panel with enter and back buttons, and ChangeStage
 * animates between them. OnEnable puts the screen back in stage 0 and refills the fields from
 * PlayerPrefs, which Submit writes before queueing a Login request on ActionManager. Update, once
 * GeneralPrefs.isLoaded, shows a block overlay while Player.cooldownBlock is positive and resends
 * the main menu request every 60 seconds. Social login buttons are shown and laid out in
 * EnableSocialKeys.
 */
using UnityEngine;
using System.Collections;
using GameCore.Net;
using GameCore.Common;
using Odnoklassniki;
using I2.Loc;
using GameCore.Data;
using GameCore.UI.Common;
using GameCore.UI.Social;
using GameCore.Tools;

namespace GameCore.UI.Login
{
    public class UILogin : MonoBehaviour, UIRootNode
    {
        /// <summary>
        /// When true, OnEnable calls Player.ResetPlayer each time the screen is enabled.
        /// </summary>
        public static bool isClearPlayerOnEnable = true;

        private static UILogin instElement;
        /// <summary>
        /// Lazily fetches the component from the current scene through ActionManager and caches it
        /// in instElement.
        /// </summary>
        public static UILogin Inst
        {
            get
            {
                if (instElement == null)
                {
                    instElement = ActionManager.Instance.State.GetSceneComponent<UILogin>();
                }
                return instElement;
            }
        }

        public TweenPosition tpLogo;
        public TweenAlpha taNewGame;
        public TweenAlpha taNewGameOk;

        public UIInput login_label;
        public UIInput password_label;
        public UIPanel login_panel;

        public GameObject button_newgame_root;

        public FENNOVO_Button button_newgame;
        public UIButton button_newgame_back;

        public UIButton button_enter;
        public UIButton button_enter_back;

        public UILabel error_text;

        public UILabel password_forget;

        int login_fail_counter;

        /// <summary>
        /// Local positions of button_newgame_root for stage 0 (start) and stage 1 (end);
        /// ChangeStage lerps between them.
        /// </summary>
        Vector3 button_newgame_start = new Vector3(0, -335, 0);
        Vector3 button_newgame_end = new Vector3(0, -163, 0);

        /// <summary>
        /// Current form stage, 0 or 1; ChangeStage only handles moves between these two values.
        /// </summary>
        int stage = 0;

        public GameObject root;
        public UIInput inputUniqId;
        public UILabel serverLabel;

        public UILabel labelBlockText;
        public GameObject objBlock;
        [SerializeField]
        private GameObject logo;
        private Vector3 logoStartPos;
        [SerializeField]
        private Vector3 logoBottomPos;
        [SerializeField]
        private Vector3 logoMiddlePos;      
        [SerializeField]
        private float logoSpeed = 0.5f;
        [Header("Social Buttons")]
        public GameObject objBtnFb;
        public GameObject objBtnVk;
        public GameObject objBtnOk;

        /// <summary>
        /// Picks a slot per button for InitSocialKey. When FENNOVO_Localization.isRussianRegion is
        /// false (isRussianLocal true) only objBtnFb is shown, centred; otherwise objBtnFb is
        /// hidden and, if UISocialMenu_Odnoklassniki.checkActiveStat is true, objBtnVk and objBtnOk
        /// share the row left and right, else objBtnVk alone is centred.
        /// </summary>
        private void EnableSocialKeys()
        {
            bool isRussianLocal = !FENNOVO_Localization.isRussianRegion;
            bool isStaticCheck = UISocialMenu_Odnoklassniki.checkActiveStat;

            if (isRussianLocal)
            {
                InitSocialKey(objBtnFb, 0);
                InitSocialKey(objBtnVk, -1);
                InitSocialKey(objBtnOk, -1);
            }
            else
            {
                InitSocialKey(objBtnFb, -1);
                if (isStaticCheck)
                {
                    InitSocialKey(objBtnVk, 1);
                    InitSocialKey(objBtnOk, 2);
                }
                else
                {
                    InitSocialKey(objBtnVk, 0);
                    InitSocialKey(objBtnOk, -1);
                }
            }
        }

        /// <summary>
        /// Slot codes: a negative pos hides the button, 0 makes it a 290-wide centred button, 1 and
        /// 2 make it 190 wide at 108 units left or right of centre; all sit at height -382 with the
        /// ico child moved to match the width.
        /// </summary>
        private void InitSocialKey(GameObject obj, int pos)
        {
            if (pos < 0)
            {
                GeneralPrefs.SetObjActive(obj, false);
                return;
            }
            GeneralPrefs.SetObjActive(obj);
            if (pos == 0)
            {
                obj.GetComponent<UIWidget>().width = 290;
                obj.transform.localPosition = Vector3.up * (-382);
                obj.transform.Find("ico").localPosition = Vector3.right * (-111);
            }
            else
            {
                obj.GetComponent<UIWidget>().width = 190;
                obj.transform.Find("ico").localPosition = Vector3.right * (-61);
                if (pos == 1)
                    obj.transform.localPosition = Vector3.up * (-382) + Vector3.right * (-108);
                else
                    obj.transform.localPosition = Vector3.up * (-382) + Vector3.right * (108);
            }
        }

        void Awake()
        {
            // Fills inputUniqId with the device identifier and shows the current server API
            // address in serverLabel.
            inputUniqId.value = UnicID.generateDeviceUniqueIdentifier(true);
            logoStartPos = logo.transform.localPosition;
            serverLabel.text = AppplicationData.server_api;
        }

        void OnEnable()
        {
            bool isEn = LocalizationManager.CurrentLanguage == "English";

            UICommonDialog.HideDialog();

            // The block overlay is only hidden here; showing it is left to Update, which checks
            // the cooldown every frame.
            if (Player.cooldownBlock <= 0)
            {
                GeneralPrefs.SetObjActive(objBlock, false);
            }

            if (isClearPlayerOnEnable)
                Player.ResetPlayer();

            // Restores the stage 0 layout directly, without the ChangeStage animation, so the
            // screen reopens on the new-game button each time it is enabled.
            if (button_enter.gameObject.activeSelf)
                button_enter.gameObject.SetActive(false);
            if (!button_enter_back.gameObject.activeSelf)
                button_enter_back.gameObject.SetActive(true);
            if (!button_newgame.gameObject.activeSelf)
                button_newgame.gameObject.SetActive(true);
            if (button_newgame_back.gameObject.activeSelf)
                button_newgame_back.gameObject.SetActive(false);

            button_newgame_root.transform.localPosition = button_newgame_start;

            if (login_panel.gameObject.activeSelf)
                login_panel.gameObject.SetActive(false);

            if (error_text.gameObject.activeSelf)
                error_text.gameObject.SetActive(false);

            stage = 0;
            UI.CommonPanel.UICommonPanel.is_show_upgrade_animation = false;

            if (password_forget.gameObject.activeSelf)
                password_forget.gameObject.SetActive(false);

            login_fail_counter = 0;

            // Saved credentials come back from the same PlayerPrefs keys Submit writes; missing
            // keys give empty fields.
            login_label.value = PlayerPrefs.GetString("Login", string.Empty);
            password_label.value = PlayerPrefs.GetString("Pass", string.Empty);

            EnableSocialKeys();
        }
        private float blockResetTest = 60;
        void Update()
        {
            if (GeneralPrefs.isLoaded)
                {
                    // While the cooldown is positive the overlay text is rebuilt every frame from
                    // it, a reason is appended only when blockReasonText is longer than one
                    // character, and both new-game tween objects are hidden.
                    if (Player.cooldownBlock > 0) {
                    labelBlockText.text = StringTools.GetBlockbanString(Player.cooldownBlock);
                    if (Player.blockReasonText.Length > 1)
                        labelBlockText.text += "\nПричина: " + Player.blockReasonText;

                    GeneralPrefs.SetObjActive(objBlock);
                    GeneralPrefs.SetObjActive(taNewGame.gameObject, false);
                    GeneralPrefs.SetObjActive(taNewGameOk.gameObject, false);

                    // Counts down only while blocked; each time it reaches 0 it is set back to 60,
                    // the main menu component is reset with SetNull and a MainMenuRequest is
                    // queued through ActionManager.RequestAdd.
                    blockResetTest -= Time.deltaTime;
                    if (blockResetTest <= 0)
                    {
                        blockResetTest = 60;
                        ActionManager.Instance.State.GetSceneComponent<UI.MainMenu.UIMainMenu>().SetNull();
                        ActionManager.RequestAdd(() =>
                        {
                            ActionManager.request_pool_static.GetRequest<GameCore.Net.MainMenuRequest>().Send(true);
                        }
                        );
                    }


                }
                else if (objBlock.activeSelf)
                    {
                        // Runs once when the cooldown ends, since hiding objBlock makes this
                        // branch false afterwards; the main scene is then re-initialised.
                        GeneralPrefs.SetObjActive(objBlock, false);
                        ActionManager.Instance.State.InitMainScene();
                    }
                }

        }

        /// <summary>
        /// Handles only 0 to 1 and 1 to 0; stage is updated before the animation starts, so a call
        /// made mid-animation sees the new stage. Any other pair does nothing.
        /// </summary>
        IEnumerator ChangeStage(int new_stage)
        {
            if (stage == 0 && new_stage == 0)
            {
                yield break;
            }

            if (stage == 0 && new_stage == 1)
            {
                stage = 1;

                if (!login_panel.gameObject.activeSelf)
                    login_panel.gameObject.SetActive(true);

                if (button_newgame.gameObject.activeSelf)
                    button_newgame.gameObject.SetActive(false);
                if (!button_newgame_back.gameObject.activeSelf)
                    button_newgame_back.gameObject.SetActive(true);
                if (!button_enter.gameObject.activeSelf)
                    button_enter.gameObject.SetActive(true);
                if (button_enter_back.gameObject.activeSelf)
                    button_enter_back.gameObject.SetActive(false);

                float timer = 0;
                while (timer < 1)
                {
                    // timer advances at twice real time, so the slide takes about half a second;
                    // Vector3.Lerp clamps the last step, which can push timer past 1.
                    timer += Time.deltaTime * 2;

                    button_newgame_root.transform.localPosition = Vector3.Lerp(button_newgame_start, button_newgame_end, timer);
                    login_panel.GetComponent<TweenAlpha>().Sample(timer, true);

                    yield return 0;
                }

                yield break;
            }

            if (stage == 1 && new_stage == 0)
            {
                stage = 0;

                if (!login_panel.gameObject.activeSelf)
                    login_panel.gameObject.SetActive(true);

                if (error_text.gameObject.activeSelf)
                    error_text.gameObject.SetActive(false);

                if (!button_newgame.gameObject.activeSelf)
                    button_newgame.gameObject.SetActive(true);
                if (button_newgame_back.gameObject.activeSelf)
                    button_newgame_back.gameObject.SetActive(false);
                if (button_enter.gameObject.activeSelf)
                    button_enter.gameObject.SetActive(false);
                if (!button_enter_back.gameObject.activeSelf)
                    button_enter_back.gameObject.SetActive(true);

                float timer = 0;
                while (timer < 1)
                {
                    timer += Time.deltaTime * 2;
                    // Same animation run backwards with 1 - timer; the panel stays active and ends
                    // faded out rather than being deactivated.
                    button_newgame_root.transform.localPosition = Vector3.Lerp(button_newgame_start, button_newgame_end, 1 - timer);
                    login_panel.GetComponent<TweenAlpha>().Sample(1 - timer, true);
                    login_panel.alpha = Mathf.Lerp(0, 1, 1 - timer);
                    yield return 0;
                }
            }
        }

        /// <summary>
        /// Runs only in stage 1: counts the failure and fades error_text from full alpha over about
        /// 10 seconds. Squaring timer keeps the start slow: halfway, at timer 0.5, alpha is still
        /// 0.75. The label is left active at alpha 0.
        /// </summary>
        IEnumerator ShowError()
        {
            if (stage == 1)
            {
                login_fail_counter++;

                if (!error_text.gameObject.activeSelf)
                    error_text.gameObject.SetActive(true);

                float timer = 0;
                while (timer < 1)
                {
                    timer += Time.deltaTime * 0.1f;

                    error_text.alpha = Mathf.Lerp(1, 0, timer * timer);
                    yield return 0;
                }
            }
        }

        /// <summary>
        /// One button serves both steps: in stage 0 it opens the form, in stage 1 it submits.
        /// </summary>
        public void ShowLoginForm()
        {
            if (stage == 0)
            {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                StartCoroutine(ChangeStage(1));
            }
            else
            {
                Submit();
            }
        }

        public void ShowInput()
        {
            if (StateMachine.TBSL != null)
            {
                Debug.Log("StateMachine.TBSL.HideLoading");
                StateMachine.TBSL.HideLoading();
            }
            // Exactly one of the two new-game tweens is shown, chosen by
            // OK_AdditionalTool.isInstallFromOk, and restarted from its start.
            bool isOk = OK_AdditionalTool.isInstallFromOk;
            GeneralPrefs.SetObjActive(taNewGame.gameObject, !isOk);
            GeneralPrefs.SetObjActive(taNewGameOk.gameObject, isOk);
            if (isOk)
                GeneralPrefs.PlayTweenAnimationFromStart(taNewGameOk);
            else
                GeneralPrefs.PlayTweenAnimationFromStart(taNewGame);
            
            // Calling Update right away lets an active block hide both tweens again in the same
            // frame.
            Update();
        }

        public void HideInput()
        {
            GeneralPrefs.SetObjActive(taNewGame.gameObject, false);
            GeneralPrefs.SetTweensToNull(true, taNewGame);
            GeneralPrefs.SetObjActive(taNewGameOk.gameObject, false);
            GeneralPrefs.SetTweensToNull(true, taNewGameOk);
        }

        public void ShowWrongPass()
        {
            // StartCoroutine cannot run on an inactive object, so the error fade is only started
            // while the screen is active.
            if (gameObject.activeSelf)
                StartCoroutine(ShowError());
        }

        public void LoginSubmit()
        {
            password_label.isSelected = true;
        }

        public void SubmitDone()
        {
            // An empty login is ignored; an empty password is still submitted.
            if (string.IsNullOrEmpty(login_label.value))
                return;

            Submit();
        }

        public void Submit()
        {
            AudioManager.PlaySound(AudioManager.SoundList.Login);
            // Credentials are stored before the request so OnEnable can refill them next time. A
            // Login request is queued only if none is already pending, so repeated presses do not
            // stack.
            PlayerPrefs.SetString("Login", login_label.value);
            PlayerPrefs.SetString("Pass", password_label.value);

            if (!ActionManager.HasRequest(ActionManager.RequestTypes.Login))
                ActionManager.RequestClass_add(ActionManager.RequestTypes.Login, login_label.value, password_label.value);
        }

        public void NewGame()
        {
            AppsFlyerTrackerCallbacks.ResetAppsFlyer();
            Data.Player.is_saved_player = false;
            AudioManager.PlaySound(AudioManager.SoundList.Login);

            // A new-game request is queued only when ActionManager has no requests listed at all.
            if (ActionManager.RequestsInList() == 0)
                ActionManager.RequestClass_add(ActionManager.RequestTypes.LoginNewGame);
        }
        public void OnSwitchServer()
        {
            AppplicationData.SwitchServer();
            serverLabel.text = AppplicationData.server_api;
        }
        public void PasswordForget()
        {
            Log.Write("Password forget");
        }

        public void CloseApp()
        {
            Application.Quit();
        }

        public void OnLogout()
        {
            ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu_ExitGame);
        }
        public void LoginVK()
        {
            // Sets the flag that UILoading.BlockLogin checks before covering the screen with its
            // black overlay.
            UILoading.isLoginSocialNetworks = true;
            LogDisplay.LogD(1, "Login throw VK");
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            UISocialMenu_v2.inst.VK.OnLogIn();
        }

        public void LoginOK()
        {
            LogDisplay.LogD(1, "Login throw OK");
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            // The login call is passed as the callback of StateMachine.CustomSceneUnloading rather
            // than run directly.
            StateMachine.CustomSceneUnloading(new EventDelegate(OK_AdditionalTool.Login));
        }
        public void LoginFB()
        {
            LogDisplay.LogD(1, "Login throw FB");
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.Instance.State.GetSceneComponent<UISocialMenu_v2>().FaceB.OnLogIn();
        }
        public void BtnTestOkLogin()
        {
            Log.WriteToScreen("Login As OK");
            OK_AdditionalTool.Login();
        }
    }
}

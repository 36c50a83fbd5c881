/*
 * Loads the settings scene and sends profile, language and clan-language changes, then applies
 * each reply to the UI. All four public entry points share one coroutine, with RequestType
 * choosing how the reply is handled. The requested language is stored in a field when the request
 * is sent and used only if the server answers with "success". The coroutine captures
 * ActionManager.Request_number, waits for the reply and the scene, and drops the result if a newer
 * request has started.
 */
using UnityEngine;
using System.Collections;
using GameCore.Common;
using GameCore.Data;
using I2.Loc;
using GameCore.UI.MainMenu;
using MiniJSON;
using GameCore.UI.Notification;
using GameCore.UI;
using GameCore.UI.CommonPanel;
using GameCore.UI.Clan;

namespace GameCore.Net
{
    public class SettingsRequest : MonoBehaviour
    {
        /// <summary>
        /// Holds the requested language until the reply arrives; a later SwitchLang call overwrites
        /// it.
        /// </summary>
        private I2.Loc.FENNOVO_Localization.Langs newLang;
        private I2.Loc.FENNOVO_Localization.Langs newClanLang;

        public void SendSettings()
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/profile/settings", null, RequestType.Main));
        }

        /// <summary>
        /// Sends only the fields that were given. An empty or null name or password is left out,
        /// and gender -1 means no change.
        /// </summary>
        public void SaveSettings(string name, string password, int gender)
        {
            // With no change at all, no request is made.
            if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(password) && gender == -1)
            {
                return;
            }
            
            WWWForm form = new WWWForm();
            
            if (!string.IsNullOrEmpty(name))
            {
                form.AddField("name", name);
            }

            if (!string.IsNullOrEmpty(password))
            {
                form.AddField("password", password);
            }

            // Only 0 and 1 are sent. For name "", password "x", gender 2 the form holds only
            // password, and the request still goes out.
            if( gender == 0 || gender == 1)
            {
                form.AddField("gender", gender);
            }
            
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/profile/settings", form, RequestType.Profile));
        }

        public void SwitchLang(I2.Loc.FENNOVO_Localization.Langs newLangVal)
        {
            newLang = newLangVal;
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/profile/changeLang?lang=" + I2.Loc.FENNOVO_Localization.LangsToServerValue(newLang), null, RequestType.Lang));
        }

        public void SwitchClanLang(I2.Loc.FENNOVO_Localization.Langs newLangVal)
        {
            newClanLang = newLangVal;
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/changeLang?lang=" + I2.Loc.FENNOVO_Localization.LangsToServerValue(newClanLang), null, RequestType.ClanLang));
        }

        enum RequestType { Main, Profile, Lang, ClanLang }

        IEnumerator ProcessRequest(string url, WWWForm form, RequestType RT)
        {
            int Request_number = ActionManager.Request_number;
            // The scene load begins before the request, so both proceed while the coroutine waits.
            StateMachine.LoadScene("UISettingsPanel");

            JSONWWW www_ = new JSONWWW(url, form);
            while (www_.processing)
                yield return 0;

            JSONObject response = www_.GetResponse();

            www_.Dispose();

            // Waits in V_waitfor_scene steps until UISettingsPanel is ready for this request
            // number.
            while (!ActionManager.Instance.State.SceneReady("UISettingsPanel", Request_number))
                yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
            if (Request_number != ActionManager.Request_number)
                yield break;

            if (response != null)
            {

                if (RT == RequestType.Main)
                {
                    UISettingsPanel.PanelData data = new UISettingsPanel.PanelData();
                    // Only the presence of "success" matters here; its value is not read.
                    if (response.ContainsKey("success"))
                    {
                        data.nameExist = true;
                    }
                    else
                    {
                        data.nameExist = false;
                    }

                    if (response.ContainsKey("settings"))
                    {
                        // free_save comes from the server, while gender and name are taken from
                        // the local Player data.
                        JSONObject settings = response.GetObject("settings");
                        data.free_save = settings.GetInt("free_changes");
                        data.gender = Player.gender;
                        data.name = Player.player_name;
                        ActionManager.Instance.State.GetScene("UISettingsPanel").GetComponent<UISettingsPanel>().Show(data);
                    }
                    
                }
                else if (RT == RequestType.Profile)
                {
                    // A profile save counts as successful whenever the reply has no "error" key;
                    // the panel then closes and a MainMenu request is queued.
                    if (!response.ContainsKey("error"))
                    {
                        UINotification.ShowNotification(UINotification.NotificationType.SavePlayer, ScriptLocalization.Get("Настройки вашего персонажа были успешно изменены"));
                        ActionManager.Instance.State.GetScene("UISettingsPanel").GetComponent<UISettingsPanel>().Hide();
                        ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
                    }
                }

                
                else if (RT == RequestType.Lang)
                {
                    if (response.ContainsKey("success"))
                    {
                        // The local language changes first, so the footer, language switcher and
                        // settings panel refresh in the new language.
                        FENNOVO_Localization.ChangeLang(newLang);
                        UICommonPanel.inst.SetDefaultFooter();
                        UISwitchLang.Activate();
                        UISettingsPanel.UpdateCurrentLang();
                    }
                }


                else if (RT == RequestType.ClanLang)
                {
                    if (response.ContainsKey("success"))
                    {
                        // The clan language is applied only to the clan UI; the player's own
                        // language is untouched.
                        UISwitchLang.ActivateClan(newClanLang);
                        UIClanMain.inst.SwitchLang(newClanLang);
                    }
                }
            }

            // Also reached after a null response, but not after a stale request.
            ActionManager.is_request_wait = false;
        }

    }
}

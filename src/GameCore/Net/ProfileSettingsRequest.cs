/*
 * Drives the profile settings screens: it loads the settings panel and the name and gender change
 * pages, submits password changes and logs out. Each public method builds an optional form and
 * starts ProcessRequest, which waits for the JSON reply, routes it by its first recognised key to
 * the matching setter on UIProfileSettings and shows the settings state. Logout and password
 * change both answer with a success key, so the IsLogout field, set by SendProfileSettings_logout,
 * tells the two apart and is cleared whenever a request coroutine finishes.
 */
using System.Collections;
using MiniJSON;
using UnityEngine;
using GameCore.Data;
using GameCore.Common;
using static GameCore.Common.StateMachine;
using GameCore.UI;
using GameCore.UI.ProfileSettings;

namespace GameCore.Net
{
    public class ProfileSettingsRequest : MonoBehaviour
    {
        public void SendProfileSettings()
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/profile/settings", null));
        }

        public void SendProfileSettings_name()
        {
            SendProfileSettings_name(null);
        }

        /// <summary>
        /// A null name only fetches the current name-change data; a non-null name is sent as the
        /// name form field to the same endpoint, so one path both shows and submits the change.
        /// </summary>
        public void SendProfileSettings_name(string new_name)
        {
            if (new_name == null)
            {
                StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/profile/changeName", null));
                return;
            }
            Debug.Log("Новое имя: " + new_name);
            WWWForm form = new WWWForm();
            form.AddField("name", new_name);
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/profile/changeName", form));
        }

        public void SendProfileSettings_gender()
        {
            SendProfileSettings_gender(false);
        }

        /// <summary>
        /// With Is_change false no form is sent and only the gender page data is fetched; true
        /// sends change=1 to the same endpoint.
        /// </summary>
        public void SendProfileSettings_gender(bool Is_change)
        {
            if (Is_change == true) {
                WWWForm form = new WWWForm();
                form.AddField("change", "1");
                StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/profile/changeGender", form));
                return;
            }
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/profile/changeGender", null));
        }

        /// <summary>
        /// Marks that the next success reply belongs to logout; it is reset at the end of each
        /// ProcessRequest, whatever the reply was.
        /// </summary>
        private bool IsLogout = false;

        public void SendProfileSettings_pass()
        {
            SendProfileSettings_pass(null);
        }

        /// <summary>
        /// A null password sends nothing at all, so the parameterless overload has no effect;
        /// otherwise the password goes in the pwd form field.
        /// </summary>
        public void SendProfileSettings_pass(string new_pass)
        {
            if (new_pass == null)
            {
                return;
            }
                Debug.Log("Новое пароль");
                WWWForm form = new WWWForm();
                form.AddField("pwd", new_pass);
                StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/profile/changePassword", form));
        }
        public void SendProfileSettings_logout()
        {
            IsLogout = true;
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/auth/logout", null));
        }
        /// <summary>
        /// A null form is passed to JSONWWW unchanged. A null reply, or one with no recognised key,
        /// skips every branch but still clears IsLogout.
        /// </summary>
        IEnumerator ProcessRequest(string url, WWWForm form)
        {
            JSONWWW www = new JSONWWW(url, form);
            while (www.processing) { yield return 0; }

            JSONObject response = www.GetResponse();
            www.Dispose();

            if (response != null)
            {
                if (response.ContainsKey("settings"))   // показать настройки
                {
                    UIProfileSettings.PanelData panelData = new UIProfileSettings.PanelData();

                    JSONObject settings = response.GetObject("settings");
                    panelData.player_id = settings.GetInt("player_id");
                    ActionManager.Instance.State.GetSceneComponent<UIProfileSettings>().Set(panelData);
                    ActionManager.Instance.State.state = GameState.ProfileSettings;
                }
                else if (response.ContainsKey("change_name_data"))
                {
                    UIProfileSettings.PanelData_name panelData = new UIProfileSettings.PanelData_name();

                    JSONObject settings = response.GetObject("change_name_data");
                    panelData.name = settings.GetString("name");
                    panelData.change_count = settings.GetInt("change_count");
                    panelData.gold = settings.GetInt("gold");
                    ActionManager.Instance.State.GetSceneComponent<UIProfileSettings>().Set_name(panelData);
                    ActionManager.Instance.State.state = GameState.ProfileSettings;
                }
                else if (response.ContainsKey("change_gender_data"))
                {
                    UIProfileSettings.PanelData_gender panelData = new UIProfileSettings.PanelData_gender();

                    JSONObject settings = response.GetObject("change_gender_data");
                    panelData.gender = settings.GetInt("gender");
                    panelData.change_count = settings.GetInt("change_count");
                    panelData.gold = settings.GetInt("gold");
                    ActionManager.Instance.State.GetSceneComponent<UIProfileSettings>().Set_gender(panelData);
                    ActionManager.Instance.State.state = GameState.ProfileSettings;
                }
                else if (response.ContainsKey("success"))
                {
                   // On logout the game returns to the login state and the success value is not
                   // read; otherwise the reply is taken as a password change result and its
                   // success boolean is shown on the settings panel.
                   if (IsLogout)
                    {
                        Debug.Log("Разлогинимся");
                        ActionManager.Instance.State.state = GameState.Login;
                    }
                    else
                    {
                    UIProfileSettings.PanelData_pass panelData = new UIProfileSettings.PanelData_pass();
                    panelData.success = response.GetBoolean("success");
                    ActionManager.Instance.State.GetSceneComponent<UIProfileSettings>().Set_pass(panelData);
                    ActionManager.Instance.State.state = GameState.ProfileSettings;
                    }

                }
            }
            IsLogout = false;
        }
    }
}

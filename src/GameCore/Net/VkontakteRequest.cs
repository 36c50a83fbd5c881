/*
 * Sends social-login account requests to the game server and handles their JSON replies. Each
 * public method except SendVkAttachToken starts the ProcessRequest coroutine on this component;
 * that one hands the token to LoginRequest instead. ProcessRequest waits for the download and
 * drops replies that arrive after Common.ActionManager.Request_number has changed. It clears
 * ActionManager.is_request_wait on network errors and after a current reply has been read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameCore.Data;
using MiniJSON;

namespace GameCore.Net
{
    public class VkontakteRequest : MonoBehaviour
    {
        /// <summary>
        /// Tells ProcessRequest which call a reply belongs to; it is read only by the switch on
        /// successful replies.
        /// </summary>
        enum RequestType : int
        {
            Restore,
            Attach,
            Rewrite,
            Detach,
            LoginOK
        }

        public void LoginVkRestorePlayer(string token)
        {
            WWWForm form = new WWWForm();
            form.AddField("access_token", token);
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/auth/vkLogin", form, RequestType.Restore, false));
        }

        public void SendVkAttachToken(string token)
        {
            LogDisplay.LogD(1, "VK rew SendVkAttachToken");
            // No coroutine is started here; the token goes to the shared new-game path with the
            // "vk" provider tag.
            LoginRequest.inst.SendNewGame("vk", token);
        }

        public void SendRewriteVkAttachToken(string token)
        {
            WWWForm form = new WWWForm();
            form.AddField("access_token", token);
            form.AddField("rewrite", 1);
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/auth/vkAttachToken", form, RequestType.Rewrite, false));
        }

        public void SendVkDetachToken()
        {
            // A null form makes ProcessRequest build a ManagedWWW from the URL alone instead of
            // posting form fields.
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/auth/vkDetachToken", null, RequestType.Detach, false));
        }

        public void SendLoginOK(string token)
        {
            WWWForm form = new WWWForm();
            form.AddField("access_token", token);
            // isNewGame is true only here, so only this call plays the black flash transition
            // before the request is sent.
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/auth/ok", form, RequestType.LoginOK, true));
        }



        /// <summary>
        /// Returns -1 when the key is absent, which keeps a missing field apart from a stored zero;
        /// GetResStr and GetResBol fall back to an empty string and false instead.
        /// </summary>
        private int GetResInt(string dataName, JSONObject responce)
        {
            if (responce.ContainsKey(dataName))
            {
                return responce.GetInt(dataName);
            }
            else
            {
                return -1;
            }
        }

        private string GetResStr(string dataName, JSONObject responce)
        {
            if (responce.ContainsKey(dataName))
            {
                return responce.GetString(dataName);
            }
            else
            {
                return "";
            }
        }

        private bool GetResBol(string dataName, JSONObject responce)
        {
            if (responce.ContainsKey(dataName))
            {
                return responce.GetBoolean(dataName);
            }
            else
            {
                return false;
            }
        }
        
        IEnumerator ProcessRequest(string url, WWWForm form, RequestType RT, bool isNewGame)
        {
            if( isNewGame )
                Common.ActionManager.Instance.State.Flash.PlayForward(Common.ActionManager.Instance.State.state, false, 0f, Color.black);

            // Captures the global request counter before waiting; if the counter changes during
            // the download, the reply is treated as stale and discarded further down.
            int Request_number = Common.ActionManager.Request_number;

            Tools.Log.WriteToScreen("url = {0}", url);

            url = JSONWWW.UrlFinalizer(url);

            ManagedWWW www_ = (form == null) ? new ManagedWWW(url) : new ManagedWWW(url, form);

            while (www_.processing)
                yield return 0;

            Tools.Log.WriteToScreen("url = {0}", www_.text);

            // On a network error the request is flagged for resending and the wait flag is
            // cleared; the response body is never parsed.
            if (!string.IsNullOrEmpty(www_.error))
            {
                Debug.Log(www_.error);

                Common.ActionManager.is_need_resend = true;
                Common.ActionManager.is_request_wait = false;

                yield break;
            }

            // A stale reply leaves here without being parsed and without clearing is_request_wait.
            if (Request_number != Common.ActionManager.Request_number)
                yield break;

            JSONObject json = JSONObject.Parse(www_.text);
            www_.Dispose();

            // The payload is read from a top-level "response" object, and an "error" key inside it
            // is checked before "success".
            JSONObject response = json.GetObject("response");
            Tools.Log.WriteToScreen("response = " + response.ToString() );

            if( response.ContainsKey("error") )
            {
                JSONObject error = response.GetObject("error");

                if (error.GetInt("code") == 153)
                {
                    //00 Юзер с таким email'ом уже зарегистрирован//
                }
                else if (error.GetInt("code") == 154)
                {
                    //01 Юзер с такой страницей вк уже зарегистрирован//
                }
                if (error.GetInt("code") == 155)
                {
                    //Юзер с таким страницей ОК уже зарегистрирован//
                }
            }
            else if( response.ContainsKey("success") )
            {
                switch (RT)
                {
                    case RequestType.Restore:
                    case RequestType.Attach:
                    case RequestType.Rewrite:
                        break;
                    case RequestType.Detach:
                        break;
                    case RequestType.LoginOK:
                        break;
                }
            }

            if( response.ContainsKey("attached") )
            {
            }

            // Reached for error, success and neutral replies alike, so the wait flag is cleared
            // whenever a current, error-free download was received.
            Common.ActionManager.is_request_wait = false;
        }
    }
}

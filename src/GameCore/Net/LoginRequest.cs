/*
 * Runs the authentication calls: login with credentials, VK token, new game with an optional
 * social token, session restore, logout and an access-token login. Each builds a WWWForm (logout
 * sends none) and starts ProcessRequest. ProcessRequest can fade the screen to black, sends
 * through ManagedWWW, and on a network error asks for a resend. A server error shows the
 * wrong-password panel, a ban timer, or returns to the Login state. An auth_info reply sets up the
 * player and goes either to the intro fight or to a queued main-menu request. A success reply
 * clears the session and reloads the main menu.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using GameCore.Data;
using GameCore.Tools;
using GameCore.UI;
using GameCore.UI.Fight;
using GameCore.UI.Login;
using GameCore.Common;
using I2.Loc;


namespace GameCore.Net
{
	public class LoginRequest : MonoBehaviour 
	{
        /// <summary>
        /// Resolved through ActionManager.Request&lt;LoginRequest&gt;() on every access; no
        /// instance is cached here.
        /// </summary>
        public static LoginRequest inst
        {
            get
            {
                return ActionManager.Request<LoginRequest>();
            }
        }

		public void Send(string login, string password)
		{
            // On the release server an unlisted device is refused before any request is built: the
            // wait flag is cleared and the error sound plays.
            if (AppplicationData.checkReleseServer && !AppplicationData.checkAdminDevice)
            {
                Debug.LogError("Девайс не до бавлен список доверенных устройств");
                ActionManager.is_request_wait = false;
                AudioManager.PlaySound(AudioManager.SoundList.LoginError);
                return;
            }

            WWWForm form = new WWWForm();
            form.AddField("login", login);
            form.AddField("password", password);

            form.AddField("version", Player.App_version);

            LogDisplay.LogD(1, "Login Send login-pass");

            StartCoroutine(ProcessRequest(Data.AppplicationData.server_api + "/api/auth/login", form, false, RequestType.login));

            // Set right after the coroutine starts, so it is in place before the reply is handled.
            FENNOVO_Localization.prepareAuthSwitching=true;
		}

        public void SendVkontakte(string token)
        {
            WWWForm form = new WWWForm();
            form.AddField("access_token", token);
            Debug.Log("111");
            form.AddField("version", Player.App_version);

            LogDisplay.LogD(1, "Login SendVkontakte");

            StartCoroutine(ProcessRequest(Data.AppplicationData.server_api + "/api/auth/vk", form, false, RequestType.other));
        }

        public void SendNewGame()
        {
            // Delegates with a null token; that null is what marks the request as having no social
            // login.
            SendNewGame(string.Empty, null);
        }

        public void SendNewGame(string socialTypePrefix, string token)
        {
            StateMachine.timerCustomUnloading = 0.15f;
            // Null token means no social login. The flag and the extra form field below both
            // depend only on that null check.
            GameCore.UI.UILoading.isLoginSocialNetworks = token != null ? true : false;
            if (token != null) Log.WriteToScreen("SendNewGame = "+socialTypePrefix);

            string referal = GoogleApi.CheckRefferalSecond();
            referal = referal.Replace(" ", "_"); 
            Log.Write("referal = {0}", referal);
            string url = AppplicationData.server_api + "/api/auth/start";
            // The current language is added as a lang query parameter, converted to the server's
            // value.
            url = NetHelper.AddGetParam(url, "lang", FENNOVO_Localization.LangsToServerValue(FENNOVO_Localization.currentLang));


            // The form starts with the Google Play parameters and then gets system info added.
            WWWForm form = StringTools.UrlAddGooglePlayParams();
            form = StringTools.FormAddSystemInfo(form);
            
            if (token != null)
            {
                LogDisplay.LogD(1, "form.AddField = " + socialTypePrefix + "_access_token");
                // The field name is built from the prefix; for example, prefix "vk" gives the
                // field "vk_access_token".
                form.AddField(socialTypePrefix + "_access_token", token);
            }
            else
                Log.Write("token NOT attached");

            if (token != null)
            {
                LogDisplay.LogD(1, "Login new game = " + socialTypePrefix);
            }
            else
            {
                LogDisplay.LogD(1, "Login new game witohut TOKEN");
            }

            // isNewGame is true and the type is login, so the black fade runs and is reversed at
            // the end of ProcessRequest.
            StartCoroutine(ProcessRequest(url, form, true, RequestType.login));
            wait_check_refferal = true;
        }

        /// <summary>
        /// Consumed by the first non-error reply, which then stores CheckRefferalSecond = 1 in
        /// PlayerPrefs.
        /// </summary>
        private bool wait_check_refferal = false;

        public void SendRestore()
        {
            string referal = GoogleApi.CheckRefferalSecond();

            WWWForm form = new WWWForm();
            // Sends the saved auth_id and auth_hash from PlayerPrefs; the scene version goes in
            // the query string.
            form.AddField("id", PlayerPrefs.GetInt("auth_id").ToString());
            form.AddField("hash", PlayerPrefs.GetString("auth_hash").ToString());

            UnityEngine.Debug.Log("============================================================= RESTORE DATA !!!");
            UnityEngine.Debug.Log(PlayerPrefs.GetInt("auth_id").ToString());

            LogDisplay.LogD(1, "Login SendRestore");

            StartCoroutine(ProcessRequest(Data.AppplicationData.server_api + "/api/auth/restore?version=" + ActionManager.Instance.versScenes, form, false, RequestType.other));
        }

		public void SendExit()
		{
            Player.highlight_invation = false;
            LogDisplay.LogD(1, "Login SendExit");

			// auth_id is removed before logout so later restores do not reuse it; SendRestore
			// reads this key.
			PlayerPrefs.DeleteKey("auth_id");
			StartCoroutine(ProcessRequest(Data.AppplicationData.server_api+ "/api/auth/logout", null, false, RequestType.logout));
		}

        public void SendLoginOK(string token)
        {
            WWWForm form = new WWWForm();
            form.AddField("access_token", token);

            LogDisplay.LogD(1, "Login SendLoginOK");

            // A new-game request of type other: on a server error the fade is reversed in the
            // error branch, not at the end.
            StartCoroutine(ProcessRequest(Data.AppplicationData.server_api + "/api/auth/ok", form, true, RequestType.other));
        }
        
        /// <summary>
        /// login enables the final fade reversal and is passed on as the flag for
        /// MainMenuRequest.Send; other makes the error branch reverse the fade instead; logout gets
        /// neither.
        /// </summary>
        enum RequestType { logout, login, other }
        
        IEnumerator ProcessRequest(string url, WWWForm form, bool isNewGame, RequestType RT)
		{
            LogDisplay.LogD(1, "Login ProcessRequest = "+url);
            if (isNewGame)
            {
                // The black fade starts before the request; each early exit below calls
                // PlayReverse when isNewGame is set.
                ActionManager.Instance.State.Flash.PlayForward(false, 0f, Color.black);
            }

			int Request_number = ActionManager.Request_number;
			
			Debug.Log(url);
            // The finalized URL is used for the request and for the "login" check in the error
            // branch.
            url = JSONWWW.UrlFinalizer(url);
			ManagedWWW www_ = form == null ? new ManagedWWW(url) : new ManagedWWW(url, form); 

            Debug.Log("plus " + url);

			while (www_.processing)
			{
				yield return 0;
			}

            LogDisplay.LogD(1, "SERVER ANSWER = " + www_.text);

            Log.WriteToScreen("url = {0} = {1}", url, www_.text);
            Debug.Log("url = " + www_.text);

            LogDisplay.LogD(1, "Login ProcessRequest 1");
            // A transport error asks for a resend, frees the request slot, undoes the fade and
            // stops before any parsing.
            if (!string.IsNullOrEmpty(www_.error))
            {
                LogDisplay.LogD(1, "WWW ERROR = " + www_.error);
                Debug.Log(www_.error);
				ActionManager.is_need_resend = true; 
				ActionManager.is_request_wait = false;

                if (isNewGame)
                {
                    ActionManager.Instance.State.Flash.PlayReverse("PlayReverse 1");
                }

				yield break;
            }

            LogDisplay.LogD(1, "Login ProcessRequest 2");

  

			// A newer request superseded this one: only the fade is undone, and the flags are left
			// as they are.
			if (Request_number != ActionManager.Request_number)
			{
                if (isNewGame)
                {
                    ActionManager.Instance.State.Flash.PlayReverse("PlayReverse 2");
                }

				yield break;
			}


            LogDisplay.LogD(1, "Login ProcessRequest 3");


			MiniJSON.JSONObject json = MiniJSON.JSONObject.Parse(www_.text); 
			www_.Dispose();
			
			// All server fields are read from the nested "response" object.
			MiniJSON.JSONObject response = json.GetObject("response");
			
			if (response.ContainsKey("error"))
			{
				MiniJSON.JSONObject error = response.GetObject("error"); 
				bool is_change_state = true;
				int code = error.GetInt("code");
                Debug.Log(error.GetString("description") + "  " + code);
                LogDisplay.LogD(1, "Login ProcessRequest error " + code);

				
				if (code == 400)  // auth_wrong_login 
				{
                    ActionManager.Instance.State.GetSceneComponent<UILogin>().ShowWrongPass(); 
				}
				else if (code == JSONWWW.ErrorPlayerBanned)
				{
                    // A ban switches to PlayerBlock only if banned_time is present;
                    // is_change_state then stops the switch to Login below.
                    if (error.ContainsKey("banned_time"))
                    {
                        Player.SetTimerBlock(error.GetInt("banned_time"));
                        ActionManager.Instance.State.state = StateMachine.GameState.PlayerBlock;
                        is_change_state = false;
                    }
				}
				else if (error.ContainsKey("message"))
				{
					Debug.Log(error.GetString("message"));
				}

                // Matches on the URL text: "/api/auth/login" plays the sound, "/api/auth/start"
                // does not.
                if(url.Contains("login"))
                    AudioManager.PlaySound(AudioManager.SoundList.LoginError);

                if (is_change_state)
				    ActionManager.Instance.State.state = StateMachine.GameState.Login;

                // Only other-type new-game requests undo the fade here; login-type ones reach the
                // final reversal further down.
                if (isNewGame && RT == RequestType.other)
                {
                    ActionManager.Instance.State.Flash.PlayReverse("PlayReverse 5");
                }
				
			}
			else
			{
                // Any non-error reply unblocks the login UI before its content is checked.
                UILoading.inst.UnblockLogin();

                if (wait_check_refferal)
                {
                    wait_check_refferal = false;
                    PlayerPrefs.SetInt("CheckRefferalSecond", 1);
                }

                if(response.ContainsKey("auth_info"))
				{

					Player.InitAuthInfo(response.GetObject("auth_info"));

                    // сделано для Web
					if (string.IsNullOrEmpty(Player.phpsessid)) //  Web
					{
						// No session id after auth_info: asks for a resend, drops auth_id, undoes
						// the fade and stops.
						ActionManager.is_need_resend = true; 
						ActionManager.is_request_wait = false;

						Log.Write("Ответ не содержит идентификатор сессии");
						PlayerPrefs.DeleteKey("auth_id");


                        if (isNewGame)
                        {
                            ActionManager.Instance.State.Flash.PlayReverse("PlayReverse 3");
                        }


						yield break;
					}
					else
					{
                        // Waits for the fade to finish before changing state.
                        while (ActionManager.Instance.State.Flash.is_in_play_sv)
                        {
                            yield return new WaitForSeconds(0.1f);
                        }

                        // A new game whose reply has first_attack goes straight into the intro
                        // fight. Everything else queues the main-menu request and exits early.
                        if (isNewGame && response.ContainsKey("first_attack"))
                        {
                            ActionManager.Instance.State.state = StateMachine.GameState.Fight;
                            ActionManager.Instance.State.GetScene("UIFight").GetComponent<UIFight>().SetIntro(UIFight.IntroState.Begin);
                        }
                        else
                        {
						    // Queued through RequestAdd rather than sent directly; is_request_wait
						    // is cleared so the queue can move on.
						    ActionManager.RequestAdd(()=> ActionManager.Request<MainMenuRequest>().Send(false));
                            ActionManager.is_request_wait = false;
                            yield break;
                        }
					}
				}
				else if(response.ContainsKey("success"))
				{
                    // success: marks the player as saved and clears the session id before a fresh
                    // main-menu load.
                    Player.is_saved_player = true;
					Player.phpsessid = null;

                    // The screen fades forward and the loop waits until the fade stops. Then the
                    // stored session is cleared before MainMenuRequest is sent.
                    ActionManager.Instance.State.Flash.PlayForward(ActionManager.Instance.State.state, false, 0f, Color.black);
                    while (ActionManager.Instance.State.Flash.is_in_play_sv)
                    {
                        yield return new WaitForSeconds(0.1f);
                    }

                    Debug.Log("========================== B");
                    ActionManager.Instance.State.ClearPHPSESSID();

                    // The flag tells MainMenuRequest whether this reply came from a login-type
                    // request.
                    ActionManager.Instance.request_pool.GetRequest<MainMenuRequest>().Send(RT==RequestType.login);
				}
			}

            LogDisplay.LogD(1, "Login ProcessRequest finished");

            // The final fade reversal runs for new-game requests of type login.
            if (isNewGame && RT != RequestType.other)
            {
                ActionManager.Instance.State.Flash.PlayReverse("PlayReverse 4");
            }

			// The shared exit frees the request slot for the error and success paths that reach
			// it.
			ActionManager.is_request_wait = false;
        }

    }
}

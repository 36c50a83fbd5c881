/*
 * Drives the social-login menu. SendMain loads the UISocialMenu_v2 scene if it is missing, then
 * checks VK, OK and FB in that order, picks the first network that has both a live session and a
 * stored token, and logs out sessions that have no token. Attach, detach and login calls all post
 * to "/api/auth/" + socialKey endpoints through ProcessRequest. ProcessRequest either opens the
 * comparison view, logs out a network on error 169, or on "success" runs the stored callback or
 * loads auth info and then queues another SendMain. The callbacks live in fields, so a newer call
 * replaces one still pending.
 */
using UnityEngine;
using System;
using System.Collections;
using GameCore.Common;
using GameCore.Data;
using GameCore.UI;
using MiniJSON;
using GameCore.Tools;
using GameCore.UI.Notification;

namespace GameCore.Net
{
	public class SocialMenuRequest : MonoBehaviour
	{
		/// <summary>
		/// Read from the static instance on every access, so it is null until the social menu scene
		/// has loaded.
		/// </summary>
		GameCore.UI.UISocialMenu_v2 scene { get { return GameCore.UI.UISocialMenu_v2.inst; } }

		/// <summary>
		/// Set by SendAttachToken and invoked by ProcessRequest only for an Attach request that
		/// succeeds. callbackDettach plays the same role for Detach.
		/// </summary>
		Action callbackAttach;
		Action callbackDettach;

		public void SendMain()
		{
			try
			{
				Log.Write("SocialMenuRequest = SendMain");
				
				// Without the scene there is nothing to inspect, so the scene is loaded first and
				// SendMain runs again once it is ready.
				if (scene == null)
				{
					StartCoroutine(ProcessSceneThenMain());
					return;
				}
				
				var newActivity = UISocialMenu_v2.SocialActivity.None;
				var directChange = false;
				
				Log.Write("Check VK " + scene.VK.isLoggedIn);
				// VK is checked first, so newActivity is still None here and only the token length
				// decides. A token of length 0 or 1 counts as absent, and in that case a live VK
				// session is logged out.
				if( newActivity == UISocialMenu_v2.SocialActivity.None && Player.social_VkontakteToken.Length > 1)
				{
					Log.Write("A VK = " + scene.VK.isLoggedIn);
					if(scene.VK.isLoggedIn)
					{
						newActivity = UISocialMenu_v2.SocialActivity.Vkontakte;
					}else
					{
						
					}

				}else
				{
					Log.Write("B VK = " + scene.VK.isLoggedIn);
					if(scene.VK.isLoggedIn) 
					{
						scene.VK.OnLogOut(true);
					}
				}
				
				Log.Write("Check OK " + scene.OK.isLoggedIn);
				// OK is only considered if VK was not chosen.
				if( newActivity == UISocialMenu_v2.SocialActivity.None && Player.social_OdnoklassnikiToken.Length > 1)
				{
					Log.Write("A ОК = " + scene.OK.isLoggedIn);
					if(scene.OK.isLoggedIn) 
					{
						newActivity = UISocialMenu_v2.SocialActivity.Odnoklassniki;
					}else
					{

					}
				}else
				{
					Log.WriteToScreen("B ОК = " + scene.OK.isLoggedIn);
					// The token check keeps a valid OK session logged in when this branch was
					// skipped only because VK had already been chosen.
					if(scene.OK.isLoggedIn && Player.social_OdnoklassnikiToken.Length <= 1)
					{
						scene.OK.OnLogOut(true);
					}
				}
				
				Log.Write("Check OK Finished! " + newActivity);

				Log.Write("Check FB " + scene.FaceB.isLoggedIn);
				// Facebook also requires the logged-in user_id to equal the stored token, compared
				// case-insensitively. On a mismatch it shows a notification and logs out.
				if( newActivity == UISocialMenu_v2.SocialActivity.None && Player.social_FacebookToken.Length > 1)
				{
					Log.Write("A FB = " + scene.FaceB.isLoggedIn);
					if(scene.FaceB.isLoggedIn)
					{
						if(string.Compare(scene.FaceB.user_id, Player.social_FacebookToken, true) == 0)
						{
							newActivity = UISocialMenu_v2.SocialActivity.Facebook;
						}else
						{
							UINotification.ShowNotification(UINotification.NotificationType.SavePlayer, "FB: WRONG USER ID [" + scene.FaceB.user_id + "] == [" + Player.social_FacebookToken + "]");
							scene.FaceB.OnLogOut(true);
						}
						
					}else
					{
						
					}
				}else
				{
					// This logout runs whenever the branch above is skipped, including when VK or
					// OK was already chosen while a Facebook token is stored.
					Log.Write("B FB = " + scene.FaceB.isLoggedIn);
					if(scene.FaceB.isLoggedIn)
					{
						scene.FaceB.OnLogOut(true);
					}
				}
				
				Log.Write("Check FB Finished! " + newActivity);

				if (!directChange)//Сцена подключения нужна всегда
				{
					// Passing true makes the scene coroutine clear ActionManager.is_request_wait
					// after the activity is set.
					InitScene(newActivity, true);
				}
				else
				{
					ActionManager.is_request_wait = false;
					
				}
			}catch(Exception e)
			{
				// Exceptions are only logged. This path does not clear
				// ActionManager.is_request_wait.
				Log.Write("EXCEPTION !!!! " + e.Message);
			}
		}

		enum RequestType {LoadChar, Attach, Detach}
		public enum SocialType {None, OK, VK, FB}

		public void SendAttachToken(string socialKey, string token, SocialType SType, Action callback)	// popup about change progress
		{
			SendAttachToken(false, socialKey, token, SType, callback);
		}

		public void SendAttachTokenForce(string socialKey, string token, SocialType SType, Action callback)		// attach to ANOTHER social account, replace character data
		{
			SendAttachToken(true, socialKey, token, SType, callback);
		}
		
		/// <summary>
		/// Shared body of both public attach calls. isForce only adds rewrite=1 to the form.
		/// </summary>
		void SendAttachToken(bool isForce, string socialKey, string token, SocialType SType, Action callback)
		{
			StateMachine.timerCustomUnloading = 0.15f;
			callbackAttach = callback;


			WWWForm form = new WWWForm();
			form.AddField("access_token", token);
			form.AddField("version", Player.App_version);
			if(isForce)
			{
				form.AddField("rewrite", 1);
			}
			
			// Only whether the token is empty is logged; its value is masked.
			Log.Write("access_token [" + (string.IsNullOrEmpty(token) ? "empty" : "***") + "]");
			Log.Write("version [" + Player.App_version + "]");

			StartCoroutine( ProcessRequest(
				AppplicationData.server_api + "/api/auth/" + socialKey + "AttachToken",
				form,
				RequestType.Attach,
				SType,
				false
				) );
		}

		public void SendDettachToken(string socialKey, SocialType SType, Action callback)
		{
			// Sends no form. On success only callbackDettach runs, then SendMain is queued.
			callbackDettach = callback;
			
			
			StartCoroutine( ProcessRequest(
				AppplicationData.server_api + "/api/auth/" + socialKey + "DetachToken",
				null,
				RequestType.Detach,
				SType,
				false
				) );
		}

		/// <summary>
		/// On success ProcessRequest passes the response's auth_info to Player.InitAuthInfo.
		/// </summary>
		public void SendLoadChar(string socialKey, string token, SocialType SType)
		{
			WWWForm form = new WWWForm();
			form.AddField("access_token", token);
			form.AddField("version", Player.App_version);

			StartCoroutine( ProcessRequest(
				AppplicationData.server_api + "/api/auth/" + socialKey + "Login",
				form,
				RequestType.LoadChar,
				SType,
				false
				) );
		}

		IEnumerator ProcessRequest(string url, WWWForm form, RequestType RT, SocialType SType, bool isNewGame)
		{
			if(isNewGame)
			{
				ActionManager.Instance.State.Flash.PlayForward(ActionManager.Instance.State.state, false, 0, UnityEngine.Color.black);
			}
			
			int Request_number = ActionManager.Request_number;
			Log.Write("SNet: url = {0}", url);
			JSONWWW www = new JSONWWW(url, form);

			while (www.processing) { yield return 0; }
			JSONObject response = www.GetResponse(); www.Dispose();

            // A null response sets the resend flag and leaves without clearing is_request_wait or
            // calling any callback.
            if (response == null)
            {
                Log.Write("response is null - resending");
                ActionManager.is_need_resend = true;
                yield break;
            }

			Log.Write("SNet: request = {0} = " + RT, response.ToString());
			Log.Write("=SNet=");
			
			// This is checked before "error", so an Attach reply with "attached" always opens the
			// Comparison view built from the other character's data.
			if( RT == RequestType.Attach && response.ContainsKey("attached") )
			{
				Log.Write("SNet Attached!");
				scene.otherChar = new UISocialMenu_v2.OtherCharacter(response.GetObject("attached"), SType);

				scene.Set(UISocialMenu_v2.SocialActivity.Comparison);
			}else
			if(response.ContainsKey("error"))
			{
				Log.WriteToScreen("SNet: error = {0}", response.ToString());
				JSONObject error = response.GetObject("error");

				if(error.ContainsKey("code"))
				{
					int errorCode = error.GetInt("code");

					// For error 169 the network named by SType is logged out and a tooltip reports
					// that the hero is tied to another account on that network. With
					// SocialType.None the name stays empty and nothing is logged out.
					if(errorCode == 169)
					{
						var go = string.Empty;

						switch(SType)
						{
						case SocialType.OK:
							go = "Одноклассники";
							scene.OK.OnLogOut(true);
							break;

						case SocialType.VK:
							go = "Вконтакте";
							scene.VK.OnLogOut(true);
							break;

						case SocialType.FB:
							go = "FaceBook";
							scene.FaceB.OnLogOut(true);
							break;
						}

						GameCore.UI.Tooltip.UITooltip.Show("Герой " + Player.player_name + " привязан к другой учетной записи " + go + ". Попробуйте еще раз.");
					}
				}
			}else
			if(response.ContainsKey("success"))
			{
				// OK

				Log.Write("SNet: RESEND MAIN 1");
				// A throwing callback or InitAuthInfo is caught here, so SendMain is still queued
				// afterwards.
				try
				{
				if( RT == RequestType.Attach && callbackAttach != null)
				{
					Log.Write("callbackAttach");
					callbackAttach();

				}else if( RT == RequestType.Detach && callbackDettach != null)
				{

					Log.Write("callbackDetach");
					callbackDettach();
	
				}else if( RT == RequestType.LoadChar)
				{
					Log.Write("LoadChar");
					// Logs the session values before and after InitAuthInfo, masked where MaskStr
					// is used.
					DebugPlayer();
					Player.InitAuthInfo(response.GetObject("auth_info"));
					DebugPlayer();
				}
				}catch(Exception e)
				{
					Log.Write("EXCEPTION !!!! " + e.Message);
				}


				Log.Write("SNet: RESEND MAIN 2");
				// Queues a fresh SendMain so the menu re-evaluates all three networks after the
				// change.
				ActionManager.RequestAdd(new Action(()=>{
					ActionManager.Request<SocialMenuRequest>().SendMain();
				}));
			}else
			{
				Log.Write("SNet: NOT !!! RESEND MAIN =(");
			}

			// Reached for every non-null response, whichever branch ran.
			ActionManager.is_request_wait = false;
		}

		void DebugPlayer()
		{
			Log.WriteToScreen("Player.user_hash = " + MaskStr(Player.user_hash));
			Log.WriteToScreen("Player.phpsessid = " + MaskStr(Player.phpsessid));
			Log.WriteToScreen("Player.user_id = " + ReturnStr(Player.user_id.ToString()));
		}

		/// <summary>
		/// Null-safe string for logging, returning "null" for a null value.
		/// </summary>
		string ReturnStr(string v)
		{
			if(v == null) 
			{
				return "null";
			}

			return v;
		}

		/// <summary>
		/// Reveals only whether the value is null, never its contents.
		/// </summary>
		string MaskStr(string v)
		{
			if(v == null) 
			{
				return "null";
			}

			return "***";
		}

		void InitScene(UISocialMenu_v2.SocialActivity activity, bool isNeedFinishRequest)
		{
			Log.WriteToScreen("SOCIAL = InitScene = " + activity);
			StartCoroutine( ProcessSceneLoadingRequest(activity, isNeedFinishRequest));
		}

		/// <summary>
		/// Polls every V_waitfor_scene seconds until the scene reports ready. By then scene is
		/// non-null, so SendMain takes its normal path.
		/// </summary>
		IEnumerator ProcessSceneThenMain()
		{
			StateMachine.LoadScene("UISocialMenu_v2");
			while(!ActionManager.Instance.State.SceneReady("UISocialMenu_v2"))
			{
				yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
			}
			SendMain();
		}

		IEnumerator ProcessSceneLoadingRequest(UISocialMenu_v2.SocialActivity activity, bool isNeedFinishRequest)
		{
			StateMachine.LoadScene("UISocialMenu_v2");
			
			while(!ActionManager.Instance.State.SceneReady("UISocialMenu_v2"))
			{
				yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
			}
			
			// The state is set to AuthorizationVk whichever activity was chosen.
			scene.Set(activity);
			ActionManager.Instance.State.state = StateMachine.GameState.AuthorizationVk;
			
			
			if(isNeedFinishRequest)
			{
				ActionManager.is_request_wait = false;
			}
		}
	}
}

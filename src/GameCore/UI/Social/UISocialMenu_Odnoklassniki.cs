/*
 * Unity component behind the Odnoklassniki entry of the social menu, whose button handlers forward
 * to OK_AdditionalTool and SocialMenuRequest. Login runs through
 * StateMachine.CustomSceneUnloading. Logout asks for confirmation when the player record holds a
 * token, and then detaches the token on the server before logging out locally. After
 * OK_AdditionalTool has filled friendObjectList, OnGetFriendsFinished builds one UISocialMenu_v2
 * row per friend and queues a main-menu refresh. Avatars are downloaded by a coroutine on this
 * component.
 */
using UnityEngine;
using System.Collections;
using GameCore.UI.Social;
using GameCore.Common;
using GameCore.Net;
using GameCore.Tools;
using GameCore.UI.Notification;
using com.playGenesis.VkUnityPlugin;
using I2.Loc;
using GameCore.UI.Login;
using GameCore.Data;
using Odnoklassniki;
using System;

//OKGame ODNOKLASSNIKI
namespace GameCore.UI.Social
{
	public class UISocialMenu_Odnoklassniki : MonoBehaviour
	{
		public static Vector2 icoSize = new Vector2(60, 60);
		public static Vector3 icoPos = new Vector3(-210, -53, 0);
		public Sprite IcoButton;
		public bool isFriendsPanel = false;

		public string token
		{
			get
			{
				return OK_AdditionalTool.token;
			}
		}

		public static string title
		{
			get
			{
				return I2.Loc.ScriptLocalization.Get("Одноклассники");
			}
		}

		public static string userName
		{
			get
			{
				return OK_AdditionalTool.userName;
			}
		}

		public static bool checkActiveStat
		{
			get
			{
				// Gives false on the iOS player, because checkPlatformSuuport returns false there.
				return SystemInfo.systemMemorySize >= 0 && checkPlatformSuuport;
			}
		}
		static bool checkPlatformSuuport
		{
			get
			{
				if (RuntimePlatform.IPhonePlayer == Application.platform)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}

		public bool isLoggedIn
		{
			get
			{
				Log.WriteToScreen("ODNOKLASSNIKI isLoggedIn??");
				if (OK_AdditionalTool.isLoggedIn)
				{
					Log.WriteToScreen("ODNOKLASSNIKI isLoggedIn!!");
					// The getter has a side effect: if the player record holds a token (length
					// over 1) but the cached name is shorter than 2 characters, the name is
					// fetched again into the social menu's logged-in label.
					if (Data.Player.social_OdnoklassnikiToken.Length>1 && OK_AdditionalTool.userName.Length<2)
					{
						Log.WriteToScreen("ODNOKLASSNIKI LOOSING NAME! TRY TO RESTORE!!");
						OK_AdditionalTool.SetNameToLabel(ActionManager.Instance.State.GetSceneComponent<UISocialMenu_v2>().getSocialLoggedInName,"Имя: {0}");
					}
					Log.WriteToScreen("ODNOKLASSNIKI isLoggedIn return true");
					return true;
				}
				return false;
			}
		}

		void OnDisable()
		{
			isFriendsPanel = false;
		}

		public void OnLogIn()
		{
			Log.Write("ODNOKLASSNIKI = OnLogIn");
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

			// Login is passed as a delegate to the scene-unloading routine rather than called
			// directly.
			StateMachine.CustomSceneUnloading(new EventDelegate(OK_AdditionalTool.Login));
		}

		public void OnRewrite()
		{
			Log.WriteToScreen("ODNOKLASSNIKI = OnRewrite");
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			// Force-attaches the current OK access token under the key "ok", with no completion
			// callback.
			ActionManager.Request<SocialMenuRequest>().SendAttachTokenForce("ok", OK.AccessToken, SocialMenuRequest.SocialType.OK, null);
		}

		public void OnLoadChar()
		{
			Log.WriteToScreen("ODNOKLASSNIKI = OnLoadChar");
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			ActionManager.Request<SocialMenuRequest>().SendLoadChar("ok", OK.AccessToken, SocialMenuRequest.SocialType.OK);
		}

		public void OnLogOut()
		{
			OnLogOut(false);
		}

		public void OnLogOut(bool isForced)
		{
			Log.Write("ODNOKLASSNIKI = OnLogOut");
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			// Confirmation is only asked when not forced and a token is stored; otherwise the
			// local logout runs at once.
			if(!isForced && Data.Player.social_OdnoklassnikiToken.Length>1)
			{
				Action okClick = () =>
				{
					AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
					Debug.Log("Покидаем клан ");
					// The server detach is queued through RequestAdd, with LogoutOk as its
					// completion, so the local logout follows the detach.
					GameCore.Common.ActionManager.RequestAdd(() => 
						{
							ActionManager.Request<SocialMenuRequest>().SendDettachToken("ok", SocialMenuRequest.SocialType.OK, OK_AdditionalTool.LogoutOk);
						}
					);
				};

				Action noClick = () =>
				{
					AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
					Debug.Log("Передумал покидать");
				};

				// noClick is passed before okClick, matching the label order main_no then
				// main_yes.
				ActionManager.Instance.ShowYesNo(string.Format(I2.Loc.ScriptLocalization.Get("Выйти из соцсети"), I2.Loc.ScriptLocalization.Get("Одноклассники")), noClick, okClick, true, false, true, I2.Loc.ScriptLocalization.main_no, I2.Loc.ScriptLocalization.main_yes);
			}
			else
			{
				OK_AdditionalTool.LogoutOk();
			}
		}

		public void OnGameGroup()
		{
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			OK_AdditionalTool.GoToGroup();
		}

		public void OnFriends()
		{

		}

		public void OnHideFriends()
		{
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			isFriendsPanel = false;
			GameCore.Common.ActionManager.RequestAdd(() => 
				{
					ActionManager.Request<SocialMenuRequest>().SendMain();
				}
			);
		}

		public void Suggest()
		{
			OK_AdditionalTool.Suggest();
		}

		public void OnGetFriendsFinished()
		{
			// Set before the rows are built, so it stays true even if building throws.
			isFriendsPanel = true;
			try
			{
				// The list is prepared first, then each friend object gets a new row through
				// InitFriend and is bound with OdnoklassnikiFriendComponent.Set.
				UISocialMenu_v2.inst.PrepareList();
				for (int i = 0; i < OK_AdditionalTool.friendObjectList.Count; i++)
				{
					UnityEngine.GameObject go = ActionManager.Instance.State.GetSceneComponent<UISocialMenu_v2>().InitFriend();
					Log.WriteToScreen("OK FRIENDS step 3-1");
					go.GetComponent<OdnoklassnikiFriendComponent>().Set(OK_AdditionalTool.friendObjectList[i]);
					Log.WriteToScreen( "OK FRIENDS step 3-2");
				}
			}
			catch (Exception ex)
			{
				// An exception stops row building but is only logged, so the refresh below is
				// still queued.
				Log.WriteToScreen("OK OnGetFriendsCompleted EXCEPTION !!!! " + ex.Message);
			}
			Log.WriteToScreen("OK FRIENDS step 5");
			GameCore.Common.ActionManager.RequestAdd(() => 
				{
					ActionManager.Request<SocialMenuRequest>().SendMain();
				}
			);
		}

		#region File downloading
		/// <summary>
		/// Download from web image texture and change sprite (socialComponent.sprAvatar) for avatar people
		/// </summary>
		public void StartProcessLoadImage(string url,OdnoklassnikiFriendComponent comp)
		{
			Log.WriteToScreen("Load photo ? " + url);
			// Runs as a coroutine of this MonoBehaviour, so it stops if this GameObject is
			// deactivated.
			StartCoroutine(ProcessLoadImage(url,comp));
		}

		/// <summary>
		/// Download from web image texture and change sprite (socialComponent.sprAvatar) for avatar people
		/// </summary>
		public IEnumerator ProcessLoadImage(string url,OdnoklassnikiFriendComponent comp)
		{
			Log.WriteToScreen("Load photo = " + url);
			WWW imgRes = new WWW(url);
			// Suspends until the download completes.
			yield return imgRes;
			UnityEngine.Texture2D mainTexture = imgRes.texture;
			Log.WriteToScreen("Load photo format = " + mainTexture.format);
			Log.WriteToScreen("Load photo width = " + mainTexture.width);
			// Images 50 pixels wide or narrower count as no avatar and leave the existing sprite
			// and color unchanged; for example, a 100-pixel photo is applied, a 50-pixel one is
			// not.
			if(mainTexture.width>50)
			{
				// Uses the whole texture with a bottom-left pivot; the color is then set to opaque
				// white so the sprite shows untinted.
				comp.sprAvatar.sprite2D = UnityEngine.Sprite.Create(mainTexture, new Rect(0, 0, mainTexture.width, mainTexture.height), Vector2.zero);
				comp.sprAvatar.color = new Color(1,1,1,1);
				Log.WriteToScreen("Load photo finished");
			}
			else
			{
				Log.WriteToScreen("Load photo NO AVATAR (size < 50)");
			}
			
			yield break;
		}
		#endregion
	}
}

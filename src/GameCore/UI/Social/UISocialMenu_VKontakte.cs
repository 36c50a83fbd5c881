/*
 * Unity component behind the VKontakte entry of the social menu, built on the shared VkApi
 * instance. Awake subscribes once to the plugin's login and logout events, and the handlers also
 * call it so that subscription exists before use. On login, callbackLogin runs ActionVkLogin,
 * which fetches the current user, caches the name in a static field and then starts a new game,
 * refreshes the menu or attaches the token. The group buttons check membership and then join the
 * group or open its page. The friend list comes from apps.getFriendsList. Every API callback first
 * passes through CheckVkError, which forces a logout on error code 5.
 */
using UnityEngine;
using System.Collections.Generic;
using GameCore.UI.Social;
using GameCore.Common;
using GameCore.Net;
using GameCore.Tools;
using GameCore.UI.Notification;
using com.playGenesis.VkUnityPlugin;
using I2.Loc;
using GameCore.UI.Login;
using GameCore.Data;

namespace GameCore.UI.Social
{
	/// <summary>
	/// Class for support Vkontakte
	/// </summary>
	public class UISocialMenu_VKontakte : MonoBehaviour
	{
		public static Vector2 icoSize = new Vector2(60, 60);
		public static Vector3 icoPos = new Vector3(-210, -53, 0);
		/// <summary>
		/// OnGameGroup uses this id; OnVkGroup uses vkGroupId, which also selects the join
		/// completion callback.
		/// </summary>
		private const string godlandsGroupId = "78616012";
		public const string vkGroup = "club78616012";
		private const string vkGroupId = "113142782";

		/// <summary>
		/// The last group chosen in OnGroup and read back in OnCheckGroupMember, so overlapping
		/// group checks would share one value.
		/// </summary>
		private string groupId = string.Empty;
		/// <summary>
		/// Static, so it is shared by every instance; both users.get callbacks write it as last
		/// name then first name.
		/// </summary>
		private static string userNameValue;
		public Sprite IcoButton;
		public GameObject brickGroups;
		public bool isFriendsPanel = false;
		List<com.playGenesis.VkUnityPlugin.VKUser> friends = new List<com.playGenesis.VkUnityPlugin.VKUser>();
		/// <summary>
		/// Label and format saved by UpdateNameLabel for use in UpdateLabelCallback once the
		/// response arrives.
		/// </summary>
		private UILabel labelToUpdateName;
		private string formToUpdateName;

		/// <summary>
		/// The callback that is called when the vkontakte log in
		/// </summary>
		[System.NonSerialized]
		public System.Action callbackLogin = null;

		/// <summary>
		/// The callback that is called when the vkantakte logout
		/// </summary>
		[System.NonSerialized]
		public System.Action callbackLogout = null;

		/// <summary>
		/// Guards Awake so the event handlers are added only once.
		/// </summary>
		private bool isAwaked;

		/// <summary>
		/// Gets the token.
		/// </summary>
		public string token
		{
			get
			{
				return vkapi.ReturnToken();
			}
		}

		/// <summary>
		/// Gets the user identifier.
		/// </summary>
		public string userId
		{
			get
			{
				return com.playGenesis.VkUnityPlugin.VkApi.CurrentToken.user_id;
			}
		}

		/// <summary>
		/// Gets the name of the title (title = "ВКонтакте").
		/// </summary>
		public static string title
		{
			get
			{
				return I2.Loc.ScriptLocalization.Get("ВКонтакте");
			}
		}

		/// <summary>
		/// Gets the name of the user.
		/// </summary>
		public static string userName
		{	
			get
			{
				// Null becomes empty, so callers can test Length without a null check.
				if(userNameValue==null)
					return string.Empty;
				return userNameValue;
			}
		}

		/// <summary>
		/// Gets the vkapi.
		/// </summary>
		/// <value>The vkapi.</value>
		private VkApi vkapi
		{
			get
			{
				return VkApi.VkApiInstance;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is logged in or not.
		/// </summary>
		public bool isLoggedIn
		{
			get
			{
				if (vkapi.IsUserLoggedIn)
				{
					// If the cached name is under 2 characters (for example, empty before any
					// users.get), an asynchronous name refresh starts; true is returned without
					// waiting for it.
					if(userName.Length<2)
					{
						Log.WriteToScreen("UISocialMenu_VKontakte: send update name");
						UpdateNameLabel(ActionManager.Instance.State.GetSceneComponent<UISocialMenu_v2>().getSocialLoggedInName,"Имя: {0}");

					}
					return true;
				}
				return false;
			}
		}


		void OnDisable()
		{
			isFriendsPanel = false;
		}

		/// <summary>
		/// Raises the vkontakte log in event.
		/// </summary>
		public void OnLogIn()
		{
			LogDisplay.LogD(1, "VK OnLogIn");
			Awake();
			// Cleared before both login and logout.
			com.playGenesis.VkUnityPlugin.VkApi.VkSetts.forceOAuth=false;
			// CallbackLogIn runs this once the plugin reports a successful login.
			callbackLogin = ActionVkLogin;
			StateMachine.CustomSceneUnloading(new EventDelegate(vkapi.Login));
		}

		/// <summary>
		/// Raises the vkontakte rewrite event.
		/// </summary>
		public void OnRewrite()
		{
			Awake();
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			ActionManager.Request<SocialMenuRequest>().SendAttachTokenForce("vk",vkapi.ReturnToken(),SocialMenuRequest.SocialType.VK,null);
		}

		/// <summary>
		/// Raises the load char event (it opens panel for load char)
		/// </summary>
		public void OnLoadChar()
		{
			Awake();
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			ActionManager.Request<SocialMenuRequest>().SendLoadChar("vk",vkapi.ReturnToken(),SocialMenuRequest.SocialType.VK);
		}


		/// <summary>
		/// Raises the vkontakte log out event. 
		/// </summary>
		public void OnLogOut()
		{
			OnLogOut(false);
		}

		/// <summary>
		/// Raises the vkontakte logout event.
		/// </summary>
		/// <param name="isForced">If set to <c>true</c> is forced (true - no question have you really delete)</param>
		public void OnLogOut(bool isForced)
		{
			Awake();
			// The same confirmation rule as the other social networks: asked only when not forced
			// and a token is stored.
			if(!isForced && Data.Player.social_VkontakteToken.Length>1)
			{
				System.Action okClick = () =>
				{
					AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
					Debug.Log("Покидаем клан ");
					GameCore.Common.ActionManager.RequestAdd(() => 
						{
							// OnLogOutFromVk is the completion, so the plugin logout follows the
							// server detach.
							ActionManager.Request<SocialMenuRequest>().SendDettachToken("vk",SocialMenuRequest.SocialType.VK, OnLogOutFromVk);
						}
					);
				};

				System.Action noClick = () =>
				{
					AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
					Debug.Log("Передумал покидать");
				};
				ActionManager.Instance.ShowYesNo(string.Format(I2.Loc.ScriptLocalization.Get("Выйти из соцсети"), I2.Loc.ScriptLocalization.Get("ВКонтакте")), noClick, okClick, true, false,true, I2.Loc.ScriptLocalization.main_no, I2.Loc.ScriptLocalization.main_yes);
			}
			else
			{
				OnLogOutFromVk();
			}
		}

		/// <summary>
		/// Raises the vkontakte logout event.
		/// </summary>
		private void OnLogOutFromVk()
		{
			Awake();
			com.playGenesis.VkUnityPlugin.VkApi.VkSetts.forceOAuth=false;
			vkapi.Logout();
			// The menu is reset to SocialActivity.None only if its GameObject is active.
			if(UISocialMenu_v2.inst.gameObject.activeSelf)
				UISocialMenu_v2.inst.Set(UISocialMenu_v2.SocialActivity.None);
		}

		public void OnVkGroup()
		{
			OnGroup(vkGroupId);
		}

		public void OnGameGroup()
		{
			OnGroup(godlandsGroupId);
		}

		private void OnGroup(string newVal)
		{
			groupId = newVal;
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			// When logged in, membership is checked through the API; otherwise the public page
			// opens. Calling isLoggedIn can also start the name refresh.
			if(isLoggedIn)
			{
				VKRequest request = null;
				request = new VKRequest { url = "groups.isMember?group_id="+groupId, CallBackFunction = OnCheckGroupMember };

				vkapi.Call(request);
			}
			else OpenVkURL("vk.com/public" + groupId);
		}

		public void OnFriends()
		{
			// Asks for up to 25 invitable friends with the photo_100 field, pinned to API version
			// 5.44, with the current access token appended.
			VKRequest request = new VKRequest
			{ url = "apps.getFriendsList?extended=1&count=25&type=invite&fields=photo_100&v=5.44&access_token=" + com.playGenesis.VkUnityPlugin.VkApi.CurrentToken.access_token, CallBackFunction = OnGetFriendsCompleted };
			vkapi.Call(request);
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

		//function for receive information about user2
		public void ActionVkLogin()
		{
			VKRequest request = new VKRequest
			{ url = "users.get?fields=photo_100&v=5.29&access_token=" + com.playGenesis.VkUnityPlugin.VkApi.CurrentToken.access_token, CallBackFunction = GetCurrentUserDataFinish };
			vkapi.Call(request);
		}

		public void GetCurrentUserDataFinish(VKRequest arg1)
		{
			if (CheckVkError(arg1))
				return;
			
			// The response is a list whose first element is the current user.
			var jsonResult = MiniJSON.Json.Deserialize(arg1.response) as Dictionary<string, object>;
			List<object> items1 = (List<object>)jsonResult["response"];

			VKUser user = VKUser.Deserialize(items1[0]);
			userNameValue = user.last_name + " " + user.first_name;

			// While the login screen is active, a new game is requested with the token. Otherwise,
			// a stored VK token (over 1 character) only refreshes the main menu, and no stored
			// token attaches the current one.
			if(ActionManager.Instance.State.GetSceneComponent<UILogin>().gameObject.activeSelf)
			{
				LogDisplay.LogD(1, "VK LOGIN STEP 3");
				GameCore.Common.ActionManager.RequestAdd(() => 
					{
						ActionManager.Request<LoginRequest>().SendNewGame("vk", vkapi.ReturnToken());
					}
				);
			}
			else
			{
				LogDisplay.LogD(1, "VK LOGIN STEP 3-2");
				if(Player.social_VkontakteToken.Length>1)
				{
					GameCore.Common.ActionManager.RequestAdd(() => 
						{
							ActionManager.Request<SocialMenuRequest>().SendMain();
						}
					);
				}
				else
				{
					GameCore.Common.ActionManager.RequestAdd(() => 
						{
							ActionManager.Request<SocialMenuRequest>().SendAttachToken("vk",vkapi.ReturnToken(),SocialMenuRequest.SocialType.VK,null);
						}
					);
				}
			}
		}

		//scene is not loaded!
		public void UpdateNameLabel(UILabel label,string form)
		{
			// Both values are kept in fields because the label is filled asynchronously in
			// UpdateLabelCallback.
			labelToUpdateName = label;
			formToUpdateName = form;
			VKRequest request = new VKRequest
			{ url = "users.get?fields=photo_100&v=5.29&access_token=" + com.playGenesis.VkUnityPlugin.VkApi.CurrentToken.access_token, CallBackFunction = UpdateLabelCallback };
			vkapi.Call(request);
		}
		public void UpdateLabelCallback(VKRequest arg1)
		{
			if (CheckVkError(arg1))
				return;

			// With no saved label or format it returns before parsing, so the cached name is not
			// updated either.
			if(labelToUpdateName==null || formToUpdateName==null)
				return;

			var jsonResult = MiniJSON.Json.Deserialize(arg1.response) as Dictionary<string, object>;
			List<object> items1 = (List<object>)jsonResult["response"];

			VKUser user = VKUser.Deserialize(items1[0]);
			userNameValue = user.last_name + " " + user.first_name;

			// With the form "Имя: {0}", the label shows that prefix followed by the cached name.
			labelToUpdateName.text = string.Format(formToUpdateName,userName);
		}
		#region VK server/client interaction
		#region get friends
		//function for receive information about user friends
		private void OnGetFriendsCompleted(VKRequest arg1)
		{
			if (CheckVkError(arg1))
				return;
			
			var jsonResult = MiniJSON.Json.Deserialize(arg1.response) as Dictionary<string, object>;
			Debug.Log(arg1.response);
			// Here the response is an object holding an items list and a count; only items.Count
			// is used afterwards.
			Dictionary<string, object> jsonst2 = (Dictionary<string, object>)jsonResult["response"];
			List<object> items = (List<object>)jsonst2["items"];
			long count = (long)jsonst2["count"];

			Log.WriteToScreen("VK FRIENDS COUNT = " + items.Count);

			try
			{
				// The old friends are cleared and the list prepared before any row is added; each
				// friend is deserialized and assigned to the invite script of a new row.
				friends.Clear();
				Log.WriteToScreen("VK FRIENDS step 1");
				UISocialMenu_v2.inst.PrepareList();
				Log.WriteToScreen("VK FRIENDS step 2");
				foreach (var obj in items)
				{
					friends.Add(VKUser.Deserialize(obj));
				}
				Log.WriteToScreen("VK FRIENDS step 3");
				for (int i = 0; i < friends.Count; i++)
				{
					UnityEngine.GameObject go = ActionManager.Instance.State.GetSceneComponent<UISocialMenu_v2>().InitFriend();
					Log.WriteToScreen("VK FRIENDS step 3-1");
					go.GetComponent<SocialPanelFriendInviteScript>().friend = friends[i];
					Log.WriteToScreen("VK FRIENDS step 3-2");
				}
				Log.WriteToScreen("VK FRIENDS step 4");
				// The flag and the refresh come only after every row is built; an exception skips
				// both.
				isFriendsPanel = true;
				GameCore.Common.ActionManager.RequestAdd(() => 
					{
						ActionManager.Request<SocialMenuRequest>().SendMain();
					}
				);
				Log.WriteToScreen("VK FRIENDS step 5");
			}
			catch (System.Exception ex)
			{
				Log.WriteToScreen("OnGetFriendsCompleted EXCEPTION !!!! " + ex.Message);
			}
		}
		#endregion

		#region group invite
		private void OnCheckGroupMember(VKRequest arg)
		{
			bool inGroup = false;
			if (CheckVkError(arg))
				return;
			var jsonResult = MiniJSON.Json.Deserialize(arg.response) as Dictionary<string, object>;
			string[] test = new string[jsonResult.Count];
			// Keys are copied out only for logging.
			jsonResult.Keys.CopyTo(test, 0);
			for (int i = 0; i < test.Length; i++)
			{
				Log.WriteToScreen("Key_" + i + "=" + test[i]);
			}
			
			if (jsonResult.ContainsKey("response"))
			{
				string val = jsonResult["response"].ToString();
				Log.WriteToScreen("RESPONSE = " + jsonResult["response"].ToString() + " = " + val);
				
				// Membership is read from the first character of the response: "1" means member
				// and opens the page, while "0", a non-digit or a missing response leads to a join
				// request.
				if(val.Length>0 &&  System.Char.IsDigit(val[0]))
					inGroup = val[0] == '1';
			}
			
			if (!inGroup)
			{
				VKRequest request = null;
				// The completion callback depends on whether the chosen group is vkGroupId.
				if(groupId == vkGroupId)
				{
					request = new VKRequest
					{ url = "groups.join?group_id="+groupId, CallBackFunction = InviteInGroupVkGamesCompleted};
				}
				else
				{
					request = new VKRequest
					{url = "groups.join?group_id="+groupId, CallBackFunction = OnInviteInGroupVkCompleted};
				}
				vkapi.Call(request);
			}
			else OpenVkURL("vk.com/public" + groupId);
		}
		
		public void OnInviteInGroupVkCompleted(VKRequest arg1)
		{
			if (CheckVkError(arg1))
				return;
			var jsonResult = MiniJSON.Json.Deserialize(arg1.response) as Dictionary<string, object>;
			// A response of 1 shows the success notification; any other value shows nothing.
			long items = (long)jsonResult["response"];
			if (items == 1)
			{
				UINotification.ShowNotification(UINotification.NotificationType.SavePlayer, string.Format(I2.Loc.ScriptLocalization.Get("Вы успешно вступили в сообщество 0"), "Godlands"));
			}
		}
		
		public void InviteInGroupVkGamesCompleted(VKRequest arg1)
		{
			if (CheckVkError(arg1))
				return;
			var jsonResult = MiniJSON.Json.Deserialize(arg1.response) as Dictionary<string, object>;
			long items = (long)jsonResult["response"];

			if (items == 1)
				UINotification.ShowNotification(UINotification.NotificationType.SavePlayer, string.Format(I2.Loc.ScriptLocalization.Get("Вы успешно вступили в сообщество 0"), "VKGAMES"));

		}
		#endregion
		#endregion
		//check for client side Vk error
		private bool CheckVkError(VKRequest arg1)
		{
			if (arg1.error != null)
			{
				int er = 0;
				// An unparsable code leaves er at 0.
				int.TryParse(arg1.error.error_code, out er);
				Log.WriteToScreen_simple("Erro Code = " + er);
				// Code 5 forces a logout without confirmation; the notification and the global
				// handler still follow, and true makes the caller stop.
				if (er == 5)
				{
					OnLogOut(true);
				}
				UINotification.ShowNotification(UINotification.NotificationType.SavePlayer, I2.Loc.ScriptLocalization.Get("Ошибка") + " [" + arg1.error.error_code + "] - " + arg1.error.error_msg);
				Object.FindObjectOfType<GlobalErrorHandler>().Notification.Notify(arg1);
				return true;
			}
			return false;
		}
		
		
		public void OpenVkURL(string UrlName)
		{
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			AndroidJavaObject vkInitializer = new AndroidJavaObject("com.playgenesis.vkunityplugin.Initializer");;
			string vkstring = vkapi.nativeBridge.FormLoginUrl();
			bool vk = vkInitializer.CallStatic<bool>("isVkAppPresent");
			if(vk)
			{	
				Application.OpenURL("vk://" + UrlName);
			}
			else 
			{
				Application.OpenURL("http://" + UrlName);
			}
		}

		#region Callbacks VKSDK
		/// <summary>
		/// Awake script this instance.
		/// Init callbacks CallbackLogIn and CallbackLogOut
		/// </summary>
		private void Awake()
		{
			// Unity also calls Awake by itself; without this guard the handlers would be added
			// twice and each callback would run twice.
			if(isAwaked)
				return;
			isAwaked = true;
			vkapi.LoggedOut += CallbackLogOut;
			vkapi.LoggedIn += CallbackLogIn;
		}

		/// <summary>
		/// The callback function that calls when the user was logged in.
		/// </summary>
		private void CallbackLogIn()
		{
			Log.WriteToScreen("VKontakte CallbackLogIn " + ((callbackLogin == null) + ""));
			// Runs whatever callbackLogin holds at the time; when it is null, the login event is
			// only logged.
			if (callbackLogin != null)
				callbackLogin();
		}

		/// <summary>
		/// The callback function that calls when the user was logged out.
		/// </summary>
		private void CallbackLogOut()
		{
			Log.WriteToScreen("VKontakte CallbackLogOut " + ((callbackLogout == null) + ""));
			if (callbackLogout != null)
				callbackLogout();
		}
		#endregion
	}
}

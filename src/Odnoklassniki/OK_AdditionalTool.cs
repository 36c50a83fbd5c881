/*
 * Wraps the Odnoklassniki SDK (OK) in a Unity component and static helpers. Awake assigns the app
 * settings and starts the SDK; after a successful init it asks the server for the install source,
 * which sets the flag read by isInstallFromOk and may report a launch. Login authorises if needed,
 * then either starts a new game with the access token or attaches the token to the current
 * account, depending on whether the login screen is active. GetFriends loads friend ids, removes
 * those who already use the app, fetches names and 128px photos, and SetFriends fills the shared
 * friendObjectList before running the stored callback. Other helpers report payments and launch
 * stats, open invite and suggest dialogs, write the user's name into a label and open a signed web
 * invite page.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Odnoklassniki;
using Odnoklassniki.Util;

namespace Odnoklassniki
{
	/// <summary>
	/// All state is static, so every instance shares it and each instance's Awake repeats the
	/// setup; SDK calls are asynchronous, and their callbacks can run after the calling method has
	/// returned.
	/// </summary>
	public class OK_AdditionalTool : MonoBehaviour
	{		
		/// <summary>
		/// Copied into OKSettings in Awake; appId also goes into the web invite URL.
		/// </summary>
		private const string appId = "YOUR_APP_ID";
		private const string appPublicKey = "YOUR_APP_PUBLIC_KEY";
		private const string appSecretKey = "YOUR_APP_SECRET_KEY";
		private const string appName = "Godlands: Герои и Битвы";
		/// <summary>
		/// Appended to the group page address in GoToGroup.
		/// </summary>
		private const string groupId = "53190086885512";
		
		/// <summary>
		/// Reloaded from PlayerPrefs on every InviteFriendsWeb call and used to sign the invite
		/// state.
		/// </summary>
		public static string session_secret_key = string.Empty;
		public static string userNameValue;
		/// <summary>
		/// Written only by the install-source callback, so it stays false until that reply arrives
		/// or when init fails.
		/// </summary>
		static bool _isInstallFromOK = false;

		/// <summary>
		/// Replaced wholesale by SetFriends; SendInvitesFriends returns early while it is empty.
		/// </summary>
		public static List<Friend> friendObjectList = new List<Friend>();
		public static Sprite defaultPhoto = null;
		/// <summary>
		/// Stored by GetFriends and invoked by SetFriends once the friend info has arrived.
		/// </summary>
		public static Action callbackOnGetFriendsFinished = null;

		void Awake()
		{
			LogDisplay.LogD(1, "ODNOKLASSNOKO Awake");

			OKSettings.AppId = appId;
			OKSettings.AppKey = appPublicKey;
			OKSettings.AppName = appName;

			// Init is asynchronous; on failure the result is only logged and no install check
			// runs.
			OK.Init(new OKInitCallback((initSuccess) => {
				if(!initSuccess){
					GameCore.Tools.Log.Write("OK.Init() failed :(");
				}else{
					LogDisplay.LogD(1, "ODNOKLASSNOKO INIT SUCCESED");
					CheckInstallFromOk();
				}
			}));
		}

		#region public static API

		public static bool isInstallFromOk
		{
			get
			{
				// A stored phpsessid means an existing session; unless that account logged in
				// through OK, false is returned whatever the server said. Example: key present and
				// AuthMethod "email" gives false even when _isInstallFromOK is true.
				if(PlayerPrefs.HasKey("phpsessid") && GameCore.Data.Player.AuthMethod != "ok")
					return false;
				return _isInstallFromOK;
			}
		}

		public static string token
		{
			get
			{
				return OK.AccessToken;
			}
		}

		public static bool isLoggedIn
		{
			get
			{
				return OK.IsLoggedIn;
			}
		}

		public static string userName
		{
			get
			{
				if(userNameValue == null)
					return string.Empty;
				return userNameValue;
			}
		}

		#endregion

		#region public static methods

		public static void Login()
		{
			LogDisplay.LogD(1, "ODNOKLASSNOKO LOGIN");

			GameCore.Common.StateMachine.timerCustomUnloading = 30.0f;

			// Authorisation runs only without a session; either path ends in LoginSecondStep,
			// while a failed auth is only logged.
			if(!OK.IsLoggedIn){
				OK.Auth(new OKAuthCallback((success) => {
					if(success){
						LoginSecondStep();
					}else{
						GameCore.Tools.Log.Write("OK.Auth() failed");
					}
				}));
			}else{
				LoginSecondStep();
			}
		}

		public static void GetFriends(System.Action callback)
		{
			callbackOnGetFriendsFinished = callback;

			// Nested asynchronous chain: friend ids, then app users, then profile info; SetFriends
			// is reached only at the end.
			OK.API("friends.get", HTTP.Method.GET, new OKRequestCallback((response) => {
				GameCore.Tools.Log.Write("1 = FRIENDS response.Text = " + response.Text);

				ArrayList uidList = response.Array;
				OK.GetAppUsers(new OKGetAppUsersCallback((appUsers) => {

					// Убираем найденых игроков игры из с писка друзей
					foreach(string uid in appUsers){
						// ArrayList.Remove drops only the first equal element and ignores values
						// not in the list, so app users who are not friends change nothing.
						uidList.Remove(uid);
					}

					// GetInfo takes a string array, so the remaining ids are copied over; example:
					// 5 friends with 2 in the app gives 3 uids.
					string[] uids = new string[uidList.Count];
					for(int i = 0; i < uidList.Count; ++i){
						uids[i] = uidList[i].ToString();
					}
					string[] fields = { OKUserInfo.Field.pic128x128, OKUserInfo.Field.name };
					OK.GetInfo(new OKGetInfoCallback((users) => {
						SetFriends(users);
					}), uids, fields, false);
				}));
				
			}), true);


			// Runs the same filtering again but only logs the count, or shows a tooltip when no
			// friend is left to invite.
			OK.API("friends.get", HTTP.Method.GET, new OKRequestCallback((response) => {
				GameCore.Tools.Log.Write("2 = FRIENDS response.Text = "+response.Text);

				ArrayList uidList = response.Array;
				OK.GetAppUsers(new OKGetAppUsersCallback((appUsers) => {

					// Убираем найденых игроков игры из с писка друзей
					foreach(string uid in appUsers){
						uidList.Remove(uid);
					}

					// Zero remains when every friend already uses the app or the friend list was
					// empty.
					if(uidList.Count > 0){
						GameCore.Tools.Log.Write("3 = FRIENDS");

						string[] uids = new string[uidList.Count];
						for(int i = 0; i < uidList.Count; ++i){
							uids[i] = uidList[i].ToString();
						}
						string[] fields = { OKUserInfo.Field.pic128x128, OKUserInfo.Field.name };
						OK.GetInfo(new OKGetInfoCallback((users) => {
							GameCore.Tools.Log.Write("OK FRIENDS COUNT = "+users.Length);
						}), uids, fields, false);
						
					}else{
						GameCore.Tools.Log.Write("4 = FRIENDS");
						GameCore.UI.Tooltip.UITooltip.Show("Друзей, которых можно пригласить в игру не обнаружено.");
					}
				}));

			}), true);
		}

		public static void SendInvitesFriends()
		{
			GameCore.Tools.Log.Write("ODNOKLASSNIKI SendInvitesFriends init");

			if(friendObjectList.Count <= 0){
				GameCore.Tools.Log.Write("No Friends To Send");
				return;
			}

			GameCore.Tools.Log.Write("ODNOKLASSNIKI SendInvitesFriends init 111");
			GameCore.Tools.Log.Write("SendInvitesFriends "+friendObjectList[0].name);

			// The dialog gets no preselected recipients; the list is only checked for being
			// non-empty and its first name logged.
			OK.OpenInviteDialog(new OKRequestCallback((response) => {
				GameCore.Tools.Log.Write("ODNOKLASSNIKI SendInvitesFriends init 222");
				GameCore.Tools.Log.Write("INVITE => "+response.Text);
			}), "Join me in this awesome game!", new string[0]);
		}

		public static void GoToGroup()
		{
			if(OK.IsInitialized && OK.IsLoggedIn){
				GameCore.Tools.Log.Write("OK = GoToGroup");
				Application.OpenURL("https://ok.ru/group/"+groupId);
			}
		}

		public static void TrackPayment(String transactionId, float value, String currency)
		{
			if(OK.IsInitialized && OK.IsLoggedIn){

				// Only transactionId is checked for null; currency is sent as given.
				if(transactionId == null){
					GameCore.Tools.Log.Write("[OK] TrackPayment error: transactionId is null");
					return;
				}
				
				// ToString follows the current culture, so a decimal comma becomes a point: 9,99
				// is sent as 9.99.
				string call_amount = value.ToString().Replace(",", ".");
				
				Dictionary<String, String> requestParams = new Dictionary<String, String>() {
					{"trx_id", transactionId},
					{"amount", call_amount},
					{"currency", currency}
				};
				
				OK.API("sdk.reportPayment", HTTP.Method.GET, requestParams,
				       new OKRequestCallback((success) => {
					GameCore.Tools.Log.Write("reportPayment response.Text = "+success.Text);
				}), true);
			}
		}

		public static void TrackLaunch()
		{
			if(OK.IsInitialized && OK.IsLoggedIn){
				LogDisplay.LogD (1, "ODNOKLASSNOKO TrackLaunch");

				// Milliseconds since the Unix epoch in UTC; a tick is 100 ns, so dividing by
				// TicksPerMillisecond (10000) converts ticks to milliseconds.
				long time = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks / TimeSpan.TicksPerMillisecond;
				
				Dictionary<string, object> stat = new Dictionary<string, object>() {
					{"time", time},
					{"version", Application.version}
				};
				
				// A single counter entry named launch with the value "1", wrapped in a list under
				// the stats key.
				Dictionary<string, object> statDevice = new Dictionary<string, object>() {
					{"id", "launch"},
					{"time", time},
					{"type", "counter"},
					{"data", new List<string>(){
							"1"
						}
					}
				};
				
				stat.Add("stats", new List<object>() {
					statDevice	
				});
				
				// The JSON has time, version and a stats array holding the launch counter, and is
				// sent as the one stats parameter.
				string jsonString = MiniJSON.Json.Serialize(stat);
				
				Dictionary<string, string> requestParams = new Dictionary<string, string>() {
					{"stats", jsonString}
				};
				
				GameCore.Tools.Log.Write ("TrackLaunch stats = {0}", jsonString);
				
				OK.API("sdk.reportStats", HTTP.Method.GET, requestParams,
				       new OKRequestCallback((success) => {
					GameCore.Tools.Log.Write("TrackLaunch response.Text = "+success.Text);
				}), true);
			}
		}

		public static void SetNameToLabel(UILabel l, string form)
		{
			if(OK.IsInitialized && OK.IsLoggedIn){
				// The name comes from the full name field; with form "Hello, {0}" the label
				// becomes "Hello, " followed by that name.
				OK.GetCurrentUser(new OKGetCurrentUserCallback((userInfo) => {
					DebugUserinfo(userInfo);
					userNameValue = userInfo.name;
					// Reads through userName, so a null name is shown as an empty string.
					l.text = string.Format(form, userName);
				}), new[] {
					OKUserInfo.Field.name,
					OKUserInfo.Field.first_name,
					OKUserInfo.Field.last_name,
					OKUserInfo.Field.uid, 
					OKUserInfo.Field.age
				});
			}else{
				GameCore.Tools.Log.Write("ODNOKLASSNIKI NOT INITED");
			}
		}

		public static void LogoutOk()
		{
			GameCore.Tools.Log.Write("ODNOKLASSNOKO LOGOUT");
			OK.Logout();
		}

		#endregion

		#region private static methods

		static void LoginSecondStep()
		{
			LogDisplay.LogD (1, "ODNOKLASSNOKO LOGIN STEP 2");
			
			// With the login screen active, the token starts a new game; otherwise the user's
			// names are loaded and the token is attached to the existing account.
			GameCore.UI.Login.UILogin uiLogin = GameCore.Common.ActionManager.Instance.State.GetSceneComponent<GameCore.UI.Login.UILogin>();

			if(uiLogin.gameObject.activeSelf){
				// ok login from banner
				LogDisplay.LogD(1, "ODNOKLASSNOKO LOGIN STEP 3");
				// Queued under the key ok_login through RequestAdd rather than sent at once.
				GameCore.Common.ActionManager.RequestAdd(() => GameCore.Common.ActionManager.Request<GameCore.Net.LoginRequest>().SendNewGame("ok", OK.AccessToken), "ok_login");
			}else{

				LogDisplay.LogD(1, "ODNOKLASSNOKO LOGIN STEP 4");

				OK.GetCurrentUser(new OKGetCurrentUserCallback((userInfo) => {
					DebugUserinfo(userInfo);
					// Built from first and last name, unlike SetNameToLabel, which stores the
					// single name field.
					userNameValue = userInfo.firstName + " " + userInfo.lastName;

					// ok social update params
					GameCore.Common.ActionManager.RequestAdd(() => GameCore.Common.ActionManager.Request<GameCore.Net.SocialMenuRequest>().SendAttachToken("ok", OK.AccessToken, GameCore.Net.SocialMenuRequest.SocialType.OK, null));
				}), new[] {
					OKUserInfo.Field.first_name,
					OKUserInfo.Field.last_name
				});
			}
		}

		/// <summary>
		/// Uses the same first-plus-last name as LoginSecondStep, and does nothing when not logged
		/// in.
		/// </summary>
		static void UpdateUserName()
		{
			if (!OK.IsLoggedIn)
				return;
			
			OK.GetCurrentUser(new OKGetCurrentUserCallback((userInfo) => {
				userNameValue = userInfo.firstName + " " + userInfo.lastName;
				Debug.LogError("userName = " + userName);
			}), new[] {
				OKUserInfo.Field.first_name,
				OKUserInfo.Field.last_name
			});
		}

		public static void InviteFriend(string uid)
		{
			// Exceptions raised while opening the dialogs are caught and logged, so the caller
			// never sees them.
			try{
				GameCore.Tools.Log.Write ("OK_AdditionalTool InviteFriend");

				// Logs only whether a token exists, never its value.
				GameCore.Tools.Log.Write("TOKEN = " + (string.IsNullOrEmpty(OK.AccessToken) ? "<empty>" : "<hidden>"));
				
				GameCore.Tools.Log.Write ("OK_AdditionalTool InviteFriend "+uid);

				OK.OpenInviteDialog(new OKRequestCallback((response) => {
							GameCore.Tools.Log.Write("INVITE 1 => "+response.Text);
				}), "Lets play Godlands!", new []{uid});

				OK.OpenInviteDialog(new OKRequestCallback((result) => {
					GameCore.Tools.Log.Write("INVITE 2 => "+result.Text);
				}), "Lets play Godlands!", new []{uid});

				OK.OpenInviteDialog(new OKRequestCallback((response) => {
					GameCore.Tools.Log.Write("INVITE 3 => "+response.Text);
				}), "Lets play Godlands!", new string[0]);

				SendInvitesFriends();

				OK.OpenSuggestDialog(new OKRequestCallback((response) => {
					GameCore.Tools.Log.Write("SUGGEST FRIEND => "+response.Text);
				}), "This game is CRAZY", new []{uid});
			}catch(Exception e){
				GameCore.Tools.Log.Write("OnGetFriendsCompleted EXCEPTION !!!! "+e.Message);
				
			}
		}

		/// <summary>
		/// Opens the suggest dialog with no preselected users.
		/// </summary>
		public static void Suggest()
		{
			OK.OpenSuggestDialog(new OKRequestCallback((response) => {
				GameCore.Tools.Log.Write("SUGGEST => "+response.Text);
			}), "This game is CRAZY", new string[0]);
		}

		// Установить данные о друзьях
		public static void SetFriends(OKUserInfo[] friends)
		{
			// Clearing first keeps only the latest result; each Friend gets defaultPhoto, which
			// may be null.
			friendObjectList.Clear();
			foreach(var f in friends){
				GameCore.Tools.Log.Write ("ADDED FRIEND = "+f.name);
				Friend friend = new Friend(f.uid, f.name, f.pic128x128, OK_AdditionalTool.defaultPhoto);
				friendObjectList.Add(friend);
			}

			// Runs the callback stored by GetFriends, so GetFriends has to have run before this is
			// called.
			callbackOnGetFriendsFinished();

		}

		public static void CheckInstallFromOk()
		{
			string adv_id = OK.AdvertisingId;
			LogDisplay.LogD("ODNOKLASSNOKO CheckInstallFromOk, adv_id = "+adv_id);
			Dictionary<string, string> requestParams = new Dictionary<string, string> () { 
				{"adv_id", adv_id}
			};
			
			OK.API("sdk.getInstallSource", HTTP.Method.GET, requestParams,
				   new OKRequestCallback((response) => {
				LogDisplay.LogD("ODNOKLASSNOKO response.Text = "+response.Text);
				// TryParse sets value to 0 when parsing fails, so a non-numeric reply counts as
				// not from OK; "1" gives true, "0" or "abc" false.
				int value = -1;
				Int32.TryParse(response.Text, out value);
				_isInstallFromOK = value>0;

				// Reads the property rather than the field, so the phpsessid rule applies before
				// TrackLaunch.
				if(isInstallFromOk){
					LogDisplay.LogD("ODNOKLASSNOKO isInstallFromOk = true");
					TrackLaunch();
				}
					
				GameCore.Tools.Log.Write("OK track install value = "+value);
			}), false);
		}

		/// <summary>
		/// Writes name, first and last name, uid and age as one bracketed log line; called by both
		/// name lookups.
		/// </summary>
		static void DebugUserinfo(OKUserInfo userInfo)
		{
			GameCore.Tools.Log.Write("ODNOKLASSNIKI SetNameToLabel SUCCESS! [" + userInfo.name + "|" + userInfo.firstName + "|" + userInfo.lastName + "|" + userInfo.uid + "|" + userInfo.age + "]");
		}

		public static void InviteFriendsWeb()
		{
			string escapedLink = WWW.EscapeURL("http://logs.example/api/log/test");
			session_secret_key = PlayerPrefs.GetString("unityok_session_secret_key");
			// The state is "st.state=", then the user id, then the session key; user 42 with key k
			// gives st.state=42k, and Encryption.Md5string turns it into the signature.
			string secretWithState = string.Format("st.state={1}{0}", session_secret_key, GameCore.Data.Player.user_id);
			string md5String = Encryption.Md5string(secretWithState);

			string escapedToken = WWW.EscapeURL(OK.AccessToken);
			// Placeholders: {0} app id, {1} escaped token, {2} user id as the state, {3} the
			// signature.
			string url = string.Format("https://connect.ok.ru/dk?st.cmd=WidgetInvite&st.access_token={1}&st.app={0}&st.state={2}&st.signature={3}&st.popup=on", appId, escapedToken, GameCore.Data.Player.user_id, md5String, escapedLink);

			GameCore.Tools.Log.Write("InviteFriendsWeb state = {0}", GameCore.Data.Player.user_id);

			Application.OpenURL(url);
		}

		#endregion

	}
}

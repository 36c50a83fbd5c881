/*
 * Runs a main-menu social screen with two parts. The first is an Odnoklassniki panel that Update
 * shows whenever that SDK reports a login. The second is four VK panels in Panels, switched by
 * LoadPanel with alpha and scale tweens. StartAuthorization picks the first VK panel from the
 * login state and the stored Player.VKontakte_id. After a VK login, onVKLogin sends the token to
 * ActionManager as a request, then StartFriendPanel rebuilds 25 friend rows and asks the VK API
 * for invitable friends and the user's own name. Set compares a loaded account with the current
 * Player before the user chooses to save, rewrite or restore. Most VK methods use the cached vkapi
 * and d, so StartAuthorization, StartFriendPanel or VkTrackVisitor must assign them first.
 */
using Odnoklassniki;
using System.Collections.Generic;
using GameCore.Common;
using GameCore.UI.Common;
using GameCore.UI.Notification;
using GameCore.Data;
using I2.Loc;
using UnityEngine;
using com.playGenesis.VkUnityPlugin;
using VKUser = com.playGenesis.VkUnityPlugin.VKUser;

namespace GameCore.UI.MainMenu
{
    public class UISocialMenu: MonoBehaviour, UIRootNode
    {


        

        #region NEW

        /// <summary>
        /// Update shows or hides this panel every frame according to the Odnoklassniki login state.
        /// </summary>
        public UIPanel panelOdnoklassniki;
        public UILabel labelOdnoklassnikiName;
        /// <summary>
        /// Static and rewritten every frame by Update from OK_AdditionalTool.isLoggedIn, so other
        /// readers see the value from the last frame in which an instance ran.
        /// </summary>
        public static bool isPanelOdnoklassnikiActivated;
         
        /// <summary>
        /// Index of the panel LoadPanel last opened. It is used only to play the open sound when
        /// the index changes; because it starts at 0, opening panel 0 first plays no sound.
        /// </summary>
        private int CurPanelActive = 0;

        /// <summary>
        /// Set fills sprAvatar1 with the loaded account's avatar and sprAvatar2 with the current
        /// player's.
        /// </summary>
        public UI2DSprite sprAvatar1;
        public UI2DSprite sprAvatar2;


        public UI2DSprite PlayerPortrait;
        public UILabel PlayerName;
        /// <summary>
        /// Set indexes entries 0 to 13 directly, so at least 14 are needed: 0–4 for the loaded
        /// account, 5–9 for the current player, 10–11 for button labels whose parents carry
        /// FENNOVO_ExtraButton, and 12–13 for descriptions.
        /// </summary>
        public GameObject[] Informations = new GameObject[0];


        /// <summary>
        /// Friend rows are added under this object's first child, which must also carry the UIGrid
        /// that is repositioned after a friends response.
        /// </summary>
        public GameObject TableFriends;
        public GameObject elementPrefab;
        
        /// <summary>
        /// Holds the account shown by Set; Set copies every field except ident.
        /// </summary>
        public LoadPlayer lPlayer = new LoadPlayer();


        public UIPanel PanelAuthorization;
        public UIPanel PanelVkontakte;
        public UIPanel PanelFriends;
        public UIPanel PanelSave;

        /// <summary>
        /// Update and LoadPanel index entries 0 to 3, so at least four are needed, each with
        /// UIPanel, TweenAlpha and TweenScale.
        /// </summary>
        public GameObject[] Panels = new GameObject[0];

        /// <summary>
        /// Cleared and refilled on each successful friends response, in the order the API returned
        /// them.
        /// </summary>
        public List<VKUser> friends = new List<VKUser>();
        /// <summary>
        /// Rows built by startWorkingWithVk; entry i shows friends[i]. Each call destroys and
        /// recreates them.
        /// </summary>
        public List<SocialPanelFriendInviteScript> friendsOnScene = new List<SocialPanelFriendInviteScript>();
        public SocialPanelFriendInviteScript PlayerOnScene = new SocialPanelFriendInviteScript();

        private bool IsLoadedFriends = false;

       /// <summary>
       /// Defaults of -1 and empty strings mark fields not yet filled.
       /// </summary>
       public class LoadPlayer
        {
            public int ident = -1;
            public string ava = string.Empty;
            public string name = string.Empty;
            public int attack = -1;
            public int health = -1;
            public int armor = -1;
            public int lvl = -1;
        }

        /// <summary>
        /// Cached API component, reassigned by StartAuthorization, StartFriendPanel, onVKLogin and
        /// VkTrackVisitor; LoginToVK and the group requests use whatever value it last received.
        /// </summary>
        private VkApi vkapi;
        private Downloader d;
        public VkSettings sets;


        public UILabel LoadName;

        private string TokenStatic = string.Empty;
       

        private string TokenURL1 = "https://oauth.vk.com/blank.html#access_token=YOUR_ACCESS_TOKEN_1&expires_in=0&user_id=YOUR_USER_ID_1";
        private string TokenURL2 = "https://oauth.vk.com/blank.html#access_token=YOUR_ACCESS_TOKEN_2&expires_in=0&user_id=YOUR_USER_ID_2";

        private string TokenStatic1 = "YOUR_ACCESS_TOKEN_1";
        private string TokenStatic2 = "YOUR_ACCESS_TOKEN_2";
        /// <summary>
        /// Clock hour of the last visitor tracking, -1 until the first. Tracking repeats only when
        /// the current hour differs: last at 14, a call at 15 tracks, but a call at 14 the next day
        /// with none in between does not.
        /// </summary>
        private int HourTrack = -1;
        public static int vPrice = 1000;



        /// <summary>
        /// Runs every frame. While Odnoklassniki is logged in it hides all four VK panels and fills
        /// the name label. Otherwise it empties the label so the next login fills it again.
        /// </summary>
        void Update()
        {

            //Odnoklassniki
            isPanelOdnoklassnikiActivated = OK_AdditionalTool.isLoggedIn;
            GeneralPrefs.SetObjActive(panelOdnoklassniki.gameObject, isPanelOdnoklassnikiActivated);

            if (isPanelOdnoklassnikiActivated)
            {
                
                // DeactivatePanel only starts a hide tween on a panel at full alpha, so calling
                // this every frame does not restart tweens on panels already hidden.
                for (int i = 0; i < 4; i++)
                {
                    DeactivatePanel(Panels[i]);
                }
                
                
                // Text shorter than two characters counts as not filled yet, so the label is
                // written once per login rather than every frame.
                if (labelOdnoklassnikiName.text.Length < 2)
                { OK_AdditionalTool.SetNameToLabel(labelOdnoklassnikiName, "Имя: {0}"); }
            }
            else
            {
                labelOdnoklassnikiName.text = string.Empty;
            }
        }

        public void LoginOdnoklassniki()
        {
            OK_AdditionalTool.Login();
        }

        public void LogoutOdnoklassniki()
        {
            OK_AdditionalTool.LogoutOk();
        }

        public void ShowFriendsOdnoklassniki()
        {
        }




        public void SendInvitesFriendsOdnoklassniki()
        {
            OK_AdditionalTool.SendInvitesFriends();
        }


        public void OdnoklassnikiGoToGroup()
        {
            OK_AdditionalTool.GoToGroup();
        }

        public void OdnoklassnikiTrackPayment()
        {
            // Reports a payment with no item and an amount of zero in the currency code "RUB".
            OK_AdditionalTool.TrackPayment(null, 0f, "RUB");
        }


        /// <summary>
        /// Takes VkApi and Downloader from ActionManager's "VkApi" child, hides every panel, and
        /// then uses the static VkApi instance. A logged-in user with no stored VK id is logged out
        /// and detached, one with an id goes to the friend panel, and a logged-out user sees panel
        /// 0.
        /// </summary>
        public void StartAuthorization()
        {
            vkapi = ActionManager.Instance.transform.Find("VkApi").GetComponent<VkApi>();
            d = ActionManager.Instance.transform.Find("VkApi").GetComponent<Downloader>();
            LoadPanel(-1);
            
            SecondButton.SetActive(false);


            vkapi = VkApi.VkApiInstance;
            if (vkapi.IsUserLoggedIn)
            {
                if (Player.VKontakte_id == 0) { LogOut(); }
                else { StartFriendPanel(); }
            }
            else { LoadPanel(0); }
           
        }

        /// <summary>
        /// Copies the account, writes both columns of stats and avatars, ranks the save and bind
        /// buttons, and then opens panel 3.
        /// </summary>
        public void Set(LoadPlayer LPlayer)
        {
            lPlayer.name= LPlayer.name;
            lPlayer.attack = LPlayer.attack;
            lPlayer.armor = LPlayer.armor;
            lPlayer.health = LPlayer.health;
            lPlayer.lvl = LPlayer.lvl;
            lPlayer.ava = LPlayer.ava;

            Informations[0].GetComponent<UILabel>().text = lPlayer.name.ToString();
            Informations[1].GetComponent<UILabel>().text = lPlayer.attack.ToString();
            Informations[2].GetComponent<UILabel>().text = lPlayer.armor.ToString();
            Informations[3].GetComponent<UILabel>().text = lPlayer.health.ToString();
            // The localized "clan.bonuses.lvl" string is a format whose first placeholder takes
            // the level.
            Informations[4].GetComponent<UILabel>().text = string.Format(ScriptLocalization.Get("clan.bonuses.lvl"), lPlayer.lvl.ToString());

            Informations[5].GetComponent<UILabel>().text = Player.player_name.ToString();
            Informations[6].GetComponent<UILabel>().text = Player.strength.ToString();
            Informations[7].GetComponent<UILabel>().text = Player.defense.ToString();
            Informations[8].GetComponent<UILabel>().text = Player.health.ToString();
            Informations[9].GetComponent<UILabel>().text = string.Format(ScriptLocalization.Get("clan.bonuses.lvl"), Player.level.ToString());

            ActionManager.Instance.State.TUT_Mnaiken.GetSmallAvatar(sprAvatar1, lPlayer.ava);
            ActionManager.Instance.State.TUT_Mnaiken.GetSmallAvatar(sprAvatar2, Player.str_avatar_value);


            Informations[10].GetComponent<UILabel>().text = string.Format(ScriptLocalization.Get("social.save"), lPlayer.name);
            Informations[11].GetComponent<UILabel>().text = string.Format(ScriptLocalization.Get("social.bind"), lPlayer.name); ;

            // The higher-level side gets the main button. With a loaded level of 12 against a
            // player level of 10, the save button is main; with 10 against 10, or any lower loaded
            // level, the bind button is main.
            if (lPlayer.lvl > Player.level)
            {
                Informations[10].transform.parent.GetComponent<FENNOVO_ExtraButton>().SwitchType(FENNOVO_ExtraButton.ButtonType.Main);
                Informations[11].transform.parent.GetComponent<FENNOVO_ExtraButton>().SwitchType(FENNOVO_ExtraButton.ButtonType.AlternativeDialog);
            } else
            {
                Informations[10].transform.parent.GetComponent<FENNOVO_ExtraButton>().SwitchType(FENNOVO_ExtraButton.ButtonType.AlternativeDialog);
                Informations[11].transform.parent.GetComponent<FENNOVO_ExtraButton>().SwitchType(FENNOVO_ExtraButton.ButtonType.Main);
            }

            Informations[12].GetComponent<UILabel>().text = string.Format(ScriptLocalization.Get("social.loadDescr"), lPlayer.name);
            Informations[13].GetComponent<UILabel>().text = string.Format(ScriptLocalization.Get("social.bindDescr"), Player.player_name);

            LoadPanel(3);
        }


        public void Open2Panel()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            LoadPanel(1);

        }

        public void Open4Panel()
        {
      
            LoadPanel(3);

        }

        /// <summary>
        /// Only a panel at exactly full alpha is hidden, with no delay over 0.25 s. A panel that is
        /// transparent or still fading is left alone.
        /// </summary>
        private void DeactivatePanel(GameObject item)
        {
            if (item.GetComponent<UIPanel>().alpha == 1f) 
            {

                item.GetComponent<TweenAlpha>().delay = 0f;
                item.GetComponent<TweenScale>().delay = 0f; 
                item.GetComponent<TweenAlpha>().duration = 0.25f;
                item.GetComponent<TweenScale>().duration = 0.25f;

                GeneralPrefs.PlayTweenAnimation_hide(item.GetComponent<TweenAlpha>(), item.GetComponent<TweenScale>()); } 
        }

        /// <summary>
        /// For i from 0 to 3, hides the other panels and shows panel i. For example, LoadPanel(2)
        /// hides 0, 1 and 3, plays the open sound if CurPanelActive was not 2, and fades panel 2
        /// in. Any other value, such as -1, hides all four and then plays every panel's alpha tween
        /// in reverse.
        /// </summary>
        public void LoadPanel(int i)
        {
            
            for (int j = 0; j < 4; j++)
                if (i != j) { DeactivatePanel(Panels[j]); }

            if (i >= 0 && i < 4) { 

                if (CurPanelActive != i)
                { AudioManager.PlaySound(AudioManager.SoundList.WindowOpens); }

                CurPanelActive = i; 

                // Shows the panel only from full transparency, so calling this again on a visible
                // panel does not restart it; the show uses a 0.1 s delay and a 0.5 s duration.
                if (Panels[i].GetComponent<UIPanel>().alpha == 0)
                {
                    

                    Panels[i].GetComponent<TweenAlpha>().delay = 0.1f;
                    Panels[i].GetComponent<TweenScale>().delay = 0.1f;
                    Panels[i].GetComponent<TweenAlpha>().duration = 0.5f;
                    Panels[i].GetComponent<TweenScale>().duration = 0.5f;

                    GeneralPrefs.PlayTweenAnimation_show(Panels[i].GetComponent<TweenAlpha>(), Panels[i].GetComponent<TweenScale>());
                }

                
             }   
            
            else
            {
                
                // Reached for indexes outside 0–3. It resets each panel's alpha tween through
                // GeneralPrefs and plays it in reverse with no delay.
                foreach (var j in Panels)
                {
                    GeneralPrefs.SetTweensToNull(true, j.GetComponent<TweenAlpha>());
                    j.GetComponent<TweenAlpha>().delay = 0;
                    j.GetComponent<TweenAlpha>().PlayReverse();
                }
              
            }
        }

        public void ExitAuthorization()
        {
            AudioManager.PlaySound(AudioManager.SoundList.Close);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
        }



 
        /// <summary>
        /// Logs in without forcing OAuth. onVKLogin handles success and unsubscribes itself, so
        /// each call here adds one handler for one login.
        /// </summary>
        public void LoginToVK()
        {
            Debug.Log("vkapi.connect" + vkapi.IsUserLoggedIn);
            Debug.Log("vkapi.connect" + Player.VKontakte_id);
            VkApi.VkSetts.forceOAuth = false;
            vkapi.LoggedIn += onVKLogin;
            vkapi.Login();
        }

        /// <summary>
        /// Sets forceOAuth and logs out. onLogout then logs in again and shows panel 0, and
        /// onVKLogin handles the new login, so switching accounts goes through a logout first.
        /// </summary>
        public void LoginVKOauth()
        {
            vkapi.LoggedIn += onVKLogin;
            vkapi.LoggedOut += onLogout;
            VkApi.VkSetts.forceOAuth = true;
            vkapi.Logout();
            
        }

        /// <summary>
        /// Does the same as LoginVKOauth.
        /// </summary>
        public void LoginVKOauth2()
        {
            vkapi.LoggedIn += onVKLogin;
            vkapi.LoggedOut += onLogout;
            VkApi.VkSetts.forceOAuth = true;
            vkapi.Logout();
            
        }

        /// <summary>
        /// Removes both login handlers from vkapi.
        /// </summary>
        public void onLogin()
        {
            vkapi.LoggedIn -= onLogin;
            vkapi.LoggedIn -= onVKLogin;
            
        }

        /// <summary>
        /// Sends the current VK token to ActionManager so the server rewrites the account link.
        /// </summary>
        public void RewriteVk()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.LoginVkAttachTokenRewrite, vkapi.ReturnToken());
        }

        /// <summary>
        /// Sends the current VK token to ActionManager to restore the player bound to it.
        /// </summary>
        public void LoginRestoreVk()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

            ActionManager.RequestClass_add(ActionManager.RequestTypes.LoginVkRestorePlayer, vkapi.ReturnToken());
        }



        /// <summary>
        /// Unsubscribes before anything else so a later login does not run it again. It then takes
        /// the static instance, sends the token as an attach request, and starts the friend panel.
        /// </summary>
        public void onVKLogin()
        {
            LogDisplay.LogD(1, "VK LOGIN REQUEST onVKLogin");
            vkapi.LoggedIn -= onVKLogin;
            vkapi = VkApi.VkApiInstance;
            ActionManager.RequestClass_add(ActionManager.RequestTypes.LoginVkAttachToken, vkapi.ReturnToken());
            StartFriendPanel();
            
        }

        /// <summary>
        /// Unsubscribes and starts a new login, which the OAuth buttons rely on to complete an
        /// account switch.
        /// </summary>
        public void onLogout()
        {
         
            vkapi.LoggedOut -= onLogout;
            vkapi.Login();
            LoadPanel(0);
        }

        public void OpenVkGamesURL()
        {
            OpenVkURL("vk.com/club78616012");
        }

        public void OpenVkURL(string UrlName)
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

            AndroidJavaObject androidJavaObject = new AndroidJavaObject("com.playgenesis.vkunityplugin.Initializer");
            string url = vkapi.nativeBridge.FormLoginUrl();
            bool flag = androidJavaObject.CallStatic<bool>("isVkAppPresent", new object[0]);
            if (flag)
            {
                Application.OpenURL("vk://" + UrlName);
                return;
            }
            Application.OpenURL("http://" + UrlName);
 
        }

        public void OpenVkGodlandsURL()
        {
            OpenVkURL("vk.com/club100000001");
        }

        /// <summary>
        /// Sends a groups.join call through vkapi; OnInviteInGroupVkCompleted handles the result.
        /// </summary>
        public void InviteInGroupVk()
        {
            var vkr = new VKRequest();
            vkr.url = "groups.join?group_id=100000001";
            vkr.CallBackFunction = OnInviteInGroupVkCompleted;
            vkapi.Call(vkr);
        }

        public void InviteInGroupVkGames()
        {
            var vkr = new VKRequest();
            vkr.url = "groups.join?group_id=78616012";
            vkr.CallBackFunction = InviteInGroupVkGamesCompleted;
            vkapi.Call(vkr);
        }

        /// <summary>
        /// On an error it shows the message and forwards the request to GlobalErrorHandler. On
        /// success it shows the joined notice when the response is 1, and then opens the group page
        /// whatever the value.
        /// </summary>
        public void InviteInGroupVkGamesCompleted(VKRequest arg1)
        {
            if (arg1.error != null)
            {
                UINotification.ShowNotification(UINotification.NotificationType.SavePlayer, "Ошибка: " + arg1.error.error_msg);
                Object.FindObjectOfType<GlobalErrorHandler>().Notification.Notify(arg1);
                return;
            }
            var responseDict = com.playGenesis.VkUnityPlugin.MiniJSON.Json.Deserialize(arg1.response) as Dictionary<string, object>;

            // MiniJSON returns integers as long, so the value is cast to long before comparing it
            // with 1.
            long response = (long)responseDict["response"];

            if (response == 1)
            {
                UINotification.ShowNotification(UINotification.NotificationType.SavePlayer, "Вы успешно вступили в сообщество VKGAMES");
            }
            OpenVkGamesURL();
            

        }

        /// <summary>
        /// Same handling as InviteInGroupVkGamesCompleted, except that no page is opened
        /// afterwards.
        /// </summary>
        public void OnInviteInGroupVkCompleted(VKRequest arg1)
        {
            if (arg1.error != null)
            {
                UINotification.ShowNotification(UINotification.NotificationType.SavePlayer, "Ошибка: " + arg1.error.error_msg);
                Object.FindObjectOfType<GlobalErrorHandler>().Notification.Notify(arg1);
                return;
            }
            var responseDict = com.playGenesis.VkUnityPlugin.MiniJSON.Json.Deserialize(arg1.response) as Dictionary<string, object>;

            long response = (long)responseDict["response"];

            if (response == 1)
            {
                UINotification.ShowNotification(UINotification.NotificationType.SavePlayer, "Вы успешно вступили в сообщество Godlands");
            }

        }

        public void ShowFriends()
        {
            LoadPanel(2);

        }

        /// <summary>
        /// Plays the close sound and deactivates this menu's whole GameObject.
        /// </summary>
        public void Hide()
        {
            AudioManager.PlaySound(AudioManager.SoundList.Close);
            GeneralPrefs.SetObjActive(gameObject, false);
        }





        /// <summary>
        /// Reloads the settings, API and Downloader from the VkApi instance. If already logged in
        /// it starts at once; otherwise startWorkingWithVk is subscribed and runs after login.
        /// </summary>
        public void StartFriendPanel()
        {

            sets = VkApi.VkSetts;
            vkapi = VkApi.VkApiInstance;
            d = vkapi.gameObject.GetComponent<Downloader>();




            Debug.Log("StartFriendPanel TRUE");
            if (vkapi.IsUserLoggedIn)
            { startWorkingWithVk(); }
            else
            {
                vkapi.LoggedIn += startWorkingWithVk;
                vkapi.Login();
            }
        }

        /// <summary>
        /// Logs out, removes the startWorkingWithVk handler, and sets forceOAuth and revoke so the
        /// next login asks again. It also tells ActionManager to detach the VK token from the
        /// account.
        /// </summary>
        public void LogOut()
        {
            vkapi.Logout();
            vkapi.LoggedIn -= startWorkingWithVk;
            sets.forceOAuth = true;
            sets.revoke = true;
            ActionManager.RequestClass_add(ActionManager.RequestTypes.SendVkDetachToken);
        }

        public void LogOutVk()
        {
            if (vkapi.IsUserLoggedIn) { vkapi.Logout(); }
            
        }

        /// <summary>
        /// Rebuilds the friend rows and then sends both the friends and the user requests. Login is
        /// called when VKToken.TokenValidFor() is below 120, but the requests are sent right after
        /// without waiting for it.
        /// </summary>
        public void startWorkingWithVk() {


            foreach (SocialPanelFriendInviteScript sf in friendsOnScene)
            {
                if (sf != null)
                {
                    NGUITools.Destroy(sf.gameObject);
                }
            }
            friendsOnScene.Clear();


            Debug.Log("startWorkingWithVk TRUE");
            // 25 rows match count=25 in the friends request, because OnGet5FriendsCompleted fills
            // friendsOnScene by the same index as friends.
            for (int i = 0; i < 25; i++)
            {


                var item = NGUITools.AddChild(TableFriends.transform.GetChild(0).gameObject, elementPrefab).GetComponent<SocialPanelFriendInviteScript>();
                friendsOnScene.Add(item);

                
            }

            if (VKToken.TokenValidFor() < 120)
            {
                vkapi.Login();
            }

            Get3FriendsDataFromVk();
            if (VKToken.TokenValidFor() < 120)
            {
                vkapi.Login();
            }
            GetPlayerDataFromVk();
           
        }

        /// <summary>
        /// Tracks a visit at most once per change of clock hour, and only while VK is logged in
        /// with a stored VK id. The request goes through the scene's UISocialMenu component, found
        /// through ActionManager.
        /// </summary>
        public void VkTrackVisitor()
        {
            vkapi = ActionManager.Instance.transform.Find("VkApi").GetComponent<VkApi>();
            d = ActionManager.Instance.transform.Find("VkApi").GetComponent<Downloader>();

            if (HourTrack != System.DateTime.Now.Hour && vkapi.IsUserLoggedIn && Player.VKontakte_id != 0)
            {
                ActionManager.Instance.State.GetSceneComponent<UISocialMenu>().GetTrackVisitor();
                HourTrack = System.DateTime.Now.Hour;
            }
            

        }

        public void GetTrackVisitor()
        {
            var vkr = new VKRequest();
            vkr.url = "stats.trackVisitor";
            vkr.CallBackFunction = OnGetTrackVisitorCompleted;
            vkapi.Call(vkr);
        }

        /// <summary>
        /// Errors are ignored. On success the raw response is logged and parsed.
        /// </summary>
        public void OnGetTrackVisitorCompleted (VKRequest arg1)
        {
            if (arg1.error != null)
            {
                return;
            }

            Debug.Log("TrackVisitorDict: " + arg1.response);
            var TrackVisitorDict = com.playGenesis.VkUnityPlugin.MiniJSON.Json.Deserialize(arg1.response) as Dictionary<string, object>;
        }


        //https://vk.com/dev/users.get
        public void GetPlayerDataFromVk()
        {
            // Asks users.get for the token owner with the photo_100 field, using
            // VkApi.CurrentToken.
            var vkr = new VKRequest();
            vkr.url = "users.get?fields=photo_100&v=5.29&access_token=" + VkApi.CurrentToken.access_token;
            vkr.CallBackFunction = OnGetPlayerDataCompleted;
            vkapi.Call(vkr);
        }



        
        /// <summary>
        /// On an error it returns to panel 0. Otherwise it opens panel 1 and shows the first user
        /// of the response array as "Имя: " followed by the last name and then the first name.
        /// </summary>
        public void OnGetPlayerDataCompleted(VKRequest arg1)
        {

            VKFriedImage tp = new VKFriedImage();
            if (arg1.error != null)
            {
                LoadPanel(0);
                return;
            }
            else
            {
                LoadPanel(1);
            }


            var t = com.playGenesis.VkUnityPlugin.MiniJSON.Json.Deserialize(arg1.response) as Dictionary<string, object>;




            List<object> o = (List<object>)t["response"];
            VKUser user = VKUser.Deserialize(o[0]);

            PlayerName.text = "Имя: " + user.last_name + " " + user.first_name;

        }


        //https://vk.com/dev/apps.getFriendsList
        public void Get3FriendsDataFromVk()
        {
            var vkr = new VKRequest();
            // Asks for up to 25 friends who can be invited, with names and photo_100, so the
            // result fits the 25 rows.
            vkr.url = "apps.getFriendsList?extended=1&count=25&type=invite&fields=photo_100&v=5.44&access_token=" + VkApi.CurrentToken.access_token;
            vkr.CallBackFunction = OnGet5FriendsCompleted;
            vkapi.Call(vkr);

        }



        /// <summary>
        /// Rebuilds friends from response.items. Each row i gets its friend's name and reference,
        /// and then a photo download. Each download carries its own row in CustomData[0], so photos
        /// land on the right rows even when they finish out of order.
        /// </summary>
        private void OnGet5FriendsCompleted(VKRequest arg1)
        {
            if (arg1.error != null)
            {
                Object.FindObjectOfType<GlobalErrorHandler>().Notification.Notify(arg1);
                return;
            }

            var reply = com.playGenesis.VkUnityPlugin.MiniJSON.Json.Deserialize(arg1.response) as Dictionary<string, object>;


            UnityEngine.Debug.Log(arg1.response);
            Dictionary<string, object> response = (Dictionary<string, object>)reply["response"];
            List<object> items = (List<object>)response["items"];
            long count = (long)response["count"]; //всего друзей

            friends.Clear();
            foreach (object friendJson in items)
            {
                friends.Add(VKUser.Deserialize(friendJson));
            }

            for (int i = 0; i < friends.Count; i++)
            {
                if (friendsOnScene[i] != null)
                {
                    if (friends[i] != null)
                    {

                        System.Action<DownloadRequest> actionFinish = (downloadRequest) =>
                        {
                            SocialPanelFriendInviteScript soc = (SocialPanelFriendInviteScript)downloadRequest.CustomData[0];

                            // The texture is applied only when the download's error is an empty
                            // string; on failure the row keeps its current image.
                            if (downloadRequest.DownloadResult.error == string.Empty) {
                                soc.setUpImage(downloadRequest.DownloadResult.texture);
                            }
                        };

                        friendsOnScene[i].t.text = friends[i].first_name + " " + friends[i].last_name;
                        friendsOnScene[i].friend = friends[i];

                        var dr = new DownloadRequest { url = friends[i].photo_100, onFinished = actionFinish, CustomData = new object[] { friendsOnScene[i] } };
                        d.download(dr);

                    }
                }
            }

            // Asks the grid to lay out the rows again after their contents change.
            TableFriends.transform.GetChild(0).GetComponent<UIGrid>().repositionNow = true;
        } 

        #endregion


        //Кнопки
        public GameObject SecondButton;

        int isNeedResetPosition = 0;

       public void Back()
        {
            // Loads the scene named "StarterScene" by name.
            Application.LoadLevel("StarterScene");
        }

        int gender_current;

        string save_str_current;


        public class PanelData
        {
            public string name;

            public PanelData() { }
        }

        PanelData panel_data;
        
    }
}

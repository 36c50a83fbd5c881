using System;
using GameCore.Common;
using GameCore.Net;
using GameCore.Tools;
using GameCore.UI.Tooltip;
using UnityEngine;

namespace GameCore.UI.Social
{
    /// <summary>
    /// Facebook entry of the social menu. This build has no Facebook SDK: sign-in always fails,
    /// the player is never logged in, and the tracking calls only log. A character already linked
    /// to Facebook can still be unlinked through the server.
    /// </summary>
    public class UISocialMenu_Facebook : MonoBehaviour
    {
        public static Vector2 icoSize = new Vector2(60, 60);
        public static Vector3 icoPos = new Vector3(-210, -53, 0);
        public Sprite IcoButton;
        public bool isFriendsPanel = false;

        public static string userName
        {
            get
            {
                return string.Empty;
            }
        }

        public bool isLoggedIn
        {
            get
            {
                return false;
            }
        }

        public string user_id
        {
            get
            {
                return string.Empty;
            }
        }

        void OnDisable()
        {
            isFriendsPanel = false;
        }

        public void OnLogIn()
        {
            Log.Write("FACEBOOK = OnLogIn: sign-in failed, no Facebook SDK");
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            UITooltip.Show(string.Format(I2.Loc.ScriptLocalization.Get("Вход через 0 недоступен"), "Facebook"));
        }

        /// <summary>
        /// Loading the linked character needs a Facebook access token, which there never is.
        /// </summary>
        public void OnLoadChar()
        {
            Log.Write("FACEBOOK = OnLoadChar: no Facebook session");
            OnLogIn();
        }

        /// <summary>
        /// Binding this character needs a Facebook access token, which there never is.
        /// </summary>
        public void OnRewrite()
        {
            Log.Write("FACEBOOK = OnRewrite: no Facebook session");
            OnLogIn();
        }

        public void OnLogOut()
        {
            OnLogOut(false);
        }

        /// <summary>
        /// A linked character asks for confirmation and is unlinked on the server; otherwise there
        /// is no session to end.
        /// </summary>
        public void OnLogOut(bool isForced)
        {
            Log.Write("FACEBOOK = OnLogOut");
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            isFriendsPanel = false;
            if (!isForced && Data.Player.social_FacebookToken.Length > 1)
            {
                Action okClick = () =>
                {
                    AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                    ActionManager.RequestAdd(() =>
                    {
                        ActionManager.Request<SocialMenuRequest>().SendDettachToken("fb", SocialMenuRequest.SocialType.FB, null);
                    });
                };

                Action noClick = () =>
                {
                    AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                };

                // As in the other networks, "no" comes before "yes".
                ActionManager.Instance.ShowYesNo(string.Format(I2.Loc.ScriptLocalization.Get("Выйти из соцсети"), "Facebook"), noClick, okClick, true, false, true, I2.Loc.ScriptLocalization.main_no, I2.Loc.ScriptLocalization.main_yes);
            }
        }

        public static void TrackRegistration()
        {
            Log.Write("FACEBOOK = TrackRegistration (no Facebook SDK, not sent)");
        }

        public static void TrackPurchase(string currency, float price)
        {
            Log.Write("FACEBOOK = TrackPurchase {0} {1} (no Facebook SDK, not sent)", price, currency);
        }
    }
}

/*
 * Runs a login-then-friends sequence on the wrapper assigned in the inspector. Start installs both
 * callbacks and then logs in, the login callback asks for friends, and the friend-list callback
 * prints its two strings on screen.
 */
using GameCore.Net;
using UnityEngine;
using JSONParser = MiniJSON.JSONObject;
using GameCore.Tools;
using GameCore.Plugins.OKAPI;

namespace GameCore.Test
{
    public class OKAPITest : MonoBehaviour
    {
        public OKAPIWrapper wrapper;

        private void Start()
        {
            wrapper.OnLoginComplete = OnLogin;
            wrapper.OnFriendList = OnFriendList;
            wrapper.Login();
        }

        private void OnLogin(string s)
        {
            Log.WriteToScreen("Login complete");
            wrapper.GetFriends();
        }

        private void OnFriendList(string s1, string s2)
        {
            Log.WriteToScreen("friends = {0}, with_app = {1}", s1, s2);
        }
    }
}

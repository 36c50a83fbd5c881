// Stand-in for the OK.ru API wrapper component GameCore.Plugins.OKAPI.OKAPIWrapper (a plugin, not shipped
// with the project), as its test MonoBehaviour calls it. It is never signed in: Login signs nobody in, so
// OnLoginComplete is never called, and GetFriends has no friend list to give.
using System;
using UnityEngine;

namespace GameCore.Plugins.OKAPI
{
    public class OKAPIWrapper : MonoBehaviour
    {
        public Action<string> OnLoginComplete;
        public Action<string, string> OnFriendList;

        public void Login()
        {
            Debug.Log("OKAPIWrapper: Odnoklassniki sign-in is not available, not signed in");
        }

        public void GetFriends()
        {
            Debug.Log("OKAPIWrapper: not signed in, no friend list");
        }
    }
}

/*
 * Focuses the name field whenever the add-friend screen is enabled. On submit, it queues a
 * friend-add request with the typed name, and an empty field sends nothing.
 */
using UnityEngine;
using GameCore.UI.Common;
using GameCore.Net;
using GameCore.Common;

namespace GameCore.UI.Mail
{
    public class UIMailFriendsAdd : MonoBehaviour, UIRootNode
    {
        public UIInput name_input;

        private void OnEnable()
        {
            if (null != name_input)
            {
                  name_input.isSelected = true;
            }
        }

        public void Submit()
        {
            if (!string.IsNullOrEmpty(name_input.value))
            {
                // The reply is the friends panel's first page.
                string name = name_input.value;
                // The local copy made above is what the delegate captures, so the queued request
                // uses the text as it was at submit time, even if the field changes before the
                // request runs.
                ActionManager.RequestAdd(delegate() { ActionManager.Request<MailRequest>().SendMailFriendAdd(1, name); });
            }
        }
    }
}

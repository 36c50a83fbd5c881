/*
 * Lists friends in a scroll view from a PanelData reply and sends the player to the add-friend
 * screen. Set gets pooled UIMailFriendFrame items from the scroll view's FormWidgetList and gives
 * each frame its friend's id, name and online flag. It hides frames beyond the friend count.
 * FriendAdd only changes the game state.
 */
using GameCore.Common;
using GameCore.Net;
using GameCore.UI.Common;
using System.Collections.Generic;
using UnityEngine;
 

namespace GameCore.UI.Mail
{
    public class UIMailFriendPanel : MonoBehaviour, UIRootNode
    {
        public GameObject friend_prefab;
        public UIWidgetScrollView scroll_view;

        /// <summary>
        /// Set reads only friends, which must be non-null; post_count, page_size, page and each
        /// friend's birthday are carried here but not read in this class.
        /// </summary>
        public class PanelData
        {
            public int post_count;
            public int page_size;
            public int page;
            public List<FriendData> friends;
        }

        public class FriendData
        {
            public int id;
            public string name;
            public bool online;
            public bool birthday;
        }

        private List<UIWidget> widget_list = new List<UIWidget>();
        private List<UIMailFriendFrame> item_list = new List<UIMailFriendFrame>();

        public void Set(PanelData data)
        {
            // The friend count decides how many pooled frames are needed; frames beyond it are
            // hidden by the loop rather than removed.
            scroll_view.FormWidgetList<UIMailFriendFrame>(data.friends.Count, item_list, widget_list, friend_prefab, true);

            for (int i = 0; i < item_list.Count; i++)
            {
                if (i < data.friends.Count)
                {
                    // The frame keeps the id so a later remove click can send it, and colours the
                    // name green when online and red when offline.
                    item_list[i].Set(data.friends[i].id, data.friends[i].name, data.friends[i].online);
                    if (!item_list[i].gameObject.activeSelf)
                    {
                        item_list[i].gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (item_list[i].gameObject.activeSelf)
                    {
                        item_list[i].gameObject.SetActive(false);
                    }
                }
            }
            scroll_view.Set(widget_list);
        }

		public void FriendAdd()
		{
            // Only the game state changes here; no request is sent from this panel.
            ActionManager.Instance.State.state = StateMachine.GameState.MailFriendAdd;
		}


	}
}

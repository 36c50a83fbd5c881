/*
 * Exposes the shared UIForum instance through a static property that other code can read.
 */
using GameCore.Net;
using GameCore.UI.Common;
using GameCore.Common;
using GameCore.UI.Forum;


namespace GameCore.UI.Forum
{
    
    public class UIForumMessageUpdater : UnityEngine.MonoBehaviour
    {

        public static UI.Forum.UIForum forum
        {
            get { return UI.Forum.UIForum.inst; }
        }
      
    }
}

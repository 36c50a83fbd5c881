using UnityEngine;
using GameCore.Common;
using Odnoklassniki;

namespace GameCore.UI.Social
{
    /// <summary>
    /// One row of the Odnoklassniki friend list: the friend's name and photo. The photo starts as
    /// the friend's default one and is replaced once the real one has downloaded.
    /// </summary>
    public class OdnoklassnikiFriendComponent : MonoBehaviour
    {
        public UILabel labelName;
        public UI2DSprite sprAvatar;

        public void Set(Friend friend)
        {
            labelName.text = friend.name;
            if (friend.photo != null)
            {
                sprAvatar.sprite2D = friend.photo;
            }
            if (!string.IsNullOrEmpty(friend.photoUrl))
            {
                ActionManager.Instance.State.GetSceneComponent<UISocialMenu_v2>().OK.StartProcessLoadImage(friend.photoUrl, this);
            }
        }
    }
}

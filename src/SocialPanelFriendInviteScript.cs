using UnityEngine;
using com.playGenesis.VkUnityPlugin;

/// <summary>
/// One row of the VK friend list: the friend, the name label t and the avatar, which is set once
/// its picture has downloaded.
/// </summary>
public class SocialPanelFriendInviteScript : MonoBehaviour
{
    public UILabel t;
    public UITexture avatar;
    public VKUser friend;

    public void setUpImage(Texture2D texture)
    {
        avatar.mainTexture = texture;
    }
}

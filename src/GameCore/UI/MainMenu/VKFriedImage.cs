/*
 * Holds a Texture2D together with a long user id, and has no behavior of its own.
 */
using UnityEngine;



using GameCore.UI.Common;
using GameCore.UI.MainMenu;

namespace GameCore.UI.MainMenu {
    public class VKFriedImage{
        public Texture2D Img;
        public long VKUserId;
    }
}

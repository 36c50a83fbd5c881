namespace FENNOVO {
    using UnityEngine;
    using GameCore.Common;
    using GameCore.Tools.Memory;

    /// <summary>
    /// A button that puts value, a link in the game's markup such as "[url=player=5]Name[/url]",
    /// on the clipboard when clicked.
    /// </summary>
    public class FENNOVO_CopyLink : MonoBehaviour {
        public string value = string.Empty;

        void OnClick() {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            MemoryManager.Clipboard = value;
        }
    }
}

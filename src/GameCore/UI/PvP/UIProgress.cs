using UnityEngine;

namespace GameCore.UI.PvP
{
    /// <summary>
    /// A plain progress strip: Set takes the part done, 0 to 1.
    /// </summary>
    public class UIProgress : MonoBehaviour
    {
        public UIProgressBar bar;

        public void Set(float value)
        {
            bar.value = Mathf.Clamp01(value);
        }
    }
}

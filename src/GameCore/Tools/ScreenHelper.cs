namespace GameCore.Tools
{
    using UnityEngine;

    /// <summary>
    /// Screen sizes of the UI. The screens are laid out for 640 x 1136 virtual pixels.
    /// </summary>
    public static class ScreenHelper
    {
        public const int DesignWidth = 640;
        public const int DesignHeight = 1136;

        /// <summary>
        /// Virtual height that keeps the whole 640-pixel design width on screen: 1136 on screens
        /// as wide as the design or wider, more on narrower (longer) screens. A 1080 x 2340
        /// screen gives 1387.
        /// </summary>
        public static int CalculateManualHeight()
        {
            if (Screen.width <= 0 || Screen.height <= 0)
            {
                return DesignHeight;
            }
            float aspect = (float)Screen.width / Screen.height;
            if (aspect >= (float)DesignWidth / DesignHeight)
            {
                return DesignHeight;
            }
            return Mathf.RoundToInt(DesignWidth / aspect);
        }
    }
}

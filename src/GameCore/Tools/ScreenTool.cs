namespace GameCore.Tools
{
    /// <summary>
    /// Fits the UI to screens longer than the design.
    /// </summary>
    public static class ScreenTool
    {
        /// <summary>
        /// Gives every UI root the virtual height from ScreenHelper, so that on long screens the
        /// full design width stays visible instead of being cut at the sides.
        /// </summary>
        public static void FixLongScreen()
        {
            int height = ScreenHelper.CalculateManualHeight();
            foreach (UIRoot root in UIRoot.list)
            {
                if (root != null)
                {
                    root.manualHeight = height;
                }
            }
        }
    }
}

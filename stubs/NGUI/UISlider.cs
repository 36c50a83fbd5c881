// Stand-in for NGUI's UISlider (the library is not available): a progress bar that the player can
// drag. There is no device input, and nothing is drawn.
public class UISlider : UIProgressBar
{
    /// <summary>Nothing is drawn, so there is nothing to bring up to date.</summary>
    public void ForceUpdate()
    {
    }
}

// Stand-in for NGUI's UIProgressBar (the library is not available): a value from 0 to 1 shown by a
// foreground widget. Nothing is drawn; the value is kept.
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
    [SerializeField] UIWidget mFG;

    float mValue = 1f;

    public UIWidget foregroundWidget
    {
        get { return mFG; }
        set { mFG = value; }
    }

    public float value
    {
        get { return mValue; }
        set { mValue = Mathf.Clamp01(value); }
    }

    /// <summary>The alpha of the foreground widget.</summary>
    public float alpha
    {
        get { return mFG != null ? mFG.alpha : 1f; }
        set
        {
            if (mFG != null)
                mFG.alpha = value;
        }
    }
}

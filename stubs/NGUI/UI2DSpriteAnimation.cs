// Stand-in for NGUI's UI2DSpriteAnimation (the library is not available): while enabled, shows
// frames one after another in the UI2DSprite of its object, framesPerSecond a second; at the end
// it starts over (loop) or stops on the last frame and disables itself.
using UnityEngine;

public class UI2DSpriteAnimation : MonoBehaviour
{
    public int framesPerSecond = 30;
    public bool loop = true;
    public Sprite[] frames = new Sprite[0];

    int mIndex;
    float mElapsed;

    public bool isPlaying => enabled;

    public void Play()
    {
        enabled = true;
    }

    /// <summary>Back to the first frame, shown at once.</summary>
    public void ResetToBeginning()
    {
        mIndex = 0;
        mElapsed = 0f;
        ShowFrame();
    }

    void Update()
    {
        if (frames == null || frames.Length == 0 || framesPerSecond <= 0)
            return;
        float rate = 1f / framesPerSecond;
        mElapsed += Time.deltaTime;
        while (mElapsed >= rate)
        {
            mElapsed -= rate;
            if (mIndex + 1 < frames.Length)
            {
                mIndex++;
            }
            else if (loop)
            {
                mIndex = 0;
            }
            else
            {
                enabled = false;
                break;
            }
            ShowFrame();
        }
    }

    void ShowFrame()
    {
        UI2DSprite sprite = GetComponent<UI2DSprite>();
        if (sprite != null && frames != null && mIndex < frames.Length)
            sprite.sprite2D = frames[mIndex];
    }
}

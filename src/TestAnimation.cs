/*
 * Click sets Play. The next Update clears it and plays animation, and sprite_anim if assigned, at
 * most once per frame.
 */
using UnityEngine;

using GameCore.UI.Animations;

public class TestAnimation : MonoBehaviour
{
    public bool Play = false;
    public EffectInitializer animation;
    public UI2DSpriteAnimation sprite_anim;

    void Update()
    {
        if (Play)
        {
            Play = false;
            animation.Play();
            if (sprite_anim != null) sprite_anim.Play();
        }
    }

    public void Click()
    {
        Play = true;
    }
}

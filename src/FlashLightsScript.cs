using System.Collections.Generic;
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;
using UnityEngine;

/// <summary>
/// The screen-wide cover that hides screen changes. PlayForward fades it in (TA_flash, tinted
/// with the given colour, together with the light layer TA_light) over the given seconds;
/// PlayReverse fades it out. When the cover is complete, the machine switches to the given state
/// if asked to, and the onEnd handlers run once and leave the list. A state change of the
/// StateMachine reverses the cover.
/// play_stat: 0 the screen is covered, 1 the screen is clear, 2 the cover is fading in or out.
/// </summary>
public class FlashLightsScript : MonoBehaviour
{
    public TweenAlpha TA_light;
    public TweenAlpha TA_flash;

    /// <summary>
    /// Seconds that a fade takes when the caller gives none, and that the fade-out takes.
    /// </summary>
    public float duration = 0.5f;

    public List<EventDelegate> onEnd = new List<EventDelegate>();

    public int play_stat = 1;

    /// <summary>
    /// True from PlayForward until PlayReverse or SetNull: the cover is there or coming.
    /// </summary>
    public bool isDark_sv { get; private set; }

    public bool is_in_play_sv
    {
        get { return play_stat == 2; }
    }

    bool is_ready;
    bool is_forward;
    bool is_switch_state;
    StateMachine.GameState target_state;

    public void PlayForward(StateMachine.GameState state)
    {
        PlayForward(state, false, duration, Color.black);
    }

    public void PlayForward(StateMachine.GameState state, bool switch_state, float time)
    {
        PlayForward(state, switch_state, time, Color.black);
    }

    public void PlayForward(bool switch_state, float time, Color color)
    {
        PlayForward(ActionManager.Instance.State.state, switch_state, time, color);
    }

    /// <summary>
    /// With switch_state the machine goes to state once the screen is covered.
    /// </summary>
    public void PlayForward(StateMachine.GameState state, bool switch_state, float time, Color color)
    {
        Ready();
        target_state = state;
        is_switch_state = switch_state;
        is_forward = true;
        isDark_sv = true;
        play_stat = 2;

        UIWidget cover = TA_flash.GetComponent<UIWidget>();
        if (cover != null)
        {
            cover.color = new Color(color.r, color.g, color.b, cover.color.a);
        }
        Fade(TA_flash, time, true);
        Fade(TA_light, time, true);
    }

    public void PlayReverse()
    {
        PlayReverse(string.Empty);
    }

    /// <summary>
    /// caller names the place that reverses, for the log. A clear screen stays as it is.
    /// </summary>
    public void PlayReverse(string caller)
    {
        Ready();
        if (!isDark_sv)
        {
            return;
        }
        Log.Write("Flash reverse {0}", caller);
        is_forward = false;
        is_switch_state = false;
        isDark_sv = false;
        play_stat = 2;
        Fade(TA_flash, duration, false);
        Fade(TA_light, duration, false);
    }

    /// <summary>
    /// Clears the screen at once, with no fade and no onEnd.
    /// </summary>
    public void SetNull()
    {
        is_ready = true;
        is_forward = false;
        is_switch_state = false;
        isDark_sv = false;
        play_stat = 1;
        GeneralPrefs.SetTweensToNull(true, TA_flash, TA_light);
    }

    void Update()
    {
        Ready();
        if (play_stat != 2 || TA_flash.enabled || TA_light.enabled)
        {
            return;
        }
        if (!is_forward)
        {
            play_stat = 1;
            return;
        }
        play_stat = 0;
        if (is_switch_state)
        {
            is_switch_state = false;
            ActionManager.Instance.State.state = target_state;
        }
        // Handlers added while these run wait for the next cover.
        List<EventDelegate> handlers = new List<EventDelegate>(onEnd);
        onEnd.Clear();
        EventDelegate.Execute(handlers);
    }

    /// <summary>
    /// The first use sets both layers to fade from nothing to full and leaves the screen clear.
    /// </summary>
    void Ready()
    {
        if (is_ready)
        {
            return;
        }
        TA_flash.from = 0f;
        TA_flash.to = 1f;
        TA_light.from = 0f;
        TA_light.to = 1f;
        SetNull();
    }

    static void Fade(UITweener tween, float time, bool forward)
    {
        tween.delay = 0f;
        tween.duration = time;
        tween.Play(forward);
    }
}

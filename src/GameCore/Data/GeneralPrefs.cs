using System.Collections.Generic;
using UnityEngine;

namespace GameCore.Data
{
    /// <summary>
    /// Shared helpers for showing objects and playing NGUI tweens, and a few global flags. The
    /// SetObjActive methods can also be called as extensions on a GameObject or a component.
    /// </summary>
    public static class GeneralPrefs
    {
        /// <summary>
        /// Set once the first scene has loaded (by StateMachine or the bundle loader). The login
        /// screen waits for it before it shows the block notice.
        /// </summary>
        public static bool isLoaded = false;

        /// <summary>
        /// Standard durations of the show and hide animations: fast is 0.15 s, medium 0.3 s.
        /// </summary>
        public enum AnimationSpeed
        {
            fast,
            medium
        }

        static float GetDuration(AnimationSpeed speed)
        {
            return speed == AnimationSpeed.fast ? 0.15f : 0.3f;
        }

        #region Activation

        /// <summary>
        /// Changes the active state only when it differs, so no needless OnEnable or OnDisable
        /// runs. A null object is ignored.
        /// </summary>
        public static void SetObjActive(this GameObject obj, bool setActive = true)
        {
            if (obj == null)
            {
                return;
            }
            if (obj.activeSelf != setActive)
            {
                obj.SetActive(setActive);
            }
        }

        /// <summary>
        /// Same for the object that carries the component, e.g. a Transform.
        /// </summary>
        public static void SetObjActive(this Component component, bool setActive = true)
        {
            if (component == null)
            {
                return;
            }
            SetObjActive(component.gameObject, setActive);
        }

        #endregion

        #region Tweens

        /// <summary>
        /// Puts the tweens at their start (true, factor 0) or at their end (false, factor 1) and
        /// stops them there. Null entries are skipped.
        /// </summary>
        public static void SetTweensToNull(bool toStart, params UITweener[] tweens)
        {
            if (tweens == null)
            {
                return;
            }
            float factor = toStart ? 0f : 1f;
            foreach (UITweener tween in tweens)
            {
                if (tween == null)
                {
                    continue;
                }
                tween.tweenFactor = factor;
                tween.Sample(factor, true);
                tween.enabled = false;
            }
        }

        /// <summary>
        /// Plays one tween forward from its start, as for a short pop of a label.
        /// </summary>
        public static void PlayTweenAnimation(UITweener tween)
        {
            PlayTweenAnimationFromStart(tween, true);
        }

        /// <summary>
        /// Restarts the tween from the start of the chosen direction: forward from factor 0, or
        /// backward from factor 1.
        /// </summary>
        public static void PlayTweenAnimationFromStart(this UITweener tween, bool forward = true)
        {
            if (tween == null)
            {
                return;
            }
            float factor = forward ? 0f : 1f;
            tween.tweenFactor = factor;
            tween.Sample(factor, false);
            tween.enabled = true;
            if (forward)
            {
                tween.PlayForward();
            }
            else
            {
                tween.PlayReverse();
            }
        }

        public static void PlayTweenAnimations(params UITweener[] tweens)
        {
            PlayAll(tweens, true);
        }

        /// <summary>
        /// Gives every tween this duration before it is played.
        /// </summary>
        public static void PlayTweenAnimations(float duration, params UITweener[] tweens)
        {
            SetDuration(tweens, duration);
            PlayAll(tweens, true);
        }

        public static void PlayTweenAnimationsReverse(params UITweener[] tweens)
        {
            PlayAll(tweens, false);
        }

        public static void PlayTweenAnimationsReverse(float duration, params UITweener[] tweens)
        {
            SetDuration(tweens, duration);
            PlayAll(tweens, false);
        }

        /// <summary>
        /// Shows: the tweens play forward from their start.
        /// </summary>
        public static void PlayTweenAnimation_show(params UITweener[] tweens)
        {
            PlayAll(tweens, true);
        }

        public static void PlayTweenAnimation_show(AnimationSpeed speed, params UITweener[] tweens)
        {
            SetDuration(tweens, GetDuration(speed));
            PlayAll(tweens, true);
        }

        public static void PlayTweenAnimation_show(AnimationCurve curve, AnimationSpeed speed, params UITweener[] tweens)
        {
            SetCurve(tweens, curve);
            SetDuration(tweens, GetDuration(speed));
            PlayAll(tweens, true);
        }

        /// <summary>
        /// Hides: the tweens play backward from their end.
        /// </summary>
        public static void PlayTweenAnimation_hide(params UITweener[] tweens)
        {
            PlayAll(tweens, false);
        }

        public static void PlayTweenAnimation_hide(AnimationSpeed speed, params UITweener[] tweens)
        {
            SetDuration(tweens, GetDuration(speed));
            PlayAll(tweens, false);
        }

        public static void PlayTweenAnimation_hide(AnimationCurve curve, AnimationSpeed speed, params UITweener[] tweens)
        {
            SetCurve(tweens, curve);
            SetDuration(tweens, GetDuration(speed));
            PlayAll(tweens, false);
        }

        static void PlayAll(IEnumerable<UITweener> tweens, bool forward)
        {
            if (tweens == null)
            {
                return;
            }
            foreach (UITweener tween in tweens)
            {
                PlayTweenAnimationFromStart(tween, forward);
            }
        }

        static void SetDuration(IEnumerable<UITweener> tweens, float duration)
        {
            if (tweens == null)
            {
                return;
            }
            foreach (UITweener tween in tweens)
            {
                if (tween != null)
                {
                    tween.duration = duration;
                }
            }
        }

        static void SetCurve(IEnumerable<UITweener> tweens, AnimationCurve curve)
        {
            if (tweens == null || curve == null)
            {
                return;
            }
            foreach (UITweener tween in tweens)
            {
                if (tween != null)
                {
                    tween.animationCurve = curve;
                }
            }
        }

        #endregion

        #region Widgets

        /// <summary>
        /// Makes the button's normal tint white.
        /// </summary>
        public static void SetButtonColorWhite(UIButton button)
        {
            if (button != null)
            {
                button.defaultColor = Color.white;
            }
        }

        /// <summary>
        /// Scrolls the panel's vertical scroll view to a relative position: 0 shows the top of
        /// the content, 1 its bottom. Content no taller than the view is left as it is.
        /// </summary>
        public static void RepositionScrollPanel(UIPanel panel, float amount)
        {
            if (panel == null)
            {
                return;
            }
            UIScrollView scroll = panel.GetComponent<UIScrollView>();
            if (scroll == null)
            {
                return;
            }
            Bounds bounds = scroll.bounds;
            float viewHeight = panel.baseClipRegion.w;
            float free = bounds.size.y - viewHeight;
            if (free <= 0f)
            {
                return;
            }
            amount = Mathf.Clamp01(amount);
            // Centre of the view, in the panel's space, for the wanted position.
            float top = bounds.center.y + bounds.size.y * 0.5f;
            float targetCenter = top - viewHeight * 0.5f - free * amount;
            float currentCenter = panel.clipOffset.y + panel.baseClipRegion.y;
            scroll.MoveRelative(new Vector3(0f, currentCenter - targetCenter, 0f));
        }

        #endregion

        /// <summary>
        /// The avatar string's gender marker is "avatar0" for a man and "avatar1" for a woman
        /// (as TestUnloadTextures reads it). A string without "avatar1" counts as a man.
        /// </summary>
        public static bool IsMenAvatar(string avatar)
        {
            if (string.IsNullOrEmpty(avatar))
            {
                return true;
            }
            return avatar.IndexOf("avatar1") < 0;
        }
    }
}

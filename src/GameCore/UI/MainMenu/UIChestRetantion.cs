/*
 * Drives a chest button from the chest data in Player: every frame UpdateText shows the cooldown
 * label while it runs, or, once it ends, picks the open or closed look and throttles a menu
 * refresh. While the chest can be opened, particles spawn under objOpen and its position tween
 * replays. GetReward sends one chest request per claim. A negative chestNum skips all chest data
 * and only spawns particles.
 */
using UnityEngine;
using GameCore.Data;
using GameCore.Common;
using GameCore.Tools;
using System;

namespace GameCore.UI.MainMenu {
    public class UIChestRetantion : MonoBehaviour {
        /// <summary>
        /// Static, so the 2-second refresh throttle is shared by every chest instance, not kept per
        /// chest.
        /// </summary>
        public static DateTime timeOfUpdate;
        public int chestNum = 1;
        public GameObject objOpen, objClose;
        public FENNOVO_WidgetPositioner positioner;
        public float tweenPositionDistanceMin = 10;
        bool isRewardGetted = false;
        float stepper;
        float draggingTimer;

        const float stepperMax = .1f;
        const float amplitude = 2f;
        const float constDraggingTime = 6f;

        #region Переменные для анимации
        [Header("Переменные для анимации", order = 1)]
        public GameObject prefabParticles;
        public Vector2 
            particlesDiapasonX, 
            particlesDiapasonY,
            particlesDiapasonScale,
            particlesDiapasonDuration;
        public float particlesTimeSpawn;
        float particlesTimer;
        #endregion

        /// <summary>
        /// True only while the chest is enabled and this instance has not already sent its claim.
        /// </summary>
        bool isCanOpen { get { return Player.ChestNumber(chestNum).isEnabled && !isRewardGetted; } }

        void UpdateText() {
            if (chestNum >= 0) {
                int cooldown = Player.ChestNumber(chestNum).cooldown;

                GeneralPrefs.SetObjActive(positioner.gameObject, cooldown > 0);

                if (cooldown > 0) {
                    isRewardGetted = false;

                    // The old length is kept so positions are recomputed only when the label's
                    // length changes, e.g. from "10:00" to "9:59".
                    int len = positioner.labelPost.text.Length;

                    positioner.labelPost.text = " " + StringTools.SecondsToTwoCount(cooldown);

                    if (len != positioner.labelPost.text.Length) {
                        positioner.UpdatePositions();
                    }
                } else {
                    if (!Player.ChestNumber(chestNum).isEnabled) {
                        isRewardGetted = false;
                    }

                    // A chest whose cooldown has ended but is still disabled is stale, so a
                    // MainMenu request is sent at most once every 2 seconds.
                    bool needToUpdateFromServer = !Player.ChestNumber(chestNum).isEnabled;
                    double timeFromUpdated = (DateTime.Now - timeOfUpdate).TotalSeconds;

                    if (needToUpdateFromServer && timeFromUpdated > 2d) {
                        timeOfUpdate = DateTime.Now;
                        ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
                    }
                }

                GeneralPrefs.SetObjActive(objOpen, isCanOpen);
                // objClose always shows the opposite of objOpen, so exactly one of the two is
                // visible.
                GeneralPrefs.SetObjActive(objClose, !objOpen.activeSelf);

                if (isCanOpen) {
                    UpdateDragging();
                    UpdateParticle();
                }
            } else {
                UpdateParticle();
            }
        }

        void OnEnable() {
            isRewardGetted = false;
            UpdateText();

            // Negative chestNum marks a decorative instance, so particles spawn under this object
            // itself.
            if (chestNum < 0) {
                objOpen = gameObject;
            }      
        }

        void Update() {
            UpdateText();
        }

        public void GetReward() {
            if (isCanOpen && chestNum >= 0) {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                // Makes isCanOpen false at once, so repeated taps send no further request until
                // UpdateText clears this once the chest is no longer enabled.
                isRewardGetted = true;
                ActionManager.RequestClass_add(ActionManager.RequestTypes.ChestsRequest, chestNum, new string[0]);
            }
        }

        void UpdateParticle() {
            particlesTimer += Time.deltaTime;

            // The loop spends the time in steps, so a long frame spawns several particles. With
            // particlesTimeSpawn 0.2 and a 0.5 s timer, two spawn and 0.1 carries over.
            while (particlesTimer > particlesTimeSpawn) {
                particlesTimer -= particlesTimeSpawn;

                GameObject newObj = NGUITools.AddChild(objOpen, prefabParticles);

                float
                    posX = GetDiapasonValue(particlesDiapasonX),
                    posY = GetDiapasonValue(particlesDiapasonY),
                    scale = GetDiapasonValue(particlesDiapasonScale),
                    duration = GetDiapasonValue(particlesDiapasonDuration);

                newObj.GetComponent<UI2DSprite>().keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
                // Scaling only the height is enough, because width follows height under
                // BasedOnHeight.
                newObj.GetComponent<UI2DSprite>().height = (int)(newObj.GetComponent<UI2DSprite>().height * scale);

                // objOpen's local position is subtracted so that the ranges act as offsets from
                // objOpen's parent, not from objOpen itself.
                newObj.transform.localPosition = posX * Vector3.right + posY * Vector3.up - objOpen.transform.localPosition;
                newObj.GetComponent<TweenPosition>().from = newObj.transform.localPosition;
                // The rise runs from one to two times tweenPositionDistanceMin. With 10 it moves
                // up by 10 to 20 units.
                newObj.GetComponent<TweenPosition>().to = newObj.transform.localPosition + Vector3.up * tweenPositionDistanceMin * (1 + UnityEngine.Random.value);
                newObj.GetComponent<TweenPosition>().duration = duration;
                newObj.GetComponent<TweenAlpha>().duration = duration;
                newObj.GetComponent<TweenScale>().duration = duration;
                // Each particle destroys itself when its alpha tween ends, so spawned objects do
                // not build up.
                EventDelegate.Add(newObj.GetComponent<TweenAlpha>().onFinished, () => { Destroy(newObj); });

                GeneralPrefs.SetObjActive(newObj);
                GeneralPrefs.PlayTweenAnimations(new UITweener[] {
                    newObj.GetComponent<TweenPosition>(),
                    newObj.GetComponent<TweenRotation>(),
                    newObj.GetComponent<TweenAlpha>(),
                    newObj.GetComponent<TweenScale>()
                });
            }
        }

        void UpdateDragging() {
            if (chestNum < 0) {
                return;
            }

            // The timer starts at 0, so the tween plays on the first eligible frame and then every
            // 6 seconds.
            draggingTimer -= Time.deltaTime;

            if (draggingTimer <= 0) {
                draggingTimer = constDraggingTime;
                GeneralPrefs.PlayTweenAnimations(new UITweener[] { objOpen.GetComponent<TweenPosition>() });
            } 
        }

        float GetDiapasonValue(Vector2 diap) {
            // Returns a value between x and y. With (2, 4) and a random value of 0.5 it gives 3.
            return diap.x + (diap.y - diap.x) * UnityEngine.Random.value;
        }
    }
}

/*
 * A single loot drop that flies to a random floor spot, waits to be collected, and then flies to
 * the avatar and removes itself. Play stores the layout points and starts the Process coroutine.
 * Process keeps a static list of recent landing spots so that drops do not pile up. A click, or
 * OnClickWithDelay from UILoot, sets a flag that ends the waiting phase early. Item drops first
 * cross-fade from the generic icon into the item picture, and currency drops with a positive
 * reward value detach a floating amount label.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using GameCore.Tools;
using GameCore.UI.Animations;
using GameCore.Common;
using GameCore.Data;

namespace GameCore.UI.Fight
{
    public class UILootItem : MonoBehaviour
    {
        /// <summary>
        /// Set from code by UILoot; a value above zero, together with an icon sprite, makes the
        /// drop show a floating amount.
        /// </summary>
        [System.NonSerialized]
        public int rewardValue = 0;

        public UI2DSprite icon;
        public UI2DSprite border;
        public UI2DSprite item;

        /// <summary>
        /// Set by OnClick; it ends the five-second waiting phase and skips the later pickup sound.
        /// </summary>
        bool is_clicked;

        Vector3 floor_level;
        Vector3 pos_avatar;
        Vector2 buttons_area;

        float speedRandomizer = 1;

        void OnEnable()
        {
            // Picks a factor between 0.9 and 1.1 that scales the flight speed, so drops do not
            // move in lockstep.
            speedRandomizer = 0.9f + Random.value * 0.2f;
        }

        public void OnClickWithDelay(float timer)
        {
            // Calls OnClick by name through Unity's Invoke.
            Invoke("OnClick", timer);
        }
        public void OnClick()
        {
            is_clicked = true;
            PlayPickUpSound();
        }

        /// <summary>
        /// Shared by all drops: the last few landing spots, used to keep new drops at least
        /// minLootDistanse apart.
        /// </summary>
        public static List<Vector3> listLastPositions = new List<Vector3>();
        public static float minLootDistanse = 65;

        /// <summary>
        /// The object is activated first, because a coroutine cannot start on an inactive object.
        /// </summary>
        public void Play(Vector3 floor_level, Vector3 pos_avatar, Vector2 buttons_area)
        {
            if (!gameObject.activeSelf) gameObject.SetActive(true);
            this.floor_level = floor_level;
            this.pos_avatar = pos_avatar;
            this.buttons_area = buttons_area;

            StartCoroutine(Process());
        }

        /// <summary>
        /// Item drops play the item sound and currency drops the award sound.
        /// </summary>
        public void PlayPickUpSound()
        {
            if (item.sprite2D != null)
            {
                AudioManager.PlaySound(AudioManager.SoundList.DropItem);
            }
            else
            {
                AudioManager.PlaySound(AudioManager.SoundList.PickupAward);
            }
        }

        IEnumerator Process()
        {
            transform.localScale = Vector3.one*0.5f;

            FENNOVO_parallax_object paralax = gameObject.GetComponent<FENNOVO_parallax_object>();
            paralax.enabled = true;

            Vector3 pos_target = Vector3.zero;

            // Tries up to 25 candidates, each in the left band (-floor.x to buttons.x) or, with
            // half odds, the right band (buttons.y to floor.x). An empty list gives a closest
            // distance of 1000, so the first candidate is taken. If no candidate is far enough,
            // the last one is kept.
            for(int i=0;i<25;i++)
            {
                pos_target = Vector3.right * Random.Range(-floor_level.x, buttons_area.x) + Vector3.up * floor_level.y;
                if (Random.value < 0.5f) pos_target = Vector3.right * Random.Range(buttons_area.y, floor_level.x) + Vector3.up * floor_level.y;

                float closest_dist = 1000;
                if (listLastPositions.Count > 0)
                {
                    foreach (Vector3 pos in listLastPositions)
                    {
                        float dist = Vector3.Distance(pos_target, pos);
                        if (dist < closest_dist) closest_dist = dist;
                    }
                }
                if (closest_dist > minLootDistanse) break;
            }

            // Together with the add below, this keeps the shared list at no more than four spots.
            if (listLastPositions.Count > 3) listLastPositions.RemoveAt(0);

            if (listLastPositions.Count > 3) listLastPositions.RemoveAt(0);

            listLastPositions.Add(pos_target);

            float time = 0;

            float timeOfY = 0.4f;
            float speedY = 2;
            Vector3 maxY = Vector3.up * 250 + Vector3.right * pos_target.x * timeOfY;

            Debug.Log("ЗАПУСКАЕМ АНИМАЦИЮ ПОЛЁТА В ТОЧКУ " + pos_target);

            // Time runs from 0 to 1, so the flight takes about 1 / (1.3 × speedRandomizer) s,
            // which is about 0.77 s at 1.0.
            while (time < 1)
            {
                time += Time.deltaTime * 1.3f * speedRandomizer;
                if (time > 1) time = 1;

                float x = pos_target.x * time;
                float y = 0;
                // Rise phase for the first 40 %: y = 250 × √(time / 0.4), which rises quickly and
                // then eases. At time 0.1, y = 250 × 0.5 = 125.
                if (time < timeOfY)
                {
                    float treshold = time / timeOfY;
                    float tresholdspeedY1 = 1 / speedY;
                    y = maxY.y * Mathf.Pow(treshold, tresholdspeedY1);
                }
                else
                {
                    // Fall phase: a squared blend from 250 down to the target height. At time 0.7
                    // the blend is 0.25, so y = 187.5 − 90 = 97.5 with the target at -360.
                    float parabola = Mathf.Pow((time - timeOfY) / (1 - timeOfY), speedY);
                    y = maxY.y * (1 - parabola) + pos_target.y * parabola;
                }

                // Position is driven through the parallax component's start position, not the
                // transform directly.
                paralax.SetStartPos(Vector3.right * x + Vector3.up *y);

                transform.localScale = Vector3.Lerp(Vector3.one * 0.5f, Vector3.one, time);

                yield return 0;
            }
            paralax.SetStartPos(pos_target);
            paralax.enabled = true;

            // переход в следующие состояние

            time = 0;
            // Waits up to 5 s for a click before collecting automatically.
            while (time < 5 && !is_clicked)
            {
                time += Time.deltaTime;
                yield return 0;
            }

            // Holds the drop while the reward window is open and checks again once a second.
            while (UIReward_v4.isRewardActive)
            {
                yield return new WaitForSeconds(1);
            }

            if (!is_clicked) PlayPickUpSound();



            // Item reveal: the object moves up 90 while the icon moves down 90, so the icon stays
            // put as it fades out and the item picture fades in above it. This takes about a third
            // of a second.
            if (item.sprite2D != null)
            {
                item.alpha = 0;
                border.alpha = 0;

                if (!item.gameObject.activeSelf) item.gameObject.SetActive(true);
                item.enabled = true;

                if (!border.gameObject.activeSelf) border.gameObject.SetActive(true);

                Vector3 pos_target_new = pos_target + Vector3.up * 90;

                time = 0;
                float speed = 3;
                while (time < 1)
                {
                    time += Time.deltaTime * speed;

                    item.alpha = Mathf.Lerp(0, 1, time);
                    border.alpha = Mathf.Lerp(0, 1, time);
                    icon.alpha = Mathf.Lerp(1, 0, time);
                    paralax.SetStartPos(Vector3.Lerp(pos_target, pos_target_new, time));
                    icon.transform.localPosition = Vector3.Lerp(Vector3.zero, -90 * Vector3.up, time);

                    yield return 0;
                }
                pos_target = pos_target_new;
            }

            if (icon.sprite2D != null && rewardValue>0)
            {
                // The label is moved to the parent, so it survives this object's destruction and
                // is not carried by the tweens below. It then rises 150 units.
                TweenPosition TP = transform.Find("bonus").GetComponent<TweenPosition>();

                TP.transform.parent = this.transform.parent;

                TP.from = TP.transform.localPosition;
                TP.to = TP.from + Vector3.up * 150;

                TP.GetComponent<UILabel>().text = rewardValue.ToString();
                TP.transform.Find("ico").GetComponent<UI2DSprite>().sprite2D = icon.sprite2D;

                GeneralPrefs.SetObjActive(TP.gameObject);
            }

            // Parallax is switched off so that the tweens alone control the position from here on.
            paralax.enabled = false;

            // Flies to the avatar over 0.8 s while growing to double size, and fades during the
            // last 0.4 s. Destroying after 1 s lets all three tweens finish first.
            TweenPosition TPos = NGUITools.AddMissingComponent<TweenPosition>(this.gameObject);

            TPos.animationCurve = AnimationCurvesCollection.StandartWave;

            TPos.from = this.transform.localPosition;
            TPos.to = pos_avatar;
            TPos.delay = 0;
            TPos.duration = 0.8f;
            TPos.ResetToBeginning();
            TPos.tweenFactor = 0;
            TPos.PlayForward();

            TweenScale TS = NGUITools.AddMissingComponent<TweenScale>(this.gameObject);

            TS.animationCurve = AnimationCurvesCollection.DeepWave;

            TS.from = Vector3.one;
            TS.to = Vector3.one * 2;
            TS.delay = 0;
            TS.duration = 0.8f;
            TS.ResetToBeginning();
            TS.tweenFactor = 0;
            TS.PlayForward();

            TweenAlpha TA = NGUITools.AddMissingComponent<TweenAlpha>(this.gameObject);

            TA.animationCurve = AnimationCurvesCollection.StandartWave;

            TA.from = 1;
            TA.to = 0;
            TA.delay = 0.4f;
            TA.duration = 0.4f;
            TA.ResetToBeginning();
            TA.tweenFactor = 0;
            TA.PlayForward();

            yield return new WaitForSeconds(1);
            Destroy(this.gameObject);
        }
    }
}

/*
 * Shows arena reward totals. Set resets the labels, hides the item row when no item was earned,
 * activates the panel and starts a chain of two coroutines. The first waits; the second counts the
 * labels up from zero while a sound plays. OnClose either skips a running animation or requests
 * the main menu. A skip speeds the count to finish in about K1 seconds and fades the sound, then
 * closes automatically after K2 seconds.
 */
namespace GameCore.UI.ArenaPanel {
    using UnityEngine;
    using System.Collections;
    using GameCore.Common;
    using GameCore.UI.Common.Audio;

    public class UIArenaTotalReward : MonoBehaviour {
        public UILabel exp_earned_label;
        public UILabel silver_earned_label;
        public UILabel item_earned_label;
        public UITexture item_icon;
        public UINetAudioSource sound;

        int exp_earned_current;
        int silver_earned_current;
        int item_earned_current;
        bool is_animation;

        bool is_skip_animation;
        float animation_1_stage = 1.5f,
              animation_2_stage = 4.0f;

        public float
            K1 = 0.3f,
            K2 = 0.5f;

        public void Set(int exp_earned, int silver_earned, int item_earned) {
            is_animation = true;

            if (sound.clip != null) {
                // The count-up lasts exactly the clip length: a 2-second clip gives a stage end of
                // 3.5, so the count runs from 1.5 to 3.5.
                animation_2_stage = sound.clip.length + animation_1_stage;
            }

            exp_earned_label.text = "0";
            silver_earned_label.text = "0";
            item_earned_label.text = "0";

            exp_earned_current = exp_earned;
            silver_earned_current = silver_earned;
            item_earned_current = item_earned;

            // SetActive is called only when the state differs. With item_earned of 0, both the
            // icon and its label are hidden.
            if (item_icon.gameObject.activeSelf != (item_earned != 0))
                item_icon.gameObject.SetActive(item_earned != 0);
            if (item_earned_label.gameObject.activeSelf != (item_earned != 0))
                item_earned_label.gameObject.SetActive(item_earned != 0);

            if (!gameObject.activeSelf) {
                gameObject.SetActive(true);
            }

            is_skip_animation = false;
            StartCoroutine(ProcessAnimation_1_stage_1());
        }

        /// <summary>
        /// During the animation the first call only requests a skip. Once the animation has
        /// finished, a call moves to the main menu, and a skipped run makes that call itself.
        /// </summary>
        public void OnClose() {
            if (is_animation) {
                OnSkipAnimation();
            }
            else {
                ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
            }
        }

        void OnSkipAnimation() {
            Debug.Log("OnSkipAnimation");
            is_skip_animation = true;
        }

        IEnumerator ProcessAnimation_1_stage_1() {
            float progress = 0;

            // The timer advances inside the condition, and a skip ends the wait immediately, so
            // stage 2 still starts and shows the totals.
            while (!is_skip_animation && (progress += Time.deltaTime) < animation_1_stage) {
                yield return progress;
            }

            StartCoroutine(ProcessAnimation_1_stage_2());
        }

        IEnumerator ProcessAnimation_1_stage_2() {
            float t1_compress = 1;
            float progress = 0;

            sound.SetVolume(1);
            sound.Play();

            float sound_dumping_progress = 1;
            bool sound_dumping_start = false;

            // k is not clamped here, but Lerp clamps it. Int truncation means exp 200 at k 0.25
            // shows 50.
            while ((progress += Time.deltaTime * t1_compress) < animation_2_stage - animation_1_stage) {
                float k = progress / (animation_2_stage - animation_1_stage);

                int exp_cur    = (int)Mathf.Lerp(0, exp_earned_current,    k);
                int silver_cur = (int)Mathf.Lerp(0, silver_earned_current, k);
                int item_cur   = (int)Mathf.Lerp(0, item_earned_current,   k);

                exp_earned_label.text    = exp_cur.ToString();
                silver_earned_label.text = silver_cur.ToString();
                item_earned_label.text   = item_cur.ToString();

                if (is_skip_animation) {
                    // The rate becomes span/K1. With a span of 2.5 and K1 of 0.3, progress runs
                    // about 8.3 times faster, so the rest of the count takes at most K1 seconds.
                    t1_compress = (animation_2_stage - animation_1_stage) / K1;
                }

                if (is_skip_animation && !sound_dumping_start) {
                    sound_dumping_start = true;
                    // The fade starts from the progress at the moment of skipping. Volume then
                    // falls linearly from 1 toward 0 as progress reaches the span.
                    sound_dumping_progress = progress;
                }

                if (sound_dumping_start) {
                    sound.SetVolume(1 - (progress - sound_dumping_progress) / (animation_2_stage - animation_1_stage - sound_dumping_progress));
                }

                yield return progress;
            }

            // The loop exits before k reaches 1, so the exact totals are written here.
            exp_earned_label.text = exp_earned_current.ToString();
            silver_earned_label.text = silver_earned_current.ToString();
            item_earned_label.text = item_earned_current.ToString();

            is_animation = false;

            // Only a skipped run closes itself. Otherwise the panel waits for OnClose.
            if (is_skip_animation) {
                yield return new WaitForSeconds(K2);
                OnClose();
            }
        }
    }
}

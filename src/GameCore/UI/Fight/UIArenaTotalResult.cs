/*
 * Shows a post-fight reward panel whose experience, silver and item counters count up from zero to
 * the earned amounts. Set resets the labels, stores the targets and starts two chained coroutines:
 * the first waits animation_1_stage seconds, the second plays the sound and counts the labels up
 * over the gap between the two stage times. OnClose both skips and leaves. During the count it
 * only raises is_skip_animation, which hurries the count, fades the sound and later calls OnClose
 * again. Once the count is over, OnClose requests the main menu.
 */
using UnityEngine;
using System.Collections;

namespace GameCore.UI.Fight
{
	public class UIArenaTotalResult : MonoBehaviour, Common.UIRootNode 
	{
		public class PanelData
		{
			public int exp_earned;
			public int exp_total;
			public int silver_earned;
			public int silver_total;
			public int item_earned;
			public int item_total;
		}

		public UILabel exp_earned_label;
		public UILabel silver_earned_label;
		public UILabel item_earned_label;
		public UI2DSprite item_icon;
		public Common.Audio.UINetAudioSource sound;

		private int exp_earned_current;
		private int silver_earned_current;
		private int item_earned_current;
		private bool is_animation = false;
		private PanelData panel_data;
		private bool is_skip_animation = false;

		private float animation_1_stage = 1.50F;
		private float animation_2_stage = 4.00F;

		public float K1 = 0.30f;
		public float K2 = 0.50f;

		public void Set(PanelData data)
		{
			is_animation = true;

			if(sound.clip != null)
			{
				// Makes the counting span equal to the clip length; e.g. a 3 s clip gives 4.5, so
				// stage two lasts 4.5 - 1.5 = 3 s.
				animation_2_stage = (sound.clip.length + animation_1_stage);
			}

			exp_earned_label.text = "0";
			silver_earned_label.text = "0";
			item_earned_label.text = "0";
			exp_earned_current = data.exp_earned;
			silver_earned_current = data.silver_earned;
			item_earned_current = data.item_earned;

			GameCore.Data.GeneralPrefs.SetObjActive(item_icon.gameObject, data.item_earned != 0);
			GameCore.Data.GeneralPrefs.SetObjActive(item_earned_label.gameObject, data.item_earned != 0);
			if(!gameObject.activeSelf) gameObject.SetActive(true);

			is_skip_animation = false;
            StartCoroutine(ProcessAnimation_1_stage_1());

			panel_data = data;
		}

		public void OnClose()
		{
			GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.Reward);

			if(is_animation)
			{
				OnSkipAnimation();
			}
			else
			{
				GameCore.Common.ActionManager.RequestClass_add(GameCore.Common.ActionManager.RequestTypes.MainMenu);
			}
		}

		private void OnSkipAnimation()
		{
			is_skip_animation = true;
		}

		private IEnumerator ProcessAnimation_1_stage_1()
        {
            float progress = 0;

            // Short-circuit: once skipping, progress is no longer advanced and the wait ends at
            // once.
            while(!is_skip_animation && (progress += Time.deltaTime) < animation_1_stage)
            {
                yield return progress;
            }

            StartCoroutine(ProcessAnimation_1_stage_2());
        }

        private IEnumerator ProcessAnimation_1_stage_2()
		{
            float t1_compress = 1.00f;

			float progress = 0;

			sound.SetVolume(1f);
			sound.Play();

			float sound_dumping_progress = 1f;
			bool sound_dumping_start = false;

			while((progress += Time.deltaTime * t1_compress) < (animation_2_stage - animation_1_stage))
			{
				float k = progress / (animation_2_stage - animation_1_stage);

				// Mathf.Lerp clamps k to 0..1 and the cast truncates; e.g. 250 experience at k =
				// 0.5 shows 125.
				int exp_cur = (int)Mathf.Lerp(0, exp_earned_current, k);
				exp_earned_label.text = exp_cur.ToString();

				int silver_cur = (int)Mathf.Lerp(0, silver_earned_current, k);
				silver_earned_label.text = silver_cur.ToString();

				int item_cur = (int)Mathf.Lerp(0, item_earned_current, k);
				item_earned_label.text = item_cur.ToString();

				if(is_skip_animation)
				{
                    // Makes the remaining count take at most K1 seconds: with a 3 s span and K1 =
                    // 0.3 the rate becomes 10, so even a full 3 s left runs out in 0.3 s.
                    t1_compress = (animation_2_stage - animation_1_stage) / K1;
				}

				if(is_skip_animation && !sound_dumping_start) 
				{
					sound_dumping_start = true;
					// Records where the fade starts so volume falls linearly from 1 to 0 as
					// progress reaches the span; e.g. span 3 skipped at 1 gives volume 1 - (2 - 1)
					// / (3 - 1) = 0.5 at progress 2.
					sound_dumping_progress = progress;
				}

				if(sound_dumping_start) 
				{
					sound.SetVolume(1f - (progress - sound_dumping_progress) / (animation_2_stage - animation_1_stage - sound_dumping_progress));
				}

				yield return progress;
			}
			// The loop exits before k reaches 1, so the exact totals are written here.
			exp_earned_label.text = exp_earned_current.ToString();
			silver_earned_label.text = silver_earned_current.ToString();
			item_earned_label.text = item_earned_current.ToString();
			is_animation = false;

			if(is_skip_animation)
			{
				// After a skip, waits K2 seconds and calls OnClose, which now finds is_animation
				// false and requests the main menu.
				yield return new WaitForSeconds(K2);
				OnClose();
			}
		}
	}
}

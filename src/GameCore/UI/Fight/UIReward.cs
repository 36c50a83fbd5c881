/*
 * Drives the end-of-fight reward panel. Set stores a PanelData and arms a flag, and the next
 * OnEnable runs Process. Process chooses victory or defeat visuals, fills and shows the optional
 * blocks for the reward type, stacks them downward from y 215 while summing their space into
 * flag_length, then lowers the flag sprite by that amount before revealing the content or the
 * level-up title. OnPick, the button handler, either requests the next scene directly or runs
 * PickAnimationProcess first, which flies screen-space copies of the shown rewards to one point.
 * Every step reads panel_data, so Set must run before the object is enabled, and content_root
 * stays hidden from Set until the flag drop ends.
 */
using UnityEngine;
using System.Collections;
using GameCore.Data;
using System.Collections.Generic;
using GameCore.Common;

namespace GameCore.UI.Fight
{
	public class UIReward : MonoBehaviour, GameCore.UI.Common.UIRootNode
	{
		/// <summary>
		/// Reward payload for one showing of the panel. gold, silver, exp and diamonds are shown as
		/// amounts when positive; for Trophy panels exp, silver and diamonds also appear as bonus
		/// lines from GenPSEDString, with exp and silver printed as percentages.
		/// </summary>
		public class PanelData
		{
			/// <summary>
			/// Only the first two entries are displayed; null or empty hides both item frames.
			/// </summary>
			public List<ItemData> items;
			public int gold;
			public int silver;
			public int exp;
			public int diamonds;
			public int items_trash;
			public int parameters;
			/// <summary>
			/// True for a victory; it picks the win or lose visuals, and the gold-limit block
			/// appears only when this is false.
			/// </summary>
			public bool state;
			/// <summary>
			/// Shown as current against max only when gold_limit_max is positive and the fight was
			/// lost.
			/// </summary>
			public int gold_limit_current;
			public int gold_limit_max;
			public int trophy_id;
			public string trophy_name;
			/// <summary>
			/// Passed to ActionManager with the QuestComplete request when a Trophy panel is
			/// picked.
			/// </summary>
			public int chapter_id;
			public RewardType type;
		}

		/// <summary>
		/// Of these fields this class reads only item_id, for the icon lookup, and best, to light
		/// the frame's BG and FG.
		/// </summary>
		public class ItemData
		{
			public int quality;
			public int level;
			public int level_max;
			public int image_id;
			public int item_id;
			public string name;
			public bool best;
		}

		/// <summary>
		/// Selects the title text, button label, optional blocks and what OnPick requests next.
		/// Chest gets no title and keeps the previous button label, and OnPick only plays the sound
		/// and logs for it.
		/// </summary>
		public enum RewardType
		{
			Lair,
			Travel,
			Arena,
			Trophy,
			LevelUP,
			Chest
		}
		/// <summary>
		/// Set raises this so the next OnEnable runs Process once; OnEnable clears it, so
		/// re-enabling without a new Set starts nothing new.
		/// </summary>
		bool run_on_enable;

		PanelData panel_data;
		/// <summary>
		/// Created once by Init on FlagSprite. Its from is the flag's rest position raised by the
		/// flag's own height, and Process rewrites its to for each showing.
		/// </summary>
		TweenPosition flag_tween;
		/// <summary>
		/// Avatar copy created for LevelUP panels; DeactivateLevelUpPanel destroys it.
		/// </summary>
		GameObject Player_copy;

		public UI2DSprite FlagSprite;
		public UI2DSprite FlagSpriteDefeat;

		public UI2DSprite ScrollTopVictory;
		public UI2DSprite ScrollTopDefeat;

		public GameObject content_root;
		public FENNOVOLabel gold_limit_value;
		public UIWidget gold_limit_root;
		public UIRewardItem[] item_frames;
		public UIWidget item_widget;
		public UIWidget button;
		public UILabel button_label;
		public UILabel state_label;
		public FENNOVO_Animation win_animation;
		public FENNOVO_Animation lose_animation;

		public Animator win_pipe_animation;
		public Animator lose_pipe_animation;

		public UIWidget item_trash_widget;
		public UILabel item_trash_counter;

		public UI2DSprite glow_win;
		public UI2DSprite glow_lose;

		public FENNOVOLabel psed_reward;

		public UILabel Label_title;
		public UIWidget trophy_title;
		public UILabel trophy_title_label;
		public UI2DSprite trophy_title_icon;

		public GameObject decore_upper_root;
		public GameObject decore_lower_root;

		public GameObject LevelUP_title;

		public UIWidget W_Gold;
		public UIWidget W_Silver;
		public UIWidget W_Exp;
		public UIWidget W_Diamonds;

		public GameObject animation_pick_root;

		/// <summary>
		/// Stores the data and arms run_on_enable but starts nothing itself, so the caller must
		/// enable the GameObject afterwards, or disable and re-enable it if it is already active.
		/// Hiding content_root keeps the old content out of view until Process reveals it after the
		/// flag drop.
		/// </summary>
		public void Set(PanelData data)
		{
			panel_data = data;
			run_on_enable = true;

			if (content_root.gameObject.activeSelf)
			{
				content_root.gameObject.SetActive(false);
			}
		}

		void OnEnable()
		{
			// Clears any layout or pick coroutine left from a previous showing before a new one
			// can start.
			StopAllCoroutines();

			if (run_on_enable)
			{
				Init();
				// Stops the fight scene's slice trail before the reward sequence begins.
				var ui_fight = ActionManager.Instance.State.GetScene("UIFight").GetComponent<UIFight>();
				ui_fight.slice_trail.Stop();
				StartCoroutine(Process());
				run_on_enable = false;
			}
		}

		void OnDisable()
		{
		}

		/// <summary>
		/// Later calls keep the existing tween, so its from stays the flag position recorded at the
		/// first enable, one flag height above the editor layout position.
		/// </summary>
		void Init()
		{
			if (flag_tween == null)
			{
				flag_tween = FlagSprite.gameObject.AddComponent<TweenPosition>();
				flag_tween.from = FlagSprite.transform.localPosition + Vector3.up * FlagSprite.height;
				flag_tween.to = FlagSprite.transform.localPosition;
			}
		}

		/// <summary>
		/// Collect animation after the button press. Each shown reward is cloned under
		/// animation_pick_root at the same screen spot and the original is hidden, so only the
		/// copies move. The copies then fly, grow and fade in sequence, are destroyed, and the next
		/// scene is requested. The type argument decides only the Lair case; the other cases read
		/// panel_data.type.
		/// </summary>
		IEnumerator PickAnimationProcess(RewardType type)
		{

			//take a list of visible elements and create a copies of them
			var objects = new List<UIWidget>();
			var fade_list = new List<UIWidget>();

			//GOLD GROUP
			var ori = new[] { W_Diamonds, W_Exp, W_Silver, W_Gold };


			// REWARD ITEMS
			foreach (var obj in item_frames)
			{
				// Item frames are cloned whole, keeping their icon and highlight state.
				if (obj.gameObject.activeSelf)
				{
					var copy = NGUITools.AddChild(animation_pick_root, obj.gameObject);
					PlaceObjectOnTopOfAnother(copy, obj.gameObject);
					var panel_for_hide = copy.GetComponent<UIWidget>();
					objects.Add(panel_for_hide);

					if (obj.gameObject.activeSelf)
					{
						obj.gameObject.SetActive(false);
					}
				}
			}

			//WILL REWARD
			if (item_trash_widget.gameObject.activeSelf)
			{
				// Only the trash block's background child is cloned; after that the whole trash
				// widget is hidden.
				var target = item_trash_widget.transform.Find("background").gameObject;
				var copy = NGUITools.AddChild(animation_pick_root, target);
				PlaceObjectOnTopOfAnother(copy, target);
				var panel_for_hide = copy.GetComponent<UIWidget>();
				objects.Add(panel_for_hide);

				//disable content elems for latter activation
				if (item_trash_widget.gameObject.activeSelf)
				{
					item_trash_widget.gameObject.SetActive(false);
				}
			}

			//make copies fo other valuable elements
			foreach (var obj in ori)
			{
				// The Diamonds, Exp, Silver, Gold order fixes the fly order, since each copy's
				// delay grows with its index in objects, after items and trash. Each copy is a new
				// centered UIWidget holding clones of the Ico, Label and BG children at their
				// original local offsets.
				if (obj.gameObject.activeSelf)
				{
					var target = obj.gameObject;
					var copy = NGUITools.AddChild(animation_pick_root);
					copy.AddComponent<UIWidget>();
					PlaceObjectOnTopOfAnother(copy, target);
					var panel_for_hide = copy.GetComponent<UIWidget>();
					panel_for_hide.pivot = UIWidget.Pivot.Center;
					NGUITools.AddChild(copy, obj.transform.Find("Ico").gameObject).transform.localPosition = obj.transform.Find("Ico").localPosition;
					NGUITools.AddChild(copy, obj.transform.Find("Label").gameObject).transform.localPosition = obj.transform.Find("Label").localPosition;
					NGUITools.AddChild(copy, obj.transform.Find("BG").gameObject).transform.localPosition = obj.transform.Find("BG").localPosition;
					objects.Add(panel_for_hide);
					// Hides the parent of the resource widget, not the widget itself.
					if (target.transform.parent.gameObject.activeSelf)
					{
						target.transform.parent.gameObject.SetActive(false);
					}
				}
			}

			//animating the copies
			var start_pos = new Vector3[objects.Count];
			for (int i = 0; i < objects.Count; i++)
				start_pos[i] = objects[i].transform.localPosition;

			// Common landing point, in animation_pick_root local space, for every copy.
			var end_pos = new Vector3(-268, -399, 0);

			var pipe_anim = transform.Find("animation_pipe").GetComponent<UIPanel>();
			var animation_root = transform.Find("animation_root").GetComponent<UIWidget>();
			var clipping_panel = transform.Find("clipping_panel").GetComponent<UIPanel>();
			var content_root_wid = content_root.GetComponent<UIWidget>();

			// Copy i starts 0.25 s after copy i-1. The position and scale tweens each last 0.8 s,
			// and scale grows from 1 to 2.
			for (int i = 0; i < objects.Count; i++)
			{
				var anim = NGUITools.AddMissingComponent<TweenPosition>(objects[i].gameObject);
				anim.animationCurve = GameCore.UI.Animations.AnimationCurvesCollection.StandartWave;
				anim.from = objects[i].transform.localPosition;
				anim.to = end_pos;
				anim.delay = 0.25f * i;
				anim.duration = 0.8f;
				anim.ResetToBeginning();
				anim.tweenFactor = 0;
				anim.PlayForward();

				var scale_anim = NGUITools.AddMissingComponent<TweenScale>(objects[i].gameObject);
				scale_anim.animationCurve = GameCore.UI.Animations.AnimationCurvesCollection.DeepWave;
				scale_anim.from = Vector3.one;
				scale_anim.to = Vector3.one* 2;
				scale_anim.delay = 0.25f * i;
				scale_anim.duration = 0.8f;
				scale_anim.ResetToBeginning();
				scale_anim.tweenFactor = 0;
				scale_anim.PlayForward();
			}

			// The fade starts 0.4 s into each copy's move and lasts 0.4 s, so copy i is fully
			// transparent at 0.25·i + 0.8 s.
			for (int i = 0; i < objects.Count; i++)
			{
				var anim = NGUITools.AddMissingComponent<TweenAlpha>(objects[i].gameObject);
				anim.animationCurve = GameCore.UI.Animations.AnimationCurvesCollection.StandartWave;
				anim.from = 1;
				anim.to = 0;
				anim.delay = 0.25f * i + 0.4f;
				anim.duration = 0.4f;
				anim.ResetToBeginning();
				anim.tweenFactor = 0;
				anim.PlayForward();
			}

			// Example: two items plus gold and exp make four copies, so the wait is 0.25·4 + 0.5 =
			// 1.5 s before the copies are destroyed.
			yield return new WaitForSeconds(0.25f * objects.Count + 0.50f);

			foreach(var elem in objects)
			{
				Destroy(elem.gameObject);
			}

			// Lair and Arena go to MainMenu and Travel goes to Travel; any other type requests
			// nothing here.
			if (type == RewardType.Lair)
			{
				ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
			}
			else if (panel_data.type == RewardType.Travel)
			{
				ActionManager.RequestClass_add(ActionManager.RequestTypes.Travel);
			}
			else if (panel_data.type == RewardType.Arena)
			{
				ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
			}
			yield break;
		}

		/// <summary>
		/// Moves obj to where target appears on screen, even when the two render through different
		/// cameras. The target's world position is converted to viewport space through its layer's
		/// camera, then back to world space through obj's layer camera. z is zeroed so only the
		/// screen location carries over.
		/// </summary>
		void PlaceObjectOnTopOfAnother(GameObject obj, GameObject target)
		{
			var cam = NGUITools.FindCameraForLayer(target.layer);
			var view_pos = cam.WorldToViewportPoint(target.transform.position);
			view_pos.z = 0;
			obj.transform.position = NGUITools.FindCameraForLayer(obj.layer).ViewportToWorldPoint(view_pos);
		}

		/// <summary>
		/// Resets visibility that a previous showing may have changed, so a reused panel starts
		/// fully visible. Each active resource widget gets its Ico re-enabled and its Label alpha
		/// set to 1, and the named child panels and content_root are reset to alpha 1.
		/// </summary>
		private void RestoreWidgets()
		{

			var ori = new[] { W_Diamonds, W_Exp, W_Silver, W_Gold};
			foreach (var obj in ori)
			{
				if (obj.gameObject.activeSelf)
				{
					if (!obj.transform.Find("Ico").gameObject.activeSelf)
					{
						obj.transform.Find("Ico").gameObject.SetActive(true);
					}
					obj.transform.Find("Label").gameObject.GetComponent<UIWidget>().alpha = 1;
				}
			}
			transform.Find("animation_pipe").GetComponent<UIPanel>().alpha = 1;
			transform.Find("animation_root").GetComponent<UIWidget>().alpha = 1;
			transform.Find("clipping_panel").GetComponent<UIPanel>().alpha = 1;
			content_root.GetComponent<UIWidget>().alpha = 1;
		}

		/// <summary>
		/// Builds and reveals one showing from panel_data; a null panel_data ends the sequence
		/// without touching the UI. The block builders run first because they set the visibility
		/// and sizes that the stacking below reads.
		/// </summary>
		IEnumerator Process()
		{
			if (panel_data == null)
			{
				yield break;
			}
			else
			{
				
				RestoreWidgets();

				// The state label and both decor roots are shown only for Trophy panels.
				GeneralPrefs.SetObjActive(state_label.gameObject, panel_data.type == RewardType.Trophy);
				GeneralPrefs.SetObjActive(decore_lower_root, panel_data.type == RewardType.Trophy);
				GeneralPrefs.SetObjActive(decore_upper_root, panel_data.type == RewardType.Trophy);

				// Each branch enables exactly one of each win/lose pair (animation, flag sprite,
				// scroll top, pipe animator, glow) and starts the matching animations.
				if (panel_data.state)
				{
					if (!win_animation.gameObject.activeSelf)
					{
						win_animation.gameObject.SetActive(true);
					}
					if (lose_animation.gameObject.activeSelf)
					{
						lose_animation.gameObject.SetActive(false);
					}
					win_animation.StartAnim();

					FlagSprite.enabled = true;
					FlagSpriteDefeat.enabled = false;
					ScrollTopVictory.enabled = true;
					ScrollTopDefeat.enabled = false;

					if (!win_pipe_animation.gameObject.activeSelf)
					{
						win_pipe_animation.gameObject.SetActive(true);
					}
					if (lose_pipe_animation.gameObject.activeSelf)
					{
						lose_pipe_animation.gameObject.SetActive(false);
					}
					win_pipe_animation.Play("pipe_win");

					if (!glow_win.gameObject.activeSelf)
					{
						glow_win.gameObject.SetActive(true);
					}
					if (glow_lose.gameObject.activeSelf)
					{
						glow_lose.gameObject.SetActive(false);
					}

				}
				else
				{
					if (win_animation.gameObject.activeSelf)
					{
						win_animation.gameObject.SetActive(false);
					}
					if (!lose_animation.gameObject.activeSelf)
					{
						lose_animation.gameObject.SetActive(true);
					}
					lose_animation.StartAnim();

					FlagSprite.enabled = false;
					FlagSpriteDefeat.enabled = true;
					ScrollTopVictory.enabled = false;
					ScrollTopDefeat.enabled = true;

					if (win_pipe_animation.gameObject.activeSelf)
					{
						win_pipe_animation.gameObject.SetActive(false);
					}
					if (!lose_pipe_animation.gameObject.activeSelf)
					{
						lose_pipe_animation.gameObject.SetActive(true);
					}

					lose_pipe_animation.Play("pipe_defeat");

					if (glow_win.gameObject.activeSelf)
					{
						glow_win.gameObject.SetActive(false);
					}
					if (!glow_lose.gameObject.activeSelf)
					{
						glow_lose.gameObject.SetActive(true);
					}
				}

				SetStateText();

				// Layout cursor: blocks are stacked downward from y 215, and flag_length sums the
				// space used so the flag can be lowered to cover it.
				Vector3 cur_pos = new Vector3(0, 180 + 35, 0);
				int flag_length = 0;

				// The trophy title and PSED blocks only set their content and visibility; the
				// cursor does not stack them.
				AddTrophyTitleBlock();
				AddPSEDBlock();
				UIWidget item_block = AddItemBlock();
				UIWidget item_trash_block = AddItemTrashBlock();
				UIWidget button_block = AddButtonBlock();
				UIWidget gold_limit_block = AddGoldLimitBlock();
				int place = 0;
				float V_min_x = 0;
				float add_space = 15;

				// Each positive resource takes its widget height plus 25 (a 10 gap plus
				// add_space). Example: a 40-high gold widget at y 215 moves the cursor to 150 and
				// adds 65 to flag_length. A zero or negative amount hides the widget.
				if (panel_data.gold > 0)
				{
					place = AddGSEDBlock(W_Gold, panel_data.gold.ToString(), cur_pos.y);

					cur_pos += Vector3.down * (place + 10 + add_space);
					flag_length += place + 10 + (int)add_space;
					// Tracks the most negative half-width, starting at 0, so all shown resource
					// widgets share one x. Widths are ints, so a width of 75 gives -37.
					V_min_x = MinF(V_min_x, -W_Gold.width / 2 );
				}
				else if(W_Gold.gameObject.activeSelf)
				{
					W_Gold.gameObject.SetActive(false);
				}

				if (panel_data.silver > 0)
				{
					place = AddGSEDBlock(W_Silver, panel_data.silver.ToString(), cur_pos.y);

					cur_pos += Vector3.down * (place + 10 + add_space);
					flag_length += place + 10 + (int)add_space;
					place = 0;
					V_min_x = MinF(V_min_x, -W_Silver.width / 2 );
				}
				else if (W_Silver.gameObject.activeSelf)
				{
					W_Silver.gameObject.SetActive(false);
				}

				if (panel_data.exp > 0)
				{
					place = AddGSEDBlock(W_Exp, panel_data.exp.ToString(), cur_pos.y);

					cur_pos += Vector3.down * (place + 10 + add_space);
					flag_length += place + 10 + (int)add_space;
					place = 0;
					V_min_x = MinF(V_min_x, -W_Exp.width / 2 );
				}
				else if (W_Exp.gameObject.activeSelf)
				{
					W_Exp.gameObject.SetActive(false);
				}

				if (panel_data.diamonds > 0)
				{
					place = AddGSEDBlock(W_Diamonds, panel_data.diamonds.ToString(), cur_pos.y);

					cur_pos += Vector3.down * (place + 10 + add_space);
					flag_length += place + 10 + (int)add_space;
					place = 0;
					V_min_x = MinF(V_min_x, -W_Diamonds.width / 2 );
				}
				else if (W_Diamonds.gameObject.activeSelf)
				{
					W_Diamonds.gameObject.SetActive(false);
				}
				// Overrides the x that AddGSEDBlock set, and hidden widgets are moved too.
				Transfrom_Move_ToX(W_Gold.transform, V_min_x);
				Transfrom_Move_ToX(W_Silver.transform, V_min_x);
				Transfrom_Move_ToX(W_Exp.transform, V_min_x);
				Transfrom_Move_ToX(W_Diamonds.transform, V_min_x);

            if (item_block != null)
            {
					// The item block's position is set at the cursor itself. The trash, button and
					// gold-limit blocks below subtract half their height from the cursor instead.
					item_block.transform.localPosition = new Vector3(0, cur_pos.y, 0);
                cur_pos += Vector3.down * (item_block.height + 15 + add_space);
					flag_length += item_block.height + 15 + (int)add_space;
                if (!item_block.gameObject.activeSelf)
                {
                    item_block.gameObject.SetActive(true);
                }
            }

            if (item_trash_block != null)
            {
					item_trash_block.transform.localPosition = new Vector3(0, cur_pos.y - item_trash_block.height / 2f, 0);
                cur_pos += Vector3.down * (item_trash_block.height + 13 + add_space);
					flag_length += item_trash_block.height + 13 + (int)add_space;
            }

            // AddButtonBlock returns the button for every type, so its height always counts toward
            // the layout.
            if (button_block != null)
            {
					button_block.transform.localPosition = new Vector3(0, cur_pos.y - button_block.height / 2f, 0);
                cur_pos += Vector3.down * (button_block.height + 11 + add_space);
					flag_length += button_block.height + 11 + (int)add_space;
            }

            // Positions gold_limit_root, the same widget AddGoldLimitBlock returns. Only half its
            // height is added to flag_length, and the cursor does not move because nothing
            // follows.
            if (gold_limit_block != null)
            {
					gold_limit_root.transform.localPosition = new Vector3(0, cur_pos.y - gold_limit_root.height / 2f, 0);
					Debug.Log(gold_limit_root.transform.localPosition.y);
					flag_length += gold_limit_root.height / 2;
            }
            // LevelUP panels use a fixed flag drop instead of the summed layout.
            if (panel_data.type == RewardType.LevelUP)
            {
					flag_length = 440;
            }
			if (LevelUP_title.activeSelf)
			{
				LevelUP_title.SetActive(false);
			}

				// Restarts the drop from the raised position, with the target flag_length + 190
				// below from. Example: a flag_length of 151 gives to.y = from.y - 341.
				FlagSprite.transform.localPosition = flag_tween.from;
				flag_tween.to = new Vector3(flag_tween.from.x, flag_tween.from.y - flag_length - 190, 0);
            flag_tween.ResetToBeginning();
            
            flag_tween.PlayForward();

            // NGUI tweeners disable themselves when a one-shot play finishes, so this loop waits
            // for the drop to end before revealing content.
            while (flag_tween.isActiveAndEnabled)
            {
                yield return 0;
            }
			// LevelUP swaps the normal content for the level-up title, filled from Player stats
			// and panel_data.gold.
			if (panel_data.type == RewardType.LevelUP)
			{
				if (content_root.gameObject.activeSelf)
				{
					content_root.gameObject.SetActive(false);
				}


				if (!LevelUP_title.activeSelf)
					LevelUP_title.SetActive(true);
				var title = LevelUP_title.transform.Find("LevelUP_BG");
				title.Find("Label_level").GetComponent<UILabel>().text = Player.level.ToString();
				title.Find("Label_str").GetComponent<UILabel>().text = Player.strength.ToString();
				title.Find("Label_health").GetComponent<UILabel>().text = Player.health.ToString();
				title.Find("Label_def").GetComponent<UILabel>().text = Player.defense.ToString();
				title.Find("Label_award").Find("Label").GetComponent<UILabel>().text = panel_data.gold.ToString();

				LevelUP_title.transform.Find("ManekenPanel").Find("Animation").GetComponent<UI2DSpriteAnimation>().ResetToBeginning();
				LevelUP_title.transform.Find("ManekenPanel").Find("Animation").GetComponent<UI2DSpriteAnimation>().Play();

				//copy players avatar
				Player_copy = ActionManager.Instance.State.TUT_Mnaiken.CopyPlayerAvatar(true, LevelUP_title.transform.Find("ManekenPanel").Find("ManikenLink").gameObject);
				// The copy is kept in Player_copy so DeactivateLevelUpPanel can destroy it.
				Player_copy.transform.localScale = Vector3.one * 30;
			}
			else
			{
				if (!content_root.gameObject.activeSelf)
				{
					content_root.gameObject.SetActive(true);
				}
			}
			//play trophy aniamtor (second part)
			trophy_title_icon.GetComponent<Animator>().Play("trophy_appear");


			yield break;
			}
		}

		/// <summary>
		/// For Trophy panels, fills the title with the localized unique-reward text and the trophy
		/// name on a second line, and sets the icon from the trophies collection by trophy_id. For
		/// other types it hides the title and returns null.
		/// </summary>
		UIWidget AddTrophyTitleBlock()
		{
			if (panel_data.type == RewardType.Trophy)
			{
				trophy_title_label.text = string.Format("{0} :\n{1}", Localization.Get("unique reward"), Localization.Get(panel_data.trophy_name));
				trophy_title_icon.sprite2D = ActionManager.Instance.GetComponent<FENNOVO_trophies_collection>().
                    Get_trophie(panel_data.trophy_id);
				if (!trophy_title.gameObject.activeSelf)
				{
					trophy_title.gameObject.SetActive(true);
				}
				return trophy_title.GetComponent<UIWidget>();
			}
			else
			{
				if (trophy_title.gameObject.activeSelf)
				{
					trophy_title.gameObject.SetActive(false);
				}
				return null;
			}
		}


		/// <summary>
		/// Lair and Arena share one label. LevelUP and Chest leave button_label as the previous
		/// showing set it.
		/// </summary>
		UIWidget AddButtonBlock()
		{
			if (panel_data.type == RewardType.Lair || panel_data.type == RewardType.Arena)
			{
				button_label.text = Localization.Get("Get_reward");
			}
			else if (panel_data.type == RewardType.Travel)
			{
				button_label.text = Localization.Get("New_travel");
			}
			else if (panel_data.type == RewardType.Trophy)
			{
				button_label.text = Localization.Get("Get_trophy");
			}
			return button;
		}

		/// <summary>
		/// Needs at least two item_frames entries, because indexes 0 and 1 are used directly. One
		/// item is centered at x 0. With two or more items, the first two sit at x -100 and 100 and
		/// the rest are ignored. Each frame's icon is filled by the armor icon pool from the item's
		/// item_id.
		/// </summary>
		UIWidget AddItemBlock()
		{
			if (panel_data.items != null && panel_data.items.Count > 0)
			{
				//display 1 or 2 items
				for (int i = 0; i < 2 && i < panel_data.items.Count; i++)
				{
					ActionManager.Instance.GetComponent<GameCore.Tools.Memory.FENNOVO_Armor_icons_pool>().
                        Get_armor_icon_color(item_frames[i].icon, panel_data.items[i].item_id, 0, true);
					//if this item is best item in inventary
					if (panel_data.items[i].best)
					{
						if (!item_frames[i].BG.activeSelf)
						{
							item_frames[i].BG.SetActive(true);
						}
						if (!item_frames[i].FG.activeSelf)
						{
							item_frames[i].FG.SetActive(true);
						}
					}
					else
					{
						if (item_frames[i].BG.activeSelf)
						{
							item_frames[i].BG.SetActive(false);
						}
						if (item_frames[i].FG.activeSelf)
						{
							item_frames[i].FG.SetActive(false);
						}
					}
				}

				//display 1 item
				if (panel_data.items.Count == 1)
				{
					if (!item_frames[0].gameObject.activeSelf)
					{
						item_frames[0].gameObject.SetActive(true);
					}
					if (item_frames[1].gameObject.activeSelf)
					{
						item_frames[1].gameObject.SetActive(false);
					}
					item_frames[0].transform.localPosition = Vector3.zero;

				}
				//display 2 items
				if (panel_data.items.Count > 1)
				{
					if (!item_frames[0].gameObject.activeSelf)
					{
						item_frames[0].gameObject.SetActive(true);
					}
					if (!item_frames[1].gameObject.activeSelf)
					{
						item_frames[1].gameObject.SetActive(true);
					}
					item_frames[0].transform.localPosition = new Vector3(-100f, 0, 0);
					item_frames[1].transform.localPosition = new Vector3(100f, 0, 0);
				}
				if (!item_widget.gameObject.activeSelf)
				{
					item_widget.gameObject.SetActive(true);
				}
				return item_widget;
			}
			else
			{
				// With no items both frames are hidden, and returning null keeps the item block
				// out of the stack.
				if (item_frames[0].gameObject.activeSelf)
				{
					item_frames[0].gameObject.SetActive(false);
				}
				if (item_frames[1].gameObject.activeSelf)
				{
					item_frames[1].gameObject.SetActive(false);
				}
				return null;
			}
		}

		/// <summary>
		/// Shows the trash count only when it is positive; returning null keeps the block out of
		/// the stack.
		/// </summary>
		UIWidget AddItemTrashBlock()
		{
			if (panel_data.items_trash > 0)
			{
				item_trash_counter.text = panel_data.items_trash.ToString();

				if (!item_trash_widget.gameObject.activeSelf)
				{
					item_trash_widget.gameObject.SetActive(true);
				}
				return item_trash_widget;
			}
			else
			{
				if (item_trash_widget.gameObject.activeSelf)
				{
					item_trash_widget.gameObject.SetActive(false);
				}
				return null;
			}
		}

		/// <summary>
		/// ADD SINGLE RESOURCE TO WIDF_REWARD_8_
		/// </summary>
		int AddGSEDBlock(UIWidget Widg, string text_reward, float V_pos_y)
		{
			// Activates the widget, writes the amount into its Label child and refreshes anchors
			// before width and height are read. The x computed here is later replaced by
			// Transfrom_Move_ToX in Process, and the returned height is what Process stacks.
			Widg.gameObject.SetActive(true);
			Widg.transform.Find("Label").GetComponent<UILabel>().text = text_reward;
			Widg.ResetAndUpdateAnchors();
			Widg.transform.localPosition = new Vector3(-Widg.transform.localPosition.x - (Widg.width + 20) / 2f, V_pos_y, 0);
			return Widg.height;
		}

		/// <summary>
		/// For Trophy panels, renders the bonus text from GenPSEDString into psed_reward and
		/// returns the UILabel on the same object. For other types it hides psed_reward and returns
		/// null.
		/// </summary>
		UIWidget AddPSEDBlock()
		{
			if (panel_data.type == RewardType.Trophy)
			{
				psed_reward.GenerateLabelObjects(GenPSEDString());
				if (!psed_reward.gameObject.activeSelf)
				{
					psed_reward.gameObject.SetActive(true);
				}
				return psed_reward.gameObject.GetComponent<UILabel>();
			}
			else
			{
				if (psed_reward.gameObject.activeSelf)
				{
					psed_reward.gameObject.SetActive(false);
				}
				return null;
			}
		}
		/// <summary>
		/// CANSEL FOR WIDF_REWARD_8_ MOVER
		/// </summary>
		void Transfrom_Move_ToX(Transform Tr, float X)
		{
			// Sets localPosition.x to X and keeps y and z. Example: x 30 with X -80 adds -110,
			// giving -80.
			Tr.localPosition += Vector3.right * (-Tr.localPosition.x + X);
		}

		/// <summary>
		/// Returns the smaller value; on a tie it returns a.
		/// </summary>
		float MinF(float a, float b)
		{
			if (a > b) return b; else return a;
		}

		/// <summary>
		/// Builds the rich-text bonus list for Trophy panels. The parameters line has no leading
		/// newline but every later line has one, so with parameters 0 the text begins with a line
		/// break. Example: parameters 3 and exp 10 give the stats line, then "+10%" with the exp
		/// icon and the to_exp text. Diamonds are printed as a plain count with the diamond_per_day
		/// text.
		/// </summary>
		string GenPSEDString()
		{
			var sb = new System.Text.StringBuilder();
			var got_res = false;
			if (panel_data.parameters > 0)
			{
				sb.AppendFormat("+[color=#f0c9a1]{0}[/color] {1}", panel_data.parameters, Localization.Get("to_stats"));
			}
			if (panel_data.exp > 0)
			{
				sb.AppendFormat("\n+{0}% [img=18]/view/image/icons/expirience.png[/img]  {1}", panel_data.exp, Localization.Get("to_exp"));
				got_res = true;
			}
			if (panel_data.silver > 0)
			{
				sb.AppendFormat("\n+{0}% [img=18]/view/image/icons/silver.png[/img]  {1}", panel_data.silver, Localization.Get("to_silver"));
				got_res = true;
			}
			if (panel_data.diamonds > 0)
			{
				sb.AppendFormat("\n+{0} [img=18]/view/image/icons/diamond.png[/img]  {1}", panel_data.diamonds, Localization.Get("diamond_per_day"));
				got_res = true;
			}
			return sb.ToString();
		}

		/// <summary>
		/// The title text is hard-coded here rather than taken from Localization. Lair, Travel and
		/// Arena show the victory text when state is true, and the same retreat text from both
		/// defeat branches. Trophy and Chest hide the title.
		/// </summary>
		void SetStateText()
		{
			if (!Label_title.gameObject.activeSelf)
			{
				Label_title.gameObject.SetActive(true);
			}

			if (panel_data.type == RewardType.LevelUP)
			{
				Label_title.text = "Вы получили \nновый уровень!";
				
			}
			else if (panel_data.type == RewardType.Lair || panel_data.type == RewardType.Travel || panel_data.type == RewardType.Arena)
			{
				if (panel_data.state)
				{
					Label_title.text = "Победа";
				}
				else
				{
					if (panel_data.type == RewardType.Lair)
					{
						Label_title.text = "Вы отступили";
					}
					else
					{
						Label_title.text = "Вы отступили";
					}
				}
			}
			else
			{
				if (Label_title.gameObject.activeSelf)
				{
					Label_title.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Public, but it reads panel_data, so Set must have run first. The text is centered and
		/// shows the gold icon, the current amount, the localized "in" text and the max.
		/// </summary>
		public UIWidget AddGoldLimitBlock()
		{
			if (panel_data.gold_limit_max > 0 && !panel_data.state)
			{
				string text = string.Format("[center][img=18]/view/image/icons/gold.png[/img] {0} {1} {2}[/center]", panel_data.gold_limit_current, Localization.Get("in"), panel_data.gold_limit_max);
				gold_limit_value.GenerateLabelObjects(text);
				if (!gold_limit_root.gameObject.activeSelf)
				{
					gold_limit_root.gameObject.SetActive(true);
				}
				return gold_limit_root;
			}
			else
			{
				if (gold_limit_root.gameObject.activeSelf)
				{
					gold_limit_root.gameObject.SetActive(false);
				}
				return null;
			}
		}

		/// <summary>
		/// Button handler. Lair, Travel and Arena play the collect animation, which requests the
		/// next scene when it ends. LevelUP requests MainMenu at once. Trophy requests
		/// QuestComplete with chapter_id and an empty string array, then deactivates the panel.
		/// Chest only plays the sound and logs.
		/// </summary>
		public void OnPick()
		{
			AudioManager.PlaySound(AudioManager.SoundList.Reward);		
			Tools.Log.Write("Reward.OnPick type = {0}", panel_data.type);
			if (panel_data.type == RewardType.Lair)
			{
				StartCoroutine(PickAnimationProcess(RewardType.Lair));
			}
			else if (panel_data.type == RewardType.LevelUP)
			{
				//LVL UP PANEL IS DEACTIVATING THROUGHT ONCLICK PROPERTY OF THE BIG PANEL
				ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
			}
			else if (panel_data.type == RewardType.Travel)
			{
				StartCoroutine(PickAnimationProcess(RewardType.Travel));
			}
			else if (panel_data.type == RewardType.Arena)
			{
				StartCoroutine(PickAnimationProcess(RewardType.Arena));
			}
			else if (panel_data.type == RewardType.Trophy)
			{
				ActionManager.RequestClass_add(ActionManager.RequestTypes.QuestComplete, panel_data.chapter_id, new string[0]);
				if (gameObject.activeSelf)
				{
					gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Destroys the avatar copy made for a LevelUP panel, if there is one, then hides the
		/// panel.
		/// </summary>
		public void DeactivateLevelUpPanel()
		{
			if (Player_copy != null) Destroy(Player_copy);
			gameObject.SetActive(false);
		}
		
        #region DebugLevelUP
		 /// <summary>
		 /// Debug entry point. When the player has a pending level-up, it shows a LevelUP panel
		 /// with the stored level_up_gold and clears both pending values. Process starts only from
		 /// OnEnable, so if the panel is already active the new data waits for the next enable.
		 /// </summary>
		 public void Test_LevelUp()
			{
				if (Player.is_level_up)
				{
					var newData = new PanelData()
					{
						state = true,
						gold = Player.level_up_gold,
						type = RewardType.LevelUP
					};
					Set(newData);
					if (!gameObject.activeSelf)
					{
						gameObject.SetActive(true);
					}
					Player.is_level_up = false;
					Player.level_up_gold = 0;
				}
			}
        #endregion
	}
}

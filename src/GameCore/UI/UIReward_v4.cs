using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using I2.Loc;
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.UI.Common;
using GameCore.UI.Fight;
using GameCore.UI.MainMenu;
using GameCore.UI.Reward;

namespace GameCore.UI
{
	/// <summary>
	/// The reward window shown over fights, quests, chests and the main menu. Set fills it with one
	/// line per reward and shows it; a Set that comes while a reward is on screen waits in a queue
	/// until that one is closed. OnClose hides it and runs the follow-up of the reward's type.
	/// </summary>
	public class UIReward_v4 : MonoBehaviour, UIRootNode
	{
		public class ItemData
		{
			public int item_id;
			public int slot_id;
			public int type_id;
			public int quality;
			public int level;
			public int level_max;
			public string name;
			public bool best;
			/// <summary>
			/// Filled by FillItemsData: "rune", "grind", "level" or empty for a plain item.
			/// </summary>
			internal string kind = string.Empty;
		}

		public class PanelData
		{
			public RewardType type;
			/// <summary>
			/// Victory (true) or defeat (false).
			/// </summary>
			public bool state;
			public int gold;
			public int silver;
			public int exp;
			public int mifril;
			public int keys;
			public int parameters;
			public int items_trash;
			public List<ItemData> items;
			public int winCount;
			public int round;
			public int frags;
			public int maze_cell;
			public int maze_traps;
			public int chapterId;
			public int trophy_id;
			public string trophy_name;
			public bool isSilverLimit;
			public List<int> add_silver = new List<int>();
			public List<string> add_silver_text = new List<string>();

			public int amulet_level;
			public int train_all;
			public int train_strength;
			public int train_health;
			public int train_defense;
			public int ability_all;
			public int ability_rage;
			public int ability_punch;
			public int ability_block;
			public int ability_protect;
			public int ability_dodge;
			public int ability_heal;
			public int item_grind_all;
			public int item_levelup_all;

			public PanelData()
			{
			}

			/// <summary>
			/// Reads the usual reward keys: gold, silver, exp, ore, keys, item_count, frags and an
			/// "items" (or "drop_items") array. Missing keys stay 0.
			/// </summary>
			public PanelData(JSONObject reward)
			{
				if (reward == null)
				{
					return;
				}
				gold = reward.DefGetInt("gold", 0);
				silver = reward.DefGetInt("silver", 0);
				exp = reward.DefGetInt("exp", 0);
				mifril = reward.DefGetInt("ore", 0);
				keys = reward.DefGetInt("keys", 0);
				items_trash = reward.DefGetInt("item_count", 0);
				frags = reward.DefGetInt("frags", 0);
				if (reward.ContainsKey("items"))
				{
					FillItemsData(reward.GetArray("items"));
				}
				else if (reward.ContainsKey("drop_items"))
				{
					FillItemsData(reward.GetArray("drop_items"));
				}
			}

			public PanelData(JSONObject reward, bool state, RewardType type) : this(reward)
			{
				this.state = state;
				this.type = type;
			}

			/// <summary>
			/// Adds one ItemData per entry. The flags mark the entries as runes, grinds or level-ups,
			/// which changes the text of their lines.
			/// </summary>
			public void FillItemsData(JSONArray array, bool isRune = false, bool isGrind = false, bool isLevel = false)
			{
				if (items == null)
				{
					items = new List<ItemData>();
				}
				if (array == null)
				{
					return;
				}
				foreach (object o in array)
				{
					JSONObject item_json = new JSONObject(o);
					ItemData item = new ItemData();
					item.name = item_json.DefGetString("name", string.Empty);
					item.item_id = item_json.DefGetInt("item_id", item_json.DefGetInt("id", 0));
					item.slot_id = item_json.DefGetInt("slot_id", 0);
					item.type_id = item_json.DefGetInt("type_id", 0);
					item.quality = item_json.DefGetInt("quality", 0);
					item.level = item_json.DefGetInt("level", 0);
					item.level_max = item_json.DefGetInt("level_max", 0);
					item.best = item_json.DefGetInt("best", 0) > 0;
					item.kind = isRune ? "rune" : (isGrind ? "grind" : (isLevel ? "level" : string.Empty));
					items.Add(item);
				}
			}
		}

		public enum RewardType
		{
			Lair,
			TrophyLair,
			Travel,
			Arena,
			Trophy,
			Quest,
			DailyPrize,
			GoldChest,
			Dragon,
			DragonDamage,
			Colisey,
			HeroTournament,
			BattleForLands,
			Maze,
			AutoWakeUp,
			LevelUp,
			Intro
		}

		/// <summary>
		/// One extra line given by AddLines for the next reward shown.
		/// </summary>
		class ExtraLine
		{
			public string text;
			public Sprite icon;
			public Vector3 scale;
			public Vector3 offset;
		}

		#region SINGLETON
		static UIReward_v4 instValue;
		public static UIReward_v4 inst
		{
			get
			{
				if (instValue == null)
				{
					instValue = ActionManager.Instance.State.GetSceneComponent<UIReward_v4>();
				}
				return instValue;
			}
		}
		#endregion

		/// <summary>
		/// True from Set until the window is closed.
		/// </summary>
		public static bool isRewardActive;
		/// <summary>
		/// False at Set, true once the window has been up for TimeToReady seconds.
		/// </summary>
		public static bool isReadyToClose = true;
		/// <summary>
		/// Run (and then cleared) when a level-up reward is closed.
		/// </summary>
		public static List<EventDelegate> onLevelUpComplit = new List<EventDelegate>();

		static List<ExtraLine> extraLines = new List<ExtraLine>();

		const float TimeToReady = 3f;
		const float TimeBeforeClose = 0.35f;

		public UILabel title_label;
		public UIGrid line_grid;
		public UILabel line_label_prefab;
		public UI2DSprite line_icon_prefab;
		public GameObject decore_victory;
		public GameObject decore_defeat;
		public UIReward_v4_Colisey colisey;

		public Sprite spr_gold;
		public Sprite spr_silver;
		public Sprite spr_exp;
		public Sprite spr_mifril;
		public Sprite spr_keys;
		public Sprite spr_params;
		public Sprite spr_items;

		PanelData panel_data;
		Queue<PanelData> queue = new Queue<PanelData>();
		List<GameObject> lines = new List<GameObject>();
		float time_set;
		float ready_timer;

		/// <summary>
		/// Adds a line to the next reward that Set shows.
		/// </summary>
		public static void AddLines(string text, Sprite icon, Vector3 scale, Vector3 offset)
		{
			ExtraLine line = new ExtraLine();
			line.text = text;
			line.icon = icon;
			line.scale = scale;
			line.offset = offset;
			extraLines.Add(line);
		}

		public void Set(PanelData data)
		{
			if (data == null)
			{
				return;
			}
			// A reward already on screen is shown to the end; this one waits for its close.
			if (isRewardActive && panel_data != null && gameObject.activeSelf)
			{
				queue.Enqueue(data);
				return;
			}
			panel_data = data;
			isRewardActive = true;
			isReadyToClose = false;
			ready_timer = TimeToReady;
			time_set = Time.realtimeSinceStartup;

			ClearLines();
			title_label.text = GetTitle(data);
			GeneralPrefs.SetObjActive(decore_victory, data.state);
			GeneralPrefs.SetObjActive(decore_defeat, !data.state);
			FillLines(data);
			line_grid.Reposition();

			GeneralPrefs.SetObjActive(gameObject, true);
			GeneralPrefs.SetObjActive(colisey.gameObject, data.type == RewardType.Colisey);

			UIReward_v4_SceneInterface scene = GetScene(data.type);
			if (scene != null)
			{
				scene.PrepareDecorElements();
				scene.PlayRewardSound();
			}
			else
			{
				AudioManager.PlaySound(data.type == RewardType.LevelUp ? AudioManager.SoundList.RewardLevelUp :
					(data.state ? AudioManager.SoundList.RewardWin : AudioManager.SoundList.RewardLose));
			}
		}

		/// <summary>
		/// Shows the level-up reward (level_up_gold) and clears the level-up flag.
		/// </summary>
		public void SetLevelUpReward()
		{
			PanelData data = new PanelData();
			data.type = RewardType.LevelUp;
			data.state = true;
			data.gold = Player.level_up_gold;
			Player.is_level_up = false;
			Player.level_up_gold = 0;
			Set(data);
		}

		/// <summary>
		/// The reward at the end of the intro fight of a new game.
		/// </summary>
		public void SetIntroReward()
		{
			PanelData data = new PanelData();
			data.type = RewardType.Intro;
			data.state = true;
			Set(data);
		}

		/// <summary>
		/// Button handler. Ignored in the first moments after Set so the tap that opened the window
		/// doesn't close it.
		/// </summary>
		public void OnClose()
		{
			if (panel_data == null || Time.realtimeSinceStartup - time_set < TimeBeforeClose)
			{
				return;
			}
			AudioManager.PlaySound(AudioManager.SoundList.PickupAward);

			PanelData closed = panel_data;
			panel_data = null;
			isRewardActive = false;
			isReadyToClose = true;

			UIReward_v4_SceneInterface scene = GetScene(closed.type);
			if (scene != null)
			{
				scene.OnClose();
			}

			if (queue.Count > 0)
			{
				Set(queue.Dequeue());
				return;
			}
			GeneralPrefs.SetObjActive(gameObject, false);
			AfterClose(closed);
		}

		void Update()
		{
			if (isRewardActive && !isReadyToClose)
			{
				ready_timer -= Time.deltaTime;
				if (ready_timer <= 0f)
				{
					isReadyToClose = true;
				}
			}
		}

		/// <summary>
		/// Hidden by a screen switch: the reward counts as closed.
		/// </summary>
		void OnDisable()
		{
			if (panel_data != null)
			{
				UIReward_v4_SceneInterface scene = GetScene(panel_data.type);
				if (scene != null)
				{
					scene.OnDisactive();
				}
				panel_data = null;
				isRewardActive = false;
				isReadyToClose = true;
			}
		}

		/// <summary>
		/// Where the game goes once the last reward is closed.
		/// </summary>
		void AfterClose(PanelData data)
		{
			switch (data.type)
			{
			case RewardType.LevelUp:
				if (onLevelUpComplit.Count > 0)
				{
					List<EventDelegate> list = new List<EventDelegate>(onLevelUpComplit);
					onLevelUpComplit.Clear();
					EventDelegate.Execute(list);
				}
				else if (StateMachine.currentState != StateMachine.GameState.MainMenu)
				{
					ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
				}
				break;
			case RewardType.Lair:
				// The lair keeps a trophy won in the same fight; it is shown next.
				UIFight fight = ActionManager.Instance.State.GetSceneComponent<UIFight>();
				if (fight != null && fight.trophy_info != null)
				{
					fight.ShowTrophy();
				}
				else
				{
					ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
				}
				break;
			case RewardType.TrophyLair:
			case RewardType.Intro:
				ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
				break;
			case RewardType.Trophy:
				ActionManager.RequestClass_add(ActionManager.RequestTypes.QuestComplete, data.chapterId, new string[0]);
				break;
			case RewardType.Travel:
				ActionManager.RequestClass_add(ActionManager.RequestTypes.Travel);
				break;
			case RewardType.Colisey:
				ActionManager.RequestClass_add(ActionManager.RequestTypes.Coliseum);
				break;
			case RewardType.Maze:
				ActionManager.Request<MazeRequest>().SendBattleRewardGetted();
				break;
			case RewardType.AutoWakeUp:
				// The dragon part of an automatic wake-up is shown after the wake-up reward.
				if (UIMainMenu_Wakeup_Panel.autoWakeUpDragonReward != null)
				{
					PanelData dragon = UIMainMenu_Wakeup_Panel.autoWakeUpDragonReward;
					UIMainMenu_Wakeup_Panel.autoWakeUpDragonReward = null;
					Set(dragon);
				}
				break;
			}
		}

		UIReward_v4_SceneInterface GetScene(RewardType type)
		{
			if (type == RewardType.Colisey)
			{
				return colisey;
			}
			return null;
		}

		string GetTitle(PanelData data)
		{
			switch (data.type)
			{
			case RewardType.LevelUp:
				return ScriptLocalization.stats_level + " " + Player.level_up_level;
			case RewardType.Trophy:
			case RewardType.TrophyLair:
				return ScriptLocalization.trophies_title + ": " + data.trophy_name;
			case RewardType.Quest:
			case RewardType.DailyPrize:
			case RewardType.GoldChest:
			case RewardType.AutoWakeUp:
			case RewardType.Dragon:
			case RewardType.Intro:
				return ScriptLocalization.main_reward;
			default:
				return data.state ? ScriptLocalization.battle_win : ScriptLocalization.battle_lose;
			}
		}

		void FillLines(PanelData data)
		{
			AddResource(spr_gold, data.gold);
			AddResource(spr_silver, data.silver);
			for (int i = 0; i < data.add_silver.Count; i++)
			{
				string text = i < data.add_silver_text.Count ? data.add_silver_text[i] : string.Empty;
				AddLine("+" + data.add_silver[i] + " " + text, spr_silver, Vector3.one, Vector3.zero);
			}
			if (data.isSilverLimit)
			{
				AddLine(ScriptLocalization.main_res_silver + ": " + ScriptLocalization.main_max, spr_silver, Vector3.one, Vector3.zero);
			}
			AddResource(spr_exp, data.exp);
			AddResource(spr_mifril, data.mifril);
			AddResource(spr_keys, data.keys);
			AddResource(spr_params, data.parameters);
			AddResource(spr_items, data.items_trash);
			if (data.items != null)
			{
				foreach (ItemData item in data.items)
				{
					string text = item.name;
					if (item.kind == "grind")
					{
						text = ScriptLocalization.item_reforged + ": " + item.name;
					}
					else if (item.kind == "level")
					{
						text = string.Format(ScriptLocalization.item_level, item.level) + ": " + item.name;
					}
					AddLine(text, null, Vector3.one, Vector3.zero);
				}
			}

			AddFlag(data.amulet_level, ScriptLocalization.shop_category_amulet);
			AddFlag(data.train_all, ScriptLocalization.shop_category_training);
			AddFlag(data.train_strength, ScriptLocalization.main_stats_strength);
			AddFlag(data.train_health, ScriptLocalization.main_stats_health);
			AddFlag(data.train_defense, ScriptLocalization.main_stats_defense);
			AddFlag(data.ability_all, ScriptLocalization.shop_category_skills);
			AddFlag(data.ability_rage, ScriptLocalization.shop_category_skills + ": rage");
			AddFlag(data.ability_punch, ScriptLocalization.shop_category_skills + ": punch");
			AddFlag(data.ability_block, ScriptLocalization.shop_category_skills + ": block");
			AddFlag(data.ability_protect, ScriptLocalization.shop_category_skills + ": protect");
			AddFlag(data.ability_dodge, ScriptLocalization.shop_category_skills + ": dodge");
			AddFlag(data.ability_heal, ScriptLocalization.shop_category_skills + ": healing");
			AddFlag(data.item_grind_all, ScriptLocalization.item_reforgedAll);
			AddFlag(data.item_levelup_all, ScriptLocalization.item_level);

			if (data.winCount > 0)
			{
				AddLine(ScriptLocalization.battle_win + ": " + data.winCount, null, Vector3.one, Vector3.zero);
			}
			if (data.maze_cell > 0 || data.maze_traps > 0)
			{
				AddLine(ScriptLocalization.maze_level + ": " + data.maze_cell + " / " + data.maze_traps, null, Vector3.one, Vector3.zero);
			}
			if (data.frags > 0)
			{
				AddLine("x" + data.frags, null, Vector3.one, Vector3.zero);
			}

			foreach (ExtraLine line in extraLines)
			{
				AddLine(line.text, line.icon, line.scale, line.offset);
			}
			extraLines.Clear();
		}

		void AddResource(Sprite icon, int value)
		{
			if (value > 0)
			{
				AddLine("+" + value, icon, Vector3.one, Vector3.zero);
			}
		}

		void AddFlag(int flag, string text)
		{
			if (flag > 0)
			{
				AddLine(text, null, Vector3.one, Vector3.zero);
			}
		}

		void AddLine(string text, Sprite icon, Vector3 scale, Vector3 offset)
		{
			GameObject row = NGUITools.AddChild(line_grid.gameObject, line_label_prefab.gameObject);
			row.GetComponent<UILabel>().text = text;
			if (icon != null)
			{
				UI2DSprite sprite = NGUITools.AddChild(row, line_icon_prefab.gameObject).GetComponent<UI2DSprite>();
				sprite.sprite2D = icon;
				sprite.transform.localScale = scale;
				sprite.transform.localPosition += offset;
				sprite.gameObject.SetActive(true);
			}
			row.name = lines.Count.ToString("000");
			row.SetActive(true);
			lines.Add(row);
		}

		void ClearLines()
		{
			// The rows leave the grid at once, so that the next Reposition lays out only the new ones.
			foreach (GameObject row in lines)
			{
				NGUITools.Destroy(row);
			}
			lines.Clear();
		}
	}
}

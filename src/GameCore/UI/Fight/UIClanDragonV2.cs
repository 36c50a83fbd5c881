/*
 * Runs a clan dragon fight screen. A server response becomes PanelData, which holds the dragon's
 * stats and a recent attack log, and Set shows it. A separate fight response is parsed by
 * SetFightLog into FightLog entries that are replayed one punch at a time. Each swipe either asks
 * the server for a fight when no log is loaded, or advances the static currentStep and animates
 * the next entry through delayed ShowDamage coroutines. Update polls CheckGetReward every frame to
 * end the fight once a health bar reaches zero. currentStep and isEnterAnim are static, so they
 * survive disabling; Set uses currentStep to rebuild a fight in progress.
 */
namespace GameCore.UI.Fight
{
	using GameCore.Data;
	using GameCore.UI.Animations;
	using GameCore.UI.Common;
	using GameCore.UI.Common.Parts;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	public class UIClanDragonV2 : MonoBehaviour, UIRootNode
	{
		/// <summary>
		/// Count of fight log entries already replayed; OnNextPunch increments it before reading
		/// entry currentStep - 1, and SetNull resets it to 0.
		/// </summary>
		public static int currentStep;

		/// <summary>
		/// When true, OnEnable plays the black overlay fade; SetNull clears it.
		/// </summary>
		public static bool isEnterAnim;

		private static UIClanDragonV2 instValue;

		[Header(" == Дракон == ", order = 1)]
		public GameObject[] objDragons = new GameObject[3];

		public UILabel labelName;

		public UIStatFrame enemyStats;

		public UI2DSprite sprDragonIco;

		public ShakeAnimation shakerDragon;

		[Header(" == Игрок == ", order = 1)]
		public UIStatFrame playerStats;

		public Transform trPlayerAvatar;

		public FENNOVO.FENNOVO_log_list_3 logListDisplay;

		/// <summary>
		/// Entries from the latest fight response, replayed in order by OnNextPunch; cleared by
		/// SetNull.
		/// </summary>
		private List<UIClanDragonV2.FightLog> fightLogList = new List<UIClanDragonV2.FightLog>();

		/// <summary>
		/// Filled by the PanelData constructor and capped at the length of
		/// logListDisplay.M_messages, newest entries kept.
		/// </summary>
		private List<UIClanDragonV2.BattleLog> battleLogList = new List<UIClanDragonV2.BattleLog>();

		[Header(" == Кнопки == ", order = 1)]
		public GameCore.Tools.FENNOVO_Slicer slicer;

		public FENNOVO_Button btnExit;

		public FENNOVO_Button btnStartBattle;

		public FENNOVO_Button btnAttack;

		public FENNOVO_Button btnAttackCenter;

		[Header(" == Анимации == ", order = 1)]
		public TweenAlpha TA_blackOverlay;

		public Transform playerHpDamageAnchor;

		public GameObject prefabHpAnim;

		public BloodSpliterAnim bloodAnimator;

		public GameObject prefabBigBloodAnimation;

		public GameObject prefabPlayerProtect;

		public GameObject prefabPlayerBlock;

		public BloodRipAnim redLinesAnimSoft;

		public EffectInitializer bangAnimEffect;

		public Color colorStatsNoRage;

		public Color colorStatsRage;

		/// <summary>
		/// Stored by Set; OnNextPunch reads dragonId from it, so Set must run before any punch is
		/// replayed.
		/// </summary>
		private UIClanDragonV2.PanelData lastPanelData;

		/// <summary>
		/// Keeps InitButtons from subscribing handlers twice if Awake runs again.
		/// </summary>
		private bool isAwaked;

		/// <summary>
		/// Scratch field reused by AnimateTweenerPrefab for the root tween it is about to restart.
		/// </summary>
		private UITweener tweenerComponent;

		public static UIClanDragonV2 inst
		{
			get
			{
				if (UIClanDragonV2.instValue == null)
				{
					// Looked up lazily; a null result is not cached, so later calls retry the
					// lookup.
					UIClanDragonV2.instValue = GameCore.Common.ActionManager.Instance.State.GetSceneComponent<UIClanDragonV2>();
				}
				return UIClanDragonV2.instValue;
			}
		}

		public int totalDamage
		{
			get
			{
				// Sums damage dealt to the dragon over every loaded entry, replayed or not:
				// entries dealing 10, 20 and 5 give 35.
				int num = 0;
				using (List<UIClanDragonV2.FightLog>.Enumerator enumerator = this.fightLogList.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						UIClanDragonV2.FightLog current = enumerator.Current;
						num += current.dragon.lastDamage;
					}
				}
				return num;
			}
		}

		public void Set(MiniJSON.JSONObject response)
		{
			// The PanelData constructor also refills this component's battleLogList.
			this.Set(new UIClanDragonV2.PanelData(response));
		}

		public void Set(UIClanDragonV2.PanelData data)
		{
			this.lastPanelData = data;
			Debug.LogError("Player.openDragon = " + GameCore.Data.Player.openDragon);
			Debug.LogError("Player.cooldownDragon = " + GameCore.Data.Player.cooldownDragon);
			int num = 0;
			int num2 = 0;
			// With no cooldown left, the previous fight is dropped and the log display is rebuilt
			// from battleLogList: entries whose id matches the local player show as own attacks,
			// others show with the attacker's name.
			if (GameCore.Data.Player.cooldownDragon <= 0)
			{
				Debug.LogError("Clear fightLogList");
				this.SetNull();
				this.logListDisplay.ClearMessages();
				if (this.battleLogList.Count > 0)
				{
					for (int i = 0; i < this.battleLogList.Count; i++)
					{
						if (this.battleLogList[i].id == GameCore.Data.Player.player_id)
						{
							this.logListDisplay.AddMessage(GameCore.Tools.StringTools.GetBattleLogMessage(GameCore.Tools.StringTools.BattleLogType.YouAttackDragon, string.Empty, string.Empty, this.battleLogList[i].damage.ToString()), 0);
						}
						else
						{
							this.logListDisplay.AddMessage(GameCore.Tools.StringTools.GetBattleLogMessage(GameCore.Tools.StringTools.BattleLogType.OtherAttackDragon, this.battleLogList[i].plName, string.Empty, this.battleLogList[i].damage.ToString()), 0);
						}
					}
					this.logListDisplay.Force();
				}
			}
			else
			{
				// During cooldown, the saved log display is restored and the fight state is
				// rebuilt from the loaded entries.
				Debug.LogError("NO clear fightLogList " + this.fightLogList.Count);
				this.logListDisplay.Load();
				for (int j = 0; j < this.fightLogList.Count; j++)
				{
					// Entries not yet replayed have their dragon damage added back, so the dragon
					// bar excludes punches still to show: with currentStep 2 and dragon damage 30,
					// 40, 50, 60, health rises by 110.
					if (j >= UIClanDragonV2.currentStep)
					{
						data.dragonStatHealth += this.fightLogList[j].dragon.lastDamage;
					}
					else
					{
						// Replayed entries add up the damage the player took and keep the last
						// positive rage value seen.
						num += this.fightLogList[j].player.lastDamage;
						if (this.fightLogList[j].dragon.rage > 0)
						{
							num2 = this.fightLogList[j].dragon.rage;
						}
					}
				}
			}
			// The player's name, stats and health bar are drawn with the rebuilt damage taken off
			// full health.
			this.playerStats.Set(GameCore.Data.Player.player_name, GameCore.Data.Player.strength, GameCore.Data.Player.defense, GameCore.Data.Player.health - num);
			this.playerStats.SetHealthbar_adv((float)(GameCore.Data.Player.health - num), (float)(GameCore.Data.Player.health - num), (float)GameCore.Data.Player.health);
			GameCore.Common.ActionManager.Instance.State.TUT_Mnaiken.SetPlayerAvatar(null, 0f, this.trPlayerAvatar, 25f, GameCore.Data.Player.str_avatar);
			for (int k = 0; k < this.objDragons.Length; k++)
			{
				// Only the dragon with k + 1 equal to dragonId stays active; an id of 0 or -1
				// activates none.
				GeneralPrefs.SetObjActive(this.objDragons[k], k + 1 == data.dragonId);
			}
			// The icon and colour collections are indexed by dragonId directly, while objDragons
			// uses dragonId - 1.
			this.enemyStats.Set(data.dragonName, GameCore.Tools.Memory.IconCollection.inst.clan_dragons_colors[data.dragonId], data.dragonStatStr, data.dragonStatDef, data.dragonStatHealth);
			this.enemyStats.SetHealthbar_adv((float)data.dragonStatHealth, (float)data.dragonStatHealth, (float)data.dragonStatHealthMax);
			this.enemyStats.GetComponent<UIWidget>().alpha = 1f;
			this.sprDragonIco.sprite2D = GameCore.Tools.Memory.IconCollection.inst.clan_dragons_icons[data.dragonId];
			GeneralPrefs.SetObjActive(GameCore.UI.CommonPanel.UICommonPanel.inst.gameObject, false);
			// The start button shows only before the first punch; afterwards the attack button
			// replaces it.
			this.SetFightButtonsActive(UIClanDragonV2.currentStep == 0 && UIClanDragonV2.currentStep < 1);
			// A rage of 0 leaves the strength label as it is.
			this.SetRage(num2);
		}

		/// <summary>
		/// Exactly one of the start and attack buttons is visible at a time.
		/// </summary>
		private void SetFightButtonsActive(bool isStartButton)
		{
			GeneralPrefs.SetObjActive(this.btnStartBattle.gameObject, isStartButton);
			GeneralPrefs.SetObjActive(this.btnAttack.gameObject, !isStartButton);
		}

		/// <summary>
		/// Only a response carrying dragon.log replaces the fight; otherwise the current list and
		/// step are left untouched.
		/// </summary>
		public void SetFightLog(MiniJSON.JSONObject response)
		{
			if (response.ContainsKey("dragon"))
			{
				MiniJSON.JSONObject @object = response.GetObject("dragon");
				if (@object.ContainsKey("log"))
				{
					this.SetNull();
					MiniJSON.JSONArray array = @object.GetArray("log");
					foreach (object current in array)
					{
						this.fightLogList.Add(new UIClanDragonV2.FightLog(new MiniJSON.JSONObject(current)));
					}
					// On an active panel the first punch replays at once; otherwise it waits for a
					// swipe.
					if (base.gameObject.activeSelf)
					{
						this.OnNextPunch();
					}
				}
			}
		}

		/// <summary>
		/// Resets only the replay state; battleLogList and the log display are left as they are.
		/// </summary>
		public void SetNull()
		{
			UIClanDragonV2.currentStep = 0;
			this.fightLogList.Clear();
			UIClanDragonV2.isEnterAnim = false;
		}

		private void OnEnable()
		{
			this.slicer.isActive = true;
			// The overlay fade plays only when isEnterAnim is set.
			if (UIClanDragonV2.isEnterAnim)
			{
				GeneralPrefs.SetTweensToNull(true, new UITweener[]
				{
					this.TA_blackOverlay
				});
				GeneralPrefs.PlayTweenAnimations(new UITweener[]
				{
					this.TA_blackOverlay
				});
			}
			else
			{
				GeneralPrefs.SetTweensToNull(false, new UITweener[]
				{
					this.TA_blackOverlay
				});
			}
		}

		private void OnDisable()
		{
			// The display is saved before clearing, so Set's cooldown branch can Load it back on
			// return.
			this.logListDisplay.Save();
			this.logListDisplay.ClearMessages();
			// Undoes the rage colour that SetRage applied, and disables the slicer so its input is
			// ignored while hidden.
			this.enemyStats.strength_label.color = this.colorStatsNoRage;
			this.slicer.isActive = false;
			for (int i = 0; i < this.objDragons.Length; i++)
			{
				GeneralPrefs.SetObjActive(this.objDragons[i].transform.Find("body"));
			}
		}

		private void Awake()
		{
			if (this.isAwaked)
			{
				return;
			}
			this.isAwaked = true;
			this.InitButtons();
		}

		private void Update()
		{
			// Polled every frame because the end of a fight depends on health bars that coroutines
			// update with delays.
			this.CheckGetReward();
		}

		/// <summary>
		/// Buttons never advance the fight themselves; they only trigger slicer slices, and punches
		/// advance in Swipe, which is subscribed to the slicer's swipe event.
		/// </summary>
		private void InitButtons()
		{
			this.slicer.OnSwipeEvent += new Action(this.Swipe);
			EventDelegate.Add(this.btnExit.onClick, delegate
			{
				GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
				GameCore.Common.ActionManager.RequestClass_add(GameCore.Common.ActionManager.RequestTypes.MainMenu);
			});
			EventDelegate.Add(this.btnAttack.onClick, delegate
			{
				GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
				if (this.slicer.isActive)
				{
					// Slice length is random between 300 and 500.
					this.slicer.RandomSlice(0.1f, 300f + 200f * UnityEngine.Random.value, true);
				}
			});
			EventDelegate.Add(this.btnStartBattle.onClick, delegate
			{
				GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
				if (this.slicer.isActive)
				{
					// Also plays the bang effect at the button and swaps in the attack button
					// before slicing.
					this.BoomEffect(this.btnStartBattle.transform.position);
					this.SetFightButtonsActive(false);
					this.slicer.RandomSlice(0.1f, 300f + 200f * UnityEngine.Random.value, true);
				}
			});
			EventDelegate.Add(this.btnAttackCenter.onClick, delegate
			{
				if (this.slicer.isActive)
				{
					this.slicer.TapSlice(0.1f, 300f + 200f * UnityEngine.Random.value, true);
				}
			});
		}

		private void Swipe()
		{
			// With no log loaded, a fight is requested only while no other request is pending, so
			// repeated swipes do not queue duplicate requests.
			if (this.fightLogList.Count == 0)
			{
				if (GameCore.Common.ActionManager.RequestCount <= 0)
				{
					GameCore.Common.ActionManager.RequestClass_add(GameCore.Common.ActionManager.RequestTypes.ClanDragonFight);
				}
			}
			else
			{
				this.OnNextPunch();
			}
		}

		private void OnNextPunch()
		{
			// Once every entry is replayed, further swipes do nothing until a new log arrives.
			if (UIClanDragonV2.currentStep >= this.fightLogList.Count)
			{
				return;
			}
			// Incremented first: from 0 it becomes 1 and entry 0 plays.
			UIClanDragonV2.currentStep++;
			GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.BattleBossAttack, 0.55f);
			GeneralPrefs.PlayTweenAnimations(new UITweener[]
			{
				this.objDragons[this.lastPanelData.dragonId - 1].GetComponent<TweenPosition>(),
				this.objDragons[this.lastPanelData.dragonId - 1].GetComponent<TweenScale>()
			});
			TweenPosition component = this.objDragons[this.lastPanelData.dragonId - 1].transform.parent.GetComponent<TweenPosition>();
			// from and to are set to the same point (-50, 518), so the parent does not move unless
			// the dragon is id 3, which travels 250 right and 500 down to (200, 18).
			component.from = (component.to = Vector3.right * -50f + Vector3.up * 518f);
			if (this.lastPanelData.dragonId == 3)
			{
				component.to = component.from + Vector3.right * 250f + Vector3.up * -500f;
			}
			GeneralPrefs.PlayTweenAnimations(new UITweener[]
			{
				component
			});
			// Damage to the dragon shows after 0.1 s and damage to the player after 0.4 s, so the
			// two hits appear in sequence.
			base.StartCoroutine(this.ShowDamage(0.1f, this.fightLogList[UIClanDragonV2.currentStep - 1].dragon, false));
			base.StartCoroutine(this.ShowDamage(0.4f, this.fightLogList[UIClanDragonV2.currentStep - 1].player, true));
		}

		public void CheckGetReward()
		{
			// Skipped while a request is pending or the reward panel is up.
			if (GameCore.Common.ActionManager.RequestCount > 0 || UIReward_v4.isRewardActive)
			{
				return;
			}
			if (this.playerStats.health_bar.value <= 0f || this.enemyStats.health_bar.value <= 0f)
			{
				// Enemy health is checked first, so if both bars reach zero together the fight
				// counts as a win.
				bool flag = this.enemyStats.health_bar.value <= 0f;
				this.slicer.isActive = false;
				// A win hides every dragon body and requests the reward; a loss opens the reward
				// panel with state false and the DragonDamage type.
				this.logListDisplay.ClearMessagesList(5);
				if (flag)
				{
					this.BoomEffect(Vector3.up * 50f);
					for (int i = 0; i < this.objDragons.Length; i++)
					{
						GeneralPrefs.SetObjActive(this.objDragons[i].transform.Find("body"), false);
					}
					GameCore.Common.ActionManager.RequestClass_add(GameCore.Common.ActionManager.RequestTypes.ClanDragonReward);
				}
				else
				{
					UIReward_v4.PanelData panelData = new UIReward_v4.PanelData();
					panelData.state = false;
					panelData.type = UIReward_v4.RewardType.DragonDamage;
					UIReward_v4.inst.Set(panelData);
				}
			}
		}

		private void SetRage(int rage)
		{
			// Non-positive rage is ignored; a positive value replaces the dragon's strength text
			// and uses the rage colour, which only OnDisable restores.
			if (rage <= 0)
			{
				return;
			}
			this.enemyStats.strength_label.text = rage.ToString();
			this.enemyStats.strength_label.color = this.colorStatsRage;
		}

		/// <summary>
		/// Damage of zero or less skips every effect, message and health bar update, since stats
		/// stays null.
		/// </summary>
		private IEnumerator ShowDamage(float delay, UIClanDragonV2.FightLogElement element, bool isPlayer)
		{
			yield return new WaitForSeconds(delay);
			UIStatFrame stats = null;
			if (element.lastDamage > 0)
			{
				if (isPlayer)
				{
					stats = this.playerStats;
					// The damage number lands at x from -285 to -246 and y from 130 to 159,
					// because Random.Range with ints excludes the upper bound.
					this.ShowAnimDamage(element.lastDamage, this.playerHpDamageAnchor, Vector3.right * (-265f + (float)UnityEngine.Random.Range(-20, 20)) + Vector3.up * (float)UnityEngine.Random.Range(130, 160));
					this.redLinesAnimSoft.Play();
					base.StartCoroutine(this.ShakePanel(this.playerStats.gameObject, 0f));
					// Only "protect" and "block" get a player effect; any other ability, including
					// null, matches no case.
					switch (element.ability)
					{
						case "protect":
							Debug.LogError("PLAYER PROTECT");
							this.AnimateTweenerPrefab(this.prefabPlayerProtect);
							this.logListDisplay.AddMessage(GameCore.Tools.StringTools.GetBattleLogMessage(GameCore.Tools.StringTools.BattleLogType.YouUseAbility, string.Empty, string.Empty, element.ability), 0);
							break;
						case "block":
							Debug.LogError("PLAYER BLOCK");
							this.AnimateTweenerPrefab(this.prefabPlayerBlock);
							this.logListDisplay.AddMessage(GameCore.Tools.StringTools.GetBattleLogMessage(GameCore.Tools.StringTools.BattleLogType.YouUseAbility, string.Empty, string.Empty, element.ability), 0);
							break;
					}
					this.logListDisplay.AddMessage(GameCore.Tools.StringTools.GetBattleLogMessage(GameCore.Tools.StringTools.BattleLogType.DragonAttackYou, string.Empty, string.Empty, element.lastDamage.ToString()), 1);
				}
				else
				{
					stats = this.enemyStats;
					this.ShowAnimDamage(element.lastDamage, this.slicer.transform, this.slicer.midPoint);
					base.StartCoroutine(this.ShakePanel(this.enemyStats.transform.parent.gameObject, 0f));
					// The "rage" and "punch" effects always use the first dragon object's parent
					// and body, whichever dragon is shown.
					switch (element.ability)
					{
						case "rage":
							Debug.LogError("PLAYER RAGE");
							this.ShowAnimBlood(true, this.objDragons[0].transform.parent, (float)UnityEngine.Random.Range(-100, 100), (float)UnityEngine.Random.Range(-100, 100), 1f);
							this.logListDisplay.AddMessage(GameCore.Tools.StringTools.GetBattleLogMessage(GameCore.Tools.StringTools.BattleLogType.YouUseAbility, string.Empty, string.Empty, element.ability), 0);
							break;
						case "punch":
							Debug.LogError("PLAYER PUNCH");
							this.logListDisplay.AddMessage(GameCore.Tools.StringTools.GetBattleLogMessage(GameCore.Tools.StringTools.BattleLogType.YouUseAbility, string.Empty, string.Empty, element.ability), 0);
							GeneralPrefs.PlayTweenAnimationFromStart(this.objDragons[0].transform.Find("body").GetComponent<TweenScale>(), true);
							GeneralPrefs.PlayTweenAnimationFromStart(this.objDragons[0].transform.Find("body").GetComponent<TweenPosition>(), true);
							break;
					}
					this.logListDisplay.AddMessage(GameCore.Tools.StringTools.GetBattleLogMessage(GameCore.Tools.StringTools.BattleLogType.YouAttackDragon, string.Empty, string.Empty, element.lastDamage.ToString()), 0);
					// A positive rage updates the strength label and adds a separate rage message.
					if (element.rage > 0)
					{
						this.SetRage(element.rage);
						this.logListDisplay.AddMessage(GameCore.Tools.StringTools.GetBattleLogMessage(GameCore.Tools.StringTools.BattleLogType.DragonRage, string.Empty, string.Empty), 2);
					}
				}
			}
			if (stats != null)
			{
				// The health bar is set to the server's health_left value, not reduced by the
				// damage shown.
				stats.Set(element.healthLeft);
				stats.SetHealthbar_adv((float)element.healthLeft, -1f);
			}
		}

		/// <summary>
		/// The floating number and the blood splash share one position under the same parent.
		/// </summary>
		private void ShowAnimDamage(int damage, Transform parentEffect, Vector3 position)
		{
			this.ShowAnimHP(damage, parentEffect, position.x, position.y);
			this.bloodAnimator.PlayInParent(parentEffect.gameObject, position);
		}

		/// <summary>
		/// Adds a new child of the big blood prefab under parent, forces it active, then applies
		/// the scale and local position.
		/// </summary>
		public void ShowAnimBlood(bool isBig, Transform parent, float x, float y, float scale)
		{
			GameObject bloodAnimation = NGUITools.AddChild(parent.gameObject, this.prefabBigBloodAnimation);
			if (!bloodAnimation.activeSelf)
			{
				bloodAnimation.SetActive(true);
			}
			bloodAnimation.transform.localScale = Vector3.one * scale;
			bloodAnimation.transform.localPosition = new Vector3(x, y, 0f);
		}

		public void ShowAnimHP(int num, Transform parent)
		{
			this.ShowAnimHP(num, parent, 0f, 0f);
		}

		/// <summary>
		/// Spawns a damage label that rises 250 units from its start point and is destroyed when
		/// its alpha tween finishes, so each call leaves no lasting object.
		/// </summary>
		public void ShowAnimHP(int num, Transform parent, float x, float y)
		{
			GameObject New_obj = NGUITools.AddChild(parent.gameObject, this.prefabHpAnim);
			if (!New_obj.activeSelf)
			{
				New_obj.SetActive(true);
			}
			New_obj.GetComponent<UILabel>().text = num.ToString();
			New_obj.transform.localPosition = new Vector3(x, y, 0f);
			New_obj.GetComponent<TweenPosition>().from = New_obj.transform.localPosition;
			New_obj.GetComponent<TweenPosition>().to = New_obj.GetComponent<TweenPosition>().from + new Vector3(0f, 250f, 0f);
			EventDelegate.Add(New_obj.GetComponent<TweenAlpha>().onFinished, delegate
			{
				UnityEngine.Object.Destroy(New_obj);
			});
		}

		private IEnumerator ShakePanel(GameObject gg, float del)
		{
			// The object's active state is checked only after the delay, so a panel hidden in the
			// meantime is not shaken.
			yield return new WaitForSeconds(del);
			if (gg.activeSelf)
			{
				gg.GetComponent<ShakeAnimation>().Run();
			}
		}

		/// <summary>
		/// Moves the one shared bang effect to a world position and plays it, with the boss kill
		/// sound.
		/// </summary>
		public void BoomEffect(Vector3 pos)
		{
			this.bangAnimEffect.transform.position = pos;
			this.bangAnimEffect.Play();
			GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.BattleKillBoss);
		}

		private void AnimateTweenerPrefab(GameObject prefab)
		{
			this.AnimateTweenerPrefab(prefab, true);
		}

		/// <summary>
		/// Activates the prefab and restarts its alpha and scale tweens; with withChilds,
		/// GetComponentsInChildren also returns the root's own tweeners, so they start once more in
		/// that loop.
		/// </summary>
		private void AnimateTweenerPrefab(GameObject prefab, bool withChilds)
		{
			GeneralPrefs.SetObjActive(prefab, true);
			this.tweenerComponent = prefab.GetComponent<TweenAlpha>();
			if (this.tweenerComponent != null)
			{
				GeneralPrefs.PlayTweenAnimationFromStart(this.tweenerComponent, true);
			}
			this.tweenerComponent = prefab.GetComponent<TweenScale>();
			if (this.tweenerComponent != null)
			{
				GeneralPrefs.PlayTweenAnimationFromStart(this.tweenerComponent, true);
			}
			if (withChilds && prefab.transform.childCount > 0)
			{
				UITweener[] componentsInChildren = prefab.transform.GetComponentsInChildren<UITweener>();
				if (componentsInChildren.Length > 0)
				{
					for (int i = 0; i < componentsInChildren.Length; i++)
					{
						GeneralPrefs.PlayTweenAnimationFromStart(componentsInChildren[i], true);
					}
				}
			}
		}

		/// <summary>
		/// Without a "dragon" key, the stats stay at their defaults, including a dragonId of -1.
		/// </summary>
		public class PanelData
		{
			public int dragonId = -1;

			public int dragonStatHealthMax;

			public int dragonStatHealth;

			public string dragonName = string.Empty;

			public int dragonStatDef;

			public int dragonStatStr;

			public int visitNumber;

			public PanelData(MiniJSON.JSONObject response)
			{
				if (response.ContainsKey("dragon"))
				{
					MiniJSON.JSONObject jsonobject = response.GetObject("dragon");
					this.dragonId = jsonobject.DefGetInt("id", 0);
					this.dragonStatHealthMax = jsonobject.DefGetInt("health", 0);
					// Current health falls back to max health when dragon_health is absent.
					this.dragonStatHealth = jsonobject.DefGetInt("dragon_health", this.dragonStatHealthMax);
					this.dragonStatDef = jsonobject.DefGetInt("defense", 0);
					this.dragonStatStr = jsonobject.DefGetInt("strength", 0);
					this.dragonName = jsonobject.DefGetString("name2", string.Empty);
					this.visitNumber = jsonobject.DefGetInt("visited", 1);
				}
				// Building this object also clears and refills inst.battleLogList, so inst must
				// resolve first.
				UIClanDragonV2.inst.battleLogList.Clear();
				if (response.ContainsKey("logAttack"))
				{
					MiniJSON.JSONArray array = response.GetArray("logAttack");
					using (IEnumerator<object> enumerator = array.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							object current = enumerator.Current;
							UIClanDragonV2.inst.battleLogList.Add(new UIClanDragonV2.BattleLog(new MiniJSON.JSONObject(current)));
							// Oldest entries are dropped past the display's capacity: with a
							// capacity of 5 and 7 entries, entries 3 to 7 remain.
							if (UIClanDragonV2.inst.battleLogList.Count > UIClanDragonV2.inst.logListDisplay.M_messages.Length)
							{
								UIClanDragonV2.inst.battleLogList.RemoveAt(0);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// One attack on the dragon by a clan member, shown as a log line by Set when no cooldown
		/// remains.
		/// </summary>
		public class BattleLog
		{
			public int id;

			public string plName = string.Empty;

			public int damage;

			public BattleLog(MiniJSON.JSONObject response)
			{
				this.id = response.DefGetInt("player_id", 0);
				this.plName = response.DefGetString("name", string.Empty);
				this.damage = response.DefGetInt("damage", 0);
			}
		}

		/// <summary>
		/// One exchange of a fight: "player" holds what the player took, "target" what the dragon
		/// took.
		/// </summary>
		public class FightLog
		{
			public UIClanDragonV2.FightLogElement player;

			public UIClanDragonV2.FightLogElement dragon;

			public FightLog(MiniJSON.JSONObject response)
			{
				this.player = new UIClanDragonV2.FightLogElement(response.GetObject("player"));
				this.dragon = new UIClanDragonV2.FightLogElement(response.GetObject("target"));
			}
		}

		/// <summary>
		/// One side of an exchange; ability defaults to null, which matches no case in ShowDamage.
		/// </summary>
		public class FightLogElement
		{
			public string ability;

			public int lastDamage;

			public int healthLeft;

			public int rage;

			public FightLogElement(MiniJSON.JSONObject response)
			{
				this.ability = response.DefGetString("ability", null);
				this.lastDamage = response.DefGetInt("last_damage", 0);
				this.healthLeft = response.DefGetInt("health_left", 0);
				this.rage = response.DefGetInt("rage", 0);
			}
		}
	}
}

/*
 * Runs the maze screen: a 5×5 grid of cell objects built once from a template and redrawn from
 * PanelData snapshots, plus a separate trap scene opened from a trap cell. Set draws a whole
 * snapshot. SetUpdate and SetRewardOpened compare the incoming snapshot with the static memoryData
 * to animate only what changed, then store the new one, so memoryData is what the drawing and path
 * helpers read. Cell clicks become queued MazeRequest calls through ActionManager or open the trap
 * scene, where TrapWrongWay and TrapWrongWayInv play the result of the chosen way. The static
 * currentState switches scenes, and the screen flash's onEnd callbacks order level changes,
 * returns from traps and the lose flow.
 */
#region
using System;
using GameCore.Common;
using static GameCore.Common.StateMachine;
using GameCore.Data;
using GameCore.Net;
using GameCore.Tools;
using GameCore.Tools.Memory;
using GameCore.UI.Animations;
using GameCore.UI.CommonPanel;
using GameCore.UI.MainMenu;
using GameCore.UI.Tooltip;
using I2.Loc;

using UnityEngine;
#endregion


namespace GameCore.UI
{
	public class UIMaze_Map : MonoBehaviour, GameCore.UI.Common.UIRootNode
	{
		/// <summary>
		/// Cache for Inst, filled on first access from the current state's scene component.
		/// </summary>
		private static UIMaze_Map InstVal;
		/// <summary>
		/// Level number read back through lastLevel and capped by getMazeBossLevel.
		/// </summary>
		public static int lvl;
		/// <summary>
		/// Cleared by Set before it draws the grid, and set by WayDownRotation whenever a cell with
		/// item 7 is drawn, so after a full draw it tells whether the level had such a cell.
		/// </summary>
		public static bool isHaveWayDown;

		public UnityEngine.AnimationCurve curveDown;
		public UI2DSprite sprGirlHalp;
		public UnityEngine.AnimationCurve curveEnter;
		public FENNOVO_NewHalperScript hapler;
		public UnityEngine.GameObject animBlood;
		public UnityEngine.GameObject animHP;
		public UnityEngine.GameObject prefabReward;
		public UnityEngine.GameObject prefabRewardTrapSuccess;
		/// <summary>
		/// Four pick objects for trap type 0; TrapWrongWayInv shows the two that sit next to the
		/// chosen way.
		/// </summary>
		public UnityEngine.GameObject[] objTrapPicks = new UnityEngine.GameObject[4];
		public UnityEngine.GameObject[] objTrapScenes = new UnityEngine.GameObject[3];
		public UnityEngine.GameObject[] objTrapTraps = new UnityEngine.GameObject[3];
		public UnityEngine.GameObject objSceneMap;
		public UnityEngine.GameObject objSceneTrap;
		public TweenScale tweenSceneScale;
		public TweenPosition tweenScenePos;
		public TweenAlpha tweenResurses;
		public UILabel labelKeys;
		public UILabel labelHealth;
		public UILabel labelGold;
		public UnityEngine.GameObject objInfoButton;
		public UILabel labelLevel;

		/// <summary>
		/// Reward shown after the lose animation if it is non-null when the flash ends; otherwise
		/// the lose flow goes back to the main menu. OnDisable clears it.
		/// </summary>
		public static UIReward_v4.PanelData mazeReward;

		public TweenScale mapKeyTs;
		/// <summary>
		/// Grid of cell objects indexed [row, column], row 0 at the top. It is filled once by
		/// Awake, and everything that reads it expects Awake to have run.
		/// </summary>
		private UnityEngine.GameObject[,] arrayCells = new UnityEngine.GameObject[5, 5];
		public UnityEngine.GameObject objCell;
		public UnityEngine.GameObject objToolTip;
		public UnityEngine.GameObject objToolTip_Monstr;
		public UnityEngine.GameObject objToolTip_GirlKeys;

		public UILabel ariadnaLabelKeys;
		public UILabel ariadnaLabelPrice;

		public UI2DSprite[] sprMap;
		public UI2DSprite[] sprItems;
		public UI2DSprite[] sprTraps;

		/// <summary>
		/// Starts as Null so the first assignment of Map or Trap always differs and runs the scene
		/// switch in the setter.
		/// </summary>
		public static GameCore.UI.UIMaze_Map.SceneType currentStateValue = GameCore.UI.UIMaze_Map.SceneType.Null;

		/// <summary>
		/// Assigning the same value again does nothing, so the scene setup below runs only on a
		/// real change between Map and Trap.
		/// </summary>
		public static GameCore.UI.UIMaze_Map.SceneType currentState
		{
			get
			{
				return currentStateValue;
			}
			set
			{
				if (currentStateValue != value) {
					currentStateValue = value;

					// Resets the background and red overlay tweens, so a zoom or lose animation
					// left from the trap scene does not carry into the next scene.
					GeneralPrefs.SetTweensToNull (
						true, 
						Inst.tsAllBackground, Inst.tpAllBackground, Inst.trAllBackground, 
						Inst.taRedBloodOverlay, Inst.taRedBloodOverlay2);
					// The map key widget's parent is visible only while the map scene is shown.
					GeneralPrefs.SetObjActive (Inst.mapKeyTs.transform.parent.gameObject, UIMaze_Map.currentStateValue == UIMaze_Map.SceneType.Map);

					switch (currentStateValue) {
					case UIMaze_Map.SceneType.Map:
						GeneralPrefs.SetObjActive (Inst.objSceneMap, true);
						GeneralPrefs.SetObjActive (Inst.objSceneTrap, false);
						GeneralPrefs.SetObjActive (ActionManager.Instance.State.CommonPanels.GetComponent<GameCore.UI.CommonPanel.UICommonPanel> ().CommonPanel_footer, true);
						// The resources bar sits at its base height on the map and is moved down
						// 75 units in the trap scene.
						Inst.tweenResurses.transform.parent.localPosition = Vector3.up * 0;
						// Sets the from values to identity before the reset, so the background
						// returns to normal size and position rather than a zoomed start left by
						// PlaySuccessAnim.
						Inst.tsAllBackground.from = Vector3.one;
						Inst.tpAllBackground.from = Vector3.zero;
						GeneralPrefs.SetTweensToNull (
							true,
							Inst.tsAllBackground, Inst.tpAllBackground);
						break;

					case UIMaze_Map.SceneType.Trap:
						GeneralPrefs.SetObjActive (Inst.objSceneMap, false);
						GeneralPrefs.SetObjActive (Inst.objSceneTrap, true);
						GeneralPrefs.SetObjActive (ActionManager.Instance.State.CommonPanels.GetComponent<GameCore.UI.CommonPanel.UICommonPanel> ().CommonPanel_footer, false);
						Inst.tweenResurses.transform.parent.localPosition = Vector3.up * -75;

						// Entering a trap hides every pick object and shows the open form of all
						// three trap objects, clearing what the previous trap result showed.
						for (int i = 0; i < Inst.objTrapPicks.Length; i++) {
							GeneralPrefs.SetObjActive (Inst.objTrapPicks [i], false);
						}						

						for (int i = 0; i < 3; i++) {
							Inst.SetTrapOpen (Inst.objTrapTraps [i], true);
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Caps the level at the player's maximum lair id, for example lvl 12 with a maximum of 10
		/// gives 10.
		/// </summary>
		public static int getMazeBossLevel { 
			get { 
				return lastLevel <= Player.get_lair_id_max ? lastLevel : Player.get_lair_id_max;
			}
		}

		/// <summary>
		/// Lazily finds the scene's UIMaze_Map and caches it; the static methods all reach the
		/// instance through here.
		/// </summary>
		public static GameCore.UI.UIMaze_Map Inst {
			get {
				if (InstVal == null) {
					InstVal = ActionManager.Instance.State.GetSceneComponent<UIMaze_Map> ();
				}
				return InstVal;
			}
		}

		public static int lastLevel {
			get {
				return lvl;
			}
		}

		/// <summary>
		/// Returns 0 until a snapshot has been stored.
		/// </summary>
		public static int lastHealth {
			get {
				if (memoryData == null) {
					return 0;
				}
				return memoryData.heartValue;
			}
		}

		/// <summary>
		/// Rotation of the way-down cell stored per player in PlayerPrefs; -1 (also the default)
		/// means no rotation has been chosen yet, which makes WayDownRotation compute one.
		/// </summary>
		public static float wayDownRotation {
			get {
				return PlayerPrefs.GetFloat ("wayDownRotation_" + Player.player_id.ToString (), -1f);
			}
			set {
				PlayerPrefs.SetFloat ("wayDownRotation_" + Player.player_id.ToString (), value);
			}
		}

		/// <summary>
		/// Chosen way in the trap scene: -1 none yet, 0 left, 1 center, 2 right. It is reset by
		/// SetTrap and blocks any second choice until then.
		/// </summary>
		public static int trapWay = -1;

		/// <summary>
		/// Full redraw from a new snapshot. Awake is called directly so the grid exists even if
		/// Unity has not woken the component yet; its guard keeps the grid from being built twice.
		/// </summary>
		public static void Set(GameCore.UI.UIMaze_Map.PanelData data)
		{
			GameCore.UI.UIMaze_Map.CommonSetMethod (data);
			GameCore.UI.UIMaze_Map.Inst.Awake ();
			// Stored before the grid loop because SetWaySprite reads memoryData.isDoorOpen and
			// WayDownRotation reads memoryData.cells while drawing.
			GameCore.UI.UIMaze_Map.memoryData = data;

			UnityEngine.Debug.Log ("memoryData Set");

			GameCore.UI.UIMaze_Map.currentState = GameCore.UI.UIMaze_Map.SceneType.Map;
			GameCore.UI.UIMaze_Map.Inst.labelKeys.text = data.keyValue.ToString ();
			if (GameCore.UI.UIMaze_Map.currentState == GameCore.UI.UIMaze_Map.SceneType.Map) {
				GameCore.UI.UIMaze_Map.Inst.labelHealth.text = data.heartValue.ToString ();
			}
			GameCore.UI.UIMaze_Map.Inst.labelLevel.text = string.Format (ScriptLocalization.maze_level, data.level.ToString ());
			// Reset here so the check after the loop sees only cells drawn in this pass.
			GameCore.UI.UIMaze_Map.isHaveWayDown = false;
			for (int i = 0; i < 5; i++) {
				for (int j = 0; j < 5; j++) {
					// Cells the player can move to or fight toward get the plain openable floor;
					// the rest show their passage sprite, item and monster. Every cells entry must
					// be non-null, since PanelData's array starts empty.
					if (data.cells [i, j].isCanVisit || data.cells [i, j].isBossVisit) {
						GameCore.UI.UIMaze_Map.Inst.SetNoWaySprite (GameCore.UI.UIMaze_Map.Inst.arrayCells [i, j].transform, true);
					} else {
						GameCore.UI.UIMaze_Map.Inst.SetWaySprite (GameCore.UI.UIMaze_Map.Inst.arrayCells [i, j].transform, data.cells [i, j].dir, data.cells [i, j].item, data.cells [i, j].monstr_id);
					}					
					GameCore.UI.UIMaze_Map.Inst.UpdateCloseTunnelWays (data.cells [i, j], i, j);
				}
			}
			// With no way-down cell on this level the stored rotation is cleared, so the next
			// level picks its own.
			if (!GameCore.UI.UIMaze_Map.isHaveWayDown) {
				GameCore.UI.UIMaze_Map.wayDownRotation = -1f;
			}
		}

		/// <summary>
		/// trapNum is the trap cell's monstr_id. It is shifted to a 0-based trapType that selects
		/// one of the three trap scenes, for example monstr_id 2 shows objTrapScenes[1]. Resetting
		/// trapWay lets the player choose a way once.
		/// </summary>
		public static void SetTrap(int trapNum)
		{
			trapWay = -1;
			GameCore.UI.UIMaze_Map.currentState = GameCore.UI.UIMaze_Map.SceneType.Trap;
			GameCore.UI.UIMaze_Map.Inst.trapType = trapNum - 1;
			UnityEngine.Debug.Log ("Установлен тип " + GameCore.UI.UIMaze_Map.Inst.trapType);
			for (int i = 0; i < GameCore.UI.UIMaze_Map.Inst.objTrapScenes.Length; i++) {
				GeneralPrefs.SetObjActive (GameCore.UI.UIMaze_Map.Inst.objTrapScenes [i], GameCore.UI.UIMaze_Map.Inst.trapType == i);
			}
		}

		/// <summary>
		/// Incremental update. It expects memoryData to hold the previous snapshot, because it
		/// compares levels and cell passages against it before replacing it.
		/// </summary>
		public static void SetUpdate(GameCore.UI.UIMaze_Map.PanelData data)
		{
			GameCore.UI.UIMaze_Map.CommonSetMethod (data);
			UnityEngine.Debug.Log ("Setupdate");
			GameCore.UI.UIMaze_Map.Inst.Awake ();
			// A level change plays the descent animation, whose flash callback redraws the grid
			// from the newly stored snapshot. Labels are not updated on this branch.
			if (data.level != GameCore.UI.UIMaze_Map.memoryData.level) {
				if (currentState != SceneType.Trap) {
					GameCore.UI.UIMaze_Map.Inst.PlaynextlevelAnim ();
				}
			} else {
				GameCore.UI.UIMaze_Map.Inst.labelKeys.text = data.keyValue.ToString ();
				if (GameCore.UI.UIMaze_Map.currentState == GameCore.UI.UIMaze_Map.SceneType.Map) {
					GameCore.UI.UIMaze_Map.Inst.labelHealth.text = data.heartValue.ToString ();
				}
				GameCore.UI.UIMaze_Map.Inst.labelLevel.text = string.Format (ScriptLocalization.maze_level, data.level.ToString ());
				for (int i = 0; i < 5; i++) {
					for (int j = 0; j < 5; j++) {
						// The break leaves only the inner loop, so at most one changed cell per
						// row gets the smoke effect, and each such row schedules another
						// SetMemoryData call.
						if (data.cells [i, j].dir != GameCore.UI.UIMaze_Map.memoryData.cells [i, j].dir) {
							GameCore.UI.UIMaze_Map.Inst.arrayCells [i, j].transform.Find ("smoke").GetComponent<ParticleSystem> ().Play ();
							// The redraw runs 0.2 s later, after memoryData has been replaced
							// below, so it draws the new passages once the smoke has started.
							GameCore.UI.UIMaze_Map.Inst.Invoke ("SetMemoryData", 0.2f);
							break;
						}
					}
				}
			}
			GameCore.UI.UIMaze_Map.memoryData = data;
		}

		/// <summary>
		/// Plays reward pop-ups on every cell whose item differs from memoryData, then stores the
		/// new snapshot. It needs memoryData to be set beforehand.
		/// </summary>
		public static void SetRewardOpened(GameCore.UI.UIMaze_Map.PanelData data, GameCore.UI.UIMaze_Map.PanelDataReward reward)
		{
			GameCore.UI.UIMaze_Map.CommonSetMethod (data);
			GameCore.UI.UIMaze_Map.Inst.Awake ();

			GameCore.UI.UIMaze_Map.Inst.labelKeys.text = data.keyValue.ToString ();

			// Compared before the label is overwritten, so the health label pulses only when the
			// shown value really changes.
			bool heartChanged = GameCore.UI.UIMaze_Map.Inst.labelHealth.text != data.heartValue.ToString ();

			if (heartChanged) {
				GameCore.UI.UIMaze_Map.Inst.labelHealth.text = data.heartValue.ToString ();
			}
			GameCore.UI.UIMaze_Map.Inst.labelLevel.text = string.Format (ScriptLocalization.maze_level, data.level.ToString ());
			for (int i = 0; i < 5; i++) {
				for (int j = 0; j < 5; j++) {
					if (data.cells [i, j].item != GameCore.UI.UIMaze_Map.memoryData.cells [i, j].item) {
						GameCore.UI.UIMaze_Map.Inst.HideToolTip ();
						// Each reward kind that is present starts 0.5 s after the previous one on
						// the same cell. For example, gold and exp give gold at 0 s, exp at 0.5 s
						// and LevelUp at 1.3 s.
						float curDelay = 0f;
						bool is_sound_play = false;
						// Only the first reward kind present on a cell plays its sound, in the
						// order gold, silver, exp, health, keys, level key.
						if (reward.gold > 0) {
							if (!is_sound_play) {
								GameCore.Common.AudioManager.PlaySound (GameCore.Common.AudioManager.SoundList.Reward);
							}
							is_sound_play = true;
							GameCore.UI.UIMaze_Map.Inst.ShowReward (GameCore.UI.UIMaze_Map.Inst.arrayCells [i, j], reward.gold.ToString (), GameCore.Common.ActionManager.Icons.goldIcon, curDelay);
							curDelay += 0.5f;
						}
						if (reward.silver > 0) {
							if (!is_sound_play) {
								GameCore.Common.AudioManager.PlaySound (GameCore.Common.AudioManager.SoundList.PickupAward);
							}
							is_sound_play = true;
							GameCore.UI.UIMaze_Map.Inst.ShowReward (GameCore.UI.UIMaze_Map.Inst.arrayCells [i, j], reward.silver.ToString (), GameCore.Common.ActionManager.Icons.silverIcon, curDelay);
							curDelay += 0.5f;
						}
						if (reward.exp > 0) {
							if (!is_sound_play) {
								GameCore.Common.AudioManager.PlaySound (GameCore.Common.AudioManager.SoundList.PickupAward);
							}
							is_sound_play = true;
							GameCore.UI.UIMaze_Map.Inst.ShowReward (GameCore.UI.UIMaze_Map.Inst.arrayCells [i, j], reward.exp.ToString (), GameCore.Common.ActionManager.Icons.expIcon, curDelay);
							// LevelUp is called by name 0.8 s after the exp pop-up starts, and it
							// does nothing unless the player actually levelled up.
							GameCore.UI.UIMaze_Map.Inst.Invoke ("LevelUp", 0.8f + curDelay);
							curDelay += 0.5f;
						}
						if (reward.health > 0) {
							if (!is_sound_play) {
								GameCore.Common.AudioManager.PlaySound (GameCore.Common.AudioManager.SoundList.BottleUse);
							}
							is_sound_play = true;
							GameCore.UI.UIMaze_Map.Inst.ShowReward (GameCore.UI.UIMaze_Map.Inst.arrayCells [i, j], reward.health.ToString (), GameCore.Common.ActionManager.Icons.heartIcon, curDelay);
							curDelay += 0.5f;
							if (heartChanged) {
								GeneralPrefs.PlayTweenAnimation (GameCore.UI.UIMaze_Map.Inst.labelHealth.GetComponent<TweenColor> ());
								GeneralPrefs.PlayTweenAnimation (GameCore.UI.UIMaze_Map.Inst.labelHealth.GetComponent<TweenScale> ()); 
							}
						}
						if (reward.keys > 0) {
							if (!is_sound_play) {
								GameCore.Common.AudioManager.PlaySound (GameCore.Common.AudioManager.SoundList.Reward);
							}
							is_sound_play = true;
							GameCore.UI.UIMaze_Map.Inst.ShowReward (GameCore.UI.UIMaze_Map.Inst.arrayCells [i, j], reward.keys.ToString (), GameCore.Common.ActionManager.Icons.keyIcon, curDelay);
							curDelay += 0.5f;
							GeneralPrefs.PlayTweenAnimation (GameCore.UI.UIMaze_Map.Inst.labelKeys.GetComponent<TweenColor> ());
							GeneralPrefs.PlayTweenAnimation (GameCore.UI.UIMaze_Map.Inst.labelKeys.GetComponent<TweenScale> ());
						}
						// A level key marks the door as open in the stored snapshot before the
						// door cell is redrawn, so SetWaySprite shows the open state (arrow shown,
						// closed cover animating away).
						if (reward.isLevelKey) {
							if (!is_sound_play) {
								GameCore.Common.AudioManager.PlaySound (GameCore.Common.AudioManager.SoundList.Reward);
							}
							is_sound_play = true;
							GameCore.UI.UIMaze_Map.Inst.ShowReward (GameCore.UI.UIMaze_Map.Inst.arrayCells [i, j], "1", GameCore.UI.UIMaze_Map.Inst.sprItems [8].sprite2D, curDelay);
							curDelay += 0.5f;
							GameCore.UI.UIMaze_Map.memoryData.isDoorOpen = true;
							// The door cell is addressed [yDoor, xDoor], so yDoor is the row;
							// monster id 0 means no boss icon is drawn.
							GameCore.UI.UIMaze_Map.Inst.SetWaySprite (GameCore.UI.UIMaze_Map.Inst.arrayCells [GameCore.UI.UIMaze_Map.memoryData.yDoor, GameCore.UI.UIMaze_Map.memoryData.xDoor].transform, GameCore.UI.UIMaze_Map.memoryData.cells [GameCore.UI.UIMaze_Map.memoryData.yDoor, GameCore.UI.UIMaze_Map.memoryData.xDoor].dir, GameCore.UI.UIMaze_Map.memoryData.cells [GameCore.UI.UIMaze_Map.memoryData.yDoor, GameCore.UI.UIMaze_Map.memoryData.xDoor].item, 0);
							GameCore.UI.UIMaze_Map.Inst.arrayCells [i, j].transform.Find ("item").GetComponent<UI2DSprite> ().sprite2D = null;
							GameCore.Tools.Log.WriteToScreen ("sprItem.sprite2D = NULL");
						}
					}
				}
			}

			// Replaced only after the comparisons above, which needed the old items.
			GameCore.UI.UIMaze_Map.memoryData = data;
			GameCore.Tools.Log.WriteToScreen ("memoryData SetRewardOpened saved");
		}

		/// <summary>
		/// Redraws the whole grid from memoryData without touching the key or health labels. It is
		/// called by name through Invoke from SetUpdate and from the flash callback in
		/// PlaynextlevelAnim.
		/// </summary>
		public void SetMemoryData()
		{
			// Calls OnEnable directly to hide the tooltip, reset the scene tweens and possibly
			// replay the enter zoom.
			this.OnEnable ();
			if (GameCore.UI.UIMaze_Map.memoryData != null) {
				GameCore.UI.UIMaze_Map.CommonSetMethod (GameCore.UI.UIMaze_Map.memoryData);
				GameCore.UI.UIMaze_Map.Inst.labelLevel.text = string.Format (ScriptLocalization.maze_level, GameCore.UI.UIMaze_Map.memoryData.level.ToString ());
				for (int i = 0; i < 5; i++) {
					for (int j = 0; j < 5; j++) {
						if (GameCore.UI.UIMaze_Map.memoryData.cells [i, j].isCanVisit || GameCore.UI.UIMaze_Map.memoryData.cells [i, j].isBossVisit) {
							GameCore.UI.UIMaze_Map.Inst.SetNoWaySprite (GameCore.UI.UIMaze_Map.Inst.arrayCells [i, j].transform, true);
						} else {
							GameCore.UI.UIMaze_Map.Inst.SetWaySprite (GameCore.UI.UIMaze_Map.Inst.arrayCells [i, j].transform, GameCore.UI.UIMaze_Map.memoryData.cells [i, j].dir, GameCore.UI.UIMaze_Map.memoryData.cells [i, j].item, GameCore.UI.UIMaze_Map.memoryData.cells [i, j].monstr_id);
						}						
						GameCore.UI.UIMaze_Map.Inst.UpdateCloseTunnelWays (GameCore.UI.UIMaze_Map.memoryData.cells [i, j], i, j);
					}
				}
			}
		}

		/// <summary>
		/// Updates the ariadna key and price labels, and skips them when both values are zero or
		/// less, so the old text stays. A null snapshot is ignored.
		/// </summary>
		public static void CommonSetMethod(GameCore.UI.UIMaze_Map.PanelData data)
		{
			if (data == null) {
				return;
			}
			if (data.ariadnaPrice > 0 || data.ariadnaKeys > 0) {
				GameCore.UI.UIMaze_Map.Inst.ariadnaLabelKeys.text = data.ariadnaKeys.ToString ();
				GameCore.UI.UIMaze_Map.Inst.ariadnaLabelPrice.text = data.ariadnaPrice.ToString ();
			}
			return;
		}

		/// <summary>
		/// Refreshes the gold label on every call. The grid is built only on the first call, since
		/// the public Set methods call Awake directly as well as Unity.
		/// </summary>
		private void Awake()
		{
			this.labelGold.text = GameCore.Tools.StringTools.CookNumStringShortNew (GameCore.Data.Player.gold);
			if (this.isAwaked) {
				return;
			}
			this.isAwaked = true;
			UI2DSprite cellFloor = this.objCell.transform.Find ("floor").GetComponent<UI2DSprite> ();
			int cellX = 0;
			int cellY = 0;
			// Walks row by row, with cellX as the column wrapping to 0 and cellY as the row,
			// creating 25 clones of the template under the template's parent.
			while (cellX < 5 && cellY < 5) {
				GameObject cellObj = NGUITools.AddChild (this.objCell.transform.parent.gameObject, this.objCell);
				this.arrayCells [cellY, cellX] = cellObj;
				cellObj.name = "Cell_Line" + (cellY + 1) + "_" + (cellX + 1);
				// The center cell (2,2) sits at the origin. With a 100×100 floor, row 0 column 0
				// is placed at (-200, 200) and row 4 column 4 at (200, -200).
				this.arrayCells [cellY, cellX].transform.localPosition = Vector3.right * (((float)cellX - 2) * cellFloor.width) + Vector3.up * ((2 - cellY) * cellFloor.height);
				// Copies taken per pass so each click delegate keeps its own column and row rather
				// than the loop variables' last values.
				int iCope = cellX;
				int jCope = cellY;
				EventDelegate.Add (cellObj.transform.Find ("floor").GetComponent<FENNOVO_Button> ().onClick, delegate {
					// OnCellPress receives the column first and the row second; its parameters are
					// named y and x in that order.
					this.OnCellPress (iCope, jCope);
				});
				cellX++;
				if (cellX >= 5) {
					cellX = 0;
					cellY++;
				}
			}
			// The template is hidden once its clones exist, so only the 25 grid cells are visible.
			GeneralPrefs.SetObjActive (this.objCell, false);
			this.HideToolTip ();
		}

		/// <summary>
		/// Zooms the map from a quarter size to full and fades the resources bar in over 1 s after
		/// a 0.35 s delay. OnEnable uses it when the screen is entered behind a dark flash.
		/// </summary>
		private void PlayTweenEnter()
		{
			this.tweenSceneScale.from = Vector3.one * 0.25f;
			this.tweenSceneScale.to = Vector3.one * 1f;
			this.tweenSceneScale.delay = 0.35f;
			this.tweenSceneScale.duration = 1f;
			this.tweenSceneScale.animationCurve = this.curveEnter;
			this.tweenResurses.from = 0f;
			this.tweenResurses.to = 1f;
			this.tweenResurses.delay = 0.35f;
			this.tweenResurses.duration = 1f;
			this.tweenResurses.animationCurve = this.curveEnter;
			GeneralPrefs.PlayTweenAnimations (
				this.tweenSceneScale,
				this.tweenResurses);	
		}

		/// <summary>
		/// x is the row and y the column of the pressed cell. The neighbours are searched left,
		/// right, above and below, and the first one whose side facing this cell is passable and
		/// that holds a monster gives the icon shown.
		/// </summary>
		public void ShowToolTipMonstr(int x, int y)
		{
			GeneralPrefs.SetObjActive (this.objToolTip, true);
			GeneralPrefs.SetObjActive (this.objToolTip_Monstr, true);
			int monstr_id = 0;
			if (monstr_id == 0) {
				monstr_id = this.GetMonstrId (y - 1, x, 1, 0);
			}
			if (monstr_id == 0) {
				monstr_id = this.GetMonstrId (y + 1, x, -1, 0);
			}
			if (monstr_id == 0) {
				monstr_id = this.GetMonstrId (y, x - 1, 0, 1);
			}
			if (monstr_id == 0) {
				monstr_id = this.GetMonstrId (y, x + 1, 0, -1);
			}
			this.objToolTip_Monstr.transform.Find ("Ico").GetComponent<UI2DSprite> ().sprite2D = this.sprTraps [monstr_id - 1].sprite2D;
			GeneralPrefs.SetObjActive (this.objToolTip_GirlKeys, false);
			GeneralPrefs.PlayTweenAnimations (
				this.objToolTip.GetComponent<TweenAlpha> ());
		}

		/// <summary>
		/// Here x is a column and y a row. The sign of div_y is flipped before checkWayByDir, so a
		/// call from ShowToolTipMonstr tests the neighbour's side that faces the pressed cell, and
		/// 0 is returned when it is off the grid, closed on that side or has no monster.
		/// </summary>
		private int GetMonstrId(int x, int y, int div_x, int div_y)
		{
			int result = 0;
			if (this.isValidCoordinate (x, y) && this.checkWayByDir (GameCore.UI.UIMaze_Map.memoryData.cells [y, x].dir, div_x, -div_y) && GameCore.UI.UIMaze_Map.memoryData.cells [y, x].monstr_id > 0) {
				result = GameCore.UI.UIMaze_Map.memoryData.cells [y, x].monstr_id;
			}
			return result;
		}

		/// <summary>
		/// Shows the gold resource instead of the info button while this tooltip is open;
		/// HideToolTip swaps them back.
		/// </summary>
		public void ShowToolTipGirlKeys()
		{
			this.ShowGoldRes (true);
			GeneralPrefs.SetObjActive (this.objToolTip, true);
			GeneralPrefs.SetObjActive (this.objToolTip_Monstr, false);
			GeneralPrefs.SetObjActive (this.objToolTip_GirlKeys, true);
			GeneralPrefs.PlayTweenAnimations (
				this.objToolTip.GetComponent<TweenAlpha> ());
		}

		public void HideToolTip()
		{	
			this.ShowGoldRes (false);
			GeneralPrefs.SetObjActive (this.objToolTip, false);
		}

		/// <summary>
		/// Spawns a reward pop-up under the given cell, invisible until its alpha, position and
		/// scale tweens start after the delay, and clears the cell's item sprite.
		/// </summary>
		public void ShowReward(GameObject par, string text, UnityEngine.Sprite spr, float delay)
		{
			GameObject obj = NGUITools.AddChild (par, this.prefabReward);
			obj.GetComponent<UIWidget> ().alpha = 0f;
			obj.GetComponent<TweenAlpha> ().delay = delay;
			obj.GetComponent<TweenPosition> ().delay = delay;
			obj.GetComponent<TweenScale> ().delay = delay;
			obj.transform.Find ("ico").GetComponent<UI2DSprite> ().sprite2D = spr;
			obj.transform.Find ("label").GetComponent<UILabel> ().text = text;
			GeneralPrefs.SetObjActive (obj, true);
			par.transform.Find ("item").GetComponent<UI2DSprite> ().sprite2D = null;
		}

		/// <summary>
		/// Spawns the success pop-up on the trap cell, addressed [trapX, trapY], which matches
		/// [row, column] as OnCellPress stores them.
		/// </summary>
		public void ShowTrapSuccess(float delay)
		{
			GameObject refer = NGUITools.AddChild (GameCore.UI.UIMaze_Map.Inst.arrayCells [GameCore.UI.UIMaze_Map.Inst.trapX, GameCore.UI.UIMaze_Map.Inst.trapY], this.prefabRewardTrapSuccess);
			refer.transform.localPosition = Vector3.zero;
			refer.GetComponent<UIWidget> ().alpha = 0f;
			refer.GetComponent<TweenAlpha> ().delay = delay;
			refer.GetComponent<TweenPosition> ().delay = delay;
			refer.GetComponent<TweenScale> ().delay = delay;
			GeneralPrefs.SetObjActive (refer, true);
		}

		/// <summary>
		/// Used for cells the player can move to or fight toward. The floor gets the openable
		/// sprite, or none when isCanOpen is false, and the item, arrow and closed cover are
		/// cleared.
		/// </summary>
		public void SetNoWaySprite(Transform objCellItem, bool isCanOpen)
		{
			UI2DSprite sprFloor = objCellItem.transform.Find ("floor").GetComponent<UI2DSprite> ();
			sprFloor.sprite2D = (isCanOpen ? GameCore.UI.UIMaze_Map.Inst.sprMap [5].sprite2D : null);
			sprFloor.transform.localEulerAngles = Vector3.zero;
			UI2DSprite sprItem = objCellItem.Find ("item").GetComponent<UI2DSprite> ();
			sprItem.sprite2D = null;
			GeneralPrefs.SetObjActive (sprItem.transform.Find ("arrow_anchor"), false);
			GeneralPrefs.SetObjActive (sprItem.transform.Find ("CloseCell"), false);
		}

		/// <summary>
		/// Draws one cell. way is the four-digit passage code, itemId picks the item sprite, and
		/// monstr_id selects the boss icon for item 1 or the trap sprite for item 8.
		/// </summary>
		public void SetWaySprite(Transform objCellItem, int way, int itemId, int monstr_id)
		{
			UI2DSprite sprFloor = objCellItem.transform.Find ("floor").GetComponent<UI2DSprite> ();
			// The floor sprite depends on which digits are 1. sprMap[3] is used when exactly one
			// digit is 1, sprMap[1] for 11 and 1100, sprMap[2] for the other two-digit pairs,
			// sprMap[0] when three digits are 1, sprMap[4] for 0 and no sprite for 1111. The
			// rotation orients it.
			switch (way) {
			case 0:
				sprFloor.sprite2D = GameCore.UI.UIMaze_Map.Inst.sprMap [4].sprite2D;
				sprFloor.transform.localEulerAngles = Vector3.zero;
				break;
			case 1:
				sprFloor.sprite2D = GameCore.UI.UIMaze_Map.Inst.sprMap [3].sprite2D;
				sprFloor.transform.localEulerAngles = Vector3.forward * 90f;
				break;
			case 10:
				sprFloor.sprite2D = GameCore.UI.UIMaze_Map.Inst.sprMap [3].sprite2D;
				sprFloor.transform.localEulerAngles = -Vector3.forward * 90f;
				break;
			case 11:
				sprFloor.sprite2D = GameCore.UI.UIMaze_Map.Inst.sprMap [1].sprite2D;
				sprFloor.transform.localEulerAngles = Vector3.zero;
				break;
			case 100:
				sprFloor.sprite2D = GameCore.UI.UIMaze_Map.Inst.sprMap [3].sprite2D;
				sprFloor.transform.localEulerAngles = Vector3.zero;
				break;
			case 101:
				sprFloor.sprite2D = GameCore.UI.UIMaze_Map.Inst.sprMap [2].sprite2D;
				sprFloor.transform.localEulerAngles = Vector3.forward * 90f;
				break;
			case 110:
				sprFloor.sprite2D = GameCore.UI.UIMaze_Map.Inst.sprMap [2].sprite2D;
				sprFloor.transform.localEulerAngles = Vector3.zero;
				break;
			case 111:
				sprFloor.sprite2D = GameCore.UI.UIMaze_Map.Inst.sprMap [0].sprite2D;
				sprFloor.transform.localEulerAngles = Vector3.zero;
				break;
			case 1000:
				sprFloor.sprite2D = GameCore.UI.UIMaze_Map.Inst.sprMap [3].sprite2D;
				sprFloor.transform.localEulerAngles = Vector3.forward * 180f;
				break;
			case 1001:
				sprFloor.sprite2D = GameCore.UI.UIMaze_Map.Inst.sprMap [2].sprite2D;
				sprFloor.transform.localEulerAngles = Vector3.forward * 180f;
				break;
			case 1010:
				sprFloor.sprite2D = GameCore.UI.UIMaze_Map.Inst.sprMap [2].sprite2D;
				sprFloor.transform.localEulerAngles = -Vector3.forward * 90f;
				break;
			case 1011:
				sprFloor.sprite2D = GameCore.UI.UIMaze_Map.Inst.sprMap [0].sprite2D;
				sprFloor.transform.localEulerAngles = Vector3.forward * 180f;
				break;
			case 1100:
				sprFloor.sprite2D = GameCore.UI.UIMaze_Map.Inst.sprMap [1].sprite2D;
				sprFloor.transform.localEulerAngles = Vector3.forward * 90f;
				break;
			case 1101:
				sprFloor.sprite2D = GameCore.UI.UIMaze_Map.Inst.sprMap [0].sprite2D;
				sprFloor.transform.localEulerAngles = Vector3.forward * 90f;
				break;
			case 1110:
				sprFloor.sprite2D = GameCore.UI.UIMaze_Map.Inst.sprMap [0].sprite2D;
				sprFloor.transform.localEulerAngles = -Vector3.forward * 90f;
				break;
			case 1111:
				sprFloor.sprite2D = null;
				sprFloor.transform.localEulerAngles = Vector3.zero;
				break;
			// Any other code logs an error and leaves the floor sprite and rotation as they were.
			default:
				Debug.LogError ("WRONG WAY");
				break;
			}
			UI2DSprite sprItem = objCellItem.Find ("item").GetComponent<UI2DSprite> ();
			UI2DSprite sprBoss = sprItem.transform.Find ("boss").GetComponent<UI2DSprite> ();
			// The boss sub-sprite is shown only for item 1 and cleared for every other item, so a
			// redraw removes a defeated boss icon.
			sprBoss.sprite2D = itemId == 1 ? IconCollection.GetBossIcon (monstr_id) : null;
			bool isAvtive = true;
			sprItem.transform.localEulerAngles = Vector3.forward * 0f;
			switch (itemId) {
			case 1:
				sprItem.sprite2D = GameCore.UI.UIMaze_Map.Inst.sprItems [4].sprite2D;
				break;
			case 2:
				sprItem.sprite2D = GameCore.UI.UIMaze_Map.Inst.sprItems [3].sprite2D;
				break;
			case 3:
				sprItem.sprite2D = GameCore.UI.UIMaze_Map.Inst.sprItems [2].sprite2D;
				break;
			case 4:
				sprItem.sprite2D = GameCore.UI.UIMaze_Map.Inst.sprItems [5].sprite2D;
				break;
			case 5:
				sprItem.sprite2D = GameCore.UI.UIMaze_Map.Inst.sprItems [6].sprite2D;
				break;
			case 6:
				sprItem.sprite2D = GameCore.UI.UIMaze_Map.Inst.sprItems [7].sprite2D;
				break;
			case 7:
				sprItem.sprite2D = GameCore.UI.UIMaze_Map.Inst.sprItems [1].sprite2D;
				// First guess at the way-down cell's rotation from the passage digits. For example
				// way 1010 ends in 0 and gives 180°. WayDownRotation may then replace it.
				if (way % 10 == 0) {
					Debug.Log ("WAY 1");
					sprItem.transform.localEulerAngles = Vector3.forward * 180f;
				} else if (way % 100 == 1) {
					Debug.Log ("WAY 2");
					sprItem.transform.localEulerAngles = Vector3.forward * 0f;
				} else if (way % 1000 == 11) {
					Debug.Log ("WAY 3");
					sprItem.transform.localEulerAngles = Vector3.forward * 90f;
				} else {
					Debug.Log ("WAY 4");
					sprItem.transform.localEulerAngles = Vector3.forward * 270f;
				}
				Debug.Log ("Определение поворота лестницы");
				this.WayDownRotation (sprItem.transform);
				break;
			case 8:
				sprItem.sprite2D = GameCore.UI.UIMaze_Map.Inst.sprTraps [monstr_id - 1].sprite2D;
				break;
			case 9:
				sprItem.sprite2D = GameCore.UI.UIMaze_Map.Inst.sprItems [9].sprite2D;
				break;
			case 10:
				GameCore.Tools.Log.WriteToScreen ("sprItem.sprite2D = KEY");
				sprItem.sprite2D = GameCore.UI.UIMaze_Map.Inst.sprItems [8].sprite2D;
				break;
			case 99:
				sprItem.sprite2D = null;
				isAvtive = false;
				break;
			default:
				sprItem.sprite2D = null;
				isAvtive = false;
				break;
			}
			GeneralPrefs.SetObjActive (sprItem.gameObject, isAvtive);
			// For the way-down cell, the arrow shows only when the door is open. The closed cover
			// is switched on while the door is shut, or, if it is already visible and the door has
			// opened, animated away.
			if (itemId == 7) {
				GeneralPrefs.SetObjActive (sprItem.transform.Find ("arrow_anchor"), GameCore.UI.UIMaze_Map.memoryData.isDoorOpen);
				GameObject closeCell = sprItem.transform.Find ("CloseCell").gameObject;
				if (!closeCell.activeSelf) {
					GeneralPrefs.SetObjActive (closeCell, !GameCore.UI.UIMaze_Map.memoryData.isDoorOpen);
				} else if (GameCore.UI.UIMaze_Map.memoryData.isDoorOpen) {
					closeCell.GetComponent<FENNOVO_SpriteTweener> ().PlayForward ();
				}
			} else {
				// Other items hide both the arrow and the cover and reset the cover's tweener, so
				// a reused cell does not keep the door state.
				GeneralPrefs.SetObjActive (sprItem.transform.Find ("arrow_anchor"), false);
				GeneralPrefs.SetObjActive (sprItem.transform.Find ("CloseCell"), false);
				sprItem.transform.Find ("CloseCell").GetComponent<FENNOVO_SpriteTweener> ().SetValue (0f);
			}
		}

		/// <summary>
		/// Marks that a way-down cell exists and applies one stored rotation per player to it. When
		/// none is stored, it derives the rotation from the corner that holds item 7.
		/// </summary>
		private void WayDownRotation(Transform tr)
		{
			GameCore.UI.UIMaze_Map.isHaveWayDown = true;
			float value = GameCore.UI.UIMaze_Map.wayDownRotation;
			if (value < 0f) {
				if (GameCore.UI.UIMaze_Map.memoryData.cells [0, 0].item == 7) {
					// Hundreds digit 0 means the corner's lower side is passable, and the cell
					// below must not be fully closed, giving 90°. Otherwise 180° is used for this
					// corner.
					if (GameCore.UI.UIMaze_Map.memoryData.cells [0, 0].dir / 100 % 10 == 0 && GameCore.UI.UIMaze_Map.memoryData.cells [1, 0].dir != 1111) {
						value = 90f;
					} else {
						value = 180f;
					}
				} else if (GameCore.UI.UIMaze_Map.memoryData.cells [0, 4].item == 7) {
					if (GameCore.UI.UIMaze_Map.memoryData.cells [0, 4].dir / 100 % 10 == 0 && GameCore.UI.UIMaze_Map.memoryData.cells [1, 4].dir != 1111) {
						value = 90f;
					} else {
						value = 0f;
					}
				} else if (GameCore.UI.UIMaze_Map.memoryData.cells [4, 0].item == 7) {
					if (GameCore.UI.UIMaze_Map.memoryData.cells [4, 0].dir / 1000 == 0 && GameCore.UI.UIMaze_Map.memoryData.cells [3, 0].dir != 1111) {
						value = 270f;
					} else {
						value = 180f;
					}
				} else if (GameCore.UI.UIMaze_Map.memoryData.cells [4, 4].item == 7) {
					if (GameCore.UI.UIMaze_Map.memoryData.cells [4, 4].dir / 1000 == 0 && GameCore.UI.UIMaze_Map.memoryData.cells [3, 4].dir != 1111) {
						value = 270f;
					} else {
						value = 0f;
					}
				} else {
					// Without item 7 in a corner, nothing is stored and the rotation chosen in
					// SetWaySprite stays.
					return;
				}
				// Saved so later redraws of this level reuse the same rotation instead of
				// recomputing it.
				GameCore.UI.UIMaze_Map.wayDownRotation = value;
			}
			tr.localEulerAngles = Vector3.forward * value;
		}		

		/// <summary>
		/// Descent animation toward the way-down cell chosen in OnCellPress. The grid zooms to 4×
		/// while moving to center that cell, the resources fade out, and a black flash covers the
		/// switch.
		/// </summary>
		public void PlaynextlevelAnim()
		{
			UnityEngine.Debug.Log ("MAZE PlaynextlevelAnim");

			GameObject objCellSelect = this.arrayCells [this.nextLevel_i, this.nextLevel_j];
			this.tweenSceneScale.from = Vector3.one * 1f;
			this.tweenSceneScale.to = Vector3.one * 4f;
			this.tweenSceneScale.delay = 0f;
			this.tweenSceneScale.duration = 1f;
			this.tweenSceneScale.animationCurve = this.curveDown;
			this.tweenScenePos.from = Vector3.zero;
			// Moving by -3.5 times the cell's offset during the 1→4 zoom keeps the chosen cell
			// near the center of the view.
			this.tweenScenePos.to = -objCellSelect.transform.localPosition * 3.5f;
			this.tweenScenePos.delay = 0f;
			this.tweenScenePos.duration = 1f;
			this.tweenScenePos.animationCurve = this.curveDown;
			this.tweenResurses.from = 1f;
			this.tweenResurses.to = 0f;
			this.tweenResurses.delay = 0f;
			this.tweenResurses.duration = 1f;
			this.tweenResurses.animationCurve = this.curveDown;
			GeneralPrefs.PlayTweenAnimations (
				this.tweenSceneScale,
				this.tweenResurses,
				this.tweenScenePos);
			// When the flash fully covers the screen, the stored rotation is cleared for the new
			// level, the grid is redrawn from memoryData (already the new level's data from
			// SetUpdate) and the flash is reversed.
			EventDelegate.Add (ActionManager.Instance.State.Flash.onEnd, delegate{
				GameCore.UI.UIMaze_Map.wayDownRotation = -1;
				this.SetMemoryData ();
				ActionManager.Instance.State.Flash.PlayReverse ("PlayReverse 8");
			});

			ActionManager.Instance.State.Flash.PlayForward (
				GameState.MazeMap,
				false, 0.1f,
				Color.black);

			GameObject obj = objCellSelect.transform.Find ("flash").gameObject;
			GeneralPrefs.PlayTweenAnimations (
				obj.GetComponent<TweenScale> (),
				obj.GetComponent<TweenAlpha> ());
			obj.SetActive (true);
		}

		/// <summary>
		/// Called by name from SetRewardOpened. When the player levelled up, the level-up reward is
		/// shown, with its completion list cleared first so only AfterLevelUp runs when it
		/// finishes.
		/// </summary>
		private void LevelUp()
		{
			if (Player.is_level_up) {
				UIReward_v4.onLevelUpComplit.Clear ();
				EventDelegate.Add (UIReward_v4.onLevelUpComplit, delegate {
					this.AfterLevelUp ();
				});
				UIReward_v4.inst.SetLevelUpReward ();
			}
		}

		/// <summary>
		/// Closes the level-up reward state and sets the game state back to the maze map.
		/// </summary>
		private void AfterLevelUp()
		{
			AudioManager.PlaySound (AudioManager.SoundList.Reward);
			UIReward_v4.isReadyToClose = true;
			UIReward_v4.isRewardActive = false;
			ActionManager.Instance.State.state = GameState.MazeMap;
		}

		/// <summary>
		/// Checks that the player can pay 50 of the first currency first; the request is queued
		/// under the "maze_action" key, which other handlers check for a pending maze action.
		/// </summary>
		public void OnBuyKeys()
		{
			if (!PaymentVerificator.CanPay (50, 0, 0)) {
				return;
			}
			AudioManager.PlaySound (AudioManager.SoundList.MenuClick);
			ActionManager.RequestAdd (delegate {
				ActionManager.Request<MazeRequest> ().SendBuyKeys ();
			}, "maze_action");
		}

		/// <summary>
		/// Admin helpers that send requests only outside release builds.
		/// </summary>
		public void OnAdminAddKeys()
		{
			UnityEngine.Debug.Log ("OnAdminAddKeys");
			if (!GameCore.Data.AppplicationData.isReleaseVersion ()) {
				UnityEngine.Debug.Log ("OnAdminAddKeys true");
				ActionManager.RequestAdd (delegate {
					ActionManager.Request<MazeRequest> ().SendAdminAddkeys (25);
				});
			}
		}

		public void OnAdminWin()
		{
			UnityEngine.Debug.Log ("OnAdminWin");
			if (!GameCore.Data.AppplicationData.isReleaseVersion ()) {
				UnityEngine.Debug.Log ("OnAdminWin true");
				ActionManager.RequestAdd (delegate {
					ActionManager.Request<MazeRequest> ().SendAdminWin ();
				});
			}
		}

		public void OnInfo()
		{
			AudioManager.PlaySound (AudioManager.SoundList.MenuClick);
			ActionManager.RequestClass_add (ActionManager.RequestTypes.PanelInfoText, "maze", new int[0]);
		}

		/// <summary>
		/// i is the row and j the column. Cells that cannot be visited or fought toward hide every
		/// floor child; the others show a tunnel toward each neighbour whose facing side is
		/// passable.
		/// </summary>
		public void UpdateCloseTunnelWays(PanelDataCell cell, int i, int j)
		{
			Transform transform = this.arrayCells [i, j].transform.Find ("floor");
			if (!cell.isCanVisit && !cell.isBossVisit) {
				foreach (Transform transform2 in transform) {
					GeneralPrefs.SetObjActive (transform2.gameObject, false);
				}
			} else {
				// isFreeWay takes column then row, and a positive y step means up, the neighbour
				// in the row above.
				GeneralPrefs.SetObjActive (transform.Find ("tunel_u"), this.isFreeWay (j, i, 0, 1));
				GeneralPrefs.SetObjActive (transform.Find ("tunel_d"), this.isFreeWay (j, i, 0, -1));
				GeneralPrefs.SetObjActive (transform.Find ("tunel_l"), this.isFreeWay (j, i, -1, 0));
				GeneralPrefs.SetObjActive (transform.Find ("tunel_r"), this.isFreeWay (j, i, 1, 0));
			}
		}

		/// <summary>
		/// Tells whether the neighbour one step away in the given direction is passable on the side
		/// facing this cell. Exactly one of div_x and div_y must be ±1, and false is returned on
		/// bad input, missing data or a step off the grid.
		/// </summary>
		private bool isFreeWay(int x, int y, int div_x, int div_y)
		{
			// Flipped so a positive input step means up, toward a lower row index.
			div_y *= -1;
			if (div_x != 0 && div_y != 0) {
				Debug.LogError ("Некорректные данные для метода isFreeWay");
				return false;
			}
			if (Mathf.Abs (div_x + div_y) > 1) {
				Debug.LogError ("Некорректные данные для метода isFreeWay");
				return false;
			}
			if (div_x + div_y == 0) {
				Debug.LogError ("Некорректные данные для метода isFreeWay");
				return false;
			}
			if (GameCore.UI.UIMaze_Map.memoryData == null) {
				Debug.LogError ("Некорректные данные для метода isFreeWay memoryData == null");
				return false;
			}
			int newX = x + div_x;
			int newY = y + div_y;
			// The neighbour's opposite side is tested, for example a step right checks the right
			// neighbour with x -1, which reads its tens digit.
			if (this.isValidCoordinate (newX, newY)) {
				if (div_x != 0) {
					if (div_x > 0) {
						return this.checkWayByDir (GameCore.UI.UIMaze_Map.memoryData.cells [newY, newX].dir, -1, 0);
					}
					return this.checkWayByDir (GameCore.UI.UIMaze_Map.memoryData.cells [newY, newX].dir, 1, 0);
				} else {
					if (div_y < 0) {
						return this.checkWayByDir (GameCore.UI.UIMaze_Map.memoryData.cells [newY, newX].dir, 0, -1);
					}
					return this.checkWayByDir (GameCore.UI.UIMaze_Map.memoryData.cells [newY, newX].dir, 0, 1);
				}
			}
			return false;
		}

		/// <summary>
		/// Bounds test for the 5×5 grid, used for both column-first and row-first calls.
		/// </summary>
		private bool isValidCoordinate(int x, int y)
		{
			return x >= 0 && x < 5 && y >= 0 && y < 5;
		}

		/// <summary>
		/// Reads one decimal digit of a passage code, with 0 meaning passable: x&gt;0 reads the
		/// ones digit, x&lt;0 the tens, y&lt;0 the hundreds and y&gt;0 the thousands. For example,
		/// 1010 gives true for x 1, false for x -1, true for y -1 and false for y 1.
		/// </summary>
		private bool checkWayByDir(int dir, int x, int y)
		{
			// 0 is passable on every side and 1111 on none, so both return before any digit is
			// read.
			if (dir == 0) {
				return true;
			}
			if (dir == 1111) {
				return false;
			}
			int u = dir % 10;
			dir /= 10;
			if (x > 0) {
				return u == 0;
			}
			int r = dir % 10;
			dir /= 10;
			if (x < 0) {
				return r == 0;
			}
			int d = dir % 10;
			dir /= 10;
			if (y < 0) {
				return d == 0;
			}
			// With x and y both 0, this returns false.
			return y > 0 && dir == 0;
		}

		/// <summary>
		/// Swaps between the gold resource and the info button in the same place.
		/// </summary>
		private void ShowGoldRes(bool isShow)
		{
			GeneralPrefs.SetObjActive (this.labelGold.transform.parent, isShow);
			GeneralPrefs.SetObjActive (this.objInfoButton, !isShow);
		}

		/// <summary>
		/// y is the column and x the row, so cells[x, y] is cells[row, column], and those are the
		/// coordinates sent with each request.
		/// </summary>
		private void OnCellPress(int y, int x)
		{
			// Visitable cells send a move request regardless of item, before the item switch is
			// reached.
			if (GameCore.UI.UIMaze_Map.memoryData.cells [x, y].isCanVisit) {
				AudioManager.PlaySound (AudioManager.SoundList.ActionClick);
				ActionManager.RequestAdd (delegate {
					ActionManager.Request<MazeRequest> ().SendMove (x, y);
				});
			} else if (GameCore.UI.UIMaze_Map.memoryData.cells [x, y].isBossVisit) {
				AudioManager.PlaySound (AudioManager.SoundList.ActionClick);
				// The monster tooltip is skipped while a "maze_action" request is still queued.
				if (!ActionManager.CheckRequestKeyInList ("maze_action")) {
					this.ShowToolTipMonstr (x, y);
				}
			} else {
				switch (GameCore.UI.UIMaze_Map.memoryData.cells [x, y].item) {
				case 1:
					// The cell is recorded on MazeRequest before a battle is queued.
					MazeRequest.cell_i = x;
					MazeRequest.cell_j = y;
					AudioManager.PlaySound (AudioManager.SoundList.ActionClick);
					ActionManager.RequestAdd (delegate {
						ActionManager.Request<MazeRequest> ().SendBattle (x, y);
					}, "maze_action");
					break;
				case 3:
					// A health item is opened only when health is not at maximum; otherwise a
					// tooltip explains why nothing happens.
					if (!GameCore.UI.UIMaze_Map.memoryData.isHeartValueMax) {
						AudioManager.PlaySound (AudioManager.SoundList.ActionClick);
						ActionManager.RequestAdd (delegate {
							ActionManager.Request<MazeRequest> ().SendOpen (x, y);
						});
					} else {
						AudioManager.PlaySound (AudioManager.SoundList.ActionClick);
						UITooltip.Show (ScriptLocalization.tooltip_maze_noNeedHealth);
					}
					break;
				case 2:
					AudioManager.PlaySound (AudioManager.SoundList.ActionClick);
					ActionManager.RequestAdd (delegate {
						ActionManager.Request<MazeRequest> ().SendOpenChest (x, y);
					});
					break;
				case 4:
				case 5:
					AudioManager.PlaySound (AudioManager.SoundList.ActionClick);
					ActionManager.RequestAdd (delegate {
						ActionManager.Request<MazeRequest> ().SendOpen (x, y);
					});
					break;
				case 6:
					MazeRequest.cell_i = x;
					MazeRequest.cell_j = y;
					AudioManager.PlaySound (AudioManager.SoundList.ActionClick);
					if (!ActionManager.CheckRequestKeyInList ("maze_action")) {
						this.ShowToolTipGirlKeys ();
					}
					break;
				case 7:
					// The way down works only once the door is open. The cell is kept for
					// PlaynextlevelAnim, which runs when SetUpdate sees the level change.
					if (GameCore.UI.UIMaze_Map.memoryData.isDoorOpen) {
						this.nextLevel_i = x;
						this.nextLevel_j = y;
						AudioManager.PlaySound (AudioManager.SoundList.ActionClick);
						ActionManager.RequestAdd (delegate {
							ActionManager.Request<MazeRequest> ().SendNextLevel (x, y);
						}, "maze_action");
					} else {
						UITooltip.Show (ScriptLocalization.tooltip_maze_lockedDown);
					}
					break;
				
				case 8:
					AudioManager.PlaySound (AudioManager.SoundList.ActionClick);
					// The trap cell is kept for the trap request, ShowTrapSuccess and
					// ClearTrapFromMap, and the cell's monster id picks the trap scene.
					this.trapX = x;
					this.trapY = y;
					GameCore.UI.UIMaze_Map.SetTrap (GameCore.UI.UIMaze_Map.memoryData.cells [x, y].monstr_id);
					break;
				case 9:
					AudioManager.PlaySound (AudioManager.SoundList.ActionClick);
					ActionManager.RequestAdd (delegate {
						ActionManager.Request<MazeRequest> ().SendOpen (x, y);
					});
					break;
				case 10:
					AudioManager.PlaySound (AudioManager.SoundList.ActionClick);
					ActionManager.RequestAdd (delegate {
						ActionManager.Request<MazeRequest> ().SendOpen (x, y);
					});
					break;
				}
			}
		}

		/// <summary>
		/// Returns the map tweens to their start values, at normal scale and full resource opacity,
		/// and hides the flash effect on every child of the grid's parent.
		/// </summary>
		private void SetNull()
		{
			this.ShowGoldRes (false);
			this.tweenSceneScale.from = Vector3.one * 1f;
			this.tweenResurses.from = 1f;
			GeneralPrefs.SetTweensToNull (
				true, 
				this.tweenSceneScale,
				this.tweenResurses,
				this.tweenScenePos);
			foreach (Transform transform in this.objCell.transform.parent) {
				GeneralPrefs.SetObjActive (transform.Find ("flash").gameObject, false);
			}
		}

		/// <summary>
		/// Leaving the screen drops any pending reward and stops the health and key label pulses.
		/// </summary>
		private void OnDisable()
		{
			this.HideToolTip ();
			this.SetNull ();
			GameCore.UI.UIMaze_Map.mazeReward = null;
			GeneralPrefs.SetTweensToNull (
				Inst.labelHealth.GetComponent<TweenColor> () != null,
				Inst.labelHealth.GetComponent<TweenScale> ());
			GeneralPrefs.SetTweensToNull (
				Inst.labelKeys.GetComponent<TweenColor> () != null,
				Inst.labelKeys.GetComponent<TweenScale> ());
		}

		/// <summary>
		/// The enter zoom plays only when the screen flash is dark, that is when the screen is
		/// revealed from behind it.
		/// </summary>
		private void OnEnable()
		{
			this.HideToolTip ();
			this.SetNull ();
			if (ActionManager.Instance.State.Flash.isDark_sv) {
				this.PlayTweenEnter ();
			}
		}

		/// <summary>
		/// Clears the tutorial flag locally before sending the finish request, so later calls skip
		/// this block, then starts the one-time tutorial with the id the code passes.
		/// </summary>
		public static void CheckToturial()
		{
			if (GameCore.UI.UIMaze_Map.memoryData != null && GameCore.UI.UIMaze_Map.memoryData.isTutorial) {
				GameCore.UI.UIMaze_Map.memoryData.isTutorial = false;
				ActionManager.Request<MazeRequest> ().SendTutorialFinish ();

				ActionManager.Instance.Tutorial.V_height_sv = 0;
				ActionManager.Instance.Tutorial.Init_OneTimeTutorial (8);								
			}
		}

		/// <summary>
		/// Last stored snapshot. It is read by the drawing, tooltip and path helpers and compared
		/// against by SetUpdate and SetRewardOpened.
		/// </summary>
		private static GameCore.UI.UIMaze_Map.PanelData memoryData;
		/// <summary>
		/// Keeps Awake from building the grid a second time.
		/// </summary>
		private bool isAwaked;
		/// <summary>
		/// Row and column of the way-down cell, used by PlaynextlevelAnim.
		/// </summary>
		private int nextLevel_i;
		private int nextLevel_j;
		public TweenScale tsAllBackground;
		public TweenPosition tpAllBackground;
		public TweenRotation trAllBackground;
		public TweenAlpha taRedBloodOverlay;
		public TweenAlpha taRedBloodOverlay2;

		/// <summary>
		/// 0-based trap scene index set by SetTrap.
		/// </summary>
		private int trapType;
		/// <summary>
		/// Row and column of the trap cell, set in OnCellPress.
		/// </summary>
		private int trapX;
		private int trapY;

		/// <summary>
		/// Time of the last trap choice or result, used by BackToMap to ignore leaving soon
		/// afterwards.
		/// </summary>
		private System.DateTime RequestTime = System.DateTime.Now;

		private int TrapWrongWay_damage;
		private bool TrapWrongWay_isDeath;

		/// <summary>
		/// Stores the result for TrapWrongWayInv and starts the zoom toward the chosen way. The
		/// result is played 0.5 s later, through Invoke by name, while the zoom runs.
		/// </summary>
		public void TrapWrongWay(int damage, bool isDeath)
		{
			RequestTime = System.DateTime.Now;
			TrapWrongWay_damage = damage;
			TrapWrongWay_isDeath = isDeath;
			PlaySuccessAnim ();

			base.Invoke ("TrapWrongWayInv", 0.5f);
		}

		/// <summary>
		/// Plays a trap result. When the player survives, a black flash is started whose end
		/// returns to the map. Zero damage shows only the success pop-up and leaves the health
		/// label alone.
		/// </summary>
		public void TrapWrongWayInv()
		{
			int damage = TrapWrongWay_damage;
			bool isDeath = TrapWrongWay_isDeath;
			if (!isDeath) {
				EventDelegate.Add (ActionManager.Instance.State.Flash.onEnd, delegate{
					GameCore.UI.UIMaze_Map.currentState = GameCore.UI.UIMaze_Map.SceneType.Map;
					ActionManager.Instance.State.Flash.PlayReverse ("PlayReverse 9");
				});
				UnityEngine.Debug.Log ("MAZE TrapWrongWayInv");
				ActionManager.Instance.State.Flash.PlayForward (true, 0.35f, Color.black);
			}
			if (damage == 0) {
				ShowTrapSuccess (0.5f);
				AudioManager.PlaySound (AudioManager.SoundList.ActionAvailible, 2);
				return;
			}
			switch (trapType) {
			case 0:
				for (int i = 0; i < 4; i++) {
					// Trap type 0 shows the two picks next to the chosen way, for example way 1
					// shows picks 1 and 2.
					GeneralPrefs.SetObjActive (this.objTrapPicks [i], i == trapWay || i - 1 == trapWay);
				}
				if (trapWay == 0) {
					PlayBloodAnim (-82, 0, damage);
				} else if (trapWay == 1) {
					PlayBloodAnim (22, 0, damage);
				} else {
					PlayBloodAnim (128, 0, damage);
				}
				break;
			case 1:
				for (int i = 0; i < 3; i++) {
					Debug.Log ("ВЫБРАНО НАПРАВЛЕНИЕ = " + trapWay + "  " + (i == trapWay));
					// Trap type 1 shows the chosen trap closed and the other two open.
					SetTrapOpen (this.objTrapTraps [i], i != trapWay);
				}
				if (trapWay == 0) {
					PlayBloodAnim (-148, -65, damage);
				} else if (trapWay == 1) {
					PlayBloodAnim (48, -120, damage);
				} else {
					PlayBloodAnim (185, -45, damage);
				}
				break;
			case 2:
				if (trapWay == 0) {
					PlayBloodAnim (-150, 0, damage);
				} else if (trapWay == 1) {
					PlayBloodAnim (0, 0, damage);
				} else {
					PlayBloodAnim (150, 0, damage);
				}
				break;
			}
			// Surviving updates health from memoryData and returns the zoom to normal; death shows
			// 0 health and plays the lose sequence.
			if (!isDeath) {
				Inst.labelHealth.text = GameCore.UI.UIMaze_Map.memoryData.heartValue.ToString ();
				StopSuccessAnim ();
			} else {
				Inst.labelHealth.text = "0";
				PlayLoseAnim ();
			}
		}

		/// <summary>
		/// Each trap object has Open and Close children, and exactly one of them is shown.
		/// </summary>
		public void SetTrapOpen(GameObject obj, bool isOpen)
		{
			GeneralPrefs.SetObjActive (obj.transform.Find ("Open").gameObject, isOpen);
			GeneralPrefs.SetObjActive (obj.transform.Find ("Close").gameObject, !isOpen);
		}

		/// <summary>
		/// Only the first choice per trap counts. The request sends the trap cell, and the chosen
		/// way is kept in trapWay for the result animation.
		/// </summary>
		public void OnTrapLeft()
		{
			if (trapWay < 0) {
				AudioManager.PlaySound (AudioManager.SoundList.ActionClick);
				trapWay = 0;
				RequestTime = System.DateTime.Now;
				ActionManager.RequestAdd (delegate {
					ActionManager.Request<MazeRequest> ().SendOpenTrap (this.trapX, this.trapY);
				});
			}
		}

		public void OnTrapRight()
		{
			if (trapWay < 0) {
				AudioManager.PlaySound (AudioManager.SoundList.ActionClick);
				trapWay = 2;
				RequestTime = System.DateTime.Now;
				ActionManager.RequestAdd (delegate {
					ActionManager.Request<MazeRequest> ().SendOpenTrap (this.trapX, this.trapY);
				});
			}
		}

		public void OnTrapCenter()
		{
			if (trapWay < 0) {
				AudioManager.PlaySound (AudioManager.SoundList.ActionClick);
				trapWay = 1;
				RequestTime = System.DateTime.Now;
				ActionManager.RequestAdd (delegate {
					ActionManager.Request<MazeRequest> ().SendOpenTrap (this.trapX, this.trapY);
				});
			}
		}

		/// <summary>
		/// Puts three blood splats around the hit point, one at it and two 50 units up and to
		/// either side, and a damage number that rises 250 units and is destroyed when its fade
		/// ends.
		/// </summary>
		private void PlayBloodAnim(float x, float y, int damage)
		{
			AudioManager.PlaySound (AudioManager.SoundList.BattleWinElite);
			AddBloodEffect (x, y);
			AddBloodEffect (x - 50, y + 50);
			AddBloodEffect (x + 50, y + 50);

			GameObject objNew = NGUITools.AddChild (this.objSceneTrap.transform.Find ("TweenAnchor/Traps").gameObject, this.animHP);
			if (!objNew.activeSelf) {
				objNew.SetActive (true);
			}
			TweenScale ts = objNew.GetComponent<TweenScale> ();
			if (ts != null) {
				ts.to = new Vector3 (2, 2, 2);
			}
			objNew.GetComponent<UILabel> ().text = damage.ToString ();
			objNew.GetComponent<UILabel> ().gradientTop = UIFightPvpArena.AnimationManager.HP_GradTop;
			objNew.GetComponent<UILabel> ().gradientBottom = UIFightPvpArena.AnimationManager.HP_GradBottom;
			objNew.transform.localPosition = new Vector3 (x, y, 0);
			objNew.GetComponent<TweenPosition> ().from = objNew.transform.localPosition;
			objNew.GetComponent<TweenPosition> ().to = objNew.GetComponent<TweenPosition> ().from + new Vector3 (0, 250, 0);

			EventDelegate.Add (objNew.GetComponent<TweenAlpha> ().onFinished, delegate {
				GameObject.Destroy (objNew);
			});
		}

		/// <summary>
		/// Spawns one splat under the trap scene's traps anchor, activated in case the prefab is
		/// stored inactive.
		/// </summary>
		private void AddBloodEffect(float x, float y)
		{			
			GameObject objNew = NGUITools.AddChild (this.objSceneTrap.transform.Find ("TweenAnchor/Traps").gameObject, this.animBlood);
			if (!objNew.activeSelf) {
				objNew.SetActive (true);
			}
			objNew.transform.localScale = Vector3.one;
			objNew.transform.localPosition = new Vector3 (x, y, 0);
		}

		/// <summary>
		/// Zooms the trap background to 2.5× over 1.35 s while shifting it toward the chosen way.
		/// </summary>
		public void PlaySuccessAnim()
		{
			AudioManager.PlaySound (AudioManager.SoundList.WindowOpens);

			this.tsAllBackground.from = Vector3.one * 1f;
			this.tsAllBackground.to = Vector3.one * 2.5f;
			this.tsAllBackground.delay = 0f;
			this.tsAllBackground.duration = 1.35f;
			this.tsAllBackground.animationCurve = this.curveDown;
			this.tpAllBackground.from = Vector3.zero;
			// Way 0 shifts by +100, way 1 by 0 and way 2 by -100, with the wave curve shaping the
			// motion.
			this.tpAllBackground.to = Vector3.right * (100f - 100f * trapWay);
			this.tpAllBackground.delay = 0f;
			this.tpAllBackground.duration = this.tsAllBackground.duration;
			this.tpAllBackground.animationCurve = ActionManager.Instance.GetComponent<AnimationCurvesCollection> ().wave;
			GeneralPrefs.PlayTweenAnimations (
				this.tsAllBackground,
				this.tpAllBackground);
		}

		/// <summary>
		/// Returns from wherever the zoom is now to normal scale and position in 0.25 s.
		/// </summary>
		public void StopSuccessAnim()
		{
			this.tsAllBackground.from = this.tsAllBackground.value;
			this.tsAllBackground.to = Vector3.one * 1f;
			this.tsAllBackground.delay = 0f;
			this.tsAllBackground.duration = 0.25f;
			this.tsAllBackground.animationCurve = this.curveDown;
			this.tpAllBackground.from = this.tpAllBackground.value;
			this.tpAllBackground.to = Vector3.zero;
			this.tpAllBackground.delay = 0f;
			this.tpAllBackground.duration = 0.25f;
			this.tpAllBackground.animationCurve = ActionManager.Instance.GetComponent<AnimationCurvesCollection> ().wave;
			GeneralPrefs.PlayTweenAnimations (
				this.tsAllBackground,
				this.tpAllBackground);			
		}

		/// <summary>
		/// Death sequence: a sound chosen by the avatar, a slight zoom, an upward shift, red
		/// overlays fading in and a rotation, with a black flash started 0.1 s before the rotation
		/// ends.
		/// </summary>
		private void PlayLoseAnim()
		{
			bool isMen = GeneralPrefs.IsMenAvatar (Player.str_avatar);
			if (isMen) {
				AudioManager.PlaySound (AudioManager.SoundList.BattlePvpKillMen);
			} else {
				AudioManager.PlaySound (AudioManager.SoundList.BattlePvpKillWomen);
			}

			UnityEngine.Debug.Log ("AnimateLose");
			this.tsAllBackground.from = this.tsAllBackground.value;
			this.tsAllBackground.to = this.tsAllBackground.from * 1.1f;
			this.tsAllBackground.duration = 1f;
			this.tsAllBackground.delay = 0f;
			this.tsAllBackground.animationCurve = ActionManager.Instance.GetComponent<AnimationCurvesCollection> ().standart_wave;
			this.tpAllBackground.from = this.tpAllBackground.value;
			this.tpAllBackground.to = Vector3.up * 200f;
			this.tpAllBackground.duration = 1.5f;
			this.tpAllBackground.delay = 0;
			this.taRedBloodOverlay.from = 0;
			this.taRedBloodOverlay.to = 1f;
			this.taRedBloodOverlay.duration = 1.5f;
			this.taRedBloodOverlay.delay = 0;
			this.taRedBloodOverlay2.from = 0;
			this.taRedBloodOverlay2.to = 1f;
			this.taRedBloodOverlay2.duration = 1.5f;
			this.taRedBloodOverlay2.delay = 0;
			this.trAllBackground.duration = 1f;
			this.trAllBackground.delay = 0f;
			GeneralPrefs.PlayTweenAnimationFromStart (this.tsAllBackground, true);
			GeneralPrefs.PlayTweenAnimationFromStart (this.tpAllBackground, true);
			GeneralPrefs.PlayTweenAnimationFromStart (this.taRedBloodOverlay, true);
			GeneralPrefs.PlayTweenAnimationFromStart (this.taRedBloodOverlay2, true);
			GeneralPrefs.PlayTweenAnimationFromStart (this.trAllBackground, true);
			// When the flash ends, the player goes to the main menu if no reward is pending.
			// Otherwise the map is restored and the pending reward is shown and cleared.
			EventDelegate.Add (ActionManager.Instance.State.Flash.onEnd, delegate {
				if (UIMaze_Map.mazeReward == null) {
					ActionManager.Instance.State.GetSceneComponent<UIMainMenu> ().Set ();
					ActionManager.RequestClass_add (ActionManager.RequestTypes.MainMenu);
					ActionManager.Instance.State.Flash.PlayReverse ("PlayReverse 10");
				} else {
					currentState = SceneType.Map;
					UIReward_v4.inst.Set (UIMaze_Map.mazeReward);
					mazeReward = null;
					ActionManager.Instance.State.Flash.SetNull ();
				}
			});
			UnityEngine.Debug.Log ("MAZE PlayLoseAnim");
			ActionManager.Instance.State.Flash.PlayForward (false, this.trAllBackground.duration - 0.1f, Color.black);
		}

		/// <summary>
		/// Clears the trap cell's item sprite without touching the stored snapshot.
		/// </summary>
		public static void ClearTrapFromMap()
		{
			Inst.arrayCells [Inst.trapX, Inst.trapY].transform.Find ("item").GetComponent<UI2DSprite> ().sprite2D = null;
		}

		/// <summary>
		/// Leaving the trap scene is allowed only while no flash is playing, and only before a way
		/// is chosen or once the request queue is empty.
		/// </summary>
		public void OnBackToMap()
		{
			if (UIMaze_Map.currentState == SceneType.Trap) {
				if (!ActionManager.Instance.State.Flash.is_in_play_sv) {
					if (trapWay < 0 || ActionManager.List_requests.Count == 0) {
						AudioManager.PlaySound (AudioManager.SoundList.MenuClick);
						BackToMap ();
					}
				}
			}
		}

		private void BackToMap()
		{
			// The elapsed seconds are truncated, so leaving works only from 3 whole seconds after
			// the last trap request or result; for example, 2.9 s counts as 2 and is ignored.
			if ((int)(System.DateTime.Now - RequestTime).TotalSeconds > 2) {
				UIMaze_Map.currentState = SceneType.Map;
			}
		}

		/// <summary>
		/// Snapshot of one maze level as drawn by this screen.
		/// </summary>
		public class PanelData
		{
			public int level;

			public int heartValue;

			public bool isHeartValueMax;

			public int keyValue;

			public bool isDoorOpen;

			/// <summary>
			/// The door cell is read as cells[yDoor, xDoor], so xDoor is the column and yDoor the
			/// row.
			/// </summary>
			public int xDoor;

			public int yDoor;

			/// <summary>
			/// Indexed [row, column]. Entries start null, and every drawing loop dereferences all
			/// 25, so each must be filled.
			/// </summary>
			public UIMaze_Map.PanelDataCell[,] cells = new UIMaze_Map.PanelDataCell[5, 5];

			public int ariadnaKeys;

			public int ariadnaPrice;

			public bool isTutorial;
		}

		/// <summary>
		/// One grid cell: item code, monster or trap id, passage code and whether it can be moved
		/// to or fought toward.
		/// </summary>
		public class PanelDataCell
		{
			public int item;

			public int monstr_id;

			/// <summary>
			/// The default 1111 marks every side as closed, which checkWayByDir reports as
			/// impassable and SetWaySprite draws with no floor sprite.
			/// </summary>
			public int dir = 1111;

			public bool isCanVisit;

			public bool isBossVisit;
		}

		/// <summary>
		/// Amounts shown by SetRewardOpened; a kind gets a pop-up only when its value is above
		/// zero, or when isLevelKey is true.
		/// </summary>
		public class PanelDataReward
		{
			public int gold;

			public int silver;

			public int exp;

			public int keys;

			public int health;

			public bool isLevelKey;
		}

		/// <summary>
		/// Null is only the start value of currentStateValue; the setter sets up scenes only for
		/// Map and Trap.
		/// </summary>
		public enum SceneType
		{
			Map,

			Trap,

			Null
		}
	}
}

/*
 * Drives a scrollable leaderboard screen with three categories (players, PVP, clans) and a
 * local/global choice kept in PlayerPrefs. Set receives a PanelData batch and wipes state through
 * SetNull. It then fills fixed 300-slot arrays via AddPlayer or AddClan and binds the list
 * component's callbacks, so rows are built by PrepareNewObject and more places are requested by
 * range. A jump to the player's own place or to the top goes through ButtonGoTo, which only
 * records a place window. LateUpdate then hands that window to the list once every place in it is
 * loaded, or requests the missing range and waits until an Add call clears the wait flag.
 * LateUpdate also counts down ResetNums to re-centre the panel over several frames after each Set.
 */
using UnityEngine;
using GameCore.Common;
using GameCore.Data;
using System.Collections.Generic;
using I2.Loc;

namespace GameCore.UI.Best{
	public class UIBest : MonoBehaviour, GameCore.UI.Common.UIRootNode{
		
		#region OLD
		/// <summary>
		/// Looked up lazily from the current scene through ActionManager and cached in instValue.
		/// This class only assigns the cache while it is null, so it keeps the first instance
		/// found.
		/// </summary>
		public static UIBest inst {
			get {
				if ( instValue == null ) {
					instValue = ActionManager.Instance.State.GetSceneComponent<UIBest>();
				}
				return instValue;
			}
		}
		private static UIBest instValue = null;

		#endregion



		/// <summary>
		/// Returns true only while the game is in the Best state and both this screen and its
		/// search panel are active. With isClose set it also hides the search panel before
		/// reporting true.
		/// </summary>
		public static bool CheckShown( bool isClose ) {
			if ( StateMachine.inst.state == StateMachine.GameState.Best && inst.gameObject.activeSelf && inst.Obj_panel_find_player.activeSelf ) {
				if ( isClose ) {
					inst.Obj_panel_find_player.SetActive( false );
				}
				return true;
			}
			return false;
		}





		/// <summary>
		/// PlayerPrefs key for the local/global choice. localRatingState reads it with 0 as the
		/// default when the key is missing.
		/// </summary>
		static string prefsKeyRating{
			get{
				return "isLocalRating";
			}
		}

		/// <summary>
		/// Acts only when the key is absent and then stores 1, so a first run starts on the local
		/// rating. Any stored choice, including 0, is left alone.
		/// </summary>
		public static void CheckRatingState(){
			if (PlayerPrefs.HasKey( prefsKeyRating )) {
				return;
			}
			localRatingState = 1;
		}

		/// <summary>
		/// 1 means local and 0 means global, matching what the btnLocal and btnGlobal handlers
		/// store. The setter writes any non-zero value as 1, so the stored value stays 0 or 1.
		/// </summary>
		public static int localRatingState{
			get{
				return PlayerPrefs.GetInt( prefsKeyRating, 0 );
			}
			set{
				if (value == 0) {
					PlayerPrefs.SetInt( prefsKeyRating, 0 );
				}else{
					PlayerPrefs.SetInt( prefsKeyRating, 1 );
				}
			}
		}
		
		// ------------------------------

		void PrepareNewObject( GameObject Obj, int index ){
			// Called through onCreateNew with UList.index, which is a slot returned by
			// SetFreeElement rather than a place, so it indexes the array of the current ThisType.
			// Clan rows also reposition the table after filling. Player and PVP rows use the same
			// row component and differ only in which array they read.
			if ( ThisType == ListType.Clans ) {
				PanelData_clans dt = Best_clans_array[index];
				Debug.Log ( index + "   >   " + dt.id + " ___ " + dt.level);
				Obj.GetComponent<UIBest_element_clan> ().Set (dt.id, dt.place, dt.name, dt.level, dt.url, dt.me, dt.clan_herb_id);

				Table.LocalReposition();
			} else {
				PanelData_players dt = null;
				if ( ThisType == ListType.Players ) {
					dt = Best_players_array[index];
				}
				if ( ThisType == ListType.PVP ) {
					dt = Best_pvp_array[index];
				}
				Obj.GetComponent<UIBest_element> ().Set (dt.id, dt.place, dt.name, dt.rating, dt.img, dt.me);
			}
		}

		/// <summary>
		/// Ignored while a jump is pending here or in the list. If the place the table currently
		/// targets differs from the player's own place, a window of 20 places either side of the
		/// own place is queued, clamped to 1 and V_last_element. Otherwise the jump goes to place 1
		/// with the window 1..40. Example: own place 7 gives 1..27, and own place 9990 with
		/// V_last_element 10000 gives 9970..10000. Clans also require player_me.me before jumping
		/// to the own place.
		/// </summary>
		void ButtonGoTo(){
			if ( V_GoTo!=-1 || UList.V_goto!=-1 ) {
				return;
			}
			if ( ThisType==ListType.Players || ThisType==ListType.PVP ) {
				int newPlace = Table.ReturnTarget( UList.PanelOffsetY);
				if ( newPlace != panel_data.player_me.place ) {
					V_GoTo = panel_data.player_me.place;
					V_GoTo_from = V_GoTo - 20;
					if ( V_GoTo_from < 1 ) {
						V_GoTo_from = 1;
					}
					V_GoTo_to = V_GoTo + 20;
					if ( V_GoTo_to > V_last_element ) {
						V_GoTo_to = V_last_element;
					}
				}else{
					V_GoTo = 1;
					V_GoTo_from = 1;
					V_GoTo_to = 40;
					if (V_GoTo_to > V_last_element){
						V_GoTo_to = V_last_element;
					}
				}
			}else if ( ThisType==ListType.Clans ) {
				int newPlace = Table.ReturnTarget( UList.PanelOffsetY);
				if ( panel_data.player_me.me && newPlace != panel_data.player_me.place ) {
					V_GoTo = panel_data.player_me.place;
					V_GoTo_from = V_GoTo - 20;
					if ( V_GoTo_from < 1 ) {
						V_GoTo_from = 1;
					}
					V_GoTo_to = V_GoTo + 20;
					if ( V_GoTo_to > V_last_element ) {
						V_GoTo_to = V_last_element;
					}
				}else{
					V_GoTo = 1;
					V_GoTo_from = 1;
					V_GoTo_to = 40;
					if (V_GoTo_to > V_last_element){
						V_GoTo_to = V_last_element;
					}
				}
			}else{
				// Fallback for any other category value: jump to the top without clamping to
				// V_last_element.
				V_GoTo = 1;
				V_GoTo_from = 1;
				V_GoTo_to = 40;
			}
		}



		public UIScrollView Panel;
		public GameObject Panel_anchor;
		public GameObject Prefab_element;
		public GameObject Prefab_element_clan;

		public GameObject Obj_loading_top;
		public GameObject Obj_loading_bottom;

		public UIButton Button_close;
		public UIButton Button_GoTo;
		
		public GameObject Obj_panel_find_player;
		public UIButton Button_find;
		public UIButton Button_close_find_player;
		float V_timer_search = 0;
		public FENNOVO_ExtraButton Button_search_player;
		public UIInput Input_find_player;
		
		public FENNOVO_ExtraButton Button_CategoryPlayers;
		public FENNOVO_ExtraButton Button_CategoryPVP;
		public FENNOVO_ExtraButton Button_CategoryClans;

		public UILabel L_descr_raiting;

		public UI2DSprite Spr_Category_Off;	// Текстуры показа типа списка
		public UI2DSprite Spr_Category_On;
		public Color C_Category_Off;	// Цвет
		public Color C_Category_On;

		public UIButton btnLocal;
		public UIButton btnGlobal;


		/// <summary>
		/// Category currently shown, taken from PanelData.Category in Set. It selects the slot
		/// array, the row prefab and the request code: 0 for players, 1 for PVP, 2 for clans.
		/// </summary>
		ListType ThisType;
		/// <summary>
		/// Last batch passed to Set, assigned only after its rows are added. LateUpdate skips the
		/// arrow update while it is null, and ButtonGoTo and ForceUpdate read its player_me and
		/// Category.
		/// </summary>
		PanelData panel_data;
		/// <summary>
		/// Shows the button's child named On or Off to mark which of the local/global buttons is
		/// selected.
		/// </summary>
		void SwitchBtn( UIButton btn, bool isOn ){
			GameCore.Data.GeneralPrefs.SetObjActive( btn.transform.Find("On"), isOn);
			GameCore.Data.GeneralPrefs.SetObjActive( btn.transform.Find("Off"), !isOn);
		}
		
		
		
		#region данные списков по категориям
		//=================================================
		//=================================================
		//=================================================
		public class PanelData{
			/// <summary>
			/// True for the local rating. Set compares it with the previous batch to decide whether
			/// to show the local/global tooltip.
			/// </summary>
			public bool isLocal;
			public ListType Category;
			public List<PanelData_players> players;
			public List<PanelData_clans> clans;
			/// <summary>
			/// Preset to an empty entry. Set treats it as the player's own row only when me is set,
			/// the name is non-empty and place is positive.
			/// </summary>
			public PanelData_players player_me = new PanelData_players();
		}
		public enum ListType{
			Players,
			PVP,
			Clans
		}
		public class PanelData_players{
			public int id;
			public int place;
			public string name;
			public string img;
			public int rating;
			public bool me;
			public float time;
		};
		
		public class PanelData_clans{
			public int id;
			public int place;
			public string name;
			public int level;
			public WWWWrapped url;
			public bool me;
			public float time;
			public int clan_herb_id;
		};



		void OnDisable() {
		}

		/// <summary>
		/// Runs three independent steps each frame: the re-centring countdown started by Set, the
		/// orientation of the go-to arrows, and resolution of a pending jump.
		/// </summary>
		private void LateUpdate() {

			// Set loads 15 here, giving 15 calls. The pivot flag is false on the first call
			// (ResetNums 14) and true on the other 14 (13 down to 0), so only the first pass skips
			// the pivot correction.
			if ( ResetNums > 0 ) {
				ResetNums -= 1;
				CentrolizePanel ( Panel, Panel.GetComponent<UIPanel>(), CenterElement, 15, ResetNums < 14 );
			}
			
			if (panel_data != null) {
				int newPlace = Table.ReturnTarget (UList.PanelOffsetY);

				// Skipped while the table reports -1 or the list is still carrying out a jump. The
				// arrows keep normal scale when the player has an own row and the targeted place
				// number is at or beyond it. In every other case, including player_me.me being
				// false, they are mirrored vertically.
				if (newPlace != -1 && UList.V_goto == -1) {
					if (panel_data.player_me.me && newPlace >= panel_data.player_me.place) {
						Button_GoTo.transform.Find( "Spr_arrow" ).transform.localScale = new Vector3( 1, 1, 1 );
						Button_GoTo.transform.Find( "Spr_arrow2" ).transform.localScale = new Vector3( 1, 1, 1 );
					} else {
						Button_GoTo.transform.Find( "Spr_arrow" ).transform.localScale = new Vector3( 1, -1, 1 );
						Button_GoTo.transform.Find( "Spr_arrow2" ).transform.localScale = new Vector3( 1, -1, 1 );
					}
				}
			}
			
			// A jump is resolved only when no range request for it is outstanding. AddPlayer and
			// AddClan clear Wait_GoTo_request, so the check repeats after the next entry arrives.
			if (V_GoTo != -1 && Wait_GoTo_request == false) {
				if (V_GoTo_to > V_last_element) {
					V_GoTo_to = V_last_element;
				}
				// Also limits the window to the list's V_id_last, so the window never reaches past
				// the highest place the list knows.
				if (V_GoTo_to > UList.V_id_last) {
					V_GoTo_to = UList.V_id_last;
				}

				// Each place in the window is checked against the current category's slot array by
				// a linear scan of all 300 slots, stopping at the first missing place. Slots reset
				// by SetNull hold place 0, so they never match a place of 1 or more. If from
				// exceeds to, the loop does not run and IsFind stays true.
				bool IsFind = true;
				for (int ii = V_GoTo_from; ii <= V_GoTo_to; ii++) {
					bool Flag = false;
					if (ThisType == ListType.Players) {
						for (int kk = 0; kk < V_max_array; kk++) {
							if (Best_players_array [kk].place == ii) {
								Flag = true;
								break;
							}
						}
					}
					if (ThisType == ListType.PVP) {
						for (int kk = 0; kk < V_max_array; kk++) {
							if (Best_pvp_array [kk].place == ii) {
								Flag = true;
								break;
							}
						}
					}
					if (ThisType == ListType.Clans) {
						for (int kk = 0; kk < V_max_array; kk++) {
							if (Best_clans_array [kk].place == ii) {
								Flag = true;
								break;
							}
						}
					}
					IsFind = Flag;
					if (IsFind == false) {
						break;
					}
				}


				// The whole window is present, so it goes into the list's goto fields and V_GoTo
				// is cleared, which stops this block from running again.
				if (IsFind == true) {
					UList.V_goto = V_GoTo;
					UList.V_goto_from = V_GoTo_from;
					UList.V_goto_to = V_GoTo_to;
					V_GoTo = -1;
				} else {
					// Otherwise the whole window is requested with the same category codes as the
					// onLoadRequest handler in Set, and further requests are blocked until data
					// arrives.
					if (ThisType == ListType.Players) {
						ActionManager.RequestClass_add( ActionManager.RequestTypes.Best_Additional, new int[]{V_GoTo_from, V_GoTo_to, 0} );
					} else if (ThisType == ListType.PVP) {
						ActionManager.RequestClass_add( ActionManager.RequestTypes.Best_Additional, new int[]{V_GoTo_from, V_GoTo_to, 1} );
					} else if (ThisType == ListType.Clans) {
						ActionManager.RequestClass_add( ActionManager.RequestTypes.Best_Additional, new int[]{V_GoTo_from, V_GoTo_to, 2} );
					}
					Wait_GoTo_request = true;
				}
			}
		}



		/// <summary>
		/// Holds the panel's initial local y in x and its initial clip offset y in y. Awake_Script
		/// records them and SetNull uses them to restore the start position.
		/// </summary>
		Vector2 V_panel_y_null = new Vector2();
		/// <summary>
		/// SetNull sets this to null, which makes CentrolizePanel fall back to a top pivot and a
		/// position reset.
		/// </summary>
		public static Transform CenterElement;
		/// <summary>
		/// Written by PanelPositioner and read by CentrolizePanel immediately afterwards, so those
		/// two steps must stay in that order.
		/// </summary>
		static float bottomSpace;
		/// <summary>
		/// With a target, puts the clip offset dif units above the target's local y and sets the
		/// panel's local y to the negative of that offset, keeping the two mirrored. When
		/// isNeedChangePivot is set, it then asks PanelPositioner about the edges. A result of 1
		/// resets to a top pivot, -1 shifts both offset and position by bottomSpace, and 0 leaves
		/// the position as set.
		/// </summary>
		public static void CentrolizePanel( UIScrollView scrol, UIPanel pan, Transform target, float dif, bool isNeedChangePivot ) {
			if ( target == null ) {
				scrol.contentPivot = UIWidget.Pivot.Top;
				scrol.ResetPosition ();
			} else {
				float dif_local = target.localPosition.y - pan.GetComponent<UIPanel>().clipOffset.y;
				float dif_world_1 = pan.transform.localPosition.y - pan.clipOffset.y;

				pan.clipOffset = Vector2.up * ( target.localPosition.y + dif  );
				pan.transform.localPosition = -Vector3.up * pan.clipOffset.y;

				if ( isNeedChangePivot == true ) {
				switch ( PanelPositioner( scrol ) ) {
				case 1:
					scrol.contentPivot = UIWidget.Pivot.Top;
					scrol.ResetPosition ();
					break;
				case -1:
					scrol.GetComponent<UIPanel>().clipOffset += Vector2.up * bottomSpace;
					scrol.transform.localPosition -= Vector3.up * bottomSpace;
					break;
				}
				}
			}
		}

		/// <summary>
		/// mainPanelHeight is half the amount by which the content is taller than the clip region.
		/// clipPanelHeight is the content centre's offset from the clip centre, minus the clip
		/// softness. Example with zero softness: content 1000 tall, clip 600 and offset 250 give
		/// 200 and 250, so topDif is 450 and bottomDif is -50. The result is then -1 and
		/// bottomSpace is 50. When both differences are at or below zero, 1 wins because it is
		/// tested last.
		/// </summary>
		public static int PanelPositioner( UIScrollView scrollView ){
			int result = 0;
			
			float mainPanelHeight = ( scrollView.bounds.size.y - scrollView.GetComponent<UIPanel>().baseClipRegion.w ) * 0.5f;
			
			float clipPanelHeight = -scrollView.GetComponent<UIPanel>().clipOffset.y + scrollView.bounds.center.y - scrollView.GetComponent<UIPanel>().baseClipRegion.y;
			clipPanelHeight -= scrollView.GetComponent<UIPanel>().clipSoftness.y;
			
			float topDif = mainPanelHeight + clipPanelHeight;
			float bottomDif = mainPanelHeight - clipPanelHeight;
			
			if ( bottomDif <= 0f ) {
				result = -1;
			}
			if ( topDif <= 0f ) {
				result = 1;
			}
			
			// For -1, bottomSpace is the smaller of -bottomDif and topDif. Any other result sets
			// it to 0.
			if ( result == -1 ){
				if ( -bottomDif > topDif ) {
					bottomSpace = topDif;
				}else{
					bottomSpace = -bottomDif;
				}
			}else{
				bottomSpace = 0;
			}
			return result;
		}

		/// <summary>
		/// Both are taken from Panel_anchor by Awake_Script. SetNull runs Awake_Script first so
		/// they are assigned before Set and the Add methods use them.
		/// </summary>
		UIUnlimitedList_Galvaro UList;
		UITable_Galvaro Table;


		/// <summary>
		/// Frames of re-centring still to run in LateUpdate. Set loads 15.
		/// </summary>
		int ResetNums = 0;

		/// <summary>
		/// The three slot arrays are created with this size, since every scan and reset loop runs
		/// to V_max_array.
		/// </summary>
		const int V_max_array = 300;

		//=================================================
		//=================================================
		//=================================================
		PanelData_players[] Best_players_array = new PanelData_players[V_max_array];
		int Best_players_array_num = 0;
		/// <summary>
		/// Players and PVP share the players entry type; AddPlayer writes into one or the other
		/// according to ThisType.
		/// </summary>
		PanelData_players[] Best_pvp_array = new PanelData_players[V_max_array];
		int Best_pvp_array_num = 0;
		PanelData_clans[] Best_clans_array = new PanelData_clans[V_max_array];
		int Best_clans_array_num = 0;
		
		//=================================================
		//=================================================
		//=================================================
		public UIUnlimitedList_Galvaro GetUList(){
			return UList;
		}
		public ListType GetListType(){
			return ThisType;
		}
		#endregion


		// Для скрола ======================================
		[HideInInspector] public int V_last_element = 10000;
		/// <summary>
		/// Pending jump window in places, where V_GoTo of -1 means no jump is pending. ButtonGoTo
		/// fills these fields and LateUpdate consumes them.
		/// </summary>
		int V_GoTo_from = -1;
		int V_GoTo_to = -1;
		int V_GoTo = -1;
		/// <summary>
		/// True while a range request for the pending jump is outstanding. It is cleared by SetNull
		/// and by each AddPlayer or AddClan.
		/// </summary>
		bool Wait_GoTo_request = false;
		/// <summary>
		/// Sum of the panel's initial y and initial clip offset y, used by SetOffset.
		/// </summary>
		float PanelOffsetY;

		/// <summary>
		/// Slot index returned by the latest SetFreeElement call in AddPlayer or AddClan.
		/// </summary>
		int Memory_index = -1;
		/// <summary>
		/// Guards Awake_Script, which SetNull calls on first use, so the button handlers are
		/// registered only once.
		/// </summary>
		bool Is_awaked = false;
		/// <summary>
		/// Returns the screen to an empty state before a new batch. It restores the panel to its
		/// recorded start position and gives every slot in the three arrays a fresh empty entry. It
		/// also clears the list's callbacks and table rows and drops any pending jump.
		/// </summary>
		void SetNull(){
			if (Is_awaked == false) {
				Awake_Script();
			}
			
			Debug.Log ("CenterElement = null");
			
			CenterElement = null;
			
			Panel.transform.localPosition = new Vector3 ( 0, V_panel_y_null.x, 0);

			SetOffset ();
			
			for (int ii = 0; ii < V_max_array; ii++) {
				Best_players_array[ii] = new PanelData_players();
				Best_pvp_array[ii] = new PanelData_players();
				Best_clans_array[ii] = new PanelData_clans();
			}

			Best_players_array_num = 0;
			Best_pvp_array_num = 0;
			Best_clans_array_num = 0;
			UList.V_id_first = 1;
			
			UList.Preparetion ();


			// Grows the list's element buffer to 300 when it has 300 entries or fewer. The same
			// check repeats after DeleteAll.
			if ( UList.A_elements.Length <= V_max_array ) {
				UList.ResizeElements( V_max_array );
			}

			// Stops a running spring animation on the scroll panel so it cannot move the restored
			// position.
			if (Table.transform.parent.GetComponent<SpringPanel> () != null) {
				Table.transform.parent.GetComponent<SpringPanel> ().enabled = false;
			}
			
			// Callbacks are cleared before DeleteAll, and Set registers new ones afterwards.
			UList.onCreateNew.Clear();
			UList.onLoadRequest.Clear();
			Table.DeleteAll( true );
			
			
			if ( UList.A_elements.Length <= V_max_array ) {
				UList.ResizeElements( V_max_array );
			}
			UList.Preparetion ();
			V_GoTo = -1;
			Wait_GoTo_request = false;
			// Initial panel y minus initial clip y, whereas this class's own PanelOffsetY uses
			// their sum.
			UList.PanelOffsetY = V_panel_y_null.x - V_panel_y_null.y;
			
			if (Obj_panel_find_player.activeSelf == true){
				Obj_panel_find_player.SetActive (false);
			}
		}

		/// <summary>
		/// Caches the table and list, records the panel's starting y and clip offset, and registers
		/// the screen's fixed button handlers. It must run only once, because each
		/// EventDelegate.Add appends another handler.
		/// </summary>
		private void Awake_Script() {
			
			if (Table == null) {
				Table = Panel_anchor.GetComponent<UITable_Galvaro> ();
			}
			if (UList == null) {
				UList = Panel_anchor.GetComponent<UIUnlimitedList_Galvaro> ();
			}
			
			V_panel_y_null = new Vector2 (Panel.transform.localPosition.y, Panel.GetComponent<UIPanel> ().clipOffset.y);
			PanelOffsetY = V_panel_y_null.x + V_panel_y_null.y;
			
			Is_awaked = true;
			
			#region кнопки
			EventDelegate.Add( Button_close.onClick, delegate() {
				AudioManager.PlaySound( AudioManager.SoundList.Close );
				ActionManager.RequestClass_add( ActionManager.RequestTypes.MainMenu );
			});

			EventDelegate.Add( Button_GoTo.onClick, delegate() {
				AudioManager.PlaySound( AudioManager.SoundList.MenuClick );
				ButtonGoTo ();
			});
			
			EventDelegate.Add( Button_close_find_player.onClick, delegate() {
				AudioManager.PlaySound( AudioManager.SoundList.Close );
				ActivateFindPanel ();
			});

			EventDelegate.Add( Button_find.onClick, delegate() {
				AudioManager.PlaySound( AudioManager.SoundList.MenuClick );
				ActivateFindPanel ();
			});

			EventDelegate.Add( Button_CategoryPlayers.onClick, delegate() {
				AudioManager.PlaySound( AudioManager.SoundList.MenuClick );
				SwitchToPlayers();
			});
			EventDelegate.Add( Button_CategoryPVP.onClick, delegate() {
				AudioManager.PlaySound( AudioManager.SoundList.MenuClick );
				SwitchToPVP();
			});
			EventDelegate.Add( Button_CategoryClans.onClick, delegate() {
				AudioManager.PlaySound( AudioManager.SoundList.MenuClick );
				SwitchToClans();
			});
			#endregion

			// The local and global buttons act only when the stored choice changes. Then
			// ForceUpdate re-requests the current category.
			EventDelegate.Add( btnLocal.onClick, delegate() {
				if ( localRatingState == 0 ) {
					AudioManager.PlaySound( AudioManager.SoundList.MenuClick );
					localRatingState = 1;
					ForceUpdate();
				}
			});
			
			EventDelegate.Add( btnGlobal.onClick, delegate() {
				if ( localRatingState != 0 ) {
					AudioManager.PlaySound( AudioManager.SoundList.MenuClick );
					localRatingState = 0;
					ForceUpdate();
				}
			});
		}



		/// <summary>
		/// Keeps the clip offset in step with the table's parent: clip y equals minus the parent's
		/// local y plus PanelOffsetY. Example: a parent at y 120 with PanelOffsetY 300 gives a clip
		/// y of 180. Callers run it after each move of Panel.
		/// </summary>
		void SetOffset(){
			Panel.GetComponent<UIPanel>().clipOffset = new Vector2( 0, -Table.transform.parent.localPosition.y + PanelOffsetY );
		}

		/// <summary>
		/// Rebuilds the screen for one category batch, and the order of steps matters. ThisType
		/// must be set before SetNull and the Add calls. Is_creating_mode is true only while the
		/// batch is added, so each entry gets a row at once. panel_data is assigned before
		/// MoveToPlayer, which reads the own place from it.
		/// </summary>
		public void Set( PanelData data ){
			// The tooltip appears only when a previous batch exists and its isLocal differs from
			// the new one, so the first Set shows none.
			if ( panel_data != null && panel_data.isLocal != data.isLocal ) {
				if ( data.isLocal ) {
					Tooltip.UITooltip.Show( ScriptLocalization.Get("Локальный рейтинг") + ", " + ScriptLocalization.Get("обновляется каждые 10 минут"), Button_GoTo.transform, 0, -160 );
				}else{
					Tooltip.UITooltip.Show( ScriptLocalization.Get("Мировой рейтинг") + ", " + ScriptLocalization.Get("обновляется каждые 10 минут"), Button_GoTo.transform, 0, -160 );
				}
			}

			SwitchBtn( btnLocal, data.isLocal );
			SwitchBtn( btnGlobal, !data.isLocal );
			ThisType = data.Category;

			SetNull ();

			Debug.Log ("ThisType = data.Category "+ThisType);
			
			// The selected category button is shown in the main style and disabled, while the
			// other two stay clickable.
			if (data.Category == ListType.Players) {
				Button_CategoryPlayers.SwitchType( FENNOVO_ExtraButton.ButtonType.MainExtra );
				Button_CategoryPlayers.isEnabled = false;
				Button_CategoryPVP.SwitchType( FENNOVO_ExtraButton.ButtonType.Additional );
				Button_CategoryPVP.isEnabled = true;
				Button_CategoryClans.SwitchType( FENNOVO_ExtraButton.ButtonType.Additional );
				Button_CategoryClans.isEnabled = true;
			}else if ( data.Category==ListType.PVP ) {
				Button_CategoryPlayers.SwitchType( FENNOVO_ExtraButton.ButtonType.Additional );
				Button_CategoryPlayers.isEnabled = true;
				Button_CategoryPVP.SwitchType( FENNOVO_ExtraButton.ButtonType.MainExtra );
				Button_CategoryPVP.isEnabled = false;
				Button_CategoryClans.SwitchType( FENNOVO_ExtraButton.ButtonType.Additional );
				Button_CategoryClans.isEnabled = true;
			}else if ( data.Category==ListType.Clans ) {
				Button_CategoryPlayers.SwitchType( FENNOVO_ExtraButton.ButtonType.Additional );
				Button_CategoryPlayers.isEnabled = true;
				Button_CategoryPVP.SwitchType( FENNOVO_ExtraButton.ButtonType.Additional );
				Button_CategoryPVP.isEnabled = true;
				Button_CategoryClans.SwitchType( FENNOVO_ExtraButton.ButtonType.MainExtra );
				Button_CategoryClans.isEnabled = false;
			}
			UList.onLoadRequest.Clear();
			// Paging handler for the list. It asks for places from load_from to load_from+40 when
			// load_way is 1, and down to load_from-40 otherwise. The category code is read from
			// ThisType when the request fires.
			EventDelegate.Add( UList.onLoadRequest, delegate() {
				int from = UList.load_from;
				int to = UList.load_from;

				if (UList.load_way == 1){
					to = to + 40;
				} else {
					to = to - 40;
				}

				Debug.Log ("BBB " + from + "   " + to);
				
				if (ThisType == ListType.Players) {
					ActionManager.RequestClass_add( ActionManager.RequestTypes.Best_Additional, new int[]{from, to, 0} );
				} else if (ThisType == ListType.PVP) {
					ActionManager.RequestClass_add( ActionManager.RequestTypes.Best_Additional, new int[]{from, to, 1} );
				} else if (ThisType == ListType.Clans) {
					ActionManager.RequestClass_add( ActionManager.RequestTypes.Best_Additional, new int[]{from, to, 2} );
				}
			});
			
			UList.onCreateNew.Clear();
			EventDelegate.Add( UList.onCreateNew, delegate() {
				PrepareNewObject( UList.New_object, UList.index );
			});
			
			UList.Is_creating_mode = true;

			// The search button is rebound on every Set so that it calls FindClan or FindPlayer
			// for the current category.
			Button_search_player.onClick.Clear();
			
			if (ThisType == ListType.Clans) {
				L_descr_raiting.text = ScriptLocalization.stats_level;
				UList.Obj_prefab = Prefab_element_clan;
				foreach (PanelData_clans dt in data.clans) {
					AddClan( dt );
				}
				Input_find_player.transform.Find( "Label" ).GetComponent<UILabel>().text = "<" + ScriptLocalization.clan_clanName + ">";
				Obj_panel_find_player.transform.Find( "Border" ).Find( "Button_search_label" ).GetComponent<UILabel>().text = ScriptLocalization.clan_search;

				EventDelegate.Add( Button_search_player.onClick, delegate() {
					AudioManager.PlaySound( AudioManager.SoundList.MenuClick );
					FindClan();
				});
			}else{
				L_descr_raiting.text = ScriptLocalization.list_rating;
				UList.Obj_prefab = Prefab_element;
				foreach (PanelData_players dt in data.players) {
					AddPlayer( dt );
				}
				Input_find_player.transform.Find( "Label" ).GetComponent<UILabel>().text = "<" + ScriptLocalization.player_playerName + ">";
				Obj_panel_find_player.transform.Find( "Border" ).Find( "Button_search_label" ).GetComponent<UILabel>().text = ScriptLocalization.player_search;

				EventDelegate.Add( Button_search_player.onClick, delegate() {
					AudioManager.PlaySound( AudioManager.SoundList.MenuClick );
					FindPlayer();
				});
			}
			
			// Center pivot is the default, and an own place under 10 switches it to Top. ResetNums
			// then drives 15 frames of centring in LateUpdate.
			UList.transform.parent.GetComponent<UIScrollView>().contentPivot = UIWidget.Pivot.Center;
			ResetNums = 15;

			
			// Own-row labels are filled only for a named own entry with a positive place, and the
			// name itself appears only for a saved player. Without such an entry, clans get blank
			// labels and players get 10000 as the place with the generic localized label.
			if (data.player_me.me && data.player_me.name != null && data.player_me.name.Length > 0 && data.player_me.place > 0) {
				if ( data.player_me.place < 10 ) {
					UList.transform.parent.GetComponent<UIScrollView>().contentPivot = UIWidget.Pivot.Top;
				}
				Button_GoTo.transform.Find( "Label_place" ).GetComponent<UILabel>().text = data.player_me.place.ToString();
					Button_GoTo.transform.Find( "Label_name" ).GetComponent<UILabel>().text = GameCore.Data.Player.is_saved_player == true ? data.player_me.name : ScriptLocalization.main_you;
				Button_GoTo.transform.Find( "Label_raiting" ).GetComponent<UILabel>().text = data.player_me.rating.ToString() ;
			}else if ( ThisType == ListType.Clans ) {
				Button_GoTo.transform.Find( "Label_place" ).GetComponent<UILabel>().text = " " ;
				Button_GoTo.transform.Find( "Label_name" ).GetComponent<UILabel>().text = " " ;
				Button_GoTo.transform.Find( "Label_raiting" ).GetComponent<UILabel>().text = " " ;
			}else{
				Button_GoTo.transform.Find( "Label_place" ).GetComponent<UILabel>().text = "10000" ;
				Button_GoTo.transform.Find( "Label_name" ).GetComponent<UILabel>().text = ScriptLocalization.main_you ;
				Button_GoTo.transform.Find( "Label_raiting" ).GetComponent<UILabel>().text = data.player_me!=null?data.player_me.rating.ToString():"0" ;
			}
			
			UList.Is_creating_mode = false;
			UList.Is_wait_request = false;
			

			panel_data = data;

			MoveToPlayer ();
		}



		/// <summary>
		/// Shifts Panel's y by minus the local y of the table row whose ID equals the own place. It
		/// then pulls the panel back if the last row's bottom passes V_scroll_bottom_x or the first
		/// row's top falls below V_scroll_top_x, calling SetOffset after each move. If no row
		/// matches, the same steps use the first row.
		/// </summary>
		void MoveToPlayer(){
			bool is_scroll_moved = false;
			for (int ii = 0; ii < Table.V_last_index; ii++) {
				if (Table.items [ii].ID == panel_data.player_me.place) {
					is_scroll_moved = true;
					Panel.transform.localPosition = new Vector3 (0, Panel.transform.localPosition.y - Table.items [ii].GObject.transform.localPosition.y, 0);
					SetOffset ();
					
					if (Table.items [Table.V_last_index].V_bottom > UList.V_scroll_bottom_x) {
						Panel.transform.localPosition = new Vector3 (0, Panel.transform.localPosition.y + UList.V_scroll_bottom_x - Table.items [Table.V_last_index].V_bottom, 0);
						SetOffset ();
					} 
					if (Table.items [0].V_top < UList.V_scroll_top_x) {
						Panel.transform.localPosition = new Vector3 (0, Panel.transform.localPosition.y + UList.V_scroll_top_x - Table.items [0].V_top, 0);
						SetOffset ();
					}
					Debug.Log ("==================== MOVE TO PLAYER !!!   " + Panel.transform.localPosition);
				}

			}
			
			if (is_scroll_moved == false) {
				is_scroll_moved = true;
				Panel.transform.localPosition = new Vector3 (0, Panel.transform.localPosition.y - Table.items [0].GObject.transform.localPosition.y, 0);
				SetOffset ();
				
				if (Table.items [Table.V_last_index].V_bottom > UList.V_scroll_bottom_x) {
					Panel.transform.localPosition = new Vector3 (0, Panel.transform.localPosition.y + UList.V_scroll_bottom_x - Table.items [Table.V_last_index].V_bottom, 0);
					SetOffset ();
				} 
				if (Table.items [0].V_top < UList.V_scroll_top_x) {
					Panel.transform.localPosition = new Vector3 (0, Panel.transform.localPosition.y + UList.V_scroll_top_x - Table.items [0].V_top, 0);
					SetOffset ();
				}
			}
		}
		
		/// <summary>
		/// SetFreeElement receives the place and its neighbours place-1 and place+1 and returns a
		/// slot index. The entry is stored there in the players or PVP array by ThisType, and it
		/// gets a row immediately only in creating mode. Clearing both wait flags lets the list
		/// page again and lets LateUpdate recheck a pending jump. V_id_last becomes place+1 when a
		/// higher place arrives, for example place 57 against 40 gives 58.
		/// </summary>
		public void AddPlayer( PanelData_players new_data ) {
			Memory_index = UList.SetFreeElement (new_data.place, new_data.place - 1, new_data.place + 1);
			if (ThisType == ListType.Players) {
				Best_players_array [Memory_index] = new_data;
			}
			if (ThisType == ListType.PVP) {
				Best_pvp_array [Memory_index] = new_data;
			}
			
			if (UList.Is_creating_mode == true) {
				UList.AddObject (Memory_index);
			}
			UList.Is_wait_request = false;
			if (UList.V_id_last < new_data.place) {
				UList.V_id_last = new_data.place+1;
			}
			
			Wait_GoTo_request = false;
		}

		/// <summary>
		/// Same flow as AddPlayer, but the entry always goes into the clan array whatever ThisType
		/// is.
		/// </summary>
		public void AddClan( PanelData_clans new_data ) {
			Memory_index = UList.SetFreeElement (new_data.place, new_data.place - 1, new_data.place + 1);
			
			Best_clans_array [Memory_index] = new_data;
			
			if (UList.Is_creating_mode == true) {
				UList.AddObject (Memory_index);
			}
			UList.Is_wait_request = false;
			if (UList.V_id_last < new_data.place) {
				UList.V_id_last = new_data.place+1;
			}
			
			Wait_GoTo_request = false;
		}



		#region меняет категории
		// смена категории
		void SwitchToPlayers(){
			// Each switch sets a fixed placeholder text and enqueues the category's request. It
			// does not touch the list directly.
			Input_find_player.transform.Find( "Label" ).GetComponent<UILabel>().text = "<Имя игрока>";

			ActionManager.RequestClass_add (ActionManager.RequestTypes.Best);
		}
		void SwitchToPVP(){
			Input_find_player.transform.Find( "Label" ).GetComponent<UILabel>().text = "<Имя игрока>";
			ActionManager.RequestClass_add (ActionManager.RequestTypes.Best_PVP);
		}
		void SwitchToClans(){
			Input_find_player.transform.Find( "Label" ).GetComponent<UILabel>().text = "<Название клана>";
			ActionManager.RequestClass_add (ActionManager.RequestTypes.Best_Clans);
		}
		/// <summary>
		/// Re-requests whichever category panel_data holds, so it relies on an earlier Set.
		/// </summary>
		void ForceUpdate(){

			Debug.LogError ("Category = " + panel_data.Category);
			
			if (  panel_data.Category == ListType.Clans ) {
				SwitchToClans ();
			} else if ( panel_data.Category == ListType.Players ) {
				SwitchToPlayers ();
			} else if ( panel_data.Category == ListType.PVP ) {
				SwitchToPVP ();
			}
		}
		#endregion
		

		#region Панель поиска. кнопки
		/// <summary>
		/// Toggles the search panel. Opening it clears the input and sets the placeholder for the
		/// current category.
		/// </summary>
		void ActivateFindPanel(){
			if (Obj_panel_find_player.activeSelf == true) {
				Obj_panel_find_player.SetActive (false);
			}else{
				Obj_panel_find_player.SetActive (true);
				Input_find_player.value = string.Empty;
				if ( ThisType == ListType.Players || ThisType == ListType.PVP ) {
					Input_find_player.transform.Find( "Label" ).GetComponent<UILabel>().text = "<" + ScriptLocalization.player_playerName + ">";
				} else {
					Input_find_player.transform.Find( "Label" ).GetComponent<UILabel>().text = "<" + ScriptLocalization.clan_clanName + ">";
				}
			}
		}

		/// <summary>
		/// Records the search time and enqueues the search with the raw input text. An empty input
		/// is not filtered out here.
		/// </summary>
		void FindPlayer(){

			Debug.Log ("Ищем игрока с ником " + Input_find_player.value);
			V_timer_search = Time.time;
			ActionManager.RequestClass_add (ActionManager.RequestTypes.OtherProfile_Search, Input_find_player.value);
		}
		/// <summary>
		/// The queued lambda reads Input_find_player.value when it runs, not when the button is
		/// clicked, so the text at that moment is what gets sent.
		/// </summary>
		void FindClan(){
			Debug.Log ("Ищем клан " + Input_find_player.value);
			V_timer_search = Time.time;
			ActionManager.RequestAdd( delegate() {
				ActionManager.Request<GameCore.Net.ClanRequest> ().SendBest_find_clan (Input_find_player.value);
			});
		}
		#endregion





	}
}

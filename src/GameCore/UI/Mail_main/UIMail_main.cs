/*
 * Drives an NGUI mail screen in two modes: a paged list of mail threads (Main) and one
 * conversation (Show). Set or Set_show first calls SetNull to reset the shared scroll list, then
 * picks the mode, wires the list's onCreateNew and onLoadRequest callbacks, and loads posts into
 * the fixed 160-slot arrays PDE or PDE_show through Set_additional or Set_additional_show. The
 * list then calls InitPostObject to fill each row it builds from those arrays. Once Awake_Script
 * has run, Update handles the loading markers, the page label, delayed repositioning and
 * scroll-to-post each frame. Footer buttons are rebuilt for each mode and send their requests
 * through ActionManager after a confirmation dialog.
 */
using UnityEngine;
using System.Collections.Generic;
using GameCore.Common;

namespace GameCore.UI.Mail_main
{
	public class UIMail_main : MonoBehaviour, UI.Common.UIRootNode {

		/// <summary>
		/// Cache for the inst property; filled on first access from the ActionManager scene state.
		/// </summary>
		private static UIMail_main instValue;
		/// <summary>
		/// Set switches to Main and Set_show switches to Show; Update, InitFooter and
		/// InitPostObject branch on this value.
		/// </summary>
		private enum ShowType
		{
			Main,
			Show
		}
		
		/// <summary>
		/// -5 means the origin is not captured yet: Set and Set_show store it only while it is -5,
		/// and OnDisable puts -5 back. CloseWindow maps -5 and -2 to the main menu, -1 to the fast
		/// profile, and any other value to that player's profile.
		/// </summary>
		private int V_prev_scene = -5;
		
		/// <summary>
		/// Each value is mapped to a named child of Obj_footer by InitFooter; DelAll and DelThread
		/// share the same Button_DelThread object.
		/// </summary>
		private enum ButtonType
		{
			CheckAll,
			Smiles,
			AddGift,
			DelThread,
			AddFriend,
			AddEnemy,
			DelAll
		}

		private ShowType This_type;
	#region objects
		public UIButton Button_back;
		public UIButton Button_close;
		public UIButton Button_goto;
		public GameObject Obj_loading_top;
		public GameObject Obj_loading_bottom;
		public GameObject Obj_loading_closed;
		public GameObject Prefab_mail;
		public GameObject Prefab_post;
		private UITable_Galvaro Table;
		private UIUnlimitedList_Galvaro UList;
		private UIScrollView SV;
		public GameObject ScrollView_object;
		public GameObject Obj_footer;
		public UILabel L_empty;
		
		/// <summary>
		/// Set from PanelOffsetY_main or PanelOffsetY_show, then passed to UList.PanelOffsetY and
		/// used by SetOffset.
		/// </summary>
		private float PanelOffsetY;
		public float PanelOffsetY_main;
		public float PanelOffsetY_show;
		public float PanelSizeY_main;
		public float PanelSizeY_show;
		
		public UIInput WriteInput;
		public UIButton WriteButton;
	#endregion
		
		/// <summary>
		/// Update consumes a non-zero value by trying to spring the list to that post id; it stays
		/// set and is retried every frame until UList.CheckCanGoto accepts it.
		/// </summary>
		[HideInInspector]
		public int V_goto_my = 0;
		
		/// <summary>
		/// Reset to 1 by SetNull and incremented each time InitPostObject requests an avatar.
		/// </summary>
		private int Avatar_num = 1;
		public UILabel Title_label;

		public Shader Sh_Noraml;
		public Shader Sh_BlackGrayWhite;
		
		/// <summary>
		/// Holds the last online state applied in Show mode. The setter does nothing in Main mode
		/// and reshades only when the value changes: a negative value gives the BlackGrayWhite
		/// shader and any other value gives the normal one. Set_additional_show passes 1 or -1.
		/// </summary>
		private int Online_stat;
		private int Online_stat_sv
		{
			set
			{
				if (This_type == ShowType.Show)
				{
					if (Online_stat != value)
					{
						Shader Sh = Sh_Noraml;
						if (value < 0)
						{
							Sh = Sh_BlackGrayWhite;
						}
						
						for (int i = 0; i < Table.V_last_index; i ++)
						{
							// Walks table items with an index below V_last_index and reshades the
							// avatar sprites under oponent/Avatar/Panel.
							SetSh(Table.items[i].GObject.transform.Find("oponent").Find("Avatar").Find("Panel"), Sh);
						}
					}
					
					Online_stat = value;
				}
			}
		}
		
		/// <summary>
		/// Reaches only the direct children of obj; sprites nested deeper keep their shader.
		/// </summary>
		private void SetSh(Transform obj, Shader Sh)
		{
			foreach (Transform ob in obj)
			{
				if (ob.GetComponent<UI2DSprite>() != null)
				{
					ob.GetComponent<UI2DSprite>().shader = Sh;
				}
			}
		}
		
		/// <summary>
		/// Recursive form of SetSh that covers every descendant; SetNull uses it to reset the whole
		/// scroll view to the normal shader.
		/// </summary>
		private void SetShAll(Transform obj, Shader Sh)
		{
			foreach (Transform ob in obj)
			{
				if (ob.GetComponent<UI2DSprite>() != null)
				{
					ob.GetComponent<UI2DSprite>().shader = Sh;
				}
				
				if (ob.childCount > 0)
				{
					SetShAll(ob, Sh);
				}
			}
		}

		#region view
		private int V_timer_reposition = 0;

		// Update is called once per frame
		void Update ()
		{
			// Table and UList are resolved only in Awake_Script, so nothing runs before the first
			// Set, Set_show or OnDisable.
			if (!is_awaked)
			{
				return;
			}
			
			Obj_loading_closed.SetActive(false);
			// V_last_index of -1 means the table is empty. Otherwise the bottom loader follows the
			// last item's bottom edge and is kept active at 0.01 alpha.
			if (Table.V_last_index >= 0)
			{
				if (Obj_loading_top.activeSelf)
				{
					Obj_loading_top.SetActive(false);
				}
				Obj_loading_bottom.transform.localPosition = new Vector3(0, Table.items[Table.V_last_index].V_bottom, 0);
				
				Obj_loading_bottom.GetComponent<UIWidget>().alpha = 0.01f;
			}
			else
			{
				if (Obj_loading_top.activeSelf)
				{
					Obj_loading_top.SetActive(false);
				}
				if (Obj_loading_bottom.activeSelf)
				{
					Obj_loading_bottom.SetActive(false);
				}
			}
			
			int Max_page = 1;
			int low_index = 0;
			if (Table.V_last_index >= 0)
			{
				// Scans from the last item upward for the first one whose bottom lies above the
				// scroll window's bottom edge; that item's ID - 1 becomes low_index.
				for (int i = Table.V_last_index; i >= 0; i--)
				{
					if (Table.items[i].V_bottom > UList.V_scroll_bottom_x)
					{
						low_index = Table.items[i].ID - 1;
						break;
					}
				}
			}
			
			
			if (This_type == ShowType.Main)
			{
				if (!Button_goto.gameObject.activeSelf)
				{
					Button_goto.gameObject.SetActive(true);
				}
				
				int Current_page = 0;
				if (panel_data.page_size != 0)
				{
					
					// Despite the names, Max_page ends as the page at the scroll position and
					// Current_page as the total. Example: page_size 20, low_index 45, poster_count
					// 95 gives 45/20+1 = 3 and 94/20+1 = 5, so the label reads "3 / 5". A
					// page_size of 0 gives "0 / 0".
					Current_page = low_index / panel_data.page_size + 1;
					if (Current_page > Max_page)
					{
						Max_page = Current_page;
					}
					
					Current_page = (panel_data.poster_count - 1) / panel_data.page_size + 1;
				}
				else
				{
					Max_page = 0;
				}
				
				Button_goto.transform.Find("Label").GetComponent<UILabel>().text = Max_page.ToString() + " / " + Current_page.ToString();
				
			}
			else
			{
				if (Button_goto.gameObject.activeSelf)
				{
					Button_goto.gameObject.SetActive(false);
				}
			}
			
			// Set_show sets this to 5, so the list is repositioned on up to five frames while the
			// user is not dragging, which lets rows settle after their layout changes.
			if (V_timer_reposition > 0)
			{
				--V_timer_reposition;
				
				if (Table.V_last_index > -1 && !UList.transform.parent.GetComponent<UIScrollView>().isDragging)
				{
					// Content height from the first item's top to the last item's bottom. If it is
					// shorter than the panel's clip height, the list repositions from the first
					// item; otherwise it repositions to the last item.
					int Diff_pos = (int)(Table.items[0].V_top - Table.items[Table.V_last_index].V_bottom);
					if (Diff_pos < Table.transform.parent.GetComponent<UIPanel>().baseClipRegion.w)
					{
						UList.Reposition(1, 0);
					}
					else
					{
						UList.Reposition(-1, Table.V_last_index);
					}
				}
			}

			if (V_goto_my != 0)
			{
				if (This_type == ShowType.Main)
				{
					V_goto_my = 0;
				}

				Debug.Log("V_goto_my   не равен нулю!!");
				
				// Springing starts only when the table is taller than the scroll window; a list
				// that already fits just clears the request.
				if (UList.CheckCanGoto(V_goto_my, 20, 0))
				{
					int Table_size = (int)Table.DiffDistance();
					int Scroll_size = (int)(UList.V_scroll_top_x - UList.V_scroll_bottom_x);
					if (Table_size > Scroll_size)
					{
						Debug.Log("Пружиним к " + V_goto_my.ToString() + "  от " + UList.prev_goto_check.ToString() + "  до " + UList.post_goto_check.ToString());
						UList.V_goto = V_goto_my;
						UList.V_goto_from = UList.prev_goto_check;
						UList.V_goto_to = UList.post_goto_check;
						// Target position is half the clip height below centre plus 20 units.
						// Example: a clip height of 600 gives -280.
						UList.V_goto_pos = -UList.transform.parent.GetComponent<UIPanel>().baseClipRegion.w / 2f + 20f;
						
						UList.V_goto_way = 1;
					}
					
					V_goto_my = 0;
				}
			}
		}
		#endregion



		/// <summary>
		/// Looks up the component once through ActionManager's scene state and reuses it
		/// afterwards.
		/// </summary>
		public static UIMail_main inst
		{
			get
			{
				if (instValue == null)
				{
					instValue = ActionManager.Instance.State.GetSceneComponent<UIMail_main>();
				}
				return instValue;
			}
		}
		
		/// <summary>
		/// Returns true only when the game is in the Mail_main state and this object is active.
		/// With isClose it also fires a close: the back button's handler in Show mode, where
		/// Button_back is visible, and the close button's handler otherwise.
		/// </summary>
		public static bool CheckShown(bool isClose)
		{
			if (StateMachine.inst.state == StateMachine.GameState.Mail_main)
			{
				GameCore.UI.Mail_main.UIMail_main me = inst;
				if (me.gameObject.activeSelf)
				{
					if (isClose)
					{
						if(me.Button_back.gameObject.activeSelf)
						{
							EventDelegate.Execute(me.Button_back.onClick);
						}
						else
						{
							EventDelegate.Execute(me.Button_close.onClick);
						}
					}
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Meaningful only after Set_show has stored panel_data_show.
		/// </summary>
		public static int currentId
		{
			get
			{
				return inst.panel_data_show.id;
			}
		}
		
		bool is_awaked = false;

		/// <summary>
		/// One-time setup called from SetNull, not a Unity message. The is_awaked guard keeps the
		/// button listeners below from being added more than once. Table and UList both come from
		/// the same "Table" child of the scroll view.
		/// </summary>
		void Awake_Script()
		{
			if (is_awaked)
			{
				return;
			}
			is_awaked = true;
			
			if (Table == null)
			{
				Table = ScrollView_object.transform.Find("Table").GetComponent<UITable_Galvaro>();
			}
			if (UList == null)
			{
				UList = ScrollView_object.transform.Find("Table").GetComponent<UIUnlimitedList_Galvaro>();
			}
			
			// Stores the panel's starting localPosition.y in x and its clipOffset.y in y; SetNull
			// restores both so each open starts scrolled to the top.
			V_panel_y_null = new Vector2(UList.transform.parent.localPosition.y, UList.transform.parent.GetComponent<UIPanel>().clipOffset.y);
			
			// From a conversation, the back button reloads the thread list by calling Mail_main
			// again.
			EventDelegate.Add(Button_back.onClick, () => {
				AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
				
				ActionManager.Instance.GetComponent<ActionManager>().Mail_main();
				
			});
			
			// Submitting the input field sends the message through the write button's handler on
			// every platform except Android, where submit does nothing.
			EventDelegate.Add(WriteInput.onSubmit, () => {
				if (Application.platform == RuntimePlatform.Android)
				{
					return;
				}
				Debug.Log("123 send message");
				EventDelegate.Execute(WriteButton.onClick);
			});
			
			EventDelegate.Add(WriteButton.onClick, () => {
				SendPost();
			});
			
		}

	#region events
		void OnDisable()
		{
			// Clearing the origin here lets the next open capture a fresh return target for
			// CloseWindow.
			V_prev_scene = -5;

			SetNull();
		}
		
		private Vector2 V_panel_y_null = new Vector2(0, 0);
		
		/// <summary>
		/// Restores the scroll panel, replaces all 160 PDE slots with empty elements, resets
		/// shaders, prepares the list, grows it to V_max_array elements when it has no more than
		/// that, stops any SpringPanel motion, and removes the onCreateNew and onLoadRequest
		/// handlers. PDE_show is not cleared here, so Set_additional_show can merge with entries
		/// left in the same slot.
		/// </summary>
		private void SetNull()
		{
			Awake_Script();
			
			Avatar_num = 1;

			UList.transform.parent.localPosition = new Vector3(0, V_panel_y_null.x, 0);
			
			UList.transform.parent.GetComponent<UIPanel>().clipOffset = new Vector2(0, V_panel_y_null.y);
			
			for (int i = 0; i < V_max_array; i++)
			{
				PDE[i] = new PanelData_element();
	
			}
			
			SetShAll(ScrollView_object.transform, Sh_Noraml);

			UList.Preparetion();
			
			if (UList.A_elements.Length <= V_max_array)
			{
				UList.ResizeElements(V_max_array);
			}
			
			if (Table.transform.parent.GetComponent<SpringPanel>() != null)
			{
				Table.transform.parent.GetComponent<SpringPanel>().enabled = false;
			}
			
			UList.onCreateNew.Clear();
			
			
			UList.onLoadRequest.Clear();
		}
		#endregion
		
		/// <summary>
		/// Opens the receiver's profile; a receiver_id of 0 only plays the sound and logs.
		/// </summary>
		public void GoToPlayer()
		{
			AudioManager.PlaySound(AudioManager.SoundList.LinkClick);
			
			Debug.Log("переходим к игроку с ID " + panel_data_show.receiver_id.ToString());
			
			if (panel_data_show.receiver_id != 0)
			{
				GameCore.Common.ActionManager.RequestClass_add(GameCore.Common.ActionManager.RequestTypes.OtherProfile, panel_data_show.receiver_id);
			}
		}
		
		//просмотр почты. главный экран.
		public void Set(PanelData data)
		{
			GameCore.Tools.Log.Write("UIMail.Set");
			
			panel_data = data;
			// Only the first Set after the screen is disabled records where it was opened from.
			if (V_prev_scene == -5)
			{
				V_prev_scene = panel_data.V_prev_scene;
			}

            // Must run before the handlers below are added, because SetNull clears onCreateNew and
            // onLoadRequest.
            SetNull();
			This_type = ShowType.Main;

			Button_back.gameObject.SetActive(false);

			PanelOffsetY = PanelOffsetY_main;
			var region = ScrollView_object.GetComponent<UIPanel>().baseClipRegion;
			// Keeps the clip region's x, y and width, and only changes its height to the mode's
			// size.
			ScrollView_object.GetComponent<UIPanel>().baseClipRegion = new Vector4(region.x, region.y, region.z, PanelSizeY_main);

			GameCore.Data.GeneralPrefs.SetObjActive(WriteInput.gameObject, false);
			GameCore.Data.GeneralPrefs.SetObjActive(WriteButton.gameObject, false);

			EventDelegate.Add(UList.onCreateNew, () => {
				InitPostObject(UList.New_object, UList.index);
			});
			
			UList.Obj_prefab = Prefab_mail;
			
			if (data.poster_count > 0)
			{
				// Takes the smaller of the first and last post index, so pages work in either
				// order. Set_additional then builds rows only for indexes below V_id_first + 10;
				// with V_id_first 1, posts 1 to 10 are built now.
				UList.V_id_first = data.posts[0].index;

				if (data.posts[data.posts.Count - 1].index < UList.V_id_first)
				{
					UList.V_id_first = data.posts[data.posts.Count - 1].index;
				}
				
				UList.PanelOffsetY = PanelOffsetY;

				UList.Is_creating_mode = true;
				Set_additional(data);
				UList.Is_creating_mode = false;
				
				UList.Reposition(1, 1);

				if (L_empty.gameObject.activeSelf)
				{
					L_empty.gameObject.SetActive(false);
				}
			}
			else if (!L_empty.gameObject.activeSelf)
			{
				L_empty.gameObject.SetActive(true);
			}
			
			UList.onLoadRequest.Clear();
			int ps = data.page_size;
			EventDelegate.Add(UList.onLoadRequest, () => {
				
				// Example: load_from 19, load_way 1, ps 20 gives (19 + 2) / 20 + 1 = 2. ps is
				// copied from this page's data when the handler is made; a page_size of 0 would
				// make this division throw.
				int page = ((UList.load_from + 2 * UList.load_way) / ps) + 1;
				
				ActionManager.Instance.GetComponent<ActionManager>().Mail_main_add(page);
			});



			// The thread list offers only mark-all-read and delete-all-read.
			List<UIMail_main.ButtonType> C_btns = new List<ButtonType>();
			C_btns.Add(ButtonType.CheckAll);
			C_btns.Add(ButtonType.DelAll);

			InitFooter(C_btns);


			UList.Reposition(-1, 0);
			
			Title_label.text = I2.Loc.ScriptLocalization.mail_title_my;
		}
		
		//просмотр почты. диалог
		public void Set_show(PanelData_show data)
		{
			GameCore.Tools.Log.Write("UIMail.Set_show");
			
			panel_data_show = data;
			if (V_prev_scene == -5)
			{
				// When a conversation is opened first, CloseWindow later returns to that
				// receiver's profile.
				V_prev_scene = panel_data_show.receiver_id;
			}

			SetNull();
			This_type = ShowType.Show;

			Button_back.gameObject.SetActive(true);

			// Springing to new posts stays off while the initial rows are built and is turned back
			// on at the end of Set_show.
			UList.Is_spring_to_new = false;
			UList.Is_creating_mode = true;

			PanelOffsetY = PanelOffsetY_show;
			var region = ScrollView_object.GetComponent<UIPanel>().baseClipRegion;
			ScrollView_object.GetComponent<UIPanel>().baseClipRegion = new Vector4(region.x, region.y, region.z, PanelSizeY_show);

			GameCore.Data.GeneralPrefs.SetObjActive(WriteInput.gameObject, true);
			GameCore.Data.GeneralPrefs.SetObjActive(WriteButton.gameObject, true);


			// A receiver_id of 1 hides the input and write button and leaves the footer with no
			// buttons.
			SetWriteEnable(data.receiver_id != 1);
			
			EventDelegate.Add(UList.onCreateNew, () => {
				InitPostObject(UList.New_object, UList.index);
			});
			UList.Obj_prefab = Prefab_post;

			if (data.post_count > 0)
			{
				// Takes the larger of the first and last post index. Set_additional_show builds
				// rows only for indexes above V_id_last - 10; with V_id_last 50 that is posts 41
				// to 50.
				UList.V_id_last = data.posts[0].index;

				if (data.posts[data.posts.Count - 1].index > UList.V_id_last)
				{
					UList.V_id_last = data.posts[data.posts.Count - 1].index;
				}
				
				UList.PanelOffsetY = PanelOffsetY;

				UList.Is_creating_mode = true;
				Set_additional_show(data);
				UList.Is_creating_mode = false;

				if (L_empty.gameObject.activeSelf)
				{
					L_empty.gameObject.SetActive(false);
				}
			}
			else if (!L_empty.gameObject.activeSelf)
			{
				L_empty.gameObject.SetActive(true);
			}
			
			UList.onLoadRequest.Clear();
			int ps = data.page_size;
			int mail_id = data.id;
			// Loading upward (way -1) asks from the first row's ID + 1 and any other direction
			// from the last row's ID - 1. Both read Table.items, so the table must have rows when
			// the list fires this.
			EventDelegate.Add(UList.onLoadRequest, () => {
				int index = 0;

				int way = UList.load_way;
				if (way == -1)
				{
					index = Table.items[0].ID + 1;
				}
				else
				{
					index = Table.items[Table.V_last_index].ID - 1;
				}
				ActionManager.Instance.GetComponent<ActionManager>().Mail_main_show_add(mail_id, index, way);
			});
			
			UList.onNull.Clear();
			// When the list reports an empty state, the whole thread is requested again by its id.
			EventDelegate.Add(UList.onNull, () => {
				ActionManager.Instance.GetComponent<ActionManager>().Mail_main_show(mail_id);
			});



			List<UIMail_main.ButtonType> C_btns = new List<ButtonType>();
			if (data.receiver_id != 1)
			{
				C_btns.Add(ButtonType.Smiles);
				C_btns.Add(ButtonType.AddGift);
				C_btns.Add(ButtonType.DelThread);
				C_btns.Add(ButtonType.AddFriend);
				C_btns.Add(ButtonType.AddEnemy);
			}

			InitFooter(C_btns);


			
			UList.Is_spring_to_new = true;
			UList.Is_creating_mode = false;
						
			if (Table.V_last_index > -1)
			{
				UList.Reposition(-1, Table.V_last_index);
			}

			// Gives Update five frames of repositioning while the new rows finish their layout.
			V_timer_reposition = 5;

			Title_label.text = data.receiver_name;
		}
		
		/// <summary>
		/// Each post takes the slot that UList.SetFreeElement returns, with index - 1 and index + 1
		/// as neighbours, so thread-list indexes are assumed consecutive. Any arrival clears
		/// Is_wait_request, and V_id_last tracks the highest index seen.
		/// </summary>
		public void Set_additional(PanelData data)
		{
			foreach(PanelData_element Post in data.posts)
			{
				int index = UList.SetFreeElement(Post.index, Post.index - 1, Post.index + 1);
				PDE[index] = Post;
				
				if (UList.Is_creating_mode)
				{
					if (Post.index < UList.V_id_first + 10)
					{
						UList.AddObject(index);
					}
				}
				
				UList.Is_wait_request = false;
				if (UList.V_id_last < Post.index)
				{
					UList.V_id_last = Post.index;
				}
			}
		}
		
		public void Set_additional_show(PanelData_show data)
		{
			// Updates the avatar shading before the new posts are stored.
			if (data.Is_online)
			{
				Online_stat_sv = 1;
			}
			else
			{
				Online_stat_sv = -1;
			}
			
			foreach(PanelData_element_show Post in data.posts)
			{
				// "<br />" is replaced before the entities are unescaped, so an escaped "&lt;br
				// /&gt;" stays literal text instead of becoming a line break.
				Post.text = Post.text.Replace("<br />", "\n");
				Post.text = Post.text.Replace("&gt;", ">");
				Post.text = Post.text.Replace("&lt;", "<");

				// Conversation posts carry explicit neighbour links. When the slot already holds
				// the same post, a link of 0 in the new data is treated as unknown and the old
				// link is kept. Example: stored index_prev 12 and incoming 0 keeps 12.
				int index = UList.SetFreeElement(Post.index, Post.index_prev, Post.index_next);
				if (PDE_show[index] != null)
				{
					if (PDE_show[index].index == Post.index)
					{
						if (Post.index_prev == 0)
						{
							Post.index_prev = PDE_show[index].index_prev;
						}
						if (Post.index_next == 0)
						{
							Post.index_next = PDE_show[index].index_next;
						}
					}
				}
				PDE_show[index] = Post;
				
				if (UList.Is_creating_mode)
				{
					if (Post.index > UList.V_id_last - 10)
					{
						UList.AddObject(index);
					}
				}
				
				UList.Is_wait_request = false;
				if (UList.V_id_last < Post.index)
				{
					UList.V_id_last = Post.index;
				}
			}
		}
		
		/// <summary>
		/// Hides the input's first child and turns off its collider and the button's isEnabled
		/// before hiding both objects, so a hidden input takes no clicks.
		/// </summary>
		private void SetWriteEnable(bool can_write)
		{
			GameCore.Data.GeneralPrefs.SetObjActive(WriteInput.transform.GetChild(0).gameObject, can_write);
			WriteInput.GetComponent<BoxCollider>().enabled = can_write;
			WriteButton.GetComponent<UIButton>().isEnabled = can_write;
			WriteInput.gameObject.SetActive(can_write);
			WriteButton.gameObject.SetActive(can_write);
		}
		
		//Дополнительные кнопки
		private void InitFooter(List<UIMail_main.ButtonType> btns)
		{
			// Shared "no" action for every confirmation dialog: it only plays the click sound.
			System.Action cback_no = null;
			cback_no = () => {
				AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			};
			
			// Every footer child is hidden first; a null list therefore leaves the footer empty.
			foreach(Transform ob in Obj_footer.transform)
			{
				
				if (ob.gameObject.activeSelf)
				{
					ob.gameObject.SetActive(false);
				}
			}
			
			if (btns == null)
			{
				return;
			}
			
			// The thread id is captured for the delete, friend and blacklist actions; in Main mode
			// it stays -1, and their id > 0 checks make them do nothing.
			int id = -1;
			if (This_type == ShowType.Show)
			{
				id = panel_data_show.id;
			}

			Transform[] Trans = new Transform[btns.Count];
			for (int i = 0; i < btns.Count; i++)
			{
				System.Action cback = null;

				if (btns[i] == ButtonType.CheckAll)
				{
					Trans[i] = Obj_footer.transform.Find("Button_CheckAll");

					string descr = I2.Loc.ScriptLocalization.Get("mail.checkedAsRead");
					System.Action cback_yes = null;
					// After the request is queued, the unread badges already on screen are hidden
					// at once without waiting for a reload.
					cback_yes = () => {
						AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
						
						ActionManager.Instance.GetComponent<ActionManager>().Mail_main_check_all();
						
						Check_all_read();
					};
					
					cback = () => {
						AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
						
						ActionManager.Instance.ShowYesNo(descr, cback_yes, cback_no, true);
					};
				}
				else if (btns[i] == ButtonType.DelThread)
				{
					Trans[i] = Obj_footer.transform.Find("Button_DelThread");
					
					string descr = I2.Loc.ScriptLocalization.Get("mail.deleteOne");
					System.Action cback_yes = null;
					cback_yes = () => {
						if (id > 0)
						{
							AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
							
							ActionManager.RequestClass_add(ActionManager.RequestTypes.Mail_Delete, id);
						}
					};
					
					cback = () => {
						AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
						
						ActionManager.Instance.ShowYesNo(descr, cback_yes, cback_no, true, false);
					};
					
				}
				else if (btns[i] == ButtonType.AddGift)
				{
					Trans[i] = Obj_footer.transform.Find("Button_Gift");
				}
				else if (btns[i] == ButtonType.Smiles)
				{
					Trans[i] = Obj_footer.transform.Find("SmileButton");
				}
				else if (btns[i] == ButtonType.AddFriend)
				{
					Trans[i] = Obj_footer.transform.Find("Button_AddFriend");
					
					string descr = I2.Loc.ScriptLocalization.Get("mail.addToFriends");
					string mini_descr = I2.Loc.ScriptLocalization.Get("mail.addToFriends.Descr");
					System.Action cback_yes = () => {
						if (id > 0)
						{
							AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
							
							ActionManager.Instance.Mail_add_friend(id, true);
						}
					};
					
					cback = () => {
						AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
						
						ActionManager.Instance.ShowYesNo2(descr, mini_descr, 0.4f, cback_yes, cback_no, true);
					};
				}
				else if (btns[i] == ButtonType.AddEnemy)
				{
					Trans[i] = Obj_footer.transform.Find("Button_AddEnemy");
					
					string descr = I2.Loc.ScriptLocalization.Get("mail.addToBlackList");
					string mini_descr = I2.Loc.ScriptLocalization.Get("mail.addToBlackList.Descr");
					System.Action cback_yes = null;
					cback_yes = () => {
						if (id > 0)
						{
							AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
							
							ActionManager.RequestClass_add(ActionManager.RequestTypes.Mail_Add_BlackList, true, id);
						}
					};
					
					cback = () => {
						AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
						
						ActionManager.Instance.ShowYesNo2(descr, mini_descr, 0.4f, cback_yes, cback_no, true);
					};
				}
				else if (btns[i] == ButtonType.DelAll)
				{
					// Shares the DelThread button object but with delete-all text and a request to
					// delete all read mail.
					Trans[i] = Obj_footer.transform.Find("Button_DelThread");
					
					string descr = I2.Loc.ScriptLocalization.Get("mail.deleteAll");
					System.Action cback_yes = null;
					cback_yes = () => {
						AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
						
						ActionManager.RequestClass_add(ActionManager.RequestTypes.Mail_DeleteAllRead);
					};
					
					cback = () => {
						AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
						
						ActionManager.Instance.ShowYesNo(descr, cback_yes, cback_no, true, false);
					};
					
				}
				
				// Existing onClick handlers are cleared before one is added, so repeated
				// InitFooter calls do not stack handlers. The smile button's onClick is left as it
				// is.
				if (btns[i] != ButtonType.Smiles)
				{
					Trans[i].GetComponent<UIButton>().onClick.Clear();
					
					if (btns[i] == ButtonType.AddGift)
					{
						EventDelegate.Add(Trans[i].GetComponent<UIButton>().onClick, () => {
							AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
							
							UIMail_Gifts.inst.Show();
						});
					}
					else
					{
						// cback is declared inside the loop, so each button's closure keeps its
						// own action.
						EventDelegate.Callback Event_click = () => {
							cback();
						};
						
						EventDelegate.Add(Trans[i].GetComponent<UIButton>().onClick, Event_click);
					}
				}
				
				if (!Trans[i].gameObject.activeSelf)
				{
					Trans[i].gameObject.SetActive(true);
				}
				// Centres the buttons 100 units apart. Example: with 5 buttons, i = 0 gives (0 -
				// 2) * 100 = -200 and i = 4 gives 200; with 2 buttons they sit at -50 and 50.
				Trans[i].localPosition = new Vector3((i - (btns.Count - 1) / 2f) * 100, Trans[i].localPosition.y, 0);
			}
		}
		
		/// <summary>
		/// BG is the unread-count badge that InitPostObject shows.
		/// </summary>
		private void Check_all_read()
		{
			foreach (Transform ob in Table.transform)
			{
				if (ob.Find("BG").gameObject.activeSelf)
				{
					ob.Find("BG").gameObject.SetActive(false);
				}
			}
		}
		
		/// <summary>
		/// Main mode goes to the own profile; Show mode goes back to the thread list.
		/// </summary>
		private void ReturnButton()
		{
			if (This_type == ShowType.Main)
			{
				GameCore.Common.ActionManager.RequestClass_add(GameCore.Common.ActionManager.RequestTypes.ProfileMain);
			}
			else
			{
				ActionManager.Instance.GetComponent<ActionManager>().Mail_main();
			}
		}
		
		void SetOffset()
		{
			UIPanel panel = Table.transform.parent.GetComponent<UIPanel>();
			// Keeps the clip window aligned with the moved panel. Example: panel y -100 and
			// PanelOffsetY 30 give clipOffset y 130.
			panel.clipOffset = new Vector2(0, -Table.transform.parent.localPosition.y + PanelOffsetY);
		}

	#region init
		/// <summary>
		/// Row builder called through UList.onCreateNew for a list slot index; it reads PDE in Main
		/// mode and PDE_show in Show mode. It returns early when the object lacks the children the
		/// current mode needs.
		/// </summary>
		void InitPostObject(GameObject Obj, int index, bool show_avatar = true)
		{
			if (This_type == ShowType.Main)
			{
				if (Obj.transform.Find("L_name") == null) return;
				if (Obj.transform.Find("L_name").GetComponent<UILabel>() == null) return;
				
				Obj.transform.Find("L_name").GetComponent<UILabel>().text = (PDE[index].name);
				Obj.transform.Find("L_time").GetComponent<UILabel>().text = (PDE[index].date);
				
				Obj.transform.Find("L_message").GetComponent<UILabel>().text = (PDE[index].text);
				
				Obj.GetComponent<UIButton>().onClick.Clear();
				int id = PDE[index].id;
				EventDelegate.Add(Obj.GetComponent<UIButton>().onClick, () => {
					AudioManager.PlaySound(AudioManager.SoundList.LinkClick);
					
					ActionManager.Instance.GetComponent<ActionManager>().Mail_main_show(id);
				});
				
				// Avatar strings of one character or fewer are skipped and the row keeps its
				// current image.
				if (PDE[index].avatar.Length > 1)
				{
					if (show_avatar)
					{
						ActionManager.Instance.State.TUT_Mnaiken.GetSmallAvatar(Obj.transform.Find("BG_round").Find("IMG").GetComponent<UI2DSprite>(), PDE[index].avatar);
						
						Avatar_num++;
					}
				}

				// An unread_post of 0 hides the badge; any other count is shown on it.
				if (PDE[index].unread_post == 0)
				{
					GameCore.Data.GeneralPrefs.SetObjActive(Obj.transform.Find("BG").gameObject, false);
				}
				else
				{
					if (!Obj.transform.Find("BG").gameObject.activeSelf)
					{
						Obj.transform.Find("BG").gameObject.SetActive(true);
					}
					Obj.transform.Find("BG").Find("Label").GetComponent<UILabel>().text = PDE[index].unread_post.ToString();
				
				}
			}
			else if (This_type == ShowType.Show)
			{
				Transform TranAnchor;

				// Messages wrap at 370 units, a gift post is at least 220 wide, and each side's
				// text edge sits 190 units from the centre.
				int Text_max_width = 370;
				int Image_min_whith = 220;
				float Pos_X = 190;
				
				if (Obj.transform.Find("me") == null) return;
				if (Obj.transform.Find("oponent") == null) return;
				
				if (!Obj.transform.Find("oponent").gameObject.activeSelf)
				{
					Obj.transform.Find("oponent").gameObject.SetActive(true);
				}
				if (!Obj.transform.Find("me").gameObject.activeSelf)
				{
					Obj.transform.Find("me").gameObject.SetActive(true);
				}
				
				// The "me" label is reset to a blank free-size label before either side is chosen,
				// so a recycled row does not keep old width or text.
				Obj.transform.Find("me").Find("L_message").GetComponent<UILabel>().leftAnchor.absolute = -Text_max_width - 20;
				Obj.transform.Find("me").Find("L_message").GetComponent<UILabel>().ResetAnchors();
				Obj.transform.Find("me").Find("L_message").GetComponent<UILabel>().UpdateAnchors();
				Obj.transform.Find("me").Find("L_message").localPosition = new Vector3(-Pos_X, 12, 0);
				Obj.transform.Find("me").Find("L_message").GetComponent<UILabel>().overflowMethod = UILabel.Overflow.ResizeFreely;
				Obj.transform.Find("me").Find("L_message").GetComponent<UILabel>().text = " ";
				
				if (PDE_show[index].me)
				{
					if (Obj.transform.Find("oponent").gameObject.activeSelf)
					{
						Obj.transform.Find("oponent").gameObject.SetActive(false);
					}
					TranAnchor = Obj.transform.Find("me");
				}
				else
				{
					if (Obj.transform.Find("me").gameObject.activeSelf)
					{
						Obj.transform.Find("me").gameObject.SetActive(false);
					}
					TranAnchor = Obj.transform.Find("oponent");
				}
				
				TranAnchor.Find("L_message").GetComponent<UILabel>().overflowMethod = UILabel.Overflow.ResizeFreely;
				TranAnchor.Find("L_message").GetComponent<UILabel>().text = PDE_show[index].text;
				TranAnchor.Find("L_message").GetComponent<UILabel>().AssumeNaturalSize();

				// The long-press component receives the raw post text before any gift line breaks
				// are added.
				var Long_Lable = TranAnchor.transform.Find("L_message").GetComponent<EvnoNor.GalvaroLongPress>();
				Long_Lable.onClick.Clear();
				Long_Lable.itemTag = PDE_show[index].text;
				
				//если есть подарок
				if (PDE_show[index].gift_in_post >= 0)
				{
					GameCore.Data.GeneralPrefs.SetObjActive(TranAnchor.Find("Spr_gift").gameObject);
					TranAnchor.Find("Spr_gift").GetComponent<UI2DSprite>().sprite2D = GiftsManager.GetGiftSprite(PDE_show[index].gift_in_post);
					
					//эти два условия производят смещение с учетом подарка
					if (!string.IsNullOrEmpty(PDE_show[index].text))
					{
						// Leading line breaks push the text below the gift sprite: five when there
						// is text, three when the post is only a gift.
						TranAnchor.Find("L_message").GetComponent<UILabel>().text = ("\n\n\n\n\n" + TranAnchor.Find("L_message").GetComponent<UILabel>().text);
					}
					else
					{
						TranAnchor.Find("L_message").GetComponent<UILabel>().text = ("\n\n\n" + TranAnchor.Find("L_message").GetComponent<UILabel>().text);
					}
				}
				else
				{
					if (TranAnchor.Find("Spr_gift").gameObject.activeSelf)
					{
						TranAnchor.Find("Spr_gift").gameObject.SetActive(false);
					}
				}
				
				Obj.GetComponent<FENNOVO_init_BBcodes>().UList = UList;
				Obj.GetComponent<FENNOVO_init_BBcodes>().Label = TranAnchor.Find("L_message").gameObject;
				Obj.GetComponent<FENNOVO_init_BBcodes>().is_only_smiles = true;
				// Only-smiles handling is switched on for author ids above 1; for ids of 1 or
				// below the flag is then cleared.
				Obj.GetComponent<FENNOVO_init_BBcodes>().SwitchOnlySmiles(PDE_show[index].author_id > 1);

				if (PDE_show[index].author_id <= 1)
				{
					Obj.GetComponent<FENNOVO_init_BBcodes>().is_only_smiles = false;
				}
				
				Obj.GetComponent<FENNOVO_init_BBcodes>().FreeSizeText(Text_max_width);
				
				//если есть подарок. Ставим мин размер текста, если надо увеличиваем
				if (PDE_show[index].gift_in_post >= 0)
				{
					UILabel L_post = TranAnchor.Find("L_message").GetComponent<UILabel>();
					L_post.overflowMethod = UILabel.Overflow.ResizeHeight;
					// A gift post whose text is narrower than 220 is widened to 220 so the gift
					// picture fits above it.
					if (L_post.width < Image_min_whith)
					{
						L_post.width = Image_min_whith;
					}
					
					L_post.UpdateNGUIText();
				}
				
				TranAnchor.Find("L_message").GetComponent<UILabel>().pivot = UIWidget.Pivot.TopLeft;
				
				TranAnchor.Find("L_message").GetComponent<UILabel>().UpdateNGUIText();

				//выравниваем в зависимости от того кто говорит
				if (PDE_show[index].me)
				{
					// The player's messages are right-aligned so their right edge sits at x = 190.
					// Example: width 150 gives x 40. Labels taller than 30 sit at y 25 and shorter
					// ones at y 14.
					if (TranAnchor.Find("L_message").GetComponent<UILabel>().height > 30)
					{
						TranAnchor.Find("L_message").transform.localPosition = new Vector3(Pos_X - TranAnchor.Find("L_message").GetComponent<UILabel>().width, 25, 0);
					}
					else
					{
						TranAnchor.Find("L_message").transform.localPosition = new Vector3(Pos_X - TranAnchor.Find("L_message").GetComponent<UILabel>().width, 14, 0);
					}
				}
				else
				{
					if (TranAnchor.Find("L_message").GetComponent<UILabel>().height > 30)
					{
						TranAnchor.Find("L_message").transform.localPosition = new Vector3(-Pos_X, 25, 0);
					}
					else
					{
						TranAnchor.Find("L_message").transform.localPosition = new Vector3(-Pos_X, 14, 0);
					}
				}
				
				
				TranAnchor.Find("L_time").GetComponent<UILabel>().text = PDE_show[index].date;
				
				
				Obj.GetComponent<FENNOVO_init_BBcodes>().OnDisableEvent.Clear();
				// When the row is disabled its label goes back to a blank free-size label, so a
				// reused row starts measuring from empty text.
				EventDelegate.Add(Obj.GetComponent<FENNOVO_init_BBcodes>().OnDisableEvent, () => {
					TranAnchor.transform.Find("L_message").GetComponent<UILabel>().overflowMethod = UILabel.Overflow.ResizeFreely;
					TranAnchor.transform.Find("L_message").GetComponent<UILabel>().text = " ";
				});
				
				// Refreshes anchors four levels deep after the label size changed; widgets nested
				// deeper are not refreshed here.
				foreach (Transform ob in Obj.transform)
				{
					if (ob.GetComponent<UIWidget>() != null)
					{
						ob.GetComponent<UIWidget>().ResetAnchors();
						ob.GetComponent<UIWidget>().UpdateAnchors();
					}
					
					foreach (Transform ob1 in ob)
					{
						if (ob1.GetComponent<UIWidget>() != null)
						{
							ob1.GetComponent<UIWidget>().ResetAnchors();
							ob1.GetComponent<UIWidget>().UpdateAnchors();
						}
						
						foreach (Transform ob2 in ob1)
						{
							if (ob2.GetComponent<UIWidget>() != null)
							{
								ob2.GetComponent<UIWidget>().ResetAnchors();
								ob2.GetComponent<UIWidget>().UpdateAnchors();
							}
							
							foreach (Transform ob3 in ob2)
							{
								if (ob3.GetComponent<UIWidget>() != null)
								{
									ob3.GetComponent<UIWidget>().ResetAnchors();
									ob3.GetComponent<UIWidget>().UpdateAnchors();
								}
							}
						}
					}
				}
				
				UIWidget DragLabel = Obj.transform.Find("DragIt").GetComponent<UIWidget>();
				// The drag area follows the message: its bottom is 30 below the label's bottom and
				// its top 55 above the label's top.
				DragLabel.bottomAnchor.target = DragLabel.topAnchor.target = TranAnchor.Find("L_message");
				DragLabel.bottomAnchor.relative = 0;
				DragLabel.bottomAnchor.absolute = -30;
				DragLabel.topAnchor.relative = 1;
				DragLabel.topAnchor.absolute = 55;
				DragLabel.ResetAnchors();
				DragLabel.UpdateAnchors();
				
				
				// The player's own posts use the player's avatar and the other side's posts use
				// the thread avatar from panel_data_show.
				string s_temp = GameCore.Data.Player.str_avatar;
				//если это не мы, то есть если автор в диалоге mailsList->receiver_id->avatar
				if (!PDE_show[index].me)
				{
					s_temp = panel_data_show.avatar;
				}
				
				if (s_temp.Length > 1)
				{
					if (show_avatar)
					{
						ActionManager.Instance.State.TUT_Mnaiken.GetSmallAvatar(TranAnchor.transform.Find("BG_round").Find("IMG").GetComponent<UI2DSprite>(), s_temp);
						
						Avatar_num++;
					}
				}
				
				// Lays the table out again because this row's height has just changed.
				Table.LocalReposition();
			}
			
			
		}
	#endregion
	
		private void SendPost()
		{
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			
			// Messages under two characters show a tooltip and are not sent; the input keeps its
			// text in that case.
			if (WriteInput.value.Length < 2)
			{
				GameCore.UI.Tooltip.UITooltip.Show(I2.Loc.ScriptLocalization.Get("message.veryShortMessage"));
			}
			else
			{
				// The post goes to the open thread's id and the input is cleared after the
				// request.
				ActionManager.Instance.GetComponent<ActionManager>().Mail_main_send_post(panel_data_show.id, WriteInput.value);
				
				WriteInput.value = null;
			}
		}
		
		public void CloseWindow()
		{
            AudioManager.PlaySound(AudioManager.SoundList.Close);
			
			if (V_prev_scene == -2 || V_prev_scene == -5)
			{
				ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
			}
			else if (V_prev_scene == -1)
			{
				ActionManager.RequestClass_add(ActionManager.RequestTypes.ProfileMain_Fast);
			}
			else
			{
				ActionManager.RequestClass_add(ActionManager.RequestTypes.OtherProfile, V_prev_scene);
			}
		}
		
		public void OnSmileBtn()
		{
			// Opens the smile panel aimed at the message input field.
			UISmilePanel.Inst.OnActive(WriteInput);
		}
		
		
		/// <summary>
		/// Thread-list page data for Set; page_size drives the page label and page requests, and
		/// V_prev_scene is copied into the screen's return target on first open.
		/// </summary>
		public class PanelData
		{
			public int poster_count;
			public System.Collections.Generic.List<PanelData_element> posts = new System.Collections.Generic.List<PanelData_element>();
			public int page_size;


			public int V_prev_scene;
		}
		
		/// <summary>
		/// One thread row in the thread list. index is its position in the list, and unread_post is
		/// the number shown on the badge. avatar defaults to empty so InitPostObject's length check
		/// does not meet null by default.
		/// </summary>
		public class PanelData_element
		{
			public int id;
			public int index;
			public string name;
			public string text;
			public string date;
			public string avatar = string.Empty;
			public bool is_system;
			public bool is_online;
			public bool is_read;
			public int unread_post;
		}
		
		
		/// <summary>
		/// Conversation page data for Set_show; a receiver_id of 1 turns off writing and every
		/// footer action.
		/// </summary>
		public class PanelData_show
		{
			public int id;
			public int post_count;
			public System.Collections.Generic.List<PanelData_element_show> posts = new System.Collections.Generic.List<PanelData_element_show>();
			public int page_size;
			public bool show_form;
			
			//данные о говорящем о игроке
			public int receiver_id;
			public string receiver_name;
			public string receiver_lang;
			public bool Is_online;
			public string avatar = string.Empty;
			public int gift_id = -1;
			public int gift_gold;
		}
		/// <summary>
		/// One conversation post. index_prev and index_next link neighbours, with 0 meaning unknown
		/// during merges. gift_in_post is -1 for no gift; 0 or more selects a gift sprite.
		/// </summary>
		public class PanelData_element_show
		{
			public int id;
			public int index;
			public int index_next;
			public int index_prev;
			public int author_id;
			public string text;
			public string author_name;
			public string date;
			public bool me;
			public int gift_in_post = -1;
		}

		/// <summary>
		/// Slot count for both PDE arrays and the size SetNull grows the list to.
		/// </summary>
		private const int V_max_array = 160;

		/// <summary>
		/// Indexed by the slot numbers UList.SetFreeElement returns, not by post index.
		/// </summary>
		private PanelData_element[] PDE = new PanelData_element[V_max_array];
		
		private PanelData_element_show[] PDE_show = new PanelData_element_show[V_max_array];
		
		private PanelData panel_data;
		public PanelData_show panel_data_show;
	}
}

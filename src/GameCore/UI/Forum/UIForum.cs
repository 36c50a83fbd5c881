/*
 * Drives the forum screen in three views: a root list of forums, a paged list of threads in one
 * forum, and a paged list of messages in one thread. Callers pass server data to Set,
 * Set_ForumShow or Set_ThreadShow. Each of these first calls SetNull to reset the slot arrays and
 * the UList handlers. Later pages arrive through Set_additional_threads and
 * Set_additional_messages, which store data in slots that InitPostObject renders whenever UList
 * hands it a row. Update runs every frame to keep the scroll view, the closed-thread banner, the
 * page indicator and any pending jump (the V_GoTo fields) in step with what is loaded. A static
 * stack of thread ids lets the return button go back to threads opened through links.
 */
using UnityEngine;
using GameCore.Common;
using GameCore.UI;
using I2.Loc;
using GameCore.Net;
using GameCore.Data;
using System.Collections.Generic;
using GameCore.Tools.FENNOVO;
using GameCore.UI.Common;
using GameCore.UI.Tooltip;
using EvnoNor;

namespace GameCore.UI.Forum
{
	/// <summary>
	/// Основной класс форумов
	/// </summary>
	public class UIForum : MonoBehaviour, UIRootNode
    {
        /// <summary>
        /// Тип отображения форума
        /// </summary>
        private enum ShowType
        {
            /// <summary>
            /// Main is the root list built by Set, Forum is a paged thread list and Thread is a
            /// paged message list; Update, InitPostObject and CheckMessageId branch on which one is
            /// current.
            /// </summary>
            Main = 0,
            Forum = 1,
            Thread = 2
        }

        /// <summary>
        /// Типы кнопок на форме
        /// </summary>
        private enum ButtonType
        {
            /// <summary>
            /// InitFooter maps each value to the footer child named "Button_" plus the value name.
            /// The position of a value in the list passed to InitFooter decides its horizontal
            /// slot.
            /// </summary>
            CrThread = 0,
            CrQuestion = 1,
            CheckAll = 2,
            CrMessage = 3,
            DelThread = 4,
            PinThread = 5,
            CloseThread = 6,
            ProtectThread = 7,
            EditTopic = 8,
        }

        /// <summary>
        /// Cached by the inst getter on first use; while it is null, each access looks the
        /// component up again through ActionManager.
        /// </summary>
        private static UIForum instValue;
        /// <summary>
        /// Added to the negated panel position in SetOffset, and copied to UList.PanelOffsetY when
        /// Update hands over a pending jump.
        /// </summary>
        public float PanelOffsetY = -35;
        /// <summary>
        /// Update copies ForumAdvertInput's value into this input whenever the two underlying
        /// labels show different text.
        /// </summary>
        public UIInput HelpForumAdvertInputLabel;
        public UIInput ForumAdvertInput;
        /// <summary>
        /// Set by UpdateBanMessgae, and only when it gets a non-empty message. While it is
        /// non-empty, InitPostObject hides the reply arrow on every message.
        /// </summary>
        private string Denied_Msg = string.Empty;
        /// <summary>
        /// Copied from the view data by Set_ForumShow and Set_ThreadShow. In ReturnButton and
        /// ReturnButtonClan, -1 means go back to the top-level forum list; any other value is
        /// opened as a forum.
        /// </summary>
        private int parent_id = -2;
        /// <summary>
        /// When true and clanId is 0 or more, the close and return buttons lead back to the clan
        /// screen instead of the main menu or the plain forum list.
        /// </summary>
        public bool IsClanForum = false;

		/// <summary>
		/// Тип отображения на форуме
		/// </summary>
		private ShowType This_type = ShowType.Main;

        /// <summary>
        /// Lazily resolved singleton. Static helpers such as CheckShown and GoToTopicLink reach the
        /// scene component through this getter.
        /// </summary>
        public static UIForum inst
        {
            get
            {
                if (instValue == null)
                    instValue = ActionManager.Instance.State.GetSceneComponent<UIForum>();
                return instValue;
            }
        }

        /// <summary>
        /// Returns true only while the state machine is in the Forum state and the component's
        /// object is active. With isClose set, it also fires the return button's handlers if that
        /// button is visible, otherwise the close button's handlers, so one back action steps up a
        /// level before leaving the screen.
        /// </summary>
        public static bool CheckShown(bool isClose)
        {
            if (StateMachine.inst.state == StateMachine.GameState.Forum && inst.gameObject.activeSelf)
            {
                if (isClose)
                {
                    if (inst.Button_return.gameObject.activeSelf)
                        EventDelegate.Execute(inst.Button_return.onClick);
                    else
                        EventDelegate.Execute(inst.Button_close.onClick);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each time the screen is enabled, the return-to-thread stack starts empty.
        /// </summary>
        void OnEnable()
        {
            clearLastTopics();
        }

        /// <summary>
        /// Работа с SmilePad
        /// </summary>
        public GameObject Obj_BB_prefab;
		public GameObject Obj_smile_panel;
		/// <summary>
		/// Text field that the smile buttons wired in Awake_Script append to. Activate_Add_Message
		/// sets it to the message field; until then it is null and smile clicks do nothing.
		/// </summary>
		UIInput Input_smile;
		
        /// <summary>
        /// Основные кнопки
        /// </summary>
		#region
		public UIButton Button_close;
		/// <summary>
		/// Hidden in the root view by Set and shown by Set_ForumShow and Set_ThreadShow.
		/// </summary>
		public UIButton Button_return;
        /// <summary>
        /// Its click handler is replaced in Set_ForumShow and Set_ThreadShow, so it jumps between
        /// the two ends of whichever list is shown. Update writes the "current / last page" text
        /// onto its Label child.
        /// </summary>
        public UIButton Button_goto;
        public UIButton Button_write_message_smiles;
        /// <summary>
        /// Параметры виджетов
        /// </summary>
        public UITable_Galvaro Table;
		/// <summary>
		/// Recycling list used by the Forum and Thread views. It asks for more pages through
		/// onLoadRequest and for a row to be filled through onCreateNew; SetNull clears both
		/// handler lists before each view registers its own.
		/// </summary>
		public UIUnlimitedList_Galvaro UList;
		public UIScrollView ScrollV;
		public UIPanel PanL;
		/// <summary>
		/// Row prefab for forums and threads. Set instantiates it directly into Table, the Forum
		/// view hands it to UList, and InitPostObject copies its Text colour back onto reused rows.
		/// </summary>
		public GameObject Prefab_object_main;
		public GameObject Prefab_message;
		public GameObject Prefab_vote;
		/// <summary>
		/// Объекты
		/// </summary>
		public UILabel NameLabel;
        /// <summary>
        /// Enabled after a Forum or Thread view is built only if Table holds no items (V_last_index
        /// below 0); SetNull disables it again.
        /// </summary>
        public UILabel EmptyLabel;
        /// <summary>
        /// Shown instead of Obj_footer in the root view and whenever UpdateBanMessgae gets a
        /// non-empty message.
        /// </summary>
        public GameObject Obj_footer_null;
		public GameObject Obj_footer;
		public GameObject Obj_add_new_message;
		public GameObject Obj_add_new_thread;
		public GameObject Obj_add_new_thread_vote;
        public UILabel labelBtnThreadForm;
        /// <summary>
        /// Closed-thread banner. Update shows it only while the last message is loaded and keeps it
        /// 40 units below that row; SetThreadButtons sets its text.
        /// </summary>
        public GameObject Obj_loading_closed;


		public GameObject Message_Girl;
		/// <summary>
		/// Thread icons are picked in this priority order: forum, then closed, then attached, then
		/// read, and finally unread. CheckedAll swaps unread icons for Spr_thread.
		/// </summary>
		public Sprite Spr_forum;
		public Sprite Spr_thread;
		public Sprite Spr_thread_unread;
		public Sprite Spr_thread_attached;
		public Sprite Spr_locked_thread;

		/// <summary>
		/// Shown to players with rights of 1 or more each time a view is set.
		/// </summary>
		public GameObject objModerHalpMessage;

		/// <summary>
		/// Shown only in the Thread view. Set_ThreadShow stores a BB-code link to the current topic
		/// in it, with a clan form when clanId is above 0.
		/// </summary>
		[SerializeField]
		private FENNOVO.FENNOVO_CopyLink linkButton;
        #endregion

		/// <summary>
		/// Проверка на то, был ли введен скрипт
		/// </summary>
		private bool Is_awaked = false;
		/// <summary>
		/// Отслеживает тип сообщения
		/// </summary>
		private int[] V_array_type = new int[V_max_array];
		/// <summary>
		/// Массив на 160 обьектов
		/// </summary>
		const int V_max_array = 160;
		/// <summary>
		/// Отслеживает последний элемент, добавленный в очередь из-за 
		/// запроса с сервера
		/// </summary>
		private int V_last_id = 0;

		private bool Is_empty_add = false;
		/// <summary>
		/// Set by the delete, close and open confirmations in InitFooter. The next direct call to
		/// SetThreadButtons consumes it and jumps to the last message; SetNull clears it.
		/// </summary>
		private bool Is_control_set = false;
		/// <summary>
		/// Index of the entry to scroll to, or -1 when no jump is pending. V_GoTo_from and
		/// V_GoTo_to bound a window of at most 15 indexes that must all be loaded before Update
		/// hands the jump to UList.
		/// </summary>
		private int V_GoTo = -1;
		private int V_GoTo_from = -1;
		private int V_GoTo_to = -1;
		/// <summary>
		/// The x part holds the list panel's local y position and the y part its clip offset y,
		/// both captured once in Awake_Script and restored by SetNull.
		/// </summary>
		private Vector2 V_panel_y_null = Vector2.zero;
		/// <summary>
		/// Slot returned by the last UList.SetFreeElement call. The same number indexes
		/// V_array_type, A_threads and A_messages.
		/// </summary>
		private int Memory_index = -1;

		/// <summary>
		/// Данные для топиков
		/// </summary>
		private PanelData_Element_threads[] A_threads = new PanelData_Element_threads[V_max_array];
		/// <summary>
		/// Данные для сообщений
		/// </summary>
		private PanelData_Element_messages[] A_messages = new PanelData_Element_messages[V_max_array];

		/// <summary>
		/// Данные панели для показа форума
		/// </summary>
		private PanelData panel_data = null;
		/// <summary>
		/// Данные панели для показа форума
		/// </summary>
		private PanelDataEditThread panel_data_edit_thread = null;
		/// <summary>
		/// Данные панели для показа форума
		/// </summary>
		private PanelData_ForumShow panel_data_forum_show = null;
		/// <summary>
		/// Данные панели для показа форума
		/// </summary>
		private PanelData_ThreadShow panel_data_thread_show = null;


		/// <summary>
		/// Структура для переносимых данных
		/// </summary>
		public class PanelData
        {
            /// <summary>
            /// Copied to the static clanId by Set, so later links and the close and return buttons
            /// know which clan forum is open.
            /// </summary>
            public int clan_id;
			public List<PanelData_Element_threads> threads;
		}
        /// <summary>
        /// Структура для переносимых данных
        /// </summary>
        public class PanelDataEditThread
        {
            /// <summary>
            /// Both ids are sent back with the edited name and text by the save handler of
            /// Activate_Edit_Thread.
            /// </summary>
            public int thread_id;
            public int message_id;
            public string thread_name;
            public string message;
        }
        /// <summary>
        /// Структура для переносимых данных
        /// </summary>
        public class PanelData_ForumShow
		{
            /// <summary>
            /// Becomes the screen's parent_id; -1 makes the return button go to the top-level list.
            /// </summary>
            public int parent_id = -1;
            public int id;
            public string name;
			public string Denied_message = string.Empty;
			/// <summary>
			/// page_size divides every page calculation in Update, onLoadRequest and the goto
			/// buttons, so it is expected to be non-zero.
			/// </summary>
			public int page;
            public int page_size;
            public bool can_create;
            /// <summary>
            /// Total number of threads in the forum. The jump code treats it as the index of the
            /// last entry, and Set_threads_max updates it.
            /// </summary>
            public int thread_count;
			public List<PanelData_Element_threads> threads;
        }

		/// <summary>
		/// Структура для переносимых данных
		/// </summary>
        public class PanelData_ThreadShow
        {
            public int parent_id = -1;
            public int id;
            public string name;
            public int page;
            public int page_size;
            /// <summary>
            /// message_count is the index of the last message. When count_read is non-zero,
            /// Set_ThreadShow scrolls so that the message with that ID comes into view.
            /// </summary>
            public int message_count;
            public int count_read;
            public string denied_msg;

            /// <summary>
            /// If empty or null, the closed banner shows the plain closed text; otherwise the name
            /// goes into the forum_topicClosedPerson format.
            /// </summary>
            public string closer_name;
            public int closer_id;
            
            /// <summary>
            /// Read by InitFooter when the footer is built, to choose whether each toggle button
            /// opens or closes, pins or unpins, protects or unprotects.
            /// </summary>
            public bool Is_closed = false;
            public bool Is_attached = false;
            public bool Is_saved = false;

            /// <summary>
            /// Each flag adds one footer button in SetThreadButtons, in the order write, edit,
            /// close, pin, protect, delete.
            /// </summary>
            public bool Can_write = false;
            public bool Can_delete = false;
            public bool Can_close = false;
            public bool Can_attach = false;
            public bool Can_protect = false;
            public bool Can_edit = false;

            public List<PanelData_Element_messages> messages;
        }

        /// <summary>
        /// Панель со списком топиков
        /// </summary>
        public class PanelData_Element_threads
        {
            /// <summary>
            /// Position of the entry in the whole list. The jump code treats 1 as the first entry
            /// and thread_count as the last, and odd values get the faded row background.
            /// </summary>
            public int index;
            public int id;
            public string name;
			public bool closed;
			public bool attached;
			public bool read;
			public bool is_forum;
		}

		/// <summary>
		/// Панель со списком комментов
		/// </summary>
		public class PanelData_Element_messages
        {
            /// <summary>
            /// Position of the message in the thread. CheckMessageId matches it against jump
            /// indexes, and its parity picks the row striping.
            /// </summary>
            public int index;
            public int id;
            public string text = string.Empty;
			/// <summary>
			/// When true and the text contains "[", the row gets full BB-code parsing; otherwise
			/// only a smile check is made.
			/// </summary>
			public bool IsBBcodes=false;
			public bool Is_deleted = false;

			public int player_id;
			public string player_name;
            public string post_date;
			public int gender = 0;
			public bool online = false;

			/// <summary>
			/// Up to five poll options. Rendering stops at the first null or empty name, and
			/// vote_votes[i] is the vote count for vote_name[i].
			/// </summary>
			public string[] vote_name = new string[5];
			public int[] vote_votes = new int[5];
			/// <summary>
			/// A moderator message gets one text colour; otherwise a message addressed to the
			/// player gets another. Moderator colouring wins when both are set.
			/// </summary>
			public bool msg_for_me = false;
			public bool msg_from_moder = false;

            public string addition_message = string.Empty;
			public bool admin_post_controls = false;

			public bool vote = false;
			public bool voted = false;
			/// <summary>
			/// Zero or less is rewritten to 1 while the poll is drawn, so the percentage division
			/// never divides by zero.
			/// </summary>
			public int total_votes = 0;
			public bool vote_closed = false;

			/// <summary>
			/// When not null, InitPostObject asks for a small avatar into the row's BG/IMG sprite,
			/// if the row has one.
			/// </summary>
			public string avatar_string = string.Empty;
		}

		/// <summary>
		/// Правильное отключение всех скриптов
		/// </summary>
		public void SetNull()
		{
			// Resets everything a view builds. Every Set_* method calls it first, so the pooled
			// list, the slot arrays and the handlers start clean for the new view.
			Is_control_set = false;
			Obj_smile_panel.SetActive(false);

			// Awake_Script runs once, the first time a view is set, so its button handlers are
			// added only once and the panel's starting position is captured before the next two
			// lines restore it.
			if(!Is_awaked)
				Awake_Script();
			
			// Moves the list panel back to the captured position and clip offset, undoing any
			// scrolling done in the previous view.
			UList.transform.parent.localPosition = new Vector3(0,V_panel_y_null.x,0);
			UList.transform.parent.gameObject.GetComponent<UIPanel>().clipOffset = new Vector2(0,V_panel_y_null.y);

			EmptyLabel.enabled = false;
			// Each of the 160 slots gets a fresh element rather than null, so CheckMessageId can
			// read .index in every slot; a fresh element's index is 0.
			for(int i=0;i<V_max_array;i++){
				A_threads[i] = new PanelData_Element_threads();
				A_messages[i] = new PanelData_Element_messages();
			}
			// Zero marks a slot as empty. Set_additional_threads writes 1 and
			// Set_additional_messages writes 2, and InitPostObject renders a slot only when its
			// type matches the current view.
			V_array_type = new int[V_max_array];
			UList.Preparetion();
			// UList is resized to V_max_array when it holds that many elements or fewer, so its
			// slots line up with the 160-entry data arrays.
			if(UList.A_elements.Length<=V_max_array)
				UList.ResizeElements(V_max_array);
			V_last_id = 0;

			if(Table.transform.parent.GetComponent<SpringPanel>()!=null)
				Table.transform.parent.GetComponent<SpringPanel>().enabled = false;

			// Both handler lists are emptied so the handlers the next Set_* method adds are not
			// stacked on top of the previous view's.
			UList.onCreateNew.Clear();
			UList.onLoadRequest.Clear();

			Obj_add_new_thread_vote.SetActive(false);
			Obj_add_new_thread.SetActive(false);
			Obj_add_new_message.SetActive(false);

			linkButton.gameObject.SetActive(false);

			// Drops any pending jump from the previous view; Update skips the jump block while
			// this is -1.
			V_GoTo = -1;
		}

		/// <summary>
		/// Stack of thread ids that the return button goes back to, shared across instances. Filled
		/// slots come first and -1 marks the first free one, so at most 100 entries fit;
		/// lastTopicsClans holds the clan id for the same slot.
		/// </summary>
		private static int[] lastTopics = new int[100];
        private static int[] lastTopicsClans = new int[100];
        /// <summary>
        /// Clan whose forum is open, or below 0 for the general forum. It decides the link format
        /// and where the close and return buttons lead.
        /// </summary>
        public static int clanId = -1;

        /// <summary>
        /// Marks every slot of both stacks as free.
        /// </summary>
        private static void clearLastTopics()
        {
            for (int i = 0; i < lastTopics.Length; i++)
            {
                lastTopics[i] = -1;
                lastTopicsClans[i] = -1;
            }
        }

        /// <summary>
        /// Pops the top entry. Any slot just before a free slot is set to -1, and only the slot
        /// just before the first free one was still filled. For example, [5, 7, -1, ...] becomes
        /// [5, -1, ...], and [5, -1, ...] becomes all free. A stack with all 100 slots filled is
        /// left unchanged.
        /// </summary>
        private static void clearOneLastTopic()
        {
            for (int i = 1; i < lastTopics.Length; i++)
            {
                if (lastTopics[i] < 0)
                {
                    lastTopics[i - 1] = -1;
                    lastTopicsClans[i - 1] = -1;
                }
            }
        }

        /// <summary>
        /// Returns the entry just before the first free slot, which is the top of the stack. It
        /// returns -1 when the stack is empty and also when all 100 slots are filled, because the
        /// loop then finds no free slot.
        /// </summary>
        private static int lastTopicId
        {
			get
			{
				if (lastTopics[0] < 0)
					return -1;
				for(int i = 1; i < lastTopics.Length; i++)
	            {
	                if (lastTopics[i] < 0)
	                {
						return lastTopics[i-1];
	                }
	            }
	            return -1;
	        }
			// Pushes the value into the first free slot unless it equals the current top, so
			// opening the same thread twice leaves one entry. For example, pushing 7 onto [5, 7,
			// -1] leaves [5, 7, -1], and pushing 9 gives [5, 7, 9]. When the stack is full the
			// value is dropped.
			set
			{
				for(int i = 0; i < lastTopics.Length; i++)
				{
					if (lastTopics[i] < 0)
					{
						if (i == 0 || lastTopics[i-1] != value)
							lastTopics[i] = value;
						break;
					}
				}
			}
		}
       
        /// <summary>
        /// Clan id stored beside the top entry, found the same way as lastTopicId.
        /// </summary>
        private static int lastTopicClanId
        {
			get
			{
				if (lastTopics[0] < 0)
					return -1;
				for(int i = 1; i < lastTopics.Length; i++)
				{
		            if (lastTopics[i] < 0)
		            {
						return lastTopicsClans[i-1];
		            }
				}
	            return -1;
	        }
			// Writes the clan into the slot of the current top entry, so it has to run after
			// lastTopicId is set for the same step. If that push was skipped as a duplicate, the
			// clan of the existing top is overwritten.
			set
			{
				if (lastTopics[0] >= 0)
				{
					for(int i = 1; i < lastTopics.Length; i++)
					{
						if (lastTopics[i] < 0)
						{
							lastTopicsClans[i-1] = value;
				            break;
				        }
			        }
			    }
			}
		}

        /// <summary>
        /// Opens a forum or thread from a link. If a thread is on screen, its id and the current
        /// clan are first pushed so that the return button can come back to it. A negative id only
        /// records the push, and a negative newClanId keeps the current clanId.
        /// </summary>
        public static void GoToTopicLink(int id, int newClanId, bool isForum)
		{
            // The push happens only while the screen is active and thread data exists, so links
            // followed from other screens add nothing to the stack.
            if (inst.gameObject.activeSelf && inst.panel_data_thread_show != null)
			{
				lastTopicId = inst.panel_data_thread_show.id;
				lastTopicClanId = clanId;
			}

			if (id >= 0)
			{
				if (isForum)
				{
					if (newClanId >= 0)
						clanId = newClanId;
                    ActionManager.Instance.ForumShow(id);
				}
				else
				{
					if (newClanId >= 0)
						clanId = newClanId;
                    ActionManager.Instance.ThreadShow(id);
				}
			}
		}
		
		/// <summary>
		/// Per-frame sync: it mirrors the advert input, turns scrolling off when content fits,
		/// places the closed banner, hands over a pending jump once its window is loaded, and
		/// writes the page indicator.
		/// </summary>
		void Update()
		{
			if(HelpForumAdvertInputLabel.GetComponent<UILabel>().text != ForumAdvertInput.GetComponent<UILabel>().text)
			{
				HelpForumAdvertInputLabel.value = ForumAdvertInput.value;
			}

			// Scrolling is disabled while the panel is taller than the scroll view's content
			// bounds and enabled again once the content outgrows it.
			if(this.PanL.height > this.ScrollV.bounds.size.y){
				if(this.ScrollV.enabled){
					this.ScrollV.enabled=false;
				}
			}
			else
			{
				if(!this.ScrollV.enabled){
					this.ScrollV.enabled=true;
				}
			}

			if(This_type==ShowType.Thread)
			{
				if(panel_data_thread_show.Is_closed)
				{
					// The banner is shown only when the bottom row on the table is the last
					// message (its ID equals message_count); it sits 40 units below that row.
					if(Table.V_last_index>=0 && Table.items[Table.V_last_index].ID==panel_data_thread_show.message_count)
					{
						if(!Obj_loading_closed.activeSelf)
							Obj_loading_closed.SetActive(true);
						Obj_loading_closed.transform.localPosition = new Vector3(0,Table.items[Table.V_last_index].V_bottom-40,0);
					}
					else
						if(Obj_loading_closed.activeSelf)
							Obj_loading_closed.SetActive(false);
				}
				else
					if(Obj_loading_closed.activeSelf)
						Obj_loading_closed.SetActive(false);
			}
			else
				if(Obj_loading_closed.activeSelf)
					Obj_loading_closed.SetActive(false);

			// A jump is passed to UList only after every index from V_GoTo_from to V_GoTo_to is
			// present in the slot arrays, so the list never scrolls to rows that have not arrived
			// yet. If V_GoTo_to is below V_GoTo_from, for example when the count is 0, the loop
			// does not run and the jump is handed over at once.
			if(V_GoTo!=-1)
			{
				bool all_loaded = true;
				for(int i=V_GoTo_from;i<=V_GoTo_to;i++)
					if(!CheckMessageId(i))
					{
						all_loaded = false;
						break;
					}
				if(all_loaded)
				{
					int max=-1;
					if(This_type == ShowType.Forum)
					{
						max=panel_data_forum_show.thread_count;
					}
					else
						max=panel_data_thread_show.message_count;
					// A jump to the last entry scrolls with position -350 and direction 1; a
					// closed thread uses -280, which leaves room for the banner below. Any other
					// target uses 350 with direction -1.
					if(V_GoTo==max)
					{
						UList.V_goto_pos = -350;
						if(This_type==ShowType.Thread && panel_data_thread_show.Is_closed)
							UList.V_goto_pos = -280;
						UList.V_goto_way = 1;
					}
					else
					{
						UList.V_goto_pos = 350;
						UList.V_goto_way = -1;
					}
					UList.PanelOffsetY = PanelOffsetY;
					UList.V_goto = V_GoTo;
					UList.V_goto_from = V_GoTo_from;
					UList.V_goto_to = V_GoTo_to;
					// Resetting here makes each jump fire once; UList keeps its own copy of the
					// target and window.
					V_GoTo = -1;
				}
			}

			// The indicator runs only after a Forum view has set panel_data_forum_show, and it is
			// hidden when that forum's page_size is 1 or less.
			if(panel_data_forum_show!=null)
			{
				if(panel_data_forum_show.page_size<=1)
					Button_goto.gameObject.SetActive(false);
				else
				{
					int goto_page=1;
					int active_page=0;
					if(Table.V_last_index>=0)
					{
						// Walks up from the bottom row and takes the first row whose bottom lies
						// above UList.V_scroll_bottom_x; that row's ID minus 1 sets the active
						// page.
						for(int i = Table.V_last_index;i>=0;i--)
							if(Table.items[i].V_bottom>UList.V_scroll_bottom_x)
							{
								active_page=Table.items[i].ID-1;
								break;
							}
					}
					int max_page=0;
					if(This_type==ShowType.Thread)
					{
						// The page count is (count - 1) / page_size + 1, and the active page is at
						// least 1. For example, with page_size 20, 45 messages and row ID 27:
						// active page 26 / 20 + 1 = 2, last page 44 / 20 + 1 = 3, shown as "2 /
						// 3".
						active_page = active_page/panel_data_thread_show.page_size+1;
						if(active_page>goto_page)
						{
							goto_page=active_page;
						}
						max_page = (panel_data_thread_show.message_count-1)/panel_data_thread_show.page_size+1;
					}
					else
					if(This_type==ShowType.Forum)
					{
						active_page = active_page/panel_data_forum_show.page_size+1;
						if(active_page>goto_page)
						{
							goto_page=active_page;
						}
						max_page = (panel_data_forum_show.thread_count-1)/panel_data_forum_show.page_size+1;
						Button_goto.transform.Find("Label").GetComponent<UILabel>().text = goto_page.ToString()+" / "+max_page.ToString();
					}
					else
						max_page = 1;
					Button_goto.transform.Find("Label").GetComponent<UILabel>().text = goto_page.ToString()+" / "+max_page.ToString();
				}
			}
		}

		/// <summary>
		/// Функции, которые выполняются при запуске скрипта
		/// </summary>
		private void Awake_Script()
		{
			// Runs once, through SetNull, and wires handlers that stay valid for every later view:
			// the smile panel, the close button and the return button.
			Is_awaked = true;
			EventDelegate.Add(Obj_smile_panel.transform.Find("BG").Find("Button_cancel").GetComponent<UIButton>().onClick, delegate()
			{
				AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
				if(Obj_smile_panel.activeSelf)
				{
					Obj_smile_panel.SetActive(false);
				}
			});
			// The three smile buttons append tags 1 to 3 from FENNOVO_BBcodes.inst.listSmilesTags,
			// each followed by a space, to whatever Input_smile holds at click time.
			for(int i=1;i<=3;i++)
			{
				Transform smile = Obj_smile_panel.transform.Find("BG").Find("Smile_"+i);
				string smile_tag = FENNOVO_BBcodes.inst.listSmilesTags[i-1] + " ";
				EventDelegate.Add(smile.GetComponent<UIButton>().onClick, delegate()
				{
					if(Input_smile!=null)
						Input_smile.value += smile_tag;
				});
			}
			
			// Close goes to the main menu unless a clan forum with a clanId of 0 or more is open,
			// in which case it returns to the clan's main panel.
			EventDelegate.Add(Button_close.onClick, delegate()
			{
                AudioManager.PlaySound(AudioManager.SoundList.Close);
				if (!IsClanForum || clanId < 0)
				{
					ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
				}
				else if (IsClanForum)
				{
					ActionManager.Instance.State.GetSceneComponent<UI.Clan.UIClanMain>().ShowMainPanelCash();
				}
            });
			// Return uses ReturnButton, which goes through the thread stack and then the parent
			// forum, or ReturnButtonClan, which goes by parent only, under the same clan test as
			// close.
			EventDelegate.Add(Button_return.onClick,delegate()
			{
				if(!IsClanForum || clanId < 0)
				{
                    ReturnButton();
                }
				else if (IsClanForum)
				{
                    ReturnButtonClan();
				}
				AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			});
			// Captured after the handlers, on the first SetNull call, before SetNull moves the
			// panel; SetNull restores these values for every view.
			V_panel_y_null = new Vector2(UList.transform.parent.localPosition.y,UList.transform.parent.GetComponent<UIPanel>().clipOffset.y);
		}
		
		/// <summary>
		/// Функции, которые вызываются при смене окна
		/// </summary>
		public void Set(PanelData data)
		{
			// Builds the root forum list. Rows are instantiated straight into Table instead of
			// through UList, which is switched off, so the whole list is built at once with no
			// paging.
			SetNull();
            GeneralPrefs.SetObjActive(objModerHalpMessage, Player.rights >= 1);

			// The root data sets the current clan, which later links and the close button read.
			clanId = data.clan_id;
			Table.Do_local_reposition = false;
            Message_Girl.SetActive(false);
            This_type = ShowType.Main;
            Obj_footer_null.SetActive(true);
            Obj_footer.SetActive(false);
			UList.Obj_prefab = Prefab_object_main;

			Button_return.gameObject.SetActive(false);

			foreach (PanelData_Element_threads item in data.threads)
			{
				GameObject New_element = UnityEngine.Object.Instantiate(Prefab_object_main) as GameObject;
				New_element.transform.parent = Table.transform;
				New_element.transform.localScale = new Vector3(1,1,1);
				New_element.transform.localPosition = new Vector3(0,-0,0);

				// Copied per row so each click handler opens its own forum id.
				int templ_current = item.id;
				EventDelegate.Add(New_element.GetComponent<UIButton>().onClick, delegate()
				{
					AudioManager.PlaySound(AudioManager.SoundList.LinkClick);
					New_element.GetComponent<ClickToBlack>().Pressed();
					ActionManager.Instance.GetComponent<ActionManager>().ForumShow(templ_current);
				});

				New_element.transform.Find("Text").GetComponent<UILabel>().text = item.name;
				// Rows at odd index lose their background sprite, which gives the list its
				// stripes.
				if(item.index%2!=0)
					New_element.transform.Find("Background").GetComponent<UI2DSprite>().sprite2D = null;

				
				Table.Add(New_element,item.index,false,true);
			}
			
			// Every view starts with the table parent at y 280, and SetOffset then moves the clip
			// region to match.
			Table.transform.parent.localPosition = new Vector3(0,280,0);
			SetOffset();
			UList.Is_active = false;
			NameLabel.text = ScriptLocalization.forum_title;
			panel_data = data;
			// Passing null hides every footer button and shows only the goto button.
			InitFooter(null);
		}

		private void SetOffset()
		{
			// Keeps the clip offset in step with the moved panel. For example, with position 280
			// and PanelOffsetY -35, the clip offset y becomes -280 - 35 = -315.
			Table.transform.parent.GetComponent<UIPanel>().clipOffset = new Vector2(0,-Table.transform.parent.localPosition.y+PanelOffsetY);
		}
		
		/// <summary>
		/// Функции, которые вызываются при смене окна
		/// </summary>
		public void Set_ForumShow(PanelData_ForumShow data)
		{
			// Builds one page of a forum's threads through UList and registers the handlers that
			// load further pages on demand.
			SetNull();
            GeneralPrefs.SetObjActive(objModerHalpMessage, Player.rights >= 1);
			Table.Do_local_reposition = false;
			This_type = ShowType.Forum;
            Obj_footer_null.SetActive(false);
            Obj_footer.SetActive(true);

			UpdateBanMessgae(data.Denied_message);

			// Button order decides the footer layout: create (if can_create), mark all read
			// (always), then poll (if can_create and the player's level is at least 25).
			List<ButtonType> btns=new List<ButtonType>();
			if (data.can_create)
				btns.Add(ButtonType.CrThread);
			btns.Add(ButtonType.CheckAll);
			if (data.can_create && Player.level >= 25)
				btns.Add(ButtonType.CrQuestion);

			UList.Obj_prefab = Prefab_object_main;

			// UList reports where loading stopped and in which direction; the handler turns that
			// into a page number and asks for page_refresh (2) as the last argument. Forward with
			// page_size 20 and load_from 39 gives 1 + 41 / 20 = 3; backward with load_from 41
			// gives 1 + 39 / 20 - 1 = 1.
			EventDelegate.Add(UList.onLoadRequest, delegate()
			{
				int V_goto_page=0;
				int page_refresh = 2;
				if(UList.load_way == 1)
				{
					V_goto_page = 1+(UList.load_from+2)/panel_data_forum_show.page_size;
				}
				else
				{
					V_goto_page = 1+(UList.load_from-2)/panel_data_forum_show.page_size-(page_refresh-1);
				}
				ActionManager.Instance.GetComponent<ActionManager>().ForumShow_additional(panel_data_forum_show.id,V_goto_page,page_refresh);
			});

			// UList calls this when a recycled row needs content; UList.index is the slot whose
			// data InitPostObject draws.
			EventDelegate.Add(UList.onCreateNew, delegate()
			{
				InitPostObject(UList.New_object,UList.index);
			});

			// Cleared first because the goto button keeps its handlers between views, and
			// Set_ThreadShow registers a different one.
			Button_goto.onClick.Clear();
			EventDelegate.Add(Button_goto.onClick,delegate()
			                {
				AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
				Forum_goto_button();
			});

			Button_return.gameObject.SetActive(true);

			// While creating mode is on, Set_additional_threads places each row in UList at once;
			// after it is switched off, later pages only store data until UList asks for rows.
			UList.Is_creating_mode = true;

			if(data.threads!=null)
			foreach (PanelData_Element_threads item in data.threads)
			{
				Set_additional_threads(item);
			}			
			UList.Is_creating_mode = false;
			UList.Is_active = true;

			UpdateTitleText(data.name);

			parent_id = data.parent_id;

			if(Table.V_last_index<0)
				EmptyLabel.enabled = true;

			// Positioned after the rows are added; SetOffset keeps the clip region aligned.
			Table.transform.parent.localPosition = new Vector3(0,280,0);
			SetOffset();
			UList.Is_wait_request = false;
			// Assigned only at the end. The handlers above read this field when they run, not when
			// they are created, so they see the new forum.
			panel_data_forum_show = data;

            InitFooter(btns);
		}

		public void UpdateBanMessgae(string message)
		{
			// A non-empty message shows the ban panel and hides the action footer. The text shown
			// is the player's own ban message while Player.cooldownBan is above 0, else the
			// message passed in. An empty message hides the panel and shows the footer; it does
			// not clear Denied_Msg.
			if(message.Length>0)
			{
				Denied_Msg = message;
				Message_Girl.SetActive(true);
				if(Player.cooldownBan>0){
					Message_Girl.transform.Find("Label_error").GetComponent<UILabel>().text = Player.banMessage;
				} else {
					Message_Girl.transform.Find("Label_error").GetComponent<UILabel>().text = Denied_Msg;
				}
				Obj_footer_null.SetActive(true);
				Obj_footer.SetActive(false);
			}
			else
			{
				Message_Girl.SetActive(false);
				Obj_footer.SetActive(true);
			}
		}
		
		/// <summary>
		/// Функции, которые вызываются при смене окна
		/// </summary>
		public void Set_ThreadShow(PanelData_ThreadShow data)
		{
			// Builds one page of a thread's messages, scrolls to the first unread message when
			// there is enough content, and sets up the footer from the thread's permissions.
			SetNull();
			if (linkButton.gameObject.activeSelf == false)
				linkButton.gameObject.SetActive(true);
			// With clanId at 0 or below the link has the form [url=topic=ID]name[/url]; otherwise
			// the clan id is added, as [url=clan=C=topic=ID]name[/url].
			if (clanId <= 0)
				linkButton.value = "[url=topic="+data.id+"]"+data.name+"[/url]";
			else
				linkButton.value = "[url=clan="+clanId+"=topic="+data.id+"]"+data.name+"[/url]";
			GeneralPrefs.SetObjActive(objModerHalpMessage, Player.rights >= 1);
			// Message rows vary in height, so the table repositions locally here, unlike the forum
			// and root views.
			Table.Do_local_reposition = true;
			This_type = ShowType.Thread;
            Obj_footer_null.SetActive(false);
            Obj_footer.SetActive(true);

            UpdateBanMessgae(data.denied_msg);

			UList.Obj_prefab = Prefab_message;

            EventDelegate.Add(UList.onLoadRequest, delegate()
			{
                int V_goto_page = 0;
                int page_refresh = 2;
                if (UList.load_way == 1)
				{
                    V_goto_page = 1 + (UList.load_from + 2) / panel_data_thread_show.page_size;
				}
				else
				{
                    V_goto_page = 1 + (UList.load_from - 2) / panel_data_thread_show.page_size - (page_refresh - 1);
				}
                ActionManager.Instance.GetComponent<ActionManager>().ThreadShow_additional(panel_data_thread_show.id, V_goto_page, page_refresh);
			});
			
			EventDelegate.Add(UList.onCreateNew, delegate()
			{
				InitPostObject(UList.New_object,UList.index);
			});
			
			Button_goto.onClick.Clear();
			EventDelegate.Add(Button_goto.onClick,delegate()
			                {
				AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
				Thread_goto_button();
			});
			
			Button_return.gameObject.SetActive(true);
			
			UList.Is_creating_mode = true;
			
            if (data.messages != null)
				foreach(PanelData_Element_messages item in data.messages)
				{
					Set_additional_messages(item);
				}
            if(data.messages != null && data.messages.Count>0)
			{
				// The content height is the top of the first row minus the bottom of the last.
				// When that is less than the visible height, the table is reset to y 280;
				// otherwise it scrolls to the read position.
				if(!(Table.items[0].V_top - Table.items[Table.V_last_index].V_bottom < UList.V_scroll_top_x - UList.V_scroll_bottom_x))
				{
					// With no read count, the panel is passed to RepositionScrollPanel with
					// argument 1; otherwise the row whose ID equals count_read is looked for.
					if(data.count_read==0)
					{
                        GeneralPrefs.RepositionScrollPanel(Table.transform.parent.GetComponent<UIPanel>(), 1);
					}
					else
					{
                        foreach (UITable_Galvaro.Obj item in Table.items)
						{
							if(item.ID==data.count_read)
							{
								// The smaller of the two shifts is used, so the read row is
								// brought to the top only as far as the last row allows. For
								// example, with top edge 0, row top -500, bottom edge -600 and
								// last bottom -900, the shifts are 500 and 300, and the panel
								// moves up 300.
								float V_left_up = UList.V_scroll_top_x - item.V_top;
								float V_right_up = UList.V_scroll_bottom_x - Table.items[Table.V_last_index].V_bottom;
                                if (V_left_up>V_right_up)
									 V_left_up = V_right_up;
								Table.transform.parent.localPosition = new Vector3(0,Table.transform.parent.localPosition.y+V_left_up,0);
								SetOffset();
							}
						}
					}
				}
				else
				{
				    Table.transform.parent.localPosition = new Vector3(0,280,0);
				}
				SetOffset();
			}
			
			UList.Is_creating_mode = false;
			UList.Is_active = true;
			
			UpdateTitleText(data.name);
			
			parent_id = data.parent_id;

			if(Table.V_last_index<0)
				EmptyLabel.enabled = true;
			
			UList.Is_wait_request = false;
            panel_data_thread_show = data;

            // Must come after panel_data_thread_show is set, since SetThreadButtons stores the
            // data and InitFooter reads its flags at build time.
            SetThreadButtons(data);

            // Returning to a thread through the stack pops it, so the next return goes one level
            // further back.
            if(data.id == lastTopicId) {
               	clearOneLastTopic();
            }
		}

		private void UpdateTitleText(string newTitle)
		{
			// Fits the title into 240 units: characters are cut from the end one at a time,
			// re-measuring after each cut.
			NameLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
			NameLabel.text = newTitle;
			NameLabel.UpdateNGUIText();
			int shortSize = 0;
			while (NameLabel.width > 240)
			{
				shortSize++;
				NameLabel.text = NameLabel.text.Substring(0, NameLabel.text.Length-1);
				NameLabel.UpdateNGUIText();
			}
			// A cut of fewer than 2 characters restores the full title, so titles that overflow by
			// one character are left whole. Otherwise ".." is added; for example, a title needing
			// 5 cuts keeps all but 5 characters and then gets "..".
			if (shortSize < 2)
			{
				NameLabel.text = newTitle;
			}
			else
			{
				NameLabel.text = NameLabel.text + "..";
			}
		}

        /// <summary>
        /// Функции, которые вызываются при смене окна
        /// </summary>
        public void Set_additional_messages(PanelData_Element_messages item)
		{
			// Asks UList for a slot for this index, giving the neighbouring indexes as hints, and
			// stores the message there with type 2. Outside creating mode the row is drawn later,
			// through onCreateNew.
			Memory_index = UList.SetFreeElement(item.index,item.index-1,item.index+1);
			V_array_type[Memory_index] = 2;
			A_messages[Memory_index] = item;
			if(UList.Is_creating_mode)
				UList.AddObject(Memory_index);
			UList.Is_wait_request = false;
			// V_id_last only grows here, tracking the highest message index received so far;
			// Set_messages_max sets it outright.
			if(UList.V_id_last<item.index)
				UList.V_id_last = item.index;
		}

		public void Set_messages_max(int max, bool Is_new_message)
		{
            // Updates the message count and the list's last id.
            if (panel_data_thread_show != null)
            {
                panel_data_thread_show.message_count = max;
                UList.V_id_last = max;
            }

			if(Is_new_message)
			{
				Obj_add_new_message.SetActive(false);
				// After the player posts, it jumps to the newest message. The window covers up to
				// 15 indexes ending at the count, and the request page is (from - 1) / page_size,
				// at least 1. For example, with 50 messages and page_size 20: from 36, to 50, page
				// 35 / 20 = 1, and 3 as the last argument.
				V_GoTo = panel_data_thread_show.message_count;
				V_GoTo_from = V_GoTo-14;
				if(V_GoTo_from<1)
					V_GoTo_from = 1;
				V_GoTo_to = V_GoTo_from+14;
				if(V_GoTo_to>panel_data_thread_show.message_count)
					V_GoTo_to = panel_data_thread_show.message_count;

				int goto_page = (V_GoTo_from-1)/panel_data_thread_show.page_size;
				if(goto_page<1)
					goto_page = 1;
                ActionManager.Instance.GetComponent<ActionManager>().ThreadShow_additional(panel_data_thread_show.id, goto_page, 3);
			}
		}
		
		/// <summary>
		/// Функции, которые вызываются при смене окна
		/// </summary>
		public void Set_additional_threads(PanelData_Element_threads item)
		{
			// Same as Set_additional_messages but for threads: the slot is marked type 1 and
			// V_id_last is left unchanged.
			Memory_index = UList.SetFreeElement(item.index,item.index-1,item.index+1);
			V_array_type[Memory_index] = 1;
			A_threads[Memory_index] = item;
			if(UList.Is_creating_mode)
				UList.AddObject(Memory_index);
			UList.Is_wait_request = false;
		}

		public void Set_threads_max(int max, bool Is_new_thread)
		{
			// Only the count and UList's last id change; nothing is redrawn.
			if(panel_data_forum_show!=null)
			{
				panel_data_forum_show.thread_count = max;
				UList.V_id_last = max;
			}
		}

		public void Set_voting(PanelData_ThreadShow data)
		{
			Debug.Log("Голосование прошло успешно");
			// Replaces the thread data after a vote, then redraws the table row whose ID is 1 from
			// slot 1 of the data arrays.
			panel_data_thread_show = data;
			for(int i=0;i<=Table.V_last_index;i++)
			{
				Debug.Log("Анализируем обект "+Table.items[i].ID);
				if(Table.items[i].ID==1)
				{
					Debug.Log("Обновляем обект!");
					InitPostObject(Table.items[i].GObject,1);
				}
			}
		}

		/// <summary>
		/// Создание функций обратного вызова для UList
		/// </summary>
		private void InitPostObject(GameObject Obj,int index)
		{
			// Fills a row from its slot's data. Rows are recycled, so every handler, colour,
			// anchor and vote child left by a previous use is reset or rebuilt here. A slot type
			// that does not match the current view leaves the row untouched.
			PanelData_Element_messages Obj_data = A_messages[index];
			
			if(V_array_type[index]==1 && (This_type==ShowType.Main || This_type==ShowType.Forum))
			{
				// Rows without a Text label are skipped.
				if(Obj.transform.Find("Text") == null)
					return;
				if(Obj.transform.Find("Text").GetComponent<UILabel>()==null)
					return;
				Obj.transform.Find("Text").GetComponent<UILabel>().text = A_threads[index].name;
				if(A_threads[index].name.Length>0)
					GeneralPrefs.SetObjActive(Obj, true);

                // Cleared before adding so a recycled row does not keep the click handlers of the
                // entry it showed before.
                Obj.GetComponent<UIButton>().onClick.Clear();
				if(A_threads[index].is_forum)
				{					
					// The handlers read A_threads[index] when clicked, so they follow whatever
					// data the slot holds at that moment.
					EventDelegate.Add(Obj.GetComponent<UIButton>().onClick, delegate()
	                {
	                    Obj.GetComponent<ClickToBlack>().Pressed();
						AudioManager.PlaySound(AudioManager.SoundList.LinkClick);
						ActionManager.Instance.GetComponent<ActionManager>().ForumShow(A_threads[index].id);
	                });					
				}
				else
				{
					EventDelegate.Add(Obj.GetComponent<UIButton>().onClick, delegate()
					{
						Obj.GetComponent<ClickToBlack>().Pressed();
						AudioManager.PlaySound(AudioManager.SoundList.LinkClick);
						// Opening a thread from the list empties the return stack; only links
						// followed through GoToTopicLink build it up.
						clearLastTopics();
						ActionManager.Instance.GetComponent<ActionManager>().ThreadShow(A_threads[index].id);
					});
				}

				if(A_threads[index].is_forum)
					Obj.transform.Find("Ico").GetComponent<UI2DSprite>().sprite2D = Spr_forum;
				else
				{
					if(A_threads[index].closed)
						Obj.transform.Find("Ico").GetComponent<UI2DSprite>().sprite2D = Spr_locked_thread;
					else
					if(A_threads[index].attached)
						Obj.transform.Find("Ico").GetComponent<UI2DSprite>().sprite2D = Spr_thread_attached;
					else
					if(A_threads[index].read)
						Obj.transform.Find("Ico").GetComponent<UI2DSprite>().sprite2D = Spr_thread;
					else
						Obj.transform.Find("Ico").GetComponent<UI2DSprite>().sprite2D = Spr_thread_unread;

					// Thread icons are resized to their texture's size; forum icons keep the
					// widget's size.
					Obj.transform.Find("Ico").GetComponent<UI2DSprite>().width = Obj.transform.Find("Ico").GetComponent<UI2DSprite>().sprite2D.texture.width;
					Obj.transform.Find("Ico").GetComponent<UI2DSprite>().height = Obj.transform.Find("Ico").GetComponent<UI2DSprite>().sprite2D.texture.height;
				}
				
				// Odd rows get an almost transparent background rather than none, unlike the root
				// view, which removes the sprite.
				if(A_threads[index].index%2!=0)
					Obj.transform.Find("Background").GetComponent<UIWidget>().alpha = 0.01f;
				else
					Obj.transform.Find("Background").GetComponent<UIWidget>().alpha = 1f;
				
				Obj.transform.Find("Text").GetComponent<UILabel>().color = Prefab_object_main.transform.Find("Text").GetComponent<UILabel>().color;
			}
			else
			if(V_array_type[index]==2 && This_type==ShowType.Thread)
			{
				// Deleted messages show the moderation placeholder instead of their text.
				if(A_messages[index].Is_deleted)
					Obj.transform.Find("Label_Message").GetComponent<UILabel>().text = ModerationRequest.strDeletedMessage;
				else
					Obj.transform.Find("Label_Message").GetComponent<UILabel>().text = A_messages[index].text;
				
				int ID_p = A_messages[index].player_id;		
				Obj.transform.Find("LinkToProfile").GetComponent<UIButton>().onClick.Clear();
				
				EventDelegate.Add(Obj.transform.Find("LinkToProfile").GetComponent<UIButton>().onClick, delegate()
				{
					AudioManager.PlaySound(AudioManager.SoundList.LinkClick);
					ActionManager.RequestClass_add(ActionManager.RequestTypes.OtherProfile,ID_p);
				});
				
				// Only these two cases set a colour. Deleted messages are set to white further
				// down.
				if(A_messages[index].msg_from_moder)
					Obj.transform.Find("Label_Message").GetComponent<UILabel>().color = new Vector4(20f/256f,61f/256f,87f/256f,1);
				else
				if(A_messages[index].msg_for_me)
					Obj.transform.Find("Label_Message").GetComponent<UILabel>().color = new Vector4(38f/256f,61f/256f,0f/256f,1);
				
				Obj.GetComponent<UIForum_mesage_BBcode>().Prefab = Obj_BB_prefab;
				bool check_for_bb_code = false;
				UILabel TEXT_MESSAGE = Obj.transform.Find("Label_Message").GetComponent<UILabel>();
				// BB messages that contain "[" get full parsing; BB messages without it, and plain
				// messages, are parsed only when the text has smiles, with false or true passed
				// respectively.
				if(A_messages[index].IsBBcodes)
				{
					if(A_messages[index].text.IndexOf("[")>=0)
					{
						check_for_bb_code = true;
						Obj.GetComponent<UIForum_mesage_BBcode>().Init_BB_code();
					}
					else
					if(FENNOVO_BBcodes.CheckSmiles(A_messages[index].text))
					{
						check_for_bb_code = true;
						Obj.GetComponent<UIForum_mesage_BBcode>().Init_BB_code(false);
					}
				}
				else
					if(FENNOVO_BBcodes.CheckSmiles(A_messages[index].text))
					{
						check_for_bb_code = true;
						Obj.GetComponent<UIForum_mesage_BBcode>().Init_BB_code(true);
					}
				
				if(check_for_bb_code)
				{
					// The message label's y becomes -45 when BB content is parsed and -50
					// otherwise, whatever offset a previous use left on the row.
					TEXT_MESSAGE.transform.localPosition += Vector3.up*(-TEXT_MESSAGE.transform.localPosition.y-45);
				}
				else
				{
					TEXT_MESSAGE.transform.localPosition += Vector3.up*(-TEXT_MESSAGE.transform.localPosition.y-50);
				}
				
				Obj.transform.Find("Label_PlayerName").GetComponent<UILabel>().text = A_messages[index].player_name;
				if(A_messages[index].player_name.Length>0)
					GeneralPrefs.SetObjActive(Obj, true);
				Obj.transform.Find("Label_Date").GetComponent<UILabel>().text = A_messages[index].post_date;
				
				if(A_messages[index].index%2!=0)
				{
					Obj.transform.Find("Background").GetComponent<UIWidget>().alpha = 0f;
					Obj.transform.Find("Div_1").GetComponent<UIWidget>().alpha = 0f;
					Obj.transform.Find("Div_2").GetComponent<UIWidget>().alpha = 0f;
				}
				else
				{
					Obj.transform.Find("Background").GetComponent<UIWidget>().alpha = 1f;
					Obj.transform.Find("Div_1").GetComponent<UIWidget>().alpha = 1f;
					Obj.transform.Find("Div_2").GetComponent<UIWidget>().alpha = 1f;
				}
				Obj.transform.Find("Background").GetComponent<UIWidget>().ResetAndUpdateAnchors();
				Obj.transform.Find("DragIt").GetComponent<UIWidget>().ResetAndUpdateAnchors();
				Obj.transform.Find("DragIt").GetComponent<UIWidget>().ResizeCollider();
				
				// The avatar is requested only when the string is not null and the row has a
				// BG/IMG child.
				if(A_messages[index].avatar_string!=null)
				{
					Transform av = Obj.transform.Find("BG/IMG");
					if(av!=null)
					ActionManager.Instance.State.TUT_Mnaiken.GetSmallAvatar( av.GetComponent<UI2DSprite>(), A_messages[index].avatar_string);
				}
				
				// For posters other than player id 1, the reply arrow's collider is centred on
				// DragIt and given its height, and old click handlers are removed.
				if(A_messages[index].player_id!=1)
				{
					Obj.transform.Find("ArrowIco").GetComponent<BoxCollider>().center = new Vector3(0,
					Obj.transform.Find("DragIt").transform.localPosition.y-Obj.transform.Find("ArrowIco").transform.localPosition.y,0);
					Obj.transform.Find("ArrowIco").GetComponent<BoxCollider>().size = new Vector3(Obj.transform.Find("ArrowIco").GetComponent<BoxCollider>().size.x,
					Obj.transform.Find("DragIt").GetComponent<UIWidget>().height,1);
					Obj.transform.Find("ArrowIco").GetComponent<UIButton>().onClick.Clear();
				}
				// Copied so the reply handler keeps this message's name. It opens the message form
				// with "name, " as a prefix that is added to the text when sent.
				string pl_name = A_messages[index].player_name;
				EventDelegate.Add(Obj.transform.Find("ArrowIco").GetComponent<UIButton>().onClick, delegate()
				{
					AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
					Activate_Add_Message(string.Empty,pl_name+", ",string.Format(ScriptLocalization.Get("Ответить Васе"), pl_name),
					                     panel_data_thread_show.id,ScriptLocalization.Get("Ответить"));
				});
				
				// The reply arrow is hidden on the player's own messages, while a denied message
				// is set, for player id 1, and on deleted messages further below.
				if(A_messages[index].player_name == Player.player_name || Denied_Msg!=string.Empty)
					GeneralPrefs.SetObjActive(Obj.transform.Find("ArrowIco").gameObject, false);
				else
					GeneralPrefs.SetObjActive(Obj.transform.Find("ArrowIco").gameObject, true);
				if(A_messages[index].player_id == 1)
				{
					Debug.Log("A_messages[index].player_id:" + A_messages[index].player_id);
					GeneralPrefs.SetObjActive(Obj.transform.Find("ArrowIco").gameObject, false);
				}
				
				// The delete icon starts hidden on every draw. Confirming the dialog asks
				// ModerationRequest to delete the message, passing the row and its data.
				Transform DelIco = Obj.transform.Find("DeleteIco");
				UIButton DelBtn = DelIco.GetComponent<UIButton>();
				GeneralPrefs.SetObjActive(DelBtn.gameObject, false);
				DelBtn.onClick.Clear();
				EventDelegate.Add(DelBtn.onClick, delegate{
					AudioManager.PlaySound(AudioManager.SoundList.ActionClick);
					AudioManager.PlaySound(AudioManager.SoundList.ActionClick);
					System.Action cback_yes = delegate()
					{
						AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
						ModerationRequest.Inst.DeleteForumMes(Obj, null, A_messages[index].id, -1, A_messages[index]);
					};
					System.Action cback_no = delegate()
					{
						AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
					};
					ActionManager.Instance.ShowYesNo(ScriptLocalization.Get("moderation.deleteMessage"), cback_yes, cback_no, true, false, true, ScriptLocalization.forum_action_delete, ScriptLocalization.main_noLong);
				});
				// itemTag carries the message text. Players with rights of 1 or more get a
				// long-press handler on non-deleted messages.
				GalvaroLongPress LPr = Obj.transform.Find("Label_Message").GetComponent<GalvaroLongPress>();
				LPr.onClick.Clear();
				LPr.itemTag = Obj_data.text;
				FENNOVO_Button LPr2 = Obj.transform.Find("Label_Message").GetComponent<FENNOVO_Button>();
				LPr2.onClick.Clear();
				bool isShowArrowOnDeleteDisable = Obj_data.player_id != Player.player_id;
				if (Player.rights >= 1 && A_messages[index].Is_deleted==false)
				{
					EventDelegate.Add(LPr.onClick, delegate ()
					{
						AudioManager.PlaySound(AudioManager.SoundList.ActionClick);
						bool isActive = Obj.transform.Find("DeleteIco").gameObject.activeSelf;
						GeneralPrefs.SetObjActive(Obj.transform.Find("DeleteIco"), !isActive);
						// On other players' messages the reply arrow is shown exactly when the
						// delete icon is being hidden, so the two never appear together.
						if (isShowArrowOnDeleteDisable)
							GeneralPrefs.SetObjActive(Obj.transform.Find("ArrowIco").gameObject, isActive);
					});
				}
				LPr2.GetComponent<UILabel>().UpdateNGUIText();
				LPr2.GetComponent<UIWidget>().ResizeCollider();
				if (A_messages[index].Is_deleted) {
					GeneralPrefs.SetObjActive(Obj.transform.Find("ArrowIco").gameObject, false);
					Obj.transform.Find("Label_Message").GetComponent<UILabel>().color = Color.white;
				}
				
				// Vote children are destroyed on every draw, since a recycled row may hold options
				// from another message.
				foreach(Transform t in Obj.transform.Find("Votes"))
					GameObject.Destroy(t.gameObject);
				UIWidget Background = Obj.transform.Find("Background").GetComponent<UIWidget>();
				// A poll is drawn only when the message is a vote and its first option has a name.
				if(A_messages[index].vote && A_messages[index].vote_name[0]!=string.Empty)
				{
					UIWidget vote_panel = Obj.transform.Find("Votes").GetComponent<UIWidget>();
					int temp=0;
					// Counts options up to the first null or empty name, so names after a gap are
					// not drawn.
					for(int i=0;i<A_messages[index].vote_name.Length;i++)
						if(A_messages[index].vote_name[i]!=null && A_messages[index].vote_name[i]!=string.Empty)
							temp = i+1;
						else 
							break;
					// Each row takes the vote prefab's height plus 6.
					int size_of_vote = Prefab_vote.GetComponent<UIWidget>().height+6;
					
					int V_shared = 100;
					// With no votes, the total is set to 1 to avoid dividing by zero, and V_shared
					// becomes 0, so every option, the last included, shows 0%.
					if(A_messages[index].total_votes<=0)
					{
						A_messages[index].total_votes = 1;
						V_shared = 0;
					}

					for(int i=0;i<temp;i++)
					{
						GameObject x = GameObject.Instantiate(Prefab_vote) as GameObject;
						x.transform.parent = vote_panel.transform;
						x.transform.localScale = new Vector3(1,1,1);
						if(!x.activeSelf)
							x.SetActive(true);
						// Rows are centred on the panel. For 3 options they sit at +size, 0 and
						// -size.
						x.transform.localPosition = new Vector3(0,-size_of_vote*(-temp/2f+0.5f+i),0);
						if(A_messages[index].vote_closed || A_messages[index].voted)
						{
							Transform stat = x.transform.Find("Stat");
							if(!stat.gameObject.activeSelf)
								stat.gameObject.SetActive(true);
							stat.Find("Label_name").GetComponent<UILabel>().text = A_messages[index].vote_name[i];
							
							// Every option except the last shows its rounded share, and the last
							// shows whatever is left of 100, so the figures add up to 100. For
							// example, votes of 1, 1 and 1 out of 3 show 33, 33 and 34.
							int procent=V_shared;
							if(i!=temp-1)
							{
								procent = Mathf.RoundToInt((A_messages[index].vote_votes[i]/(float)A_messages[index].total_votes)*100);
								V_shared-=procent;
							}
							
							stat.Find("Label_stat").GetComponent<UILabel>().text = procent.ToString()+ScriptLocalization.Get("%")+" ("+A_messages[index].vote_votes[i].ToString()+")";
							// The bar width is the background width times the option's share,
							// without the rounding used for the label.
							stat.Find("FG_slider").GetComponent<UI2DSprite>().width = (int)
							(stat.Find("BG_slider").GetComponent<UI2DSprite>().width*(A_messages[index].vote_votes[i]/(float)A_messages[index].total_votes));
						}
						else
						{
							Transform vote = x.transform.Find("Voting");
							if(!vote.gameObject.activeSelf)
								vote.gameObject.SetActive(true);
							vote.Find("Label_name").GetComponent<UILabel>().text = A_messages[index].vote_name[i];
							UIButton button_vote = vote.Find("BG").GetComponent<UIButton>();
							button_vote.onClick.Clear();
							// The option number sent is 1-based, along with the thread and its
							// parent forum.
							int vote_num = i+1;
							EventDelegate.Add(button_vote.onClick, delegate ()
							                  {
								AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
								ActionManager.Instance.GetComponent<ActionManager>().Forum_voting(panel_data_thread_show.id,panel_data_thread_show.parent_id,vote_num);
							});
						}
					}
					// The panel hangs below the message label at the full height of its rows; the
					// background or the closed note is then anchored to it.
					vote_panel.height = size_of_vote*temp;
					vote_panel.topAnchor.target = vote_panel.bottomAnchor.target = Obj.transform.Find("Label_Message");
					vote_panel.topAnchor.relative = vote_panel.bottomAnchor.relative = 0;
					vote_panel.topAnchor.absolute = 0;
					vote_panel.bottomAnchor.absolute = -vote_panel.height;
					vote_panel.ResetAndUpdateAnchors();
					
					// A closed poll adds a note under the options, and the background stretches to
					// 15 units below that note instead of below the options.
					if(A_messages[index].vote_closed){
						UIWidget closed_vote = Obj.transform.Find("Label_Message_addition").GetComponent<UIWidget>();
						if(!closed_vote.gameObject.activeSelf)
							closed_vote.gameObject.SetActive(true);
						closed_vote.gameObject.GetComponent<UILabel>().text = ScriptLocalization.forum_interview_closed;
						closed_vote.topAnchor.target = closed_vote.bottomAnchor.target = vote_panel.transform;
						closed_vote.topAnchor.relative = closed_vote.bottomAnchor.relative = 0;
						closed_vote.topAnchor.absolute = 0;
						closed_vote.bottomAnchor.absolute = -closed_vote.height;
						closed_vote.ResetAndUpdateAnchors();
						
						Background.bottomAnchor.target = closed_vote.transform;
						Background.bottomAnchor.relative = 0;
						Background.bottomAnchor.absolute = -15;
						Background.ResetAndUpdateAnchors();
					}
					else
					{
						Background.bottomAnchor.target = vote_panel.transform;
						Background.bottomAnchor.relative = 0;
						Background.bottomAnchor.absolute = -15;
						Background.ResetAndUpdateAnchors();
					}
				}
				else
				if(Background.bottomAnchor.target!=Obj.transform.Find("Label_Message").transform)
				{
					// Without a poll, the background is anchored back to the message label only if
					// it currently points elsewhere, and a leftover closed-poll note is hidden.
					Background.bottomAnchor.target = Obj.transform.Find("Label_Message").transform;
					Background.bottomAnchor.relative = 0;
					Background.bottomAnchor.absolute = -15;
					Background.ResetAndUpdateAnchors();
					
					if(Obj.transform.Find("Label_Message_addition").gameObject.activeSelf)
						Obj.transform.Find("Label_Message_addition").gameObject.SetActive(false);
				}
				Obj.transform.Find("DragIt").GetComponent<UIWidget>().ResetAndUpdateAnchors();
				Obj.transform.Find("DragIt").GetComponent<UIWidget>().ResizeCollider();
				
			}
		}

		/// <summary>
		/// Кнопка, возвращающая к списку топиков
		/// </summary>
		private void ReturnButton()
		{
			// The thread stack comes first, then the top-level list when parent_id is -1, and
			// otherwise the parent forum.
			if(lastTopicId >= 0)
			{
				ActionManager.Instance.GetComponent<ActionManager>().ThreadShow (lastTopicId);
			}
			else if (parent_id == -1)
			{
                ActionManager.Instance.GetComponent<ActionManager>().Forum();
			}
			else
			{
                ActionManager.Instance.GetComponent<ActionManager>().ForumShow (parent_id);
			}
		}

        private void ReturnButtonClan()
        {
            // The clan version ignores the thread stack: it goes back to the clan's forum entry or
            // to the parent forum.
            if (parent_id == -1)
            {
                ActionManager.Instance.State.GetSceneComponent<UI.Clan.UIClanMain>().OnForum();
            }
            else
            {
					ActionManager.Instance.GetComponent<ActionManager>().ForumShow (parent_id);
			}
        }

        private bool CheckMessageId(int ID)
        {
            // Reports whether any slot in the current view's data array holds the given index. The
            // Forum view searches threads and every other view searches messages. Empty slots have
            // index 0, so 0 would always match; callers clamp their windows to start at 1.
            int i = 0;
            if (This_type == ShowType.Forum)
            {
				Debug.Log("Ищем по форуму");
                for (i=0; i < A_threads.Length; i++)
                {
                    if (A_threads[i].index == ID)
                        return true;
                }
            }
            else
            {
                for (i = 0; i < A_messages.Length; i++)
                {
                    if (A_messages[i].index == ID)
                        return true;
                }            
            }

            return false;
        }

		private void Thread_goto_button()
		{
			// The button does nothing when four checks on the first and last rows all hold: the
			// last row is the last message, its bottom is above the lower scroll edge minus 40,
			// the first row is message 1, and its top is below the upper scroll edge.
			if(Table.items[Table.V_last_index].ID==panel_data_thread_show.message_count)
			   if(Table.items[Table.V_last_index].V_bottom>UList.V_scroll_bottom_x-40)
			   if(Table.items[0].ID==1)
			   if(Table.items[0].V_top<UList.V_scroll_top_x)
					return;
		    
			// If the first row's top is below the upper scroll edge, it jumps to the end, using
			// the same 15-index window and page formula as Set_messages_max; otherwise it jumps to
			// the start.
			if(Table.items[0].V_top<UList.V_scroll_top_x)
			{
				V_GoTo = panel_data_thread_show.message_count;
				V_GoTo_from = V_GoTo-14;
				if(V_GoTo_from<1)
					V_GoTo_from = 1;
				V_GoTo_to = V_GoTo_from+14;
				if(V_GoTo_to>panel_data_thread_show.message_count)
					V_GoTo_to = panel_data_thread_show.message_count;
				int goto_page = (V_GoTo_from-1)/panel_data_thread_show.page_size;
				if(goto_page<1)
					goto_page = 1;
                ActionManager.Instance.GetComponent<ActionManager>().ThreadShow_additional(panel_data_thread_show.id, goto_page, 3);
			}
			else
			{
				// The start window is 1 to 15, clamped to the message count, loaded as page 1 with
				// 2 as the last argument.
				V_GoTo = 1;
				V_GoTo_from = V_GoTo-14;
				if(V_GoTo_from<1)
					V_GoTo_from = 1;
				V_GoTo_to = V_GoTo_from+14;
				if(V_GoTo_to>panel_data_thread_show.message_count)
					V_GoTo_to = panel_data_thread_show.message_count;
                ActionManager.Instance.GetComponent<ActionManager>().ThreadShow_additional(panel_data_thread_show.id, 1, 2);
			}
		}

		private void Forum_goto_button()
		{
			// Same as Thread_goto_button, with thread_count and forum requests.
			if(Table.items[Table.V_last_index].ID==panel_data_forum_show.thread_count)
			   if(Table.items[Table.V_last_index].V_bottom>UList.V_scroll_bottom_x-40)
			   if(Table.items[0].ID==1)
			   if(Table.items[0].V_top<UList.V_scroll_top_x)
					return;
						
			if(Table.items[0].V_top<UList.V_scroll_top_x)
			{
				V_GoTo = panel_data_forum_show.thread_count;
				V_GoTo_from = V_GoTo-14;
				if(V_GoTo_from<1)
					V_GoTo_from = 1;
				V_GoTo_to = V_GoTo_from+14;
				if(V_GoTo_to>panel_data_forum_show.thread_count)
					V_GoTo_to = panel_data_forum_show.thread_count;
				int goto_page = (V_GoTo_from-1)/panel_data_forum_show.page_size;
				if(goto_page<1)
					goto_page = 1;
				ActionManager.Instance.GetComponent<ActionManager>().ForumShow_additional(panel_data_forum_show.id,goto_page,3);
			}
			else
			{
				V_GoTo = 1;
				V_GoTo_from = V_GoTo-14;
				if(V_GoTo_from<1)
					V_GoTo_from = 1;
				V_GoTo_to = V_GoTo_from+14;
				if(V_GoTo_to>panel_data_forum_show.thread_count)
					V_GoTo_to = panel_data_forum_show.thread_count;
				ActionManager.Instance.GetComponent<ActionManager>().ForumShow_additional(panel_data_forum_show.id,1,2);
			}
		}

		/// <summary>
		/// Активация инструментов добавления сообщения
		/// </summary>
		private void Activate_Add_Message(string Str_text, string Str_pre_text, string thread_name, int thread_ID, string Str_button)
		{
			// Opens the message form. A prefilled text shorter than 2 characters resets both
			// inputs and the mirrored label to the empty prompt. The form's cancel and send
			// handlers are replaced on every call.
			Obj_add_new_message.SetActive(true);
			Transform BG = Obj_add_new_message.transform.Find("BG");
			if(Str_text.Length<2)
			{
				BG.Find("Label_hidden_message").GetComponent<UIInput>().defaultText = BG.Find("Label_message").GetComponent<UIInput>().defaultText = ScriptLocalization.forum_enterMessage;
				BG.Find("Label_hidden_message").GetComponent<UIInput>().value = BG.Find("Label_message").GetComponent<UIInput>().value = string.Empty;

				HelpForumAdvertInputLabel.GetComponent<UIInput>().defaultText = ScriptLocalization.forum_enterMessage;
				HelpForumAdvertInputLabel.GetComponent<UIInput>().value = string.Empty;
            }
			// The text passed in is written last, so an empty string still leaves the field empty.
			BG.Find("Label_message").GetComponent<UIInput>().value = Str_text;
			BG.Find("Label_thread").GetComponent<UILabel>().text = thread_name;
			
			UIButton BTN = BG.Find("Button_cancel").GetComponent<UIButton>();
			BTN.onClick.Clear();
			EventDelegate.Add(BTN.onClick, delegate()
			{
				AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
				Obj_add_new_message.SetActive(false);
			});
			
			BTN = BG.Find("Button_add_post").GetComponent<UIButton>();
			BTN.transform.Find("Label_thread").GetComponent<UILabel>().text = Str_button;
			BTN.onClick.Clear();
			EventDelegate.Add(BTN.onClick, delegate()
			                  {
				// Texts of one character or less are refused with a tooltip. The prefix, such as
				// "name, " from a reply, goes in front only when the message is sent.
				if(BG.Find("Label_message").GetComponent<UIInput>().value.Length<=1)
				{
					UITooltip.Show(ScriptLocalization.message_veryShortMessage);
					return;
				}
				AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
				ActionManager.Instance.Forum_add_message(Str_pre_text+BG.Find("Label_message").GetComponent<UIInput>().value, thread_ID);
			});

			// Smile buttons add to this field from now on.
			Input_smile = BG.Find("Label_message").GetComponent<UIInput>();
		}

		/// <summary>
		/// Активация инструментов добавления топика
		/// </summary>
		private void Activate_Add_Thread(int forum_ID)
		{
			// Opens the thread form in create mode. The same form serves Activate_Edit_Thread, so
			// labels, values and both handlers are reset here.
			Obj_add_new_thread.SetActive(true);
			Transform BG = Obj_add_new_thread.transform.Find("BG");
            labelBtnThreadForm.text = ScriptLocalization.Get("Создать топик");
            BG.Find("Label_message").GetComponent<UIInput>().defaultText = ScriptLocalization.forum_enterTopicMessage;
            BG.Find("Label_message").GetComponent<UIInput>().value = string.Empty;
			
			BG.Find("Label_thread").GetComponent<UIInput>().defaultText = ScriptLocalization.forum_enterTopicName;
            BG.Find("Label_thread").GetComponent<UIInput>().text = string.Empty;
			
			UIButton BTN = BG.Find("Button_cancel").GetComponent<UIButton>();
			BTN.onClick.Clear();
			EventDelegate.Add(BTN.onClick, delegate()
                              {
				AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
				Obj_add_new_thread.SetActive(false);
			});
			
			BTN = BG.Find("Button_add_post").GetComponent<UIButton>();
			BTN.onClick.Clear();
			// The title and the text must each be longer than one character before the thread is
			// created in forum_ID.
			EventDelegate.Add(BTN.onClick, delegate()
			                  {
				if(BG.Find("Label_thread").GetComponent<UIInput>().value.Length<=1)
				{
					UITooltip.Show(ScriptLocalization.message_veryShortMessage);
					return;
				}
				if(BG.Find("Label_message").GetComponent<UIInput>().value.Length<=1)
				{
					UITooltip.Show(ScriptLocalization.message_veryShortMessage);
					return;
				}
				AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
				ActionManager.Instance.Forum_add_thread(BG.Find("Label_thread").GetComponent<UIInput>().value,BG.Find("Label_message").GetComponent<UIInput>().value,forum_ID);
			});
		}

		/// <summary>
		/// Активация инструментов добавления топика
		/// </summary>
		public void Activate_Edit_Thread(PanelDataEditThread data)
		{
			// Reuses the thread form in edit mode, filled with the current title and text. Saving
			// queues a request that sends both ids from data with the new values.
			panel_data_edit_thread = data;
            
			Obj_add_new_thread.SetActive(true);
			Transform BG = Obj_add_new_thread.transform.Find("BG");
			labelBtnThreadForm.text = ScriptLocalization.Get("Сохранить топик");
			BG.Find("Label_message").GetComponent<UIInput>().defaultText = ScriptLocalization.forum_enterTopicMessage;
			BG.Find("Label_message").GetComponent<UIInput>().value = data.message;
			
			BG.Find("Label_thread").GetComponent<UIInput>().defaultText = ScriptLocalization.forum_enterTopicName;
			BG.Find("Label_thread").GetComponent<UIInput>().value = data.thread_name;
			
			UIButton BTN = BG.Find("Button_cancel").GetComponent<UIButton>();
			BTN.onClick.Clear();
			EventDelegate.Add(BTN.onClick, delegate()
                              {
				AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
				Obj_add_new_thread.SetActive(false);
			});
			
			BTN = BG.Find("Button_add_post").GetComponent<UIButton>();
			BTN.onClick.Clear();
			EventDelegate.Add(BTN.onClick, delegate()
			                  {
				if(BG.Find("Label_thread").GetComponent<UIInput>().value.Length<=1)
				{
					UITooltip.Show(ScriptLocalization.message_veryShortMessage);
					return;
				}
				if(BG.Find("Label_message").GetComponent<UIInput>().value.Length<=1)
				{
					UITooltip.Show(ScriptLocalization.message_veryShortMessage);
					return;
				}
				AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
				ActionManager.RequestAdd(delegate()
					{
						ActionManager.Request<ForumRequest>().SendThreadEditUpdate(data.thread_id, data.message_id, BG.Find("Label_thread").GetComponent<UIInput>().value, BG.Find("Label_message").GetComponent<UIInput>().value);
					});
			});
		}

		/// <summary>
		/// Активация инструментов добавления вопроса
		/// </summary>
		private void Activate_Add_Thread_Vote(int forum_ID)
		{
			// Opens the poll form with five answer fields, all cleared.
			Obj_add_new_thread_vote.SetActive(true);
			Transform BG = Obj_add_new_thread_vote.transform.Find("BG");
			
			BG.Find("Label_message").GetComponent<UILabel>().text = BG.Find("Label_message").GetComponent<UIInput>().defaultText = ScriptLocalization.forum_enterInterviewMessage;
			BG.Find("Label_message").GetComponent<UIInput>().value = string.Empty;
			
			BG.Find("Label_thread").GetComponent<UILabel>().text = BG.Find("Label_thread").GetComponent<UIInput>().defaultText = ScriptLocalization.forum_enterInterviewName;
			BG.Find("Label_thread").GetComponent<UIInput>().value = string.Empty;
			
			for(int i=1;i<=5;i++)
			{
				Transform Label = BG.Find("Label_newvote_"+i);
				Label.GetComponent<UILabel>().text = Label.GetComponent<UIInput>().defaultText = string.Format(ScriptLocalization.forum_enterInterviewVar, i);
				Label.GetComponent<UIInput>().value = string.Empty;
			}
			
			UIButton BTN = BG.Find("Button_cancel").GetComponent<UIButton>();
			BTN.onClick.Clear();
			EventDelegate.Add(BTN.onClick, delegate()
			                  {
				AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
				Obj_add_new_thread_vote.SetActive(false);
			});
			
			BTN = BG.Find("Button_add_post").GetComponent<UIButton>();
			BTN.onClick.Clear();
			EventDelegate.Add(BTN.onClick, delegate()
			                  {
				if(BG.Find("Label_thread").GetComponent<UIInput>().value.Length<=1)
				{
					UITooltip.Show(ScriptLocalization.message_veryShortMessage);
					return;
				}
				if(BG.Find("Label_message").GetComponent<UIInput>().value.Length<=1)
				{
					UITooltip.Show(ScriptLocalization.message_veryShortMessage);
					return;
				}
				
				// Empty fields stay as empty strings in their position, so answers keep their
				// order; fields 1 and 3 give ["a", "", "b", "", ""]. At least two answers are
				// required.
				int count_x=0;
				string[] vv = new string[5];
				for(int i=1;i<=5;i++)
				{
					Transform Label = BG.Find("Label_newvote_"+i);
					if(Label.GetComponent<UIInput>().value.Length>0)
					{
						count_x++;
						vv[i-1] = Label.GetComponent<UIInput>().value;
					}
					else
						vv[i-1] = string.Empty;
				}
				if(count_x<=1)
				{
					UITooltip.Show(ScriptLocalization.message_forumNotEnoughAnswers);
					return;
				}
				AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
				
				ActionManager.Instance.Forum_add_thread(BG.Find("Label_thread").GetComponent<UIInput>().value,
				                                        BG.Find("Label_message").GetComponent<UIInput>().value,
				                                        vv,forum_ID);
				
			});
		}
		
		/// <summary>
		/// Активация инструмента проверки всего
		/// </summary>
		private void Activate_Check_All(int forum_ID)
		{
			// Asks for confirmation before marking all threads in the forum as read; CheckedAll
			// updates the icons afterwards.
			System.Action cback_yes = delegate()
			{
				AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
				ActionManager.Instance.Forum_check_all(forum_ID);
			};
			System.Action cback_no = delegate()
			{
				AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			};
			string tmp = ScriptLocalization.Get("forum.topics.checkedAsRead");
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			ActionManager.Instance.ShowYesNo(tmp, cback_yes, cback_no,true);
		}

		/// <summary>
		/// Запрос на оправку пачки данных
		/// </summary>
		public void Set_Thread()
		{
			// Sets up a jump to the top of the forum list, over indexes 1 to 15 clamped to
			// thread_count, and requests page 1 with 2 as the last argument.
			V_GoTo = 1;
			V_GoTo_from = V_GoTo-14;
			if(V_GoTo_from<1)
				V_GoTo_from = 1;
			V_GoTo_to = V_GoTo_from+14;
			if(V_GoTo_to>panel_data_forum_show.thread_count)
				V_GoTo_to = panel_data_forum_show.thread_count;
			ActionManager.Instance.GetComponent<ActionManager>().ForumShow_additional(panel_data_forum_show.id,1,2);
		}

		/// <summary>
		/// Иконка всех топиков меняется на прочтенные.
		/// </summary>
		public void CheckedAll()
		{
			// Changes icons on rows already drawn and marks every slot read, so rows recycled
			// later also draw as read.
			for(int i = 0 ; i <= Table.V_last_index ; i++)
			{
				Transform check_ico = Table.items[i].GObject.transform.Find("Ico");
				if(check_ico!=null &&  check_ico.GetComponent<UI2DSprite>().sprite2D==Spr_thread_unread)
					check_ico.GetComponent<UI2DSprite>().sprite2D = Spr_thread;
			}
			for(int i=0;i<A_threads.Length;i++)
			{
				if(A_threads[i]!=null)
					A_threads[i].read = true;
			}
		}

        public void SetThreadButtons(PanelData_ThreadShow data)
        {
            // Stores the thread data before InitFooter, whose close, pin and protect buttons read
            // this field while the footer is built.
            panel_data_thread_show = data;
            List<ButtonType> btns = new List<ButtonType>();
			if(data.Can_write)
			{
				btns.Add(ButtonType.CrMessage);
			}
            if (data.Can_edit)
                btns.Add(ButtonType.EditTopic);
            if (data.Can_close)
                btns.Add(ButtonType.CloseThread);// "Button_CloseThread"
            if (data.Can_attach)
                btns.Add(ButtonType.PinThread);// "Button_PinThread"
            if (data.Can_protect)
                btns.Add(ButtonType.ProtectThread);// "Button_ProtectThread"
            if (data.Can_delete)
                btns.Add(ButtonType.DelThread);// "Button_DelThread"

            // Called on every permission update, so button labels follow the latest closed, pinned
            // and protected flags.
            InitFooter(btns);

            // The banner text is set here and shown by Update; "[413016]" is an NGUI colour tag at
            // the start of the text.
            if (data.Is_closed)
            {
                if (data.closer_name == null || data.closer_name == string.Empty)
                    Obj_loading_closed.transform.Find("Label").GetComponent<UILabel>().text = "[413016]" + ScriptLocalization.forum_topicClosed;
                else
                    Obj_loading_closed.transform.Find("Label").GetComponent<UILabel>().text = string.Format(ScriptLocalization.forum_topicClosedPerson, "[413016]" + data.closer_name + "[-]");
            }

            // Set_ThreadShow clears this flag through SetNull before it reaches this point, so the
            // jump to the last message only happens when SetThreadButtons is called on its own
            // after a delete, close or open.
            if(Is_control_set)
            {
                Is_control_set = false;
                Debug.Log("Инициируем переход");
                V_GoTo = data.message_count;
                V_GoTo_from = V_GoTo-14;
                if(V_GoTo_from<1)
                    V_GoTo_from = 1;
                V_GoTo_to = V_GoTo_from+14;
                if(V_GoTo_to>data.message_count)
                    V_GoTo_to = data.message_count;
                int goto_page = (V_GoTo_from-1)/data.page_size;
                if(goto_page<1)
                    goto_page = 1;
                ActionManager.Instance.GetComponent<ActionManager>().ThreadShow_additional(data.id, goto_page, 3);
            }
        }

        private void InitFooter(List<ButtonType> btns)
        {
            // Rebuilds the footer: all children are hidden, goto is shown, then each requested
            // button is shown with a fresh handler and placed. The toggle buttons read their state
            // now, so their label and action stay as built until the next call.
            EventDelegate.Callback cback_yes;
            System.Action cback_no = null;
            cback_no = delegate ()
            {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            };

            // Hiding every child first means buttons from a previous view never stay visible.
            foreach (Transform t in Obj_footer.transform)
                if (t.gameObject.activeSelf)
                    t.gameObject.SetActive(false);

            Button_goto.gameObject.SetActive(true);

            // Null, as passed from Set, leaves only the goto button.
            if (btns == null)
                return;

            Transform[] buttons = new Transform[btns.Count];
            for (int i = 0; i < btns.Count; i++)
            {
                cback_yes = null;
                if (btns[i] == ButtonType.CrThread)
                {
                    buttons[i] = Obj_footer.transform.Find("Button_CrThread");
                    cback_yes = delegate ()
                    {
                        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                        Activate_Add_Thread(panel_data_forum_show.id);
                    };
                    buttons[i].Find("Border").Find("Label").GetComponent<UILabel>().text = ScriptLocalization.forum_action_create;
                }
                else if (btns[i] == ButtonType.CheckAll)
                {
                    buttons[i] = Obj_footer.transform.Find("Button_CheckAll");
                    cback_yes = delegate ()
                    {
                        Activate_Check_All(panel_data_forum_show.id);
                    };
                    buttons[i].Find("Border").Find("Label").GetComponent<UILabel>().text = ScriptLocalization.forum_action_read;
                }
                else if (btns[i] == ButtonType.CrQuestion)
                {
                    buttons[i] = Obj_footer.transform.Find("Button_CrQuestion");
                    cback_yes = delegate ()
                    {
                        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                        Activate_Add_Thread_Vote(panel_data_forum_show.id);
                    };
                    buttons[i].Find("Border").Find("Label").GetComponent<UILabel>().text = ScriptLocalization.forum_action_interview;
                }
                else if (btns[i] == ButtonType.CrMessage)
                {
                    buttons[i] = Obj_footer.transform.Find("Button_CrMessage");
                    cback_yes = delegate ()
                    {
                        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                        Activate_Add_Message(string.Empty, string.Empty, ScriptLocalization.Get("Сообщение"), panel_data_thread_show.id, ScriptLocalization.forum_action_send);
                    };
                    buttons[i].Find("Border").Find("Label").GetComponent<UILabel>().text = ScriptLocalization.forum_action_write;
                }
                else if (btns[i] == ButtonType.EditTopic)
                {
                    buttons[i] = Obj_footer.transform.Find("Button_EditTopic");
                    cback_yes = delegate ()
                    {
                        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                        ActionManager.RequestAdd(delegate()
						{
							ActionManager.Request<ForumRequest>().SendThreadEdit (panel_data_thread_show.id);
						});
                    };
                    buttons[i].Find("Border").Find("Label").GetComponent<UILabel>().text = ScriptLocalization.Get("Править");
                }
                else if (btns[i] == ButtonType.DelThread)
                {
                    buttons[i] = Obj_footer.transform.Find("Button_DelThread");
                    string descr = ScriptLocalization.forum_action_deleteDesc;
					System.Action cback_yes2 = delegate ()
                    {
                        Is_control_set = true;
                        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);					
						ActionManager.Instance.GetComponent<ActionManager>().Forum_thread_delete(panel_data_thread_show.id);
					};
					
					cback_yes = delegate()
					{
                        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                        ActionManager.Instance.ShowYesNo(descr, cback_yes2, cback_no, true);
                    };					
                    buttons[i].Find("Border").Find("Label").GetComponent<UILabel>().text = ScriptLocalization.forum_action_delete;
                }
                else if (btns[i] == ButtonType.CloseThread)
                {
                    buttons[i] = Obj_footer.transform.Find("Button_CloseThread");

                    // The open or close choice is fixed when the footer is built, and the
                    // confirmation sets Is_control_set so the refreshed thread jumps to its end.
                    bool closed = panel_data_thread_show.Is_closed;
                    string descr = string.Empty;
                    System.Action cback_yes2 = null;

                    if(closed)
                    {
                        buttons[i].Find("Border").Find("Label").GetComponent<UILabel>().text = ScriptLocalization.forum_action_open;
                        descr = ScriptLocalization.forum_action_openDesc;
                        cback_yes2 = delegate ()
                        {
                            Is_control_set = true;
                            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                            ActionManager.Instance.GetComponent<ActionManager>().Forum_thread_close(panel_data_thread_show.id, false);
                        };
                    }
                    else
                    {
                        buttons[i].Find("Border").Find("Label").GetComponent<UILabel>().text = ScriptLocalization.forum_action_close;
                        descr = ScriptLocalization.forum_action_closeDesc;
                        cback_yes2 = delegate ()
                        {
                            Is_control_set = true;
                            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                            ActionManager.Instance.GetComponent<ActionManager>().Forum_thread_close(panel_data_thread_show.id, true);
                        };
                    }
                    cback_yes = delegate ()
                    {
                        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                        ActionManager.Instance.ShowYesNo(descr, cback_yes2, cback_no, true);
                    };
                }
                else if (btns[i] == ButtonType.PinThread)
                {
                    buttons[i] = Obj_footer.transform.Find("Button_PinThread");

                    bool pined = panel_data_thread_show.Is_attached;
                    string descr = string.Empty;
                    System.Action cback_yes2 = null;
                    
					if(pined)
                    {
                        buttons[i].Find("Border").Find("Label").GetComponent<UILabel>().text = ScriptLocalization.forum_action_unpin;
                        descr = ScriptLocalization.forum_action_unpinDesc;
                        cback_yes2 = delegate ()
                        {
                            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                            ActionManager.Instance.GetComponent<ActionManager>().Forum_thread_pick(panel_data_thread_show.id, false);
                        };
                    }
                    else
                    {
                        buttons[i].Find("Border").Find("Label").GetComponent<UILabel>().text = ScriptLocalization.forum_action_pin;
                        descr = ScriptLocalization.forum_action_pinDesc;
                        cback_yes2 = delegate ()
                        {
                            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                            ActionManager.Instance.GetComponent<ActionManager>().Forum_thread_pick(panel_data_thread_show.id, true);
                        };
                    }
                    cback_yes = delegate ()
                    {
                        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                        ActionManager.Instance.ShowYesNo(descr, cback_yes2, cback_no, true);
                    };
                }
                else if (btns[i] == ButtonType.ProtectThread)
                {
					buttons[i] = Obj_footer.transform.Find("Button_ProtectThread");

                    bool protect = panel_data_thread_show.Is_saved;
                    string descr = string.Empty;
                    System.Action cback_yes2 = null;

                    if (protect)
                    {
                        buttons[i].Find("Border").Find("Label").GetComponent<UILabel>().text = ScriptLocalization.forum_action_undefend;
                        descr = ScriptLocalization.forum_action_undefendDesc;
                        cback_yes2 = delegate ()
                        {
                            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                            ActionManager.Instance.GetComponent<ActionManager>().Forum_thread_protect(panel_data_thread_show.id, false);
                        };
                    }
                    else
                    {
                        buttons[i].Find("Border").Find("Label").GetComponent<UILabel>().text = ScriptLocalization.forum_action_defend;
                        descr = ScriptLocalization.forum_action_defendDesc;
                        cback_yes2 = delegate ()
                        {
                            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                            ActionManager.Instance.GetComponent<ActionManager>().Forum_thread_protect(panel_data_thread_show.id, true);
                        };
                    }
                    cback_yes = delegate ()
                    {
                        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                        ActionManager.Instance.ShowYesNo(descr, cback_yes2, cback_no, true);
                    };
                }
                // Each button's click handlers are replaced with the single callback built above.
                buttons[i].GetComponent<UIButton>().onClick.Clear();
                EventDelegate.Add(buttons[i].GetComponent<UIButton>().onClick, cback_yes);
                if (!buttons[i].gameObject.activeSelf)
                    buttons[i].gameObject.SetActive(true);

                // Buttons are spaced 100 units apart around the centre: 3 buttons sit at -100, 0
                // and 100, and 2 at -50 and 50.
                buttons[i].localPosition = new Vector3((i - (btns.Count - 1) / 2f) * 100, buttons[i].localPosition.y, 0);
            }
        }

        public void OnSmileBtnPost(UIInput inp)
        {
            // Hands the given input to the shared smile panel, which is separate from the built-in
            // three-smile pad in Awake_Script.
            UISmilePanel.Inst.OnActive(inp);
        }
	}
}

/*
 * Builds a scrolling list of players, each row showing name, rating, avatar and online mark, with
 * three category tabs and a search panel. Set resets everything through SetNull and stores each
 * incoming player in a 300-slot array at the slot UList hands back. UList then builds rows that
 * read their data from that array through PrepareNewObject. When UList raises onLoadRequest, a
 * request for 40 more entries in the same category is queued with ActionManager.
 */
using System.Collections.Generic;
using UnityEngine;
using GameCore.UI.Common;
using GameCore.Common;
using GameCore.Tools;
using GameCore.Data;

namespace GameCore.UI.WhoOnline
{
    public class UIWhoOnline : MonoBehaviour, UIRootNode
    {
        private static UIWhoOnline instValue;

        /// <summary>
        /// Because UnityEngine.Object overloads ==, a destroyed cached instance compares as null
        /// and is looked up again.
        /// </summary>
        public static UIWhoOnline inst
        {
            get
            {
                if (instValue == null)
                    instValue = ActionManager.Instance.State.GetSceneComponent<UIWhoOnline>();

                return instValue;
            }
        }

        /// <summary>
        /// Returns true only while the game is in the WhoOnline state with this screen and its
        /// search panel both active; with isClose set it also hides the panel, so one call can both
        /// test and dismiss it.
        /// </summary>
        public static bool CheckShown(bool isClose)
        {
            if (StateMachine.inst.state == StateMachine.GameState.WhoOnline)
            {
                if (inst.gameObject.activeSelf &&
                    inst.panel_find_player.activeSelf)
                {
                    if (isClose)
                        inst.panel_find_player.SetActive(false);

                    return true;
                }
            }

            return false;
        }

        public class PanelData
        {
            public int online_count;
            public int update_time;
            public List<PlayerData> players;

            public int category;
        }

        public class PlayerData
        {
            public string name;
            public int rating;
            public string avatar_str;

            public int gender;
            public int id;

            public int number;

            public bool online;
        }

        public GameObject scroll_long_prefab;

        public GameObject[] footer_descriptions = new GameObject[3];


        public UITable_Galvaro Table;
        public UIUnlimitedList_Galvaro UList;

        public UIScrollView scroll_view;
        public GameObject panel_find_player;
        public UIInput input_find_player;

        public UI2DSprite[] buttons_category = new UI2DSprite[3];

        public Sprite sprite_category_on;
        public Sprite sprite_category_off;

        public Color color_category_on;
        public Color color_category_off;

        /// <summary>
        /// players_all_array is indexed by the slot numbers UList.SetFreeElement returns, not by
        /// player number, and SetNull sizes UList to the same count.
        /// </summary>
        const int V_max_array = 300;
        PlayerData[] players_all_array = new PlayerData[V_max_array];
        int players_all_array_num = 0;

        PanelData panel_data;

        Vector2 V_panel_y_null = Vector2.zero;
        float PanelOffsetY;

        bool Is_awaked = false;

        void Awake()
        {
            // Guarded because SetNull calls Awake directly, possibly before Unity has run it; the
            // starting position must be read once, before any scrolling has moved the view.
            if (!Is_awaked)
            {
                V_panel_y_null = new Vector2(scroll_view.transform.localPosition.y, scroll_view.GetComponent<UIPanel>().clipOffset.y);
                PanelOffsetY = V_panel_y_null.x + V_panel_y_null.y;
                Is_awaked = true;
            }
        }

        void Start()
        {
            scroll_view.movement = UIScrollView.Movement.Vertical;
        }

        public void SetNull()
        {
            Awake();

            scroll_view.transform.localPosition = new Vector3(0, V_panel_y_null.x, 0);
            SetOffset();

            // Every slot gets a fresh blank PlayerData with id 0, so a row for an unfilled slot
            // carries id 0, which UIWhoOnline_scroll_long.OnView ignores.
            for (int i = 0; i < V_max_array; i++)
                players_all_array[i] = new PlayerData();

            players_all_array_num = 0;

            if (UList.A_elements.Length <= V_max_array)
                UList.ResizeElements(V_max_array);



            // Disabling the NGUI SpringPanel stops a spring animation that is still running from
            // moving the table after the position reset above.
            if (Table.transform.parent.GetComponent<SpringPanel>() != null)
                Table.transform.parent.GetComponent<SpringPanel>().enabled = false;

            UList.onCreateNew.Clear();
            UList.onLoadRequest.Clear();

            Table.DeleteAll(true);
            UList.Preparetion(); UList.PanelOffsetY = V_panel_y_null.x - V_panel_y_null.y;

            GeneralPrefs.SetObjActive(panel_find_player, false);
        }

        public void Set(PanelData data)
        {
            SetNull();
            // SwitchToCategory runs before panel_data is replaced, so it compares against the
            // previous data: the first call plays no click sound, and an unchanged category skips
            // restyling the tabs.
            SwitchToCategory(data.category);



            UList.onLoadRequest.Clear();
            EventDelegate.Add(UList.onLoadRequest,
                delegate
                {
                    // Works out the other end of a 40-entry range from UList's direction: with
                    // load_from 120, load_way 1 requests 120 to 160 and any other way requests 120
                    // to 80. The category is captured from data, so later loads keep the category
                    // this screen was opened with.
                    int f = UList.load_from;
                    if (UList.load_way == 1)
                        f += 40;
                    else
                        f -= 40;

                    ActionManager.RequestClass_add(ActionManager.RequestTypes.WhoOnline_Additional, UList.load_from, f, data.category);
                });


            UList.onCreateNew.Clear();
            EventDelegate.Add(UList.onCreateNew, delegate { PrepareNewObject(UList.New_object, UList.index); });

            // While creating mode is on, AddPlayer also asks UList to build a row for each slot it
            // fills; switching it off afterwards makes later AddPlayer calls only store data.
            UList.Is_creating_mode = true;
            UList.Obj_prefab = scroll_long_prefab;

            foreach (var elem in data.players)
            {
                AddPlayer(elem);
            }

            UList.Is_creating_mode = false;
            UList.Is_wait_request = false;



            panel_data = data;
        }



        void PrepareNewObject(GameObject Obj, int index)
        {
            PlayerData player_data = null;

            player_data = players_all_array[index];

            Obj.GetComponent<UIWhoOnline_scroll_long>().Set(player_data);
        }

        int Memory_index = -1;

        public void AddPlayer(PlayerData new_data)
        {
            // The player's number and its neighbours number-1 and number+1 go to UList, which
            // returns the storage slot; the last slot used stays in Memory_index.
            Memory_index = UList.SetFreeElement(new_data.number, new_data.number - 1, new_data.number + 1);

            players_all_array[Memory_index] = new_data;

            if (UList.Is_creating_mode)
                UList.AddObject(Memory_index);

            UList.Is_wait_request = false;

            if (UList.V_id_last < new_data.number)
                UList.V_id_last = new_data.number;

            // Scrolling is enabled only once the table's last index reaches 9.
            scroll_view.enabled = Table.V_last_index >= 9;
        }

        private void SetOffset()
        {
            // The clip offset follows the table parent's position: with parent y 100 and
            // PanelOffsetY 40, the offset y becomes -60.
            scroll_view.GetComponent<UIPanel>().clipOffset = new Vector2(0, -Table.transform.parent.localPosition.y + PanelOffsetY);
        }

        public void ActivateFindPanel()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            panel_find_player.SetActive(!panel_find_player.activeSelf);
            input_find_player.value = "";
        }

        public void FindPlayer()
        {
            Log.Write("Ищем игрока с ником " + input_find_player.value);
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

            ActionManager.RequestClass_add(ActionManager.RequestTypes.OtherProfile_Search, input_find_player.value);
        }

        public void OnClose()
        {
            AudioManager.PlaySound(AudioManager.SoundList.Close);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
        }

        private void SwitchToCategory(int index)
        {
            Log.Write("SwitchToCategory index = {0}", index);

            if (panel_data != null)
            if (panel_data.category == index)
                return;

            if (panel_data != null)
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

            for (int i = 0; i < 3; i++)
            {
                buttons_category[i].sprite2D = (i == index) ? sprite_category_on : sprite_category_off;

                // The selected tab's collider is turned off so it cannot be clicked again; an
                // index outside 0 to 2 leaves every tab styled off and clickable.
                buttons_category[i].GetComponent<BoxCollider>().enabled = (index != i);

                buttons_category[i].transform.Find("Label").GetComponent<UILabel>().color = (i == index) ? color_category_on : color_category_off;

                buttons_category[i].GetComponent<UIButton>().normalSprite2D = (i == index) ? sprite_category_on : sprite_category_off;
                buttons_category[i].GetComponent<UIButton>().hoverSprite2D = (i == index) ? sprite_category_on : sprite_category_off;

                GeneralPrefs.SetObjActive(footer_descriptions[i], i == index);
            }
        }

        public void OnSwitchToAll()
        {
            ActionManager.RequestClass_add(ActionManager.RequestTypes.WhoOnline);
        }

        public void OnSwitchToFreePlayers()
        {
            ActionManager.RequestClass_add(ActionManager.RequestTypes.WhoOnlineNoClan);
        }

        public void OnSwitchToWantToClan()
        {
        }
    }
}

/*
 * Drives the trophy section of a profile screen as two views built from pooled clones. Init lays
 * out a small horizontal strip. Up to nine trophies are placed statically at computed x offsets.
 * Ten or more turn on a scroll whose ten blocks are recycled in Update, sliding a data window by
 * one trophy each time the content passes half a cell. A short, nearly still drag on that scroll
 * is passed to UIProfileMain as a press, and OnPressTrophie here either queues a request through
 * ActionManager or opens a big vertical panel through ShowTrophies and InitBigPanel, which reuses
 * five elements the same way and keeps a three-per-page pager in step. A clone counts as pooled
 * only while it has a given parent, and max_num is shared by both views.
 */
using UnityEngine;
using System.Collections.Generic;
using GameCore.Data;
using GameCore.Common;
using GameCore.Tools;

namespace GameCore.UI.ProfileMain
{
    public class UIProfileMain_trophies : MonoBehaviour
    {
        static UIProfileMain_trophies instValue;
        /// <summary>
        /// Caches the component found on the same GameObject as UIProfileMain.inst; the lookup is
        /// repeated on each get for as long as it returns null.
        /// </summary>
        public static UIProfileMain_trophies inst
        {
            get
            {
                if (instValue == null) instValue = UIProfileMain.inst.GetComponent<UIProfileMain_trophies>();
                return instValue;
            }
        }

        [Header(" == МАЛЫЙ СКРОЛЛ == ", order = 1)]
        public UIScrollView Scroll;
        public UI2DSprite DragObjectSpr;
        public GameObject Trophies_panel;
        public GameObject Trophies_scroll_panel;
        public Transform Tr_grid;
        public BoxCollider ButtonOpean;
        /// <summary>
        /// Static-layout pieces for one to nine trophies; Trophies_center_panel is also the
        /// template that GetBlock clones into Trophies_panels_pool.
        /// </summary>
        public Transform Trophies_left_panel, Trophies_center_panel, Trophies_right_panel, Trophies_single_panel;
        public UI2DSprite Trophies_description, Trophies_description_small;
        public Transform Trophies_panels_pool;
        public UILabel title;

        UIPanel ScrollPanel;                //панель скроллера
        SpringPanel SP;
        TweenAlpha TA;
        bool Is_scrolling;                  //прокрутка идет
        bool Is_need_scroll_init;           //отложить инит скролла на кадр, необходимо для корректного позиционирования
        int max_num;                        //сколько трофеев показывать, 9+x
        /// <summary>
        /// Kept between 1 and max_num - 9 while scrolling; block i shows data_last[scroll_num - 1 +
        /// i].
        /// </summary>
        int scroll_num;                     //расчетный номер первого трофея
        float scroll_div;                   //ширинаблока трофея для скролла

        FENNOVO_trophies_collection Trophie_collection;

        [Header(" == ОТДЕЛЬНОЕ ОКНО С ТРОФЕЯМИ == ", order = 1)]
        public GameObject Panel_BigTrophie;
        public UIScrollView Scroll_Big;
        public UIShopMain_paging Paging;
        public Transform BigGrid;
        public UILabel L_title;
        public GameObject Prefab_BigElement;

        UIPanel ScrollPanel_Big;
        SpringPanel SP_Big;
        int Is_need_reset_big_panel = 0;    //при первом открытии окна ломается пагинг и его нужно будет инициировать заново
        /// <summary>
        /// Start of the five-element window, kept between 0 and max_num - 5 while scrolling; slot i
        /// shows trophies[trophies.Length - 1 - (big_scroll_num + i)].
        /// </summary>
        int big_scroll_num;                 
        float big_scroll_div;               //ширинаблока трофея для скролла
        bool is_big_drag;

        /// <summary>
        /// One row of the big panel: ReInitBigPanel reads id for the sprite, plus name and the
        /// stats, exp and silver bonuses.
        /// </summary>
        public class PanelData_trophies
        {
            public int id;
            public string name;
            public string description;
            public int bonus_stats;
            public int bonus_exp;
            public int bonus_silver;
            public int bonus_diamond;
        }
        /// <summary>
        /// OnPressTrophie treats an empty list as not yet loaded and requests it; otherwise
        /// ShowTrophies opens the big panel from it.
        /// </summary>
        public List<PanelData_trophies> L_data_trophies = new List<PanelData_trophies>();
        /// <summary>
        /// Array currently shown in the big panel, set by InitBigPanel and read from its end, so
        /// the last entry appears in the top slot.
        /// </summary>
        PanelData_trophies[] trophies;

        /// <summary>
        /// Init also calls this directly, so the is_awaked guard lets whichever call comes first do
        /// the setup and makes the other return at once. It seeds the pool with one center clone,
        /// builds the 0.3 s fade-in for the strip, and reads the grid cell width and height that
        /// one recycle step of each scroll moves by.
        /// </summary>
        void Awake()
        {
            if (is_awaked) return;
            is_awaked = true;

            L_Tr_center_panels.Add(NGUITools.AddChild(Trophies_panels_pool.gameObject, Trophies_center_panel.gameObject).transform);
            
            TA = NGUITools.AddMissingComponent<TweenAlpha>(Trophies_panel);
            TA.from = 0.0f;
            TA.to = 1.0f;
            TA.duration = 0.3f;

            Trophie_collection = ActionManager.Instance.gameObject.GetComponent<FENNOVO_trophies_collection>();

            ScrollPanel = Scroll.gameObject.GetComponent<UIPanel>();
            SP = NGUITools.AddMissingComponent<SpringPanel>(Scroll.gameObject);
            scroll_div = Tr_grid.GetComponent<UIGrid>().cellWidth;

            ScrollPanel_Big = Scroll_Big.gameObject.GetComponent<UIPanel>();
            SP_Big = NGUITools.AddMissingComponent<SpringPanel>(Scroll_Big.gameObject);
            big_scroll_div = BigGrid.GetComponent<UIGrid>().cellHeight;
        }

        bool is_awaked;
        void Update()
        {
            #region  ==== УПРАВЛЕНИЕ СКРОЛЛОМ ====
            // Runs only after Init chose the scrolling layout (ten or more trophies) and while the
            // object is active.
            if (Is_scrolling && gameObject.activeSelf)
            {
                if (Is_need_scroll_init)
                {
                    Is_need_scroll_init = false;

                    //обнуляем положение скролла
                    ScrollPanel.clipOffset = Vector2.zero;
                    ScrollPanel.transform.localPosition = Vector3.zero;
                    // With more than nine trophies the content starts one cell off zero; the
                    // recycle checks below compare clipOffset.x with half a cell either side of
                    // this reset position.
                    if (max_num > 9) Scroll.MoveRelative(-Vector3.right * scroll_div);
                }

                // Each recycle step changes scroll_num by one and moves the content a full cell in
                // the direction the clip drifted, so the view looks unchanged while the data
                // window slides. The spring target moves too, so a snap in progress does not jump.
                // Example with a 66-unit cell: clipOffset.x of -40 is past -33, so scroll_num 4
                // becomes 3 and the content shifts back one cell.
                int start_num = scroll_num;

                //проверяем на выход за границы вергний и вводим новые трофеи
                while (scroll_num > 1 && ScrollPanel.clipOffset.x < -scroll_div / 2)
                {
                    // A loop, not a single step, so a fling that crosses several cells in one
                    // frame is fully absorbed; scroll_num never drops below 1 here.
                    scroll_num--;

                    Scroll.MoveRelative(-Vector3.right * scroll_div);
                    if (SP.enabled) SP.target -= Vector3.right * scroll_div;
                }
                //проверяем на выход за границы нижнюю и вводим новые трофеи
                while (scroll_num < max_num - 9 && ScrollPanel.clipOffset.x > scroll_div / 2)
                {
                    // Mirror of the step above; it stops at max_num - 9, where the tenth block
                    // shows the last trophy.
                    scroll_num++;

                    Scroll.MoveRelative(Vector3.right * scroll_div);
                    if (SP.enabled) SP.target += Vector3.right * scroll_div;
                }

                //перезагружаем данные
                if (start_num != scroll_num) ReInitScroll(scroll_num);

                // On the first dragging frame the start time and offset are recorded. Later frames
                // add the absolute change of clipOffset.x, so back-and-forth wiggling counts
                // toward the distance.
                if (Scroll.isDragging)
                {
                    if (!is_pressed)
                    {
                        is_pressed = true;

                        pressed_time = Time.time;
                        pressed_pos_last = ScrollPanel.clipOffset.x;
                        pressed_pos_div = 0;
                    }
                    else
                    {
                        //отлавливаем передвижение и нажатие
                        pressed_pos_div += Mathf.Abs(pressed_pos_last - ScrollPanel.clipOffset.x);
                        pressed_pos_last = ScrollPanel.clipOffset.x;
                    }
                }
                else if (is_pressed)
                {
                    // On release the strip snaps to the nearest of the ten blocks. The gesture
                    // counts as a tap only if it lasted under 0.5 s and moved under 5 units in
                    // total: a 0.2 s press that moved 3 units is a tap, while one that moved 12
                    // units only snaps.
                    is_pressed = false;

                    //вычисляем ближайший блок
                    List<Transform> L_blocks = new List<Transform>();
                    for (int i = 0; i < icons_list.Length; i++)
                        L_blocks.Add(icons_list[i].Tr);

                    Scroll.GetComponent<FENNOVO_scroll_positioner>().PositOnNearest(-35, L_blocks.ToArray());

                    //если скролл почти не двигался, то обрабатываем событие как кнопку
                    if (Time.time - pressed_time < 0.5f && pressed_pos_div < 5)
                    {
                        Debug.Log("Button pressed");
                        // The tap goes to the UIProfileMain component on this GameObject, not to
                        // this class's OnPressTrophie.
                        GetComponent<UIProfileMain>().OnPressTrophie();
                    }
                }
            }
            #endregion

            #region и УПРАВЛЕНИЕ БОЛЬШИМ СКРОЛЛОМ, который появляется при нажатии на маленький
            if (Panel_BigTrophie.activeSelf)
            {
                if (M_Tr_big_elements.Length > 3)
                {
                    //смотрим ближайший трофей и пишем данные. И перемещаем пагинг, если панель перемещали
                    int Current_Page = 0;
                    Scroll_Big.GetComponent<FENNOVO_scroll_positioner>().is_x = false;
                    Transform tr = Scroll_Big.GetComponent<FENNOVO_scroll_positioner>().GetNearestTransform(-15, M_Tr_big_elements);
                    for (int i = 0; i < M_Tr_big_elements.Length; i++)
                    {
                        if (M_Tr_big_elements[i] == tr)
                        {
                            // The page comes from the data index of the nearest element, which is
                            // its slot plus big_scroll_num, at three trophies per page. For
                            // example, big_scroll_num 4 with slot 2 nearest gives (2 + 4) / 3 =
                            // page 2.
                            Current_Page = (i + big_scroll_num) / 3;
                            break;
                        }
                    }

                    Paging.ShowPage(Current_Page);
                }

                //сбрасываем скролл на верх
                if (Is_need_reset_big_panel > 0)
                {
                    // Counts down the two frames set by InitBigPanel and re-pins the content to
                    // its top pivot on each. Only after those frames does a list of fewer than
                    // four trophies have its scroll disabled.
                    Is_need_reset_big_panel--;

                    Scroll_Big.contentPivot = UIWidget.Pivot.Top;
                    Scroll_Big.ResetPosition();
                }
                else if (max_num < 4)
                {
                    Scroll_Big.enabled = false;
                }

                // Recycling runs only with more than five trophies, since five elements hold any
                // shorter list. Unlike the small strip, it takes at most one step per direction
                // per frame. The thresholds are half a cell either side of central_offset on
                // clipOffset.y: with a 100-unit cell, clipOffset.y above -293 with big_scroll_num
                // above 0 steps back one. Paging.Scroll_last_pos moves with the content so the
                // pager's stored position stays consistent.
                if (max_num > 5)
                {
                    int set_num = big_scroll_num;
                    if (set_num > 0)
                    {
                        if (ScrollPanel_Big.clipOffset.y > big_scroll_div / 2 + central_offset)
                        {
                            big_scroll_num--;

                            Scroll_Big.MoveRelative(Vector3.up * big_scroll_div);
                            if (SP_Big.enabled) SP_Big.target += Vector3.up * big_scroll_div;
                            Paging.Scroll_last_pos += big_scroll_div;
                        }
                    }
                    if (set_num < max_num - 5)
                    {
                        if (ScrollPanel_Big.clipOffset.y < -big_scroll_div / 2 + central_offset)
                        {
                            big_scroll_num++;

                            Scroll_Big.MoveRelative(-Vector3.up * big_scroll_div);
                            if (SP_Big.enabled) SP_Big.target -= Vector3.up * big_scroll_div;
                            Paging.Scroll_last_pos -= big_scroll_div;
                        }
                    }

                    //перезагружаем данные
                    if (set_num != big_scroll_num)
                        ReInitBigPanel(big_scroll_num);
                }

                // Records whether Scroll_Big was being dragged on the previous frame.
                if (Scroll_Big.isDragging)
                {
                    is_big_drag = true;
                }
                else if (is_big_drag)
                {
                    is_big_drag = false;
                }
            }
            #endregion
        }
        /// <summary>
        /// Gives each pooled center clone whose own UI2DSprite has no sprite the template's sprite;
        /// clones without that component are skipped.
        /// </summary>
        void OnEnable()
        {
            Sprite spr = Trophies_center_panel.GetComponent<UI2DSprite>().sprite2D;
            foreach (Transform t in L_Tr_center_panels)
            {
                UI2DSprite i_spr = t.GetComponent<UI2DSprite>();
                if (i_spr != null && i_spr.sprite2D == null) i_spr.sprite2D = spr;
            }
        }
        /// <summary>
        /// Restores full opacity on the strip's widget whenever the component is disabled, whatever
        /// state the fade tween was left in.
        /// </summary>
        void OnDisable()
        {
            Trophies_panel.GetComponent<UIWidget>().alpha = 1.0f;
        }

        //список данных передается напрямую, дополнительный цикл проверки не нужен
        #region  ==== ИНИЦИАЛИЗАЦИЯ ТРОФЕЕВ ====
        void ReInitBigPanel(int Start_num)
        {
            // Fills the five big elements for window start Start_num, reading the array from its
            // end. For example, with 7 trophies and Start_num 2, slot 0 shows trophies[4] and slot
            // 4 shows trophies[0].
            big_scroll_num = Start_num;

            for (int i = 0; i < 5; i++)
            {
                if (M_Tr_big_elements[i] != null)
                {
                    int new_num = big_scroll_num + i;
                    int id = trophies.Length - new_num - 1;
                    Debug.LogFormat("id={0}", id);

                    // A slot past the list is hidden and parented back to Panel_BigTrophie, which
                    // returns it to GetBigElement's pool. This happens only with fewer than five
                    // trophies, because scrolling keeps Start_num at or below max_num - 5.
                    if (new_num < 0 || new_num >= trophies.Length)
                    {
                        //полностью очищаем блок, если его номер выходит за список
                        if (M_Tr_big_elements[i].gameObject.activeSelf)
                            M_Tr_big_elements[i].gameObject.SetActive(false);

                        M_Tr_big_elements[i].parent = Panel_BigTrophie.transform;
                        continue;
                    }

                    M_Tr_big_elements[i].Find("Trophie_spr").GetComponent<UI2DSprite>().sprite2D = Trophie_collection.Get_trophie(trophies[id].id);
                    M_Tr_big_elements[i].Find("Label_name").GetComponent<UILabel>().text = trophies[id].name;
                    M_Tr_big_elements[i].Find("Label_param").GetComponent<UILabel>().text = string.Format(I2.Loc.ScriptLocalization.bonus_params, "+" + trophies[id].bonus_stats);
                    M_Tr_big_elements[i].Find("Label_exp").GetComponent<UILabel>().text = "+" + trophies[id].bonus_exp + I2.Loc.ScriptLocalization.Get("%") + " " + I2.Loc.ScriptLocalization.Get("trophy.bonus.to.txt");
                    M_Tr_big_elements[i].Find("Label_silver").GetComponent<UILabel>().text = "+" + trophies[id].bonus_silver + I2.Loc.ScriptLocalization.Get("%") + " " + I2.Loc.ScriptLocalization.Get("trophy.bonus.to.txt");
                }
            }
        }

        /// <summary>
        /// Opens the big list under the trophies title, with the name appended when it is
        /// non-empty. Show(false) first replays the strip's fade forward without snapping it.
        /// max_num is overwritten here, and the small strip's Update and ReInitScroll also read it.
        /// The pager gets (max_num - 1) / 3 + 1 pages: 7 trophies give 3 and 6 give 2.
        /// </summary>
        public void InitBigPanel(PanelData_trophies[] trophies_data, string name)
        {
            Show(false);
            Log.Write("InitBigPanel, number = {0}, name = {1}", trophies_data == null ? 0 : trophies_data.Length, name);

            if(name.Length > 0)
                L_title.text = I2.Loc.ScriptLocalization.trophies_title + " " + name;
            else
                L_title.text = I2.Loc.ScriptLocalization.trophies_title;

            trophies = trophies_data;
            Scroll_Big.enabled = true;
            max_num = trophies.Length;
            Paging.is_update_page = false;
            Paging.SetPaging(Scroll_Big, ((max_num - 1) / 3) + 1);

            TweenAlpha TA_panel = Panel_BigTrophie.GetComponent<TweenAlpha>();
            // Fades in from zero alpha over 0.2 s only when the panel was closed; if it is already
            // open, it keeps its current alpha.
            if (Panel_BigTrophie.activeSelf == false)
            {
                Panel_BigTrophie.GetComponent<UIPanel>().alpha = 0;

                TA_panel.duration = 0.2f;

                Panel_BigTrophie.SetActive(true);

                GeneralPrefs.SetTweensToNull(true, TA_panel);

                TA_panel.PlayForward();
            }

            int scroll_number = 0;

            big_scroll_num = trophies.Length - 4;
            if (big_scroll_num < 0) big_scroll_num = 0;

            //инициируем первые 5 панелей на 2 страницах (exp=5)
            for (int i = 0; i < 5; i++)
            {
                // Each element taken from the pool is moved under BigGrid. Leaving
                // Panel_BigTrophie as parent is what stops GetBigElement from returning the same
                // element twice.
                M_Tr_big_elements[scroll_number] = GetBigElement();
                M_Tr_big_elements[scroll_number].gameObject.name = i.ToString();

                M_Tr_big_elements[scroll_number].parent = BigGrid;
                if (!M_Tr_big_elements[scroll_number].gameObject.activeSelf)
                    M_Tr_big_elements[scroll_number].gameObject.SetActive(true);

                scroll_number++;
            }

            // Starts the window at 0, so the top slot shows the last array entry.
            ReInitBigPanel(0);

            BigGrid.GetComponent<UIGrid>().Reposition();
            // Update repeats this top reset on the next two frames through
            // Is_need_reset_big_panel.
            Scroll_Big.ResetPosition();

            //в первый кадр показа нужно сбросить скролл на первый трофей
            Is_need_reset_big_panel = 2;
        }
        #endregion

        /// <summary>
        /// Hides the big panel and returns each big element ever created to the pool by
        /// deactivating it and parenting it back to Panel_BigTrophie.
        /// </summary>
        public void HideBigPanel()
        {
            TweenAlpha TA_panel = Panel_BigTrophie.GetComponent<TweenAlpha>();

            GeneralPrefs.SetObjActive(Panel_BigTrophie, false);

            foreach (Transform t in L_Tr_big_elements)
            {
                if (t.gameObject.activeSelf) t.gameObject.SetActive(false);
                t.parent = Panel_BigTrophie.transform;
            }
        }
        public void PlayMenuSound()
        {
            AudioManager.PlaySound(AudioManager.SoundList.Close);
        }

        /// <summary>
        /// Common y coordinate for every piece of the static one-to-nine layout and for
        /// ButtonOpean.
        /// </summary>
        float V_y_pos = -350;

        #region  ==== ИНИЦИАЛИЗАЦИЯ ТРОФЕЕВ ====

        //список данных передается напрямую, дополнительный цикл проверки не нужен
        public void Init(List<UIProfileMain.TrophyData> data, int number_max)
        {
            // Rebuilds the small strip from data and keeps it in data_last for ReInitScroll. When
            // number_max is non-zero, the title shows the owned count against it; otherwise it
            // shows the plain title.
            if (data == null) { Debug.LogError("Profile trophy init error. data is null"); return; }

            data_last = data;
            int num = data.Count;
            Log.Write("Инициируем трофеи: {0}, max = {1}", num, number_max);
            if (number_max != 0) title.text = string.Format(I2.Loc.ScriptLocalization.trophies_count, num, number_max);
            else title.text = I2.Loc.ScriptLocalization.trophies_title;
            // Makes sure the references set in Awake exist even if Unity has not yet awoken the
            // component.
            Awake();

            // Every center clone is returned to the pool by reparenting before layout, so GetBlock
            // can hand them out again.
            foreach (Transform t in L_Tr_center_panels)
                t.parent = Trophies_panels_pool;

            max_num = num;

            #region  отключаем компоненты и скрипты за ненадобностью
            if (num <= 0)
            {
                //если трофеев нет, то отключаем панель полностью
                if (Trophies_panel.activeSelf) Trophies_panel.SetActive(false);
                return;
            }
            #endregion

            GeneralPrefs.SetObjActive(Trophies_panel, true);

            #region  сбрасываем параметры
            GeneralPrefs.SetObjActive(Trophies_left_panel.gameObject, false);
            GeneralPrefs.SetObjActive(Trophies_right_panel.gameObject, false);
            GeneralPrefs.SetObjActive(Trophies_single_panel.gameObject, false);

            Trophies_description.enabled = true;
            Trophies_description_small.enabled = false;
            #endregion

            // The triangles are off by default and turned on below only for one or two trophies.
            Trophies_left_panel.Find("triangle").gameObject.SetActive(false);
            Trophies_right_panel.Find("triangle").gameObject.SetActive(false);

            #region  1-9
            if (num <= 9)
            {
                int img_number = num;
                if (num < 4) { Trophies_description.enabled = false; Trophies_description_small.enabled = true; }
                if (num <= 2) { Trophies_left_panel.Find("triangle").gameObject.SetActive(true); Trophies_right_panel.Find("triangle").gameObject.SetActive(true); }

                GeneralPrefs.SetObjActive(Trophies_scroll_panel, false);

                //single производит сложную иконку
                if (num == 1)
                {
                    Trophies_single_panel.Find("Spr").GetComponent<UI2DSprite>().sprite2D = Tools.Memory.IconCollection.GetTrophySmallIcon(data[0].id);
                    GeneralPrefs.SetObjActive(Trophies_single_panel.gameObject, true);
                }
                else//даже если у игрока только длинны блоки, то мы параллельно используем укороченные иконки
                {
                    // The end pieces sit symmetrically at x = ±(39 + 33 * (num - 2)), so five
                    // trophies give ±138. The left piece shows data[0], and the right piece shows
                    // data[num - 1] through the img_number check below.
                    Trophies_left_panel.localPosition = Vector3.up * V_y_pos - Vector3.right * (39 + 33 * (num - 2));
                    GeneralPrefs.SetObjActive(Trophies_left_panel.gameObject, true);
                    Trophies_left_panel.Find("Spr").GetComponent<UI2DSprite>().sprite2D = Tools.Memory.IconCollection.GetTrophySmallIcon(data[0].id);

                    Trophies_right_panel.localPosition = Vector3.up * V_y_pos + Vector3.right * (39 + 33 * (num - 2));
                    GeneralPrefs.SetObjActive(Trophies_right_panel.gameObject, true);
                }

                #region  иконки первого и последнего трофея
                Log.Write("img_number = {0}", img_number);
                if (img_number >= 2)
                {
                    Trophies_right_panel.Find("Spr").GetComponent<UI2DSprite>().sprite2D = Tools.Memory.IconCollection.GetTrophySmallIcon(data[num - 1].id);
                }
                #endregion

                #region  2-7
                for (int i = 0; i < num - 2; i++)
                {
                    Transform T = GetBlock();
                    T.parent = Trophies_left_panel.parent;
                    // The num - 2 middle clones show data[1] to data[num - 2], spaced 66 apart and
                    // centred on zero: for five trophies they sit at -66, 0 and 66.
                    T.localPosition = Vector3.up * V_y_pos + Vector3.right * (66 * (1 + i - (num - 1) / 2.0f));

                    if (!T.gameObject.activeSelf)
                        T.gameObject.SetActive(true);

                    if (i < img_number)
                    {
                        Log.Write("Устанавливаем трофей на укороченную плашку {0}", i);
                        T.Find("Spr").GetComponent<UI2DSprite>().sprite2D = Tools.Memory.IconCollection.GetTrophySmallIcon(data[1 + i].id);
                    }
                }
                #endregion

                if (!ButtonOpean.gameObject.activeSelf)
                    ButtonOpean.gameObject.SetActive(true);

                if (num == 1)
                {
                    ButtonOpean.transform.localPosition = Vector3.up * Trophies_single_panel.localPosition.y;
                    // The collider spans the row, 85 high and 2 * (39 + 35 * num) wide (428 for
                    // five trophies), centred at x 0 on the row's height.
                    ButtonOpean.size = Vector3.up * 85 + Vector3.right * ((39 + 35 * num) * 2);

                }
                else
                {
                    ButtonOpean.transform.localPosition = Vector3.up * Trophies_left_panel.localPosition.y;
                    ButtonOpean.size = Vector3.up * 85 + Vector3.right * ((39 + 35 * num) * 2);
                }
                
            }
            #endregion

            //иначе инициируем полный скроллинг
            #region  10+
            else
            {
                // In scrolling mode ButtonOpean is hidden, and presses come from the release check
                // in Update instead.
                if (ButtonOpean.gameObject.activeSelf)
                    ButtonOpean.gameObject.SetActive(false);

                if (!Trophies_scroll_panel.activeSelf) Trophies_scroll_panel.SetActive(true);
                
                Is_scrolling = true;
                Scroll.ResetPosition();

                #region  инициализируем 10 блоков
                // Each of the ten Blocks has its id reset and gets a free pooled clone. The clone
                // is placed under the grid, and the grid's Reposition arranges it.
                for (int i = 0; i < icons_list.Length; i++)
                {
                    if (icons_list[i] == null) icons_list[i] = new Blocks();
                    else
                    {
                        icons_list[i].id = -1;
                        icons_list[i].Tr = null;
                    }
                    icons_list[i].Tr = GetBlock();

                    icons_list[i].Tr.parent = Tr_grid;
                    icons_list[i].Tr.localPosition = Vector3.right * 70;

                    if (!icons_list[i].Tr.gameObject.activeSelf)
                        icons_list[i].Tr.gameObject.SetActive(true);
                }
                #endregion
                // Starts the window at the end of the data: 15 trophies give scroll_num 6, so the
                // blocks show data[5] to data[14].
                ReInitScroll(num - 9);

                Tr_grid.GetComponent<UIGrid>().Reposition();
                Is_need_scroll_init = true;
            }
            #endregion
            
            // Snaps the strip straight to full opacity.
            Show(true);
        }

        private int Last_number = -1;
        /// <summary>
        /// One recycled strip cell: its pooled transform and the trophy id it shows, -1 when none.
        /// </summary>
        class Blocks
        {
            public Transform Tr;
            public int id = -1;
        }
        Blocks[] icons_list = new Blocks[10];
        /// <summary>
        /// Loads the ten blocks for window start Start_num, with 0 treated as 1. Blocks whose index
        /// falls past data_last keep their previous state. A block shows its icon only if its id is
        /// positive and data_last has no more entries than max_num; otherwise its sprite is cleared
        /// and it is hidden. The drag surface is then sized: 9.75 cells wide and centred with more
        /// than nine trophies, otherwise 8.7 cells and shifted left half a cell. Its collider
        /// matches that width at 100 units high.
        /// </summary>
        void ReInitScroll(int Start_num)
        {
            Debug.LogFormat("ReInitScroll start_num = {0}", Start_num);
            if (data_last == null) return;

            if (Start_num == 0) Start_num = 1;
            scroll_num = Start_num;

            for (int i = 0; i < icons_list.Length; i++)
            {
                if (Start_num + i - 1 < data_last.Count)
                {
                    icons_list[i].id = data_last[Start_num + i - 1].id;
                    GeneralPrefs.SetObjActive(icons_list[i].Tr.gameObject, true);
                    if (data_last.Count <= max_num && icons_list[i].id > 0)
                    {
                        icons_list[i].Tr.Find("Spr").GetComponent<UI2DSprite>().sprite2D = Tools.Memory.IconCollection.GetTrophySmallIcon(icons_list[i].id);
                    }
                    else
                    {
                        icons_list[i].Tr.Find("Spr").GetComponent<UI2DSprite>().sprite2D = null;
                        if (icons_list[i].Tr.gameObject.activeSelf) icons_list[i].Tr.gameObject.SetActive(false);
                    }
                }
            }

            if (max_num > 9)
            {
                DragObjectSpr.width = (int)(Tr_grid.GetComponent<UIGrid>().cellWidth * 9.75f);
                DragObjectSpr.transform.localPosition = Vector3.zero;
            }
            else
            {
                DragObjectSpr.width = (int)(Tr_grid.GetComponent<UIGrid>().cellWidth * 8.7f);
                DragObjectSpr.transform.localPosition = Vector3.zero + Vector3.right * (- 0.5f * scroll_div);
            }

            DragObjectSpr.GetComponent<BoxCollider>().size = Vector3.right * DragObjectSpr.width + Vector3.up * 100;
        }
        #endregion

        /// <summary>
        /// Turns the whole section off: it stops scroll handling in Update, hides the strip,
        /// returns center clones to the pool with their icons cleared, and closes the big panel.
        /// </summary>
        public void Deactivate()
        {
            Is_scrolling = false;

            GeneralPrefs.SetObjActive(Trophies_panel, false);

            foreach (Transform t in L_Tr_center_panels)
            {
                t.parent = Trophies_panels_pool;
                t.Find("Spr").GetComponent<UI2DSprite>().sprite2D = null;
            }

            HideBigPanel();
        }

        List<UIProfileMain.TrophyData> data_last = null;

        #region  ==== ВКЛЮЧЕНИЕ И ВЫКЛЮЧЕНИЕ ТРОФЕЕВ ====
        /// <summary>
        /// With is_imidiatly the fade is snapped to its end value, so PlayForward shows no
        /// transition; otherwise it fades on from its current factor.
        /// </summary>
        public void Show(bool is_imidiatly)
        {
            if (is_imidiatly)
            {
                TA.tweenFactor = 1;
                TA.value = TA.to;
            }
            TA.PlayForward();
        }
        /// <summary>
        /// Mirror of Show: snaps to the start value when immediate, then plays in reverse.
        /// </summary>
        public void Hide(bool is_imidiatly)
        {
            if (is_imidiatly)
            {
                TA.tweenFactor = 0;
                TA.value = TA.from;
            }
            TA.PlayReverse();
        }
        #endregion

        #region  ==== ЭЛЕМЕНТЫ ДЛЯ СМЕНЫ КЛОНОВ ====
        /// <summary>
        /// Every center clone ever created; a clone counts as free only while it is parented to
        /// Trophies_panels_pool.
        /// </summary>
        List<Transform> L_Tr_center_panels = new List<Transform>();
        /// <summary>
        /// Returns the first free clone, or makes a new one from Trophies_center_panel. The caller
        /// must reparent it out of the pool before calling again, or the same clone comes back.
        /// Nothing here destroys clones, so the list only grows.
        /// </summary>
        Transform GetBlock()
        {
            Transform T = null;
            foreach (Transform t in L_Tr_center_panels)
            {
                if (t.parent == Trophies_panels_pool) { T = t; break; }
            }
            if (T == null)
            {
                T = NGUITools.AddChild(Trophies_panels_pool.gameObject, Trophies_center_panel.gameObject).transform;
                L_Tr_center_panels.Add(T);
            }
            return T;
        }

        List<Transform> L_Tr_big_elements = new List<Transform>();
        /// <summary>
        /// The five big elements currently placed in BigGrid, in the slot order used by
        /// ReInitBigPanel and by the page calculation in Update.
        /// </summary>
        Transform[] M_Tr_big_elements = new Transform[5];
        //расстояние от центра большой панели к нидам
        float central_offset = -343;

        /// <summary>
        /// Same pooling as GetBlock, using Panel_BigTrophie as the pool parent and
        /// Prefab_BigElement as the template.
        /// </summary>
        Transform GetBigElement()
        {
            Transform T = null;
            foreach (Transform t in L_Tr_big_elements)
            {
                if (t.parent == Panel_BigTrophie.transform) { T = t; break; }
            }
            if (T == null)
            {
                T = NGUITools.AddChild(Panel_BigTrophie.gameObject, Prefab_BigElement).transform;
                L_Tr_big_elements.Add(T);
            }
            return T;
        }
        #endregion

        #region  ==== ОТКРЫТИЕ ПАНЕЛЕЙ И ВЫЗОВ EVENT ====
        /// <summary>
        /// Gesture state for tap detection on the small scroll in Update.
        /// </summary>
        bool is_pressed;
        float pressed_time, pressed_pos_div, pressed_pos_last;
        /// <summary>
        /// Does nothing while ActionManager already lists a ProfileMain_Trophies request. Otherwise
        /// it plays the click and window sounds. If no trophy data is loaded, it queues that
        /// request, without an id for the viewer's own profile and with profile_id for anyone
        /// else's; if data is loaded, it opens the big panel at once.
        /// </summary>
        public void OnPressTrophie()
        {
            Log.Write("OnPressTrophie 1 ___");
            if (!ActionManager.CheckRequesttypeInList(ActionManager.RequestTypes.ProfileMain_Trophies))
            {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.1f);
                if (L_data_trophies.Count == 0)
                {
                    if (UIProfileMain.static_panel_data.me) ActionManager.RequestClass_add(ActionManager.RequestTypes.ProfileMain_Trophies);
                    else ActionManager.RequestClass_add(ActionManager.RequestTypes.ProfileMain_Trophies, UIProfileMain.static_panel_data.profile_id);
                }
                else
                {
                    ShowTrophies();
                }
            }
        }
        /// <summary>
        /// Opens the big panel from L_data_trophies, titled with the profile's name; it does
        /// nothing while the list is empty.
        /// </summary>
        public void ShowTrophies()
        {
            Log.Write("ShowTrophies");
            if (L_data_trophies.Count > 0)
                InitBigPanel(L_data_trophies.ToArray(), UIProfileMain.static_panel_data.Str_name);
        }
        #endregion
    }
}

/*
 * Shows a paged black list of players. Set receives one page of data and rebuilds the three
 * numbered page buttons and the jump-to-first and jump-to-last buttons around the current page. It
 * then destroys the old rows and creates a BlackList_element for each line. Each row's name button
 * queues a request to remove that player by id, and Add queues a request to add the name typed
 * into NewNameLabel; both go through ActionManager and BlackListRequest. Update repositions the
 * grid once more, one frame after a rebuild.
 */
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.UI.Common;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore.UI.BlackList
{
    public class UIBlackList : MonoBehaviour, UIRootNode
    {
        public UIButton Page_ToStart; public UIButton Page_ToEnd; public UIButton Page_1; public UIButton Page_2; public UIButton Page_3;
        public GameObject NewNameLabel;
        public GameObject List;
        public GameObject List_element;
        public GameObject Pop;
        public Sprite Spr_online;

        bool IsNeedReposition;
        public int V_columns = 1;
        GameObject[] Obj_element = new GameObject[1];
        /// <summary>
        /// Data for one page: the total number of entries, the page size, the page number counted
        /// from 1, and the rows of this page.
        /// </summary>
        public class PanelData
        {
            public int black_count;
            public int page_size;
            public int page;
            public List<BlackListLine> line;
        }
        PanelData panel_data;        
        public class BlackListLine
        {
            public int id;
            public string name;
            public bool online;
        }
        public void Set(PanelData data)
        {
            // Page count rounded up: 45 entries at 20 per page give 3 pages, and 0 entries give 0.
            int Max_page = Mathf.CeilToInt((float)data.black_count / (float)data.page_size);
            
            // стандартные кнопки на начало и на конец
            Page_ToStart.onClick.Clear(); Page_ToEnd.onClick.Clear();
            // "на начало" - только если текущая страница не меньше 3
            if (data.page < 3) { if (Page_ToStart.gameObject.activeSelf) Page_ToStart.gameObject.SetActive(false); }
            else
            {
                // Old handlers are cleared first, so repeated calls to Set do not stack clicks.
                if (!Page_ToStart.gameObject.activeSelf) Page_ToStart.gameObject.SetActive(true);
                EventDelegate.Add(Page_ToStart.onClick, delegate() { GoToPage(1); });
            }
            // "в конец" - только если текущая страница не больше, чем максимум минус 2
            if (data.page > Max_page - 2) Page_ToEnd.gameObject.SetActive(false);
            else
            {
                Page_ToEnd.gameObject.SetActive(true);
                // With 3 pages, page 1 shows the jump-to-last button, since 1 is not above 3 - 2;
                // pages 2 and 3 hide it.
                EventDelegate.Add(Page_ToEnd.onClick, delegate () { GoToPage(Max_page); });
            }

            // все кнокпи страниц на if'ы - для вялого UIBlackList и ради душевного спокойствия
            if (Max_page == 0)
            {   // если ни одной страницы нет
                // With no pages, all three number buttons are hidden.
                SetPageButton(Page_1); SetPageButton(Page_2); SetPageButton(Page_3);
            }
            else if (Max_page == 1)
            {   // если только одна страница
                // With one page, only the middle button shows, labelled 1 and marked as current.
                SetPageButton(Page_1); SetPageButton(Page_2, true); SetPageButton(Page_3);
            }
            else if (Max_page == 2)
            {   // если две страницы
                // With two pages, the current page sits in the middle slot. On page 1 the middle
                // button shows 1 and the right one shows 2; on page 2 the left shows 1 and the
                // middle shows 2.
                if (data.page == 1)
                { // если это страница 1
                    SetPageButton(Page_1); SetPageButton(Page_2, true); SetPageButton(Page_3, true, 2, false);
                }
                else // если это страница 2
                {
                    SetPageButton(Page_1, true, 1, false); SetPageButton(Page_2, true, 2); SetPageButton(Page_3);
                }
            }
            else // если три страницы и далее
            {
                // With three or more pages, three numbers show: 1, 2, 3 on the first page, the
                // last three on the last page, and page-1, page, page+1 elsewhere, with the
                // current page marked.
                if (data.page == 1)
                { // если это первая страница
                    SetPageButton(Page_1, true); SetPageButton(Page_2, true, 2, false); SetPageButton(Page_3, true, 3, false);
                }
                else if (data.page == Max_page)
                {   // если это последняя страница
                    SetPageButton(Page_1, true, Max_page - 2, false); SetPageButton(Page_2, true, Max_page - 1, false); SetPageButton(Page_3, true, Max_page);
                }
                else
                {   // если это страница между первой и последней
                    SetPageButton(Page_1, true, data.page - 1, false); SetPageButton(Page_2, true, data.page); SetPageButton(Page_3, true, data.page + 1, false);
                }
            }
            
            #region прежде всего - уничтожаем все old-элементы списка
            // Old rows go first; Destroy only takes effect at the end of the frame.
            foreach (Transform Dead_Old in List.transform)
                GameObject.Destroy(Dead_Old.gameObject);
            #endregion

            // если всё не null
            if (data.line != null)
            {
                // убираем надпись "пусто"
                List.transform.parent.parent.Find("Label_empty").GetComponent<UIWidget>().alpha = 0.01f;

                // тупо выводим линии
                foreach (BlackListLine ThisLine in data.line)
                {
                    // Each line gets a fresh copy of List_element, parented to the grid with unit
                    // scale and zero position.
                    GameObject Line_New = Instantiate(List_element) as GameObject;
                    Line_New.transform.parent = List.transform;
                    Line_New.transform.localScale = new Vector3(1f, 1f, 1f);
                    Line_New.transform.localPosition = new Vector3(0f, 0f, 0f);
                    // BlackList_element is added at runtime and its fields are filled before Init,
                    // which reads the name.
                    Line_New.AddComponent<BlackList_element>();
                    Line_New.GetComponent<BlackList_element>().Str_name = ThisLine.name;
                    Line_New.GetComponent<BlackList_element>().V_id = ThisLine.id;
                    Line_New.GetComponent<BlackList_element>().Is_online = ThisLine.online;
                    Line_New.GetComponent<BlackList_element>().Main = this.gameObject;
                    Line_New.GetComponent<BlackList_element>().Init();
                }

                // растставляем по сеткам, апскроливаем назад
                List.GetComponent<UIGrid>().Reposition();
                // The new rows are laid out now, but the destroyed rows are still children this
                // frame, so IsNeedReposition asks Update for a second pass.
                List.transform.parent.GetComponent<UIScrollView>().ResetPosition();
                IsNeedReposition = true;
            }
            else
            {
                // A null line list shows the "empty" label; a non-null but empty list leaves it
                // dimmed.
                List.transform.parent.parent.Find("Label_empty").GetComponent<UIWidget>().alpha = 1f;
            }


            // The page data is stored after the rebuild.
            panel_data = data;
        }

        void Update()
        {
            if (IsNeedReposition)
            {
                List.GetComponent<UIGrid>().Reposition();
                List.transform.parent.GetComponent<UIScrollView>().ResetPosition();
                IsNeedReposition = false;
            }            
        }

        /// <summary>
        /// Shorthand overloads: with no flag the button is hidden; with the active flag alone it
        /// shows page 1 as current; with a page number it marks that page as current.
        /// </summary>
        void SetPageButton(UIButton Button) { SetPageButton(Button, false, 1, true); }
        void SetPageButton(UIButton Button, bool Is_active) { SetPageButton(Button, Is_active, 1, true); }
        void SetPageButton(UIButton Button, bool Is_active, int Page) { SetPageButton(Button, Is_active, Page, true); }

        /// <summary>
        /// The current page button is disabled and tinted green; the others stay clickable and
        /// white. Every call first clears earlier click handlers.
        /// </summary>
        void SetPageButton(UIButton Button, bool Is_active, int Page, bool Is_current)
        {
            Button.onClick.Clear();

            if (Is_active)
            {
                Button.gameObject.SetActive(true);
                if (Is_current)
                {
                    Button.enabled = false;
                    Button.defaultColor = new Vector4(0f, 1f, 0f, 1f);
                }
                else
                {
                    Button.enabled = true;
                    Button.defaultColor = new Vector4(1f, 1f, 1f, 1f);
                }

                Button.GetComponent<UILabel>().text = Page.ToString();


                // A local copy for the click handler to capture.
                int GoTo = Page;
                EventDelegate.Add(Button.onClick, delegate() { GoToPage(GoTo); });

            }
            else
            {
                Button.gameObject.SetActive(false);
            }
        }

        public void GoToPage(int page)
        {
        }


        public void Add()
        {
            // The label text is read when Add is called, and the request carrying that name is
            // queued through ActionManager.RequestAdd.
            Debug.Log("Попытка добавления пользователя в список: " + NewNameLabel.GetComponent<UILabel>().text);
            string name = NewNameLabel.GetComponent<UILabel>().text;
            ActionManager.RequestAdd(delegate() { ActionManager.Request<BlackListRequest>().SendBlackList_add(name); });
        }

        public void PrevPage()
        {

        }

        public void NextPage()
        {

        }

        public void Pop_up_show()
        {
            // Sets the popup fade to run from transparent to opaque, then plays it.
            Pop.GetComponent<TweenAlpha>().from = 0f;
            Pop.GetComponent<TweenAlpha>().to = 1f;
            Pop.GetComponent<TweenAlpha>().PlayForward();
        }
    }




    /// <summary>
    /// One black list row: it shows Str_name and, when its name is clicked, queues the removal of
    /// V_id from the black list. UIBlackList sets Is_online and Main.
    /// </summary>
    public class BlackList_element : MonoBehaviour
    {
        public int V_id;
        public string Str_name;
        public bool Is_online;

        public GameObject Main;

        public void Init()
        {
            transform.Find("Name").GetComponent<UILabel>().text = Str_name;

            

            // The handler reads V_id at click time, not when Init runs.
            EventDelegate.Add(transform.Find("Name").GetComponent<UIButton>().onClick, delegate()
            {
                ActionManager.RequestAdd(delegate() { ActionManager.Request<BlackListRequest>().SendBlackList_del(V_id); });
            });
        }
    }    
}

/*
 * Keeps a long list scrolling while only a window of rows exists as GameObjects. Row data lives in
 * elementsDict, linked by prevId and nextId in id order, and AddElement feeds it. Each Update
 * measures how far the content extends past the top and bottom of the clip and removes edge rows
 * far outside it. When an edge comes within maxPanelDiv it adds the neighbouring stored row, or
 * raises OnGetUp or OnGetDown under a time throttle if none is stored. isUseNewTable chooses
 * between the FENNOVO_UnlimitedTable and UITable_Galvaro back ends.
 */
using UnityEngine;
using System.Collections.Generic;
public class FENNOVO_UnlimitedList : MonoBehaviour
{
    /// <summary>
    /// prevId and nextId are -2 while the element has no linked neighbour.
    /// </summary>
    public class ElementClass
    {
        public int nextId = -2;
        public int prevId = -2;
        public Dictionary<string, string> data = new Dictionary<string, string>();
    }

    /// <summary>
    /// Distance in content units beyond a clip edge within which rows are kept or added.
    /// </summary>
    const float maxPanelDiv = 500;

    /// <summary>
    /// These are the request throttles: 1 second normally, and 5 seconds for OnGetUp once the
    /// lowest stored id equals minId.
    /// </summary>
    const float timeBetweenRequests = 1f;
    const float timeBetweenLastRequests = 5f;

    int minCurId = -1;
    int maxCurId = -1;
    int minId = -1;
    int maxId = -1;

    public Dictionary<int, ElementClass> elementsDict = new Dictionary<int, ElementClass>();
    public int idTopElement = -2;
    public int idBottomElement = -2;

    public UIScrollView scrollView;
    public UITable_Galvaro table;

    FENNOVO_UnlimitedTable tblNewValue;
    public FENNOVO_UnlimitedTable tblNew
    {
        get
        {
            if (tblNewValue == null)
                tblNewValue = GetComponent<FENNOVO_UnlimitedTable>();

            return tblNewValue;
        }
    }

    public bool isUseNewTable;

    public FENNOVO_UnlimitedList_Element prefabElement;

    [HideInInspector]
    public bool isEnabled = true;

    public List<EventDelegate> OnGetDown = new List<EventDelegate>();
    public List<EventDelegate> OnGetUp = new List<EventDelegate>();

    bool isMinIdLocked = false;
    bool isMaxIdLocked = false;

    public void SetMinId(bool isLocked)
    {
        SetMinId(-999, isLocked);
    }

    /// <summary>
    /// Keeps the smaller of the stored and given ids, where an unset minId is -1. isLocked stops
    /// Update from raising OnGetUp.
    /// </summary>
    public void SetMinId(int id, bool isLocked)
    {
        if (minId == -1 || minId > id)
        {
            minId = id;
        }

        isMinIdLocked = isLocked;
    }

    public void SetMaxId(bool isLocked)
    {
        SetMaxId(-999, isLocked);
    }

    public void SetMaxId(int id, bool isLocked)
    {
        if (maxId == -1 || maxId > id)
        {
            maxId = id;
        }

        // isMaxIdLocked stops Update from raising OnGetDown.
        isMaxIdLocked = isLocked;
    }

    /// <summary>
    /// Duplicate ids are ignored. Links are made only when the id extends the range: adding 5 then
    /// 3 makes 3 the top, with 3.nextId 5 and 5.prevId 3. A later 4 is stored but left unlinked, so
    /// Update's neighbour walk never reaches it.
    /// </summary>
    public void AddElement(int id, ElementClass newElement, bool isPermanent)
    {
        if (elementsDict.ContainsKey(id))
            return;

        elementsDict.Add(id, newElement);
        // A permanent element gets a row at once and restarts the request timer, which holds off
        // the next request for the throttle interval.
        if (isPermanent)
        {
            AddElementToTable(id, newElement);
            lastRequestTime = Time.time;
        }
        if (idTopElement == -2)
        {
            idTopElement = id;
        }
        else if (idTopElement > id)
        {
            elementsDict[idTopElement].prevId = id;
            elementsDict[id].nextId = idTopElement;
            idTopElement = id;
        }

        if (idBottomElement == -2)
        {
            idBottomElement = id;
        }
        else if (idBottomElement < id)
        {
            elementsDict[idBottomElement].nextId = id;
            elementsDict[id].prevId = idBottomElement;
            idBottomElement = id;
        }
    }

    /// <summary>
    /// Reuses the first inactive child of the active table as a row and instantiates prefabElement
    /// under it only when none is free. It then fills the row, activates it and registers it with
    /// the table under id.
    /// </summary>
    void AddElementToTable(int id, ElementClass newElement)
    {
        FENNOVO_UnlimitedList_Element tmpObj = null;
        if (isUseNewTable)
        {
            foreach (Transform item in tblNew.transform)
            {
                if (!item.gameObject.activeSelf)
                {
                    tmpObj = item.GetComponent<FENNOVO_UnlimitedList_Element>();
                    break;
                }
            }

            if (tmpObj == null)
            {
                tmpObj = NGUITools.AddChild(tblNew.gameObject, prefabElement.gameObject).GetComponent<FENNOVO_UnlimitedList_Element>();
            }

            tmpObj.SetData(newElement.data);
            tmpObj.gameObject.SetActive(true);
            tblNew.Add(tmpObj.gameObject, id);
        }
        else
        {
            foreach (Transform item in table.transform)
            {
                if (!item.gameObject.activeSelf)
                {
                    tmpObj = item.GetComponent<FENNOVO_UnlimitedList_Element>();
                    break;
                }
            }

            if (tmpObj == null)
            {
                tmpObj = NGUITools.AddChild(table.gameObject, prefabElement.gameObject).GetComponent<FENNOVO_UnlimitedList_Element>();
            }

            tmpObj.SetData(newElement.data);
            tmpObj.gameObject.SetActive(true);
            table.Add(tmpObj.gameObject, id, false, true);
        }
    }

    float ttime = 0;
    float lastRequestTime = 0;
    float topDiv, bottomDiv;
    float maxDiv;
    void Update()
    {
        bool isRepeat = false;

        // The old table does nothing while it has no rows (V_last_index below zero) or while
        // isEnabled is off.
        if (!isUseNewTable)
        {
            if (table.V_last_index < 0 || !isEnabled)
                return;
        }

        // maxDiv is half of the content height beyond the clip height, and div is the content
        // centre's offset from the clip centre less softness. topDiv and bottomDiv are the content
        // extending past each edge; content 2000 high in an 800 clip with div 0 gives 600 on each
        // side.
        maxDiv = (scrollView.bounds.size.y - scrollView.GetComponent<UIPanel>().baseClipRegion.w) * 0.5f;

        if (isUseNewTable)
        {
            float div = -scrollView.GetComponent<UIPanel>().clipOffset.y + scrollView.bounds.center.y - scrollView.GetComponent<UIPanel>().baseClipRegion.y;
            div -= scrollView.GetComponent<UIPanel>().clipSoftness.y;

            topDiv = maxDiv + div;
            bottomDiv = maxDiv - div;
            // The top row is dropped once the overflow stays above 500 even without 1.5 of its
            // heights: topDiv 700 with halfHeight 50 leaves 550, so it goes. Below 500 the
            // previous row is added, and ids of 0 or less are never added this way.
            if (topDiv - tblNew.elements[0].halfHeight * 3 > maxPanelDiv)
            {
                tblNew.DeleteOne(true);
                scrollView.InvalidateBounds();
            }
            else if (topDiv < maxPanelDiv)
            {
                int tmp = tblNew.elements[0].id;
                if (elementsDict.ContainsKey(tmp))
                {
                    tmp = elementsDict[tmp].prevId;
                    if (tmp > 0 && elementsDict.ContainsKey(tmp))
                    {
                        isRepeat = true;
                        AddElementToTable(tmp, elementsDict[tmp]);
                        scrollView.InvalidateBounds();
                    }
                    else if (!isMinIdLocked)
                    {
                        bool isTimeRequest = false;

                        // When the lowest stored id equals minId the wait is 5 seconds instead of
                        // 1.
                        if (minId == idTopElement)
                        {
                            if (!isMinIdLocked && (Time.time - lastRequestTime) > timeBetweenLastRequests)
                            {
                                isTimeRequest = true;
                            }
                        }
                        else if ((Time.time - lastRequestTime) > timeBetweenRequests)
                        {
                            isTimeRequest = true;
                        }

                        if (isTimeRequest)
                        {
                            Debug.Log("EventDelegate.Execute(OnGetUp)");
                            lastRequestTime = Time.time;
                            EventDelegate.Execute(OnGetUp);
                        }
                    }
                }
            }

            // The bottom side mirrors the top, but its OnGetDown request always waits the 1-second
            // interval.
            if (bottomDiv - tblNew.elements[tblNew.lastId].halfHeight * 3 > maxPanelDiv)
            {
                tblNew.DeleteOne(false);
                scrollView.InvalidateBounds();
            }
            else if (bottomDiv < maxPanelDiv)
            {
                int tmp = tblNew.elements[tblNew.lastId].id;
                if (elementsDict.ContainsKey(tmp))
                {
                    tmp = elementsDict[tmp].nextId;
                    if (tmp > 0 && elementsDict.ContainsKey(tmp))
                    {
                        isRepeat = true;
                        AddElementToTable(tmp, elementsDict[tmp]);
                        scrollView.InvalidateBounds();
                    }
                    else if (!isMaxIdLocked && (Time.time - lastRequestTime) > timeBetweenRequests)
                    {
                        lastRequestTime = Time.time;
                        EventDelegate.Execute(OnGetDown);
                    }
                }
            }
        }
        else
        {
            float div = -scrollView.GetComponent<UIPanel>().clipOffset.y + scrollView.bounds.center.y - scrollView.GetComponent<UIPanel>().baseClipRegion.y;
            div -= scrollView.GetComponent<UIPanel>().clipSoftness.y;

            topDiv = maxDiv + div;
            bottomDiv = maxDiv - div;
            // The old table compares against a row's full V_height instead of 1.5 half-heights. On
            // the top side it only adds rows and never requests more.
            if (topDiv - table.items[0].V_height > maxPanelDiv)
            {
                table.DeleteSome(1, false);
                scrollView.InvalidateBounds();
            }
            else if (topDiv < maxPanelDiv)
            {
                int tmp = table.items[0].ID;
                if (elementsDict.ContainsKey(tmp))
                {
                    tmp = elementsDict[tmp].prevId;
                    if (tmp > 0 && elementsDict.ContainsKey(tmp))
                    {
                        AddElementToTable(tmp, elementsDict[tmp]);
                        scrollView.InvalidateBounds();
                    }
                }
            }

            if (bottomDiv - table.items[table.V_last_index].V_height > maxPanelDiv)
            {
                table.DeleteSome(1, true);
                scrollView.InvalidateBounds();
            }
            else if (bottomDiv < maxPanelDiv)
            {
                int tmp = table.items[table.V_last_index].ID;
                if (elementsDict.ContainsKey(tmp))
                {
                    tmp = elementsDict[tmp].nextId;
                    if (tmp > 0 && elementsDict.ContainsKey(tmp))
                    {
                        AddElementToTable(tmp, elementsDict[tmp]);
                        scrollView.InvalidateBounds();
                    }
                    else if (!isMaxIdLocked && (Time.time - lastRequestTime) > timeBetweenRequests)
                    {
                        Debug.Log("EventDelegate.Execute(OnGetDown)");
                        lastRequestTime = Time.time;
                        EventDelegate.Execute(OnGetDown);
                    }
                }
            }
        }

        // A row added on the new table triggers another Update in the same frame, so several rows
        // can be added at once; the recursion stops on a pass that adds none.
        if (isRepeat)
            Update();
    }

    void OnEnable()
    {
        if (isUseNewTable)
            return;
        table.enabled = true;
    }

    /// <summary>
    /// Disabling wipes all data and rows through SetNull, so re-enabling starts empty.
    /// </summary>
    void OnDisable()
    {
        SetNull();
        if (isUseNewTable)
            return;
        table.enabled = false;
    }

    /// <summary>
    /// Clears the data, empties the table through DeleteAll, and returns the ids and locks to their
    /// unset values.
    /// </summary>
    public void SetNull()
    {
        elementsDict.Clear();
        if (isUseNewTable)
        {
            tblNew.DeleteAll(true);
        }
        else
        {
            table.DeleteAll(true);
        }
        minCurId = -1;
        maxCurId = -1;
        minId = -1;
        maxId = -1;
        isMinIdLocked = false;
        isMaxIdLocked = false;
        idTopElement = -2;
        idBottomElement = -2;
    }
}

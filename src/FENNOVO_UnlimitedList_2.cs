/*
 * Keeps a long list backed by FENNOVO_UnlimitedTable scrolling while only a window of rows exists,
 * and fades top and bottom gradients. AddElement stores row data in elementsDict and dictKeys and
 * links each new lowest or highest id to the previous end (minCurId, maxCurId). Update measures
 * the overflow above and below the clip, sets gradient alpha and drops edge rows far outside. It
 * then adds neighbouring stored rows, or raises OnGetUp or OnGetDown under a time throttle when
 * none is stored and the side is unlocked. SetMinId and SetMaxId record the known ends and can
 * lock a side.
 */
using UnityEngine;
using System.Collections.Generic;

public class FENNOVO_UnlimitedList_2 : MonoBehaviour
{
    public class ElementClass
    {
        public int nextId = -2;
        public int prevId = -2;
        public Dictionary<string, string> data = new Dictionary<string, string>();
    }

    const float maxPanelDiv = 500;

    const float timeBetweenRequests = 1f;
    const float timeBetweenLastRequests = 5f;

    /// <summary>
    /// This runtime state is NonSerialized, so Unity neither saves it with the scene or prefab nor
    /// shows it in the inspector. minCurId and maxCurId are -2 while the list is empty.
    /// </summary>
    [System.NonSerialized]
    public Dictionary<int, ElementClass> elementsDict = new Dictionary<int, ElementClass>();
    [System.NonSerialized]
    public List<int> dictKeys = new List<int>();
    [System.NonSerialized]
    public int minCurId = -2;
    [System.NonSerialized]
    public int maxCurId = -2;
    /// <summary>
    /// Known end ids; -1 means unset.
    /// </summary>
    int minId = -1;
    int maxId = -1;

    UIScrollView scrollViewValue;
    public UIScrollView scrollView
    {
        get
        {
            if (scrollViewValue == null)
            {
                scrollViewValue = GetComponent<UIScrollView>();
            }
            if (scrollViewValue == null)
            {
                scrollViewValue = transform.parent.GetComponent<UIScrollView>();
            }

            return scrollViewValue;
        }
    }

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

    public FENNOVO_UnlimitedList_Element prefabElement;
    public GameObject topGradient;
    public GameObject bottomGradient;

    public List<EventDelegate> OnGetDown = new List<EventDelegate>();
    public List<EventDelegate> OnGetUp = new List<EventDelegate>();

    float lastRequestTime = 0;

    bool isMinIdLocked = false;
    bool isMaxIdLocked = false;

    /// <summary>
    /// Uses the smallest stored key as the id, and does nothing, lock included, when no element is
    /// stored.
    /// </summary>
    public void SetMinId(bool isLocked)
    {
        if (dictKeys.Count == 0)
            return;

        int tmpIntLocal = dictKeys[0];
        foreach (int item in dictKeys)
            if (item < tmpIntLocal)
                tmpIntLocal = item;

        SetMinId(tmpIntLocal, isLocked);
    }

    /// <summary>
    /// Keeps the smaller of the stored and given ids; the lock stops OnGetUp requests.
    /// </summary>
    public void SetMinId(int id, bool isLocked)
    {
        if (minId == -1 || minId > id)
        {
            minId = id;
        }

        isMinIdLocked = isLocked;
        Debug.Log("Минимальный элемент установлен на " + minId.ToString());
    }

    public void SetMaxId(bool isLocked)
    {
        if (dictKeys.Count == 0)
            return;

        int tmpIntLocal = dictKeys[0];
        foreach (int item in dictKeys)
            if (item > tmpIntLocal)
                tmpIntLocal = item;

        SetMaxId(tmpIntLocal, isLocked);
    }

    /// <summary>
    /// Keeps the larger id; the lock stops OnGetDown requests.
    /// </summary>
    public void SetMaxId(int id, bool isLocked)
    {
        if (maxId == -1 || maxId < id)
        {
            maxId = id;
        }

        isMaxIdLocked = isLocked;
        Debug.Log("Максимальный элемент установлен на " + maxId.ToString());
    }

    /// <summary>
    /// The request timer restarts on every call before the duplicate check, so a duplicate restarts
    /// it too and is then ignored.
    /// </summary>
    public void AddElement(int id, ElementClass newElement, bool isPermanent)
    {
        lastRequestTime = Time.time;
        if (dictKeys.Contains(id))
            return;

        elementsDict.Add(id, newElement);
        dictKeys.Add(id);
        if (isPermanent)
        {
            AddElementToTable(id, newElement);
        }
        Debug.Log(id.ToString() + " __ " + minCurId.ToString() + " __ " + maxCurId.ToString());
        // Only ids beyond the current ends are linked: adding 5, then 3, then 8 links 3-5-8. A
        // later 4 is stored but unlinked, so Update's neighbour walk never reaches it.
        if (minCurId == -2)
        {
            minCurId = id;
        }
        else if (minCurId > id)
        {
            elementsDict[minCurId].prevId = id;
            elementsDict[id].nextId = minCurId;
            minCurId = id;
        }

        if (maxCurId == -2)
        {
            maxCurId = id;
        }
        else if (maxCurId < id)
        {
            elementsDict[maxCurId].nextId = id;
            elementsDict[id].prevId = maxCurId;
            maxCurId = id;
        }
    }

    /// <summary>
    /// Reuses the first inactive table child as a row and instantiates prefabElement only when none
    /// is free.
    /// </summary>
    void AddElementToTable(int id, ElementClass newElement)
    {
        FENNOVO_UnlimitedList_Element tmpObj = null;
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

    float maxDiv;

    float topDiv, bottomDiv;
    void Update()
    {
        bool isRepeat = false;

        // maxDiv is half the content height beyond the clip, and div is the content centre's
        // offset from the clip centre less softness. With content 2000 high and an 800 clip, div 0
        // gives 600 of overflow on each side.
        maxDiv = (scrollView.bounds.size.y - scrollView.GetComponent<UIPanel>().baseClipRegion.w) * 0.5f;

        float div = -scrollView.GetComponent<UIPanel>().clipOffset.y + scrollView.bounds.center.y - scrollView.GetComponent<UIPanel>().baseClipRegion.y;
        div -= scrollView.GetComponent<UIPanel>().clipSoftness.y;

        topDiv = maxDiv + div;

        // The top gradient fades only when the first row is minId; otherwise it stays fully
        // visible.
        UpdateGradient(topGradient, topDiv, minId == tblNew.elements[0].id);

        bottomDiv = maxDiv - div;

        UpdateGradient(bottomGradient, bottomDiv, maxId == tblNew.elements[tblNew.lastId].id);

        // A top row is removed when the overflow exceeds 500 even without 1.5 of its heights, e.g.
        // topDiv 700 with halfHeight 50 leaves 550. Under 500 the previous row is added, and ids
        // of 0 or less are never added this way.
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
                else
                {
                    if (!isMinIdLocked)
                    {
                        bool isTimeRequest = false;

                        // At the known first id the request wait is 5 seconds, otherwise 1.
                        if (minId == tblNew.elements[0].id)
                        {
                            if ((Time.time - lastRequestTime) > timeBetweenLastRequests)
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
                            lastRequestTime = Time.time;
                            EventDelegate.Execute(OnGetUp);
                        }
                    }
                }
            }
        }

        // The bottom side mirrors the top using maxId, the last row and OnGetDown.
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
                else
                {
                    if (!isMaxIdLocked)
                    {
                        bool isTimeRequest = false;

                        if (maxId == tblNew.elements[tblNew.lastId].id)
                        {
                            if ((Time.time - lastRequestTime) > timeBetweenLastRequests)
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
                            lastRequestTime = Time.time;
                            EventDelegate.Execute(OnGetDown);
                        }
                    }
                }
            }
        }

        // Adding a row reruns Update in the same frame so several rows can fill in at once; the
        // recursion ends on a pass that adds none.
        if (isRepeat)
            Update();
    }

    void OnDisable()
    {
        SetNull();
    }

    /// <summary>
    /// Called on disable, it empties the data, keys and table and returns the end ids and locks to
    /// their unset values.
    /// </summary>
    public void SetNull()
    {
        elementsDict.Clear();
        dictKeys.Clear();

        tblNew.DeleteAll(true);

        minCurId = -2;
        maxCurId = -2;
        minId = -1;
        maxId = -1;
        isMinIdLocked = false;
        isMaxIdLocked = false;
    }

    const float gradientField = 200f;
    /// <summary>
    /// With isEnd false the alpha is 1. At a known end it rises over 200 units, so 50 units of
    /// overflow gives 0.25, and 0 or less hides the gradient.
    /// </summary>
    void UpdateGradient(GameObject grad, float div, bool isEnd)
    {
        if (grad == null)
            return;

        UIWidget widget = grad.GetComponent<UIWidget>();

        if (isEnd && div < gradientField)
        {
            if (div <= 0)
            {
                widget.alpha = 0;
            }
            else
            {
                widget.alpha = div / gradientField;
            }
        }
        else
        {
            widget.alpha = 1;
        }
    }
}

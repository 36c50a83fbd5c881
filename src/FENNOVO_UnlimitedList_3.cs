/*
 * Keeps an id-keyed store of list entries and shows a sliding window of them as NGUI rows inside a
 * scroll view. Rows are added as the visible edge nears the end of the content and hidden once
 * they are far out of view. AddElement stores entries and links each new smallest or largest id to
 * the previous end. Update follows those prevId/nextId links to fill the window through
 * AddElementToTable and TableAdd, and fires OnGetPrev or OnGetNext when no cached neighbour
 * exists. Hidden rows stay as inactive children for reuse, and SetNull, called on disable, clears
 * the store and every row.
 */
using UnityEngine;
using System.Collections.Generic;

public class FENNOVO_UnlimitedList_3 : MonoBehaviour {
	/// <summary>
	/// Minimum seconds between two OnGetPrev/OnGetNext requests; every AddElement call also
	/// restarts this interval.
	/// </summary>
	public float timeBetweenRequests = 1.0f;
	/// <summary>
	/// Longer interval used instead when the edge row already holds the known minId or maxId, so
	/// requests past a known end repeat less often.
	/// </summary>
	public float timeBetweenLastRequests = 5.0f;

	/// <summary>
	/// Selects the directions Update may request more data for; Null allows neither.
	/// </summary>
	public enum ListContinueType { Null, Next, Prev, Both };
	public ListContinueType continueType = ListContinueType.Null;

	public FENNOVO_UnlimitedList_Element prefabElement;

	public List<EventDelegate> OnGetNext = new List<EventDelegate>();
	public List<EventDelegate> OnGetPrev = new List<EventDelegate>();

	/// <summary>
	/// Every received entry by id, including ones not shown as rows; dictKeys lists the same ids in
	/// arrival order.
	/// </summary>
	[System.NonSerialized]
	public Dictionary<int, FENNOVO_UnlimitedList_3.ElementClass> tableElementsDict = new Dictionary<int, FENNOVO_UnlimitedList_3.ElementClass>();
	[System.NonSerialized]
	public List<int> dictKeys = new List<int>();

	/// <summary>
	/// Smallest and largest ids passed to AddElement so far, -2 until the first one; they are the
	/// two ends of the prevId/nextId chain.
	/// </summary>
	[System.NonSerialized]
	public int minCurId = -2;
	[System.NonSerialized]
	public int maxCurId = -2;

	/// <summary>
	/// Ids recorded as the true ends of the list, -1 while unknown; they only widen until SetNull
	/// resets them, and they drive the end gradients and the longer request interval.
	/// </summary>
	int minId = -1, maxId = -1;
	
	/// <summary>
	/// Vertical gap in local units between neighbouring rows.
	/// </summary>
	public float tableSpace = 1.0f;
	/// <summary>
	/// Index of the last used slot in tableElements, -1 when no row is shown; slots 0..tableLastId
	/// hold rows by ascending id from top to bottom.
	/// </summary>
	[System.NonSerialized]
	public int tableLastId = -1;
	/// <summary>
	/// Rows hidden by TableElement.Delete; TableAdd takes an object out of this list when it is
	/// shown again.
	/// </summary>
	[System.NonSerialized]
	public List<GameObject> tempObjList = new List<GameObject>();
	[System.NonSerialized]
	public TableElement[] tableElements = new TableElement[100];
	
	
	/// <summary>
	/// One stored entry: its row data plus neighbour ids, where -2 means no link.
	/// </summary>
	public class ElementClass {
		public int nextId = -2;
		public int prevId = -2;
		public Dictionary<string, string> data = new Dictionary<string, string>();
	};

	/// <summary>
	/// One slot of the visible table; v3pos is the row's computed local position, applied in
	/// TableAdd.
	/// </summary>
	public class TableElement {
		public GameObject obj;
		public UIWidget wgt;
		public Vector3 v3pos;

		public int id = -1;

		/// <summary>
		/// Reads wgt, so each row object is expected to carry a UIWidget.
		/// </summary>
		public float halfHeight {
			get {
				return wgt.height * 0.5f;
			}
		}
		public float pos {
			get {
				return v3pos.y;
			}
		}

		public void Init(GameObject o, int i)
		{
			obj = o;
			id = i;
			if (obj.GetComponent<UIWidget>() != null)
				wgt = obj.GetComponent<UIWidget>();
			v3pos = Vector3.zero;
		}
		
		/// <summary>
		/// Copies references only; rows move between slots by copying fields, so each TableElement
		/// instance stays in its own slot.
		/// </summary>
		public void CopyElement(TableElement el)
		{
			obj = el.obj;
			id = el.id;
			wgt = el.wgt;
			v3pos = el.v3pos;
		}
		
		/// <summary>
		/// Destroys the row object, or hides it and adds it to inst.tempObjList, then clears the
		/// slot so its id reads -1.
		/// </summary>
		public void Delete (bool isDestroy, FENNOVO_UnlimitedList_3 inst)
		{
			if (isDestroy)
			{
				Destroy(obj);
			}
			else
			{
				obj.SetActive(false);
				inst.tempObjList.Add(obj);
			}
			
			obj = null;
			id = -1;
			wgt = null;
			v3pos = Vector3.zero;
		}
	};

	/// <summary>
	/// Offers the smallest stored id as the start of the list; used when no earlier entries can be
	/// requested.
	/// </summary>
	public void SetMinId()
	{
		if (dictKeys.Count == 0)
			return;
		
		int val = dictKeys[0];
		foreach(int key in dictKeys)
		{
			if (key < val)
				val = key;
		}
		
		SetMinId(val);
	}
	
	/// <summary>
	/// Only lowers minId, or sets it from -1, so the smallest id ever offered wins.
	/// </summary>
	public void SetMinId(int id)
	{
		if ((minId == -1) || (minId > id)) {
			minId = id;
		}
		
		UnityEngine.Debug.Log("Минимальный элемент установлен на " + minId.ToString());
	}
	
	/// <summary>
	/// Mirror of SetMinId for the largest stored id; SetMaxId(int) only raises maxId.
	/// </summary>
	public void SetMaxId()
	{
		if (dictKeys.Count == 0)
			return;
		
		int val = dictKeys[0];
		foreach(int key in dictKeys)
		{
			if (key > val)
				val = key;
		}
		
		SetMaxId(val);
	}
	
	public void SetMaxId(int id)
	{
		if ((maxId == -1) || (maxId < id)) {
			maxId = id;
		}
		
		UnityEngine.Debug.Log("Максимальный элемент установлен на " + maxId.ToString());
	}
	
	/// <summary>
	/// Stores an entry and, when isPermanent, shows it at once. A duplicate id is ignored but still
	/// restarts the request throttle. A new id below minCurId or above maxCurId is chained to the
	/// old end, while an id between them is stored without links, so Update cannot reach it through
	/// the chain. Example: with 5..9 stored, adding 4 sets 5.prevId = 4 and 4.nextId = 5.
	/// </summary>
	public void AddElement(int id, ElementClass newElement, bool isPermanent)
	{
		lastRequestTime = Time.time;
		if (dictKeys.Contains(id))
			return;
		
		tableElementsDict.Add(id, newElement);
		dictKeys.Add(id);
		
		if (isPermanent)
		{
			AddElementToTable(id, newElement);
		}
		
		Debug.Log(id.ToString() + " __ " + minCurId.ToString() + " __ " + maxCurId.ToString());
		// The first entry becomes both ends without any link.
		if (minCurId == -2)
		{
			minCurId = id;
		}
		else
		{
			if (minCurId > id)
			{
				tableElementsDict[minCurId].prevId = id;
				tableElementsDict[id].nextId = minCurId;
				minCurId = id;
			}
		}
		
		if (maxCurId == -2)
		{
			maxCurId = id;
		}
		else
		{
			if (maxCurId < id)
			{
				tableElementsDict[maxCurId].nextId = id;
				tableElementsDict[id].prevId = maxCurId;
				maxCurId = id;
			}
		}	
	}
	
	/// <summary>
	/// Reuses the first inactive child that has FENNOVO_UnlimitedList_Element, else instantiates
	/// prefabElement under this object, then fills the row and places it.
	/// </summary>
	void AddElementToTable(int id, ElementClass newElement)
	{
		FENNOVO_UnlimitedList_Element newObj = null;
		foreach(Transform t in transform)
		{
			if (!t.gameObject.activeSelf)
			{
				newObj = t.GetComponent<FENNOVO_UnlimitedList_Element>();
				break;
			}
		}
		
		if (newObj == null)
		{
			GameObject go = NGUITools.AddChild(gameObject, prefabElement.gameObject);
			newObj = go.GetComponent<FENNOVO_UnlimitedList_Element>();
		}
		
		newObj.SetData(newElement.data);
		newObj.gameObject.SetActive(true);
		TableAdd(newObj.gameObject, id);
	}
	
	UIScrollView scrollViewValue = null;
	
	/// <summary>
	/// Looks for the UIScrollView on this object and then on its parent, caching the result; logs
	/// an error and returns null when neither has one.
	/// </summary>
	public UIScrollView scrollView {
		get {
			if (scrollViewValue == null)
			{
				scrollViewValue = GetComponent<UIScrollView>();
			}
			
			if (scrollViewValue == null)
			{
				scrollViewValue = transform.parent.GetComponent<UIScrollView>();
			}
			
			if (scrollViewValue == null)
			{
				Debug.LogError("Критическая ошибка - не найден СкроллВью для бесконечного списка");
			}
			
			return scrollViewValue;
		}
	}
	
	/// <summary>
	/// Amount of hidden content, in local units, kept loaded past each edge of the clip region.
	/// </summary>
	const float maxPanelDiv = 500.0f;
	
	void Update ()
	{
		if (tableLastId < 0)
			return;
		
		float div;
		
		bool isNeedRepeat = false;
		
		// topDiv and bottomDiv become how far the content bounds reach past the top and bottom of
		// the clip region. maxDiv is half the excess content height and div is the content
		// centre's offset from the clip centre, less clipSoftness.y. Example: content 1000 tall,
		// clip 400 tall, centres level and no softness give 300 on each side.
		maxDiv = (scrollView.bounds.size.y - scrollView.GetComponent<UIPanel>().baseClipRegion.w) * 0.5f;
		div = -scrollView.GetComponent<UIPanel>().clipOffset.y + scrollView.bounds.center.y - scrollView.GetComponent<UIPanel>().baseClipRegion.y;
		div -= scrollView.GetComponent<UIPanel>().clipSoftness.y;
		
		topDiv = maxDiv+div;
		
		// The top gradient fades only when the first row is the known start of the list.
		UpdateGradient(topGradient, topDiv, minId == tableElements[0].id);
		
		bottomDiv = maxDiv - div;
		
		UpdateGradient(bottomGradient, bottomDiv, maxId == tableElements[tableLastId].id);
		
		
		// Drops the top row once the hidden part exceeds maxPanelDiv by more than three
		// half-heights of that row. Example: topDiv 600 and a 40-tall first row give 600 - 60 =
		// 540 > 500, so the row is removed.
		if (topDiv - tableElements[0].halfHeight*3.0f > maxPanelDiv)
		{
			TableDeleteOne(true);
			scrollView.InvalidateBounds();
		}
		else
		{
			if (topDiv < maxPanelDiv)
			{
				int id = tableElements[0].id;
				if (tableElementsDict.ContainsKey(id))
				{
					id = tableElementsDict[id].prevId;
					// Only non-negative ids count as a neighbour; -2 marks no link.
					if (id >= 0 && tableElementsDict.ContainsKey(id))
					{
						isNeedRepeat = true;
						AddElementToTable(id, tableElementsDict[id]);	
						scrollView.InvalidateBounds();
					}
					else
					{
						// With no cached previous entry, asks listeners for more data, throttled
						// by lastRequestTime. Without a listener, or when continueType excludes
						// Prev, the smallest stored id is recorded as the list start.
						if (OnGetPrev.Count > 0 && ((continueType == ListContinueType.Prev) || (continueType == ListContinueType.Both)))
						{
							bool isRequest = false;
							if (minId == tableElements[0].id)
							{
								if (Time.time - lastRequestTime > timeBetweenLastRequests)
									isRequest = true;
							}
							else
							{
								if (Time.time - lastRequestTime > timeBetweenRequests)
									isRequest = true;
							}
							
							if (isRequest)
							{
								lastRequestTime = Time.time;
								EventDelegate.Execute(OnGetPrev);
							}
						}
						else
						{
							SetMinId();
						}
					}
				}
			}
		}
		
		// Same trimming and extending for the bottom edge, following nextId and OnGetNext.
		if (bottomDiv - tableElements[tableLastId].halfHeight*3.0f > maxPanelDiv)
		{
			TableDeleteOne(false);
			scrollView.InvalidateBounds();
		}
		else
		{
			if (bottomDiv < maxPanelDiv)
			{
				int id = tableElements[tableLastId].id;
				if (tableElementsDict.ContainsKey(id))
				{
					id = tableElementsDict[id].nextId;
					if (id > 0 && tableElementsDict.ContainsKey(id))
					{
						isNeedRepeat = true;
						AddElementToTable(id, tableElementsDict[id]);	
						scrollView.InvalidateBounds();
					}
					else
					{
						if (OnGetNext.Count > 0 && ((continueType == ListContinueType.Next) || (continueType == ListContinueType.Both)))
						{
							bool isRequest = false;
							if (maxId == tableElements[tableLastId].id)
							{
								if (Time.time - lastRequestTime > timeBetweenLastRequests)
									isRequest = true;
							}
							else
							{
								if (Time.time - lastRequestTime > timeBetweenRequests)
									isRequest = true;
							}
							
							if (isRequest)
							{
								lastRequestTime = Time.time;
								EventDelegate.Execute(OnGetNext);
							}
						}
						else
						{
							SetMaxId();
						}
					}
				}
			}
		}
		
		// After a cached row was added, runs again on the invalidated bounds, so the window can
		// fill by several rows within one frame.
		if (isNeedRepeat)
		{
			Update();
		}
	}
	
	public GameObject topGradient, bottomGradient;
		
	/// <summary>
	/// Disabling clears all data and destroys every row, so entries must be added again after
	/// re-enabling.
	/// </summary>
	void OnDisable()
	{
		SetNull();
	}
	
	public void SetNull()
	{
		tableElementsDict.Clear();
		dictKeys.Clear();
		TableDeleteAll(true);
		minCurId = -2;
		maxCurId = -2;
		
		minId = -1;
		maxId = -1;
	}
	
	const float gradientField = 200.0f;
	
	/// <summary>
	/// Alpha rises linearly from 0 to 1 over the first gradientField units of hidden content, but
	/// only when this edge is the known end; otherwise the gradient stays fully visible. Example:
	/// div 50 gives alpha 0.25.
	/// </summary>
	void UpdateGradient(GameObject grad, float div, bool isEnd)
	{
		if (grad == null)
			return;
		
		UIWidget wgt = grad.GetComponent<UIWidget>();
		
		if (isEnd && (div < gradientField))
		{
			if (div <= 0)
			{
				wgt.alpha = 0.0f;
			}
			else
			{
				wgt.alpha = div / gradientField;
			}
		}
		else
		{
			wgt.alpha = 1.0f;
		}
	}
	
	float topDiv, bottomDiv, maxDiv;
	
	/// <summary>
	/// Time of the last request or AddElement call; both request intervals are measured from it.
	/// </summary>
	float lastRequestTime = 0;
	
	/// <summary>
	/// Inserts a row so slots stay sorted by ascending id, with each row placed below the one
	/// before it by tableSpace plus both half-heights. Example: a previous row at y -100 with
	/// half-height 20, a new half-height of 15 and tableSpace 1 give y = -100 - 36 = -136.
	/// </summary>
	public void TableAdd(GameObject obj, int id)
	{
		if (tempObjList.Contains(obj))
			tempObjList.Remove(obj);
		
		obj.name = "element_" + id.ToString();
		tableLastId++;
		if (tableElements[tableLastId] == null) {
			tableElements[tableLastId] = new TableElement();
		}
		if ((tableLastId == 0) || (id > tableElements[tableLastId-1].id)) {
			tableElements[tableLastId].Init(obj, id);
			if (tableLastId != 0) {
				tableElements[tableLastId].v3pos = Vector3.up * (tableElements[tableLastId-1].pos - (tableSpace + tableElements[tableLastId-1].halfHeight + tableElements[tableLastId].halfHeight));		
			}
		} else {
			// A new first row is shifted into slot 0 and placed above the old first row, so
			// existing rows keep their positions.
			if (id < tableElements[0].id) {
				for (int i=tableLastId-1; i>=0; i--) {
					tableElements[i+1].CopyElement(tableElements[i]);
				}
				
				tableElements[0].Init(obj, id);
				tableElements[0].v3pos = Vector3.up * (tableElements[1].pos + (tableSpace + tableElements[1].halfHeight + tableElements[0].halfHeight));
			} else {
				// Middle insert: finds the first slot whose id is not smaller, shifts the rest
				// down one slot and recomputes positions from there to the end.
				int k = 0;
				while (tableElements[k].id < id) {
					k++;
				}
				for (int i=tableLastId-1; i>=k; i--) {
					tableElements[i+1].CopyElement(tableElements[i]);
				}
				tableElements[k].Init(obj, id);
				for (int i=k; i<=tableLastId; i++) {
					tableElements[i].v3pos = Vector3.up * (tableElements[i-1].pos - (tableSpace + tableElements[i-1].halfHeight + tableElements[i].halfHeight));
				}
			}
		}
		
		if (tableLastId >= 0) {
			for (int i=0; i<=tableLastId; i++) {
				tableElements[i].obj.transform.localPosition = tableElements[i].v3pos;
			}
		}
	}
	
	/// <summary>
	/// Clears every row, then destroys every object in tempObjList, including rows the loop only
	/// hid when isDestoy is false.
	/// </summary>
	public void TableDeleteAll(bool isDestoy)
	{
		for (int i=0; i<=tableLastId; i++) {
			tableElements[i].Delete(isDestoy, this);
		}
		tableLastId = -1;
		
		foreach(GameObject go in tempObjList)
		{
			Destroy(go);
		}
	}
	
	/// <summary>
	/// Removes the first or last row, but never the only one left. For the first row, slot contents
	/// rotate up so the removed row lands in the freed tail slot before Delete hides and pools it;
	/// the rows that remain keep their positions.
	/// </summary>
	public void TableDeleteOne(bool isFirstElement)
	{		
		if (tableLastId == 0)
			return;
				
		tableLastId--;
		
		if (isFirstElement) {
			TableElement tempTable = new TableElement();
			tempTable.CopyElement(tableElements[0]);
			
			for (int i=0; i<=tableLastId; i++) {
				tableElements[i].CopyElement(tableElements[i+1]);
			}
			
			tableElements[tableLastId+1].CopyElement(tempTable);
		}

		tableElements[tableLastId+1].Delete(false, this);
	}
}

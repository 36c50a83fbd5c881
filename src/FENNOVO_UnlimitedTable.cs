/*
 * Lays out NGUI rows as a vertical table in a fixed 100-slot array and keeps removed rows as
 * inactive objects in tempObjList. Add appends a row whose id exceeds the last row's, or prepends
 * one whose id is below the first row's. Each row's centre sits below the one before it by space
 * plus both half-heights. DeleteOne and DeleteAll hide or destroy rows.
 */
using UnityEngine;
using System.Collections.Generic;

public class FENNOVO_UnlimitedTable : MonoBehaviour {

	public float space = 1.0f;
	
	/// <summary>
	/// Index of the last used slot, -1 when the table is empty.
	/// </summary>
	[System.NonSerialized]
	public int lastId = -1;
	[System.NonSerialized]
	public List<GameObject> tempObjList = new List<GameObject>();
	[System.NonSerialized]
	public TableElement[] elements = new TableElement[100];
	
	public class TableElement {
		public GameObject obj;
		public UIWidget wgt;
		public Vector3 v3pos;
		
		public int id = -1;

		/// <summary>
		/// Reads wgt, which Init sets only when the object has a UIWidget.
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
		/// Copies references; rows move between slots by copying fields, not instances.
		/// </summary>
		public void CopyElement(TableElement el)
		{
			obj = el.obj;
			id = el.id;
			wgt = el.wgt;
			v3pos = el.v3pos;
		}
		
		public void Delete (bool isDestroy, FENNOVO_UnlimitedTable mainComponent)
		{
			if (isDestroy)
			{
				Destroy(obj);
			}
			else
			{
				obj.SetActive(false);
				mainComponent.tempObjList.Add(obj);
			}
			
			obj = null;
			id = -1;
			wgt = null;
			v3pos = Vector3.zero;
		}
	};

	/// <summary>
	/// Example for an append: a previous row at y 0 with half-height 10, a new half-height of 10
	/// and space 1 give y = -21.
	/// </summary>
	public void Add(GameObject obj, int id)
	{
		if (tempObjList.Contains(obj))
			tempObjList.Remove(obj);
		
		obj.name = "element_" + id.ToString();
		lastId++;
		if (elements[lastId] == null) {
			elements[lastId] = new TableElement();
		}
		if ((lastId == 0) || (id > elements[lastId-1].id)) {
			elements[lastId].Init(obj, id);
			if (lastId != 0) {
				elements[lastId].v3pos = Vector3.up * (elements[lastId-1].pos - (space + elements[lastId-1].halfHeight + elements[lastId].halfHeight));
			}
		} else if (id < elements[0].id) {
			for (int i=lastId-1; i>=0; i--) {
				elements[i+1].CopyElement(elements[i]);
			}
			
			elements[0].Init(obj, id);
			// A prepended row goes above the old first row, so existing rows keep their positions.
			elements[0].v3pos = Vector3.up * (elements[1].pos + (space + elements[1].halfHeight + elements[0].halfHeight));
		}
		
		if (lastId >= 0) {
			for (int i=0; i<=lastId; i++) {
				elements[i].obj.transform.localPosition = elements[i].v3pos;
			}
		}
	}
	
	public void DeleteAll(bool isDestoy)
	{
		for (int i=0; i<=lastId; i++) {
			elements[i].Delete(isDestoy, this);
		}
		lastId = -1;
		
		// Destroys every pooled object, including rows the loop above just hid.
		foreach(GameObject go in tempObjList)
		{
			Destroy(go);
		}
	}
	
	/// <summary>
	/// Never removes the only row; removing the first rotates its slot to the freed end before
	/// hiding it.
	/// </summary>
	public void DeleteOne(bool isFirstElement)
	{		
		if (lastId == 0)
			return;
				
		lastId--;
		
		if (isFirstElement) {
			TableElement tempTable = new TableElement();
			tempTable.CopyElement(elements[0]);
			
			for (int i=0; i<=lastId; i++) {
				elements[i].CopyElement(elements[i+1]);
			}
			
			elements[lastId+1].CopyElement(tempTable);
		}

		elements[lastId+1].Delete(false, this);
	}
}

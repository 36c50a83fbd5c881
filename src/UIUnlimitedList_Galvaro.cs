/*
 * Runs an endlessly paged scrolling list on a UITable_Galvaro. A fixed ring of Elements records
 * stores known ids with their previous and next ids, forming a linked chain that callers fill
 * through SetFreeElement. Each LateUpdate drops rows far outside the clip area, adds chain
 * neighbours at either edge through CheckNewPosts and AddObject, and fires onLoadRequest with
 * load_from and load_way when the chain runs out. A goto mode scrolls the parent panel toward a
 * target id. Preparetion must run first: it binds the table and resets all state.
 */
using UnityEngine;
using System.Collections.Generic;
using EvnoNor;
using GameCore;
using System;
using GameCore.Common;
using GameCore.Net;

public class UIUnlimitedList_Galvaro : MonoBehaviour {
	
	public bool Is_active=true;
	public GameObject Obj_bottom_loading;
	public GameObject Obj_top_loading;
	public float V_time_to_update;
	/// <summary>
	/// Edge filter for LateUpdate: 0 fills both edges, positive only the last row's side (way 1),
	/// negative only the first row's side (way -1).
	/// </summary>
	[HideInInspector]public int Only_way=0;
	/// <summary>
	/// How many extra links past a newly added row CheckNewPosts follows; the first missing record
	/// there triggers an early load request.
	/// </summary>
	public int V_preloading_check=0;

	/// <summary>
	/// Margin beyond the visible clip area inside which rows are kept and created; it widens
	/// V_scroll_top and V_scroll_bottom.
	/// </summary>
	public float V_overload_posts_pos=400;
	public int V_load_num=40;
	UITable_Galvaro Table;
	float V_time_last_load=0;
	public bool Is_wait_request=false;
	public bool Is_spring_to_new=false;
	/// <summary>
	/// Largest id that SetFreeElement stored with no next id; LateUpdate compares it with last
	/// frame's copy in V_spring_last_old to detect a new newest entry.
	/// </summary>
	int V_spring_last=0;
	int V_spring_last_old=0;
	
	[HideInInspector]public int V_id_first=-1;
	[HideInInspector]public int V_id_last=-1;	
	
	/// <summary>
	/// Capacity of Post_object, the pool of instantiated rows that AddObject reuses.
	/// </summary>
	const int n=100;
	
	/// <summary>
	/// One remembered entry: its id, the ids before and after it (0 or less counts as no link), and
	/// an expiry time set only when V_time_to_update is non-zero.
	/// </summary>
	public class Elements{
		public int ID=0;
		public int ID_prev=0;
		public int ID_next=0;
		public float V_time_valid=0;
	}
	/// <summary>
	/// Ring of known entries; SetFreeElement reuses slots round-robin through V_elements_current,
	/// so the array length bounds how many ids are remembered.
	/// </summary>
	public Elements[] A_elements=new Elements[1];	
	
	int V_elements_current=0;

	GameObject[] Post_object=new GameObject[n];
	int V_post_object_num=0;
	
	[HideInInspector]public int V_goto=-1;
	[HideInInspector]public int V_goto_from=-1;
	[HideInInspector]public int V_goto_to=-1;
	[HideInInspector]public int prev_goto_check=-1;
	[HideInInspector]public int post_goto_check=-1;

	public GameObject Obj_prefab;
	[HideInInspector]public bool Is_creating_mode=false;
	[HideInInspector]public GameObject New_object=null;
	[HideInInspector]public float V_goto_pos=0;
	[HideInInspector]public int V_goto_way=0;
	/// <summary>
	/// Top of the panel's clip area plus the margin; e.g. clipOffset.y 0, panel height 800 and
	/// margin 400 give 800, and V_scroll_bottom gives -800. The _x variants leave out the margin.
	/// </summary>
	public float V_scroll_top{
		get{return transform.parent.GetComponent<UIPanel>().clipOffset.y + transform.parent.GetComponent<UIPanel>().height/2+V_overload_posts_pos;}
	}
	public float V_scroll_bottom{
		get{return transform.parent.GetComponent<UIPanel>().clipOffset.y - transform.parent.GetComponent<UIPanel>().height/2-V_overload_posts_pos;}
	}
	public float V_scroll_top_x{
		get{return transform.parent.GetComponent<UIPanel>().clipOffset.y + transform.parent.GetComponent<UIPanel>().height/2;}
	}
	public float V_scroll_bottom_x{
		get{return transform.parent.GetComponent<UIPanel>().clipOffset.y - transform.parent.GetComponent<UIPanel>().height/2;}
	}
	
	public float PanelOffsetY;
	
	
	/// <summary>
	/// Array.Resize keeps existing records, and new null slots get fresh ones, so every slot is
	/// non-null afterwards.
	/// </summary>
	public void ResizeElements(int size){
		Array.Resize<Elements>(ref A_elements,size);
		for(int a=0; a<size;a++){
			if(A_elements[a]==null){
				A_elements[a]=new Elements();
			}
		}
	}
	
	/// <summary>
	/// Overwrites id and both links as given, zeros included; the expiry is stamped
	/// V_time_to_update seconds ahead of now only when that value is non-zero.
	/// </summary>
	public void SetElements(int index, int id, int prev, int next){
		if(A_elements[index]==null){
			A_elements[index]=new Elements();
		}
		A_elements[index].ID=id;
		A_elements[index].ID_prev=prev;
		A_elements[index].ID_next=next;
		if(V_time_to_update!=0){
			A_elements[index].V_time_valid=Time.time+V_time_to_update;
		}
		if(next==0){
		}
		if(prev==0){
		}
	}
	/// <summary>
	/// Slot index of the entry being created; AddObject sets it just before onCreateNew fires so
	/// handlers can read it.
	/// </summary>
	[HideInInspector]public int index=0;
	[HideInInspector]public List<EventDelegate> onCreateNew=new List<EventDelegate>();
	[HideInInspector]public List<EventDelegate> onLoadRequest=new List<EventDelegate>();
	[HideInInspector]public List<EventDelegate> onNull=new List<EventDelegate>();
	
	/// <summary>
	/// Arguments for onLoadRequest handlers: the id to load around and the direction, -1 for the
	/// first row's side and 1 for the last row's side.
	/// </summary>
	[HideInInspector]public int load_from;
	[HideInInspector]public int load_way;
	float V_speed=0;
	
	void Awake(){
		
	}
	/// <summary>
	/// Resets the known bounds to -1, which the loading indicators and CheckCanGoto treat as
	/// unknown.
	/// </summary>
	void OnDisable(){
		V_id_first=-1;
		V_id_last=-1;
	}
	GameObject Obj_DragScrollView;
	int V_new_elements_count=0;
	// Update is called once per frame
	void LateUpdate () {
		if(Table==null){
			return;
		}
		// While active with an empty table, onNull fires at most once every 3 seconds.
		if(Is_active && Table.V_last_index<0){
			if(Time.time-V_time_last_load>3){
				V_time_last_load=Time.time;
				EventDelegate.Execute(onNull);
			}
		}
		// Everything below indexes Table.items, so an empty table stops here.
		if(Table.V_last_index==-1){
			return;
		}
		if(Obj_bottom_loading!=null && Obj_top_loading!=null){
			if(Obj_bottom_loading.activeSelf){
				// The bottom indicator is moved to 45 below the last row's bottom and hides once
				// the last row's id reaches V_id_last; it reappears while V_id_last is unknown or
				// not yet reached.
				Obj_bottom_loading.transform.localPosition+=Vector3.up*(Table.items[Table.V_last_index].V_bottom-45-Obj_bottom_loading.transform.localPosition.y);
				if(Table.items[Table.V_last_index].ID>=V_id_last && V_id_last!=-1 && Obj_bottom_loading.activeSelf) {
					Obj_bottom_loading.SetActive(false);
				}
			}else{
				if(V_id_last==-1 || Table.items[Table.V_last_index].ID<V_id_last){
					if(!Obj_bottom_loading.activeSelf){
						Obj_bottom_loading.SetActive(true);	
					}
				}
			}
			if(Obj_top_loading.activeSelf) {
				// The top indicator sits 50 above the first row and hides once the first id is at
				// or below V_id_first.
				Obj_top_loading.transform.localPosition+=Vector3.up*(Table.items[0].V_top+50-Obj_top_loading.transform.localPosition.y);
				if(Table.items[0].ID<=V_id_first && V_id_first!=-1) {
					Debug.Log("===========--------------------============ Отключаем верхний элемент!!! "+V_id_first.ToString()+"   "+V_id_last.ToString());
					if(Obj_top_loading.activeSelf){
						Obj_top_loading.SetActive(false);
					}
				}
			}else{
				if((V_id_first==-1 && Table.items[0].ID>1) || Table.items[0].ID>V_id_first){
					if(!Obj_top_loading.activeSelf){
						Obj_top_loading.SetActive(true);
					}
				}
			}
		}
		if(V_new_elements_count!=0){
			V_new_elements_count=0;			
		}
		if(Is_active && Table.V_last_index>=0){
			if(Obj_DragScrollView!=null){
				Obj_DragScrollView.transform.localPosition=new Vector3(0, -Table.transform.parent.transform.localPosition.y, 0);
			}
			int count=0;	
			// Counts consecutive rows from index 1 whose bottom is at or above V_scroll_top and
			// passes the count to DeleteSome with false; index 0 is never counted.
			for (var i=1; i <= Table.V_last_index; ++i) {							
				if(Table.items[i].V_bottom >= V_scroll_top){
					count++;
				}else{
					break;
				}
			}
			
			if(count!=0){
				Table.DeleteSome(count,false);
			}
			
			count=0;	
			// The same count from the last row backwards for rows whose top is at or below
			// V_scroll_bottom, passed with true; the loop stops before index 0.
			for (var i=Table.V_last_index; i > 0; --i) {							
				if(Table.items[i].V_top <= V_scroll_bottom){
					count++;
				}else{
					break;
				}
			}
			
			if(count!=0){
				Table.DeleteSome(count,true);
			}
			
			if(Only_way>=0){
				CheckNewPosts(1);
			}
			if(Only_way<=0){
				CheckNewPosts(-1);
			}
			// A pending-request flag is dropped 5 seconds after the last load, so an unanswered
			// request does not block loading forever.
			if(V_time_last_load<Time.time-5){
				Is_wait_request=false;
			}
		}
		// When V_spring_last has changed, the old newest row is loaded, the list is taller than
		// the clip region and that row's bottom is above 60 below the clip bottom, up to 10 rounds
		// follow ID_next links; reaching V_spring_last starts a goto to it, placed 20 above the
		// lower clip edge.
		if(Is_spring_to_new){
			if(V_spring_last_old!=0 && V_spring_last_old!=V_spring_last){
				int index=Table.FindById(V_spring_last_old);
				if(index>=0 && Table.V_last_index>0){
					if(	Table.items[0].V_top-Table.items[Table.V_last_index].V_bottom > transform.parent.GetComponent<UIPanel>().baseClipRegion.w && 
						Table.items[index].V_bottom > V_scroll_bottom_x-60){
						
						Debug.Log(Table.items[index].V_bottom+"   >   "+V_scroll_bottom_x);
							int num=10;
							int el_index=0;
							for(int i=0; i<A_elements.Length;i++){
								if(A_elements[i].ID==Table.items[index].ID){
									el_index=i;
								}
							}
							while(num>0){
								num--;
									
								if(el_index==0){
									Debug.Log(el_index);
								}else{
									for(int i=0; i<A_elements.Length;i++){
										if(	A_elements[el_index].ID_next==A_elements[i].ID)
																				{
											if(A_elements[el_index].ID_next==V_spring_last){
												num=-10;
											}else{
												el_index=i;
												Debug.Log(A_elements[el_index].ID+"   !=   "+V_spring_last);
												continue;
											}
										}
									}
								}
							}
							if(num==-10){
								V_goto_from=Table.items[0].ID;
								V_goto=V_spring_last;
								V_goto_to=V_spring_last;
								
								V_goto_pos=-transform.parent.GetComponent<UIPanel>().baseClipRegion.w/2+20;
								V_goto_way=1;
							}
					}
				}
			}
		}
		// Remembered for next frame's change check.
		V_spring_last_old=V_spring_last;
	}
	
	/// <summary>
	/// Binds the UITable_Galvaro on this object, finds the DragScrollView sibling, empties the ring
	/// without changing its length, destroys pooled rows and clears the table. All three callback
	/// lists are cleared too, so handlers must be added again after each call.
	/// </summary>
	public void Preparetion(){
		if(Table==null){
			if(GetComponent<UITable_Galvaro>()!=null){
				Table=GetComponent<UITable_Galvaro>();
			}else{
				Debug.LogError("Компонент таблицы, необходимый для работы данного компонента не найден.");
				NGUITools.AddMissingComponent<UITable_Galvaro>(gameObject);
			}
		}
		
		if(transform.parent.Find("DragScrollView")==null){
			Obj_DragScrollView=null;
		}else{
			Obj_DragScrollView=transform.parent.Find("DragScrollView").gameObject;
		}
		
		for(int i=0; i<A_elements.Length; i++){
			A_elements[i]=new Elements();
		}
		V_elements_current=0;	
		Is_wait_request=false;
		GotoSwitchOff();
		if(V_post_object_num>0){
			for(int i=0; i<V_post_object_num; i++){
				Destroy(Post_object[i]);
				Post_object[i]=null;
			}
		}
		V_post_object_num=0;
		Table.DeleteAll(true);
		
		Is_spring_to_new=false;
		V_spring_last=0;
		V_spring_last_old=0;
		onNull.Clear();
		onLoadRequest.Clear();
		onCreateNew.Clear();
	}	

	/// <summary>
	/// Records id with its links and returns its slot. A zero prev or next leaves a loaded table
	/// row's link unchanged, while the slot record takes the values as given. Slots holding prev or
	/// next get their link pointed back at id, in the table as well; e.g. storing 7 with prev 6 and
	/// next 8 sets 6's ID_next and 8's ID_prev to 7.
	/// </summary>
	public int SetFreeElement(int id, int prev, int next){
		V_new_elements_count++;
		for(int i=0; i<=Table.V_last_index; i++){
			if(Table.items[i].ID==id){
				if(prev!=0){
					Table.items[i].ID_prev=prev;
				}
				if(next!=0){
					Table.items[i].ID_next=next;
				}
				break;
			}
		}
	
		
		int el=-1;	
		
		
		for(int i=0; i<A_elements.Length; i++){
			if(A_elements[i]!=null){
				if(A_elements[i].ID==id){
					SetElements(i,id,prev,next);	
					el=i;
				}else if(A_elements[i].ID==prev){
					A_elements[i].ID_next=id;
					int _newTableIndex=Table.FindById(A_elements[i].ID);
					if(_newTableIndex>=0){
						Table.items[_newTableIndex].ID_next=id;
					}
				}else if(A_elements[i].ID==next){
					A_elements[i].ID_prev=id;
					int _newTableIndex=Table.FindById(A_elements[i].ID);
					if(_newTableIndex>=0){
						Table.items[_newTableIndex].ID_prev=id;
					}
				}
			}
		}
		
		
		if(el>=0){
			return el;
		}
		

		// New ids take the next slot round-robin. Outside goto mode that slot is overwritten at
		// once; in goto mode slots whose id lies in V_goto_from..V_goto_to are skipped so the
		// target range stays linked, and -1 comes back when every slot is in range.
		for (var i=0; i < A_elements.Length; ++i) {
			V_elements_current++;
			if(V_elements_current==A_elements.Length){
				V_elements_current=0;
			}
			if(!CheckGoto()){
				SetElements(V_elements_current,id,prev,next);
				if(next==0 && V_spring_last < id){					
					V_spring_last=id;
				}
				return V_elements_current;
			}				
			if(A_elements[V_elements_current].ID<V_goto_from || A_elements[V_elements_current].ID>V_goto_to){
				SetElements(V_elements_current,id,prev,next);
				if(next==0 && V_spring_last < id && Is_long_list()){
					V_spring_last=id;
				}
				return V_elements_current;
			}
					
		}
		
		Debug.LogError("Значение не установлено никуда?!");
		return -1;
	}


	/// <summary>
	/// Reuses an inactive pooled row (the last one found) or instantiates Obj_prefab under this
	/// transform and appends it to the pool.
	/// </summary>
	public void AddObject(int ind){
		Elements el=A_elements[ind];
		New_object=null;
		if(V_post_object_num>0){
			for(int i=0; i<V_post_object_num; i++){
				if(!Post_object[i].activeSelf){
					New_object=Post_object[i];
				}
			}
		}
		if(New_object==null){
			New_object=Instantiate(Obj_prefab) as GameObject;
			New_object.transform.parent=transform;
			New_object.transform.localScale=new Vector3(1,1,1);
			if(New_object.activeSelf){
				New_object.SetActive(false);
			}
			int num=V_post_object_num;
			Post_object[num]=New_object;
			New_object=Post_object[num];
			if(num==V_post_object_num){
				V_post_object_num++;
			}
		}
		
		if(Table.items[0]==null){
			Table.items[0]=new UITable_Galvaro.Obj();
			// The very first row is placed from panel height, widget height, clipOffset and 20;
			// e.g. height 800, widget 100 and clipOffset.y 0 give -400+50+20 = -330. Later rows
			// start at the origin.
			float y=(-transform.parent.GetComponent<UIPanel>().height*0.5f)+(New_object.GetComponent<UIWidget>().height/2)-transform.parent.GetComponent<UIPanel>().clipOffset.y+20;
			Debug.Log("V_y   "+y);
			New_object.transform.localPosition=new Vector3(0,y, 0);
		}else{
			New_object.transform.localPosition=new Vector3(0,0, 0);
		}
		if(New_object.activeSelf){
			New_object.SetActive(false);
		}
		
		// onCreateNew runs with index set before Table.Add; in creating mode the row is added only
		// while the first row's top is below V_scroll_top.
		if(!Is_creating_mode || Table.items[0]==null || Table.items[0].GObject==null || Table.items[0].V_top<V_scroll_top){
				index=ind;
				EventDelegate.Execute(onCreateNew);
			Table.Add(New_object,el.ID,el.ID_prev,el.ID_next,false,true);
			
		}
	}
	
	
	/// <summary>
	/// Goto mode is on while a target is set and the range bounds differ; GotoSwitchOff sets all of
	/// them to -1.
	/// </summary>
	public bool CheckGoto(){
		return V_goto>=0 && V_goto_from!=V_goto_to;
	}
	/// <summary>
	/// Walks prev_num ID_prev links and post_num ID_next links from id, leaving the farthest ids
	/// reached in prev_goto_check and post_goto_check. Walks stop at a link of 0 or less, or
	/// forward past V_id_last. A missing record returns false and, if no request is pending, fires
	/// onLoadRequest from that id: way -1, or 1 on the forward walk.
	/// </summary>
	public bool CheckCanGoto(int id, int prev_num, int post_num){
		prev_goto_check=-1;
		post_goto_check=-1;
		for(int i2=0;i2<1;i2++){
			int prev=-5;
			int post=-5;
			int curr=id;
			
			foreach(Elements el in A_elements){
				if(el.ID==curr){
					prev=el.ID_prev;
					post=el.ID_next;
					break;
				}
			}
			
			if(prev==-5 || post==-5){
				if(!Is_wait_request){
					Is_wait_request=true;
					load_from=curr;
					load_way=-1;
					EventDelegate.Execute(onLoadRequest);	
				}
				Debug.Log("Поиск текущего элемента выдал отрицательный результат "+curr);
				return false;
			}
			post_goto_check=curr;
			prev_goto_check=curr;
			while(prev_num>0){
				if(prev<=0){
					prev=prev_goto_check;
					break;
				}	
				prev_num--;
				curr=prev;
				prev=-5;
				
				foreach(Elements el in A_elements){
					if(el.ID==curr){
						prev_goto_check=curr;
						prev=el.ID_prev;
						break;
					}
				}
				
				if(prev==-5){
					if(!Is_wait_request){
						Is_wait_request=true;
						load_from=curr;
						load_way=-1;
						EventDelegate.Execute(onLoadRequest);	
					}
					Debug.Log("Поиск предыдущих элементов выдал отрицательный результат "+curr);
					return false;
				}
			}
			while(post_num>0){
				if(post>V_id_last || post<=0){
					post=post_goto_check;
					break;
				}	
				post_num--;
				curr=post;
				post=-5;
				
				foreach(Elements el in A_elements){
					if(el.ID==curr){
						post_goto_check=curr;
						post=el.ID_next;
						break;
					}
				}
				
				if(post==-5){
					if(!Is_wait_request){
						Is_wait_request=true;
						load_from=curr;
						Debug.Log("Ищем нижний элемент: "+curr+" А последний элемент: "+V_id_last);
						load_way=1;
						EventDelegate.Execute(onLoadRequest);	
					}
					Debug.Log("Поиск последующих элементов выдал отрицательный результат "+curr);
					return false;
				}
			}
		}
		return true;
	}


	/// <summary>
	/// Moves the panel toward V_goto first in goto mode, then adds up to 30 rows at the chosen edge
	/// while that edge is inside the kept band, requesting loads where links or records are
	/// missing.
	/// </summary>
	void CheckNewPosts(int way){
		if(CheckGoto()){
			// Target not loaded: full speed toward it, +999 when the first id is smaller, else
			// -999; scrolling forward eases to 80% of the previous speed while the last row's
			// bottom is above V_scroll_bottom plus the margin.
			int _index=Table.FindById(V_goto);
			if(_index==-1){
				float V_cur=V_speed;
				if(Table.items[0].ID<V_goto){
					V_speed=999;
				}else{
					V_speed=-999;
				}
				if(V_speed>0 && Table.items[Table.V_last_index].V_bottom>V_scroll_bottom+V_overload_posts_pos){
					V_speed=V_cur*0.8f;
				}
			}else{
				// Target loaded: the table returns a speed; within 10 the goto ends, and rows
				// after or before the target are dropped from the first point where the links no
				// longer match.
				float speed=Table.TargetPosDiv(_index,V_goto_pos,V_goto_way);
				
				if(Mathf.Abs(speed)<=10){
					int index2=Table.FindById(V_goto);
					if(index2!=-1){
						for (var i=index2+1; i <= Table.V_last_index; ++i) {							
							if(Table.items[i].ID != Table.items[i-1].ID_next){
								Table.DeleteSome(Table.V_last_index-i+1,true);
								break;
							}
						}
						
						for (var i=index2-1; i >= 0; --i) {							
							if(Table.items[i].ID != Table.items[i+1].ID_prev){
								Table.DeleteSome(i+1,false);
								break;
							}
						}
					}
					V_speed=0;
					GotoSwitchOff();
				}else{
					V_speed=speed;
				}
			}
			// Scrolling up stops once id 1 is first and its top is inside the clip area; a list no
			// taller than the view never scrolls in goto mode.
			if(Table.items[0].ID==1 && Table.items[0].V_top<=V_scroll_top_x && V_speed<0){
				V_speed=0;
				GotoSwitchOff();
			}
			if(!Is_long_list()){
				V_speed=0;
				GotoSwitchOff();
			}
			// Speed is clamped to ±500 and applied at 2.5 times per second; e.g. 500 at 0.02 s per
			// frame moves the panel 25. SpringPanel is disabled so it doesn't also move the panel,
			// and clipOffset is set opposite the position plus PanelOffsetY.
			if(V_speed!=0){
				if(V_speed>500){
					V_speed=500;
				}else if(V_speed<-500){
					V_speed=-500;
				}
				float NewY=transform.parent.localPosition.y+V_speed*Time.deltaTime*2.5f;
				if(transform.parent.GetComponent<SpringPanel>()!=null){
					transform.parent.GetComponent<SpringPanel>().enabled=false;
				}
				transform.parent.localPosition=new Vector3(0,NewY,0);
				transform.parent.GetComponent<UIPanel>().clipOffset=new Vector2(0,-NewY+PanelOffsetY);
			}
		}
		
		
		for(int i=0; i<30;i++){
			if(Table.V_last_index<0){
				break;
			}
			bool check=false;
			
			// The top edge needs a row when its top plus padding is below V_scroll_top, unless the
			// first id is 1; the bottom edge when the last bottom minus padding is above
			// V_scroll_bottom.
			if(way==-1){
				if(Table.items[0].ID==1){
					check=false;
				}else{
					check=(Table.items[0].V_top+Table.V_padding<V_scroll_top);
				}
			}else{
				check=(Table.items[Table.V_last_index].V_bottom-Table.V_padding>V_scroll_bottom);
			}
			
			if(!check){
				break;
			}
			int new_id=0;
			if(way==-1){
				new_id=Table.items[0].ID_prev;
			}else{
				new_id=Table.items[Table.V_last_index].ID_next;
			}
			// No link: at most every 3 seconds, request from the edge row's inner neighbour, or
			// when that is 0, one id inward from the edge row (last id 50 with way 1 gives 49).
			// Outside goto mode the loop ends here.
			if(new_id<=0){
				if(Time.time-V_time_last_load>3){
					if(way==1){
						load_from=Table.items[Table.V_last_index].ID_prev;	
					}else{
						load_from=Table.items[0].ID_next;	
					}
				
					if(load_from==0){
						if(way==1){
							load_from=Table.items[Table.V_last_index].ID;
						}else{
							load_from=Table.items[0].ID;
						}
						load_from-=way;
					}
					load_way=way;
					EventDelegate.Execute(onLoadRequest);
					GameCore.Tools.Log.Write("Ищем нижний элемент: "+load_from+" А последний элемент: "+V_id_last);
					Is_wait_request=true;
					V_time_last_load=Time.time;
				}
				
				if(!CheckGoto()){
					break;
				}				
			}else{
				// In goto mode the neighbour is clamped to the goto range: forward not below
				// V_goto_from, backward not above V_goto_to.
				if(CheckGoto()){
					if(way==1){
						if(new_id==0 || new_id<V_goto_from){
							new_id=V_goto_from;
						}
					}
					if(way==-1){
						if(new_id==0 || new_id>V_goto_to){
							new_id=V_goto_to;
						}
					}
				}
			}
			// Once the neighbour's row is added and no request is pending, up to
			// V_preloading_check more links are followed; the first link without a record sends a
			// request, at most every 5 seconds, from curr_id, the opposite link of the last record
			// found.
			bool b=false;
			if(new_id!=0){
				for (int a=0; a<A_elements.Length; a++) {
					if(A_elements[a]!=null && A_elements[a].ID==new_id){						
						AddObject(a);
						b=true;
						if(Is_wait_request){
							break;
						}
						int near_id=0;
						int curr_id=0;
						if(way==-1){
							near_id=A_elements[a].ID_prev;
							curr_id=A_elements[a].ID_next;
						}else{
							near_id=A_elements[a].ID_next;
							curr_id=A_elements[a].ID_prev;
						}
						for(int i2=0; i2<V_preloading_check; i2++){
							if(near_id<=0){
								break;
							}
							bool f=false;
							for(int i3=0; i3<A_elements.Length; i3++){						
								if(A_elements[i3]!=null && A_elements[i3].ID==near_id){
									if(way==-1){
										near_id=A_elements[i3].ID_prev;
										curr_id=A_elements[i3].ID_next;
									}else{
										near_id=A_elements[i3].ID_next;
										curr_id=A_elements[i3].ID_prev;
									}
									f=true;
									break;
								}
							}
							if(!f){							
								if(!Is_wait_request
									&& Time.time-V_time_last_load>=5){
									
									Is_wait_request=true;
									V_time_last_load=Time.time;
									load_from=curr_id;
									load_way=way;
									EventDelegate.Execute(onLoadRequest);		
									Debug.Log("> Отправлен запрос на подзагрузку новых элементов "+way+" так как не найден элемент: "+near_id);
								}
								break;
							}
						}
						break;
					}
				}
			}
			
			
			// No record for the neighbour: unless a request is pending, ask again after 1 second,
			// but wait the full 5 seconds when the wanted id is beyond V_id_last.
			if(!b){
				if(Is_wait_request){
					break;
				}
				if(Time.time-V_time_last_load>=1){
					if(Time.time-V_time_last_load<5 && new_id>V_id_last){
					}else{
						Is_wait_request=true;
						V_time_last_load=Time.time;
						if(way==-1){
							load_from=Table.items[0].ID_next;	
						}else{
							load_from=Table.items[Table.V_last_index].ID_prev;	
						}
						load_way=way;
						EventDelegate.Execute(onLoadRequest);	
						Debug.Log("Ищем нижний элемент: YYY А последний элемент: "+V_id_last);
					}
				}
			}
			
			
		}
		
	}
	
	
	/// <summary>
	/// True when the loaded rows span more than the panel's view height.
	/// </summary>
	bool Is_long_list(){
		return Table.items[0].V_top-Table.items[Table.V_last_index].V_bottom > transform.parent.GetComponent<UIPanel>().GetViewSize().y;
	}
	
	void GotoSwitchOff(){
		V_goto=-1;
		V_goto_from=-1;
		V_goto_to=-1;
		V_goto_way=0;
	}

	/// <summary>
	/// Moves the panel so the row at index is centred just inside the bottom edge (rep -1, half
	/// height plus 5 above it), just inside the top (rep 1) or at 0 (rep 0); other values do
	/// nothing. Overscroll is then pulled back so the outer rows sit 25 inside the clip edges.
	/// </summary>
	public void Reposition(int rep, int index){
		
		if(Table.V_last_index<0){
			return;
		}
		
		float _top_bot=0;
		if(rep==-1){
			_top_bot=V_scroll_bottom_x+Table.items[index].V_half_height+5;
		}else if(rep==1){
			_top_bot=V_scroll_top_x-Table.items[index].V_half_height-5;
		}else if(rep==0){
			_top_bot=0;
		}else{
			return;
		}
		
		float old=Table.items[index].V_center;
		
		transform.parent.localPosition=new Vector3(0, transform.parent.localPosition.y+_top_bot-old, 0);

		// clipOffset is updated before the edge checks so V_scroll_bottom_x and V_scroll_top_x
		// read the new position.
		transform.parent.GetComponent<UIPanel>().clipOffset=new Vector2(0,-transform.parent.localPosition.y+PanelOffsetY);
		
		if(Table.items[Table.V_last_index].V_bottom-25 > V_scroll_bottom_x){
			transform.parent.localPosition=new Vector3(0, transform.parent.localPosition.y+V_scroll_bottom_x-Table.items[Table.V_last_index].V_bottom+25, 0);
			transform.parent.GetComponent<UIPanel>().clipOffset=new Vector2(0,-transform.parent.localPosition.y+PanelOffsetY);	
		}
				
		if(Table.items[0].V_top+25 < V_scroll_top_x){
			transform.parent.localPosition=new Vector3(0, transform.parent.localPosition.y+V_scroll_top_x-Table.items[0].V_top-25, 0);
			transform.parent.GetComponent<UIPanel>().clipOffset=new Vector2(0,-transform.parent.localPosition.y+PanelOffsetY);
		}
		
	}
	
}

/*
 * Centers the child widgets around this object's origin. It builds one bounding box from each
 * child's pivot, width and height, then moves every widget child so the box's midpoint sits at
 * zero. This runs on enable, on UpdatePos, and in Update for the next three frames after either.
 */
using UnityEngine;

public class RIU_widget_positioner : MonoBehaviour {

	/// <summary>
	/// Number of frames left in which Update recenters the widgets.
	/// </summary>
	int Update_times = 3;

	// Use this for initialization
	private void Start () {
	}

	private void UpdatePosition() {
		if(transform.childCount <= 0) return;
		float MinX=0, MaxX=0, MinY=0, MaxY=0;
		// The first widget sets the starting bounds, so the zero defaults do not widen the box.
		bool first = true;
		foreach(Transform child in transform){
			if(child.GetComponent<UIWidget>()!= null){
				UIWidget w = child.GetComponent<UIWidget>();
				float left = child.localPosition.x;
				// Turns the pivot into a left edge: a centered width of 100 at x=50 gives a left
				// of 0 and a right of 100.
				if(w.pivot == UIWidget.Pivot.Bottom || w.pivot == UIWidget.Pivot.Center || w.pivot == UIWidget.Pivot.Top){
					left -= w.width/2f;
				}
				if(w.pivot == UIWidget.Pivot.BottomRight  || w.pivot == UIWidget.Pivot.Right  || w.pivot == UIWidget.Pivot.TopRight ){
					left -= w.width;
				}
				if( first || left < MinX)  MinX = left;
				float right = left +  w.width;
				if( first || right > MaxX)  MaxX = right;
				float down = child.localPosition.y;
				if(w.pivot == UIWidget.Pivot.TopLeft || w.pivot == UIWidget.Pivot.Top || w.pivot == UIWidget.Pivot.TopRight){
					down -= w.height;
				}	
				if( w.pivot == UIWidget.Pivot.Left || w.pivot == UIWidget.Pivot.Center || w.pivot == UIWidget.Pivot.Right){
					down -= w.height/2f;
				}	
				if( first || down < MinY)  MinY = down;
				float up = down+ w.height;
				if( first || up > MaxY)  MaxY = up;
				first= false;
			}
		}
		foreach(Transform child in transform){
			if(child.GetComponent<UIWidget>()!= null){
				UIWidget w = child.GetComponent<UIWidget>();
				// With MinX 0 and MaxX 100, each child moves left by 50. Z stays the same.
				Vector3 v = new Vector3(child.transform.localPosition.x - (MaxX+MinX)/2,child.transform.localPosition.y - (MaxY+MinY)/2,child.transform.localPosition.z);
				child.transform.localPosition = v;
				w.Update();
			}
		}
	}
	public void UpdatePos(){
		Update_times = 3;
		UpdatePosition();
	}
	// Update is called once per frame
	private void Update () {
		if(Update_times > 0){
			Update_times--;
			UpdatePosition();
		}
	}
	private void OnEnable() {
		Update_times = 3;
		UpdatePosition();
	}
}

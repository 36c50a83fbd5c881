/*
 * Stacks a transform's active children downward in name order, placing each one below the previous
 * widget's height plus divPos, then sets this widget's height to the total used. A child listed in
 * listMinimalPosTransforms is pushed down to the matching value in listMinimalPosValues when that
 * value is lower than its turn.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class FENNOVO_VerticalSortingTool : MonoBehaviour {
	public List<Transform> listIgnoreChilds = new List<Transform>();
	
	public float divPos = 5f;
	
	
	public List<Transform> listMinimalPosTransforms = new List<Transform>();
	public List<float> listMinimalPosValues = new List<float>();
	
	public void SortItems () {
		float curPos = 0f;
		
		var list = new List<Transform>();
		
		foreach (var tr in transform) {
			var t = (Transform)tr;
			if (listIgnoreChilds.Contains(t)) { continue; }
			if (!t.gameObject.activeSelf) { continue; }
			list.Add(t);
		}
		
		list = list.OrderBy(x => x.gameObject.name).ToList<Transform>();
		foreach (var t in list) {
			if (listMinimalPosTransforms.Contains(t)) {
				float val = listMinimalPosValues[listMinimalPosTransforms.IndexOf(t)];
				
				if (val < curPos) {
					curPos = val;
				}
			}
			
			// Only y changes. Children 100 and 50 high with divPos 5 land at 0 and -105, ending
			// curPos at -160 and the height at 160.
			t.localPosition += Vector3.up * (-t.localPosition.y + curPos);
			
			curPos -= t.GetComponent<UIWidget>().height + divPos;
			
			if (t.GetComponent<UILabel>() != null) {
				var lbl = t.GetComponent<UILabel>();
				// Resizing labels with row spacing give spacingY back, which moves the next child
				// up by that amount.
				if ((lbl.overflowMethod == UILabel.Overflow.ResizeHeight) && (lbl.spacingY != 0)) {
					curPos += lbl.spacingY;
				}
			}
		}
		
		GetComponent<UIWidget>().height = (int)(-curPos);
		
		Debug.Log(GetComponent<UIWidget>().height.ToString());
	}
}

/*
 * Fades a widget in at one end of a scrolling table while more items could exist beyond that end
 * and this element is near the visible area; otherwise it hides the widget. is_top selects either
 * the first loaded item with UIUnlimitedList_Galvaro.V_id_first or the item at V_last_index with
 * V_id_last. WidgDisable zeroes the alpha and deactivates the widget, and it runs on both enable
 * and disable so each showing starts fully transparent.
 */
using UnityEngine;

public class FENNOVO_loading_element : MonoBehaviour {
	public UITable_Galvaro Table;
	
	public UIPanel Panel;
	
	public GameObject Widg;
	
	public bool is_top = true;
	
	void Start () {
		
	}
	
	private void WidgDisable () {
		(Widg.GetComponent<UIWidget>()).alpha = 0;
		GameCore.Data.GeneralPrefs.SetObjActive(Widg, false);
	}
	
	private void OnDisable () {
		WidgDisable();
	}
	
	private void OnEnable () {
		WidgDisable();
	}
	
	void Update () {
		// Nothing changes until the table has items and a valid last index.
		if (Table.items == null) {
			return;
		}
		
		if (Table.items[0] == null) {
			return;
		}
		
		if (Table.V_last_index < 0) {
			return;
		}
		
		if (is_top) {
			
			// The widget is hidden when the first loaded item has the list's first ID or an ID of
			// 1 or less, or when the list is inactive.
			if ((Table.items[0].ID == Table.GetComponent<UIUnlimitedList_Galvaro>().V_id_first || Table.items[0].ID <= 1) || !Table.GetComponent<UIUnlimitedList_Galvaro>().Is_active) {
				WidgDisable();
			}
			else {
				// The widget shows only within 200 units of the clipped view: with a view 800
				// high, y minus clipOffset.y must lie between -600 and 600. Alpha then rises by 1
				// per second, up to 1.
				if (transform.localPosition.y - Panel.clipOffset.y < Panel.GetViewSize().y / 2f + 200) {
					if (transform.localPosition.y - Panel.clipOffset.y > -Panel.GetViewSize().y / 2f - 200) {
						GameCore.Data.GeneralPrefs.SetObjActive(Widg, true);
						(Widg.GetComponent<UIWidget>()).alpha += 1 * Time.deltaTime;
						
						if ((Widg.GetComponent<UIWidget>()).alpha > 1) {
							(Widg.GetComponent<UIWidget>()).alpha = 1;
						}
					}
					else {
						WidgDisable();
					}
				}
				else {
					WidgDisable();
				}
			}
		}
		else {
			if ((Table.items[Table.V_last_index].ID == Table.GetComponent<UIUnlimitedList_Galvaro>().V_id_last || !Table.GetComponent<UIUnlimitedList_Galvaro>().Is_active)) {
				WidgDisable();
			}
			else {
				if (transform.localPosition.y - Panel.clipOffset.y < Panel.GetViewSize().y / 2f + 200) {
					if (transform.localPosition.y - Panel.clipOffset.y > -Panel.GetViewSize().y / 2f - 200) {
						GameCore.Data.GeneralPrefs.SetObjActive(Widg, true);
						(Widg.GetComponent<UIWidget>()).alpha += 1 * Time.deltaTime;
						if ((Widg.GetComponent<UIWidget>()).alpha > 1) {
							(Widg.GetComponent<UIWidget>()).alpha = 1;
						}
					}
					else {
						WidgDisable();
					}
				}
				else {
					WidgDisable();
				}
			}
		}
	}
}

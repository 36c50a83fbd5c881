/*
 * Keeps a vertical list of NGUI widgets in a fixed array of slots, sorted by ID and stacked top to
 * bottom with V_padding between neighbours. Add fills the first free slot and calls Reposition to
 * compact and sort the array. It then optionally places the new item and calls LocalReposition to
 * restack the whole list. Update runs each frame: it shrinks and fades soft-deleted items, then
 * hands them to SoftDeleting and DeleteSome for removal, and restacks the list. V_last_index is
 * the shared bound: the last occupied slot, or -1 when the list is empty, and the per-item loops
 * stop there.
 */
using UnityEngine;
using System;

public class UITable_Galvaro : MonoBehaviour
{
	//Rules//
	public bool Vers2;

	public bool Do_local_reposition;
	public bool Do_reset_position_to_top;
	public Direction Dir = Direction.Up;

	//////////////////
	public float V_add_speed = 0.2f;
	public float V_padding;

	private float V_padding_half { get { return V_padding / 2; } }
	private const int V_max_index = 150;
	/// <summary>
	/// Slots may be null until Add or DeleteAll fills them with empty Obj instances; after
	/// Reposition the occupied slots are exactly 0..V_last_index.
	/// </summary>
	public Obj[] items = new Obj[V_max_index];
	public int V_last_index = -1;
	/// <summary>
	/// Kept out of serialization; DeleteSome does nothing while Vers2 is set and this is false.
	/// </summary>
	[NonSerialized]
	public bool isReady;

	/// <summary>
	/// Passes id as both the previous and the next id.
	/// </summary>
	public void Add(GameObject new_item, int id, bool Is_first, bool SmartImidiatly)
	{
		Add(new_item, id, id, id, Is_first, SmartImidiatly);
	}

	public void Add(GameObject new_item, int id, int id_prev, int id_next, bool Is_first, bool SmartImidiatly)
	{
		// An id of 0 is reported but is still added.
		if (id == 0)
		{
			Debug.LogError("Попытка загрузить нулевой элемент");
		}
		// Besides finding duplicates, this pass replaces null slots so the later loops can read
		// their fields. A duplicate means the same ID and the same Is_first, so one id can appear
		// twice with different Is_first values.
		for (int i = 0; i < items.Length; i++)
		{
			if (items[i] == null)
			{
				items[i] = new Obj();
			}
			if (items[i].ID == id && items[i].Is_first == Is_first)
			{
				Debug.LogError("Объект не был добавлен в интерактивный список, так как такой объект уже был добавлен ранее: " + id);
				return;
			}
		}
		int i3;
		for (i3 = 0; i3 < items.Length; i3++)
		{
			if (items[i3].GObject == null)
			{
				break;
			}
		}
		// If all 150 slots hold objects, i3 equals Length and the else branch reports it.
		if (i3 < items.Length)
		{
			if (!new_item.activeSelf)
			{
				new_item.SetActive(true);
			}
			items[i3] = new Obj();
			items[i3].GObject = new_item;
			items[i3].GWidget = new_item.GetComponent<UIWidget>();
			// A child named DragIt, when present, is the widget that is measured and positioned;
			// otherwise the item itself is used.
			if (items[i3].GObject.transform.Find("DragIt") != null)
			{
				items[i3].DragObject = items[i3].GObject.transform.Find("DragIt").gameObject;
			}else{
				items[i3].DragObject = new_item;
			}
			items[i3].ID = id;
			items[i3].ID_next = id_next;
			items[i3].ID_prev = id_prev;
			items[i3].Is_first = Is_first;
			items[i3].V_height = (items[i3].DragObject.GetComponent<UIWidget>()).height;

			// Reposition compacts and sorts, so the new item may have moved and is searched for
			// again.
			Reposition();

			int index;
			for (index = 0; index < items.Length; index++)
			{
				if (items[index].ID == id && items[index].Is_first == Is_first)
				{
					break;
				}
			}
			if (index >= items.Length)
			{
				Debug.LogError("Выход за пределы массива после сортировки");
				return;
			}
			// Zero means the new item is the only one in the list.
			if (V_last_index == 0)
			{
				if (Vers2) {
					(items [index].GObject.transform).localPosition = new Vector3 (0, 0, 0); 
				} else {
					(items [index].GObject.transform).localPosition = new Vector3 (0, (items [index].GObject.transform).localPosition.y, 0);
				}
				if (!SmartImidiatly)
				{
					Debug.Log("============================= 0000000000000000000000 1");
					items[index].GObject.transform.localScale = new Vector3(0, 0, 1);
					items[index].GObject.GetComponent<UIWidget>().alpha = 0;
					items[index].Is_creating = true;
				}

			}else{
				if (SmartImidiatly)
				{
					// The first item goes above items[1], so its centre is items[1].V_top +
					// padding + half height. For example, a top of 100, padding 10 and height 40
					// give 130. When DragIt is a child, its own y is subtracted, because
					// LocalPosition_Y adds it back.
					if (index == 0)
					{
						if (Vers2) {
						} else {
							if (items [index].DragObject == items [index].GObject) {
								(items [index].GObject.transform).localPosition = new Vector3 (0, (items [1].V_top + V_padding + items [index].V_half_height), 0);
							} else {
								(items [index].GObject.transform).localPosition = new Vector3 (0, (items [1].V_top + V_padding + items [index].V_half_height -items [index].DragObject.transform.localPosition.y), 0);
							}
						}
					}
					else if (index == V_last_index)
					{
						if (Vers2) {
						} else {
							// The last item is placed the same way, below its predecessor's
							// bottom.
							if (items [index].DragObject == items [index].GObject) {
								(items [index].GObject.transform).localPosition = new Vector3 (0, (items [V_last_index - 1].V_bottom - V_padding - items [index].V_half_height), 0);
							} else {
								(items [index].GObject.transform).localPosition = new Vector3 (0, (items [V_last_index - 1].V_bottom - V_padding - items [index].V_half_height - items [index].DragObject.transform.localPosition.y), 0);
							}
						}
					}
					else
					{
						// A middle item is centred so that its bottom lines up with the next
						// item's bottom, and it starts at zero scale and zero alpha.
						float V_posit_y_center = items[index + 1].GObject.transform.localPosition.y - items[index + 1].V_half_height + items[index].V_half_height;
						Debug.Log("============================= 0000000000000000000000 2");
						items[index].GObject.transform.localPosition = new Vector3(0, V_posit_y_center, 0);

						items[index].GObject.transform.localScale = new Vector3(0, 0, 1);
						items[index].GObject.GetComponent<UIWidget>().alpha = 0;
						items[index].Is_creating = true;
					}
				}
			}
			if (Do_local_reposition)
			{
				LocalReposition();
			}
		}
		else
		{
			Debug.LogError("Выход за пределы массива");
		}
	}

	/// <summary>
	/// Shifts occupied slots forward, keeping their order, and counts them into V_last_index; then
	/// it bubble-sorts by ascending ID. Example: [A, empty, B] becomes [A, B, empty]. This reads
	/// GObject on every slot, so no slot may be null.
	/// </summary>
	public void Reposition()
	{
		V_last_index = -1;
		int emptyCount = 0;
		Obj swap = null;
		for (int i = 0; i < items.Length; i++)
		{
			if (items[i].GObject != null)
			{
				V_last_index++;
				if (emptyCount > 0)
				{
					items[i - emptyCount] = items[i];
					items[i] = new Obj();
				}
			}
			else
			{
				emptyCount++;
			}
		}
		// With zero or one item there is nothing to sort. Only a strict > swaps, so equal IDs keep
		// their order, and a pass with no swaps ends the sort.
		if (V_last_index > 0)
		{
			//BubbleSort:
			for (int l = 0; l <= V_last_index; l++)
			{
				bool sorted = true;
				for (int k = 0; k <= V_last_index - 1; k++)
				{
					if (items[k].ID > items[k+1].ID)
					{
						swap = items[k];
						items[k] = items[k + 1];
						items[k + 1] = swap;
						swap = null;
						sorted = false;
					}
				}
				if (sorted)
				{
					break;
				}
			}
		}
	}

	public void LocalReposition()
	{
		LocalReposition(0f);
	}

	/// <summary>
	/// items[0] stays where it is, and each later item is centred V_padding below the previous
	/// bottom. Example: a previous bottom of -50, padding 10 and height 40 give a centre of -80.
	/// Because each bottom already includes the shift, item n moves by n times V_addition_y.
	/// Heights are re-read from the widget except during a soft delete, where Update drives them.
	/// </summary>
	public void LocalReposition(float V_addition_y)
	{
		if (V_last_index < 0)
		{
			return;
		}
		for (int i = 0; i <= V_last_index; i++)
		{
			if (null != items[i].DragObject && !items[i].SD_init)
			{
				items[i].V_height = (items[i].DragObject.GetComponent<UIWidget>()).height;
			}
			if (i > 0)
			{
				UITable_Galvaro.Obj previous = items[i - 1];
				UITable_Galvaro.Obj current = items[i];
				if (items[i].DragObject == items[i].GObject) {
					current.GObject.transform.localPosition = Vector3.up * (previous.V_bottom - V_padding - current.V_half_height + V_addition_y);
				
				}else{
					current.GObject.transform.localPosition = Vector3.up * (previous.V_bottom - V_padding - current.V_half_height - current.DragObject.transform.localPosition.y + V_addition_y);
				}
			}
		}
	}

	/// <summary>
	/// Returns the first slot with this ID, whatever its Is_first value, or -1.
	/// </summary>
	public int FindById(int find_id)
	{
		for (int i = 0; i <= V_last_index; i++)
		{
			if (items[i].ID == find_id)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Deactivates every occupied item and resets all 150 slots. With Is_destroy it also destroys
	/// every child of this transform, listed or not.
	/// </summary>
	public void DeleteAll(bool Is_destroy)
	{
		Debug.Log("============================ DeleteAll");
		for (int i = 0; i < items.Length; i++)
		{
			if (items[i] == null)
			{
				items[i] = new Obj();
				continue;
			}
			if (items[i].GObject != null)
			{
				items[i].Deact();
			}
			items[i] = new Obj();
		}
		if (Is_destroy)
		{
			foreach (Transform item in base.transform)
			{
				UnityEngine.Object.Destroy(item.gameObject);
			}
		}
		V_last_index = -1;
	}

	/// <summary>
	/// Removes num items from the start or the end. Example: with 5 items and num 2 from the start,
	/// slots 0 and 1 are deactivated, slots 0..2 take items 2..4, slots 4 and 3 are cleared, and
	/// V_last_index becomes 2.
	/// </summary>
	public void DeleteSome(int num, bool Is_in_the_end)
	{
		if (Vers2 && !isReady)
		{
			return;
		}
		if (!Is_in_the_end)
		{
			for (int i = 0; i <= V_last_index; i++)
			{
				if (i < num)
				{
					items[i].Deact();
				}
				if (i + num <= V_last_index)
				{
					items[i] = items[i + num];
				}
			}
		}
		for (int num2 = V_last_index; num2 >= 0 && num2 > V_last_index - num; num2--)
		{
			if (Is_in_the_end)
			{
				items[num2].Deact();
			}
			items[num2] = new Obj();
		}
		V_last_index -= num;
		// Resets the scroll view when the remaining list is shorter than the panel's clip height
		// (w).
		if (Do_reset_position_to_top)
		{
			UIScrollView component = base.transform.parent.GetComponent<UIScrollView>();
			if (component != null && V_last_index >= 0 && base.transform.parent.GetComponent<UIPanel>().baseClipRegion.w > items[0].V_top - items[V_last_index].V_bottom)
			{
				component.ResetPosition();
				Debug.Log("======================================= RESET POSITION!!!");
			}
		}
	}

	/// <summary>
	/// The focus point in table space is -parent.y + V_focus_y; for example, a parent y of -200 and
	/// a focus of 30 give 230. Returns the ID of the first item whose span, widened by padding on
	/// each side, contains that point, or -1.
	/// </summary>
	public int ReturnTarget(float V_focus_y)
	{
		int result = -1;
		for (int i = 0; i <= V_last_index; i++)
		{
			if (items[i].V_top + V_padding >= (-(base.transform.parent).localPosition.y) + V_focus_y)
			{
				if (items[i].V_bottom - V_padding <= (-(base.transform.parent).localPosition.y) + V_focus_y)
				{
					result = items[i].ID;
					return result;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// way 0 measures to the item's centre, -1 to its top and 1 to its bottom; any other value
	/// returns 0. The two parent y terms cancel, leaving focus + clipOffset.y - edge.
	/// </summary>
	public float TargetPosDiv(int index, float V_focus_y, int way)
	{
		if (way == 0)
		{
			return -base.transform.parent.localPosition.y + V_focus_y - items[index].V_center + base.transform.parent.GetComponent<UIPanel>().clipOffset.y + base.transform.parent.localPosition.y;
		}
		if (way == -1)
		{
			return -base.transform.parent.localPosition.y + V_focus_y - items[index].V_top + base.transform.parent.GetComponent<UIPanel>().clipOffset.y + base.transform.parent.localPosition.y;
		}
		if (way == 1)
		{
			return -base.transform.parent.localPosition.y + V_focus_y - items[index].V_bottom + base.transform.parent.GetComponent<UIPanel>().clipOffset.y + base.transform.parent.localPosition.y;
		}
		return 0f;
	}

	/// <summary>
	/// Before its start time a soft-deleted item keeps SD_height. Over SD_time, num falls from 1 to
	/// 0, alpha follows num, and the height moves towards -2*padding, so the gap closes. Example:
	/// SD_height 40, padding 10 and num 0.5 give 10. The first item also gives up its own height,
	/// since nothing above absorbs it.
	/// </summary>
	private void Update()
	{
		bool flag = false;
		float time = Time.time;
		if (V_last_index >= 0)
		{
			for (int i = 0; i <= V_last_index; i++)
			{
				if (items[i].SD_init)
				{
					if (time <= items[i].SD_time_start)
					{
						items[i].V_height = items[i].SD_height;
					}
					else if (time <= items[i].SD_time_start + items[i].SD_time && items[i].GObject != null)
					{
						float num = (items[i].SD_time_start + items[i].SD_time - time) / items[i].SD_time;
						if (i != 0)
						{
							items[i].V_height = items[i].SD_height * num - 2f * V_padding * (1f - num);
						}
						else
						{
							items[i].V_height = items[i].SD_height * num - (2f * V_padding + items[i].SD_height) * (1f - num);
						}
						if (null != items[i].GObject.GetComponent<UIWidget>())
						{
							items[i].GObject.GetComponent<UIWidget>().alpha = num;
						}
					}
					else
					{
						SoftDeleting(i);
					}
					flag = true;
				}
			}
		}
		if (flag)
		{
			LocalReposition();
		}
		// The list is restacked every frame, and one extra time when a soft delete is active.
		LocalReposition();
	}

	/// <summary>
	/// Rotates the item into the last slot and keeps the others in order, so DeleteSome(1, true)
	/// deactivates and clears exactly that item.
	/// </summary>
	private void SoftDeleting(int index)
	{
		UITable_Galvaro.Obj obj = items[index];
		for (int i = index; i < V_last_index; i++)
		{
			items[i] = items[i + 1];
		}
		items[V_last_index] = obj;
		DeleteSome(1, true);
	}

	/// <summary>
	/// Matches items by object reference, and soft-deletes each match.
	/// </summary>
	public void Init_SoftDelete(GameObject Obj, float V_delay_time, float V_time)
	{
		for (int i = 0; i <= V_last_index; i++)
		{
			if (items[i].GObject == Obj)
			{
				Init_SoftDelete(i, V_delay_time, V_time);
			}
		}
	}

	/// <summary>
	/// Records the current height and a delayed start time for Update. It disables BoxColliders and
	/// lowers UIWidget depth by 10 on descendants up to four levels down, but not on the item's
	/// root.
	/// </summary>
	public void Init_SoftDelete(int index, float V_delay_time, float V_time)
	{
		items[index].SD_init = true;
		items[index].SD_height = items[index].V_height;
		items[index].SD_time_start = Time.time + V_delay_time;
		items[index].SD_time = V_time;
		foreach (Transform item in items[index].GObject.transform)
		{
			if (item.GetComponent<BoxCollider>() != null)
			{
				item.GetComponent<BoxCollider>().enabled = false;
			}
			if (item.GetComponent<UIWidget>() != null)
			{
				item.GetComponent<UIWidget>().depth -= 10;
			}
			foreach (Transform item2 in item)
			{
				if (item2.GetComponent<BoxCollider>() != null)
				{
					item2.GetComponent<BoxCollider>().enabled = false;
				}
				if (item2.GetComponent<UIWidget>() != null)
				{
					item2.GetComponent<UIWidget>().depth -= 10;
				}
				foreach (Transform item3 in item2)
				{
					if (item3.GetComponent<BoxCollider>() != null)
					{
						item3.GetComponent<BoxCollider>().enabled = false;
					}
					if (item3.GetComponent<UIWidget>() != null)
					{
						item3.GetComponent<UIWidget>().depth -= 10;
					}
					foreach (Transform item4 in item3)
					{
						if (item4.GetComponent<BoxCollider>() != null)
						{
							item4.GetComponent<BoxCollider>().enabled = false;
						}
						if (item4.GetComponent<UIWidget>() != null)
						{
							item4.GetComponent<UIWidget>().depth -= 10;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// The total span from the top of the first item to the bottom of the last, or 0 when the list
	/// is empty.
	/// </summary>
	public float DiffDistance()
	{
		if (V_last_index < 0)
		{
			return 0f;
		}
		return items[0].V_top - items[V_last_index].V_bottom;
	}

	public enum Direction
	{
		Down = -1,
		Center = 0,
		Up = 1
	}

	/// <summary>
	/// One list slot; a slot with no GObject counts as empty.
	/// </summary>
	public class Obj
	{
		public GameObject GObject;

		public GameObject DragObject;

		public UIWidget GWidget;

		public bool Is_first;

		public bool Is_creating;

		public bool Is_deleting;

		public int ID;

		public int ID_prev;

		public int ID_next;

		public float V_height;

		/// <summary>
		/// The setter writes double the value back into V_height.
		/// </summary>
		public float V_half_height
		{
			get
			{
				return V_height / 2;
			}
			set
			{
				V_height = value * 2;
			}
		}

		/// <summary>
		/// Empty slots, those with no DragObject, report 0 for top, bottom and centre.
		/// </summary>
		public float V_top
		{
			get
			{
				if (DragObject != null)
				{
					return LocalPosition_Y + V_half_height;
				}
				return 0;
			}
		}

		public float V_bottom
		{
			get
			{
				if (DragObject != null)
				{
					return LocalPosition_Y - V_half_height;
				}
				return 0;
			}
		}

		public float V_center
		{
			get
			{
				if (DragObject != null)
				{
					return LocalPosition_Y;
				}
				return 0;
			}
		}

		/// <summary>
		/// For a DragIt child, the child's local y is added to the item's y so that edges are in
		/// table space.
		/// </summary>
		private float LocalPosition_Y
		{
			get
			{
				if (DragObject == GObject)
				{
					return DragObject.transform.localPosition.y;
				}
				return DragObject.transform.localPosition.y + GObject.transform.localPosition.y;
			}
		}

		public bool SD_init;//Soft delete
		public float SD_time_start;//Soft delete
		public float SD_time;//Soft delete
		public float SD_height;//Soft delete

		/// <summary>
		/// Only GObject is cleared, so the slot reads as empty while its other fields stay as they
		/// were.
		/// </summary>
		public void Deact()
		{
			if (null != GObject)
			{
				if (GObject.activeSelf)
				{
					GObject.SetActive(false);
				}
			}
			GObject = null;
		}
	}
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pool of copies of the template Tr_item, made beside it. Get_Item hands out the next free copy
/// (making one when all are taken); Deactivate_items hides them all and frees them again. The
/// template itself is never handed out.
/// </summary>
public class FENNOVO_pool_manager : MonoBehaviour
{
	public Transform Tr_item;

	List<Transform> items = new List<Transform>();
	int used;

	public Transform Get_Item()
	{
		if (used >= items.Count)
		{
			Transform parent = Tr_item.parent != null ? Tr_item.parent : transform;
			GameObject go = NGUITools.AddChild(parent.gameObject, Tr_item.gameObject);
			go.name = Tr_item.name + "_" + items.Count;
			go.transform.localPosition = Tr_item.localPosition;
			items.Add(go.transform);
		}
		return items[used++];
	}

	public void Deactivate_items()
	{
		foreach (Transform t in items)
		{
			if (t != null && t.gameObject.activeSelf)
			{
				t.gameObject.SetActive(false);
			}
		}
		used = 0;
	}
}

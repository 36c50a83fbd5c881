/*
 * Shows up to seven text rows from a pool of label objects that grows as needed and is reused by
 * later calls; rows beyond the data are hidden.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GameCore.UI.SalePromotion
{
	/// <summary>
	/// This class enable de Reward Item in the Panel 
	/// </summary>
	class UISale_GC_RewardLog : MonoBehaviour
	{
		public GameObject prefab;
		private List<FENNOVOLabel> pool;
		
		private int count;
		/// <summary>
		/// Caps both the pool size and the reported Count.
		/// </summary>
		private int max_lines = 7;
		
		public void Set(List<string> str_data)
		{
			Clear();
			
			if (pool == null)
			{
				pool = new List<FENNOVOLabel>();
			}
			
			// For example, ten strings give a Count of 7, and three strings give 3.
			count = Mathf.Min(max_lines, str_data.Count);
			
			while (pool.Count < str_data.Count && pool.Count < max_lines)
			{
				GameObject item = NGUITools.AddChild(gameObject, prefab);
				// Rows stack 33 units apart, starting below the origin: the first at y -33, the
				// second at -66.
				item.transform.localPosition = new Vector3(-262, -33 * (pool.Count + 1), 0);
				FENNOVOLabel label = item.GetComponent<FENNOVOLabel>();
				pool.Add(label);
			}
			
			for (int i = 0; i < pool.Count; i++)
			{
				if (i < str_data.Count)
				{
					pool[i].GenerateLabelObjects(str_data[i]);
					pool[i].gameObject.SetActive(true);
				}
				else
				{
					pool[i].gameObject.SetActive(false);
				}
			}
		}
		
		public int Count
		{
			get
			{
				return count;
			}
		}
		
		/// <summary>
		/// Hides the template prefab and every pooled row, so each Set starts with nothing visible.
		/// </summary>
		private void Clear()
		{
			prefab.SetActive(false);
			if (pool != null)
			{
				foreach (FENNOVOLabel label in pool)
				{
					label.gameObject.SetActive(false);
				}
			}
		}
	}
}

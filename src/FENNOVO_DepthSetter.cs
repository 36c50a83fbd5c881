using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Raises every widget under this object by the same depth: SetDepth(100) draws them above their
/// neighbours, SetDepth(0) puts them back to the depths they had at first.
/// </summary>
public class FENNOVO_DepthSetter : MonoBehaviour
{
	Dictionary<UIWidget, int> startDepths;

	public void SetDepth(int depth)
	{
		if (startDepths == null)
		{
			startDepths = new Dictionary<UIWidget, int>();
			foreach (UIWidget w in GetComponentsInChildren<UIWidget>(true))
			{
				startDepths[w] = w.depth;
			}
		}
		foreach (KeyValuePair<UIWidget, int> pair in startDepths)
		{
			if (pair.Key != null)
			{
				pair.Key.depth = pair.Value + depth;
			}
		}
	}
}

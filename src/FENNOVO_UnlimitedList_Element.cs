/*
 * Base row component; subclasses override SetData to show an entry's data.
 */
using UnityEngine;
using System.Collections.Generic;

public class FENNOVO_UnlimitedList_Element : MonoBehaviour {

	public virtual void SetData(Dictionary<string, string> data)
	{
		
	}
}

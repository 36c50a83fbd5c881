/*
 * Runs UIManikenHelper over each object in sources, one every half second. It picks the woman
 * target when the name contains "armor_woman" and the man target otherwise.
 */
using UnityEngine;
using System.Collections;

namespace GameCore.UI.Maniken
{
	public class UIManikenHelperMass : MonoBehaviour
	{
		public GameObject[] sources;
		public GameObject[] sources_new;
		public UIManikenNGUI maniken_man;
		public UIManikenNGUI maniken_woman;
		public UIManikenHelper helper;
		
		public bool is_update = false;
		private void Update()
		{
			if(is_update)
			{
				is_update = false;
				StartCoroutine(Process());
			}
		}
		
		/// <summary>
		/// Init comes after target is set because it reads target's slots. is_update makes the
		/// helper run Process on its next Update, well within the half-second wait.
		/// </summary>
		IEnumerator Process()
		{
			foreach(GameObject go in sources)
			{
				helper.source = go;
				helper.target = go.name.Contains("armor_woman") ? maniken_woman : maniken_man;
				Debug.Log(go.name.Contains("armor_woman") ? "set to woman" : "set to man");
				helper.Init();
				helper.is_update = true;
				yield return new WaitForSeconds(0.5f);
			}
		}
	}
}

/*
 * Downloads an asset bundle holding a scene, loads that scene additively by name, then finds "UI
 * Root Temp" in it. From that object it walks down first children until one carries a UIRootNode,
 * and reparents that node under ui_root's GameObject.
 */
namespace GameCore.Tests
{
	using System.Collections;
	using UnityEngine;

	using GameCore.UI.Common;

	public class SceneLoader : MonoBehaviour
	{
		public UIRoot ui_root;

		private void Awake()
		{
			StartCoroutine(ProcessRequest());
		}

		private IEnumerator ProcessRequest()
		{
			var www = new WWW("http://client.game.example/assets/scenes/Streamed-Android-TestLoadAdditive_2.unity");
			yield return www;
			if (www.error != null)
			{
				Debug.LogError(www.error);
				yield break;
			}

			// The bundle must be loaded before its scene can be loaded by name.
			AssetBundle bundle = www.assetBundle;
			Application.LoadLevelAdditive("TestLoadAdditive_2");
			// Waits one frame so the objects from the additive load can be found.
			yield return 0;

			var temp_root = GameObject.Find("UI Root Temp");
			if (temp_root != null)
			{
				Debug.Log("temp root found!!!");

				var new_root = temp_root;
				var old_root = ui_root.gameObject;
				while (HasReflection(ref new_root, ref old_root))
				{ }

				new_root.transform.parent = old_root.transform;
			}
			else
			{
				Debug.Log("temp root NOT found!!!");
			}
		}

		/// <summary>
		/// Moves temp to its first child and returns true when temp has no UIRootNode. Returns
		/// false when it has one or when either argument is null. reflection is never changed.
		/// </summary>
		private bool HasReflection(ref GameObject temp, ref GameObject reflection)
		{
			if (temp != null && reflection != null)
			{
				var ms = temp.GetComponents<MonoBehaviour>();
				MonoBehaviour r = null;
				foreach (var m in ms)
				{
					Debug.Log("m = " + m.name);
					if (m is UIRootNode)
					{
						r = m;
						break;
					}
				}
				if (r != null)
				{
					Debug.Log("find root node [" + temp.name + "]");
					return false;
				}
				Debug.Log("find reflection node [" + temp.name + "]");
				// Needs at least one child at each level searched.
				temp = temp.transform.GetChild(0).gameObject;
				return true;
			}
			return false;
		}
	}
}

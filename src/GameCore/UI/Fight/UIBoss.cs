/*
 * Shows a boss portrait loaded from a per-platform asset bundle. SetBoss lazily builds a table of
 * eight bundles, folds larger ids into 1..8, remembers the requested boss and asks MemoryManager
 * to load its bundle. LoadImage, the load callback, sets the sprite only if the loaded bundle is
 * still the one requested and differs from the one already shown.
 */
using UnityEngine;
using GameCore.Tools.Memory;
using GameCore.Tools;
using System.Collections.Generic;

namespace GameCore.UI.Fight
{
	public class UIBoss : MonoBehaviour 
	{
		public UI2DSprite sprite;

        private class BossInfo
		{
			public int id;
			public string bundle_url;
		}

		private Dictionary<int, BossInfo> data;
		private BossInfo boss_current;
		private BossInfo boss_new;

		public void SetBoss(int id)
		{
			Init();			

			Log.Write(id.ToString());

			// Ids above 8 wrap: 9 gives 2, 16 gives 1, 17 gives 2. Ids of 0 or less match no
			// entry, so the call does nothing.
			if(id > 8) 
			{
				id = (id % 8) + 1;
			}

			Log.Write(id.ToString());

			if(data.ContainsKey(id))
			{
				boss_new = data[id];

				Log.Write("UIBoss.SetBoss [{0}]", Time.realtimeSinceStartup);
				MemoryManager.LoadBundle(data[id].bundle_url, LoadImage);
			}
		}


		private void LoadImage(string bundle_name)
        {
            Log.Write("UIBoss.LoadImage [{0}]", Time.realtimeSinceStartup);

			if(boss_new != null && boss_new.bundle_url == bundle_name)
			{
				if(boss_current == null || boss_new.bundle_url != boss_current.bundle_url)
				{
					// The asset name pads the id to three digits, so boss 3 loads "boss_003".
					Sprite spt = MemoryManager.LoadAsset<Sprite>(bundle_name, string.Format("boss_{0:000}", boss_new.id));
					sprite.sprite2D = spt;

					boss_current = boss_new;
					boss_new = null;
				}
			}

			Log.Write("LairRequest.ProcessRequest / State Change [{0}]", Time.realtimeSinceStartup);
		}

		private void Init()
		{
			if(data == null)
			{
				data = new Dictionary<int, BossInfo>();

				BossInfo info;

				for(int ii = 0; ii < 8; ii++)
				{
					Debug.Log("WTF 3 !!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");

					info = new BossInfo();

					info.bundle_url = string.Format("/bosses/{0}/boss_{1:000}.unity", GetPlatformName(), ii + 1);
					info.id = ii + 1;

					Log.Write("Init BossInfo " + info.bundle_url);

					data.Add(info.id, info);
				}
			}
		}


		private string GetPlatformName()
		{
			if(Application.platform == RuntimePlatform.Android) 
			{
				return "Android";
			}

			if(Application.platform == RuntimePlatform.IPhonePlayer) 
			{
				return "iOS";
			}

			// Platforms other than iOS also use the Android bundles.
			return "Android";
		}
	}
}

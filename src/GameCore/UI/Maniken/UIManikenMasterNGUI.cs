/*
 * Parses avatar URLs the same way as UIManikenMaster, but for UIManikenNGUI figures. It also
 * strips "b_wb_", gathers the eight ids into one array and passes them to Wear together with a
 * full flag. WearAvatar and WearAvatarMini differ only in that flag. The remaining members report
 * loading state and copy part sprites to another master's figure of the same gender.
 */
using UnityEngine;

namespace GameCore.UI.Maniken
{
	public class UIManikenMasterNGUI : MonoBehaviour
	{
		public UIManikenMasterNGUI()
		{
			
		}
		
		public UIManikenNGUI maniken_man;
		public UIManikenNGUI maniken_woman;

		
		/// <summary>
		/// The last path segment must split into ten '_' tokens after the prefixes are removed.
		/// Tokens 0–7 become items_id in order, token 9 picks man (avatar0) or woman (avatar1), and
		/// any mismatch logs and returns with nothing changed.
		/// </summary>
		private void _WearAvatar(string url, bool full)
		{

			string[] toks = url.Split(new char[]{'/'});
			string last_part = toks[toks.Length - 1];

			last_part = last_part.Replace("h_wb_", string.Empty);
			last_part = last_part.Replace("b_wb_", string.Empty);
			
			toks = last_part.Split(new char[]{'_'});
			if(toks.Length != 10)
			{
				Debug.Log("unsupported maniken string type, lenght = " + toks.Length);
				return;
			}
			
			UIManikenNGUI maniken_current = null;
			UIManikenNGUI maniken_current_down = null;

			if(toks[9] == "avatar0.png?1.2" || toks[9] == "avatar0.jpg?1.2")
			{
				maniken_current = maniken_man;
				maniken_current_down = maniken_woman;
			}
			
			if(toks[9] == "avatar1.png?1.2" || toks[9] == "avatar1.jpg?1.2")
			{
				maniken_current = maniken_woman;
				maniken_current_down = maniken_man;
			}
			
			if(maniken_current == null)
			{
				Debug.Log("can't find UIManiken");
				return;
			}

			int[] items_id = new int[8];
			for(int i = 0;i<8;i++)
			{
				int id = System.Convert.ToInt32(toks[i]);
				items_id[i] = id;
			}


			maniken_current.Wear(items_id, full);

			if(!maniken_current.gameObject.activeSelf)
			{
				maniken_current.gameObject.SetActive(true);
			}
			
			if(maniken_current_down.gameObject.activeSelf)
			{
				maniken_current_down.gameObject.SetActive(false);
			}
		}

		public void WearAvatar(string url)
		{
			_WearAvatar(url, true);
		}

		public void WearAvatarMini(string url)
		{
			_WearAvatar(url, false);
		}

		/// <summary>
		/// True when a figure that is active and enabled reports fully loaded; the hidden figure
		/// does not count. Both fields must be assigned.
		/// </summary>
		public bool IsFullyLoaded
		{
			get
			{
				return
					(maniken_man.isActiveAndEnabled && maniken_man.IsFullyLoaded) ||
						(maniken_woman.isActiveAndEnabled && maniken_woman.IsFullyLoaded);
			}
		}
		
		/// <summary>
		/// Makes a repeated Awake call return before Init, so each figure is initialized once.
		/// </summary>
		bool is_awaked = false;
		private void Awake()
		{
			if(is_awaked)
			{
				return;
			}
			is_awaked = true;
			if(maniken_man != null)
			{
				maniken_man.Init();
			}
			if(maniken_woman != null)
			{
				maniken_woman.Init();
			}
		}
		
		/// <summary>
		/// Looks up one part by its id and copies its sprite from this master's figure of the given
		/// gender onto the same part of OtherManiken's figure.
		/// </summary>
		public void CopyElement(UIManikenMasterNGUI OtherManiken, bool gender_m, string element)
		{
			if (gender_m)
			{
				OtherManiken.maniken_man.FindSpriteByPartId(element).sprite2D = maniken_man.FindSpriteByPartId(element).sprite2D;
			}
			else
			{
				OtherManiken.maniken_woman.FindSpriteByPartId(element).sprite2D = maniken_woman.FindSpriteByPartId(element).sprite2D;
			}
		}
		
		
		/// <summary>
		/// Copies only chest, helm and helm_bottom, the same part ids UIManikenHelper writes for
		/// body, helm and helm_bottom.
		/// </summary>
		public void CopyMiniElements(UIManikenMasterNGUI OtherManiken, bool gender_m)
		{
			Debug.Log("=================== Копируем элементы маникена для мини-аватарки");
			
			if (gender_m)
			{
				Debug.Log(maniken_man.FindSpriteByPartId("chest").sprite2D.name);
				OtherManiken.maniken_man.FindSpriteByPartId("chest").sprite2D = maniken_man.FindSpriteByPartId("chest").sprite2D;
				OtherManiken.maniken_man.FindSpriteByPartId("helm").sprite2D = maniken_man.FindSpriteByPartId("helm").sprite2D;
				OtherManiken.maniken_man.FindSpriteByPartId("helm_bottom").sprite2D = maniken_man.FindSpriteByPartId("helm_bottom").sprite2D;
			}
			else
			{
				OtherManiken.maniken_woman.FindSpriteByPartId("chest").sprite2D = maniken_woman.FindSpriteByPartId("chest").sprite2D;
				OtherManiken.maniken_woman.FindSpriteByPartId("helm").sprite2D = maniken_woman.FindSpriteByPartId("helm").sprite2D;
				OtherManiken.maniken_woman.FindSpriteByPartId("helm_bottom").sprite2D = maniken_woman.FindSpriteByPartId("helm_bottom").sprite2D;
			}
		}
	}
}

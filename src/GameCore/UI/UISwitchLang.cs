/*
 * Runs the language picker panel, used both for the player's own language and for a clan's
 * language. Activate or ActivateClan sets the static mode, shows the panel and highlights the
 * language in force. A button click queues a SettingsRequest for the chosen language unless it is
 * already the current one. The panel is found through GetSceneComponent and cached statically, and
 * CheckShown lets callers test for it and close it.
 */
using I2.Loc;
using UnityEngine;

namespace GameCore.UI
{
	public class UISwitchLang : MonoBehaviour, UI.Common.UIRootNode
	{
		//----------------------------------------------------------------------
		static bool isClanLang = false;
		/// <summary>
		/// Read only while isClanLang is true.
		/// </summary>
		static I2.Loc.FENNOVO_Localization.Langs clanLang;
		public Color cActive;
		public Color cDisactive;
		public UI2DSprite sprActive;
		public UI2DSprite sprDisactive;
		public Transform btnRU;
		public Transform btnEN;
		public Transform btnGE;
		public Transform btnFR;
		public Transform btnIT;
		public Transform btnPL;
		public Transform btnSP;
		public Transform btnPT;
		private static UISwitchLang instValue = null;
		public static UISwitchLang inst
		{
			get
			{
				// Looked up on first use and then cached. Unity's null check also reports a
				// destroyed component as null, which triggers a fresh lookup.
				if(instValue == null) instValue = GameCore.Common.ActionManager.Instance.State.GetSceneComponent<UISwitchLang>();
				return instValue;
			}
		}

		//----------------------------------------------------------------------
		public static bool CheckShown(bool isClose)
		{
			// Returns whether the panel is open, and closes it when isClose is set. False means
			// nothing was done.
			if(inst.gameObject.activeSelf)
			{
				if(isClose) inst.OnClose();
				return true;
			}
			return false;
		}

		//----------------------------------------------------------------------
		public static void Activate()
		{
			isClanLang = false;
			inst.gameObject.SetActive(true);
			inst.UpdateState();
		}

		//----------------------------------------------------------------------
		public static void ActivateClan(I2.Loc.FENNOVO_Localization.Langs currentClanLang)
		{
			isClanLang = true;
			clanLang = currentClanLang;
			inst.gameObject.SetActive(true);
			inst.UpdateState();
		}

		//----------------------------------------------------------------------
		public void OnClose()
		{
			GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.Close);
			inst.gameObject.SetActive(false);
		}

		//----------------------------------------------------------------------
		void Awake()
		{
			// Each language button needs a FENNOVO_Button component. Handlers are added once here,
			// so reopening the panel does not stack them.
			EventDelegate.Add(btnRU.GetComponent<FENNOVO_Button>().onClick, delegate(){SwitchTo(I2.Loc.FENNOVO_Localization.Langs.Russian);});
			EventDelegate.Add(btnEN.GetComponent<FENNOVO_Button>().onClick, delegate(){SwitchTo(I2.Loc.FENNOVO_Localization.Langs.English);});
			EventDelegate.Add(btnGE.GetComponent<FENNOVO_Button>().onClick, delegate(){SwitchTo(I2.Loc.FENNOVO_Localization.Langs.German);});
			EventDelegate.Add(btnFR.GetComponent<FENNOVO_Button>().onClick, delegate(){SwitchTo(I2.Loc.FENNOVO_Localization.Langs.French);});
			EventDelegate.Add(btnIT.GetComponent<FENNOVO_Button>().onClick, delegate(){SwitchTo(I2.Loc.FENNOVO_Localization.Langs.Italian);});
			EventDelegate.Add(btnPL.GetComponent<FENNOVO_Button>().onClick, delegate(){SwitchTo(I2.Loc.FENNOVO_Localization.Langs.Polski);});
			EventDelegate.Add(btnSP.GetComponent<FENNOVO_Button>().onClick, delegate(){SwitchTo(I2.Loc.FENNOVO_Localization.Langs.Spain);});
			EventDelegate.Add(btnPT.GetComponent<FENNOVO_Button>().onClick, delegate(){SwitchTo(I2.Loc.FENNOVO_Localization.Langs.Portugal);});
		}

		//----------------------------------------------------------------------
		void UpdateState()
		{
			// In clan mode the clan's language is highlighted, otherwise the global current
			// language. Exactly one button lights when curLang is one of the eight.
			FENNOVO_Localization.Langs curLang = isClanLang ? clanLang : FENNOVO_Localization.currentLang;
			switchState(btnRU, curLang == I2.Loc.FENNOVO_Localization.Langs.Russian);
			switchState(btnEN, curLang == I2.Loc.FENNOVO_Localization.Langs.English);
			switchState(btnGE, curLang == I2.Loc.FENNOVO_Localization.Langs.German);
			switchState(btnFR, curLang == I2.Loc.FENNOVO_Localization.Langs.French);
			switchState(btnIT, curLang == I2.Loc.FENNOVO_Localization.Langs.Italian);
			switchState(btnPL, curLang == I2.Loc.FENNOVO_Localization.Langs.Polski);
			switchState(btnSP, curLang == I2.Loc.FENNOVO_Localization.Langs.Spain);
			switchState(btnPT, curLang == I2.Loc.FENNOVO_Localization.Langs.Portugal);
		}

		//----------------------------------------------------------------------
		void switchState(Transform tr, bool isActive)
		{
			// Each button needs children named Spr, L_1 and L_2. Its sprite is copied from the
			// sprActive or sprDisactive template.
			if(isActive)
			{
				tr.Find("Spr").GetComponent<UI2DSprite>().sprite2D = sprActive.sprite2D;
				tr.Find("L_1").GetComponent<UILabel>().color = cActive;
				tr.Find("L_2").GetComponent<UILabel>().color = cActive;
			}
			else
			{
				tr.Find("Spr").GetComponent<UI2DSprite>().sprite2D = sprDisactive.sprite2D;
				tr.Find("L_1").GetComponent<UILabel>().color = cDisactive;
				tr.Find("L_2").GetComponent<UILabel>().color = cDisactive;
			}
		}

		//----------------------------------------------------------------------
		void SwitchTo(I2.Loc.FENNOVO_Localization.Langs newLang)
		{
			GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);

			if(isClanLang)
			{
				// Picking the language already in force only logs a message and sends nothing.
				if(clanLang == newLang)
				{
					Tools.Log.WriteToScreen("IT IS CURRENT LANG "+ newLang.ToString());
					return;
				}

				// newLang is captured, so the queued delegate sends the clicked language.
				GameCore.Common.ActionManager.RequestAdd
				(
					delegate()
					{
						GameCore.Common.ActionManager.Request<Net.SettingsRequest>().SwitchClanLang(newLang);
					}
				);
			}
			else
			{
				if(FENNOVO_Localization.currentLang == newLang)
				{
					Tools.Log.WriteToScreen("IT IS CURRENT LANG "+ newLang.ToString());
					return;
				}

				GameCore.Common.ActionManager.RequestAdd
				(
					delegate()
					{
						GameCore.Common.ActionManager.Request<Net.SettingsRequest>().SwitchLang(newLang);
					}
				);
			}
		}
	}
}

/*
 * Picks, stores and applies the game's interface language. On first run InitLang derives a
 * language from the device's system language, saves its number in PlayerPrefs and then loads it.
 * ChangeLang saves a choice, and SwitchLanguage pushes it into the SetLanguage component that sits
 * beside the scene's localization object. The static currentLang is shared with
 * FENNOVO_LocalizeSimple, which keeps a registry of labels that translate a key and are translated
 * again after every switch. Helper methods convert between Langs, two-letter server codes and
 * translated display names.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace I2.Loc
{
	/// <summary>
	/// The numeric values are saved in PlayerPrefs under "FENNOVO_Localization", so renumbering them
	/// changes the language of players who already have a stored choice.
	/// </summary>
	public class FENNOVO_Localization : MonoBehaviour
	{
		public enum Langs
		{
			Russian = 1,
			English = 2,
			German = 3,
			French = 4,
			Italian = 5,
			Polski = 6,
			Spain = 7,
			Portugal = 8
		}
		
		public const string RU = "Russian";
		public const string EN = "English";
		public const string FR = "French";
		public const string DE = "German";
		public const string IT = "Italian";
		public const string PL = "Polish";
		public const string ES = "Spanish";
		public const string PT = "Portuguese";

		/// <summary>
		/// Lookup tables matched against region in isRussianRegion and InitLang; a match in a list,
		/// or the language name appearing inside region, selects that language.
		/// </summary>
		private static List<string> listRus = new List<string>(new string[] {"RU", "AZ", "AM", "BY", "KZ", "KG", "MD", "TJ", "TM", "UZ", "UA", "GE", "LV", "LT", "EE","IL", "MN" });
		private static List<string> listFr = new List<string>(new string[] {"FR", "MC", "NE" });
		private static List<string> listDe = new List<string>(new string[] {"DE", "AT", "LI", "CH" });
		private static List<string> listPl = new List<string>(new string[] {"PL" });
		private static List<string> listIt = new List<string>(new string[] { "IT", "VA", "SM" });
		private static List<string> listSp = new List<string>(new string[] {"SP" });
		private static List<string> listPt = new List<string>(new string[] {"PT" });

		
		//Ссылка на данный класс
		static FENNOVO_Localization instValue = null;
		/// <summary>
		/// Resolves the scene's FENNOVO_Localization once and caches it: first the Localizations
		/// child of ActionManager.Instance, otherwise the first object FindObjectsOfType returns,
		/// which throws if the scene has none.
		/// </summary>
		public static FENNOVO_Localization inst
		{
			get
			{
				if (instValue == null)
				{
					//определяем ссылку на инстанс
					if (GameCore.Common.ActionManager.Instance != null)
					{
						instValue = GameCore.Common.ActionManager.Instance.transform.Find("Localizations").GetComponent<FENNOVO_Localization>();
					}
					if (instValue == null)
					{
						FENNOVO_Localization[] ObjList = FindObjectsOfType(typeof(FENNOVO_Localization)) as FENNOVO_Localization[];
						instValue = ObjList[0];
					}
				}
				return instValue;
			}
		}

		static SetLanguage instSetLanguageValue = null;
		/// <summary>
		/// Caches the SetLanguage component on the same GameObject as inst; SwitchLanguage writes
		/// to it.
		/// </summary>
		public static SetLanguage instSetLanguage
		{
			get
			{
				if (instSetLanguageValue == null)
				{
					instSetLanguageValue = inst.gameObject.GetComponent<SetLanguage>();
				}
				return instSetLanguageValue;
			}
		}

		/// <summary>
		/// Case-insensitive reverse of LangsToServerValue: "de" or "DE" gives German, and any code
		/// not listed gives English.
		/// </summary>
		public static Langs GetLangByString(string str)
		{
			if (string.Compare(str,"RU",true)==0)
				return Langs.Russian;
			if (string.Compare(str,"EN",true)==0)
				return Langs.English;
			if (string.Compare(str,"DE",true)==0)
				return Langs.German;
			if (string.Compare(str,"FR",true)==0)
				return Langs.French;
			if (string.Compare(str,"IT",true)==0)
				return Langs.Italian;
			if (string.Compare(str,"PL",true)==0)
				return Langs.Polski;
			if (string.Compare(str,"ES",true)==0)
				return Langs.Spain;
			if (string.Compare(str,"PT",true)==0)
				return Langs.Portugal;
			
			return Langs.English;
		}
		
		public static Langs currentLang = Langs.English;
		
		private static void SwitchLanguage(Langs value)
		{
			// Set before the refreshes below so FENNOVO_LocalizeSimple reads the new language; a
			// value outside 1 to 8 still becomes currentLang while the default branch applies
			// English.
			currentLang = value;
			switch(value)
			{
				case Langs.Russian:
				instSetLanguage._Language = RU;
				break;
				
				case Langs.English:
				instSetLanguage._Language = EN;
				break;
				
				case Langs.German:
				instSetLanguage._Language = DE;
				break;
				
				case Langs.French:
				instSetLanguage._Language = FR;
				break;
				
				case Langs.Italian:
				instSetLanguage._Language = IT;
				break;
				
				case Langs.Polski:
				instSetLanguage._Language = PL;
				break;

				case Langs.Spain:
				instSetLanguage._Language = ES;
				break;

				case Langs.Portugal:
				instSetLanguage._Language = PT;
				break;
				
				default:
				instSetLanguage._Language = EN;
				break;
			}
			// Applies the language name, then translates the registered labels again and resets
			// the profile screen's static state, in that order.
			instSetLanguage.ApplyLanguage();
			FENNOVO_LocalizeSimple.ForcedUpdateLocale();
			GameCore.UI.ProfileMain.UIProfileMain.SetNullStatic();
		}

		static string regionValue = null;
		public static string region
		{
			get
			{
				if (regionValue == null)
				{
					try
					{
					}
					catch (Exception ex)
					{
						Debug.LogError(ex.Message);
						regionValue = null;
					}
					
					// A null region, or one whose length is not 2 or 3, is replaced by the system
					// language name, for example "German".
					if ((regionValue == null) || (regionValue.Length < 2) || (regionValue.Length > 3))
					{
						regionValue = Application.systemLanguage.ToString();
					}
				}
				return regionValue;
			}
		}
		
		public static bool isRussianRegion
		{
			get
			{
				// Treats a missing or empty region as Russian; otherwise a listed code or a name
				// containing "Russian" counts.
				string myRegion = region;
				if (myRegion == null) return true;
				if (myRegion.Length<1) return true;
				if (listRus.Contains(myRegion)) return true;
				if (myRegion.IndexOf(RU)>=0) return true;
				return false;
			}
		}
		
		public static bool prepareAuthSwitching = false;

		public static void InitLang()
		{
			// Only a run with nothing stored derives a language; later runs just reload the saved
			// number.
			if (!PlayerPrefs.HasKey("FENNOVO_Localization"))
			{
				string myRegion = region;
				Debug.LogError("FENNOVO_Localization: Region of device is "+myRegion);
				GameCore.Tools.Log.WriteToScreen("FENNOVO_Localization: Region of device is "+myRegion);
				// Checks run in this order and the first hit wins; for example system language
				// "Polish" misses every list and the earlier names, then contains PL and stores 6.
				// Anything unmatched, such as "Japanese", stores 2 (English).
				if ((listRus.Contains(myRegion))||(myRegion.IndexOf(RU)>=0))
				{
					PlayerPrefs.SetInt("FENNOVO_Localization",1);
				} else
					if ((listDe.Contains(myRegion))||(myRegion.IndexOf(DE)>=0))
				{
					PlayerPrefs.SetInt("FENNOVO_Localization",3);
				} else
					if ((listFr.Contains(myRegion))||(myRegion.IndexOf(FR)>=0))
				{
					PlayerPrefs.SetInt("FENNOVO_Localization",4);
				} else
					if ((listIt.Contains(myRegion))||(myRegion.IndexOf(IT)>=0))
				{
					PlayerPrefs.SetInt("FENNOVO_Localization",5);
				} else 
					if ((listPl.Contains(myRegion))||(myRegion.IndexOf(PL)>=0))
				{
					PlayerPrefs.SetInt("FENNOVO_Localization",6);
				} else 
					if ((listSp.Contains(myRegion))||(myRegion.IndexOf(ES)>=0))
				{
					PlayerPrefs.SetInt("FENNOVO_Localization",7);
				} else 
					if ((listPt.Contains(myRegion))||(myRegion.IndexOf(PT)>=0))
				{
					PlayerPrefs.SetInt("FENNOVO_Localization",8);
				}
				else{
					PlayerPrefs.SetInt("FENNOVO_Localization",2);
				}
			}
			LoadLang();
		}
		
		private static void LoadLang()
		{
			// Casts the stored number straight to Langs, so saved values must keep matching the
			// enum numbering.
			ChangeLang((Langs)PlayerPrefs.GetInt("FENNOVO_Localization"));
		}
		
		public static void ChangeLang(Langs value)
		{		
			int intValue = (int)value;
			// The default 0 matches no language, so an absent key is always written; an unchanged
			// value is not written again.
			if (PlayerPrefs.GetInt("FENNOVO_Localization",0)!=intValue)
			{
				PlayerPrefs.SetInt("FENNOVO_Localization",intValue);
			}
			SwitchLanguage(value);
		}
		
		public static string LangsToServerValue(Langs value)
		{		
			switch(value)
			{
				case Langs.Russian:
				return "RU";

				case Langs.English:
				return "EN";

				case Langs.German:
				return "DE";

				case Langs.French:
				return "FR";

				case Langs.Italian:
				return "IT";

				case Langs.Polski:
				return "PL";

				case Langs.Spain:
				return "ES";

				case Langs.Portugal:
				return "PT";
				
				default:
				return "EN";
			}
		}
		
		public static string LangsToStringValue(Langs value)
		{		
			switch(value)
			{
			case Langs.Russian:
				// The lookup keys are the Russian names of the languages; the text returned is
				// their translation into the current language.
				return ScriptLocalization.Get("Русский");

			case Langs.English:
				return ScriptLocalization.Get("Английский");

			case Langs.German:
				return ScriptLocalization.Get("Немецкий");

			case Langs.French:
				return ScriptLocalization.Get("Французкий");

			case Langs.Italian:
				return ScriptLocalization.Get("Итальянский");

			case Langs.Polski:
				return ScriptLocalization.Get("Польский");

			case Langs.Spain:
				return ScriptLocalization.Get("Испанский");

			case Langs.Portugal:
				return ScriptLocalization.Get("Португальский");
							
			default:
				return ScriptLocalization.Get("Английский");	
			}
		}
		
		public static void AuthSwitching(Langs lang)
		{
			// One-shot: the flag is cleared on the first call whether or not the language differs,
			// and nothing happens unless it was set to true beforehand.
			if (prepareAuthSwitching)
			{
				prepareAuthSwitching = false;
				if (currentLang!=lang)
				{
					ChangeLang(lang);
				}
			}
		}
	}

	public class FENNOVO_LocalizeSimple : MonoBehaviour 
	{
		/// <summary>
		/// Every instance registers itself in Awake and is never removed; destroyed entries stay in
		/// the list and are skipped by the null check.
		/// </summary>
		private static List<FENNOVO_LocalizeSimple> listInst = new List<FENNOVO_LocalizeSimple>();

		public static void ForcedUpdateLocale()
		{
			foreach(FENNOVO_LocalizeSimple inst in listInst)
			{
				if (inst == null)
					continue;
					
				// Inactive labels are left alone here and refresh through OnEnable when shown
				// again.
				if (inst.gameObject.activeInHierarchy)
				{
					inst.UpdateLocale();
				}
			}
		}

		public string key;
		private UILabel labelValue;
		
		/// <summary>
		/// -1 matches no Langs value, so the comparison in UpdateLocale does not skip the refresh.
		/// </summary>
		private int currentLang = -1;
		
		private UILabel label
		{
			get
			{
				if (labelValue == null)
				{
					labelValue = GetComponent<UILabel>();
				}
				return labelValue;
			}
		}
		
		void Awake()
		{
			listInst.Add(this);
		}

		void OnEnable()
		{
			UpdateLocale();
		}

		void UpdateLocale()
		{
			if (currentLang==(int)FENNOVO_Localization.currentLang)
			{
				return;
			}
			string content = ScriptLocalization.Get(key);
			// A missing translation shows the raw key instead of a blank label.
			if(string.IsNullOrEmpty(content))
			{
				label.text = key;
			}else
			{
				label.text = ScriptLocalization.Get(key);
			}
			if (transform.parent != null)
			{
				if (transform.parent.gameObject != null)
				{
					// When the label sits under a UIInput, its text also becomes that input's
					// defaultText placeholder.
					if (transform.parent.gameObject.GetComponent<UIInput>() != null)
					{
						transform.parent.gameObject.GetComponent<UIInput>().defaultText = label.text;
					}
				}
			}
		}

		public void ForcedUpdate()
		{
			// Resetting to -1 defeats the same-language check, so the label is translated again
			// even when the language is unchanged.
			currentLang = -1;
			UpdateLocale();
		}
	}
}

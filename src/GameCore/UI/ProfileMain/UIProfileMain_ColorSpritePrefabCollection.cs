/*
 * Holds the shared look of the profile screen, reached through the lazily cached inst on the
 * UIProfileMain object. The colours and NGUI colour tags marked NonSerialized are fixed in code.
 * The other colours, sprites and the prefabs used for chest slots and join effects are assigned in
 * the inspector.
 */
using UnityEngine;
using GameCore.Data;

namespace GameCore.UI.ProfileMain
{
	public class UIProfileMain_ColorSpritePrefabCollection : MonoBehaviour
	{
		private static UIProfileMain_ColorSpritePrefabCollection instValue;
		public static UIProfileMain_ColorSpritePrefabCollection inst {
			get {
				if (instValue == null) {
					instValue = UIProfileMain.inst.GetComponent<UIProfileMain_ColorSpritePrefabCollection> ();
				}
				return instValue;
			}
		}
		
		#region
		
		[System.NonSerialized]
		public Color colorNull = new Color (0f, 0f, 0f, 0f);
		[System.NonSerialized]
		public Color colorGold = new Color (1f, 0.75f, 0f, 1f);
		
		[System.NonSerialized]
		public string colorGrayTag = "[999999]";
		[System.NonSerialized]
		public string colorWhiteTag = "[FFFFFF]";
		
		[Header(" == ЦВЕТА == ", order=1)]
		public Color colorCharInfoField;
		public Color colorCharInfoText;
		public Color colorCharInfoValue;
		public Color colorCharInfoName;
		public Color colorCharInfoPremium;
		public Color colorCharWarning;
		#endregion
		
		#region
		
		[Header(" == СПРАЙТЫ == ", order=1)]
		public Sprite[] sprMifril = new Sprite[2];
		public Sprite[] sprGrind = new Sprite[2];
		
		
		public Sprite sprItemEmpty;
		public Sprite sprBorderWhite; //обычная белая рамка для предмета
		public Sprite sprBorderGold; //cпрайт, обозначающий избранный предмет, может быть добавлен поверх спрайта обычной рамки
		#endregion
		
		#region
		
		[Header(" == ПРЕФАБЫ == ", order=1)]
		public GameObject prefabChestItem;
		public GameObject JoinAnimation; //анимация переоратсовки предметов
		public GameObject Join_Upgrade_LevelUP; //Если у антапа повысился только уровень
		public GameObject Join_Upgrade_EXP;		//Если только опыт
		
		#endregion
	}
}

/*
 * Builds and animates the chest panel of the profile screen, which is a grid of item slots rebuilt
 * from a PanelData_chest snapshot. SetChest rebuilds only when the item ids or counts differ from
 * the stored snapshot. Up to 12 items sit in a fixed two-row layout with scrolling off, while
 * larger chests split evenly across two scrollable rows. The join flow runs in order:
 * ShowDialog_join_all works out level or point gains against the worn outfit, and the
 * JoinAnimation_ coroutine then plays effects, shows a tooltip and finally calls SetChest with
 * UIProfileMain.inst.chest_new. The remaining methods toggle the panel and its buttons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameCore.Data;
using GameCore.Tools;
using GameCore.Tools.Memory;
using GameCore.Common;
using GameCore.UI.Tooltip;
using GameCore.UI.Common;
using I2.Loc;

namespace GameCore.UI.ProfileMain
{
	public class UIProfileMain_Chest : MonoBehaviour
	{
		private static UIProfileMain_Chest instValue;
		/// <summary>
		/// Looked up lazily from the GameObject of UIProfileMain.inst and cached, so the component
		/// must sit on that same object.
		/// </summary>
		public static UIProfileMain_Chest inst {
			get {
				if (instValue == null) {
					instValue = UIProfileMain.inst.GetComponent<UIProfileMain_Chest> ();
				}
				return instValue;
			}
		}
		
		[System.NonSerialized]
		public PanelData_chest panel_data_chest ;
		/// <summary>
		/// Snapshot of the chest contents that SetChest compares against; chest_num is always the
		/// current item_list length.
		/// </summary>
		public class PanelData_chest
		{
			public int V_chest_limit;
			public List<UIProfileMain_WearItems.PanelData_item> item_list = new List<UIProfileMain_WearItems.PanelData_item>();
			public int chest_num {
				get{ return item_list.Count ; }
			}
		}
		
		public GameObject Chest_panel;
		public GameObject Chest_ScrollView;
		public UIButton Button_rebuild_all;
		public UIButton Button_close_chest;
		public Transform chest_tooltip_root;
		public UILabel chest_empty_mark;
		
		[System.NonSerialized]
		public List<GameObject> Anim_list = new List<GameObject>();
		
		public UISwipeEvent chest_swipe_event;
		
		[System.NonSerialized]
		public bool isOneItemGestroy;
		
		public void InitButtons()
		{
			//инициализация кнопок, указывающих как сундук должен быть переортирован
			Button_rebuild_all.onClick.Clear();
			EventDelegate.Add(Button_rebuild_all.onClick, () => {
				AudioManager.PlaySound(AudioManager.SoundList.GrindItem);
				ActionManager.RequestClass_add(ActionManager.RequestTypes.ProfileMain_JoinAllItems);
				// Reset so the tooltip shown after this request uses the join-all wording.
				isOneItemGestroy = false;
			});
			
		}
		
		 public void InitReforggeButton(bool canJoinAll) {
		 	// With no join available, the join button is hidden and the close button is centred at
		 	// x 0. Otherwise the two buttons sit side by side at x -116 and 121, both at y 130.
		 	if (canJoinAll == false)
			{
				GeneralPrefs.SetObjActive(Button_rebuild_all.gameObject, false);
				Button_close_chest.transform.localPosition = new Vector3(0f, 130f, 0f);
			} else 
			{
				GeneralPrefs.SetObjActive(Button_rebuild_all.gameObject, true);
				GeneralPrefs.SetObjActive(Button_close_chest.gameObject, true);
				Button_rebuild_all.transform.localPosition = new Vector3(-116f, 130f, 0f);
				Button_close_chest.transform.localPosition = new Vector3(121f, 130f, 0f);
			}
		}
		
		public void SetChest(PanelData_chest chest)
		{
			// Compares the items index by index on id and count only, so the same items in a
			// different order still trigger a rebuild, and changes in other fields alone do not.
			bool updete_needed = false;
			if (panel_data_chest == null) {
				updete_needed = true;
			} else if (chest.item_list.Count != panel_data_chest.item_list.Count) {
				updete_needed = true;
			} else {
				for (int i = 0; i < chest.item_list.Count; i++) {
					if (chest.item_list[i].id != panel_data_chest.item_list[i].id ||
					    chest.item_list[i].count != panel_data_chest.item_list[i].count) {
						updete_needed = true;
						break;
					}
				}
			}
			
			if (updete_needed == false) {
				return;
			}
			
			panel_data_chest = chest;
			UIProfileMain.inst.SetItemsInShestNumber(chest.chest_num);
			chest_empty_mark.gameObject.SetActive(chest.item_list.Count == 0);
			
			bool joinable = false;
			
			GameObject leftItem = null;
			GameObject rightItem = null;
			
			// Every slot is recreated from scratch, so no per-slot state survives a rebuild except
			// what is reapplied from the item data below.
			foreach (Transform tr in Chest_ScrollView.transform.Find("Table")) {
				GameObject.Destroy(tr.gameObject);
			}
			
			Chest_ScrollView.GetComponent<UIScrollView>().enabled = true;	
			// Fixed layout: up to 6 items per row, 104 units apart and centred on 2.5 slots, which
			// gives x = -260 for i=0 and x = 260 for i=5 at y 48. Items 6 to 11 restart at x =
			// -260 on the row at y -53.
			if (chest.item_list.Count <= 12) {//Если не больше 12 - заполняем вручную
				for (int i = 0; i < chest.item_list.Count; i ++) {
					if (chest.item_list [i].can_reforge)
						joinable = true;
					
					
					GameObject obj = NGUITools.AddChild (Chest_ScrollView.transform.Find ("Table").gameObject, UIProfileMain.ColorSpritePrefabCollection.prefabChestItem);
					
					obj.transform.Find("Border2").GetComponent<UI2DSprite>().sprite2D = UIProfileMain.ColorSpritePrefabCollection.sprBorderWhite;
					obj.transform.Find("Border2").GetComponent<UI2DSprite>().color = UIProfileMain.ColorSpritePrefabCollection.colorNull;
					
					//show are better
					if (obj.transform.Find ("Better").gameObject.activeSelf != chest.item_list [i].can_equip) {
						obj.transform.Find ("Better").gameObject.SetActive (chest.item_list [i].can_equip);
					}
					
					obj.transform.localScale = new Vector3 (1f, 1f, 1f);
					if (i < 6) {
						obj.transform.localPosition = new Vector3 ((i - 2.5f) * 104f, 48f, 0f);
					}//Если 6 и меньше - показываем без ограничнений
					else {
						obj.transform.localPosition = new Vector3 ((i - 2.5f - 6f) * 104f, -53f, 0f);
					}//Иначе показываем первые 6 в первом ряду, вторые в остальных рядах
					UIProfileMain.inst.SetItemImg (obj.GetComponent<UI2DSprite> (), chest.item_list [i]);
					
					obj.GetComponent<UIButton> ().onClick.Clear ();
					UIProfileMain_WearItems.PanelData_item uitem = chest.item_list [i];
					// uitem is copied into a loop-local variable so each click handler opens the
					// info window for its own item.
					EventDelegate.Add (obj.GetComponent<UIButton> ().onClick, () => {
						AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
						UIProfileMain.ItemInfoWindow.ShowItemInfo (uitem);
					});
					GeneralPrefs.SetButtonColorWhite (obj.GetComponent<UIButton> ());
					
					if (chest.item_list [i].count > 0) {
						obj.transform.Find ("count").gameObject.SetActive (true);
						obj.transform.Find ("count").GetComponent<UILabel> ().text = chest.item_list [i].count.ToString ();
					} else 
					{
						obj.transform.Find ("count").gameObject.SetActive (false);
					}
					
					if (chest.item_list [i].rune_id > 0) {
						obj.transform.Find ("Rune").GetComponent<UI2DSprite> ().sprite2D = IconCollection.GetRuneSprite (chest.item_list [i].rune_id);
						obj.transform.Find ("Rune").GetChild (0).gameObject.SetActive (true);
						GeneralPrefs.SetObjActive (obj.transform.Find ("Rune").gameObject, true);
					}
					else
					{
						obj.transform.Find ("Rune").GetComponent<UI2DSprite> ().sprite2D = null;
						obj.transform.Find ("Rune").GetChild (0).gameObject.SetActive (false);
						GeneralPrefs.SetObjActive (obj.transform.Find ("Rune").gameObject, false);
					}
					
					// The slot object is stored on the item so the join animation can later attach
					// effects to it.
					chest.item_list [i].Obj = obj;
				}
				// All items fit in view, so the scroll view is reset to its start and then
				// disabled.
				Chest_ScrollView.GetComponent<UIScrollView>().ResetPosition();
				Chest_ScrollView.GetComponent<UIScrollView>().enabled = false;
			} else {
				// For more than 12 items, the first ceil(n/2) go on the top row. For n=15 that is
				// 8, so the top row runs from x -260 to 468, and item 8 starts the bottom row at x
				// -260 and item 14 ends it at x 364.
				int forLeftCount = Mathf.CeilToInt((chest.item_list.Count/2f));
				
				for (int i = 0; i < chest.item_list.Count; i ++) {
					if (chest.item_list [i].can_reforge)
						joinable = true;
					
					
					GameObject obj = NGUITools.AddChild (Chest_ScrollView.transform.Find ("Table").gameObject, UIProfileMain.ColorSpritePrefabCollection.prefabChestItem);
					
					obj.transform.Find("Border2").GetComponent<UI2DSprite>().sprite2D = UIProfileMain.ColorSpritePrefabCollection.sprBorderWhite;
					obj.transform.Find("Border2").GetComponent<UI2DSprite>().color = UIProfileMain.ColorSpritePrefabCollection.colorNull;
					
					//show are better
					if (obj.transform.Find ("Better").gameObject.activeSelf != chest.item_list [i].can_equip) {
						obj.transform.Find ("Better").gameObject.SetActive (chest.item_list [i].can_equip);
					}
					
					obj.transform.localScale = new Vector3 (1f, 1f, 1f);
					if (i < forLeftCount) {
						obj.transform.localPosition = new Vector3 ((i - 2.5f) * 104f, 48f, 0f);
					}
					else {
						obj.transform.localPosition = new Vector3 ((i - 2.5f - forLeftCount) * 104f, -53f, 0f);
					}
					UIProfileMain.inst.SetItemImg (obj.GetComponent<UI2DSprite> (), chest.item_list [i]);
					
					obj.GetComponent<UIButton> ().onClick.Clear ();
					UIProfileMain_WearItems.PanelData_item uitem = chest.item_list [i];
					EventDelegate.Add (obj.GetComponent<UIButton> ().onClick, () => {
						AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
						UIProfileMain.ItemInfoWindow.ShowItemInfo (uitem);
					});
					GeneralPrefs.SetButtonColorWhite (obj.GetComponent<UIButton> ());
					
					if (chest.item_list [i].count > 0) {
						if (chest.item_list [i].item_id == 9) {
							Debug.LogError ("Myth count = " + chest.item_list [i].count.ToString ());
						}
						obj.transform.Find ("count").gameObject.SetActive (true);
						obj.transform.Find ("count").GetComponent<UILabel> ().text = chest.item_list [i].count.ToString ();
					} else 
					{
						obj.transform.Find ("count").gameObject.SetActive (false);
					}
					
					if (chest.item_list [i].rune_id > 0) {
						obj.transform.Find ("Rune").GetComponent<UI2DSprite> ().sprite2D = IconCollection.GetRuneSprite (chest.item_list [i].rune_id);
						GeneralPrefs.SetObjActive (obj.transform.Find ("Rune").gameObject, true);
					}
					else
					{
						obj.transform.Find ("Rune").GetComponent<UI2DSprite> ().sprite2D = null;
						GeneralPrefs.SetObjActive (obj.transform.Find ("Rune").gameObject, false);
					}
					
					// The first slot seeds the tracking, and rightItem then follows whichever slot
					// has the largest x.
					if (i == 0) {
						leftItem = obj;
						rightItem = obj;
					}
					
					if (obj.transform.localPosition.x > rightItem.transform.localPosition.x)
					{
						rightItem = obj;
					}
					
					chest.item_list [i].Obj = obj;
				}
				Chest_ScrollView.GetComponent<UIScrollView>().ResetPosition();
			}
			
			// The join button is enabled only if at least one item has can_reforge set.
			UIProfileMain.Chest.Button_rebuild_all.isEnabled = joinable;
		}
		
		
		public void ShowDialog_join(UIProfileMain_WearItems.PanelData_item uitem)
		{
			// Wraps the single item so it goes through the same animation path as a batch join.
			List<UIProfileMain_WearItems.PanelData_item> l = new List<UIProfileMain_WearItems.PanelData_item>();
			
			l.Add (uitem);
			
			StartCoroutine (JoinAnimation_(l));
		}
		
		IEnumerator JoinAnimation_ (List<UIProfileMain_WearItems.PanelData_item> uitem_list)
		{
			// Touch input is blocked for the whole animation and released only at the end, after
			// the chest has been rebuilt.
			UIProfileMain.inst.Obj_block_touch_panel.SetActive(true);
			int joined_num = 0;
			int level_up_num = 0;
			int upgraded_num = 0;
			
			//прежде чем удалить с панели сундука - показать анимацию реоратинга
			if (panel_data_chest.item_list.Count > 0) {
				foreach (UIProfileMain_WearItems.PanelData_item chest_item in panel_data_chest.item_list) {
					bool show_refrogie_animation = true;
					for (int i = 0; i < UIProfileMain.inst.chest_new.item_list.Count; i++) {
						if (chest_item.id == UIProfileMain.inst.chest_new.item_list [i].id) {
							show_refrogie_animation = false;
							break;
						}
					}
					
					if (show_refrogie_animation) {
						joined_num++;
						GameObject anim_new = NGUITools.AddChild (chest_item.Obj, UIProfileMain.ColorSpritePrefabCollection.JoinAnimation);
						if (!anim_new.activeSelf) {
							anim_new.SetActive (true);
						}
						anim_new.GetComponent<Animations.IAnimation> ().Play ();
					}
				}
			}
			
			yield return new WaitForSeconds (0.25f);
			
			// Labels left over from an earlier join are removed before new ones are spawned.
			foreach (GameObject obj in Anim_list) {
				GameObject.Destroy (obj);
			}
			Anim_list.Clear ();
			
			//в главном окне одевршки показать анимацию увеличения опыта
			foreach (UIProfileMain_WearItems.PanelData_item uitem_butch in uitem_list) {
				// Each joined item is matched by id to its worn outfit slot. The slot's scale and
				// border fade tweens are rewound to their start values and replayed so the effect
				// restarts even if it was mid-play.
				foreach (UIProfileMain_WearItems.PanelData_item uitem in UIProfileMain.inst.panel_data_outfit.item) {
					if (uitem_butch.id == uitem.id) {
						TweenScale tween_scale = uitem.Obj.GetComponent<TweenScale> ();
						tween_scale.tweenFactor = 0f;
						tween_scale.value = tween_scale.from;
						tween_scale.PlayForward ();
						
						TweenAlpha anim_anim = uitem.Obj.transform.Find ("Border_anim").GetComponent<TweenAlpha> ();
						if (!anim_anim.gameObject.activeSelf) {
							anim_anim.gameObject.SetActive (true);
						}
						anim_anim.tweenFactor = 0f;
						anim_anim.value = anim_anim.from;
						anim_anim.PlayForward ();
						GameObject obj_animation = null;
						// A level gain takes priority, so an item shows either "+N" with the short
						// level word or its added points, never both. Each case is counted for the
						// tooltip.
						if (uitem_butch.level_diff > 0) {
							obj_animation = NGUITools.AddChild (uitem.Obj, UIProfileMain.ColorSpritePrefabCollection.Join_Upgrade_LevelUP);
							obj_animation.GetComponent<UILabel>().text = "+" + uitem_butch.level_diff.ToString() + " " + ScriptLocalization.stats_levelShort;
							level_up_num++;
						} else if (uitem_butch.points_add > 0) {
							obj_animation = NGUITools.AddChild (uitem.Obj, UIProfileMain.ColorSpritePrefabCollection.Join_Upgrade_EXP);
							obj_animation.GetComponent<UILabel>().text = uitem_butch.points_add.ToString();
							upgraded_num++;
						}
						if (obj_animation != null) {
							GeneralPrefs.SetObjActive (obj_animation);
							Anim_list.Add (obj_animation);
						}
						break;
					}
				}
			}
			
			yield return new WaitForSeconds (0.8f);
			
			// After 0.8 s each label fades back out, and its finish callback destroys it.
			foreach (GameObject obj in Anim_list) {
				TweenAlpha tween_alpha = obj.GetComponent<TweenAlpha>();
				tween_alpha.PlayReverse();
				EventDelegate.Add(tween_alpha.onFinished, () => {
					GameObject.Destroy (obj);
				});
			}
			string text_why = "";
			if (isOneItemGestroy) {
				text_why = ScriptLocalization.item_reforged;
			}
			else {
				text_why = ScriptLocalization.item_reforgedAll;
			}
			
			if (level_up_num > 0) {
				text_why += "\n" + StringTools.ItemsLevelUppedString (level_up_num);
			}
			
			if (upgraded_num > 0) {
				text_why += "\n" + StringTools.ItemsUpgradedString (upgraded_num);
			}
			
			// The message opens with the single or join-all text, and then one extra line each for
			// level-ups and upgrades when their counts are above zero.
			UITooltip.Show(text_why, UIProfileMain.Chest.chest_tooltip_root, 3f, true);

			Player.highlight_chest = false;
			// The chest is redrawn from chest_new only after the animations, because the effects
			// above were attached to the old slot objects.
			SetChest (UIProfileMain.inst.chest_new);
			if (UIProfileMain.inst.Obj_block_touch_panel.activeSelf)
				UIProfileMain.inst.Obj_block_touch_panel.SetActive(false);
			yield return null;
		}
		
		public void ShowDialog_join_all(List<UIProfileMain_WearItems.PanelData_item> uitem_list)
		{
			//Теперь обновляем вещи в главном окне, чтобы показать анимацию улучшения
			foreach (UIProfileMain_WearItems.PanelData_item uitem_split in uitem_list) {
				foreach (UIProfileMain_WearItems.PanelData_item single_uitem in UIProfileMain.inst.panel_data_outfit.item) {
					if (uitem_split.id == single_uitem.id) {
						if (uitem_split.level > single_uitem.level) {
							uitem_split.level_diff = uitem_split.level - single_uitem.level;
						} else {
							uitem_split.points_add = uitem_split.points - single_uitem.points;
						}
						UIProfileMain.OutfitWearItems.UpdateOutfit (uitem_split);
						break;
					}
				}
			}
			
			//показываем анимацию переоратинга в сундуке-панели. Если все ок, то затем нужно будет удалить вещи.
			StartCoroutine (JoinAnimation_(uitem_list));
		}
		
		
		public void ShowHideChest()
		{
			// The panel counts as shown while its local y is above -200.
			if (Chest_panel.transform.localPosition.y > -200f) {
				HideChest ();
			} else {
				ShowChest ();
			}
		}
		
		public void ShowChest()
		{
			// The character info panel is hidden only when it is fully opaque, and the big trophy
			// panel only when it is active.
			if (UIProfileMain.CharInfoAbout.Obj_panel_char_info.GetComponent<UIPanel>().alpha == 1f)
				UIProfileMain.inst.HideCharInfo();
			if (UIProfileMain.Trophies.Panel_BigTrophie.activeSelf)
				UIProfileMain.Trophies.HideBigPanel();
			
			AudioManager.PlaySound(AudioManager.SoundList.BagOpen);
			
			Chest_panel.SetActive(true);
			UIProfileMain.inst.IsShownInv = true;
			UIProfileMain.inst.TweenAnimation_move (Chest_panel, true);
			UIProfileMain.Trophies.Hide(false);
		}
		
		public void HideChest()
		{
			// Acts only when the panel has a TweenPosition that is more than 10% along and the
			// panel is more than 10% visible, so hiding an already hidden chest does nothing.
			if (Chest_panel.GetComponent<TweenPosition>() != null && Chest_panel.GetComponent<TweenPosition>().tweenFactor > 0.1f && Chest_panel.GetComponent<UIPanel>().alpha > 0.1f)
			{
				AudioManager.PlaySound(AudioManager.SoundList.BagClose);
				UIProfileMain.inst.TweenAnimation_move(Chest_panel, false);
				UIProfileMain.Trophies.Show(false);
				if (UIProfileMain.CharInfoAbout.Obj_panel_char_info.GetComponent<UIPanel>().alpha == 1f)
					UIProfileMain.inst.HideCharInfo();
				// When the inventory is not flagged as shown, the panel is made fully transparent
				// straight away instead of waiting for the tween.
				if (! UIProfileMain.inst.IsShownInv)
					Chest_panel.GetComponent<UIPanel>().alpha = 0f;
			}
		}
	}
}

/*
 * Drives the item details popup of the profile screen, for both worn equipment and items in the
 * chest. ShowItemInfo is the entry point: it fills names, stats and progress, and decides which of
 * the grind and rune upgrade buttons appear. It then calls InitInfo, which works out where the
 * item lives and sets up the primary action buttons. That means take-off for a worn item, or
 * reforge, throw, wear, open, use or mithril for a chest item. Last, ShowItemInfo sizes the
 * background from whichever buttons ended up active. ActivateObjBorder keeps one slot or chest
 * cell highlighted at a time and remembers its border colour so it can be restored on the next
 * selection.
 */
using UnityEngine;
using GameCore.Data;
using GameCore.Common;
using GameCore.Tools;
using GameCore.Tools.Memory;
using GameCore.UI.ShopMain;
using GameCore.UI.Tooltip;
using I2.Loc;


namespace GameCore.UI.ProfileMain
{
	/// <summary>
	/// MonoBehaviour attached alongside UIProfileMain. Its click handlers only queue requests
	/// through ActionManager and play sounds; the window itself never changes item data.
	/// </summary>
	public class UIProfileMain_ItemInfoWindow : MonoBehaviour
	{
		static UIProfileMain_ItemInfoWindow instValue;
		/// <summary>
		/// Lazily resolved accessor that fetches the component from UIProfileMain.inst's GameObject
		/// on first use and caches it. It therefore needs UIProfileMain.inst to exist before the
		/// first access.
		/// </summary>
		public static UIProfileMain_ItemInfoWindow inst
		{
			get
			{
				if(instValue == null)
				{
					instValue = UIProfileMain.inst.GetComponent<UIProfileMain_ItemInfoWindow>();
				}
				return instValue;
			}
		}

		public GameObject itemInfoFrame;
		public GameObject topBackground;
		public GameObject objReforgeIco;
		public UI2DSprite sprItemInfoImg;
		public UI2DSprite sprItemInfoRune;
		public UILabel labelItemMaxInfo;
		public UILabel labelDescription;
		public UIButton btnDestroy;
		public UIButton btnWearIt;
		public FENNOVO_ExtraButton btnUpgradeRune;
		public FENNOVO_ExtraButton btnUpgradeGrind;
		
		
		
		public UIButton Button_close_item_info;
		
		
		public GameObject Obj_panel_item_info;
		public TweenScale Obj_panel_item_info_TS;
		
		
		
		
		public UI2DSprite O_spr_item_quality;
		public UI2DSprite O_spr_item_grind;
		public UI2DSprite O_spr_item_mif;
		public UI2DSprite O_spr_item_rune;
		
		
		public UILabel L_item_name;
		public UILabel L_item_short_descr;
		public UILabel L_item_level;
		public UILabel L_item_stat;
		public UILabel L_item_null;
		
		public UILabel L_item_par_1;
		public UILabel L_item_par_2;
		public UILabel L_item_par_3;
		public UILabel L_item_par_4;
		public UILabel L_item_par_5;
		public UILabel L_item_par_6;
		
		public UILabel L_item_better;
		
		public GameObject item_info_params_root;



		/// <summary>
		/// Starts at -1 and is written only for non-empty items (item.id != 0), so after an empty
		/// slot is shown it still holds the previous real item's id.
		/// </summary>
		[System.NonSerialized]
		public int last_shown_item_id = -1;

		/// <summary>
		/// Written on every ShowItemInfo call, including empty slots, where the type id comes from
		/// the placeholder item.
		/// </summary>
		[System.NonSerialized]
		public int last_shown_type_id = -1;

		/// <summary>
		/// Cell whose Border2 sprite is currently forced to white, or null when nothing is
		/// highlighted.
		/// </summary>
		GameObject Obj_activated;
		/// <summary>
		/// Border2 colour the highlighted cell had before highlighting; it is put back when the
		/// highlight moves.
		/// </summary>
		Color Obj_activated_color;
		/// <summary>
		/// Cell matched by InitInfo for the shown item, either an outfit slot object or a chest
		/// entry's Obj. It stays null when the item is in neither list.
		/// </summary>
		GameObject Obj_pre_activated;
		
		/// <summary>
		/// Looks for the item first among the 8 worn outfit slots, then in the chest list, and
		/// configures btnWearIt/btnDestroy for whichever list it is found in. Only one branch runs:
		/// the chest search is skipped once a worn match sets Obj_pre_activated. If neither list
		/// contains the item, the buttons keep the defaults set here (destroy shown, wear hidden)
		/// and nothing is highlighted.
		/// </summary>
		public void InitInfo(UIProfileMain_WearItems.PanelData_item item)
		{
			// Clears any existing highlight first, so the previous cell's original border colour
			// is restored before a new one may be chosen at the end.
			ActivateObjBorder(null);
			UIProfileMain_ItemInfoWindow.inst.Obj_pre_activated = null;
			GeneralPrefs.SetObjActive(this.btnDestroy.gameObject, true);
			GeneralPrefs.SetObjActive(this.btnWearIt.gameObject, false);
			// Index k maps lastData.item[k] to objOutfits[k]; both are read for indices 0..7.
			for(int k = 0; k < 8; k++)
			{
				// Only equipment (type_id 1) can match a worn slot. Other types with the same id
				// fall through to the chest search.
				if (UIProfileMain.OutfitWearItems.lastData.item[k].id == item.id && item.type_id == 1)
				{
					this.itemInfoFrame.GetComponent<UI2DSprite>().bottomAnchor.absolute = -53;
					this.topBackground.GetComponent<UI2DSprite>().height = 190;
					GeneralPrefs.SetObjActive(this.objReforgeIco, false);
					Obj_pre_activated = UIProfileMain.OutfitWearItems.objOutfits[k];
					if(this.btnDestroy.gameObject.activeSelf)
					{
						this.btnDestroy.gameObject.SetActive(false);
					}
					if(!this.btnWearIt.gameObject.activeSelf)
					{
						this.btnWearIt.gameObject.SetActive(true);
					}
					this.btnWearIt.transform.Find("Label").GetComponent<UILabel>().text = ScriptLocalization.item_action_pulloff;
					// Handlers are cleared before each Add because the same button instance is
					// reused for every item shown. Without the Clear, one click would fire the
					// actions of every item viewed earlier.
					this.btnWearIt.onClick.Clear();
					// Copies the id into a local so the lambda captures the value for this call
					// rather than the whole item.
					var item_id = item.id;
					this.topBackground.GetComponent<UI2DSprite>().height = 190;
					// Take-off is refused with an error sound and a bag-full tooltip when
					// Player.highlight_chest_num equals 20. Otherwise it queues
					// ProfileMain_WearStripItem with false.
					EventDelegate.Add(this.btnWearIt.onClick, () => {
						//--- check bag full before strip. 
						if (Player.highlight_chest_num == 20)
						{
							AudioManager.PlaySound(AudioManager.SoundList.LoginError);
							UITooltip.Show(ScriptLocalization.tooltip_bag_full);
						}
						else
						{
							AudioManager.PlaySound(AudioManager.SoundList.ItemStrip);
							ActionManager.RequestClass_add(ActionManager.RequestTypes.ProfileMain_WearStripItem, false, item_id);
						}
					});
					UIProfileMain.inst.SetItemImg(this.sprItemInfoImg, item);
					this.labelItemMaxInfo.gameObject.SetActive(false);
					this.labelItemMaxInfo.transform.parent.GetComponent<UI2DSprite>().bottomAnchor.absolute = -53;
					// A rune_id of 0 hides the rune overlay. Otherwise the overlay shows only if
					// IconCollection returns a sprite for that id.
					if (item.rune_id == 0)
					{
						this.sprItemInfoRune.sprite2D = null;
						(this.sprItemInfoRune.gameObject).SetObjActive(false);
					} else {
						this.sprItemInfoRune.sprite2D = IconCollection.GetRuneSprite(item.rune_id);
						(this.sprItemInfoRune.gameObject).SetObjActive(this.sprItemInfoRune.sprite2D != null);
					}
					break;
				}
			}
			// Chest items must match on both id and type_id, since different item types can share
			// an id.
			if (Obj_pre_activated == null)
			{
				for(int i = 0; i < UIProfileMain.Chest.panel_data_chest.item_list.Count; i++)
				{
					Debug.Log("I = " + i);
					if(UIProfileMain.Chest.panel_data_chest.item_list[i].id == item.id && UIProfileMain.Chest.panel_data_chest.item_list[i].type_id == item.type_id)
					{
						var item_id = item.id;
						this.itemInfoFrame.GetComponent<UI2DSprite>().bottomAnchor.absolute = -53;
						this.topBackground.GetComponent<UI2DSprite>().height = 190;
						this.labelDescription.transform.localPosition = new Vector3(-110f, -112f, 0f);
						Obj_pre_activated = UIProfileMain.Chest.panel_data_chest.item_list[i].Obj;
						if(this.btnUpgradeRune.gameObject.activeSelf)
						{
							this.btnUpgradeRune.gameObject.SetActive(false);
						}
						if(this.btnUpgradeGrind.gameObject.activeSelf)
						{
							this.btnUpgradeGrind.gameObject.SetActive(false);
						}


						// can_reforge chooses which button plays the "Active" role. For example,
						// if can_reforge is true, btnWearIt becomes Active with the reforge label
						// and btnDestroy becomes Hidden. If it is false, the roles swap. The
						// can_trash and can_equip blocks below then reuse Hidden for their own
						// action.
						bool swap = item.can_reforge;
						Log.Write("swap = {0}", swap);
						UIButton Active = (swap) ? this.btnWearIt : this.btnDestroy;
						UIButton Hidden = (swap) ? this.btnDestroy : this.btnWearIt;
						// Hidden is switched off only when Active was inactive beforehand; if
						// Active was already showing, Hidden's state is left as it was.
						if(!Active.gameObject.activeSelf)
						{
							Active.gameObject.SetActive(true);
							Hidden.gameObject.SetActive(false);
						}
						Active.onClick.Clear();

						
						// The label is padded with leading spaces, and objReforgeIco is shown next
						// to it.
						if(item.can_reforge)
						{
							objReforgeIco.SetObjActive();
							Active.transform.Find("Label").GetComponent<UILabel>().text = "      " + ScriptLocalization.item_action_reforge;
							EventDelegate.Add(Active.onClick, () => {
								AudioManager.PlaySound(AudioManager.SoundList.GrindItem);
								ActionManager.RequestClass_add(
									ActionManager.RequestTypes.ProfileMain_JoinItem, 
									item_id
								);	
								// Queues ProfileMain_JoinItem with the item id, then sets
								// UIProfileMain.Chest.isOneItemGestroy to true.
								UIProfileMain.Chest.isOneItemGestroy = true;
							}); 						
						}	
						// A trashable item hides the reforge button and icon and reuses Hidden as
						// a throw button. It also shows labelItemMaxInfo and lowers its parent's
						// bottom anchor to -123; the else branch puts it back to -53.
						if (item.can_trash)
						{
							Debug.Log("can_trash " + Active.name);
							if (objReforgeIco.activeSelf)
							{
								objReforgeIco.SetActive(false);	
							}
							if (Active.gameObject.activeSelf)
							{
								Active.gameObject.SetActive(false);
							}	
							Hidden.gameObject.SetObjActive();
							Hidden.transform.Find("Label").GetComponent<UILabel>().text = ScriptLocalization.item_action_throw;
							this.labelItemMaxInfo.gameObject.SetActive(true);
							this.labelItemMaxInfo.transform.parent.GetComponent<UI2DSprite>().bottomAnchor.absolute = -123;
							Hidden.onClick.Clear();
							EventDelegate.Add(Hidden.onClick, () => {
								UITooltip.Show(ScriptLocalization.tooltip_item_dropped, this.gameObject.transform, 0f, 220f);
								AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
								ActionManager.RequestClass_add(
									ActionManager.RequestTypes.ProfileMain_DeleteItem, 
									item_id
								);
							});	
						}
						else
						{
							this.labelItemMaxInfo.transform.parent.GetComponent<UI2DSprite>().bottomAnchor.absolute = -53;
							this.labelItemMaxInfo.gameObject.SetActive(false);
						}
						
						
						// Runs after the can_trash block, so when both flags are set, Hidden ends
						// up labelled and wired for wearing (WearStripItem with true) and the
						// throw handler is cleared.
						if(item.can_equip)
						{
							Debug.Log("can_equip");
							if (Active.gameObject.activeSelf)
							{
								Active.gameObject.SetActive(false);
							}
							Hidden.gameObject.SetObjActive();
							if (objReforgeIco.activeSelf)
							{
								objReforgeIco.SetActive(false);
							}
							Hidden.transform.Find("Label").GetComponent<UILabel>().text = ScriptLocalization.item_action_wear;
							
							Hidden.onClick.Clear();
							EventDelegate.Add(Hidden.onClick, () => {
								AudioManager.PlaySound(AudioManager.SoundList.ItemWear);
								ActionManager.RequestClass_add(
									ActionManager.RequestTypes.ProfileMain_WearStripItem, 
									true, 
									item_id
								);	
							}); 
						}
						
						// For non-equipment the description label carries the text, and btnWearIt
						// is rewired per type. Type 5 gets the open label, types 6 and 9 the use
						// label, and any other type keeps the labels set above. btnDestroy is
						// always hidden at the end of this block.
						if (item.type_id != 1)
						{
							Log.Write("Item type = {0}", item.type_id);
							if (item.type_id == 5)
							{
								if (objReforgeIco.activeSelf)
								{
									objReforgeIco.SetActive(false);	
								}
								if (Active.gameObject.activeSelf)
								{
									Active.gameObject.SetActive(false);
								}	
								Hidden.gameObject.SetObjActive();
								Hidden.transform.Find("Label").GetComponent<UILabel>().text = ScriptLocalization.item_action_open;
								this.labelDescription.text = ScriptLocalization.item_chest_Descr;
							
							}
							if (item.type_id == 6)
							{
								objReforgeIco.SetObjActive(false);
								Active.gameObject.SetObjActive(false);
								Hidden.gameObject.SetObjActive();
								Hidden.transform.Find("Label").GetComponent<UILabel>().text = ScriptLocalization.item_action_use;
								this.labelDescription.text = ScriptLocalization.item_key_Descr;
							}
							// Every non-equipment type gets the OpenChest handler on btnWearIt,
							// with a flag that is true only for type 6. Type 9 replaces this
							// handler just below.
							this.btnWearIt.onClick.Clear();
							EventDelegate.Add(this.btnWearIt.onClick, () => {
								AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
								ActionManager.RequestClass_add(
									ActionManager.RequestTypes.ProfileMain_OpenChest, 
									item.type_id == 6, 
									item.id
								);	
							});
							// Type 9 also enlarges the frame and background and moves the
							// description down to make room for the longer text. Its handler
							// queues Shop_mifril instead of OpenChest.
							if (item.type_id == 9)
							{
								objReforgeIco.SetObjActive(false);
								Active.gameObject.SetObjActive(false);
								Hidden.gameObject.SetObjActive();
								Hidden.transform.Find("Label").GetComponent<UILabel>().text = ScriptLocalization.item_action_use;
								this.labelDescription.text = string.Format(ScriptLocalization.item_mifrill_description, 85);
								this.itemInfoFrame.GetComponent<UI2DSprite>().bottomAnchor.absolute = -150;
								this.labelDescription.transform.localPosition = new Vector3(-110f, -160f, 0f);
								this.topBackground.GetComponent<UI2DSprite>().height = 290;
								this.btnWearIt.transform.Find("Label").GetComponent<UILabel>().UpdateGeometry(1);
								this.btnWearIt.onClick.Clear();
								EventDelegate.Add(this.btnWearIt.onClick, () => { 
									AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
									ActionManager.RequestClass_add(
										ActionManager.RequestTypes.Shop_mifril, 
										item.type_id == 9, 
										item.id
									);	
								});
							}
							if (this.btnDestroy.gameObject.activeSelf)
							{
								this.btnDestroy.gameObject.SetActive(false);
							}
						}
						// Adding up * (target - y) sets only the y coordinate, to -401 when best
						// is 0 and -478 otherwise, keeping x and z.
						if (item.best == 0)
						{	
							this.btnDestroy.transform.localPosition = btnDestroy.transform.localPosition + Vector3.up * (-401 - this.btnDestroy.transform.localPosition.y);
						} else {
							this.btnDestroy.transform.localPosition = btnDestroy.transform.localPosition + Vector3.up * (-478 - this.btnDestroy.transform.localPosition.y);
						}
	
						// The icon and border colour are copied from the chest cell's own sprites,
						// so the popup matches the cell exactly.
						this.sprItemInfoImg.sprite2D = UIProfileMain.Chest.panel_data_chest.item_list[i].Obj.GetComponent<UI2DSprite>().sprite2D;

						(this.sprItemInfoImg.transform.Find("Border").GetComponent<UI2DSprite>().color) = UIProfileMain.Chest.panel_data_chest.item_list[i].Obj.transform.Find("Border").GetComponent<UI2DSprite>().color;
						if (item.rune_id == 0)
						{
							this.sprItemInfoRune.sprite2D = null;
							(this.sprItemInfoRune.gameObject).SetObjActive(false);
						} else {
							this.sprItemInfoRune.sprite2D = IconCollection.GetRuneSprite(item.rune_id);
							(this.sprItemInfoRune.gameObject).SetObjActive(this.sprItemInfoRune.sprite2D != null);
						}
						break;
					}
				}
			}
			// The highlight is applied only if the matched cell has a Border2 child, which
			// ActivateObjBorder reads unconditionally.
			if (Obj_pre_activated != null)
			{
				if (Obj_pre_activated.transform.Find("Border2") != null)
				{
					ActivateObjBorder(Obj_pre_activated);	
				}
			}
		}
		
		/// <summary>
		/// Fills the popup in this order: the count badge, then either the empty-slot layout (id 0)
		/// or the item layout, then the upgrade button layout and the background height. InitInfo
		/// runs from inside the item branch, after the upgrade buttons are placed and before the
		/// stat texts. For id 0 on another player's profile (static_panel_data.me false), the
		/// content setup is skipped, but the layout steps at the end still run.
		/// </summary>
		public void ShowItemInfo(UIProfileMain_WearItems.PanelData_item item)
		{
			this.last_shown_type_id = item.type_id;
			// Accumulates the background height. The checks near the end overwrite or subtract
			// from it in a fixed order, so each later check wins over the earlier ones.
			int back_balance = 420;
			
			Obj_panel_item_info_TS.transform.localScale = Vector3.one;			

			
			// The stack count badge is shown only for counts above 1, so a single item never shows
			// "1".
			this.sprItemInfoImg.transform.Find("count").gameObject.SetObjActive(item.count > 1);
			if(item.count > 1) 
			{
				this.sprItemInfoImg.transform.Find("count").GetComponent<UILabel>().text = item.count.ToString();
			}
			
			
		
			Debug.Log("item Id = " + item.id.ToString());
			// An id of 0 means an empty equipment slot. The popup then offers buying in the shop,
			// using the item's best_store_id, and shows zeroed stats with the slot's placeholder
			// text.
			if(item.id == 0)
			{
				
				labelDescription.gameObject.SetObjActive(false);
				if(UIProfileMain.static_panel_data.me)
				{
					SetAllButtons(false);
					objReforgeIco.SetObjActive(false);

					this.btnWearIt.transform.Find("Label").GetComponent<UILabel>().text = ScriptLocalization.item_buyInShop;
					this.btnWearIt.transform.Find("Label").GetComponent<UILabel>().ResetAndUpdateAnchors();
					this.btnWearIt.transform.Find("Label").GetComponent<UILabel>().UpdateGeometry(0);
					this.btnWearIt.onClick.Clear();
					var id_store = item.best_store_id;
					EventDelegate.Add(this.btnWearIt.onClick, () => {
						AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
						ActionManager.RequestClass_add(
							ActionManager.RequestTypes.Shop_OneItem_Store, 
							id_store
						);	
					});
						
                    GeneralPrefs.SetObjActive(this.btnWearIt.gameObject);
					this.sprItemInfoImg.sprite2D = UIProfileMain.ColorSpritePrefabCollection.sprItemEmpty;

					this.sprItemInfoRune.sprite2D = null;
					(sprItemInfoRune.gameObject).SetObjActive(false);
					this.sprItemInfoImg.transform.Find("Border").GetComponent<UI2DSprite>().color = UIProfileMain.ColorSpritePrefabCollection.colorNull;

					// Passing 0 makes SetComponentStat choose the "off" sprite and the text "0"
					// for grind, mithril and rune alike.
					SetComponentStat(0, this.O_spr_item_grind, this.L_item_par_4, UIProfileMain.ColorSpritePrefabCollection.sprGrind[1], UIProfileMain.ColorSpritePrefabCollection.sprGrind[0]);
					SetComponentStat(0, this.O_spr_item_mif, this.L_item_par_6, UIProfileMain.ColorSpritePrefabCollection.sprMifril[1], UIProfileMain.ColorSpritePrefabCollection.sprMifril[0]);
					SetComponentStat(0, this.O_spr_item_rune, this.L_item_par_5, IconCollection.GetRuneSprite(1), IconCollection.GetRuneSprite(0));



					
					L_item_name.text = ScriptLocalization.item_slot_emptySlot;
					L_item_name.color = StringTools.GetRarityColor (0);
					
					L_item_par_1.text = "0";
					L_item_par_2.text = "0";
					L_item_par_3.text = "0";
					if(L_item_short_descr.gameObject.activeSelf)
					{
						L_item_short_descr.gameObject.SetActive(false);
					}
					if(L_item_level.gameObject.activeSelf)
					{
						L_item_level.gameObject.SetActive(false);
					}
					if(L_item_stat.gameObject.activeSelf)
					{
						L_item_stat.gameObject.SetActive(false);
					}
					if(!L_item_null.gameObject.activeSelf)
					{
						L_item_null.gameObject.SetActive(true);
					}
					
					// slot_id is 1-based while objOutfits is 0-based: slot 1 highlights
					// objOutfits[0], and slot 8 highlights objOutfits[7].
					ActivateObjBorder(UIProfileMain.OutfitWearItems.objOutfits[item.slot_id-1]);
					L_item_null.text = GetNullSlotName(item.slot_id);
					this.labelItemMaxInfo.gameObject.SetActive(false);
					
					if(L_item_better.gameObject.activeSelf)
					{
						L_item_better.gameObject.SetActive(false);
					}
					
					UIProfileMain.inst.HideCharInfo();
					UIProfileMain.inst.TweenAnimation(Obj_panel_item_info, true, Obj_panel_item_info.GetComponent<UIPanel>().alpha, Obj_panel_item_info_TS);
				}
				
			} else {
				
				// All buttons start hidden on the owner's profile. The grind and rune logic below
				// and InitInfo then switch on only those that apply.
				if(UIProfileMain.static_panel_data.me)
				{
					SetAllButtons(false);
				}
				
				if(!L_item_short_descr.gameObject.activeSelf)
				{
					L_item_short_descr.gameObject.SetActive(true);
				}
				if(!L_item_level.gameObject.activeSelf)
				{
					L_item_level.gameObject.SetActive(true);
				}
				if(!L_item_stat.gameObject.activeSelf)
				{
					L_item_stat.gameObject.SetActive(true);
				}
				if(L_item_null.gameObject.activeSelf)
				{
					L_item_null.gameObject.SetActive(false);
				}

				this.last_shown_item_id = item.id;
				
				// Each shown upgrade button takes the next preset position from
				// M_V3_buttons_items. With both visible, grind takes index 0 and rune takes index
				// 1; with one, it takes index 0.
				int buttonsCount = 0;
				FENNOVO_ExtraButton button = btnUpgradeGrind;
				var id = item.id;
				button.onClick.Clear();
				EventDelegate.Add(button.onClick, () => {
					AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
					AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.1f);
					ActionManager.RequestClass_add(
						ActionManager.RequestTypes.Shop_Grind_OneItem, 
						id
					);	
				});
				Debug.Log("item.grind:"+item.grind);
				// The grind button is hidden only when item.grind equals 60, and shown for any
				// other value.
				if (item.grind != 60)
				{
					if (!button.gameObject.activeSelf)
					{
						button.gameObject.SetActive(true);
					}
					button.transform.localPosition = UIProfileMain.inst.M_V3_buttons_items[buttonsCount++];
				} else {
					if (button.gameObject.activeSelf)
					{
						button.gameObject.SetActive(false);
					}
				}
				
				button = btnUpgradeRune;
				button.onClick.Clear();
				EventDelegate.Add(button.onClick, () => {
					AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
					AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.1f);
					ActionManager.RequestClass_add(
						ActionManager.RequestTypes.Shop_Rune_FromProfile, 
						item.id
					);	
				});
		// The rune button requires UIShopMain.Is_rune_on and a rune_id below 5. Its label says
		// install for rune_id 0 and upgrade for 1 to 4.
		if (UIShopMain.Is_rune_on == true && item.rune_id < 5){
						if (!button.gameObject.activeSelf)
						{
							button.gameObject.SetActive(true);
						}
						button.transform.localPosition = UIProfileMain.inst.M_V3_buttons_items[buttonsCount++];
						if (item.rune_id == 0)
						{
							button.transform.Find("label").GetComponent<UILabel>().text = ScriptLocalization.item_rune_install;
						} else {
							button.transform.Find("label").GetComponent<UILabel>().text = ScriptLocalization.item_rune_upgrade;
						}
					} else {
						if (button.gameObject.activeSelf)
						{
							button.gameObject.SetActive(false);
						}
					}		
				
			
				// Called after the upgrade buttons are placed and before the stat texts, so
				// InitInfo can still hide btnUpgradeRune/btnUpgradeGrind for chest items.
				UIProfileMain.ItemInfoWindow.InitInfo(item);
				
				// GetQualitySprite takes quality - 1, so quality 1 maps to sprite index 0.
				// Non-equipment gets no quality sprite.
				if (item.type_id == 1)
				{
					O_spr_item_quality.sprite2D = IconCollection.GetQualitySprite (item.quality - 1);
				} else {
					O_spr_item_quality.sprite2D = null;
				}
				
				L_item_name.text = item.name;
				// A positive grind is appended to the name, so grind 3 yields the name followed by
				// " +3"; grind 0 shows the bare name.
				if (item.grind > 0)
				{
					L_item_name.text += " +" + item.grind.ToString();
				}

				L_item_name.transform.parent.parent.GetComponentInChildren<FENNOVO_TableFormat> ().SwitchTitleColorArmor(item.quality);

				// The short description is rarity (coloured) and slot, plus a green "+N" for the
				// best value when that value is above 0.
				if(item.best > 0)
				{
					L_item_short_descr.text = StringTools.GetRarityColor_string(item.quality, true)
						                        + StringTools.GetRarityString (item.quality) + "[616161], " 
						                        + StringTools.GetItemSlotString (item.slot_id) + " [00FF00]+" + item.best.ToString();
				} else {
					L_item_short_descr.text = StringTools.GetRarityColor_string(item.quality, true)
						                        + StringTools.GetRarityString (item.quality) + "[616161], " 
						                        + StringTools.GetItemSlotString (item.slot_id);
				}
				
				if(item.best > 0)
				{
					if(!L_item_better.gameObject.activeSelf)
					{
						L_item_better.gameObject.SetActive(true);
					}
					
					L_item_better.text = string.Format(ScriptLocalization.item_better, item.best.ToString());
					
					// When best is above 0, btnDestroy is hidden, overriding whatever InitInfo
					// set.
					GeneralPrefs.SetObjActive(this.btnDestroy.gameObject, false);		
				} else {
					if(L_item_better.gameObject.activeSelf)
					{
						L_item_better.gameObject.SetActive(false);
					}
				}
				
				// Attack, health and defense always go to par_1..par_3. Grind, ore_point and
				// rune_bonus go through SetComponentStat to par_4, par_6 and par_5 in that order.
				SetItemProgress(item);
				L_item_par_1.text = item.strength.ToString();
				L_item_par_2.text = item.health.ToString();
				L_item_par_3.text = item.defense.ToString();
				
				SetComponentStat(item.grind, this.O_spr_item_grind, this.L_item_par_4, UIProfileMain.ColorSpritePrefabCollection.sprGrind[1], UIProfileMain.ColorSpritePrefabCollection.sprGrind[0]);
				SetComponentStat(item.ore_point, this.O_spr_item_mif, this.L_item_par_6, UIProfileMain.ColorSpritePrefabCollection.sprMifril[1], UIProfileMain.ColorSpritePrefabCollection.sprMifril[0]);
				SetComponentStat(item.rune_bonus, this.O_spr_item_rune, this.L_item_par_5, IconCollection.GetRuneSprite( 1), IconCollection.GetRuneSprite(0));
				

				UIProfileMain.inst.HideCharInfo();
				UIProfileMain.inst.TweenAnimation(Obj_panel_item_info, true, Obj_panel_item_info.GetComponent<UIPanel>().alpha, Obj_panel_item_info_TS);
				

				// On someone else's profile every action button is hidden at the end, after
				// InitInfo has configured them.
				if(!UIProfileMain.static_panel_data.me)
				{
					SetAllButtons(false);
				}
				
				labelDescription.gameObject.SetObjActive(item.type_id != 1);			// hidden when equipment is selected
				item_info_params_root.SetObjActive(item.type_id == 1); // hide, when other items selected
				L_item_short_descr.gameObject.SetObjActive(item.type_id == 1); // hide, when other items selected
				L_item_level.gameObject.SetObjActive(item.type_id == 1); // hide, when other items selected
				L_item_stat.gameObject.SetObjActive(item.type_id == 1); // hide, when other items selected
			}
			
			// Re-anchors the reforge icon inside btnWearIt after that button's label text may have
			// changed.
			this.btnWearIt.transform.Find("Reforge_ico").GetComponent<UI2DSprite>().ResetAndUpdateAnchors();

			if (L_item_better.gameObject.activeSelf)
			{
				back_balance = 500;
			}
			// A single visible upgrade button is widened to 480 and centred at x 0, while the
			// hidden one is parked at its usual spot. Otherwise both keep width 222 at x ±130.
			if (btnUpgradeRune.gameObject.activeSelf && !btnUpgradeGrind.gameObject.activeSelf)
			{
				btnUpgradeRune.GetComponent<UI2DSprite>().width = 480;
				btnUpgradeRune.transform.localPosition = new Vector3(0,0,0);
				btnUpgradeGrind.transform.localPosition = new Vector3(130,0,0);
				btnUpgradeGrind.GetComponent<UI2DSprite>().width = 222;
				back_balance = 600;
			} else
				if (!btnUpgradeRune.gameObject.activeSelf && btnUpgradeGrind.gameObject.activeSelf)
				{
					btnUpgradeGrind.GetComponent<UI2DSprite>().width = 480;
					btnUpgradeRune.GetComponent<UI2DSprite>().width = 222;
					btnUpgradeRune.transform.localPosition = new Vector3(-130,0,0);
					btnUpgradeGrind.transform.localPosition = new Vector3(0,0,0);
					back_balance = 600;
				}else {
					btnUpgradeGrind.GetComponent<UI2DSprite>().width = 222;
					btnUpgradeGrind.transform.localPosition = new Vector3(130,0,0);
					btnUpgradeRune.GetComponent<UI2DSprite>().width = 222;
					btnUpgradeRune.transform.localPosition = new Vector3(-130,0,0);
				}
			// Worked example: wear button visible, grind only, equipment params shown. The height
			// goes 420, then 600 from the grind-only branch, then 505 here, and stays 505 through
			// the next checks. The background's y becomes (370 + 505) / 2 = 437.5.
			if (btnDestroy.gameObject.activeSelf || btnUpgradeRune.gameObject.activeSelf || btnUpgradeGrind.gameObject.activeSelf)
			{
				back_balance = 505;
			}
			if (!btnUpgradeRune.gameObject.activeSelf && !btnUpgradeGrind.gameObject.activeSelf)
			{
				back_balance = 435;
			}
			// With no wear/action button, 20 is taken off and btnDestroy is also forced off.
			if (!btnWearIt.gameObject.activeSelf)
			{
				back_balance = back_balance - 20;
				btnDestroy.gameObject.SetActive(false);
			}

			// Removes 135 when the equipment stats block is hidden, which ShowItemInfo does for
			// any type_id other than 1 with a non-zero id.
			if (!item_info_params_root.activeSelf) {
				back_balance = back_balance - 135;
			}
			// The multiplication happens before the division, so this is a Vector3 divided by 2 in
			// floats; half units such as 437.5 are kept.
			Obj_panel_item_info_TS.transform.Find ("background").transform.localPosition = Vector3.up * (370 + back_balance) / 2;

			// Re-sorts the panel's first grandchild after all the show and hide changes above, so
			// the vertical layout reflects the final set of active widgets.
			FENNOVO_VerticalSortingTool _FENNOVO = Obj_panel_item_info.transform.GetChild (0).GetChild (0).GetComponent<FENNOVO_VerticalSortingTool> ();
			_FENNOVO.SortItems ();
		}
		
		/// <summary>
		/// Moves the single white highlight to Obj_to_activate, or passes null to just clear it.
		/// The previous cell's saved Border2 colour is written back before the new cell's colour is
		/// saved, so only one cell is ever held white. The target must have a Border2 child.
		/// </summary>
		public void ActivateObjBorder(GameObject Obj_to_activate = null)
		{		
			
			if (Obj_activated != null)
			{
				Obj_activated.transform.Find("Border2").GetComponent<UI2DSprite>().color = Obj_activated_color;
				// Resets the saved colour to colorNull once it has been restored.
				Obj_activated_color = UIProfileMain.ColorSpritePrefabCollection.colorNull;
			}
			
			
						
			Obj_activated = Obj_to_activate;

			if (Obj_activated != null)
			{
				Obj_activated_color = Obj_to_activate.transform.Find("Border2").GetComponent<UI2DSprite>().color;

				Obj_activated.transform.Find("Border2").GetComponent<UI2DSprite>().color = Color.white;
			}

		}		//ActivateObjBorder
		
		/// <summary>
		/// Wires the close button to play the close sound and call UIProfileMain.inst.HideItemInfo.
		/// The Clear keeps repeated calls from stacking handlers.
		/// </summary>
		public void InitButtons()
		{
			Button_close_item_info.onClick.Clear();
			EventDelegate.Add(Button_close_item_info.onClick, () => {
				AudioManager.PlaySound(AudioManager.SoundList.Close);
				UIProfileMain.inst.HideItemInfo();
			});	
		}
		
		

		

		
		/// <summary>
		/// Sets all four action buttons (wear, destroy, rune and grind upgrade) to the same active
		/// state in one step.
		/// </summary>
		private void SetAllButtons(bool active)
		{
			GeneralPrefs.SetObjActive(this.btnWearIt.gameObject, active);
			GeneralPrefs.SetObjActive(this.btnDestroy.gameObject, active);
			GeneralPrefs.SetObjActive(this.btnUpgradeRune.gameObject, active);
			GeneralPrefs.SetObjActive(this.btnUpgradeGrind.gameObject, active);
		}


		
		
		/// <summary>
		/// Shows the On sprite and "+bonus" for any non-zero bonus, and the Off sprite and plain
		/// "0" for zero. For example, 4 gives the On sprite and "+4".
		/// </summary>
		private void SetComponentStat(int bonus, UI2DSprite Spr2D, UILabel Label, Sprite On, Sprite Off)
		{
			if(bonus == 0)
			{
				Spr2D.sprite2D = Off;
				Label.text = bonus.ToString();
			} else {
				Spr2D.sprite2D = On;
				Label.text = "+" + bonus.ToString();
			}
		}
		
		
		/// <summary>
		/// Writes the level as level/level_max, and the experience line as either the max text or a
		/// percentage of points toward points_next.
		/// </summary>
		private void SetItemProgress(UIProfileMain_WearItems.PanelData_item item)
		{
			L_item_level.text = UIProfileMain.ColorSpritePrefabCollection.colorGrayTag + string.Format(ScriptLocalization.item_level, "[[-]" + item.level.ToString() + UIProfileMain.ColorSpritePrefabCollection.colorGrayTag + "/" + item.level_max.ToString() + "][-]");	
			// ore_point is subtracted before comparing. For example, level 12 with ore_point 2 and
			// level_max 10 counts as maxed, because 12 - 2 = 10 is at least 10.
			if (item.level - item.ore_point >= item.level_max)
			{
				L_item_stat.text = UIProfileMain.ColorSpritePrefabCollection.colorGrayTag + string.Format(ScriptLocalization.item_exp, UIProfileMain.ColorSpritePrefabCollection.colorWhiteTag + " " + ScriptLocalization.main_max);
			} else {
				// Rounded to two decimals: 37 of 120 points gives 30.83.
				float percent = (float)System.Math.Round(100.0f * item.points/item.points_next, 2);
				// Rounding can reach 100 when points are just below points_next, so a
				// not-yet-maxed item shows 99.99 instead of 100.
				if (percent == 100) {
					percent = 99.99f;
				}
				L_item_stat.text = UIProfileMain.ColorSpritePrefabCollection.colorGrayTag + string.Format(ScriptLocalization.item_exp, "[-]" + percent.ToString() + ScriptLocalization.Get("%"));		
			}
						
			
		}
		
		
		/// <summary>
		/// Maps the 1-based equipment slot id (1 to 8) to the localized hint shown for an empty
		/// slot.
		/// </summary>
		private string GetNullSlotName(int slot_id)
		{
			switch(slot_id)
			{
			case 1:
				return ScriptLocalization.item_slot_helmDescr;
			case 2:
				return ScriptLocalization.item_slot_scapularDescr;
			case 3:
				return ScriptLocalization.item_slot_armorDescr;
			case 4:
				return ScriptLocalization.item_slot_glovesDescr;
			case 5:
				return ScriptLocalization.item_slot_pantsDescr;
			case 6:
				return ScriptLocalization.item_slot_bootsDescr;
			case 7:
				return ScriptLocalization.item_slot_righthandDescr;
			case 8:
				return ScriptLocalization.item_slot_lefthandDescr;
			// Any other slot id gets an empty string, which leaves the placeholder label blank.
			default:
				return string.Empty;
			}
		}
		
		
		
	}
}

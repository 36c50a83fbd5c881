/*
 * A Unity NGUI shop panel that lists one equipment set, or one single item, inside a scroll view
 * and sends buy requests through ActionManager. The set overload of Init_set_store builds a header
 * row with the set's mannequin and buy-all button, then a two-column grid of item rows through
 * AddItemElement, then an invisible spacer. Each click stores the clicked row in lastClickedItem.
 * SetBought and ItemBought later read that row to launch a flying icon toward the hero avatar. The
 * free-slot count in panel_items_data is checked before buying and reduced after each confirmed
 * purchase, and SetButtonBuy fills in each row's price.
 */
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;
using GameCore.Tools.Memory;
using GameCore.UI;
using GameCore.UI.ShopMain;
using I2.Loc;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class UIShopMain_sets : MonoBehaviour
{
	public UIShopMain MainScr;

	public UIScrollView Scroll;

	public GameObject Item;

	public GameObject Item_main;

	public GameObject Item_items;

	public GameObject screen_item_info;

	[SerializeField]
	private GameObject animIconPrefab;

	/// <summary>
	/// Row whose sprite the purchase animation starts from. It is set on click, before the purchase
	/// is confirmed, so SetBought and ItemBought need a click to have set it first.
	/// </summary>
	private GameObject lastClickedItem;

	[SerializeField]
	private Transform heroAvatar;

	/// <summary>
	/// Keeps Awake's body to a single run, because Init_set_store also calls Awake by hand.
	/// </summary>
	private bool is_awaked;

	public float V_padding = 15f;

	public Sprite[] Spr_runes = new Sprite[5];

	public Sprite[] Spr_quality = new Sprite[5];

	public Sprite[] Spr_items = new Sprite[8];

	/// <summary>
	/// Number of coming frames on which Update resets the scroll position; each Init_set_store sets
	/// it to 2.
	/// </summary>
	private int V_reset_times;

	/// <summary>
	/// Data from the last set-store init, including the chest free-slot count that purchase clicks
	/// check and that purchases reduce.
	/// </summary>
	private UIShopMain.SetItemsData panel_items_data;

	/// <summary>
	/// Rows in creation order: index 0 is the set header or the single item, and grid item i is at
	/// i + 1. The click closures index into this list when they run.
	/// </summary>
	private List<GameObject> shopItems = new List<GameObject>();

	/// <summary>
	/// Gold price and set id kept from the last set init for BuyAllSet.
	/// </summary>
	private int buyAllSetGoldTry;

	private int buyAllSetId;

	/// <summary>
	/// Time of the last accepted single-item buy click, used to ignore repeat clicks within one
	/// second.
	/// </summary>
	private float Last_press_time;

	public UIShopMain_ShowSets showSets;

	private Color colorOfQuality = Color.white;

	/// <summary>
	/// Buy-all button of the header row, passed to showSets so the set preview can show it.
	/// </summary>
	private GameObject setButtonBuy;

	private void Awake()
	{
		if (is_awaked)
		{
			return;
		}
		is_awaked = true;
	}

	private void Update()
	{
		// The post-decrement runs every frame, but the reset happens only while the count was
		// positive, so two frames after each init.
		if (V_reset_times-- > 0)
		{
			Scroll.ResetPosition();
		}
	}

	/// <summary>
	/// Order matters: old rows are cleared and shopItems is reset before new rows are added, so
	/// that shopItems indexes match the index values captured by AddItemElement.
	/// </summary>
	public void Init_set_store(UIShopMain.SetItemsData items_data)
	{
		Log.Write("ShopMain_sets.Init_set_store");
		Awake();
		SetNull();
		float y = 0f;
		panel_items_data = items_data;
		GameObject gameObject = NGUITools.AddChild(Scroll.transform.Find("Table").gameObject, Item_main);
		if (!gameObject.activeSelf)
		{
			gameObject.SetActive(value: true);
		}
		gameObject.transform.localPosition = new Vector3(0f, -250f, 0f);
		// Clears handlers left on the template copy before adding BuyAllSet, so one click sends a
		// single request.
		gameObject.transform.Find("button_panel/Button").GetComponent<FENNOVO_ExtraButton>().onClick.Clear();
		ActionManager.Instance.GetComponent<FENNOVO_Armor_icons_pool>().Get_full_set(gameObject.transform.Find("ManekenPanel").Find("Maneken").GetComponent<UI2DSprite>(), items_data.id, Player.gender);
		GeneralPrefs.SetObjActive(gameObject.transform.Find("FG_panel/SaleBadge").gameObject, setActive: false);
		shopItems.Clear();
		shopItems.Add(gameObject);
		int id = items_data.id;
		int gold = items_data.price.gold;
		buyAllSetGoldTry = gold;
		buyAllSetId = id;
		setButtonBuy = gameObject.transform.Find("button_panel/Button").gameObject;
		gameObject.transform.Find("button_panel/Button").GetComponent<FENNOVO_ExtraButton>().onClick.Add(new EventDelegate(delegate
		{
			BuyAllSet();
		}));
		FENNOVOLabel buyAllLabel = gameObject.transform.Find("button_panel/Button/fennovo_label").GetComponent<FENNOVOLabel>();
		// Builds markup for the label object: centered localized text, a gold icon image, then the
		// gold price filled in by string.Format.
		string txt = string.Format("[center]" + ScriptLocalization.Get("shop.equip.buyAll") + " [img=18]/view/image/icons/gold.png[/img] {0} [/center]", items_data.price.gold);
		buyAllLabel.GenerateLabelObjects(txt);
		// Top of the item grid: the header's y minus half the template height minus the padding.
		// For example, with a height of 400 this is -250 - 200 - 15 = -465.
		float gridTop = gameObject.transform.localPosition.y - Item_main.GetComponent<UIWidget>().height / 2f - V_padding;
		for (int i = 0; i < items_data.items.Count; i++)
		{
			gameObject = AddItemElement(items_data.items[i], i, Item_items.transform.localPosition);
			// i / 2 is integer division, so items 0 and 1 share row 0, items 2 and 3 share row 1,
			// and so on.
			float row = i / 2;
			float side = ((float)i - row * 2f) * 2f - 1f;
			gameObject.transform.localPosition = new Vector3(0f - gameObject.transform.localPosition.x * side, gridTop - row * (gameObject.GetComponent<UI2DSprite>().height + V_padding), gameObject.transform.localPosition.z);
			y = gameObject.transform.localPosition.y;
			shopItems.Add(gameObject);
		}
		// Adds an empty, collider-less row 320 units below the last item to extend the scrollable
		// area. With no items, y stays 0 and the spacer sits at -320.
		GameObject spacer = NGUITools.AddChild(Scroll.transform.Find("Table").gameObject, Item);
		if (!spacer.activeSelf)
		{
			spacer.SetActive(value: true);
		}
		spacer.GetComponent<UI2DSprite>().depth = -10;
		spacer.GetComponent<UI2DSprite>().sprite2D = null;
		spacer.GetComponent<BoxCollider>().enabled = false;
		spacer.transform.localPosition = Item.transform.localPosition;
		spacer.transform.localPosition = new Vector3(spacer.transform.localPosition.x, y - 320f, spacer.transform.localPosition.z);
		spacer.transform.Find("Label").GetComponent<UILabel>().text = string.Empty;
		GeneralPrefs.SetObjActive(spacer.transform.Find("SaleBadge"), setActive: false);
		V_reset_times = 2;
		// Sets the drag scroller's extra top space to 0 for this layout.
		Scroll.GetComponent<FENNOVO_panel_drag_scroller>().Add_space_up = 0f;
	}

	public void BuyAllSet()
	{
		// Ignores calls while this panel is inactive.
		if (base.gameObject.activeSelf)
		{
			lastClickedItem = shopItems[0];
			// A whole set needs at least 8 free chest slots; SetBought subtracts the same 8.
			if (panel_items_data.V_chest_free_space < 8)
			{
				AudioManager.PlaySound(AudioManager.SoundList.LoginError);
				MainScr.speakBubbleAddmessage(ScriptLocalization.shop_speakBubble_fullBag);
			}
			else if (PaymentVerificator.CanPay(buyAllSetGoldTry, 0, 0))
			{
				// Only the sound depends on the player's gold; the request is sent whenever CanPay
				// passes.
				if (Player.gold >= buyAllSetGoldTry)
				{
					AudioManager.PlaySound(AudioManager.SoundList.Reward);
				}
				else
				{
					AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
				}
				ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Set_Store_BuySet, buyAllSetId);
			}
		}
	}

	/// <summary>
	/// Single-item variant: shows one row built by AddItemElement with index -1, so that row's
	/// closures read shopItems[0], which is this row.
	/// </summary>
	public void Init_set_store(UIShopMain.SetItemsData_items item_data)
	{
		Awake();
		SetNull();
		shopItems.Clear();
		GameObject New_obj = AddItemElement(item_data, -1, Vector3.zero);
		shopItems.Add(New_obj);
		if (!New_obj.activeSelf)
		{
			New_obj.SetActive(value: true);
		}
		// Copies the template position first, then replaces x and y while keeping only the
		// template z. For example, a height of 100 gives y = -115.
		New_obj.transform.localPosition = Item_items.transform.localPosition;
		New_obj.transform.localPosition = new Vector3(0f, -1f * (New_obj.GetComponent<UI2DSprite>().height + V_padding), New_obj.transform.localPosition.z);
		GeneralPrefs.SetObjActive(New_obj.transform.Find("SaleBadge").gameObject, item_data.isPromoSale);
		New_obj.transform.Find("Label_name").GetComponent<UILabel>().text = item_data.name;
		New_obj.transform.Find("Label_level").GetComponent<UILabel>().text = "[ " + item_data.level + "/" + item_data.level_max + " ]";
		New_obj.transform.Find("Label_quality").GetComponent<UILabel>().text = StringTools.GetRarityString(item_data.quality);
		New_obj.transform.Find("Spr_quality").GetComponent<UI2DSprite>().sprite2D = Spr_quality[item_data.quality - 1];
		New_obj.transform.Find("Spr").GetComponent<UI2DSprite>().sprite2D = ActionManager.Instance.GetComponent<FENNOVO_Armor_icons_pool>().Get_armor_icon(item_data.id);
		// Removes the buy handler that AddItemElement attached and replaces it with one that skips
		// the free-slot check but ignores clicks within one second of the last accepted one.
		New_obj.transform.Find("Button").GetComponent<FENNOVO_ExtraButton>().onClick.Clear();
		int item_id = item_data.id;
		int gold_try = item_data.price.gold;
		New_obj.transform.Find("Button").GetComponent<FENNOVO_ExtraButton>().onClick.Add(new EventDelegate(delegate
		{
			if ((double)(Time.time - Last_press_time) > 1.0)
			{
				if (PaymentVerificator.CanPay(gold_try, 0, 0))
				{
					lastClickedItem = New_obj;
					// The throttle time is updated only after CanPay passes, so a click rejected
					// by CanPay does not start the one-second wait.
					Last_press_time = Time.time;
					if (Player.gold >= gold_try)
					{
						AudioManager.PlaySound(AudioManager.SoundList.Reward);
					}
					else
					{
						AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
					}
					ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Set_Store_BuyOneItem, item_id);
				}
			}
		}));
		// Calls SetButtonBuy a second time; AddItemElement already filled this button from the
		// same price.
		SetButtonBuy(item_data.price, New_obj.transform.Find("Button"));
		V_reset_times = 2;
	}

	/// <summary>
	/// Creates a row under Table from the item template and fills its icon, texts, rarity colors
	/// and buy handlers. The icon and buy closures capture index and data, then look up
	/// shopItems[index + 1] when clicked.
	/// </summary>
	private GameObject AddItemElement(UIShopMain.SetItemsData_items data, int index, Vector3 position)
	{
		GameObject element = NGUITools.AddChild(Scroll.transform.Find("Table").gameObject, Item_items);
		element.transform.localPosition = position;
		// Adds the index to the object name, which the debug log in CreateItemAnimationEffect
		// prints.
		element.name = element.name + "_" + index;
		if (!element.activeSelf)
		{
			element.SetActive(value: true);
		}
		element.transform.Find("Spr").GetComponent<UI2DSprite>().sprite2D = ActionManager.Instance.GetComponent<FENNOVO_Armor_icons_pool>().Get_armor_icon(data.id);
		GeneralPrefs.SetObjActive(element.transform.Find("SaleBadge").gameObject, data.isPromoSale);
		element.transform.Find("Label_name").GetComponent<UILabel>().text = data.name;
		// A non-zero best value is shown as a green +best after the level, using NGUI color
		// markup.
		if (data.best == 0)
		{
			element.transform.Find("Label_level").GetComponent<UILabel>().text = "[ " + data.level + "/" + data.level_max + " ]";
		}
		else
		{
			element.transform.Find("Label_level").GetComponent<UILabel>().text = "[ " + data.level + "/" + data.level_max + " ] [00FF00]+" + data.best;
		}
		element.transform.Find("Label_quality").GetComponent<UILabel>().text = StringTools.GetRarityString(data.quality);
		// Quality is used as a 1-based index, so it must be at least 1 and at most the array
		// length (5 by default).
		element.transform.Find("Spr_quality").GetComponent<UI2DSprite>().sprite2D = Spr_quality[data.quality - 1];
		element.transform.Find("Spr/Border").GetComponent<UI2DSprite>().color = StringTools.GetRarityColor(data.quality);
		element.transform.Find("Label_name").GetComponent<UILabel>().color = StringTools.GetRarityColor(data.quality);
		element.transform.Find("Label_quality").GetComponent<UILabel>().color = StringTools.GetRarityColor(data.quality);
		UIButton iconButton = element.transform.Find("Spr").GetComponent<UIButton>();
		iconButton.onClick.Clear();
		iconButton.onClick.Add(new EventDelegate(delegate
		{
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			lastClickedItem = shopItems[index + 1];
			ItemInfoShow(data);
		}));
		element.transform.Find("Button").GetComponent<FENNOVO_ExtraButton>().onClick.Clear();
		SetButtonBuy(data.price, element.transform.Find("Button"));
		element.transform.Find("Button").GetComponent<FENNOVO_ExtraButton>().onClick.Add(new EventDelegate(delegate
		{
			// A single item needs at least one free chest slot.
			if (panel_items_data.V_chest_free_space < 1)
			{
				AudioManager.PlaySound(AudioManager.SoundList.LoginError);
				MainScr.speakBubbleAddmessage(ScriptLocalization.shop_speakBubble_fullBag);
			}
			else if (PaymentVerificator.CanPay(data.price.gold, 0, 0))
			{
				lastClickedItem = shopItems[index + 1];
				if (Player.gold >= data.price.gold)
				{
					AudioManager.PlaySound(AudioManager.SoundList.Reward);
				}
				else
				{
					AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
				}
				ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Set_Store_BuyOneItem, data.id);
			}
		}));
		return element;
	}

	/// <summary>
	/// Destroys every child of Table. Unity's Object.Destroy is deferred to the end of the frame,
	/// so the old rows still exist while the new ones are added during the same frame.
	/// </summary>
	private void SetNull()
	{
		foreach (Transform item in Scroll.transform.Find("Table"))
		{
			UnityEngine.Object.Destroy(item.gameObject);
		}
	}

	/// <summary>
	/// Handles a confirmed set purchase: frees the 8 reserved slots from the count, then animates
	/// from the last clicked row unless the set preview is open, in which case it hides the
	/// preview.
	/// </summary>
	public void SetBought(string text)
	{
		MainScr.speakBubbleAddmessage(text);
		panel_items_data.V_chest_free_space -= 8;
		UnityEngine.Debug.Log("Комплект куплен + " + showSets.isActive);
		if (!showSets.isActive)
		{
			CreateItemAnimationEffect();
		}
		else
		{
			showSets.InitHide();
		}
	}

	/// <summary>
	/// Handles a confirmed single-item purchase. The slot count is reduced only when set data
	/// exists, because the single-item init does not set it. The flying icon starts from the "Spr"
	/// child of lastClickedItem.
	/// </summary>
	public void ItemBought(string text)
	{
		UnityEngine.Debug.Log("Получено сообщение о покупке: " + text);
		MainScr.speakBubbleAddmessage(text);
		if (panel_items_data != null)
		{
			panel_items_data.V_chest_free_space--;
		}
		GameObject iconObject = NGUITools.AddChild(base.gameObject, animIconPrefab);
		iconObject.SetActive(value: true);
		UI2DSprite sourceSprite = lastClickedItem.transform.Find("Spr").GetComponent<UI2DSprite>();
		bool flip = false;
		iconObject.transform.position = sourceSprite.transform.position;
		UIShopItemAnimatedIcon animatedIcon = iconObject.GetComponent<UIShopItemAnimatedIcon>();
		animatedIcon.Init(sourceSprite, flip);
		// The icon flies to the hero avatar's local position, read from the serialized heroAvatar
		// transform.
		animatedIcon.Play(heroAvatar.localPosition);
	}

	private void CreateItemAnimationEffect()
	{
		GameObject iconObject = NGUITools.AddChild(base.gameObject, animIconPrefab);
		iconObject.SetActive(value: true);
		UI2DSprite sourceSprite;
		bool flip = false;
		// Only the set header row has a ManekenPanel, so a buy-all purchase animates the mannequin
		// with flip set, and item rows animate their icon.
		if (lastClickedItem.transform.Find("ManekenPanel") != null)
		{
			sourceSprite = lastClickedItem.transform.Find("ManekenPanel").Find("Maneken").GetComponent<UI2DSprite>();
			flip = true;
		}
		else
		{
			sourceSprite = lastClickedItem.transform.Find("Spr").GetComponent<UI2DSprite>();
		}
		UnityEngine.Debug.Log("lastClickedItem " + lastClickedItem.gameObject.name);
		iconObject.transform.position = sourceSprite.transform.position;
		UIShopItemAnimatedIcon animatedIcon = iconObject.GetComponent<UIShopItemAnimatedIcon>();
		animatedIcon.Init(sourceSprite, flip);
		animatedIcon.Play(heroAvatar.localPosition);
	}

	/// <summary>
	/// Fills a buy button's price: gold when gold &gt; 0, otherwise silver, including a price of
	/// zero gold. A positive old price hides the plain label and shows the old price with its line
	/// sprite. The sprites are read from a UIShopMain on the parent transform, so this panel must
	/// sit under one.
	/// </summary>
	public void SetButtonBuy(UIShopMain.PriceClass price, Transform Button)
	{
		if (price.gold > 0)
		{
			Button.Find("Label").GetComponent<UILabel>().text = ScriptLocalization.Get("clan.build.buy");
			Button.Find("Positioner").Find("Spr").GetComponent<UI2DSprite>().sprite2D = base.transform.parent.GetComponent<UIShopMain>().Spr_gold;
			Button.Find("Positioner").Find("Label").GetComponent<UILabel>().text = price.gold.ToString();
			if (price.old_gold > 0)
			{
				GeneralPrefs.SetObjActive(Button.Find("Label").gameObject, setActive: false);
				GeneralPrefs.SetObjActive(Button.Find("Positioner 2").gameObject, setActive: true);
				GeneralPrefs.SetObjActive(Button.Find("Spr_line").gameObject, setActive: true);
				Button.Find("Positioner 2").Find("Spr").GetComponent<UI2DSprite>().sprite2D = base.transform.parent.GetComponent<UIShopMain>().Spr_gold;
				Button.Find("Positioner 2").Find("Label").GetComponent<UILabel>().text = price.old_gold.ToString();
			}
			else
			{
				GeneralPrefs.SetObjActive(Button.Find("Label").gameObject, setActive: true);
				GeneralPrefs.SetObjActive(Button.Find("Positioner 2").gameObject, setActive: false);
				GeneralPrefs.SetObjActive(Button.Find("Spr_line").gameObject, setActive: false);
			}
		}
		else
		{
			// The silver branch sets the price and icon but leaves the Label text as it was.
			Button.Find("Positioner").Find("Spr").GetComponent<UI2DSprite>().sprite2D = base.transform.parent.GetComponent<UIShopMain>().Spr_silver;
			Button.Find("Positioner").Find("Label").GetComponent<UILabel>().text = price.silver.ToString();
			if (price.old_silver > 0)
			{
				GeneralPrefs.SetObjActive(Button.Find("Label").gameObject, setActive: false);
				GeneralPrefs.SetObjActive(Button.Find("Positioner 2").gameObject, setActive: true);
				GeneralPrefs.SetObjActive(Button.Find("Spr_line").gameObject, setActive: true);
				Button.Find("Positioner 2").Find("Spr").GetComponent<UI2DSprite>().sprite2D = base.transform.parent.GetComponent<UIShopMain>().Spr_silver;
				Button.Find("Positioner 2").Find("Label").GetComponent<UILabel>().text = price.old_silver.ToString();
			}
			else
			{
				GeneralPrefs.SetObjActive(Button.Find("Label").gameObject, setActive: true);
				GeneralPrefs.SetObjActive(Button.Find("Positioner 2").gameObject, setActive: false);
				GeneralPrefs.SetObjActive(Button.Find("Spr_line").gameObject, setActive: false);
			}
		}
		// Both positioners are re-laid out after their texts change, so the icon and amount stay
		// aligned with the new text width.
		Button.Find("Positioner").GetComponent<FENNOVO_WidgetPositioner>().UpdatePositions();
		Button.Find("Positioner 2").GetComponent<RIU_widget_positioner>().UpdatePos();
	}

	/// <summary>
	/// Opens the item info popup, fills its name, level, slot, stats and price, and rebinds its buy
	/// button to this item.
	/// </summary>
	private void ItemInfoShow(UIShopMain.SetItemsData_items item)
	{
		GeneralPrefs.SetObjActive(screen_item_info.gameObject, setActive: true);
		Transform background = screen_item_info.transform.Find("TweenScale").Find("background");
		UILabel nameLabel = background.Find("name").GetComponent<UILabel>();
		UILabel levelLabel = background.Find("label_level").GetComponent<UILabel>();
		UILabel aboutLabel = background.Find("label_about").GetComponent<UILabel>();
		UI2DSprite qualityIcon = aboutLabel.transform.Find("Ico").GetComponent<UI2DSprite>();
		Transform anchor = background.Find("Anchor");
		UILabel strengthLabel = anchor.Find("param_1/param").GetComponent<UILabel>();
		UILabel healthLabel = anchor.Find("param_2/param").GetComponent<UILabel>();
		UILabel defenseLabel = anchor.Find("param_3/param").GetComponent<UILabel>();
		UI2DSprite itemIcon = background.Find("Ico").GetComponent<UI2DSprite>();
		UI2DSprite iconBorder = background.Find("Ico/Border").GetComponent<UI2DSprite>();
		UILabel betterItemLabel = background.Find("Label_better_item").GetComponent<UILabel>();
		FENNOVO_ExtraButton buyButton = background.Find("Button_buy_it").GetComponent<FENNOVO_ExtraButton>();
		nameLabel.text = StringTools.GetRarityColor_string(item.quality, true) + item.name + "[-]";
		// NGUI color markup: the current level in the default color, then a grey slash and
		// maximum; the result fills the localized level format.
		string levelText = $"[[-]{item.level}[999999]/{item.level_max}][-]";
		levelLabel.text = string.Format("[999999]" + ScriptLocalization.item_level, levelText);
		aboutLabel.text = StringTools.GetRarityColor_string(item.quality, true) + StringTools.GetRarityString(item.quality) + "[616161], " + StringTools.GetItemSlotString(item.place);
		qualityIcon.sprite2D = Spr_quality[item.quality - 1];
		strengthLabel.text = item.strength.ToString();
		healthLabel.text = item.health.ToString();
		defenseLabel.text = item.defense.ToString();
		itemIcon.sprite2D = ActionManager.Instance.GetComponent<FENNOVO_Armor_icons_pool>().Get_armor_icon(item.id);
		iconBorder.color = StringTools.GetRarityColor(item.quality);
		FENNOVO_WidgetPositioner pricePositioner = background.Find("Button_buy_it/Positioner").GetComponent<FENNOVO_WidgetPositioner>();
		pricePositioner.transform.Find("price").GetComponent<UILabel>().text = item.price.gold.ToString();
		// Label sizes are refreshed before UpdatePositions so the positioner lays out with the new
		// text widths.
		pricePositioner.transform.Find("price").GetComponent<UILabel>().UpdateNGUIText();
		pricePositioner.labelPrev.text = ScriptLocalization.Get("clan.build.buy") + " ";
		pricePositioner.labelPrev.UpdateNGUIText();
		pricePositioner.UpdatePositions();
		if (item.best > 0)
		{
			betterItemLabel.text = string.Format(ScriptLocalization.item_better, "+" + item.best);
			GeneralPrefs.SetObjActive(betterItemLabel.gameObject, setActive: true);
		}
		else
		{
			GeneralPrefs.SetObjActive(betterItemLabel.gameObject, setActive: false);
		}
		buyButton.onClick.Clear();
		buyButton.onClick.Add(new EventDelegate(delegate
		{
			// The slot check is skipped when there is no set data, as when only the single-item
			// view was opened.
			if (panel_items_data != null && panel_items_data.V_chest_free_space < 1)
			{
				AudioManager.PlaySound(AudioManager.SoundList.LoginError);
				MainScr.speakBubbleAddmessage(ScriptLocalization.shop_speakBubble_fullBag);
			}
			else if (PaymentVerificator.CanPay(item.price.gold, 0, 0))
			{
				if (Player.gold >= item.price.gold)
				{
					AudioManager.PlaySound(AudioManager.SoundList.Reward);
				}
				else
				{
					AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
				}
				ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Set_Store_BuyOneItem, item.id);
				// The popup closes only when a request is sent; when the bag is full or CanPay
				// fails, it stays open.
				GeneralPrefs.SetObjActive(screen_item_info.gameObject, setActive: false);
			}
		}));
	}

	public void ItemInfoClose()
	{
		AudioManager.PlaySound(AudioManager.SoundList.Close);
		screen_item_info.gameObject.SetActive(value: false);
	}

	/// <summary>
	/// Opens the set preview with the avatar, buy-all button and name from the last set init, so
	/// that init must have run first.
	/// </summary>
	public void ShowSet()
	{
		AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
		showSets.InitShow(panel_items_data.avatar, setButtonBuy, panel_items_data.name);
	}
}

using System.Collections.Generic;
using System.Reflection;
using GameCore;
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.Tools;
using GameCore.UI;
using GameCore.UI.AmuletComparison;
using GameCore.UI.Animations;
using GameCore.UI.Common;
using GameCore.UI.Gold;
using GameCore.UI.GoldBySilver;
using GameCore.UI.GoldLairGold;
using GameCore.UI.MainMenu;
using GameCore.UI.Shop;
using GameCore.UI.ShopMain;
using GameCore.UI.Maniken;
using GameCore.UI.Training;
using Host;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds its own Game and disposes it at the end of its using block, so no screen state
/// carries over from one test to the next.
/// </summary>
public class ShopTests
{

    /// <summary>
    /// Uses the "shop" reply folder by default; the error tests pass "shop/errors" so that the same
    /// requests get error replies instead.
    /// </summary>
    static Game Open(string replies = "shop")
    {
        return new Game(replies);
    }

    // The rows that the shop's scroll shows now (the screen's parts build them under "Table").
    static List<Transform> Rows(UIScrollView scroll)
    {
        // Takes every child of "Table", active or not, so a count includes rows that a screen has
        // hidden.
        var rows = new List<Transform>();
        // Enumerating a Transform yields its direct children only; rows nested deeper are not
        // counted.
        foreach (Transform row in scroll.transform.Find("Table"))
            rows.Add(row);
        return rows;
    }

    // A tap on a row of the main scroll: runs what its button runs.
    static void Tap(Transform row)
    {
        // Runs the row's UIButton onClick delegates directly, without any input or hit test, so a
        // row that is covered or disabled on screen still reacts.
        EventDelegate.Execute(row.GetComponent<UIButton>().onClick);
    }

    // A tap on a row's own buy/choose button.
    static void TapButton(Transform row)
    {
        // The row must have a child named "Button" carrying a FENNOVO_ExtraButton; otherwise Find
        // or GetComponent returns null and the call throws.
        EventDelegate.Execute(row.Find("Button").GetComponent<FENNOVO_ExtraButton>().onClick);
    }

    static Transform Row(UIShopMain shop, string label)
    {
        // List.Find returns null when no row's label matches exactly, and the Tap that follows
        // then throws a NullReferenceException, so a renamed category fails the test at the tap.
        return Rows(shop.Scene_main.Scroll).Find(r => r.Find("Label").GetComponent<UILabel>().text == label);
    }

    static void ToShop(Game game)
    {
        Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
        // Goes through the main menu's own shop button so that the shop opens as the player
        // reaches it, with its categories request.
        game.Screen<UIMainMenu>().OnShop();
        Assert.True(game.RunUntilState(StateMachine.GameState.Shop_main));
    }

    // Waits until the shop screen shows that part and the queue is done; old rows go at the end of
    // a frame, so a few more frames run.
    static bool Shows(Game game, UIShopMain.SceneType type)
    {
        // Both conditions must hold at once: the shop can switch its part before the queue has
        // drained, and rows are built only from the handled reply.
        bool shown = game.Scene.RunUntil(() => game.Screen<UIShopMain>().GetThisType == type && ActionManager.List_requests.Count == 0, 10f);
        // The predicate is never true, so this only runs frames for 0.5 seconds and its result is
        // ignored; the value returned is the one from the wait before it.
        game.Scene.RunUntil(() => false, 0.5f);
        return shown;
    }

    // The children shown (a screen hides the rows it keeps for later).
    static List<Transform> Shown(Transform parent)
    {
        var shown = new List<Transform>();
        // Checks activeSelf rather than activeInHierarchy, so a child counts as shown even while
        // its parent is hidden.
        foreach (Transform child in parent)
            if (child.gameObject.activeSelf)
                shown.Add(child);
        return shown;
    }

    // Whether an error popup with that text is up (ActionManager.ShowError).
    static bool Popup(Game game, string text)
    {
        // Looks only at the direct children of the ActionManager's UI_root, where the popup is
        // expected to sit.
        foreach (Transform child in game.Scene.Main.GetComponent<ActionManager>().UI_root.transform)
        {
            // GetComponentInChildren also checks the child itself, and only the first label found
            // is compared, so a popup whose first label holds other text is not matched.
            UILabel label = child.GetComponentInChildren<UILabel>();
            if (label != null && label.text == text)
                return true;
        }
        return false;
    }

    /// <summary>
    /// The categories come from the reply: rune and grind are turned on and ability is off, and the
    /// row count checks that only the enabled ones are listed.
    /// </summary>
    [Fact]
    public void TheShopButtonOpensTheShopWithTheServersCategories()
    {
        using (var game = Open())
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

            game.Screen<UIMainMenu>().OnShop();

            Assert.True(game.RunUntilState(StateMachine.GameState.Shop_main));
            UIShopMain shop = game.Screen<UIShopMain>();
            Assert.Equal("Shop", shop.Label_main.text);
            Assert.Equal(UIShopMain.SceneType.Main, shop.GetThisType);
            // These are static flags set from the categories reply, so they are read from the
            // class rather than from the screen instance.
            Assert.True(UIShopMain.Is_rune_on);
            Assert.True(UIShopMain.Is_grind_on);
            Assert.False(UIShopMain.Is_ability_on);
            // cloth, amulet, training (always), runes, blacksmith, premium, gold (always)
            Assert.Equal(7, Rows(shop.Scene_main.Scroll).Count);
        }
    }

    /// <summary>
    /// Walks three levels of the main scroll (quality, set list, one set), then buys the whole set
    /// from the fitting room.
    /// </summary>
    [Fact]
    public void EquipmentSetsGoFromQualityToSetsToTheSetsItemsAndTheSetIsBought()
    {
        using (var game = Open())
        {
            ToShop(game);
            UIShopMain shop = game.Screen<UIShopMain>();

            Tap(Row(shop, "Equipment"));
            // Every level replaces the rows under the same scroll, so Shows waits for the part's
            // type and for the old rows to go before counting.
            Assert.True(Shows(game, UIShopMain.SceneType.Sets));
            Assert.Equal(2, Rows(shop.Scene_main.Scroll).Count);

            Tap(Row(shop, "Common"));
            Assert.True(Shows(game, UIShopMain.SceneType.Set_Num));
            // Set 4 is never listed.
            List<Transform> sets = Rows(shop.Scene_main.Scroll);
            Assert.Equal(2, sets.Count);

            Tap(sets[0]);
            Assert.True(Shows(game, UIShopMain.SceneType.Set_store));
            // EndsWith is used because the title has more text in front of the set's name.
            Assert.EndsWith("Iron Guard", shop.Label_main.text);
            // the set block, its two items and the blank end row
            Assert.Equal(4, Rows(shop.Scene_sets.Scroll).Count);

            // The fitting room shows the set on the hero; its copy of the buy button closes it and
            // then buys the set.
            shop.Scene_sets.ShowSet();
            // ShowSet opens the fitting room, and the wait on isActive covers the time it takes to
            // appear.
            UIShopMain_ShowSets room = shop.Scene_sets.showSets;
            Assert.True(game.Scene.RunUntil(() => room.isActive, 10f));
            Assert.Equal("Iron Guard", room.labelName.text);
            // set.json: 98_0_0_0_102_0_0_0_0_avatar0.png, a man in helm 98 and hip 102.
            UIManikenNGUI man = room.maniken.maniken_man;
            Assert.True(man.gameObject.activeSelf);
            Assert.Equal("98_helm", man.helm_armor.sprite2D.name);
            Assert.Equal("102_hip", man.hip_armor.sprite2D.name);
            // The room's first hidden child holds the copied buy button; running it both closes
            // the room and sends the purchase.
            EventDelegate.Execute(room.hideObject.transform.GetChild(0).GetComponent<FENNOVO_ExtraButton>().onClick);
            Assert.True(game.Scene.RunUntil(() => shop.speakBubble.label.text == "The set is yours", 10f));
            Assert.False(room.isActive);
            // Gold goes from the 250 the other tests show untouched down to 150, the 100 that the
            // equipment set view lists as Iron Guard's price.
            Assert.Equal(150L, Player.gold);
        }
    }

    /// <summary>
    /// Buys a rune for the first item and checks that the item row itself shows the new bonus once
    /// the reply has come.
    /// </summary>
    [Fact]
    public void RunesListTheItemsThenTheRunesForOneAndABoughtRuneGoesIntoTheItem()
    {
        using (var game = Open())
        {
            ToShop(game);
            UIShopMain shop = game.Screen<UIShopMain>();

            Tap(Row(shop, "Runes"));
            Assert.True(Shows(game, UIShopMain.SceneType.Rune_items));
            // the two items and the description
            List<Transform> items = Rows(shop.Scene_main.Scroll);
            Assert.Equal(3, items.Count);

            // Uses the row's own button rather than the row's tap, because that button is what
            // moves on to the item's runes.
            TapButton(items[0]);
            Assert.True(Shows(game, UIShopMain.SceneType.Rune_runes));
            // the item, its two runes and the description
            List<Transform> rows = Rows(shop.Scene_main.Scroll);
            Assert.Equal(4, rows.Count);

            TapButton(rows[2]);
            // The item row is kept from the list taken before the purchase; the test expects that
            // same row to be updated in place rather than rebuilt.
            Transform item = rows[0];
            Assert.True(game.Scene.RunUntil(() => item.Find("Label_rune_bonus").GetComponent<UILabel>().text == "+6", 10f));
            // 250 - 20 = 230: the rune cost twenty gold.
            Assert.Equal(230L, Player.gold);
        }
    }

    /// <summary>
    /// The amulet part shows its quality, current stat and next step; buying raises the quality
    /// from 3 to 4 and costs 30 gold (250 - 30 = 220).
    /// </summary>
    [Fact]
    public void TheAmuletShowsItsBonusesAndTheNextLevelsAndIsUpgradedForGold()
    {
        using (var game = Open())
        {
            ToShop(game);
            UIShopMain shop = game.Screen<UIShopMain>();
            UIShopMain_amulet amulet = shop.Scene_amulet;

            Tap(Row(shop, "Amulet"));
            Assert.True(Shows(game, UIShopMain.SceneType.Amulet));
            Assert.Equal("3", amulet.L_quality.text);
            Assert.Equal("12", amulet.L_stat.text);
            Assert.Equal("+3", amulet.L_stat_next.text);
            // The bonus list's second label repeats the current stat, 12.
            Assert.Equal("12", amulet.labelParamParams.listOfLabels[1].text);

            EventDelegate.Execute(amulet.Btn_buy.onClick);
            Assert.True(game.Scene.RunUntil(() => amulet.L_quality.text == "4", 10f));
            // The next step stays at +3 after the upgrade, so the test expects the same step in
            // the reply for quality 4.
            Assert.Equal("+3", amulet.L_stat_next.text);
            Assert.Equal(220L, Player.gold);
        }
    }

    /// <summary>
    /// Training's strength row shows level 2/10 and +10; one paid step moves it to 3/10 and +15,
    /// paid for in silver.
    /// </summary>
    [Fact]
    public void TrainingShowsTheThreeStatsAndAStatIsTrainedForSilver()
    {
        using (var game = Open())
        {
            ToShop(game);
            UIShopMain shop = game.Screen<UIShopMain>();
            Transform strength = shop.Scene_training.Tab_str.transform;

            Tap(Row(shop, "Training"));
            Assert.True(Shows(game, UIShopMain.SceneType.Training));
            // The "[-]" in the text closes an NGUI colour tag, so the label's colour markup is
            // part of the expected text.
            Assert.Equal("Strength [-]+10", strength.Find("Label_1").GetComponent<UILabel>().text);
            Assert.Equal("2/10", strength.Find("progress_bg/Label").GetComponent<UILabel>().text);
            Assert.Equal("4/10", shop.Scene_training.Tab_health.transform.Find("progress_bg/Label").GetComponent<UILabel>().text);

            // The strength tab's own button sends the training; the test then waits on the
            // progress label, which changes only when the reply is applied.
            EventDelegate.Execute(strength.Find("Button").GetComponent<FENNOVO_ExtraButton>().onClick);
            Assert.True(game.Scene.RunUntil(() => strength.Find("progress_bg/Label").GetComponent<UILabel>().text == "3/10", 10f));
            Assert.Equal("Strength [-]+15", strength.Find("Label_1").GetComponent<UILabel>().text);
            Assert.Equal(14800L, Player.silver);
        }
    }

    /// <summary>
    /// Opens premium and buys its second offer; the ServerLog is opened only around the purchase,
    /// so Has sees the requests made from that point on.
    /// </summary>
    [Fact]
    public void PremiumListsItsOffersAndAnOfferIsBought()
    {
        using (var game = Open())
        {
            ToShop(game);
            UIShopMain shop = game.Screen<UIShopMain>();
            UIShopMain_Premium premium = shop.Scene_premium;

            Tap(Row(shop, "Premium"));
            Assert.True(Shows(game, UIShopMain.SceneType.Premium));
            Assert.Equal("Premium", premium.Title.text);
            // The button label keeps its NGUI colour markup, and the expected text is compared
            // with it.
            Assert.Equal("[919192]7 days[-]", premium.button_labels[1].text);
            Assert.Equal("20", premium.buttons_buy[1].transform.Find("Positioner/Label").GetComponent<UILabel>().text);

            using (var server = new ServerLog())
            {
                EventDelegate.Execute(premium.buttons_buy[1].onClick);
                Assert.True(game.Scene.RunUntil(() => shop.speakBubble.label.text == "You bought premium package 2!", 10f));
                // Index 1 of buttons_buy sends id=2, and the whole logged line is compared,
                // including the empty query and the form.
                Assert.True(server.Has("POST /api/store/premium query={} form={id=2}"));
            }
        }
    }

    /// <summary>
    /// The blacksmith lists two items plus a description row; grinding the first raises its grind
    /// from nothing to +1 for silver.
    /// </summary>
    [Fact]
    public void TheBlacksmithListsTheItemsAndGrindsOneForSilver()
    {
        using (var game = Open())
        {
            ToShop(game);
            UIShopMain shop = game.Screen<UIShopMain>();

            Tap(Row(shop, "Blacksmith"));
            Assert.True(Shows(game, UIShopMain.SceneType.Grind));
            // the two items and the description
            List<Transform> items = Rows(shop.Scene_main.Scroll);
            Assert.Equal(3, items.Count);
            // The second item already has +2, while the first has none until it is ground.
            Assert.EndsWith("Iron Boots [-]+2", items[1].Find("Label_name").GetComponent<UILabel>().text);

            TapButton(items[0]);
            // Waits on the same captured row, since the test expects the grind reply to relabel
            // the existing row.
            Assert.True(game.Scene.RunUntil(() => items[0].Find("Label_name").GetComponent<UILabel>().text.EndsWith("Iron Helm [-]+1"), 10f));
            Assert.Equal(14900L, Player.silver);
        }
    }

    // The equipment shop's own screens (UIShopEquipment*): nothing in the game opens their first
    // one, so the test sends its request; from there the screens' own taps lead on.
    [Fact]
    public void TheEquipmentScreensGoFromCategoryToSetsToOneSet()
    {
        // This test builds its game directly rather than through Open, with the same "shop"
        // folder.
        using (var game = new Game("shop"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

            // Sends the request at once rather than through the queue, and the state change that
            // follows is the proof that the reply opened the screen.
            ActionManager.Request<ShopSetQualityRequest>().Send();
            Assert.True(game.RunUntilState(StateMachine.GameState.ShopEquipmentCategories));
            // the disabled category is left out
            List<Transform> categories = Shown(game.Screen<UIShopEquipmentCategories>().grid.transform);
            // The reply has a disabled category, and only the enabled one is active among the
            // grid's children.
            Assert.Single(categories);
            Assert.Equal("Common", categories[0].Find("Name").GetComponent<UILabel>().text);

            Tap(categories[0]);
            Assert.True(game.RunUntilState(StateMachine.GameState.ShopEquipmentSets));
            List<Transform> sets = Shown(game.Screen<UIShopEquipmentSets>().scroll_view.root.transform);
            Assert.Equal(3, sets.Count);
            Assert.Equal("Iron Guard", sets[0].GetComponent<UIShopEquipmentSet>().name_label.text);

            // The set's click handler is non-public, so it is invoked by reflection with no
            // arguments; if the method were renamed, GetMethod would return null and Invoke would
            // throw.
            typeof(UIShopEquipmentSet).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(sets[0].GetComponent<UIShopEquipmentSet>(), null);
            Assert.True(game.RunUntilState(StateMachine.GameState.ShopEquipmentSetView));
            UIShopEquipmentSetView view = game.Screen<UIShopEquipmentSetView>();
            Assert.Equal("Iron Guard", view.set_name_label.text);
            Assert.Equal("100", view.set_price_label.text);
            // The view shows two item children for Iron Guard, the same two items the main shop
            // listed for this set.
            Assert.Equal(2, Shown(view.grid.transform).Count);
        }
    }

    // The rune shop's own list screen: nothing in the game opens it, so the test sends its request.
    [Fact]
    public void TheRuneListScreenShowsTheItemsWithTheirGrind()
    {
        using (var game = new Game("shop"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

            // The rune item list opens straight from its request; the second item's name carries
            // its grind as " +1".
            ActionManager.Request<ShopRunesRequest>().Send();
            Assert.True(game.RunUntilState(StateMachine.GameState.ShopRuneItemList));
            List<Transform> items = Shown(game.Screen<UIShopRuneItemList>().scroll_view.root.transform);
            Assert.Equal(2, items.Count);
            Assert.Equal("Iron Boots +1", items[1].GetComponent<UIShopRuneItem>().item_name.text);
        }
    }

    // The blacksmith's own screens: nothing in the game opens the list, so the test sends its
    // request; from there the screens' own taps lead on.
    [Fact]
    public void TheBlacksmithScreensGoFromTheListToOneItemAndItsGrindGoesBackToTheList()
    {
        using (var game = new Game("shop"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

            // SendBlacksmith opens the standalone list, which is a different screen from the
            // blacksmith part of the main shop.
            ActionManager.Request<ShopRequest>().SendBlacksmith();
            Assert.True(game.RunUntilState(StateMachine.GameState.ShopBlacksmith));
            List<Transform> items = Shown(game.Screen<UIShopBlacksmith>().grid.transform);
            Assert.Equal(2, items.Count);
            Assert.Equal("Iron Helm", items[0].GetComponent<UIShopRuneItem>().item_name.text);

            Tap(items[0]);
            Assert.True(game.RunUntilState(StateMachine.GameState.ShopBlacksmithSingleItem));
            UIShopBlacksmithSingleItem single = game.Screen<UIShopBlacksmithSingleItem>();
            Assert.Equal("400", single.silver_label.text);

            // A grind returns to the list state, and the row kept from before the grind is
            // expected to show the new name.
            single.OnGrind();
            Assert.True(game.RunUntilState(StateMachine.GameState.ShopBlacksmith));
            Assert.Equal("Iron Helm +1", items[0].GetComponent<UIShopRuneItem>().item_name.text);
            // The same silver result as the main shop's grind, 14900, since both grind the same
            // item from the same reply folder.
            Assert.Equal(14900L, Player.silver);
        }
    }

    // The other profile's amulet button queues this request (UIOtherProfile.OnAmuletComparison).
    [Fact]
    public void TheAmuletComparisonShowsTheOtherPlayersAmuletBesideTheOwn()
    {
        using (var game = new Game("shop"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

            // Queued with a fixed player id of 77; once the reply has been handled, the queue is
            // expected to be empty again.
            ActionManager.RequestAdd(() => ActionManager.Request<AmuletComparisonRequest>().SendAmuletComparison(77));
            Assert.True(game.RunUntilState(StateMachine.GameState.AmuletComparison));
            UIAmuletComparison screen = game.Screen<UIAmuletComparison>();
            Assert.True(screen.gameObject.activeSelf);
            Assert.Equal("7/10", screen.L_other_quality.text);
            Assert.True(screen.Obj_other_best.activeSelf);
            Assert.Equal("3/10", screen.L_my_quality.text);
            // The stats are joined with newlines into one label, and the whole text is compared.
            Assert.Equal("+12\n+5% Silver\n+4% Experience", screen.L_my_stats.text);
            Assert.Equal("Needs level 15", screen.L_my_require_level.text);
            Assert.Empty(ActionManager.List_requests);
        }
    }

    // The training screen of its own (UITraining): nothing in the game opens it, so the test sends
    // its request.
    [Fact]
    public void TheTrainingScreenShowsTheStatsTheirLevelsAndPrices()
    {
        // The ServerLog is disposed first, restoring the previous log hook before the game is
        // disposed.
        using (var game = new Game("shop"))
        using (var server = new ServerLog())
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

            ActionManager.Request<TrainingRequest>().Send();
            // The screen is fetched right after Send; the first wait is on its strength label,
            // which is empty until the reply fills it.
            UITraining screen = game.Screen<UITraining>();
            // the screen opens at once and fills when the reply comes
            Assert.True(game.Scene.RunUntil(() => screen.strength.text == "120", 10f));
            Assert.Equal(StateMachine.GameState.Training, game.Scene.CurrentState);
            Assert.Equal("Strength +10", screen.strength_training.text);
            Assert.Equal("Level: 4 of 10", screen.health_level.text);
            Assert.Equal("300", screen.defense_price.text);
            // The resource label ends in ", ", and the comparison keeps that suffix as the screen
            // writes it.
            Assert.Equal("250, ", screen.Label_resourses_gold.text);

            // A stat's button trains it.
            screen.UpgradeStrength();
            // Strength goes from 120 to 125 after one training, and the logged request names the
            // stat as skill=strength.
            Assert.True(game.Scene.RunUntil(() => screen.strength.text == "125", 10f));
            Assert.True(server.Has("GET /api/profile/trainUpgrade query={skill=strength}"));
            Assert.Equal("Level: 3 of 10", screen.strength_level.text);
            Assert.Equal("14800", screen.Label_resourses_silver.text);
        }
    }

    // The billing stand-in answers unpaid: the purchase fails, no gold is granted and nothing goes
    // to the server.
    [Fact]
    public void TheGoldShopListsThePacksAndAPurchaseThatTheStoreRefusesGrantsNothing()
    {
        // Starting gold must stay 250 after the refused purchase, matching the other tests'
        // starting balance.
        using (var game = new Game("shop"))
        {
            // The payment dialog is looked up by its object name under the scene's main object
            // before any screen opens, so a renamed object fails here.
            PaymentProgressDialog dialog = game.Scene.Main.transform.Find("PaymentProgressDialog").GetComponent<PaymentProgressDialog>();
            UIGold gold = game.Screen<UIGold>();
            using (var server = new ServerLog())
            {
                Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

                game.Screen<UIMainMenu>().OnGoldShop();
                Assert.True(game.RunUntilState(StateMachine.GameState.Gold));
                // the collector's list, smallest pack first, with the server's prices (the store has none)
                Assert.Equal("100 gold", gold.item_list[0].gold_value.GetComponent<UILabel>().text);
                Assert.Equal("$0.99", gold.item_list[0].price.text);
                Assert.Equal("+50 as a gift", gold.item_list[1].gold_bonus.text);
                Assert.Equal("Best offer", gold.item_list[1].mark_label.text);

                gold.item_list[0].GoldBuy();
                Assert.True(game.Scene.RunUntil(() => Popup(game, "The purchase could not be made"), 5f));
                Assert.False(dialog.dialog.activeSelf);
                Assert.Equal(250L, Player.gold);
                // Checks by fragment that no gold purchase line was logged at all.
                Assert.False(server.Has("/api/gold/buyGP"));
            }
        }
    }

    [Fact]
    public void TheSaleButtonOpensTheOfferAndItsGoldChests()
    {
        using (var game = new Game("shop"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

            // The sale button opens the promotion with its texts from the reply; the gold chests
            // button then swaps to the chest panel, which needs its own reply.
            game.Screen<UIMainMenu>().OnBtnSale();
            Assert.True(game.RunUntilState(StateMachine.GameState.SalePromotion));
            UI_SalePromotion sale = game.Screen<UI_SalePromotion>();
            Assert.True(sale.panelSale.activeSelf);
            Assert.Equal("Spring sale", sale.labelTitle.text);
            Assert.Equal("Double gold on every pack", sale.labelDescription.text);
            Assert.Equal("until 31 May", sale.labelDuration.text);
            Assert.True(sale.buttonGoldChests.gameObject.activeSelf);

            sale.OnGoldChests();
            // Waits until the chest panel is up and the queue is drained, because the key count
            // and price come from that second reply.
            Assert.True(game.Scene.RunUntil(() => sale.panelGoldChest.activeSelf && ActionManager.List_requests.Count == 0, 10f));
            Assert.False(sale.panelSale.activeSelf);
            Assert.Equal("2", sale.labelKeys.text);
            Assert.Equal("50", sale.labelKeyPrice.text);
            // With two keys and a price of 50, the open button is expected to be enabled.
            Assert.True(sale.buttonOpenKey.isEnabled);
        }
    }

    // Nothing in the game opens the screen; the test sends its request. Its rows' buy goes
    // through the request queue as the screen queues it.
    [Fact]
    public void GoldBySilverListsTheOffersAndARowBuysItsSilver()
    {
        using (var game = new Game("shop"))
        {
            // The screen exists before it is opened, so it can be fetched before the game reaches
            // the main menu.
            UIGoldBySilver screen = game.Screen<UIGoldBySilver>();
            using (var server = new ServerLog())
            {
                Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

                // Queued through RequestAdd, whose lambda the queue runs later, rather than sent
                // at once.
                ActionManager.RequestAdd(() => ActionManager.Request<GoldBySilverRequest>().SendGoldBySilver());
                Assert.True(game.RunUntilState(StateMachine.GameState.GoldBySilver));
                List<Transform> rows = Shown(screen.List.transform);
                Assert.Equal(2, rows.Count);
                // The row texts are compared exactly as the reply gives them, in its own language.
                Assert.Equal("Купить 5000 серебра", rows[1].Find("Label").GetComponent<UILabel>().text);
                Assert.Equal("за 45 золота", rows[1].Find("Label2").GetComponent<UILabel>().text);

                Tap(rows[1]);
                // Waits for both the drained queue and the logged POST, since the request is
                // logged before it is answered.
                Assert.True(game.Scene.RunUntil(() => ActionManager.List_requests.Count == 0 && server.Has("POST /api/gold/bySilver"), 10f));
                Assert.True(server.Has("POST /api/gold/bySilver query={} form={silver=5000}"));
            }
        }
    }

    // Nothing in the game opens the screen; the test sends its request.
    [Fact]
    public void LairGoldOffersTheGoldLeftForSilverAndItsButtonBuysIt()
    {
        using (var game = new Game("shop"))
        {
            using (var server = new ServerLog())
            {
                Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

                // Sent at once without the queue; the button label combines the gold left and its
                // silver price from the reply.
                ActionManager.Request<GoldLairGoldRequest>().SendGoldLairGold();
                Assert.True(game.RunUntilState(StateMachine.GameState.GoldLairGold));
                UIGoldLairGold screen = game.Screen<UIGoldLairGold>();
                Assert.Equal("Выкупить 40 золота за 4000 серебра", screen.Button_buy.transform.Find("Label").GetComponent<UILabel>().text);

                EventDelegate.Execute(screen.Button_buy.onClick);
                // The button's purchase sends change=1 in the form of the POST.
                Assert.True(game.Scene.RunUntil(() => server.Has("POST /api/gold/lairGold query={} form={change=1}"), 10f));
            }
        }
    }

    // A silver shortfall reported by the server offers to pay the rest in gold; yes sends the
    // same request again with the gold flag.
    [Fact]
    public void ASilverShortfallOffersGoldAndYesRepeatsTheRequestPaidInGold()
    {
        // Uses the error replies, in which training strength answers with a silver shortfall.
        using (var game = Open("shop/errors"))
        {
            using (var server = new ServerLog())
            {
                Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
                UIShopMain shop = game.Screen<UIShopMain>();
                UIGoldDialog dialog = game.Screen<UIGoldDialog>();
                // Queues the shop's training part directly instead of tapping through the main
                // shop.
                ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Training);
                Assert.True(Shows(game, UIShopMain.SceneType.Training));

                EventDelegate.Execute(shop.Scene_training.Tab_str.transform.Find("Button").GetComponent<FENNOVO_ExtraButton>().onClick);
                Assert.True(game.Scene.RunUntil(() => dialog.gameObject.activeSelf, 10f));
                // The message is checked only for two fragments of the figures from the error
                // reply, not for its whole wording.
                Assert.Contains(": 200\n", dialog.label_message.text);
                Assert.Contains(": 2 ", dialog.label_message.text);
                // The silver is unchanged by the refused training.
                Assert.Equal(15300L, Player.silver);

                dialog.OnYes();
                // OnYes hides the dialog at once, before the repeated request has gone out.
                Assert.False(dialog.gameObject.activeSelf);
                // The dialog shows again when the repeated request's reply comes back; the test
                // waits for that before reading the log.
                Assert.True(game.Scene.RunUntil(() => dialog.gameObject.activeSelf, 10f));
                // the same request with the gold flag
                Assert.True(server.Has("GET /api/profile/trainUpgrade query={skill=strength, "));
            }
        }
    }

    // The set store checks the bag and the purse before it sends a purchase.
    [Fact]
    public void TheSetStoreRefusesASetTheBagCannotHoldAndAnItemThePurseCannotPay()
    {
        using (var game = Open("shop/errors"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            UIShopMain shop = game.Screen<UIShopMain>();
            // Opens the set store of the error replies by queuing its request type with the
            // argument 3.
            ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Set_Store, 3);
            Assert.True(Shows(game, UIShopMain.SceneType.Set_store));

            // eight free places are needed for a set; the reply says five
            shop.Scene_sets.BuyAllSet();
            // No wait is needed: the bag check refuses synchronously and writes the speech bubble
            // before anything is queued.
            Assert.Equal("Your bag is full!", shop.speakBubble.label.text);
            // The refusal queues no request, so the list is already empty here.
            Assert.Empty(ActionManager.List_requests);

            // 300 gold for the crown, the player has 250: the gold shop is asked for instead
            List<Transform> rows = Rows(shop.Scene_sets.Scroll);
            // The third row is the crown, priced above the player's gold.
            TapButton(rows[2]);
            // When the player lacks the gold, the gold shop request is queued in place of the
            // single-item purchase.
            Assert.True(ActionManager.HasRequest(ActionManager.RequestTypes.Shop_Gold));
            Assert.False(ActionManager.HasRequest(ActionManager.RequestTypes.Shop_Set_Store_BuyOneItem));
            // Called last, once the queued requests have been checked and before the game is
            // disposed.
            ActionManager.UnActualizeRequests();
        }
    }
}

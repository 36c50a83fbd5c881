/*
 * Each test starts a fresh Game on a replies folder, waits for the main menu, and then calls
 * screen handlers or ActionManager requests directly instead of tapping through the UI. After each
 * step it runs frames with RunUntil until a field, state or request count reaches the expected
 * value, and fails on timeout. A ServerLog, where one is opened, records what was sent, so tests
 * can check the path and the query or form text. Results are read from statics such as
 * UIProfileMain.inst, Player and ActionManager.List_requests, which is only sound because Game
 * resets them and the assembly turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvnoNor;
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.UI;
using GameCore.UI.Anketa;
using GameCore.UI.BlackList;
using GameCore.UI.CommonPanel;
using GameCore.UI.Mail;
using GameCore.UI.Mail_main;
using GameCore.UI.MainMenu;
using GameCore.UI.OtherProfile;
using GameCore.UI.OtherProfileAnketa;
using GameCore.UI.ProfileMain;
using GameCore.UI.ProfileSettings;
using GameCore.UI.QuestLog;
using GameCore.UI.Tooltip;
using Host;
using UnityEngine;
using Xunit;

/// <summary>
/// The player's profile (outfit, chest, trophies, gifts, settings, anketa), another player's
/// profile, mail, gifts, friends, the black list, moderation and the admin tools.
/// </summary>
public class ProfileTests
{
    /// <summary>
    /// Opening the profile from the main menu: names, slots, chest ids and the badges all come from
    /// the replies/profile files.
    /// </summary>
    [Fact]
    public void TheProfileButtonOpensTheOwnProfileWithItsOutfitAndChest()
    {
        using (var game = new Game("profile"))
        {
            // RunUntilState has already idled one extra second after reaching the state, so the
            // labels read below are settled.
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            OpenOwnProfile(game);

            Assert.Equal("Hero", UIProfileMain.inst.L_name.text);
            // Slot 1 holds id 0 here; the next test checks that 601 replaces it once the mail is
            // worn.
            UIProfileMain_WearItems.PanelData_outfit outfit = UIProfileMain.OutfitWearItems.lastData;
            Assert.Equal("Iron helm", outfit.item[0].name);
            Assert.Equal(0, outfit.item[1].id);
            Assert.Equal(new[] { 601, 602, 603 }, UIProfileMain.Chest.panel_data_chest.item_list.Select(i => i.id));
            Assert.Equal(3, ChestTable().childCount);
            // The chest badge equals the three chest items at this point; later tests watch it
            // follow the chest down.
            Assert.Equal(3, Player.highlight_chest_num);
            Assert.Equal("1", UIProfileMain.inst.Obj_UnreadTag.transform.Find("Label").GetComponent<UILabel>().text);
            // Opening the own profile from the main menu leaves no back entry, while opening
            // another player's profile pushes ProfileMain, as a later test shows.
            Assert.Empty(UICommonPanel.listPrevState);
        }
    }

    [Fact]
    public void WearingAChestItemPutsItInItsSlotAndTakesItFromTheChest()
    {
        using (var game = new Game("profile"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            OpenOwnProfile(game);

            // The chest cell of the mail, then the window's wear button.
            ChestTable().GetChild(0).GetComponent<UIButton>().OnClick();
            // The info window is filled by the cell click, so the wear button must be visible and
            // the name must match before it is pressed.
            UIButton wear = UIProfileMain.ItemInfoWindow.btnWearIt;
            Assert.True(wear.gameObject.activeSelf);
            Assert.Equal("Iron mail", UIProfileMain.ItemInfoWindow.L_item_name.text);
            wear.OnClick();
            // The slot only changes once the server's reply has been applied, so the test waits up
            // to five seconds for id 601 to appear in slot 1.
            Assert.True(game.Scene.RunUntil(() => UIProfileMain.OutfitWearItems.lastData.item[1].id == 601, 5f));

            Assert.Equal("Iron mail", UIProfileMain.OutfitWearItems.lastData.item[1].name);
            // After the reply, the chest holds only 602 and the badge drops from 3 to 1 along with
            // it.
            Assert.Equal(new[] { 602 }, UIProfileMain.Chest.panel_data_chest.item_list.Select(i => i.id));
            Assert.Equal(1, Player.highlight_chest_num);
        }
    }

    [Fact]
    public void MergingAllChestItemsGrowsTheWornItemAndEmptiesTheirCells()
    {
        using (var game = new Game("profile"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            OpenOwnProfile(game);
            UIButton merge = UIProfileMain.Chest.Button_rebuild_all;
            // The merge button has to be both shown and enabled, or OnClick would test nothing.
            Assert.True(merge.gameObject.activeSelf && merge.isEnabled);

            merge.OnClick();
            // Going from three chest items to two marks the reply as applied.
            Assert.True(game.Scene.RunUntil(() => UIProfileMain.Chest.panel_data_chest.item_list.Count == 2, 5f));

            // The first worn slot now reports level 4, which is the growth the test name refers
            // to.
            Assert.Equal(4, UIProfileMain.OutfitWearItems.lastData.item[0].level);
            Assert.Equal(new[] { 601, 602 }, UIProfileMain.Chest.panel_data_chest.item_list.Select(i => i.id));
            // Once the merge is done, the button is disabled and the touch blocker is off again,
            // so the screen is not left locked.
            Assert.False(merge.isEnabled);
            Assert.False(UIProfileMain.inst.Obj_block_touch_panel.activeSelf);
        }
    }

    [Fact]
    public void TheTrophiesAreAskedForOnceAndShownInTheBigPanel()
    {
        using (var game = new Game("profile"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            OpenOwnProfile(game);

            // The first press sends a request; the big panel opens only when its reply arrives.
            UIProfileMain.inst.OnPressTrophie();
            Assert.True(game.Scene.RunUntil(() => UIProfileMain.Trophies.Panel_BigTrophie.activeSelf, 5f));
            Assert.Equal("Dragon slayer", UIProfileMain.Trophies.L_data_trophies.Single().name);
            // The title ends with the player's name, with a space before it.
            Assert.EndsWith(" Hero", UIProfileMain.Trophies.L_title.text);

            // Shown again from what was kept: no second request.
            Assert.True(game.Scene.RunUntil(() => ActionManager.List_requests.Count == 0, 2f));
            // The queue was allowed to empty first, so the Empty check below can only catch a
            // request made by this second press.
            UIProfileMain.Trophies.HideBigPanel();
            UIProfileMain.inst.OnPressTrophie();
            Assert.True(UIProfileMain.Trophies.Panel_BigTrophie.activeSelf);
            Assert.Empty(ActionManager.List_requests);
        }
    }

    [Fact]
    public void AnErrorReplyShowsItsMessageAndAnUnreadableOneIsSentAgainThenGivenUp()
    {
        // This folder has error replies, so the same button presses take the failure paths.
        using (var game = new Game("profile/errors"))
        using (var server = new ServerLog())
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            OpenOwnProfile(game);

            // The player asked for is not found: the message, and the own profile stays.
            ActionManager.RequestClass_add(ActionManager.RequestTypes.OtherProfile, 2002);
            // The tooltip shows the server's message text exactly as sent.
            Assert.True(game.Scene.RunUntil(() => Tooltip(game).label.text == "Player not found", 5f));
            Assert.Equal(StateMachine.GameState.ProfileMain, game.Scene.CurrentState);
            Assert.Equal("Hero", UIProfileMain.inst.L_name.text);
            // The shared panel data still belongs to the own profile, so the failed lookup
            // replaced nothing.
            Assert.True(UIProfileMain.static_panel_data.me);

            // No reply for the trophies (404): asked three times more, then dropped.
            UIProfileMain.inst.OnPressTrophie();
            // Four calls are the first request plus three resends; the queue must also be empty,
            // so the count is read after the request is dropped.
            Assert.True(game.Scene.RunUntil(() => server.Count("/api/profile/trophiesInfo") == 4 && ActionManager.List_requests.Count == 0, 10f));
            // Two more idle seconds and a second count: a fifth attempt made after the drop would
            // show up here.
            game.Scene.RunUntil(() => false, 2f);
            Assert.Equal(4, server.Count("/api/profile/trophiesInfo"));
            Assert.False(UIProfileMain.Trophies.Panel_BigTrophie.activeSelf);
            // Once the request is given up, the manager is no longer marked as waiting, so later
            // requests are not held back.
            Assert.False(ActionManager.is_request_wait);
        }
    }

    [Fact]
    public void TheGiftsButtonListsTheGiftsAndOneCanBeThrownAway()
    {
        using (var game = new Game("profile"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            OpenOwnProfile(game);
            UIProfileMain_Gifts gifts = UIProfileMain_Gifts.inst;

            // EventDelegate.Execute runs the button's onClick list directly, without going through
            // UIButton.OnClick.
            EventDelegate.Execute(UIProfileMain.CharInfoAbout.Button_info_gift.onClick);
            Assert.True(game.Scene.RunUntil(() => gifts.objGiftsFrame.activeSelf, 5f));
            // The gift list keeps the order of the reply: 71, then 72.
            Assert.Equal(new[] { 71, 72 }, gifts.unlimitedList.listOfElements.Select(e => e.id));
            RULE_Gift first = gifts.unlimitedList.listOfElements[0].obj.GetComponent<RULE_Gift>();
            Assert.Equal("Mira", first.labelName.text);
            Assert.Equal("For the brave", first.labelText.text);
            // Assert.Same checks that it is the very sprite object GiftsManager returns for that
            // gift type, not an equal one.
            Assert.Same(GiftsManager.GetGiftSprite(3), first.sprGift.sprite2D);

            // Pressed, its delete button, then "yes" in the dialog.
            first.OnPressGift();
            // Pressing the gift is what shows its delete button, so OnDelete follows a state that
            // a player could actually reach.
            Assert.True(first.objBtnDelete.activeSelf);
            first.OnDelete();
            // The dialog is created after OnDelete, so the test waits for it before looking for
            // its button.
            Assert.True(game.Scene.RunUntil(() => Dialog(game) != null, 2f));
            Dialog(game).Find("Button_2").GetComponent<UIButton>().OnClick();
            // One element is left once the server has confirmed the delete.
            Assert.True(game.Scene.RunUntil(() => gifts.unlimitedList.listOfElements.Count == 1, 5f));

            Assert.Equal(72, gifts.unlimitedList.listOfElements[0].id);
            // The gift count label is refreshed from the same reply and now ends in (1).
            Assert.EndsWith("(1)", UIProfileMain.CharInfoAbout.L_info_gifts.text);
        }
    }

    [Fact]
    public void TheSettingsShowTheIdAndTheRenamePanelAndARenameIsConfirmed()
    {
        using (var game = new Game("profile"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            // The request object is taken from ActionManager, and its Send methods are called
            // directly, just as the screen's buttons would call them.
            ProfileSettingsRequest request = ActionManager.Request<ProfileSettingsRequest>();
            // The screen is looked up before its state opens, so its fields can be read once the
            // reply has filled them.
            UIProfileSettings screen = game.Scene.State.GetSceneComponent<UIProfileSettings>();

            request.SendProfileSettings();
            Assert.True(game.RunUntilState(StateMachine.GameState.ProfileSettings));
            Assert.Equal("Your ID: 1001", screen.Label_id.text);

            // The name panel opens with its cost and count; no popup the first time.
            request.SendProfileSettings_name();
            Assert.True(game.Scene.RunUntil(() => screen.Obj_panel_name.activeSelf, 5f));
            Transform panel = screen.Obj_panel_name.transform.Find("BackGround");
            Assert.Equal("Renaming costs 50 gold", panel.Find("description_label2").GetComponent<UILabel>().text);
            Assert.Equal("Times renamed: 1", panel.Find("description_label3").GetComponent<UILabel>().text);
            // The login is read from the PlayerPrefs file that Game made for this test alone, so
            // no earlier test can have written it.
            Assert.Equal("Hero", PlayerPrefs.GetString("Login"));
            // Popups are added as children of the same parent as UIOtherProfile, so the number of
            // children before the request shows whether a new popup appeared.
            Transform popups = game.Scene.State.GetSceneComponent<UIOtherProfile>().transform.parent;
            int before = popups.childCount;

            // The new name sent while the panel is open: the success popup.
            request.SendProfileSettings_name("Hero");
            // Sending a name while the panel is open adds exactly one child.
            Assert.True(game.Scene.RunUntil(() => popups.childCount == before + 1, 5f));
            // The new popup is the child at the old count, which is the first index past the
            // earlier children.
            Assert.Equal("Your name has been changed", popups.GetChild(before).GetComponentInChildren<UILabel>().text);
        }
    }

    [Fact]
    public void TheAnketaIsFilledFromTheServerAndSavedWithTheFormsValues()
    {
        using (var game = new Game("profile"))
        using (var server = new ServerLog())
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            UIAnketa screen = game.Scene.State.GetSceneComponent<UIAnketa>();

            ActionManager.Request<AnketaRequest>().SendAnketa();
            Assert.True(game.RunUntilState(StateMachine.GameState.Anketa));
            Assert.Equal("Riverton", screen.Label_city.value);
            // The about field's 200-character limit comes from the reply, not from the form.
            Assert.Equal(200, screen.Label_about.characterLimit);
            Assert.False(screen.Toggle_female.startsActive);

            // Save comes before the update request, and the sent line shows the edited city, so
            // the request carries the values that Save stored.
            screen.Label_city.value = "Lakeside";
            screen.Toggle_onlydate.OnClick();
            screen.Save();
            ActionManager.Request<AnketaRequest>().SendAnketa_update();
            Assert.True(game.Scene.RunUntil(() => server.Count("/api/anketa/update") == 1, 5f));

            string sent = server.Lines.Single(l => l.Contains("/api/anketa/update"));
            Assert.Contains("city=Lakeside", sent);
            // gendre=0 matches the female toggle, which started inactive; only_date=1 comes from
            // the toggle clicked above.
            Assert.Contains("gendre=0", sent);
            Assert.Contains("only_date=1", sent);
        }
    }

    [Fact]
    public void AnotherPlayersProfileShowsTheirStatsAndTheBackButtonReturnsToTheOwnProfile()
    {
        using (var game = new Game("profile"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            OpenOwnProfile(game);

            // What a player link (a name in the chat, the ratings, the mail) runs.
            ActionManager.RequestClass_add(ActionManager.RequestTypes.OtherProfile, 2002);
            // The same request type that showed an error in the error test opens the profile here,
            // with a normal reply.
            Assert.True(game.RunUntilState(StateMachine.GameState.OtherProfile));

            UIProfileMain screen = UIProfileMain.inst;
            // UIProfileMain shows another player's profile too; this flag and the stats panel tell
            // the two apart.
            Assert.False(UIProfileMain.static_panel_data.me);
            Assert.Equal("Grim", screen.L_name.text);
            Assert.True(screen.Obj_other_profile_stats.activeSelf);
            Assert.Equal("200", screen.L_str.text);
            Assert.Equal("Black sword", UIProfileMain.OutfitWearItems.lastData.item[2].name);
            // The chest badge stays the player's own.
            Assert.Equal(3, Player.highlight_chest_num);
            // The other player's id is kept in a static, separate from Player.player_id.
            Assert.Equal(2002, UIProfileMain.otherProfileId);
            // The single back entry is the own profile, so OnBackButton below has exactly one
            // place to return to.
            Assert.Equal(StateMachine.GameState.ProfileMain, UICommonPanel.listPrevState.Single().state);

            game.Scene.State.CommonPanels.GetComponent<UICommonPanel>().OnBackButton();
            Assert.True(game.RunUntilState(StateMachine.GameState.ProfileMain));
            // It is the same screen instance, now refilled with the own name and with the other
            // player's stats hidden.
            Assert.Equal("Hero", screen.L_name.text);
            Assert.False(screen.Obj_other_profile_stats.activeSelf);
        }
    }

    [Fact]
    public void AnotherPlayersAnketaOpensFromTheirProfileAndClosesBackToIt()
    {
        using (var game = new Game("profile"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            UIOtherProfile profile = game.Scene.State.GetSceneComponent<UIOtherProfile>();
            UIOtherProfileAnketa anketa = game.Scene.State.GetSceneComponent<UIOtherProfileAnketa>();

            // Unlike the test above, this goes straight from the main menu to the separate
            // UIOtherProfile screen.
            ActionManager.Request<OtherProfileRequest>().SendOtherProfile(2002);
            Assert.True(game.RunUntilState(StateMachine.GameState.OtherProfile));
            Assert.Equal("Grim", profile.L_name.text);
            Assert.Equal("4", profile.L_gifts.text);

            profile.OnAnketa();
            Assert.True(game.RunUntilState(StateMachine.GameState.OtherProfileAnketa));
            Assert.Equal("Northhold", anketa.Label_city.text);
            // The birth date is shown as the label formats it, with dots between day, month and
            // year.
            Assert.Equal("03.04.1985", anketa.Label_birth_date.text);

            anketa.OnClose();
            Assert.True(game.RunUntilState(StateMachine.GameState.OtherProfile));
            // Closing the anketa returns to the profile, and the shared panel data still holds the
            // other player's id.
            Assert.Equal(2002, UIProfileMain.static_panel_data.profile_id);
        }
    }

    [Fact]
    public void TheMailButtonListsTheConversationsAndARowOpensItsMessages()
    {
        using (var game = new Game("profile"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            // Pressing the main menu's mail button brings up the list of conversations.
            game.Scene.State.GetSceneComponent<UIMainMenu>().OnMail();
            Assert.True(game.RunUntilState(StateMachine.GameState.Mail_main));

            UIMail_main mail = UIMail_main.inst;
            Transform table = mail.ScrollView_object.transform.Find("Table");
            // Rows are matched by their L_name label, so the order of the list does not matter.
            Transform grim = RowWithName(table, "Grim");
            Assert.NotNull(grim);
            Assert.Equal("Meet me at the arena", grim.Find("L_message").GetComponent<UILabel>().text);
            // The BG badge shows Grim's unread count of 2; Mira's badge is hidden, which means
            // none are unread.
            Assert.Equal("2", grim.Find("BG/Label").GetComponent<UILabel>().text);
            Assert.False(RowWithName(table, "Mira").Find("BG").gameObject.activeSelf);

            grim.GetComponent<UIButton>().OnClick();
            // The title changes to Grim only when the messages reply has arrived.
            Assert.True(game.Scene.RunUntil(() => mail.Title_label.text == "Grim", 5f));
            Assert.Equal(2002, mail.panel_data_show.receiver_id);
            Assert.Equal(new[] { 11, 12 }, mail.panel_data_show.posts.Select(p => p.id));
            // A line break in the message text is kept as it came.
            Assert.Equal("Meet me\nat the arena", mail.panel_data_show.posts[0].text);
            // The second post is marked as the player's own, so both directions of the
            // conversation are covered.
            Assert.True(mail.panel_data_show.posts[1].me);
            Assert.True(mail.Button_back.gameObject.activeSelf);
        }
    }

    [Fact]
    public void AGiftChosenInTheMessagesIsSentWithItsText()
    {
        using (var game = new Game("profile"))
        using (var server = new ServerLog())
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            OpenMessagesWith(game, 2002);

            UIMail_main.inst.Obj_footer.transform.Find("Button_Gift").GetComponent<UIButton>().OnClick();
            UIMail_Gifts gifts = UIMail_Gifts.inst;
            // The gift picker opens at once, with no server round trip.
            Assert.True(gifts.giftPanel.activeSelf);
            // One button a gift picture; the first is gift 1.
            Assert.Equal(GiftsManager.elementsCount, gifts.anchor.transform.childCount);
            // Pressing the first picture button opens the send panel for gift 1.
            EventDelegate.Execute(gifts.anchor.transform.GetChild(0).GetComponent<FENNOVO_Button>().onClick);
            Assert.True(gifts.giftSendPanel.activeSelf);
            Assert.Same(GiftsManager.GetGiftSprite(1), gifts.sprGiftSend.sprite2D);

            gifts.inputMessage.value = "For you";
            // The message typed in the input goes out in the form together with the gift and
            // receiver ids.
            EventDelegate.Execute(gifts.btnSend.onClick);
            // Sent: the gift windows close.
            Assert.True(game.Scene.RunUntil(() => !gifts.giftPanel.activeSelf && !gifts.giftSendPanel.activeSelf, 5f));
            // The form holds the text, the receiver 2002 taken from the open conversation, and
            // gift 1.
            Assert.Contains("form={text=For you, player_id=2002, gift_id=1}", server.Lines.Single(l => l.Contains("/api/post/sendMessage")));
            // Sending the gift leaves the player in the messages screen.
            Assert.Equal(StateMachine.GameState.Mail_main, game.Scene.CurrentState);
        }
    }

    [Fact]
    public void AFriendIsAddedFromTheirMessagesAndTheFriendsListShowsWhoIsOnline()
    {
        using (var game = new Game("profile"))
        using (var server = new ServerLog())
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            OpenMessagesWith(game, 2002);

            UIMail_main.inst.Obj_footer.transform.Find("Button_AddFriend").GetComponent<UIButton>().OnClick();
            // Here the dialog's Button_1 is pressed, while the gifts test pressed Button_2; the
            // addFriend request is awaited after it.
            Dialog(game).Find("Button_1").GetComponent<UIButton>().OnClick();
            Assert.True(game.Scene.RunUntil(() => server.Count("/api/post/addFriend") == 1, 5f));
            // The friend's id goes out as a query value, not in a form.
            Assert.Contains("query={player_id=2002}", server.Lines.Single(l => l.Contains("/api/post/addFriend")));

            UIMailFriendPanel friends = game.Scene.State.GetSceneComponent<UIMailFriendPanel>();
            // Page 1 of the friends panel is asked for directly.
            ActionManager.Request<MailRequest>().SendMailFriendPanel(1);
            Assert.True(game.RunUntilState(StateMachine.GameState.MailFriendPanel));
            // Passing true also returns inactive frames, so pooled frames that are hidden would be
            // counted too.
            UIMailFriendFrame[] frames = friends.scroll_view.root.GetComponentsInChildren<UIMailFriendFrame>(true);
            Assert.Equal(new[] { "Grim", "Mira" }, frames.Select(f => f.name_label.text));
            // Grim's name is green and Mira's is red; the name colour is what shows who is online.
            Assert.Equal(new[] { Color.green, Color.red }, frames.Select(f => f.name_label.color));
        }
    }

    [Fact]
    public void AFriendIsRemovedFromTheFriendsListAndAnotherAddedByName()
    {
        // RepliesCopy is opened before Game, so it is disposed after Game has stopped its server.
        using (var replies = new RepliesCopy("profile"))
        using (var game = new Game(replies.Folder))
        using (var server = new ServerLog())
        {
            // The build's copy of replies/ keeps one of two files whose names differ only in case.
            replies.Answer("api/post/AddFriend.json", "profile/byname/api/post/AddFriend.json");
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            // game.Screen looks the screen up the same way GetSceneComponent does in the other
            // tests.
            UIMailFriendPanel friends = game.Screen<UIMailFriendPanel>();
            ActionManager.Request<MailRequest>().SendMailFriendPanel(1);
            Assert.True(game.RunUntilState(StateMachine.GameState.MailFriendPanel));

            // RemoveFriend is called on Mira's own frame, which is found by its label.
            Friends(friends).Single(f => f.name_label.text == "Mira").RemoveFriend();
            // Friends counts only active frames, so a frame that is hidden and kept for reuse does
            // not count as a friend.
            Assert.True(game.Scene.RunUntil(() => Friends(friends).Length == 1, 5f));
            // server.First picks the first logged line for the path, and its query holds Mira's id
            // 2003 and the page.
            Assert.Contains("query={player_id=2003, page=1}", server.First("/api/post/removeFriend"));

            // FriendAdd opens the add screen; Submit sends the typed name and goes back to the
            // friends panel.
            friends.FriendAdd();
            UIMailFriendsAdd add = game.Screen<UIMailFriendsAdd>();
            add.name_input.value = "Tova";
            add.Submit();
            Assert.True(game.RunUntilState(StateMachine.GameState.MailFriendPanel));
            // Adding by name sends a form rather than an id, along with the page to refresh.
            Assert.Contains("form={name=Tova, page=1}", server.First("/api/post/AddFriend"));
            // The list after the add is the one the swapped reply file returns.
            Assert.Equal(new[] { "Grim", "Tova" }, Friends(friends).Select(f => f.name_label.text));
        }
    }

    [Fact]
    public void APlayerIsPutOnTheBlackListFromTheirMessagesAndTheListShowsThem()
    {
        using (var game = new Game("profile"))
        using (var server = new ServerLog())
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            OpenMessagesWith(game, 2002);

            UIMail_main.inst.Obj_footer.transform.Find("Button_AddEnemy").GetComponent<UIButton>().OnClick();
            Dialog(game).Find("Button_1").GetComponent<UIButton>().OnClick();
            Assert.True(game.Scene.RunUntil(() => server.Count("/api/post/addBlack") == 1, 5f));
            Assert.Contains("query={player_id=2002}", server.Lines.Single(l => l.Contains("/api/post/addBlack")));

            UIBlackList list = game.Scene.State.GetSceneComponent<UIBlackList>();
            ActionManager.Request<BlackListRequest>().SendBlackList(1);
            Assert.True(game.RunUntilState(StateMachine.GameState.BlackList));
            // Single checks that Grim is the only row on the list.
            BlackList_element row = list.List.GetComponentsInChildren<BlackList_element>().Single();
            Assert.Equal("Grim", row.transform.Find("Name").GetComponent<UILabel>().text);
            // One page: only the middle page button, marked as the current one.
            Assert.False(list.Page_1.gameObject.activeSelf);
            Assert.Equal("1", list.Page_2.GetComponent<UILabel>().text);
            // The current page is shown by disabling its button, not by hiding it.
            Assert.False(list.Page_2.enabled);
            Assert.False(list.Page_3.gameObject.activeSelf);
        }
    }

    [Fact]
    public void ABlackListRowTakesItsPlayerOffAndATypedNameIsPutOn()
    {
        using (var replies = new RepliesCopy("profile"))
        using (var game = new Game(replies.Folder))
        using (var server = new ServerLog())
        {
            // This test edits its own copy of the replies, so the shared folder is left as it is
            // for other tests.
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            UIBlackList list = game.Screen<UIBlackList>();
            ActionManager.Request<BlackListRequest>().SendBlackList(1);
            Assert.True(game.RunUntilState(StateMachine.GameState.BlackList));

            // The row's name, tapped: the player is taken off.
            BlackList_element grim = list.List.GetComponentsInChildren<BlackList_element>().Single();
            // Running the Name button's onClick list takes the player off at once, with no confirm
            // dialog.
            EventDelegate.Execute(grim.transform.Find("Name").GetComponent<UIButton>().onClick);
            Assert.True(game.Scene.RunUntil(() => list.List.GetComponentsInChildren<BlackList_element>().Length == 0, 5f));
            // Taking a player off sends their id as a query value.
            Assert.Contains("query={player_id=2002}", server.First("/api/post/removeBlack"));

            // A typed name, added: the list that the server returns shows them.
            replies.Answer("api/post/addBlack.json", "profile/blacklist/addBlack.json");
            // The name is written straight into the label that Add reads, not typed through an
            // input.
            list.NewNameLabel.GetComponent<UILabel>().text = "Tova";
            list.Add();
            Assert.True(game.Scene.RunUntil(() => list.List.GetComponentsInChildren<BlackList_element>().Length == 1, 5f));
            // A typed name goes out as a form value, not as an id.
            Assert.Contains("form={name=Tova}", server.First("/api/post/addBlack"));
            Assert.Equal("Tova", list.List.GetComponentInChildren<BlackList_element>().transform.Find("Name").GetComponent<UILabel>().text);
        }
    }

    [Fact]
    public void AModeratorBansThePlayerOfTheOpenProfileAndReadsTheirBanHistory()
    {
        using (var game = new Game("profile"))
        using (var server = new ServerLog())
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            OpenOwnProfile(game);
            // The moderation button stays hidden on the own profile and appears only on another
            // player's profile.
            Assert.False(UIProfileMain.Ban.Obj_moder_edit.activeSelf);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.OtherProfile, 2002);
            Assert.True(game.RunUntilState(StateMachine.GameState.OtherProfile));
            Assert.True(UIProfileMain.Ban.Obj_moder_edit.activeSelf);

            UIButton moderate = UIProfileMain.Ban.Obj_moder_edit.GetComponent<UIButton>();
            // The moderation window is taken from its static Inst before the click, so its
            // activeSelf can be watched.
            UIModeration moderation = UIModeration.Inst;
            moderate.OnClick();
            Assert.True(moderation.gameObject.activeSelf);
            moderation.inputHours.value = "24";
            moderation.inputReason.value = "spam";
            moderation.buttonBan.OnClick();
            // Done, and the profile is asked for again, which closes the window.
            Assert.True(game.Scene.RunUntil(() => server.Count("/api/player/main") == 2 && !moderation.gameObject.activeSelf, 5f));
            // The ban form holds the open profile's id, the hours and the reason, as typed.
            Assert.Contains("form={player_id=2002, hours=24, reason=spam}", server.Lines.Single(l => l.Contains("/api/moder/banPlayer")));
            Assert.Equal("Done!", Tooltip(game).label.text);

            moderate.OnClick();
            moderation.buttonHistory.OnClick();
            Assert.True(game.Scene.RunUntil(() => moderation.objTable.activeSelf, 5f));
            // Each history row joins the date, moderator, reason and hours with " | ".
            Assert.Equal("12.05.2016 | Moder | spam | 24", moderation.labelTable.text);
        }
    }

    [Fact]
    public void OnAReleaseClientTheAdminToolsSendNothing()
    {
        using (var game = new Game("profile"))
        using (var server = new ServerLog())
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            // The admin methods are checked only in a release build, and this assert makes sure
            // the test build is one.
            Assert.True(AppplicationData.isReleaseVersion());
            // The number of logged requests so far, to compare against once the admin calls are
            // done.
            int requests = server.Lines.Count;

            UIMainMenu menu = game.Scene.State.GetSceneComponent<UIMainMenu>();
            menu.AdminSkipBoss_1();
            menu.AdminSkipBoss_16();
            menu.AdminInjureBoss();
            game.Scene.State.GetSceneComponent<UIQuestLog>().AdminSkipChapter();
            // Two idle seconds give any queued request time to be sent before the counts are
            // checked.
            game.Scene.RunUntil(() => false, 2f);

            Assert.Empty(ActionManager.List_requests);
            Assert.Equal(requests, server.Lines.Count);
            Assert.Equal(StateMachine.GameState.MainMenu, game.Scene.CurrentState);
        }
    }

    // The messages with a player, as a profile's "write" button opens them.
    static void OpenMessagesWith(Game game, int id)
    {
        // Mail_main_show is called on the ActionManager of the scene's main object, with the other
        // player's id.
        game.Scene.Main.GetComponent<ActionManager>().Mail_main_show(id);
        Assert.True(game.RunUntilState(StateMachine.GameState.Mail_main));
    }

    // The friends panel's frames that show a friend.
    static UIMailFriendFrame[] Friends(UIMailFriendPanel panel)
    {
        // Only frames whose own GameObject is active are kept; hidden ones are dropped.
        return panel.scroll_view.root.GetComponentsInChildren<UIMailFriendFrame>(true).Where(f => f.gameObject.activeSelf).ToArray();
    }

    /// <summary>
    /// Looks through the table's direct children and returns the first one whose L_name label has
    /// that text, or null if there is none.
    /// </summary>
    static Transform RowWithName(Transform table, string name)
    {
        foreach (Transform row in table)
        {
            // Rows without an L_name child are skipped rather than failing the search.
            Transform label = row.Find("L_name");
            if (label != null && label.GetComponent<UILabel>().text == name)
                return row;
        }
        return null;
    }

    static void OpenOwnProfile(Game game)
    {
        // Presses the main menu's profile button and waits for ProfileMain, as the tests above
        // expect.
        game.Scene.State.GetSceneComponent<UIMainMenu>().OnProfile();
        Assert.True(game.RunUntilState(StateMachine.GameState.ProfileMain));
    }

    static Transform ChestTable()
    {
        // The chest's cells are the children of the Table under its scroll view.
        return UIProfileMain.Chest.Chest_ScrollView.transform.Find("Table");
    }


    // The yes/no dialog that ActionManager.ShowYesNo puts under the UI root.
    static Transform Dialog(Game game)
    {
        // Find returns null until the dialog exists, which is what the waits on Dialog(game) !=
        // null rely on.
        return game.Scene.Main.GetComponent<ActionManager>().UI_root.transform.Find("DialogYesNo");
    }

    static UITooltip Tooltip(Game game)
    {
        // The tooltip is looked up by its name under the UI root each time, so a tooltip that was
        // created again is still found.
        return game.Scene.Main.GetComponent<ActionManager>().UI_root.transform.Find("Tooltip").GetComponent<UITooltip>();
    }
}

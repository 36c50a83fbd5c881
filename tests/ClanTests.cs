/*
 * Drives the game's clan screens end to end and checks what they show and which requests reach the
 * local server. Each test builds a Game on a folder of server replies and waits at the main menu
 * (Start). It then moves on by queuing an ActionManager request or calling a screen's handler, and
 * waits with RunUntilState or Scene.RunUntil; both take a time limit and return whether they got
 * there. GameScene.Log is static and shared: Start resets it, and Requests wraps it to collect the
 * server's lines. Requests must therefore come after Start, and it sees only requests made after
 * it is called.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.UI;
using GameCore.UI.Clan;
using GameCore.UI.Common;
using GameCore.UI.ClanDragon;
using GameCore.UI.CommonPanel;
using GameCore.UI.Fight;
using GameCore.UI.MainMenu;
using GameCore.UI.ProfileMain;
using FENNOVO;
using Host;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit runs the tests of one class one after another, which these tests rely on because they
/// share static state such as GameScene.Log, Player.clan_id and ActionManager.
/// </summary>
public class ClanTests
{
    [Fact]
    public void TheClanButtonOpensThePlayersClan()
    {
        using (var game = Start())
        {
            // The captions are filled from the replies in the clan folder; OpenClan queues the
            // clan request rather than pressing a button.
            UIClanMain main = OpenClan(game);
            Assert.Equal("Wolves", Label(main, "caption").text);
            Assert.Equal("12", Label(main, "level").text);
            Assert.Equal("7", Label(main, "crystals").text);
            // myClan true means the screen shows the player's own clan, unlike the invitation test
            // further down, where it is false.
            Assert.True(main.myClan);
            // The buildings: built (with its level and buff), not built, under construction.
            UIBuildingButton academy = Building(main, BuildingType.Academy);
            Assert.True(academy.icon.gameObject.activeSelf);
            // The level number is the first child of the building's level panel, not a field of
            // the button.
            Assert.Equal("2", academy.levelPanel.transform.GetChild(0).GetComponent<UILabel>().text);
            // The buff is a suffix appended after the localized building name, with a line break
            // before it.
            Assert.Equal("\n+10%", academy.name.GetComponent<FENNOVO_Localize>().postString);
            Assert.True(Building(main, BuildingType.WisdomArchive).iconStart.gameObject.activeSelf);
            UIBuildingButton shop = Building(main, BuildingType.MagicShop);
            Assert.True(shop.iconConstruct.gameObject.activeSelf);
            // The remaining build time is written as hours, minutes and seconds: 1:30:00 is ninety
            // minutes.
            Assert.Equal("1:30:00", shop.cooldown.text);
        }
    }

    [Fact]
    public void TheFootersClanSlotOpensThePlayersClan()
    {
        using (var game = Start())
        {
            // The default footer: main, profile, clan, shop.
            UICommonPanel panel = game.Scene.State.CommonPanels.GetComponent<UICommonPanel>();
            // Index 2 is the third footer slot, the clan one in the order given above; OnClick is
            // called directly, so no input event is needed.
            panel.Obj_footer_buttons[2].GetComponent<UIButton>().OnClick();
            Assert.True(game.RunUntilState(StateMachine.GameState.Clan, 5f));
            Assert.Equal("Wolves", Label(game.Scene.State.GetSceneComponent<UIClanMain>(), "caption").text);
        }
    }

    [Fact]
    public void TheInfoPanelShowsTheClansDataAndResources()
    {
        using (var game = Start())
        {
            UIClanMain main = OpenClan(game);
            main.ShowClanInfo();
            Assert.True(main.obj_pannel_clan_info.activeSelf);
            Assert.Equal("Wolves", main.L_info_clan_name.text);
            Assert.Equal("12 lvl", main.L_info_clan_level.text);
            Assert.Equal("Founded: 2020-01-02", main.L_info_clan_date_added.text);
            Assert.Equal("250 / 1000", main.L_info_clan_exp.text);
            Assert.Equal("300", main.L_info_clan_gold.text);
            // The info panel shortens the silver of 45000 to "45K", while the treasury and budget
            // screens further down show the full 45000.
            Assert.Equal("45K", main.L_info_clan_silver.text);
            Assert.True(main.clanAdvertButton.activeSelf);
        }
    }

    [Fact]
    public void TheRatingButtonListsTheMembersContributions()
    {
        using (var game = Start())
        {
            UIClanMain main = OpenClan(game);
            main.OnRating();
            Assert.True(game.RunUntilState(StateMachine.GameState.ClanStats));
            UIClanStats stats = game.Scene.State.GetSceneComponent<UIClanStats>();
            // Each row is named by its position with three digits, so the first member's row is
            // "001".
            Assert.Equal(2, stats.grid.transform.childCount);
            var first = stats.grid.transform.Find("001").GetComponent<UIClanNewMembers_Element>();
            Assert.Equal("Hero", first.elementName);
            Assert.Equal(500L, first.totalStats);
            Assert.Equal("Gold", stats.mainLabel.text);
            Assert.Equal("This week", stats.BtnLabel.text);
        }
    }

    [Fact]
    public void TheMembersButtonListsTheMembers()
    {
        using (var game = Start())
        {
            UIClanMain main = OpenClan(game);
            main.showClanMambers();
            Assert.True(game.RunUntilState(StateMachine.GameState.ClanMembers));
            UIClanMembers members = game.Scene.State.GetSceneComponent<UIClanMembers>();
            // The count reads as members over the clan's limit: 2 of 20.
            Assert.Equal("2/20", members.L_count.text);
            Assert.Equal(2, members.grid.transform.childCount);
            // The row's label joins the name, a line break, the rank and a number separated by two
            // spaces.
            Assert.Equal("Hero\nLeader  900", members.grid.transform.Find("001").GetComponent<UILabel>().text);
        }
    }

    [Fact]
    public void TheLeaderGivesAMemberANewRankFromTheirProfile()
    {
        using (var game = Start())
        {
            var requests = Requests();
            UIClanMain main = OpenClan(game);
            main.showClanMambers();
            Assert.True(game.RunUntilState(StateMachine.GameState.ClanMembers));
            UIClanMembers members = game.Scene.State.GetSceneComponent<UIClanMembers>();
            // Executing the second row's onClick delegates opens that member's profile, player
            // 1002 in the request below.
            EventDelegate.Execute(members.grid.transform.Find("002").GetComponent<UIButton>().onClick);
            Assert.True(game.RunUntilState(StateMachine.GameState.OtherProfile));

            UIProfileMain.inst.OnClanRange();
            UIChangeRankDialog dialog = UIProfileMain.ChangeRang;
            Assert.True(dialog.gameObject.activeSelf);
            Assert.Equal(8, dialog.rankButtons.Length);
            // Buttons are counted from zero and ranks from one: button 6 sends rank_id=7.
            EventDelegate.Execute(dialog.rankButtons[6].onClick);
            // The first button being enabled again marks the reply as handled; after that, the
            // chosen rank's button stays disabled.
            Assert.True(game.Scene.RunUntil(() => dialog.rankButtons[0].isEnabled, 5f));
            Assert.False(dialog.rankButtons[6].isEnabled);
            // Each server line reads as method, path, query fields, form fields and the reply's
            // status after "->".
            Assert.Contains("GET /api/clan/assign_rank query={player_id=1002, rank_id=7} form={} -> 200", requests);
        }
    }

    [Fact]
    public void ExpellingAMemberShowsTheMembersListAgain()
    {
        using (var game = Start())
        {
            var requests = Requests();
            // Queuing the profile request with an id opens that player's profile directly, without
            // the members list.
            ActionManager.RequestClass_add(ActionManager.RequestTypes.OtherProfile, 1002);
            Assert.True(game.RunUntilState(StateMachine.GameState.OtherProfile));

            // The expel that the member's profile asks.
            ActionManager.Request<ClanNewMembersRequest>().SendClanKick("1002");
            Assert.True(game.RunUntilState(StateMachine.GameState.ClanMembers));
            // Exactly these two clan requests, in this order: the kick and then a reload of the
            // members of clan 5.
            Assert.Equal(new[] { "GET /api/clan/kick query={player_id=1002} form={} -> 200", "GET /api/clan/members query={clan_id=5} form={} -> 200" },
                requests.Where(r => r.StartsWith("GET /api/clan/")));
            Assert.Equal(2, game.Scene.State.GetSceneComponent<UIClanMembers>().grid.transform.childCount);
            // No request is left waiting once the members list is shown again.
            Assert.False(ActionManager.is_request_wait);
        }
    }

    [Fact]
    public void TheNewMembersButtonListsThePlayersAskingToJoin()
    {
        using (var game = Start())
        {
            UIClanMain main = OpenClan(game);
            main.OnNewMembers();
            Assert.True(game.RunUntilState(StateMachine.GameState.ClanNewMembers));
            UIClanNewMembers newMembers = game.Scene.State.GetSceneComponent<UIClanNewMembers>();
            Assert.Equal(1, newMembers.grid.transform.childCount);
            Assert.Equal("Newbie", newMembers.grid.transform.Find("001").GetComponent<UIClanNewMembers_Element>().elementName);
            Assert.True(newMembers.Button_declineAll.activeSelf);

            // The players without a clan, under the applicants, each with an invite.
            newMembers.OnShowWithoutClan();
            // Five rows are expected: two separators, one applicant and two players without a
            // clan.
            Assert.True(game.Scene.RunUntil(() => newMembers.unlimitedList.elementsDict.Count == 5, 5f));
            // A condition that is never true makes RunUntil run for the whole second; its result
            // is ignored, so the rows have time to be filled in.
            game.Scene.RunUntil(() => false, 1f);
            var rows = newMembers.unlimitedList.table.GetComponentsInChildren<UIClanNewMembers_Element>();
            // Each row is written as separator, name, stats and whether the invite button shows.
            // Separator rows have no name or stats, and only players without a clan can be
            // invited.
            Assert.Equal(new[] { "Want to join|||False", "|Newbie|310|False", "Players without a clan|||False", "|Loner|420|True", "|Drifter|150|True" }, rows.Select(r => r.separatorLabel.text + "|" + r.nameLabel.text + "|" + r.statsLabel.text + "|" + r.buttonInvite.activeSelf));
        }
    }

    [Fact]
    public void TheHistoryButtonListsTheClansEvents()
    {
        using (var game = Start())
        {
            UIClanMain main = OpenClan(game);
            main.OnHistory();
            Assert.True(game.RunUntilState(StateMachine.GameState.ClanHistory));
            FENNOVO_UnlimitedList_2 list = game.Scene.State.GetSceneComponent<UIClanHistory>().unlimitedList;
            // Each row's text without its colour codes.
            var rows = list.tblNew.GetComponentsInChildren<UIClanHistory_ElementUnlimited>().Select(r => Regex.Replace(r.mainlabel.text, @"\[[0-9A-F]{6}\]", ""));
            Assert.Equal(new[] { "2020-01-02 Hero founded the clan Wolves", "2020-03-02 Hero promoted Ann to Rank 3" }, rows);
        }
    }

    [Fact]
    public void TheSettingsRenameTheClan()
    {
        using (var game = Start())
        {
            UIClanMain main = OpenClan(game);
            main.OnSettingsMenu();
            Assert.True(game.RunUntilState(StateMachine.GameState.ClanSettings));
            UIClanSettings settings = game.Scene.State.GetSceneComponent<UIClanSettings>();
            Assert.Equal("Wolves", settings.clanName.text);
            Assert.True(settings.changeNameButton.activeSelf);

            settings.OnChangeName();
            Assert.True(settings.changeNameDialog.activeSelf);
            // The prefix sits on the positioner that is the parent of the cost label, so the text
            // ends with a space before the cost.
            Assert.Equal("Rename for ", settings.changeNameCoast.transform.parent.GetComponent<FENNOVO_WidgetPositioner>().labelPrev.text);
            Assert.Equal("Wolves", settings.clanNameInput.value);
            // The new name is typed into the input before OnChangeNameButton reads it.
            settings.clanNameInput.value = "Lions";
            settings.OnChangeNameButton();
            // The caption changes only after the reply has been handled, so the test waits for it
            // rather than checking it at once.
            Assert.True(game.Scene.RunUntil(() => settings.clanName.text == "Lions", 5f));
            Assert.Equal("Lions", settings.panel_data.clanName);
            Assert.False(settings.changeNameDialog.activeSelf);
            // Renaming keeps the game on the settings screen.
            Assert.Equal(StateMachine.GameState.ClanSettings, game.Scene.CurrentState);
        }
    }

    [Fact]
    public void TheBankOpensTheTreasuryAndTakesGold()
    {
        using (var game = Start())
        {
            var requests = Requests();
            UIClanMain main = OpenClan(game);
            // OnBuildingClick takes the button's GameObject, so the Bank building here leads to
            // the treasury.
            main.OnBuildingClick(Building(main, BuildingType.Bank).gameObject);
            Assert.True(game.RunUntilState(StateMachine.GameState.ClanTreasury));
            UIClanTreasury treasury = game.Scene.State.GetSceneComponent<UIClanTreasury>();
            Assert.Equal("300", treasury.tween_clan_gold.GetComponent<UILabel>().text);
            Assert.Equal("45000", treasury.tween_clan_silver.GetComponent<UILabel>().text);
            Assert.True(treasury.add_group.activeSelf);

            // After OnAdd_gold_2 and the confirmation, the request carries gold=100 and silver=0.
            treasury.OnAdd_gold_2();
            treasury.OnYesAddMoney();
            // The dialog closes before the reply arrives, since this is checked before the wait.
            Assert.False(treasury.addMoneyDialogGold.activeSelf);
            // This POST has an empty query, while the budget screen's send below carries id=5.
            Assert.True(game.Scene.RunUntil(() => requests.Contains("POST /api/clan/budget query={} form={gold=100, silver=0} -> 200"), 5f));
        }
    }

    [Fact]
    public void ABuildingOpensItsPanel()
    {
        using (var game = Start())
        {
            UIClanMain main = OpenClan(game);
            main.OnBuildingClick(Building(main, BuildingType.Academy).gameObject);
            Assert.True(game.RunUntilState(StateMachine.GameState.ClanBuilPanel));
            UIClanBuildingPanel panel = game.Scene.State.GetSceneComponent<UIClanBuildingPanel>();
            Assert.Equal("Academy", panel.caption.text);
            Assert.Equal("2 lvl.", panel.levelText.text);
            Assert.Contains("+100", panel.additionalCheckText.GetComponent<UILabel>().text);
            // The panel's gold is the treasury's 300, the same figure the treasury screen shows.
            Assert.Equal("300", panel.gold.GetComponent<UILabel>().text);
        }
    }

    [Fact]
    public void TheBonusesButtonShowsTheBuildingsAndLevelBonuses()
    {
        using (var game = Start())
        {
            var requests = Requests();
            UIClanMain main = OpenClan(game);
            main.OnShowBonusesPanel();
            Assert.True(game.RunUntilState(StateMachine.GameState.ClanBonuses));
            // First wait until the bonuses request has been logged, then run one second more so
            // its reply is shown.
            Assert.True(game.Scene.RunUntil(() => requests.Any(r => r.StartsWith("GET /api/clan/bonuses")), 5f));
            game.Scene.RunUntil(() => false, 1f);
            UIClanBonusPanel bonuses = game.Scene.State.GetSceneComponent<UIClanBonusPanel>();
            // The first two entries start with different colour codes, and the assertions fix both
            // of them.
            Assert.StartsWith("[C6C6C6]Archive", bonuses.builds[0].allText.text);
            Assert.StartsWith("[575757]Academy", bonuses.builds[1].allText.text);
            Assert.Equal(3, bonuses.levelTable.transform.childCount);
            Assert.Equal("300", bonuses.bankGold.GetComponent<UILabel>().text);
        }
    }

    [Fact]
    public void TheQuestButtonListsTheClanTasksOwnFirst()
    {
        using (var game = Start())
        {
            UIClanMain main = OpenClan(game);
            main.OnQuest();
            Assert.True(game.RunUntilState(StateMachine.GameState.ClanQuests));
            var log = game.Scene.State.GetSceneComponent<GameCore.UI.ClanQuest.UIClanQuestLog_v02>();
            Assert.Equal("3", log.L_diamond.text);
            Assert.Equal(2, log.listRoot.childCount);
            // PanelData is static, so this id of the player's own task stays readable from the
            // test.
            Assert.Equal(2, GameCore.UI.ClanQuest.UIClanQuestLog_v02.PanelData.quest_id_my);
            Assert.Equal("Kill the boss", log.listRoot.GetChild(0).GetComponent<GameCore.UI.ClanQuest.UIClanQuest>().description.text);
        }
    }

    [Fact]
    public void TheBudgetScreenShowsTheTreasuryAndSendsAContribution()
    {
        using (var game = Start())
        {
            var requests = Requests();
            // The budget screen is opened through the request pool with clan 5; the same id comes
            // back as id=5 in the POST.
            ActionManager.Instance.request_pool.GetRequest<ClanBudgetRequest>().SendClanBudget(5);
            Assert.True(game.RunUntilState(StateMachine.GameState.ClanBudget));
            var budget = game.Scene.State.GetSceneComponent<GameCore.UI.ClanBudget.UIClanBudget>();
            Assert.Equal("Wolves", budget.Label_name.text);
            Assert.Equal("300", budget.Label_gold.text);
            Assert.Equal("45000", budget.Label_silver.text);
            Assert.Equal("(no more than 500)", budget.Label_gold_limit.text);
            Assert.True(budget.Button_send_money.gameObject.activeSelf);

            // Both amounts are typed as strings into the inputs that the send button reads.
            budget.Input_gold.value = "50";
            budget.Input_silver.value = "1000";
            EventDelegate.Execute(budget.Button_send_money.onClick);
            Assert.True(game.Scene.RunUntil(() => requests.Contains("POST /api/clan/budget query={id=5} form={gold=50, silver=1000} -> 200"), 5f));
            // After the POST has been seen, one more second lets the reply clear the gold input to
            // "0".
            game.Scene.RunUntil(() => false, 1f);
            Assert.Equal("0", budget.Input_gold.value);
        }
    }

    [Fact]
    public void AnInvitationOpensAndAcceptingItShowsTheNewClan()
    {
        // In the invite folder's replies the game goes on from the main menu to the invitation by
        // itself.
        using (var game = Start("clan/invite"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.ClanInvation));
            UIClanInvation invitation = game.Scene.State.GetSceneComponent<UIClanInvation>();
            Assert.Equal("Ravens", invitation.ClanNameLabel.text);
            Assert.Equal("4", invitation.ClanLevel.text);

            invitation.OnAcceptInvation();
            Assert.True(game.RunUntilState(StateMachine.GameState.Clan));
            // Accepting switches the player to clan 9, the invitation's clan.
            Assert.Equal(9, Player.clan_id);
            UIClanMain main = game.Scene.State.GetSceneComponent<UIClanMain>();
            Assert.Equal("Ravens", Label(main, "caption").text);
            // In the newly joined clan the quest button stays hidden.
            Assert.False(main.questButton.activeSelf);
        }
    }

    [Fact]
    public void TheMainMenuOpensTheLeadersAdvertOnce()
    {
        using (var game = Start("clan/advert"))
        {
            var requests = Requests();
            UIMainMenu menu = game.Scene.State.GetSceneComponent<UIMainMenu>();
            Assert.True(menu.btnClanAdvert.gameObject.activeSelf);

            menu.OnBtnClanAdvert();
            Assert.True(game.RunUntilState(StateMachine.GameState.ClanAdvert));
            UIClanAdvert advert = game.Scene.State.GetSceneComponent<UIClanAdvert>();
            // The text is shown as given, with ":)" at its start.
            Assert.Equal(":)Gather at eight", advert.labelMainText.text);
            Assert.Equal("Ann", advert.labelSignName.text);
            // Opening the advert hides the menu's button and clears isHasData, so the advert is
            // offered only once.
            Assert.False(menu.btnClanAdvert.gameObject.activeSelf);
            Assert.False(UIClanAdvert.isHasData);
            // Opening it also reports it as read to the server.
            Assert.Contains(requests, r => r.StartsWith("GET /api/clan/hintRead "));
        }
    }

    [Fact]
    public void TheLeaderPostsAnAdvertFromTheInfoPanel()
    {
        using (var game = Start())
        {
            var requests = Requests();
            UIClanMain main = OpenClan(game);
            main.ShowClanInfo();
            main.OnChangeAdvert();
            Assert.True(main.setAdvertDialog.activeSelf);
            main.clanAdvertInput.value = "Gather at eight";
            main.OnAdvertButton();
            Assert.True(game.Scene.RunUntil(() => !main.setAdvertDialog.activeSelf, 5f));
            // The advert text goes as a form field of a POST with an empty query.
            Assert.Contains("POST /api/clan/hintAdd query={} form={text=Gather at eight} -> 200", requests);
        }
    }

    [Fact]
    public void TheDragonTreasureOpensTheLairAndTheLeaderFightsTheDragonToItsReward()
    {
        using (var game = Start())
        {
            var requests = Requests();
            game.Scene.State.GetSceneComponent<UIBackground>().OnDragonTreasure();
            Assert.True(game.RunUntilState(StateMachine.GameState.ClanDragonEnter));
            UIClanDragonEnter lair = game.Scene.State.GetSceneComponent<UIClanDragonEnter>();
            Assert.Equal("Fire cave", lair.CaveName.text);
            // The door cost keeps its white colour code in the label's suffix.
            Assert.Equal("[FFFFFF]100", lair.DoorBtnPositioner.labelPost.text);
            Assert.Equal("150", lair.DiamondsLabelPositioner.labelPost.text);
            Assert.True(lair.ArrowL.activeSelf);

            lair.OpenDragon();
            Assert.True(game.RunUntilState(StateMachine.GameState.ClanDragon));
            UIClanDragonV2 fight = game.Scene.State.GetSceneComponent<UIClanDragonV2>();
            Assert.Equal("Fire cave", fight.enemyStats.name_label.text);
            Assert.Equal("Hero", fight.playerStats.name_label.text);
            Assert.True(fight.btnStartBattle.gameObject.activeSelf);

            // Each blow plays a step of the fight's log; the killing blow asks for the reward.
            EventDelegate.Execute(fight.btnStartBattle.onClick);
            // Starting the battle plays the first step: the player is at 310 and the dragon at
            // 500, with its bar at half.
            Assert.True(game.Scene.RunUntil(() => fight.playerStats.health_label.text == "310", 5f));
            Assert.Equal("500", fight.enemyStats.health_label.text);
            Assert.Equal(0.5f, fight.enemyStats.health_bar.value);
            EventDelegate.Execute(fight.btnAttack.onClick);
            Assert.True(game.Scene.RunUntil(() => UIReward_v4.isRewardActive, 5f));
            Assert.Equal("0", fight.enemyStats.health_label.text);
            // The fight is asked for only once and its steps are replayed on each blow; the reward
            // is asked for once, after the killing blow.
            Assert.Equal(1, requests.Count(r => r.StartsWith("GET /api/clanDragon/fight ")));
            Assert.Equal(1, requests.Count(r => r.StartsWith("GET /api/clanDragon/getReward ")));
        }
    }

    [Fact]
    public void TheDragonTreasureIsAskedForAgainWhenTheServersReplyFailsAndThenOpensTheLair()
    {
        // The game reads its replies from replies.Folder, so Remove and Answer change what the
        // server gives during the test. The game is disposed before replies, since using blocks
        // end in reverse order.
        using (var replies = new RepliesCopy("clan"))
        using (var game = Start(replies.Folder))
        {
            var requests = Requests();
            // The reply is removed only after Start, so the main menu loaded with the full folder
            // and only the dragon request gets a 404.
            replies.Remove("api/clanDragon.json");
            game.Scene.State.GetSceneComponent<UIBackground>().OnDragonTreasure();
            Assert.True(game.Scene.RunUntil(() => requests.Any(r => r.StartsWith("GET /api/clanDragon ") && r.EndsWith("-> 404")), 5f));

            // The server answers again: the request goes out once more and the lair opens.
            replies.Answer("api/clanDragon.json", "clan/api/clanDragon.json");
            // The longer limit of 10 leaves time for the request to be sent again after the
            // failure.
            Assert.True(game.RunUntilState(StateMachine.GameState.ClanDragonEnter, 10f));
            Assert.Equal("Fire cave", game.Scene.State.GetSceneComponent<UIClanDragonEnter>().CaveName.text);
        }
    }

    [Fact]
    public void WithoutAClanTheClanButtonLeadsToCreatingOne()
    {
        // In the noclan folder's replies the player has no clan, so the clan request leads to the
        // sign-in screen.
        using (var game = Start("clan/noclan"))
        {
            var requests = Requests();
            ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan);
            Assert.True(game.RunUntilState(StateMachine.GameState.ClanSignIn));
            UIClanSignIn signIn = game.Scene.State.GetSceneComponent<UIClanSignIn>();
            Assert.Equal("500", signIn.L_price.text);
            Assert.True(signIn.Obj_want_on.activeSelf);

            // The name is typed with spaces around it; the request below shows it sent trimmed, as
            // "Bears".
            signIn.Input_clanName.value = " Bears ";
            signIn.OnCreateClan();
            Assert.True(game.RunUntilState(StateMachine.GameState.Clan));
            Assert.Contains("POST /api/clan/create query={} form={name=Bears} -> 200", requests);
            // After creating, the player's clan id comes from the reply: 12.
            Assert.Equal(12, Player.clan_id);
            Assert.Equal("Bears", Label(game.Scene.State.GetSceneComponent<UIClanMain>(), "caption").text);
        }
    }

    [Fact]
    public void FromAnInvitationTheClanIsViewedAndAJoinRequestSentAndWithdrawn()
    {
        using (var game = Start("clan/invite"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.ClanInvation));
            game.Scene.State.GetSceneComponent<UIClanInvation>().OnClanMore();
            Assert.True(game.RunUntilState(StateMachine.GameState.Clan));
            UIClanMain main = game.Scene.State.GetSceneComponent<UIClanMain>();
            Assert.False(main.myClan);
            Assert.True(main.headerWithBackButton.activeSelf);
            Assert.True(main.AddMePlease.activeSelf);
            // The apply label sits three levels under the button, at the first child of each
            // level.
            UILabel apply = main.AddMePlease.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<UILabel>();

            // The same button toggles: the first press sends the application, the second withdraws
            // it; each time the test waits on clanInfo.sentInvite.
            main.OnPressAddMePlease();
            Assert.True(game.Scene.RunUntil(() => main.clanInfo.sentInvite, 5f));
            Assert.Equal("Withdraw application", apply.text);

            main.OnPressAddMePlease();
            Assert.True(game.Scene.RunUntil(() => !main.clanInfo.sentInvite, 5f));
            Assert.Equal("Apply", apply.text);
        }
    }

    [Fact]
    public void AnUpgradeTheTreasuryCannotPayOffersTheTreasury()
    {
        using (var game = Start())
        {
            UIClanMain main = OpenClan(game);
            main.OnBuildingClick(Building(main, BuildingType.Academy).gameObject);
            Assert.True(game.RunUntilState(StateMachine.GameState.ClanBuilPanel));
            UIClanBuildingPanel panel = game.Scene.State.GetSceneComponent<UIClanBuildingPanel>();
            UIGoldDialog dialog = game.Scene.State.GetSceneComponent<UIGoldDialog>();

            // The upgrade is pressed on the last of the building's upgrade panels.
            panel.upPanels[panel.upPanels.Count - 1].GetComponent<UIBuildUpgrade>().OnButton();
            Assert.True(game.Scene.RunUntil(() => dialog.gameObject.activeSelf, 5f));
            // The treasury cannot pay, so a dialog is shown instead of an upgrade, the state stays
            // on the building panel and no request is left waiting.
            Assert.Equal("The treasury lacks silver", dialog.label_message.text);
            Assert.Equal(StateMachine.GameState.ClanBuilPanel, game.Scene.CurrentState);
            Assert.False(ActionManager.is_request_wait);

            // Accepting the dialog leads to the treasury.
            dialog.OnYes();
            Assert.True(game.RunUntilState(StateMachine.GameState.ClanTreasury));
        }
    }

    // The clan folder's game at the main menu (the log back to the host's, as Requests chains it).
    static Game Start(string folder = "clan")
    {
        // Resetting the log drops the wrapper left by an earlier test's Requests. Without it, each
        // test's wrapper would chain onto the last one and keep filling old queues.
        GameScene.Log = DefaultLog;
        var game = new Game(folder);
        // A start that never reaches the main menu fails the test here.
        Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
        return game;
    }

    // The common panel's clan button.
    static UIClanMain OpenClan(Game game)
    {
        // The clan request is queued and the test waits for the clan state, using RunUntilState's
        // default limit.
        ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan);
        Assert.True(game.RunUntilState(StateMachine.GameState.Clan));
        return game.Scene.State.GetSceneComponent<UIClanMain>();
    }

    // The clan screen's button of that building.
    static UIBuildingButton Building(UIClanMain main, BuildingType type)
    {
        // The buttons are read from the private "buildings" field through reflection. Find gives
        // null when no button has that type, and a renamed field makes GetField give null, so the
        // call throws.
        return ((List<UIBuildingButton>)typeof(UIClanMain).GetField("buildings", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(main)).Find(b => b.type == type);
    }

    /// <summary>
    /// Captured once, when the class's statics are set up, before Start or Requests first replace
    /// GameScene.Log.
    /// </summary>
    static readonly Action<string> DefaultLog = GameScene.Log;

    // The requests that the server stand-in answers from now on, as it logs them (from its own thread).
    static ConcurrentQueue<string> Requests()
    {
        // A concurrent queue, since the server writes its lines from its own thread while the test
        // reads them.
        var lines = new ConcurrentQueue<string>();
        // The previous log is kept so every line still reaches it after the wrapper is installed.
        Action<string> log = GameScene.Log;
        GameScene.Log = line =>
        {
            // Only server lines are kept, without their prefix: "[server] GET /api/clan/kick ..."
            // is stored as "GET /api/clan/kick ...".
            if (line.StartsWith("[server] "))
                lines.Enqueue(line.Substring("[server] ".Length));
            log(line);
        };
        return lines;
    }

    static UILabel Label(object screen, string field)
    {
        // The field is looked up by name whether it is public or not; a missing field or one that
        // is not a UILabel makes this throw.
        return (UILabel)screen.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(screen);
    }
}

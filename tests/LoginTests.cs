/*
 * Runs the game from the login reply folders and checks sign-in, the main menu actions reached
 * after it, the settings, push reminders and install reports. Most checks read the server log:
 * Count and First match logged request lines by their text, and Hold keeps one call's reply back
 * until Release. LoginRulesTests checks the ActionManager queue: queued actions run one at a time
 * while is_request_wait is set, a reply later than V_request_timeout no longer blocks the queue,
 * and an unanswered request is sent 1 + V_resend_max times in all. It also checks that setting
 * StateMachine.state swaps the visible screen and records BackState and prevState. A static
 * setting that a test changes is restored in finally, because static fields outlive the Game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.Tools;
using GameCore.UI;
using GameCore.UI.Login;
using GameCore.UI.MainMenu;
using GameCore.UI.Social;
using Host;
using UnityEngine;
using Xunit;

public class LoginTests
{
    [Fact]
    public void ThePasswordLoginIsRefusedByTheDeviceCheck()
    {
        using (var server = new ServerLog())
        using (var game = new Game("login/signedout"))
        {
            // The main menu reply says that nobody is signed in: the login screen opens.
            Assert.True(game.RunUntilState(StateMachine.GameState.Login));
            UILogin login = game.Scene.State.GetSceneComponent<UILogin>();
            Assert.True(login.gameObject.activeSelf);
            Assert.False(game.Scene.State.GetSceneComponent<UIMainMenu>().gameObject.activeSelf);

            login.login_label.value = "hero";
            login.password_label.value = "secret";
            // The first call shows the form, which is checked after one second. The second call
            // comes with the form already shown, and the scene then runs for two seconds.
            login.ShowLoginForm();
            game.Scene.RunUntil(() => false, 1f);
            Assert.True(login.login_panel.gameObject.activeSelf);
            login.ShowLoginForm();
            game.Scene.RunUntil(() => false, 2f);

            // The login is kept in PlayerPrefs, yet no login call reaches the server, nothing is
            // left in the queue and the state stays on Login.
            Assert.Equal("hero", PlayerPrefs.GetString("Login"));
            Assert.Equal(0, server.Count("/api/auth/login"));
            Assert.Equal(0, ActionManager.RequestsInList());
            Assert.Equal(StateMachine.GameState.Login, game.Scene.CurrentState);
        }
    }

    [Fact]
    public void TheNewGameButtonStartsAGameAndOpensTheMainMenu()
    {
        using (var replies = new RepliesCopy("login/signedout"))
        using (var server = new ServerLog())
        using (var game = new Game(replies.Folder))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.Login));
            // From now on the server knows the new player's session.
            replies.Answer("api.json", "login/api.json");
            // The session calls are counted before NewGame, so the check after it sees exactly one
            // more, whatever ran while the login screen was reached.
            int sessionRequests = server.Count("GET /api query={PHPSESSID=stand-in-session}");

            game.Scene.State.GetSceneComponent<UILogin>().NewGame();

            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            // After exactly one start call and one more session call, Player.phpsessid holds the
            // reply's session. The header then shows level, strength, health, defense, gold and
            // silver from that reply.
            Assert.Equal(1, server.Count("POST /api/auth/start"));
            Assert.Equal(sessionRequests + 1, server.Count("GET /api query={PHPSESSID=stand-in-session}"));
            Assert.Equal("stand-in-session", Player.phpsessid);
            Assert.Equal("level 12, strength 120, health 340, defense 95, gold 250, silver 15300", game.Scene.Header());
        }
    }

    [Fact]
    public void TheSocialLoginButtonsNeverSignIn()
    {
        using (var server = new ServerLog())
        using (var game = new Game("login/signedout"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.Login));
            UILogin login = game.Scene.State.GetSceneComponent<UILogin>();
            // Lines marked "[server]" are counted beforehand, so any request sent by the first
            // button would raise the count.
            int before = server.Count("[server]");

            // VK never signs in, so its callback never comes: nothing is sent.
            login.LoginVK();
            game.Scene.RunUntil(() => false, 2f);
            Assert.Equal(before, server.Count("[server]"));
            Assert.Equal(StateMachine.GameState.Login, game.Scene.CurrentState);

            // Odnoklassniki answers its sign-in with failure: no OK token reaches the server.
            login.LoginOK();
            // Waits up to 30 s until nothing is queued or awaited, then one more second for late
            // effects. No logged line may carry an access_token.
            game.Scene.RunUntil(() => ActionManager.RequestsInList() == 0 && !ActionManager.is_request_wait, 30f);
            game.Scene.RunUntil(() => false, 1f);
            Assert.Equal(0, server.Count("access_token"));
            Assert.Equal(StateMachine.GameState.Login, game.Scene.CurrentState);
        }
    }

    [Fact]
    public void TheWakeUpPanelShowsTheCooldownsAndItsButtonEndsThemForGold()
    {
        using (var game = new Game("login"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            // A lair cooldown above zero is the condition for the wake-up panel to have anything
            // to end.
            Assert.True(Player.cooldownLair.cooldown > 0);

            // Lair, arena and travel are on cooldown: the clock opens the wake-up panel, a line a
            // cooldown and the price.
            UIMainMenu menu = game.Screen<UIMainMenu>();
            menu.Show_Clocks();
            UIMainMenu_Wakeup_Panel panel = menu.wakeup_panel;
            Assert.True(panel.gameObject.activeSelf);
            // The price label reads 5, the gold that the wake-up costs.
            Assert.Equal("5", panel.price_label.text);
            Assert.StartsWith("0:4", panel.timer_labels[2].text);

            panel.WakeUp();

            // The main menu asks for a refresh after the wake-up; the wake-up's own reply is checked.
            Assert.True(game.Scene.RunUntil(() => Player.gold == 245, 30f));
            Assert.Equal(0, Player.cooldownLair.cooldown);
            Assert.Equal(StateMachine.GameState.MainMenu, game.Scene.CurrentState);
        }
    }

    [Fact]
    public void TheDailyChestGivesItsPrizeAndGoesOnCooldown()
    {
        using (var game = new Game("login"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            // Chest 1 must start enabled, with its open look shown.
            Assert.True(Player.ChestNumber(1).isEnabled);

            UIChestRetantion chest = game.Screen<UIMainMenu>().GetComponentsInChildren<UIChestRetantion>().Single(c => c.chestNum == 1);
            Assert.True(chest.objOpen.activeSelf);
            chest.GetReward();

            UIReward_v4 reward = game.Scene.State.GetSceneComponent<UIReward_v4>();
            Assert.True(game.Scene.RunUntil(() => reward.gameObject.activeSelf, 30f));
            // The reward window shows one label per prize, "+5" and then "+300". The reply
            // disables the chest, and its closed look must show within one second.
            Assert.Equal(new[] { "+5", "+300" }, reward.line_grid.transform.Cast<Transform>().Select(t => t.GetComponent<UILabel>().text).ToArray());
            Assert.False(Player.ChestNumber(1).isEnabled);
            Assert.True(game.Scene.RunUntil(() => chest.objClose.activeSelf, 1f));
        }
    }

    [Fact]
    public void TappingTheDailyChestAgainBeforeItsReplyAsksForNoSecondPrize()
    {
        using (var server = new ServerLog())
        using (var game = new Game("login"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            UIChestRetantion chest = game.Screen<UIMainMenu>().GetComponentsInChildren<UIChestRetantion>().Single(c => c.chestNum == 1);

            // The player taps again while the first tap's reply is still on its way.
            server.Hold("/api/profile/dailyChestOpen");
            chest.GetReward();
            Assert.True(game.Scene.RunUntil(() => server.Count("/api/profile/dailyChestOpen") == 1, 30f));
            game.Scene.RunUntil(() => false, 0.5f);
            chest.GetReward();
            server.Release();

            // After Release the chest closes. Two more seconds leave room for a second call, and
            // the log must still hold only one.
            Assert.True(game.Scene.RunUntil(() => chest.objClose.activeSelf, 30f));
            game.Scene.RunUntil(() => false, 2f);
            Assert.Equal(1, server.Count("/api/profile/dailyChestOpen"));
        }
    }

    [Fact]
    public void TheSettingsButtonOpensTheSettingsWithThePlayersName()
    {
        using (var game = new Game("login"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

            game.Scene.State.GetSceneComponent<UIMainMenu>().ShowHideSettingsPanel();

            UISettingsPanel panel = UISettingsPanel.inst;
            Assert.True(game.Scene.RunUntil(() => panel.gameObject.activeSelf, 30f));
            // The name input holds the player's name, and the id label contains the player's id,
            // 1001.
            Assert.Equal("Hero", panel.input_name.value);
            Assert.Contains("1001", panel.label_id.text);
        }
    }

    [Fact]
    public void TheSettingsSaveANewNameAndPasswordTogether()
    {
        using (var server = new ServerLog())
        using (var game = new Game("login"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            game.Scene.State.GetSceneComponent<UIMainMenu>().ShowHideSettingsPanel();
            UISettingsPanel panel = UISettingsPanel.inst;
            Assert.True(game.Scene.RunUntil(() => panel.gameObject.activeSelf, 30f));

            panel.input_name.value = "Hero2";
            panel.input_pass.value = "secret7";
            // Name and password must travel in one POST, which is why both are checked in the same
            // first logged line.
            panel.Save();
            Assert.True(game.Scene.RunUntil(() => server.Count("POST /api/profile/settings") == 1, 30f));
            Assert.Contains("password=secret7", server.First("POST /api/profile/settings"));
            Assert.Contains("name=Hero2", server.First("POST /api/profile/settings"));
        }
    }

    [Fact]
    public void TheLanguageSwitchChangesTheLanguageOnceTheServerAgrees()
    {
        using (var server = new ServerLog())
        using (var game = new Game("login"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            // English is the starting language, and label_id reads "Your ID: 1001" in it.
            Assert.Equal(I2.Loc.FENNOVO_Localization.Langs.English, I2.Loc.FENNOVO_Localization.currentLang);
            // The settings screen (a bundle) opens from the main menu, in English; its language button.
            game.Scene.State.GetSceneComponent<UIMainMenu>().ShowHideSettingsPanel();
            Assert.True(game.Scene.RunUntil(() => UISettingsPanel.inst.gameObject.activeSelf, 30f));
            Assert.Equal("Your ID: 1001", UISettingsPanel.inst.label_id.text);

            UISettingsPanel.inst.SwitchLang();
            Assert.True(UISwitchLang.inst.gameObject.activeSelf);
            // btnRU is pressed through its FENNOVO_Button's onClick. currentLang is awaited rather
            // than checked at once, because it changes only after the changeLang reply.
            EventDelegate.Execute(UISwitchLang.inst.btnRU.GetComponent<FENNOVO_Button>().onClick);

            Assert.True(game.Scene.RunUntil(() => I2.Loc.FENNOVO_Localization.currentLang == I2.Loc.FENNOVO_Localization.Langs.Russian, 30f));
            // Exactly one call with lang=RU is logged, after which the language and ID labels show
            // Russian text.
            Assert.Equal(1, server.Count("/api/profile/changeLang query={lang=RU}"));
            Assert.Equal("Язык: [C9C9C9]Русский", UISettingsPanel.inst.labelCurrentLang.text);
            Assert.StartsWith("Ваш ID: ", UISettingsPanel.inst.label_id.text);

            UISettingsPanel.inst.SwitchLang();
            EventDelegate.Execute(UISwitchLang.inst.btnGE.GetComponent<FENNOVO_Button>().onClick);
            // The second switch repeats the same path from Russian to German, this time with
            // lang=DE.
            Assert.True(game.Scene.RunUntil(() => I2.Loc.FENNOVO_Localization.currentLang == I2.Loc.FENNOVO_Localization.Langs.German, 30f));
            Assert.Equal(1, server.Count("/api/profile/changeLang query={lang=DE}"));
            Assert.Equal("Sprache: [C9C9C9]Deutsch", UISettingsPanel.inst.labelCurrentLang.text);
            Assert.StartsWith("Deine ID: ", UISettingsPanel.inst.label_id.text);
        }
    }

    [Fact]
    public void TheMainMenuSchedulesTheTournamentReminderAndTheSettingsTurnItOff()
    {
        using (var server = new ServerLog())
        using (var game = new Game("login"))
        {
            // The player has allowed notifications on the device.
            PushNotificationService.RegisterForNotif(true);
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            UIMainMenu menu = game.Scene.State.GetSceneComponent<UIMainMenu>();
            // The label's lines are checked in the form that DebugLocalNotifications writes, with
            // the id followed by the type in brackets. "tournament [Tournament]" is therefore the
            // reminder scheduled under the tournament id.
            menu.SettingsShowPushNotificationsList();
            Assert.Contains("tournament [Tournament]", NotificationsLabel(menu).text);
            Assert.Contains("arena [Arena]", NotificationsLabel(menu).text);

            // Turning the arena reminder off keeps the tournament one.
            UISettingsPanel.inst.SwitchArenaPushStat();
            menu.SettingsShowPushNotificationsList();
            // After the arena switch no line may mention arena at all, while the tournament line
            // stays.
            Assert.DoesNotContain("arena", NotificationsLabel(menu).text);
            Assert.Contains("tournament [Tournament]", NotificationsLabel(menu).text);

            UISettingsPanel.inst.SwitchTornPushStat();
            menu.SettingsShowPushNotificationsList();
            Assert.DoesNotContain("tournament", NotificationsLabel(menu).text);
            // The tournament switch drops its line and stores 0 under PushTournament, which reads
            // back as false.
            Assert.False(PushNotificationService.isTournamentPushGameSettingsActive);

            // The game's notify switch goes to the server.
            ActionManager.RequestAdd(() => ActionManager.Request<LocalNotificationRequest>().SendStateNotification(0));
            Assert.True(game.Scene.RunUntil(() => server.Count("/api/main/setNotifyEnabled query={value=0}") == 1 && ActionManager.RequestsInList() == 0, 30f));
        }
    }

    [Fact]
    public void TheReferrerIsReportedAndTheGooglePlayTrackWaitsForASession()
    {
        using (var replies = new RepliesCopy("login/signedout"))
        using (var server = new ServerLog())
        using (var game = new Game(replies.Folder))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.Login));
            // The referrer string carries utm_campaign=spring. The call checked below sends that
            // value as ref=spring, together with google_id=g-1001.
            ActionManager.Request<CheckRefferalRequest>().Send("g-1001", "utm_source=google&utm_campaign=spring", 1);
            ActionManager.Request<GoogleReferalRequest>().Send();

            // CheckRefferalFirst becomes 1 once the referrer has been reported. At that point no
            // session exists yet, and no track call has been logged.
            Assert.True(game.Scene.RunUntil(() => PlayerPrefs.GetInt("CheckRefferalFirst") == 1, 30f));
            Assert.Equal(1, server.Count("/api/auth/setRefGP query={google_id=g-1001, ref=spring}"));
            Assert.Equal(0, server.Count("/api/auth/googlePlayTrack"));

            // A new game gives the session; the track goes with it.
            replies.Answer("api.json", "login/api.json");
            game.Scene.State.GetSceneComponent<UILogin>().NewGame();
            // After NewGame the track call is logged exactly once, carrying the new session id.
            Assert.True(game.Scene.RunUntil(() => server.Count("/api/auth/googlePlayTrack query={PHPSESSID=stand-in-session}") == 1, 30f));
        }
    }

    [Fact]
    public void ThePartnerInstallIsReportedOnce()
    {
        using (var server = new ServerLog())
        using (var game = new Game("login"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            PartnerDataRequest partner = ActionManager.Request<PartnerDataRequest>();
            // af_sub3, af_sub4 and af_sub5 come out in the install call as extra, partnerUrl and
            // channelId.
            string data = "{\"af_sub3\":\"spring\",\"af_sub4\":\"forum\",\"af_sub5\":\"7\"}";

            partner.SendPartnerData(data, true);
            // The first send stores firstInstall = 1. The second send, made with the flag already
            // set, must send nothing, so exactly one install call is logged.
            Assert.True(game.Scene.RunUntil(() => PlayerPrefs.GetInt("firstInstall") == 1, 30f));
            partner.SendPartnerData(data, true);
            game.Scene.RunUntil(() => false, 1f);

            Assert.Equal(1, server.Count("/api/auth/install"));
            string line = server.First("/api/auth/install");
            Assert.Contains("extra=spring", line);
            Assert.Contains("partnerUrl=forum", line);
            Assert.Contains("channelId=7", line);
        }
    }

    static UILabel NotificationsLabel(UIMainMenu menu)
    {
        // The label lives under Panel_settings_player at this child path. If the path changes,
        // Find returns null and GetComponent then throws.
        return menu.Panel_settings_player.transform.Find("AnchorPushNotifications/PanelPushNotifications/Label").GetComponent<UILabel>();
    }
}

public class LoginRulesTests
{
    [Fact]
    public void TheQueueRunsOneRequestAtATime()
    {
        using (var game = new Game("login"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            // Waits for the startup requests to drain, so the two actions below are the only ones
            // in the queue.
            Assert.True(game.Scene.RunUntil(() => ActionManager.RequestsInList() == 0, 30f));
            int first = 0, second = 0;
            // The first waits for its reply (is_request_wait stays set); the second answers at once.
            ActionManager.RequestAdd(() => first++);
            ActionManager.RequestAdd(() => { second++; ActionManager.is_request_wait = false; });

            // After one second the first action has run once and the second not at all, because
            // the first never cleared is_request_wait.
            game.Scene.RunUntil(() => false, 1f);
            Assert.Equal(1, first);
            Assert.Equal(0, second);

            // Clearing the flag by hand lets the queue move on. The second action clears the flag
            // itself, so the queue ends empty.
            ActionManager.is_request_wait = false;
            game.Scene.RunUntil(() => false, 0.5f);
            Assert.Equal(1, first);
            Assert.Equal(1, second);
            Assert.Equal(0, ActionManager.RequestsInList());
        }
    }

    [Fact]
    public void AReplyThatComesAfterTheQueueMovedOnIsDropped()
    {
        // V_request_timeout is static, so its value is saved here and restored in finally; later
        // tests then get the usual timeout.
        float timeout = ActionManager.V_request_timeout;
        using (var server = new ServerLog())
        using (var game = new Game("login"))
        {
            try
            {
                Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
                Assert.True(game.Scene.RunUntil(() => ActionManager.RequestsInList() == 0, 30f));
                // The settings get no answer in time: the queue goes on to the next request.
                server.Hold("/api/profile/settings");
                // A zero timeout makes the held settings call time out at once. The next queued
                // action clears is_request_wait so that the queue can drain.
                ActionManager.V_request_timeout = 0f;
                ActionManager.RequestClass_add(ActionManager.RequestTypes.Settings);
                ActionManager.RequestAdd(() => ActionManager.is_request_wait = false);
                Assert.True(game.Scene.RunUntil(() => server.Count("/api/profile/settings") == 1 && ActionManager.RequestsInList() == 0, 30f));

                // The late answer is read (its player data is taken) but not shown.
                server.Release();
                // The late reply raises silver from 15300 to 15400, which shows that its player
                // data is applied. One more second then shows that the settings panel stays
                // hidden.
                Assert.True(game.Scene.RunUntil(() => Player.silver == 15400, 30f));
                game.Scene.RunUntil(() => false, 1f);
                Assert.False(UISettingsPanel.inst.gameObject.activeSelf);
            }
            finally
            {
                ActionManager.V_request_timeout = timeout;
            }
        }
    }

    [Fact]
    public void ARequestWithoutAnAnswerIsSentAgainThenDropped()
    {
        using (var server = new ServerLog())
        using (var game = new Game("login/offline"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.Login));

            // The server has no answer for the new game: the request is resent V_resend_max times.
            game.Scene.State.GetSceneComponent<UILogin>().NewGame();

            // If V_resend_max were 2, for example, three start calls would be logged in all. The
            // extra three seconds check that no further call follows and that the state stays on
            // Login.
            Assert.True(game.Scene.RunUntil(() => server.Count("/api/auth/start") == 1 + ActionManager.V_resend_max && ActionManager.RequestsInList() == 0, 30f));
            game.Scene.RunUntil(() => false, 3f);
            Assert.Equal(1 + ActionManager.V_resend_max, server.Count("/api/auth/start"));
            Assert.Equal(0, ActionManager.RequestsInList());
            Assert.Equal(StateMachine.GameState.Login, game.Scene.CurrentState);
        }
    }

    [Fact]
    public void AStateChangeShowsItsScreenHidesTheOthersAndKeepsTheStateLeft()
    {
        using (var game = new Game("login"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            StateMachine state = game.Scene.State;
            GameObject menu = state.GetScene("UIMainMenu");
            GameObject login = state.GetScene("UILogin");
            Assert.True(menu.activeSelf);
            Assert.True(state.CommonPanels.activeSelf);

            // Setting state to Login shows the login scene, hides the menu and the common panels,
            // and stores the state left behind in BackState.
            state.state = StateMachine.GameState.Login;
            Assert.True(login.activeSelf);
            Assert.False(menu.activeSelf);
            Assert.False(state.CommonPanels.activeSelf);
            Assert.Equal(StateMachine.GameState.MainMenu, StateMachine.BackState);

            // The same state again changes nothing.
            state.state = StateMachine.GameState.Login;
            Assert.Equal(StateMachine.GameState.MainMenu, StateMachine.BackState);

            // Going back to the main menu makes Login both BackState and prevState.
            state.state = StateMachine.GameState.MainMenu;
            Assert.True(menu.activeSelf);
            Assert.False(login.activeSelf);
            Assert.Equal(StateMachine.GameState.Login, StateMachine.BackState);
            Assert.Equal(StateMachine.GameState.Login, StateMachine.prevState);
        }
    }
}

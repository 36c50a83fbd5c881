using GameCore.Common;
using GameCore.Net;
using GameCore.UI;
using GameCore.UI.BattleForLands;
using GameCore.UI.Common;
using GameCore.UI.Fight;
using GameCore.UI.FightMain_PVP;
using GameCore.UI.HeroTournament;
using GameCore.UI.MainMenu;
using GameCore.UI.PVP_ArmyWar;
using GameCore.UI.PVP_Survival;
using GameCore.UI.PvP;
using Host;
using UnityEngine;
using Xunit;

/// <summary>
/// The PvP modes as the player reaches them: the PvP lobby and fight, the hero tournament, the
/// arena (coliseum), survival, army war and the battle for lands; then the rules of the PvP
/// request configurator's replies.
/// </summary>
public class PvpTests
{

    [Fact]
    public void TheLeagueRequestFillsThePvPLobbyAndEnteringStartsTheFight()
    {
        using (var game = new Game("pvp"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

            // No screen of the first commit calls these two requests; they are called as a button would.
            ActionManager.Request<PvPLeagueRequest>().Send();

            Assert.True(game.RunUntilState(StateMachine.GameState.PvPLobby));
            UIPvPLobby lobby = game.Screen<UIPvPLobby>();
            Assert.Equal("League 2", lobby.league_label.text);
            Assert.Equal("Rating: 1340", lobby.rating_label.text);
            Assert.True(lobby.quest_scroll.gameObject.activeSelf);
            Assert.Equal("Win fights (1 of 3)", lobby.quest_description.text);

            ActionManager.Request<PvPFight>().SendEnter();

            Assert.True(game.RunUntilState(StateMachine.GameState.Fight));
            Assert.True(game.Screen<UIFight>().gameObject.activeSelf);
        }
    }

    [Fact]
    public void AColiseumFightFromTheQueueShowsTheHitsAndHealthOfTheRepliesAndEndsInTheRewardAndTheLobby()
    {
        using (var replies = new RepliesCopy("pvp"))
        using (var server = new ServerLog())
        using (var game = new Game(replies.Folder))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

            game.Screen<UIBackground>().OnPvP();

            Assert.True(game.RunUntilState(StateMachine.GameState.PvPLobby));
            UIFightMain_PVP lobby = game.Screen<UIFightMain_PVP>();
            Assert.Equal("Your rating: 1340", lobby.L_rating.text);
            Assert.Equal("League 2", lobby.L_league.text);

            // Entering puts the player in the queue; that reply has no quest (pvp_task): the quest's
            // parts hide, the lobby stays and shows the queue.
            replies.Answer("api/pvp/in.json", "pvp/coliseum/api/queue.json");
            lobby.On_enter();
            Assert.True(game.Scene.RunUntil(() => lobby.L_wait.text == "In queue: 3/5", 5f));
            Assert.True(lobby.Obj_wait_panel.activeSelf);
            Assert.True(lobby.Obj_finished_label.gameObject.activeSelf);
            Assert.True(lobby.gameObject.activeInHierarchy);

            // The queue fills: the lobby's next poll leads into the fight.
            replies.Answer("api/pvp.json", "pvp/api/pvp/in.json");
            Assert.True(game.RunUntilState(StateMachine.GameState.FightPvpArena));
            replies.Answer("api/pvp.json", "pvp/api/pvp.json");
            PvpBattleAnimationManager fight = UIFightPvpArena.AnimationManager;
            Assert.Equal("Rival", fight.labelEnemyName.text);
            Assert.Equal("320", fight.labelEnemyHealth.text);
            Assert.Equal("120", fight.labelPlStrength.text);
            Assert.Equal("95", fight.labelPlDefense.text);

            // Two taps, each shown at once as an estimate (120 * 120 / (120 + 80) = 72); the next poll
            // carries them, and its reply's enemy health and the enemy's hit are shown.
            TwoTapsAndTheReply(game, "176", "1", "275");
            Assert.Contains("target_id=2002", server.First("/api/pvp/fight"));

            // A tap never kills: at 1 health it misses, and the fight's log says so in the miss colour.
            game.Screen<UIFightPvpArena>().OnAttack();
            FENNOVO_log_list_2 log = fight.logListDisplay;
            Assert.True(game.Scene.RunUntil(() => System.Array.Exists(log.M_messages, m => m.GetComponent<UILabel>().text == "You missed"), 5f));
            Assert.Equal(log.C_colors[3], System.Array.Find(log.M_messages, m => m.GetComponent<UILabel>().text == "You missed").GetComponent<UILabel>().color);

            // The fight's result: the win plays out, the reward shows, closing it returns to the lobby.
            replies.Answer("api/pvp.json", "pvp/coliseum/api/pvp.json");
            CloseTheReward(game, StateMachine.GameState.PvPLobby);
            Assert.Equal("Your rating: 1365", lobby.L_rating.text);
        }
    }

    [Fact]
    public void ATournamentRoundFromTheSignUpShowsTheHitsAndHealthOfTheRepliesAndEndsInTheReward()
    {
        using (var replies = new RepliesCopy("pvp"))
        using (var server = new ServerLog())
        using (var game = new Game(replies.Folder))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

            game.Screen<UIBackground>().OnHeroesTournament();

            Assert.True(game.RunUntilState(StateMachine.GameState.HeroTournamentMain));
            UIHeroTournament tournament = game.Screen<UIHeroTournament>();
            Assert.Equal("Before the start", tournament.labelTimer.text);
            Assert.Equal("ENTER", tournament.labelDoorEnter.text);
            Assert.Equal("Heroes: 7", tournament.labelTotalCount.text);
            Assert.True(tournament.objBtnHistory.activeSelf);

            tournament.OnEnter();

            Assert.True(game.Scene.RunUntil(() => tournament.labelTotalCount.text == "Heroes: 8", 5f));
            Assert.False(tournament.objBtnHistory.activeSelf);

            // The wait before the round: the team's heroes in the waiting list.
            replies.Answer("api/tourney.json", "pvp/tourney/api/wait.json");
            ActionManager.RequestAdd(() => ActionManager.Request<HeroTournament_Request>().Send());
            UIHeroTournament_Waiting waiting = tournament.GetComponent<UIHeroTournament_Waiting>();
            Assert.True(game.Scene.RunUntil(() => waiting.gridPanel.transform.childCount == 2 && !ActionManager.is_request_wait, 5f));

            // The round begins against Ingrid; two taps and the reply to them.
            replies.Answer("api/tourney.json", "pvp/tourney/api/fight.json");
            ActionManager.RequestAdd(() => ActionManager.Request<HeroTournament_Request>().Send());
            Assert.True(game.RunUntilState(StateMachine.GameState.FightPvpArena));
            PvpBattleAnimationManager fight = UIFightPvpArena.AnimationManager;
            Assert.Equal("Ingrid", fight.labelEnemyName.text);
            Assert.Equal("220", fight.labelEnemyHealth.text);
            TwoTapsAndTheReply(game, "84", "118", "310");
            Assert.Contains("targetId=2101", server.First("/api/tourney/attack"));

            // Ingrid falls: the round's win plays out and the reward shows; the player then waits for the next round.
            replies.Answer("api/tourney.json", "pvp/tourney/api/round.json");
            Assert.True(game.Scene.RunUntil(() => UIReward_v4.isRewardActive, 30f));
            replies.Answer("api/tourney.json", "pvp/tourney/api/next.json");
            CloseTheReward(game, StateMachine.GameState.HeroTournamentMain);
        }
    }

    [Fact]
    public void ASurvivalFightFromTheSignUpShowsTheHitsAndHealthOfTheRepliesAndEndsInTheReward()
    {
        using (var replies = new RepliesCopy("pvp"))
        using (var server = new ServerLog())
        using (var game = new Game(replies.Folder))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

            game.Screen<UIBackground>().OnSurvival();

            Assert.True(game.RunUntilState(StateMachine.GameState.Survival));
            UI_PVP_Survival survival = game.Screen<UI_PVP_Survival>();
            Assert.Equal("Heroes: 5", survival.labelCounter.text);
            Assert.True(survival.objDoorOpened.activeSelf);

            // The door leads into the battle, which the server then reports as running.
            EventDelegate.Execute(survival.btnDoor.onClick);
            replies.Answer("api/survival.json", "pvp/survival/api/battle.json");

            Assert.True(game.RunUntilState(StateMachine.GameState.SurvivalBattle));
            Assert.True(survival.PanelBattle.activeSelf);
            PvpBattleAnimationManager fight = UIFightPvpArena.AnimationManager;
            Assert.True(game.Scene.RunUntil(() => fight.labelEnemyName.text == "Solveig", 5f));
            Assert.Equal("300", fight.labelEnemyHealth.text);

            // Another fighter's hit on Solveig in the reply comes off after the reply's health is shown.
            TwoTapsAndTheReply(game, "164", "124", "305");
            Assert.Contains("targetId=3003", server.First("/api/survival/attack"));

            // The last one standing: the win plays out, the reward shows, closing it returns to survival.
            replies.Answer("api/survival.json", "pvp/survival/api/reward.json");
            CloseTheReward(game, StateMachine.GameState.Survival);
        }
    }

    [Fact]
    public void AnArmyWarBattleFromTheSignUpShowsTheHitsAndHealthOfTheRepliesAndEndsInTheReward()
    {
        using (var replies = new RepliesCopy("pvp"))
        using (var server = new ServerLog())
        using (var game = new Game(replies.Folder))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

            game.Screen<UIBackground>().OnArmyWar();

            Assert.True(game.RunUntilState(StateMachine.GameState.ArmyWar));
            UI_PVP_ArmyWar army = game.Screen<UI_PVP_ArmyWar>();
            Assert.Equal("Heroes: 3", army.labelCounter.text);
            Assert.True(army.objDoorOpened.activeSelf);

            EventDelegate.Execute(army.btnDoor.onClick);

            Assert.True(game.Scene.RunUntil(() => army.labelCounter.text == "Heroes: 4", 5f));
            Assert.Equal(StateMachine.GameState.ArmyWar, game.Scene.CurrentState);

            // The war begins: the screen's next poll leads into the battle against Bjorn, with each army's count.
            replies.Answer("api/army.json", "pvp/army/api/battle.json");
            Assert.True(game.RunUntilState(StateMachine.GameState.ArmyWarBattle));
            PvpBattleAnimationManager fight = UIFightPvpArena.AnimationManager;
            Assert.Equal("Bjorn", fight.labelEnemyName.text);
            Assert.Equal("280", fight.labelEnemyHealth.text);
            Assert.Equal("1", army.labelsHeroCounters[1].text);

            TwoTapsAndTheReply(game, "140", "131", "320");
            Assert.Contains("targetId=4004", server.First("/api/army/attack"));

            // The other armies fall: the win plays out, the reward shows, closing it leaves the army war screen.
            replies.Answer("api/army.json", "pvp/army/api/reward.json");
            CloseTheReward(game, StateMachine.GameState.ArmyWar);
        }
    }

    [Fact]
    public void AnArmyWarBattleWhoseFirstReplyCarriesNoArmyCountsStillOpens()
    {
        using (var replies = new RepliesCopy("pvp"))
        using (var game = new Game(replies.Folder))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

            game.Screen<UIBackground>().OnArmyWar();
            Assert.True(game.RunUntilState(StateMachine.GameState.ArmyWar));
            UI_PVP_ArmyWar army = game.Screen<UI_PVP_ArmyWar>();
            EventDelegate.Execute(army.btnDoor.onClick);
            Assert.True(game.Scene.RunUntil(() => army.labelCounter.text == "Heroes: 4", 5f));

            // The war begins with a reply that leaves out the armies' counts.
            replies.Answer("api/army.json", "pvp/army/api/battle_counts_later.json");
            Assert.True(game.RunUntilState(StateMachine.GameState.ArmyWarBattle));
            Assert.Equal("Bjorn", UIFightPvpArena.AnimationManager.labelEnemyName.text);
        }
    }

    [Fact]
    public void TheBattleForLandsButtonOpensTheMapAndACastleOpensItsWindow()
    {
        using (var game = new Game("pvp"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

            game.Screen<UIBackground>().OnBattleForLands();

            Assert.True(game.RunUntilState(StateMachine.GameState.BattleForLands));
            UI_BattleForLands_Map map = UI_BattleForLands_Map.Inst;
            Assert.Equal("Northland", map.labelLand_2.text);
            UI_BattleForLands_Castles castle = map.anchorCastles_2[1];
            Assert.Equal("Ironhold", castle.lName.text);
            UI_BattleForLands_WindowEnter window = UI_BattleForLands_WindowEnter.Inst;
            Assert.False(window.window.activeSelf);

            EventDelegate.Execute(castle.GetComponent<FENNOVO_Button>().onClick);

            Assert.True(game.Scene.RunUntil(() => window.window.activeSelf, 5f));
            Assert.Equal("Ironhold", window.labelTitle.text);
            Assert.Equal(StateMachine.GameState.BattleForLands, game.Scene.CurrentState);
        }
    }

    [Fact]
    public void APvPModeReplyThatIsAnErrorOrComesAfterLeavingOpensNothing()
    {
        using (var game = new Game("pvp/errors"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            UIBackground menu = game.Screen<UIBackground>();

            // An error reply opens nothing and frees the queue at once.
            menu.OnArmyWar();
            Assert.True(game.Scene.RunUntil(() => ActionManager.RequestCount == 0 && !ActionManager.is_request_wait, 5f));
            Assert.Equal(StateMachine.GameState.MainMenu, game.Scene.CurrentState);
            Assert.False(game.Screen<UI_PVP_ArmyWar>().gameObject.activeSelf);

            // A request waits to be sent while the screen's flash plays (as the game plays it when a
            // battle begins); the player leaves the loading meanwhile: the reply, when it comes, is
            // dropped and survival does not open.
            int sent = 0;
            System.Action<string> log = GameScene.Log;
            GameScene.Log = line => { if (line.Contains("GET /api/survival ")) System.Threading.Interlocked.Increment(ref sent); log(line); };
            game.Scene.State.Flash.PlayForward(StateMachine.GameState.MainMenu);
            menu.OnSurvival();
            Assert.True(game.Scene.RunUntil(() => ActionManager.is_request_wait, 5f));
            Object.FindObjectOfType<UILoading>().Leave();
            Assert.False(game.Scene.RunUntil(() => game.Scene.CurrentState == StateMachine.GameState.Survival, 3f));
            GameScene.Log = log;
            Assert.Equal(1, sent);
            Assert.Equal(StateMachine.GameState.MainMenu, game.Scene.CurrentState);

            // The same button then opens survival.
            menu.OnSurvival();
            Assert.True(game.RunUntilState(StateMachine.GameState.Survival));
        }
    }

    /// <summary>
    /// Two taps on the arena's attack, shown at once as the estimate; then the reply to them: the
    /// enemy's health and the player's (after the enemy's hit) that it sends.
    /// </summary>
    static void TwoTapsAndTheReply(Game game, string estimate, string enemyHealth, string playerHealth)
    {
        PvpBattleAnimationManager fight = UIFightPvpArena.AnimationManager;
        game.Screen<UIFightPvpArena>().OnAttack();
        game.Screen<UIFightPvpArena>().OnAttack();
        Assert.Equal(estimate, fight.labelEnemyHealth.text);
        Assert.True(game.Scene.RunUntil(() => fight.labelEnemyHealth.text == enemyHealth && fight.labelPlHealth.text == playerHealth, 10f));
    }

    /// <summary>Waits for the reward, closes it as the player does and checks the screen it returns to.</summary>
    static void CloseTheReward(Game game, StateMachine.GameState back)
    {
        Assert.True(game.Scene.RunUntil(() => UIReward_v4.isRewardActive, 30f));
        game.Scene.RunUntil(() => false, 2f);
        UIReward_v4.inst.OnClose();
        Assert.True(game.RunUntilState(back));
    }
}

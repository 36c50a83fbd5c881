/*
 * Drives the game from its main menu into each fight-related screen and checks what they show.
 * Each test builds a Game over a replies folder ("fight" or its "fight/lost" variant), waits for a
 * StateMachine state, calls the handler a button would call on the screen's component, then runs
 * the scene until a condition holds or a time passes and compares labels, reward lines and the
 * server requests. RepliesCopy lets the travel test swap a reply file while the game runs. The
 * rest test wraps the static GameScene.Log to capture request lines and puts the old one back when
 * it ends.
 */
using System.Collections.Generic;
using GameCore.Common;
using GameCore.Data;
using GameCore.UI;
using GameCore.UI.Fight;
using GameCore.UI.MainMenu;
using GameCore.UI.QuestLog;
using GameCore.UI.Travel;
using Host;
using UnityEngine;
using Xunit;

public class FightTests
{

    // The texts of the reward window's lines, in order.
    static string[] Lines(UIReward_v4 reward)
    {
        var texts = new List<string>();
        // Walks the direct children of line_grid in sibling order, so every expected array below
        // is in that order. Each row needs a UILabel, or GetComponent yields null and reading its
        // text throws.
        foreach (Transform row in reward.line_grid.transform)
            texts.Add(row.GetComponent<UILabel>().text);
        return texts.ToArray();
    }

    [Fact]
    public void TheLairButtonOpensTheBossFightAndTheWinningBlowGivesTheRewardOnceThenTheMainMenu()
    {
        using (var game = new Game("fight"))
        using (var server = new ServerLog())
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

            game.Screen<UIBackground>().OnLair();

            Assert.True(game.RunUntilState(StateMachine.GameState.Fight));
            UIFight fight = game.Screen<UIFight>();
            Assert.Equal("Cave Troll", fight.enemy_stats.name_label.text);
            Assert.Equal("500", fight.enemy_stats.health_label.text);

            // Waits up to 5 seconds for the fight's panel data to be set before the blow, so the
            // punch acts on a fight whose data has arrived.
            Assert.True(game.Scene.RunUntil(() => fight.get_panel_data != null, 5f));
            fight.PunchButton();

            Assert.True(game.Scene.RunUntil(() => UIReward_v4.isRewardActive, 10f));
            UIReward_v4 reward = game.Screen<UIReward_v4>();
            Assert.Equal("Victory", reward.title_label.text);
            // The window's rows in grid order, the item's name last.
            Assert.Equal(new[] { "+3", "+450", "+60", "Troll Axe" }, Lines(reward));

            // The boss's rebound asks for the reward once; closing it goes back to the main menu.
            game.Scene.RunUntil(() => false, 4f);
            // Counted by the path alone, whatever its query; after 4 more seconds a count of 1
            // shows that the rebound didn't ask again.
            Assert.Equal(1, server.Count("/api/lair/getreward"));
            reward.OnClose();
            // Checked straight after OnClose, with no scene time in between: closing a won lair
            // reward clears the static flag at once.
            Assert.False(UIReward_v4.isRewardActive);
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
        }
    }

    // The first opponent drops an item: it falls as loot, then the second opponent comes.
    [Fact]
    public void TheArenaButtonOpensTheArenaFightsWhoseWinsGiveTheLootAndRewardAndTheBackButtonLeavesIt()
    {
        using (var game = new Game("fight"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

            game.Screen<UIBackground>().OnArena();

            Assert.True(game.RunUntilState(StateMachine.GameState.FightArena));
            UIArena2 arena = game.Screen<UIArena2>();
            Assert.Equal("Rival", arena.paramTargetName.text);
            Assert.Equal("200", arena.paramTargetHealth.text);
            Assert.Equal("2", arena.labelCounter.text);

            // The attack button is only pressed once the arena lets the player attack; the same
            // wait comes again for the second opponent.
            Assert.True(game.Scene.RunUntil(() => arena.isCanAttack, 5f));
            arena.OnAttackBtn();

            // Exactly one loot item under the loot animator: the first opponent's drop.
            Assert.True(game.Scene.RunUntil(() => arena.lootAnimator.GetComponentsInChildren<UILootItem>().Length == 1, 5f));
            // Up to 10 seconds, since the loot's fall comes before the second opponent.
            Assert.True(game.Scene.RunUntil(() => arena.isCanAttack, 10f));
            Assert.Equal("Brute", arena.paramTargetName.text);
            Assert.Equal("150", arena.paramTargetHealth.text);
            arena.OnAttackBtn();

            Assert.True(game.Scene.RunUntil(() => UIReward_v4.isRewardActive, 10f));
            UIReward_v4 reward = game.Screen<UIReward_v4>();
            Assert.Equal("Victory", reward.title_label.text);
            // "Victory: 2" matches the counter of 2 opponents shown when the arena opened.
            Assert.Equal(new[] { "+200", "+25", "Rival's Shield", "Victory: 2" }, Lines(reward));

            game.Scene.RunUntil(() => false, 1f);
            reward.OnClose();
            // The back button after the reward is closed; it takes the game back to the main menu.
            arena.OnBackButton();
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
        }
    }

    // The hero is on a journey: its time left shows until the cooldown ends (real seconds), then
    // the journey's fight comes.
    [Fact]
    public void TheTravelButtonShowsTheJourneysTimeLeftThenItsFightWhoseEndGivesTheRewardAndTheNextCaves()
    {
        using (var replies = new RepliesCopy("fight"))
        using (var server = new ServerLog())
        using (var game = new Game(replies.Folder))
        {
            // The journey reply is put in before the main menu opens, so the first travel request
            // gets a journey still under way.
            replies.Answer("api/travel.json", "fight/journey/api/travel.json");
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

            game.Screen<UIBackground>().OnTravel();

            Assert.True(game.RunUntilState(StateMachine.GameState.TravelProgress));
            UITravelDirection caves = game.Screen<UITravelDirection>();
            Assert.True(caves.WaitPanel.activeSelf);
            // The label shows the time left behind its colour tag; 00:01 or 00:02 are both
            // accepted because some real time has passed before the check.
            Assert.Matches(@"^\[8B2B1F\]00:0[12]$", caves.L_wait.transform.parent.GetComponent<FENNOVO_WidgetPositioner>().labelPost.text);
            // From here on the server answers with the fight reply, which the next travel request
            // picks up once the cooldown ends.
            replies.Answer("api/travel.json", "fight/api/travel.json");

            // Runs on real time for up to 5 seconds, since the cooldown counts real seconds, and
            // stops as soon as the state reaches TravelFight.
            game.Scene.RunRealTime(5f, () => game.Scene.CurrentState == StateMachine.GameState.TravelFight);
            // Two travel requests: the first showed the wait, the second brought the fight.
            Assert.Equal(2, server.Count("GET /api/travel query"));
            Assert.True(game.RunUntilState(StateMachine.GameState.TravelFight));
            UIFightTravel fight = game.Screen<UIFightTravel>();
            Assert.Equal("90 / 40 / 500", fight.enemy_stats.text);

            Assert.True(game.Scene.RunUntil(() => UIReward_v4.isRewardActive, 5f));
            // The damage line is checked only after the reward shows, once the fight has run to
            // its end.
            Assert.Equal("-200 rage", fight.enemy_damage.text);
            UIReward_v4 reward = game.Screen<UIReward_v4>();
            Assert.Equal("Victory", reward.title_label.text);
            Assert.Equal(new[] { "+700", "+25" }, Lines(reward));
            // The caves for the next journey: the player (strength 120) can enter the first two;
            // the third needs more strength, and the fourth is blocked behind it.
            Assert.True(caves.Obj_directions[0].transform.Find("0").gameObject.activeSelf);
            Assert.True(caves.Obj_directions[1].transform.Find("1").gameObject.activeSelf);
            Assert.True(caves.Obj_directions[2].transform.Find("lock").gameObject.activeSelf);
            Assert.True(caves.Obj_directions[3].transform.Find("block").gameObject.activeSelf);
        }
    }

    [Fact]
    public void TheQuestButtonOpensTheChapterAndAFinishedQuestIsHandedInForItsReward()
    {
        using (var game = new Game("fight"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

            game.Screen<UIMainMenu>().OnQuestLog();

            Assert.True(game.RunUntilState(StateMachine.GameState.QuestLog));
            UIQuestLog log = game.Screen<UIQuestLog>();
            Assert.Equal("Chapter 2", log.chapter_title.text);
            Assert.Equal("Clear the caves", log.chapter_name.text);
            // The quest rows in child order; rows[0] below is the first description.
            UIQuest[] rows = log.listOverlay.GetComponentsInChildren<UIQuest>();
            Assert.Equal(new[] { "Beat the troll", "Win in the arena" }, System.Array.ConvertAll(rows, row => row.description.text));

            // Hands in the first quest as its complete button would.
            rows[0].OnComplete();

            Assert.True(game.Scene.RunUntil(() => UIReward_v4.isRewardActive, 5f));
            UIReward_v4 reward = game.Screen<UIReward_v4>();
            Assert.Equal("Reward", reward.title_label.text);
            Assert.Equal(new[] { "+200", "+10" }, Lines(reward));
        }
    }

    [Fact]
    public void TheDailyQuestButtonOpensTheDaysQuestsAndAFinishedOneIsHandedInForItsReward()
    {
        using (var game = new Game("fight"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

            game.Screen<UIMainMenu>().OnDailyQuestLog();

            Assert.True(game.RunUntilState(StateMachine.GameState.DailyQuestsLog));
            UIDailyQuestsLog log = game.Screen<UIDailyQuestsLog>();
            // The text keeps its colour tags, so the whole string is compared.
            Assert.Equal("[9C8055]Completed today: [59D010]3", log.todayComplete.text);
            Assert.Equal("Double reward today (x2)", log.bubleLabel.text);
            UIDailyQuest[] rows = log.listOverlay.GetComponentsInChildren<UIDailyQuest>();
            // The day's quests read from textLine1, in child order.
            Assert.Equal(new[] { "Fight the lair boss", "Win 3 arena fights" }, System.Array.ConvertAll(rows, row => row.textLine1.text));

            // Hands in the first daily quest, whose reward window follows.
            rows[0].OnComplete();

            Assert.True(game.Scene.RunUntil(() => UIReward_v4.isRewardActive, 5f));
            UIReward_v4 reward = game.Screen<UIReward_v4>();
            Assert.Equal("Reward", reward.title_label.text);
            Assert.Equal(new[] { "+2", "+1" }, Lines(reward));
        }
    }

    [Fact]
    public void TheMazeButtonOpensTheMazeDoorWhichLeadsToTheMapWithItsRooms()
    {
        using (var game = new Game("fight"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

            game.Screen<UIBackground>().OnMaze();

            Assert.True(game.RunUntilState(StateMachine.GameState.Maze));
            UIMaze_Enter door = game.Screen<UIMaze_Enter>();
            // The door's keys and hearts as the reply gives them before entering.
            Assert.Equal("3", door.labelkeys.text);
            Assert.Equal("340", door.labelHearts.text);

            door.OnEnter();

            Assert.True(game.RunUntilState(StateMachine.GameState.MazeMap));
            UIMaze_Map map = game.Screen<UIMaze_Map>();
            // The map's own keys and health, read after OnEnter from what the map shows.
            Assert.Equal("4", map.labelKeys.text);
            Assert.Equal("300", map.labelHealth.text);
            // The room beside the start holds item 9.
            Assert.Contains(map.GetComponentsInChildren<UI2DSprite>(), sprite => sprite.name == "item" && sprite.sprite2D == map.sprItems[9].sprite2D);
        }
    }

    // The reward window's close: a tap in its first moments is ignored; closing a lair reward shows
    // the trophy that came with it, and closing the trophy goes back to the main menu.
    [Fact]
    public void ALairRewardIgnoresAnEarlyCloseAndIsFollowedByItsTrophyThenTheMainMenu()
    {
        // The "fight/lost" replies: a lost lair fight whose reward comes with a trophy.
        using (var game = new Game("fight/lost"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            game.Screen<UIBackground>().OnLair();
            Assert.True(game.RunUntilState(StateMachine.GameState.Fight));
            UIFight fight = game.Screen<UIFight>();
            fight.PunchButton();

            Assert.True(game.Scene.RunUntil(() => UIReward_v4.isRewardActive, 5f));
            UIReward_v4 reward = game.Screen<UIReward_v4>();
            Assert.Equal("Defeat", reward.title_label.text);
            // Closed at once, the window stays up: a tap in its first moments does nothing.
            reward.OnClose();
            Assert.True(UIReward_v4.isRewardActive);
            // The lines are those of the defeat reward, still shown after the ignored close.
            Assert.Equal(new[] { "+50", "+5" }, Lines(reward));

            // A second of scene time lets the close take effect.
            game.Scene.RunUntil(() => false, 1f);
            reward.OnClose();
            Assert.True(UIReward_v4.isRewardActive);
            // The same window is reused for the trophy: its title and lines change, and
            // isRewardActive stays true.
            Assert.Equal("Trophy: Troll Head", reward.title_label.text);
            Assert.Equal(new[] { "+30", "+2", "+4" }, Lines(reward));

            game.Scene.RunUntil(() => false, 1f);
            reward.OnClose();
            // Closing the trophy clears the flag, and the main menu follows.
            Assert.False(UIReward_v4.isRewardActive);
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
        }
    }

    // The admin button that moves the server's clock on (rest 2 hours): the reset goes with its
    // time and the main menu is asked for again.
    [Fact]
    public void TheRestButtonSendsTheResetWithItsTimeAndReloadsTheMainMenu()
    {
        using (var game = new Game("fight"))
        {
            var requests = new List<string>();
            // GameScene.Log is static, so the old logger is kept and the capturing one still
            // passes every line on to it.
            System.Action<string> log = GameScene.Log;
            GameScene.Log = line => { requests.Add(line); log(line); };
            try
            {
                Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
                // Drops the lines written while the main menu loaded, so only the rest button's
                // requests are counted.
                requests.Clear();

                game.Screen<UIMainMenu>().OnRest2H();

                // Exactly two lines: the reset, then the main menu's request.
                Assert.True(game.Scene.RunUntil(() => requests.Count == 2, 5f));
                Assert.Equal("[server] GET /api/arena/reset query={time=7190} form={} -> 200", requests[0]);
                // Only the start is checked, so the main menu's query may carry any values.
                Assert.StartsWith("[server] GET /api query=", requests[1]);
                Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            }
            finally
            {
                // Restored in finally, so a failed assertion doesn't leave later tests logging
                // into this list.
                GameScene.Log = log;
            }
        }
    }
}

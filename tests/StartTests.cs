/*
 * Two xUnit tests start a game from "start", run it until the main menu state, then check the
 * player's data and the no-internet panel.
 */
using GameCore.Common;
using GameCore.Data;
using GameCore.UI;
using Xunit;

public class StartTests
{
    [Fact]
    public void TheFirstRequestOpensTheMainMenuWithThePlayersData()
    {
        using (var game = new Game("start"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            // Gold comes from a static field, so it holds whatever the run set.
            Assert.Equal(250L, Player.gold);
            Assert.Equal("level 12, strength 120, health 340, defense 95, gold 250, silver 15300", game.Scene.Header());
        }
    }

    [Fact]
    public void AStartWithAWorkingConnectionHidesTheNoInternetPanel()
    {
        using (var game = new Game("start"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            // This is checked only after the main menu is reached.
            Assert.False(UILoading.inst.objSystemNoInternet.activeSelf);
        }
    }
}

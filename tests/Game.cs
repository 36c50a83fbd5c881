using System;
using System.IO;
using GameCore.Common;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The program as the host joins it, for one test: a fresh engine and PlayerPrefs file, the server
/// stand-in on a folder of replies (under replies/ beside the tests; replies/start is the start's own), and the first scene loaded.
/// </summary>
public sealed class Game : IDisposable
{
    public readonly GameScene Scene;
    readonly GameServer.Server server;
    readonly string prefs = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".json");

    public Game(string replies)
    {
        Engine.Reset();
        GameScene.UsePlayerPrefs(prefs);
        server = GameScene.StartServer(Path.Combine(AppContext.BaseDirectory, "replies", replies));
        Scene = GameScene.Load();
    }

    /// <summary>Runs frames until StateMachine is in that state, then one second more for the screen to settle.</summary>
    public bool RunUntilState(StateMachine.GameState state, float seconds = 10f)
    {
        bool reached = Scene.RunUntil(() => Scene.CurrentState == state, seconds);
        Scene.RunUntil(() => false, 1f);
        return reached && Scene.CurrentState == state;
    }

    public void Dispose()
    {
        Engine.Reset();
        server.Dispose();
        File.Delete(prefs);
    }
}

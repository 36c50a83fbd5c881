using System;
using System.IO;
using System.Reflection;
using GameCore.Data;
using GameCore.Tools.Memory;
using GameCore.UI.Loading;
using GameCore.UI.MarketRating;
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
    readonly TextWriter stderr = Console.Error;
    readonly StringWriter errors = new StringWriter();

    public Game(string replies)
    {
        Console.SetError(new ErrorCopy(stderr, errors));
        Engine.Reset();
        ResetStatics();
        GameScene.UsePlayerPrefs(prefs);
        server = GameScene.StartServer(Path.Combine(AppContext.BaseDirectory, "replies", replies));
        Scene = GameScene.Load();
    }

    /// <summary>
    /// The game's statics that outlive the engine's reset, as a fresh start of the program has them:
    /// no pooled sound sources, loaded bosses or scene bundles (their objects are gone), no session,
    /// no player's id or lair yet (the main menu's reply brings them), a saved player, no resend of the
    /// main menu on closing the connection error, the first language, no store rating prompt due or shown yet.
    /// </summary>
    static void ResetStatics()
    {
        I2.Loc.FENNOVO_Localization.currentLang = I2.Loc.FENNOVO_Localization.Langs.English;
        I2.Loc.LocalizationManager.CurrentLanguage = null;
        Clear<AudioManager>("sound_list");
        Clear<FENNOVO_boss_pool>("Dict_boss");
        Clear<FENNOVO_boss_pool>("L_boss_id");
        Clear<_TEMP_BundleSpriteLoader>("Dict_asssets");
        Player.phpsessid = null;
        Player.player_id = 0;
        Player.lair_id = 0;
        Player.is_saved_player = true;
        UILoadingConnectionError.isResendMainIfEmpty = false;
        SetStatic<UIMarketRating>("isShowWindow", false);
        SetStatic<UIMarketRating>("lastTime", new DateTime(1990, 1, 1));
    }

    /// <summary>Sets a class's private static field.</summary>
    static void SetStatic<T>(string field, object value)
    {
        typeof(T).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
    }

    /// <summary>Empties a class's private static collection.</summary>
    static void Clear<T>(string field)
    {
        object collection = typeof(T).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        collection.GetType().GetMethod("Clear").Invoke(collection, null);
    }

    /// <summary>Runs frames until StateMachine is in that state, then one second more for the screen to settle.</summary>
    public bool RunUntilState(StateMachine.GameState state, float seconds = 30f)
    {
        bool reached = Scene.RunUntil(() => Scene.CurrentState == state, seconds);
        Scene.RunUntil(() => false, 1f);
        return reached && Scene.CurrentState == state;
    }

    /// <summary>The screen of that type, as StateMachine finds it.</summary>
    public T Screen<T>() where T : MonoBehaviour, GameCore.UI.Common.UIRootNode
    {
        return Scene.State.GetSceneComponent<T>();
    }

    /// <summary>Ends the program; a job that printed an exception on stderr did not work.</summary>
    public void Dispose()
    {
        Engine.Reset();
        server.Dispose();
        File.Delete(prefs);
        Console.SetError(stderr);
        string text = errors.ToString();
        int at = text.IndexOf("Exception:", StringComparison.Ordinal);
        if (at >= 0)
            Assert.Fail(text.Substring(at, Math.Min(1500, text.Length - at)));
    }

    /// <summary>Writes stderr through and keeps a copy.</summary>
    sealed class ErrorCopy : TextWriter
    {
        readonly TextWriter through, copy;

        public ErrorCopy(TextWriter through, TextWriter copy)
        {
            this.through = through;
            this.copy = copy;
        }

        public override System.Text.Encoding Encoding => through.Encoding;

        public override void Write(char value)
        {
            lock (copy)
                copy.Write(value);
            through.Write(value);
        }

        public override void Write(string value)
        {
            lock (copy)
                copy.Write(value);
            through.Write(value);
        }
    }
}

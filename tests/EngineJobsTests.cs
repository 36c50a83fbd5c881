using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.Test;
using GameCore.Tools.Memory;
using GameCore.Tests;
using GameCore.UI;
using GameCore.UI.Fight;
using GameCore.UI.Loading;
using GameCore.UI.Login;
using GameCore.UI.MainMenu;
using GameCore.UI.Maniken;
using GameCore.UI.MarketRating;
using GameCore.UI.ProfileMain;
using Host;
using UnityEngine;
using Xunit;

/// <summary>
/// The engine's jobs: audio, scene and sprite bundle loading, the avatar (maniken), and the developers'
/// test scripts under src/GameCore/Tests and src/GameCore/Test.
/// </summary>
public class EngineJobsTests
{
    [Fact]
    public void TheSettingsVolumeSetsTheLoudnessOfSoundsAndMusic()
    {
        using (var game = new Game("engine"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            UISettingsPanel settings = OpenSettings(game);

            // The volume slider, then the close button: its sound plays at the new volume.
            settings.SliderVolumeValue.value = 0.4f;
            settings.SetVolume();
            settings.Hide();
            Assert.Equal(0.4f, Sound("tap_exit").volume, 3);

            // The main menu's music fades in to the same volume.
            AudioSource music = AudioManager.Inst.bgAudioSource;
            string[] themes = { "_background_new_1", "_main_theme_2_rare", "_main_theme_3_rare" };
            Assert.True(game.Scene.RunUntil(() => music.clip != null && themes.Contains(music.clip.name) && Math.Abs(music.volume - 0.4f) < 0.001f, 5f));

            // Music off: the music falls silent, the click still sounds.
            settings = OpenSettings(game);
            settings.MusicOnOff();
            Assert.Equal(0.4f, Sound("menu_click").volume, 3);
            game.Scene.RunUntil(() => false, 0.5f);
            Assert.Equal(0f, music.volume);
        }
    }

    [Fact]
    public void OpeningAScreenFirstLoadsItsSceneFromTheBundleServer()
    {
        using (var server = new ServerLog())
        using (var game = new Game("engine"))
        {
            _TEMP_BundleSpriteLoader loader = StateMachine.TBSL;
            UI2DSprite background = loader.L_spr[0];

            // The main menu's scene comes from Resources at the start, with its sprite, and stays;
            // the build's version shows what the loader reads.
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            GameObject menu = game.Scene.State.GetScene("UIMainMenu");
            Assert.Equal("bg", background.sprite2D.name);
            Assert.False(menu.GetComponent<FENNOVO_destroy_on_deactivation>().Delete_on_disable);
            Assert.Equal("V. 1", game.Scene.State.L_build_version.text);

            // The settings screen's scene is a bundle from the bundle server: the screen opens
            // once it is there, and the loading cover goes.
            UISettingsPanel settings = OpenSettings(game);
            Assert.Equal(1, server.Count("GET /bundles/Android/Scenes/1/uisettingspanel.unity3d query={} form={} -> 200"));
            Assert.Contains("uisettingspanel", loader.L_loaded_scenes);
            Assert.True(settings.GetComponent<FENNOVO_destroy_on_deactivation>().Delete_on_disable);
            Assert.False(UILoading.inst.transform.Find("Lock2").gameObject.activeSelf);

            // Closed, its scene is unloaded; opened again, it comes from the cache.
            settings.Hide();
            game.Scene.RunUntil(() => false, 0.5f);
            Assert.DoesNotContain("uisettingspanel", loader.L_loaded_scenes);
            Assert.Null(settings.GetComponent<FENNOVO_destroy_on_deactivation>());
            OpenSettings(game).Hide();
            Assert.Equal(1, server.Count("/uisettingspanel.unity3d"));
        }
    }

    [Fact]
    public void AMissingBundleShowsTheConnectionErrorAndTheScreenOpensOnceARetryGetsIt()
    {
        using (var server = new ServerLog())
        using (var replies = new RepliesCopy("engine"))
        using (var game = new Game(replies.Folder))
        {
            string bundle = "bundles/Android/Scenes/1/uisettingspanel.unity3d.json";
            string kept = replies.Remove(bundle);

            // The bundles are fetched in the background from the start: the main menu opens, and
            // the connection error shows while the missing one is asked for again and again.
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            Assert.True(game.Scene.RunUntil(() => UILoadingConnectionError.isErrorShown, 3f));
            game.Scene.RunUntil(() => false, 2f);
            Assert.True(server.Count("/uisettingspanel.unity3d query={} form={} -> 404") >= 2);
            Assert.True(UILoadingConnectionError.isErrorShown);

            // The settings button meanwhile: the scene's download fails, the screen stays shut and
            // the scene is no longer loading. Its request still waits for the scene under the loading
            // cover, which the player leaves.
            UISettingsPanel settings = game.Scene.State.GetSceneComponent<UISettingsPanel>();
            game.Scene.State.GetSceneComponent<UIMainMenu>().ShowHideSettingsPanel();
            game.Scene.RunUntil(() => false, 1f);
            Assert.False(settings.gameObject.activeSelf);
            Assert.DoesNotContain("uisettingspanel", StateMachine.TBSL.L_loading_scenes);
            GameObject cover = UILoading.inst.transform.Find("Lock2").gameObject;
            Assert.True(cover.activeSelf);
            UILoading.inst.Leave();
            Assert.True(game.Scene.RunUntil(() => !cover.activeSelf, 1f));

            // Once the server has it, the next try gets it and the error goes. The next tap opens
            // the screen from the cache.
            File.WriteAllText(Path.Combine(replies.Folder, bundle), kept);
            Assert.True(game.Scene.RunUntil(() => !UILoadingConnectionError.isErrorShown, 3f));
            Assert.Equal(1, server.Count("/uisettingspanel.unity3d query={} form={} -> 200"));
            OpenSettings(game);
            Assert.Equal(1, server.Count("/uisettingspanel.unity3d query={} form={} -> 200"));
        }
    }

    [Fact]
    public void ALairBossPastFourComesFromItsBundleAndTheFightReachesItsResult()
    {
        using (var server = new ServerLog())
        using (var game = new Game("engine/boss"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            game.Scene.State.GetSceneComponent<UIBackground>().OnLair();
            Assert.True(game.RunUntilState(StateMachine.GameState.Fight));

            // Boss 5 is a bundle from the boss server, with its version.txt: the fight shows it.
            UIFight fight = game.Scene.State.GetSceneComponent<UIFight>();
            Assert.True(game.Scene.RunUntil(() => FENNOVO_boss_pool.GetBossByID(5) != null, 5f));
            Transform boss = FENNOVO_boss_pool.GetBossByID(5);
            Assert.Equal("boss_005", boss.name);
            Assert.Same(fight.BossAnchor, boss.parent);
            Assert.Equal("Stone Golem", fight.enemy_stats.name_label.text);
            Assert.Equal(1, server.Count("GET /bundles/Android/Bosses/1/version.txt query={} form={} -> 200"));
            Assert.Equal(1, server.Count("GET /bundles/Android/Bosses/1/boss_005.prefab.unity query={} form={} -> 200"));

            // The blow: the fight is lost and its reward shows.
            fight.PunchButton();
            Assert.True(game.Scene.RunUntil(() => UIReward_v4.isRewardActive, 10f));
            UIReward_v4 reward = game.Scene.State.GetSceneComponent<UIReward_v4>();
            Assert.Equal("Defeat", reward.title_label.text);

            // A lost fight is no boss won: after the reward and its trophy, the main menu asks for no store rating.
            game.Scene.RunUntil(() => false, 1f);
            reward.OnClose();
            game.Scene.RunUntil(() => false, 1f);
            reward.OnClose();
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            Assert.False(game.Scene.State.GetSceneComponent<UIMarketRating>().gameObject.activeSelf);
        }
    }

    [Fact]
    public void TheHeaderShowsTheHelmAndChestOfThePlayersAvatar()
    {
        using (var game = new Game("engine"))
        {
            TestUnloadTextures avatars = game.Scene.State.TUT_Mnaiken;
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

            // api.json: b_wb_42_43_44_45_46_47_48_49_777_avatar1.png, a woman in set 42, which
            // wears the layout of set 17 (17, 18, 19, 21, ...).
            UIManikenNGUI woman = avatars.Maniken_player_mini.maniken_woman;
            Assert.True(game.Scene.RunUntil(() => avatars.IsReady && woman.helm_armor.sprite2D != null, 5f));
            Assert.True(woman.gameObject.activeSelf);
            Assert.False(avatars.Maniken_player_mini.maniken_man.gameObject.activeSelf);
            Assert.Equal("17_helm", woman.helm_armor.sprite2D.name);
            Assert.Equal("19_chest", woman.chest_armor.sprite2D.name);
            // The small avatar wears nothing else.
            Assert.Null(woman.sholderL_armor.sprite2D);
            Assert.Null(woman.weapon_top_armor.sprite2D);
        }
    }

    [Fact]
    public void TheFightDressesTheEnemysAvatarFromItsBundleOnTheAssetServer()
    {
        using (var server = new ServerLog())
        using (var game = new Game("engine"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            // The PvP fight's enter, as the lobby's button queues it.
            ActionManager.Request<PvPFight>().SendEnter();
            Assert.True(game.RunUntilState(StateMachine.GameState.Fight));
            UIFight fight = game.Scene.State.GetSceneComponent<UIFight>();
            // The fight's log floats up the reply's messages in their order.
            Assert.Equal(new[] { "You strike Rival for 25", "Rival strikes you for 20" },
                fight.log.GetComponentsInChildren<UILabel>().Select(label => label.text));

            // The end of the fight's win animation (an animation event, which Unity calls by name)
            // brings the enemy: a man in set 98, his armour from the asset server's bundle.
            typeof(UIFight).GetMethod("OnWinAnimationEnd", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(fight, null);
            UIManikenNGUI man = fight.enemy_maniken.maniken.maniken_man;
            Assert.True(game.Scene.RunUntil(() => man.helm_armor.sprite2D != null, 5f));
            Assert.True(man.gameObject.activeSelf);
            Assert.Equal("assets/textures/maneken/man/98_helm.png", man.helm_armor.sprite2D.name);
            Assert.Equal("assets/textures/maneken/man/100_chest.png", man.chest_armor.sprite2D.name);
            Assert.Same(fight.enemy_maniken.transform, fight.enemy_maniken.maniken.transform.parent);
            Assert.Equal(1, server.Count("GET /assets/Maneken/Android/armors.unity query={} form={} -> 200"));
        }
    }

    [Fact]
    public void TheAvatarSwapTestDressesTheFullAndMiniAvatarOnEachAttack()
    {
        using (var game = new Game("engine"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            game.Scene.State.GetSceneComponent<UIMainMenu>().OnTestManiken();
            Assert.True(game.RunUntilState(StateMachine.GameState.TestManiken));
            ManikenPerformanceTest test = game.Scene.State.GetSceneComponent<ManikenPerformanceTest>();
            UIManikenMasterNGUI full = test.ManikenMaster;
            UIManikenMasterNGUI mini = test.ManikenMaster_mini;
            string[] helms = { "98_helm", "17_helm", "58_helm", "146_helm" };

            for (int attack = 0; attack < 3; attack++)
            {
                test.OnAttack();
                game.Scene.RunUntil(() => false, 2f);
                // One of the list's sets, on the mannequin of its gender, helm to weapon; the mini
                // master shows the same helm and chest.
                Assert.NotEqual(full.maniken_man.gameObject.activeSelf, full.maniken_woman.gameObject.activeSelf);
                bool man = full.maniken_man.gameObject.activeSelf;
                UIManikenNGUI shown = man ? full.maniken_man : full.maniken_woman;
                UIManikenNGUI small = man ? mini.maniken_man : mini.maniken_woman;
                Assert.Contains(shown.helm_armor.sprite2D.name, helms);
                Assert.NotNull(shown.weapon_top_armor.sprite2D);
                Assert.Same(shown.helm_armor.sprite2D, small.helm_armor.sprite2D);
                Assert.Same(shown.chest_armor.sprite2D, small.chest_armor.sprite2D);
                Assert.True(small.gameObject.activeSelf);
            }
        }
    }

    [Fact]
    public void TheRequestTestScriptsReachOnlyTheGameServer()
    {
        using (var log = new ConsoleLines())
        using (var server = new ServerLog())
        using (var game = new Game("engine"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

            // QueueWWW: its four checks, the third with a host that can't be reached. Its checks
            // count the requests not yet disposed, which the scene's start (and an earlier test's
            // scene) may have left in the static list.
            ((System.Collections.IList)typeof(QueueWWW).GetField("instances", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            AddScript<TestQueueWWW>();
            Assert.True(game.Scene.RunUntil(() => log.Has("Тестирование объекта QueueWWW завершено"), 30f));
            Assert.False(log.Has("не пройдена"));

            // The PvP buttons: each reply is written to the log.
            PvPHackTest pvp = AddScript<PvPHackTest>();
            pvp.TogglePvPHack();
            pvp.SetHighRating();
            game.Scene.RunUntil(() => false, 1f);
            Assert.Equal(1, server.Count("GET /api/pvp/hack "));
            Assert.Equal(1, server.Count("GET /api/pvp/setrating query={value=10000"));
            Assert.True(log.Has("{\"hack\":1}"));
            Assert.True(log.Has("{\"rating\":10000}"));

            // The additive scene's address is outside this machine: an error, nothing moved.
            GameCore.Tests.SceneLoader scene = AddScript<GameCore.Tests.SceneLoader>();
            int uiChildren = scene.ui_root.transform.childCount;
            game.Scene.RunUntil(() => false, 1f);
            Assert.True(log.Has("Error: Cannot resolve destination host"));
            Assert.Equal(uiChildren, scene.ui_root.transform.childCount);

            // Odnoklassniki never signs in: no friend list is asked for.
            AddScript<OKAPITest>();
            game.Scene.RunUntil(() => false, 1f);
            Assert.False(log.Has("Login complete"));
            Assert.False(log.Has("friends = "));
        }
    }

    [Fact]
    public void TheLabelAndTrophyTestScriptsFillTheirWidgets()
    {
        using (var game = new Game("engine"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

            // A "0" every 5 seconds, up to 10 characters.
            SetTextToLabel counter = AddScript<SetTextToLabel>();
            counter.label.text = string.Empty;
            game.Scene.RunUntil(() => false, 11f);
            Assert.Equal("00", counter.label.text);
            game.Scene.RunUntil(() => false, 60f);
            Assert.Equal("0000000000", counter.label.text);

            // Two trophies in the big panel, hidden after 2 s, then three: on the profile screen,
            // shown as in the developers' test scene.
            UIProfileMain profile = game.Scene.State.GetSceneComponent<UIProfileMain>();
            profile.gameObject.SetActive(true);
            ProfileMainTest trophies = AddScript<ProfileMainTest>(t =>
            {
                t.profile_main = profile;
                t.trophies = profile.GetComponent<UIProfileMain_trophies>();
            });
            trophies.RunTrophyBigListTest();
            Assert.True(trophies.trophies.Panel_BigTrophie.activeSelf);
            Assert.Equal(new[] { "Трофей 2", "Трофей 1" }, TrophyNames(trophies.trophies));
            game.Scene.RunUntil(() => false, 3f);
            Assert.False(trophies.trophies.Panel_BigTrophie.activeSelf);
            game.Scene.RunUntil(() => false, 2f);
            Assert.True(trophies.trophies.Panel_BigTrophie.activeSelf);
            Assert.Equal(new[] { "Трофей 3", "Трофей 2", "Трофей 1" }, TrophyNames(trophies.trophies));
        }
    }

    // ---- helpers ----

    /// <summary>The main menu's settings button; returns the settings screen once it shows.</summary>
    static UISettingsPanel OpenSettings(Game game)
    {
        game.Scene.State.GetSceneComponent<UIMainMenu>().ShowHideSettingsPanel();
        UISettingsPanel settings = game.Scene.State.GetSceneComponent<UISettingsPanel>();
        Assert.True(game.Scene.RunUntil(() => settings.gameObject.activeSelf, 5f));
        return settings;
    }

    /// <summary>The audio source under AudioManager that has that sound (not the music's).</summary>
    static AudioSource Sound(string clip)
    {
        return AudioManager.Inst.GetComponentsInChildren<AudioSource>(true)
            .Single(s => s != AudioManager.Inst.bgAudioSource && s.clip != null && s.clip.name == clip);
    }

    /// <summary>A developer's test script put on a scene object, wired first, then woken.</summary>
    static T AddScript<T>(Action<T> wire = null) where T : MonoBehaviour
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        T script = go.AddComponent<T>();
        wire?.Invoke(script);
        Engine.FillPlaceholders(go);
        go.SetActive(true);
        return script;
    }

    static string[] TrophyNames(UIProfileMain_trophies trophies)
    {
        var names = new List<string>();
        foreach (Transform row in trophies.BigGrid)
        {
            if (row.gameObject.activeSelf)
                names.Add(row.Find("Label_name").GetComponent<UILabel>().text);
        }
        return names.ToArray();
    }


    /// <summary>The game's console log (Debug.Log and errors) while it lives.</summary>
    sealed class ConsoleLines : IDisposable
    {
        readonly TextWriter oldOut = Console.Out;
        readonly TextWriter oldError = Console.Error;
        readonly StringWriter text = new StringWriter();
        readonly TextWriter writer;

        public ConsoleLines()
        {
            writer = TextWriter.Synchronized(text);
            Console.SetOut(writer);
            Console.SetError(writer);
        }

        public bool Has(string part)
        {
            // The synchronized writer locks itself while it writes.
            lock (writer)
                return text.ToString().Contains(part);
        }

        public void Dispose()
        {
            Console.SetOut(oldOut);
            Console.SetError(oldError);
        }
    }

}

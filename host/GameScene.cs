// The game's first scene, loaded as Unity would load it (Unity is not rebuilt and the scene file is not
// written): the objects that the code looks up, with the project's own components, wired where the code
// takes them by reference; every other field that the scene would have wired gets a blank placeholder
// (Engine.FillPlaceholders). Then frames run. The host program and the tests use it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using com.playGenesis.VkUnityPlugin;
using GameCore.Common;
using GameCore.Tools.FENNOVO;
using GameCore.Tools.Memory;
using GameCore.UI;
using GameCore.UI.Animations;
using GameCore.UI.BattleForLands;
using GameCore.UI.Common;
using GameCore.UI.CommonPanel;
using GameCore.UI.Mail_main;
using GameCore.UI.MainMenu;
using GameCore.UI.ProfileMain;
using I2.Loc;
using UnityEngine;

namespace Host
{
    public sealed class GameScene
    {
        /// <summary>Where the scene's own lines (state changes) and the server's go.</summary>
        public static Action<string> Log = Console.WriteLine;

        /// <summary>The ActionManager object.</summary>
        public GameObject Main { get; private set; }
        public StateMachine State { get; private set; }
        public Transform ScenesPool { get; private set; }

        StateMachine.GameState lastState;

        // The components that the code takes from a screen's own object besides the screen
        // (UIProfileMain.inst.GetComponent<UIProfileMain_Chest>(), ...).
        static readonly Dictionary<Type, Type[]> screenParts = new Dictionary<Type, Type[]>
        {
            { typeof(UIProfileMain), new[] { typeof(UIProfileMain_Ban), typeof(UIProfileMain_CharInfoAbout), typeof(UIProfileMain_Chest),
                typeof(UIProfileMain_ColorSpritePrefabCollection), typeof(UIProfileMain_Gifts), typeof(UIProfileMain_ItemInfoWindow),
                typeof(UIProfileMain_WearItems), typeof(UIProfileMain_trophies) } },
            { typeof(UIMail_main), new[] { typeof(UIMail_Gifts) } },
            { typeof(UI_BattleForLands), new[] { typeof(UI_BattleForLands_Battle), typeof(UI_BattleForLands_History),
                typeof(UI_BattleForLands_Map), typeof(UI_BattleForLands_WindowEnter), typeof(UI_BattleForLands_WindowWatching) } },
            { typeof(UIFightPvpArena), new[] { typeof(FENNOVO_log_list_2), typeof(TweenPosition) } },
            { typeof(UIBackground), new[] { typeof(FENNOVO_Scroller), typeof(Collider) } },
        };

        /// <summary>Points the client at a server: GAME_SERVER replaces the origin of the addresses in appdata.json.</summary>
        public static void UseServer(string address)
        {
            Environment.SetEnvironmentVariable("GAME_SERVER", address);
        }

        /// <summary>Starts the server stand-in on a free port with that folder of replies and points the client at it.</summary>
        public static GameServer.Server StartServer(string folder)
        {
            var server = new GameServer.Server(folder, 0, line => Log(line));
            UseServer(server.Address);
            return server;
        }

        /// <summary>Keeps PlayerPrefs in that file (read at the next use).</summary>
        public static void UsePlayerPrefs(string file)
        {
            Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", file);
        }

        /// <summary>
        /// Builds the scene inactive, fills the fields that the scene would have wired, then activates
        /// it (Awake / OnEnable run; Start runs with the first frame).
        /// </summary>
        public static GameScene Load()
        {
            var scene = new GameScene();

            GameObject audio = Root("AudioManager", typeof(AudioManager));
            GameObject notUnloaded = Root("scenes_not_unload");
            Child(notUnloaded, "Loading", typeof(UILoading));

            // One object a screen in the pool: StateMachine finds them by their UIRootNode type; they
            // stay hidden until it shows them.
            GameObject uiRoot = Root("UI Root");
            GameObject pool = Child(uiRoot, "Scenes");
            foreach (Type screen in ScreenTypes())
            {
                Type[] parts;
                screenParts.TryGetValue(screen, out parts);
                Child(pool, screen.Name, new[] { screen }.Concat(parts ?? Type.EmptyTypes).ToArray()).SetActive(false);
            }

            GameObject main = Root("ActionManager",
                typeof(ActionManager), typeof(StateMachine), typeof(RequestPool), typeof(FENNOVO_Paralax),
                typeof(AnimationCurvesCollection), typeof(FENNOVO_Armor_icons_pool), typeof(IconCollection),
                typeof(FENNOVO_trophies_collection), typeof(FENNOVO_BBcodes), typeof(FENNOVOLabel), typeof(FENNOVO_loader));
            Child(main, "Localizations", typeof(FENNOVO_Localization), typeof(SetLanguage));
            Child(main, "VkApi", typeof(VkApi), typeof(Downloader));
            Child(main, "FENNOVO_bb_label_pool");

            StateMachine state = main.GetComponent<StateMachine>();
            main.GetComponent<ActionManager>().UI_root = uiRoot;
            state.Tr_scenes_pools = new Transform[] { pool.transform };
            state.CommonPanels = pool.transform.Find(typeof(UICommonPanel).Name).gameObject;
            state.request_pool = main.GetComponent<RequestPool>();
            // The scene's one promo-sale icon and its place.
            IconCollection icons = main.GetComponent<IconCollection>();
            icons.sprPromoSaleIcons = new Sprite[1];
            icons.v2PromoSalePos = new Vector2[1];

            GameObject[] roots = { audio, notUnloaded, uiRoot, main };
            foreach (GameObject root in roots)
                Engine.FillPlaceholders(root);
            foreach (GameObject root in roots)
                root.SetActive(true);

            scene.Main = main;
            scene.State = state;
            scene.ScenesPool = pool.transform;
            scene.lastState = state.state;
            return scene;
        }

        /// <summary>Every class of the game that is a screen (implements UIRootNode), by name.</summary>
        public static Type[] ScreenTypes()
        {
            return typeof(StateMachine).Assembly.GetTypes()
                .Where(t => typeof(UIRootNode).IsAssignableFrom(t) && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters)
                .OrderBy(t => t.FullName, StringComparer.Ordinal)
                .ToArray();
        }

        static GameObject Root(string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            foreach (Type type in components)
                go.AddComponent(type);
            return go;
        }

        static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            foreach (Type type in components)
                go.AddComponent(type);
            return go;
        }

        /// <summary>The state that StateMachine is in.</summary>
        public StateMachine.GameState CurrentState
        {
            get { return State.state; }
        }

        /// <summary>
        /// Runs frames (as fast as they go, ~1 ms of real time each so that replies arrive) until done
        /// or maxSeconds of game time; logs each state change. Returns done().
        /// </summary>
        public bool RunUntil(Func<bool> done, float maxSeconds)
        {
            return Engine.RunUntil(() => { NoteState(); return done(); }, maxSeconds);
        }

        /// <summary>Runs frames at the pace of real time, as the player would, for seconds or until stop.</summary>
        public void RunRealTime(float seconds, Func<bool> stop)
        {
            Stopwatch clock = Stopwatch.StartNew();
            float elapsed = 0f;
            while (elapsed < seconds && !stop())
            {
                Engine.Frame();
                NoteState();
                elapsed += Engine.FrameTime;
                int ahead = (int)(elapsed * 1000f - clock.ElapsedMilliseconds);
                if (ahead > 0)
                    Thread.Sleep(ahead);
            }
        }

        void NoteState()
        {
            if (State == null || State.state == lastState)
                return;
            Log("[host] state " + lastState + " -> " + State.state);
            lastState = State.state;
        }

        /// <summary>What the common panel's header shows: the player's level, stats and money.</summary>
        public string Header()
        {
            UICommonPanel panel = State.CommonPanels.GetComponent<UICommonPanel>();
            return string.Format("level {0}, strength {1}, health {2}, defense {3}, gold {4}, silver {5}",
                panel.Label_level.text, panel.Label_strength.text, panel.Label_health.text, panel.Label_defense.text,
                panel.Label_gold.GetComponent<UILabel>().text, panel.Label_silver.GetComponent<UILabel>().text);
        }
    }
}

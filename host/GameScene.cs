// The game's first scene, loaded as Unity would load it (Unity is not rebuilt and the scene file is not
// written): the objects that the code looks up, with the project's own components, wired where the code
// takes them by reference; the arrays and the parts of the tree that the screens' prefabs carry
// (SizeArrays, WireScene); every other field that the scene would have wired gets a blank placeholder
// (Engine.FillPlaceholders). Then frames run. The host program and the tests use it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using com.playGenesis.VkUnityPlugin;
using EvnoNor;
using GameCore;
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools.FENNOVO;
using GameCore.Tools.Memory;
using GameCore.UI;
using GameCore.UI.Animations;
using GameCore.UI.BattleForLands;
using GameCore.UI.Best;
using GameCore.UI.BlackList;
using GameCore.UI.Chat;
using GameCore.UI.Clan;
using GameCore.UI.ClanDragon;
using GameCore.UI.Common;
using GameCore.UI.CommonPanel;
using GameCore.UI.FightMain_PVP;
using GameCore.UI.Fight;
using GameCore.UI.Forum;
using GameCore.UI.Gold;
using GameCore.UI.GoldBySilver;
using GameCore.UI.HeroTournament;
using GameCore.UI.Loading;
using GameCore.UI.Login;
using GameCore.UI.Mail_main;
using GameCore.UI.MainMenu;
using GameCore.UI.Maniken;
using GameCore.UI.PVP_ArmyWar;
using GameCore.UI.PVP_Survival;
using GameCore.UI.ProfileMain;
using GameCore.UI.QuestLog;
using GameCore.UI.ShopMain;
using GameCore.UI.Social;
using GameCore.UI.Tickets;
using GameCore.UI.Tooltip;
using GameCore.UI.Travel;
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
                typeof(UI_BattleForLands_Map), typeof(UI_BattleForLands_WindowEnter), typeof(UI_BattleForLands_WindowWatching), typeof(TweenScale) } },
            { typeof(UIFightPvpArena), new[] { typeof(FENNOVO_log_list_2), typeof(TweenPosition), typeof(PvpBattleAnimationManager),
                typeof(PvpBattleLogManager), typeof(FightPVPcomponent) } },
            { typeof(UIFightMain_PVP), new[] { typeof(TweenScale) } },
            { typeof(UI_PVP_Survival), new[] { typeof(TweenScale) } },
            { typeof(UI_PVP_ArmyWar), new[] { typeof(TweenScale) } },
            { typeof(UIHeroTournament), new[] { typeof(UIHeroTournament_Watching), typeof(UIHeroTournament_Waiting) } },
            { typeof(UIBackground), new[] { typeof(FENNOVO_Scroller), typeof(Collider) } },
            { typeof(UIClanMain), new[] { typeof(FENNOVO_Scroller) } },
            { typeof(UIClanStats), new[] { typeof(TweenShowManager) } },
            { typeof(UIClanBonusPanel), new[] { typeof(TweenShowManager) } },
            { typeof(UIClanAdvertPanel), new[] { typeof(TweenShowManager) } },
            { typeof(UISocialMenu_v2), new[] { typeof(UISocialMenu_VKontakte), typeof(UISocialMenu_Odnoklassniki), typeof(UISocialMenu_Facebook) } },
            { typeof(UIArena2), new[] { typeof(UIArenaAnimator) } },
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
            // The first scene by its name: in BuildThisScene the bundle loader starts the game, not StateMachine.
            Application.LoadLevel("BuildThisScene");
            Engine.Frame();

            GameObject audio = Root("AudioManager", typeof(AudioManager));
            GameObject notUnloaded = Root("scenes_not_unload");
            GameObject loading = Child(notUnloaded, "Loading", typeof(UILoading));
            // The connection error cover over the loading screen (a panel of its own).
            Child(loading, "ConnectionError", typeof(UIPanel), typeof(UILoadingConnectionError));

            // The NGUI root with its camera and the tooltip (a panel of its own).
            GameObject uiRoot = Root("UI Root", typeof(UIRoot));
            Child(uiRoot, "Camera", typeof(Camera));
            Child(uiRoot, "Tooltip", typeof(UIPanel), typeof(UITooltip));

            // One object a screen in the pool: StateMachine finds them by their UIRootNode type; they
            // stay hidden until it shows them. A field that refers to a screen gets the pool's, never a
            // placeholder screen.
            GameObject pool = Child(uiRoot, "Scenes");
            Type[] screens = ScreenTypes();
            foreach (Type screen in screens)
            {
                Type[] parts;
                screenParts.TryGetValue(screen, out parts);
                GameObject screenObject = Child(pool, screen.Name, new[] { screen }.Concat(parts ?? Type.EmptyTypes).ToArray());
                screenObject.SetActive(false);
                Engine.UseInFields((UnityEngine.Object)screenObject.GetComponent<UIRootNode>());
            }

            GameObject main = Root("ActionManager",
                typeof(ActionManager), typeof(StateMachine), typeof(RequestPool), typeof(FENNOVO_Paralax),
                typeof(AnimationCurvesCollection), typeof(FENNOVO_Armor_icons_pool), typeof(IconCollection),
                typeof(FENNOVO_trophies_collection), typeof(FENNOVO_BBcodes), typeof(FENNOVOLabel), typeof(FENNOVO_loader), typeof(FENNOVO_boss_pool));
            Child(main, "Localizations", typeof(FENNOVO_Localization), typeof(SetLanguage));
            Child(main, "VkApi", typeof(VkApi), typeof(Downloader));
            Child(main, "FENNOVO_bb_label_pool");
            // The store's product list (UIGold.Set reads it) and the purchase's waiting dialog.
            Child(main, "PurchaseDataCollector", typeof(PurchaseDataCollector));
            Child(main, "PaymentProgressDialog", typeof(PaymentProgressDialog));
            // The player's avatars (full and mini), which StateMachine keeps.
            GameObject avatars = Root("Maniken", typeof(TestUnloadTextures));
            // The avatars that ManikenLink lends (the fights' enemy), and the loader of their bundles.
            GameObject manikenHost = Root("ManikenHost", typeof(ManikenHost));
            GameObject memory = Root("MemoryManager", typeof(MemoryManager));
            // The bundle loader ("_TEMP_assets_downloader") with the loading cover's parts that it looks
            // up by name. Its lists name each screen's scene: from Resources at the start and kept (the
            // main menu's first, with its background sprite), or a bundle from server_bundles (settings, gold).
            GameObject downloader = Root("_TEMP_assets_downloader", typeof(_TEMP_BundleSpriteLoader));
            GameObject startLoading = Child(loading, "Lock_StartLoading");
            Child(startLoading, "wait_animation");
            GameObject progress = Child(startLoading, "Progress");
            Child(progress, "FG", typeof(UI2DSprite));
            Child(progress, "FG2", typeof(UI2DSprite));
            Child(progress, "Label", typeof(UILabel));
            Child(loading, "Lock2");
            Child(Screen<UILogin>(pool.transform).gameObject, "MemoryWarning");
            _TEMP_BundleSpriteLoader loader = downloader.GetComponent<_TEMP_BundleSpriteLoader>();
            loader.L_scene.Add("uimainmenu");
            loader.L_spr.Add(Child(Screen<UIMainMenu>(pool.transform).gameObject, "Background", typeof(UI2DSprite)).GetComponent<UI2DSprite>());
            loader.L_sprite_path.Add("assets/ui/main/bg.png");
            loader.L_sprite_subsprite.Add("bg");
            loader.L_sprite_low.Add(false);
            foreach (Type screen in screens)
            {
                string name = screen.Name.ToLower();
                bool bundle = screen == typeof(UISettingsPanel) || screen == typeof(UIGold);
                loader.L_different_scenes.Add(name);
                loader.L_different_num.Add(screen == typeof(UIMainMenu) ? 0 : loader.L_scene.Count);
                loader.L_different_ltype.Add(bundle ? "B" : "R");
                if (!bundle)
                    loader.L_main.Insert(screen == typeof(UIMainMenu) ? 0 : loader.L_main.Count, name);
            }

            StateMachine state = main.GetComponent<StateMachine>();
            main.GetComponent<ActionManager>().UI_root = uiRoot;
            state.Tr_scenes_pools = new Transform[] { pool.transform };
            state.CommonPanels = pool.transform.Find(typeof(UICommonPanel).Name).gameObject;
            state.request_pool = main.GetComponent<RequestPool>();
            state.TUT_Mnaiken = avatars.GetComponent<TestUnloadTextures>();
            SizeArrays(main, pool.transform);

            GameObject[] roots = { audio, notUnloaded, uiRoot, main, avatars, manikenHost, memory, downloader };
            foreach (GameObject root in roots)
                Engine.FillPlaceholders(root);
            WireScene(uiRoot, pool.transform);
            // Each mannequin's prefab sets its gender.
            foreach (GameObject root in roots)
                foreach (UIManikenMasterNGUI master in root.GetComponentsInChildren<UIManikenMasterNGUI>(true))
                {
                    if (master.maniken_man != null)
                        master.maniken_man.Gender = "man";
                    if (master.maniken_woman != null)
                        master.maniken_woman.Gender = "woman";
                }
            foreach (GameObject root in roots)
                root.SetActive(true);

            scene.Main = main;
            scene.State = state;
            scene.ScenesPool = pool.transform;
            scene.lastState = state.state;
            return scene;
        }

        /// <summary>
        /// The arrays and lists that the scene and the screens' prefabs fill, sized as the code indexes
        /// them; set before the placeholders, so that each slot gets one and Awake sees them.
        /// </summary>
        static void SizeArrays(GameObject main, Transform pool)
        {
            // IconCollection: one promo-sale icon and its place; the sprite sets that the code indexes
            // (qualities and leagues, runes, trophies, clan arms, clan dragons).
            IconCollection icons = main.GetComponent<IconCollection>();
            icons.sprPromoSaleIcons = new Sprite[1];
            icons.v2PromoSalePos = new Vector2[1];
            icons.quality_sprites = new Sprite[5];
            icons.rune_sprites = new Sprite[1];
            icons.trophy_small_list = new Sprite[1];
            icons.clan_herb_sprites = new Sprite[3];
            icons.clan_dragons_icons = new Sprite[5];
            icons.clan_dragons_colors = new Color[5];
            icons.boss_sprites = new Sprite[4];

            // BB codes: the smile tags (the chat and forum smile buttons take the first three).
            main.GetComponent<FENNOVO_BBcodes>().listSmilesTags.AddRange(new[] { ":)", ":(", ";)" });

            // Main menu: a colour for each clan dragon.
            Screen<UIMainMenu>(pool).ColorsDragons = new Color[4];

            // Settings: the gender icons, a man's and a woman's (plain and chosen).
            UISettingsPanel settings = Screen<UISettingsPanel>(pool);
            settings.man_sprites = new Sprite[2];
            settings.woman_sprites = new Sprite[2];

            // Gold shop: the pack tiles.
            Screen<UIGold>(pool).item_list = new UIGold_Item[2];

            // Maze: the map's floor, item (by item number, up to 9) and trap sprites.
            UIMaze_Map maze = Screen<UIMaze_Map>(pool);
            maze.sprMap = new UI2DSprite[6];
            maze.sprItems = new UI2DSprite[10];
            maze.sprTraps = new UI2DSprite[3];

            // Clan: the main screen's smiles, the stats' icons, a building's level icons, the bonus
            // panel's buildings and bonus icons, the invitation's buildings.
            Screen<UIClanMain>(pool).smiles = new GameObject[4];
            Screen<UIClanStats>(pool).icons = new UI2DSprite[4];
            Screen<UIClanBuildingPanel>(pool).icons = new Sprite[5];
            UIClanBonusPanel bonuses = Screen<UIClanBonusPanel>(pool);
            bonuses.builds = new UIBuildingBonusPanel[5];
            bonuses.bonusIcons = new Sprite[7];
            Screen<UIClanInvation>(pool).builds = new UIClanBuildIcon[5];

            // Clan dragon lair: the history lines and the default ones.
            UIClanDragonEnter lair = Screen<UIClanDragonEnter>(pool);
            lair.HistoryObjs = new GameObject[13];
            lair.HystoryStringsDefault = new GameObject[2];

            // Hero tournament: the members' figures while waiting.
            Screen<UIHeroTournament>(pool).tpArrayMembersWait = new TweenPosition[4];

            // PvP arena: the fight log's colours (mine, a kill, another's hit, a miss).
            Screen<UIFightPvpArena>(pool).GetComponent<FENNOVO_log_list_2>().C_colors = new Color[4];

            // Battle for lands: the map's castles of each land (castlesCount + 1 a land).
            UI_BattleForLands_Map map = Screen<UI_BattleForLands>(pool).GetComponent<UI_BattleForLands_Map>();
            map.anchorCastles_0 = new UI_BattleForLands_Castles[UI_BattleForLands_Map.castlesCount + 1];
            map.anchorCastles_1 = new UI_BattleForLands_Castles[UI_BattleForLands_Map.castlesCount + 1];
            map.anchorCastles_2 = new UI_BattleForLands_Castles[UI_BattleForLands_Map.castlesCount + 1];
        }

        /// <summary>
        /// What the prefabs carry that placeholders can't give: the places in the tree where the code
        /// reaches through transform.parent, objects inside placeholders, list rows. Runs after the
        /// placeholders are filled and before the scene wakes.
        /// </summary>
        static void WireScene(GameObject uiRoot, Transform pool)
        {
            // Tooltip: its back collider sits in a panel of its own.
            UITooltip tooltip = uiRoot.transform.Find("Tooltip").GetComponent<UITooltip>();
            tooltip.back_collider.transform.SetParent(Child(tooltip.gameObject, "BackPanel", typeof(UIPanel)).transform);

            // Main menu: the wake-up panel's timer and message line for each cooldown (lair, arena,
            // travel, dragon); the two daily chests (chest 1 and 2), each opened by a tap (GetReward),
            // with its particles' spawn time, size and life.
            UIMainMenu menu = Screen<UIMainMenu>(pool);
            menu.wakeup_panel.timer_labels = new UILabel[4];
            menu.wakeup_panel.message_labels = new UILabel[4];
            Engine.FillPlaceholders(menu.wakeup_panel.gameObject);
            for (int num = 1; num <= 2; num++)
            {
                UIChestRetantion chest = Child(menu.gameObject, "chest" + num, typeof(UIChestRetantion)).GetComponent<UIChestRetantion>();
                chest.chestNum = num;
                chest.particlesTimeSpawn = 0.5f;
                chest.particlesDiapasonScale = new Vector2(0.5f, 1f);
                chest.particlesDiapasonDuration = new Vector2(1f, 2f);
                Engine.FillPlaceholders(chest.gameObject);
            }

            // Profile: the lines of the about text; the info window's scaled part inside its panel; the
            // item window's max-level line and title (the item's name) inside its frame, which has a
            // table format; the merge effect; the gifts list's row.
            UIProfileMain profile = Screen<UIProfileMain>(pool);
            UIProfileMain_CharInfoAbout about = profile.GetComponent<UIProfileMain_CharInfoAbout>();
            for (int i = 0; i < 4; i++)
                about.listAboutLabels.Add(Child(profile.gameObject, "about" + i, typeof(UILabel)).GetComponent<UILabel>());
            about.Obj_panel_char_info_TS.transform.SetParent(about.Obj_panel_char_info.transform);
            UIProfileMain_ItemInfoWindow item = profile.GetComponent<UIProfileMain_ItemInfoWindow>();
            item.labelItemMaxInfo.transform.SetParent(item.itemInfoFrame.transform);
            item.L_item_name.transform.SetParent(Child(item.itemInfoFrame, "Title").transform);
            item.itemInfoFrame.GetComponent<FENNOVO_TableFormat>();
            profile.GetComponent<UIProfileMain_ColorSpritePrefabCollection>().JoinAnimation.AddComponent<EffectInitializer>();
            profile.GetComponent<UIProfileMain_Gifts>().unlimitedList.prefab = Row("GiftRow", typeof(RULE_Gift));
            // The other player's profile: the moderator's button opens the moderation window.
            EventDelegate.Add(profile.GetComponent<UIProfileMain_Ban>().Obj_moder_edit.GetComponent<UIButton>().onClick, Screen<UIModeration>(pool).Show);

            // Black list: the rows in a grid inside a scroll view, beside the "empty" label.
            UIBlackList blackList = Screen<UIBlackList>(pool);
            GameObject blackPanel = Child(blackList.gameObject, "Panel");
            blackList.List.transform.SetParent(Child(blackPanel, "ScrollView", typeof(UIScrollView)).transform);
            blackList.List.AddComponent<UIGrid>();
            Child(blackPanel, "Label_empty", typeof(UILabel));

            // Chat: the posts inside the scroll view; the post error inside a panel of its own; the
            // post row is a prefab of its own, not a child of the list (the chat's reset destroys those).
            UIChat chat = Screen<UIChat>(pool);
            chat.Obj_panel_anchor.transform.SetParent(chat.ScrollV.transform);
            chat.Input_post_error.transform.SetParent(Child(chat.gameObject, "Input_error_panel").transform);
            UIUnlimitedList_Galvaro posts = chat.Obj_panel_anchor.GetComponent<UIUnlimitedList_Galvaro>();
            UnityEngine.Object.DestroyImmediate(posts.Obj_prefab);
            posts.Obj_prefab = Resources.Load<GameObject>("ChatPost");

            // Forum: the rows inside the scroll view; the table is the list's own.
            UIForum forum = Screen<UIForum>(pool);
            forum.UList.transform.SetParent(forum.ScrollV.transform);
            forum.Table = forum.UList.GetComponent<UITable_Galvaro>();

            // Best: the rows inside the scroll panel.
            UIBest best = Screen<UIBest>(pool);
            best.Panel_anchor.transform.SetParent(best.Panel.transform);

            // Tickets: each list inside a scroll view with its panel; the ticket row's icon inside a
            // frame of its own (a support ticket hides that frame).
            UITickets tickets = Screen<UITickets>(pool);
            foreach (string list in new[] { "ticketsParent", "commentParent" })
            {
                var parent = (Transform)typeof(UITickets).GetField(list, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tickets);
                parent.SetParent(Child(tickets.gameObject, list + "_scroll", typeof(UIPanel), typeof(UIScrollView)).transform);
            }
            var ticketRow = (GameObject)typeof(UITickets).GetField("ticketPrefab", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tickets);
            ticketRow.GetComponent<UITicketElement>();
            ticketRow.transform.Find("icon").SetParent(Child(ticketRow, "icon_frame").transform);
            // The panel's slide calls the screen back when it ends.
            var ticketsTween = (TweenPosition)typeof(UITickets).GetField("tweener", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tickets);
            EventDelegate.Add(ticketsTween.onFinished, tickets.OnTweenComplete);

            // Clan building panel: the gold label two levels under the resources frame.
            UIClanBuildingPanel building = Screen<UIClanBuildingPanel>(pool);
            GameObject resources = Child(building.gameObject, "resources", typeof(UIWidget));
            building.gold.transform.SetParent(Child(resources, "gold_row").transform);

            // Clan main: a building button for each building (Academy ... Bank).
            UIClanMain clan = Screen<UIClanMain>(pool);
            var buildings = new List<UIBuildingButton>();
            foreach (BuildingType type in Enum.GetValues(typeof(BuildingType)))
            {
                UIBuildingButton button = Child(clan.gameObject, type.ToString(), typeof(UIBuildingButton)).GetComponent<UIBuildingButton>();
                button.type = type;
                Engine.FillPlaceholders(button.gameObject);
                buildings.Add(button);
            }
            typeof(UIClanMain).GetField("buildings", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(clan, buildings);

            // Clan history and the players without a clan: each list's row.
            Screen<UIClanHistory>(pool).unlimitedList.prefabElement =
                Row("HistoryRow", typeof(UIWidget), typeof(BoxCollider), typeof(UIClanHistory_ElementUnlimited)).GetComponent<UIClanHistory_ElementUnlimited>();
            Screen<UIClanNewMembers>(pool).unlimitedList.prefabElement = Row("NewMemberRow", typeof(UIWidget), typeof(UIClanNewMembers_Element)).GetComponent<UIClanNewMembers_Element>();

            // Clan member rank (on the other player's profile): one button a rank, 1 (leader) to 8.
            UIChangeRankDialog ranks = profile.changeRankDialog.GetComponent<UIChangeRankDialog>();
            ranks.rankButtons = new UIButton[8];
            Engine.FillPlaceholders(ranks.gameObject);

            // Clan settings: each price label in its row's positioner.
            UIClanSettings clanSettings = Screen<UIClanSettings>(pool);
            foreach (UILabel price in new[] { clanSettings.changeNameCoast, clanSettings.changeGerbCoast })
            {
                GameObject row = Child(price.transform.parent.gameObject, price.name + "_row", typeof(FENNOVO_WidgetPositioner));
                price.transform.SetParent(row.transform);
                row.GetComponent<FENNOVO_WidgetPositioner>().labelPost = price;
                Engine.FillPlaceholders(row);
            }

            // Clan dragon fight: the dragons sit in a holder that moves with each blow; the dragon's
            // stats in a frame that shakes when it is hit.
            UIClanDragonV2 dragonFight = Screen<UIClanDragonV2>(pool);
            GameObject dragons = Child(dragonFight.gameObject, "dragons", typeof(TweenPosition));
            foreach (GameObject dragon in dragonFight.objDragons)
                dragon.transform.SetParent(dragons.transform);
            dragonFight.enemyStats.transform.SetParent(Child(dragonFight.gameObject, "enemy_frame", typeof(ShakeAnimation)).transform);

            // Clan advert: the leader's avatar on the message image (its mannequins get their gender below).
            Screen<UIClanAdvert>(pool).MessageImage.GetComponent<UIManikenMasterNGUI>();

            // Clan dragon lair: the door's tween rests until the door opens; the cave shows one image a dragon.
            UIClanDragonEnter lair = Screen<UIClanDragonEnter>(pool);
            lair.TS_door.enabled = false;
            lair.ImageDragonCave.GetComponent<DragonsMoverScript>().DragonsSprites = new UI2DSprite[4];
            Engine.FillPlaceholders(lair.ImageDragonCave);

            // PvP arena: the wait panel's bar for each player; the log queue plays on the screen's own
            // animation manager, which writes into the screen's own log (placeholders would be second
            // ones); the enemy counter and the enemy's name each in a frame of its own.
            UIFightPvpArena pvpArena = Screen<UIFightPvpArena>(pool);
            UIFightMain_WaitPanel wait = pvpArena.waitComponent;
            wait.players = new UIFightMain_PVP_healthbar_round[5];
            Engine.FillPlaceholders(wait.gameObject);
            PvpBattleLogManager pvpLog = pvpArena.GetComponent<PvpBattleLogManager>();
            UnityEngine.Object.DestroyImmediate(pvpLog.animationManager.gameObject);
            pvpLog.animationManager = pvpArena.GetComponent<PvpBattleAnimationManager>();
            UnityEngine.Object.DestroyImmediate(pvpLog.animationManager.logListDisplay.gameObject);
            pvpLog.animationManager.logListDisplay = pvpArena.GetComponent<FENNOVO_log_list_2>();
            pvpArena.enemyCounter.transform.SetParent(Child(pvpArena.gameObject, "enemy_counter_frame").transform);
            pvpLog.animationManager.labelEnemyName.transform.SetParent(Child(pvpArena.gameObject, "enemy_name_frame").transform);

            // PvP lobby: the quest's reward icon and its progress bar, each in a holder of its own.
            UIFightMain_PVP pvpLobby = Screen<UIFightMain_PVP>(pool);
            InHolder(pvpLobby.Spr2D_ico_gold.gameObject);
            InHolder(pvpLobby.Spr2D_progress_fg.gameObject);

            // Army war: each army's counter label in an object with the army's sprite.
            UI_PVP_ArmyWar armyWar = Screen<UI_PVP_ArmyWar>(pool);
            for (int i = 0; i < armyWar.labelsHeroCounters.Length; i++)
                armyWar.labelsHeroCounters[i].transform.SetParent(Child(armyWar.gameObject, "counter" + i, typeof(UI2DSprite)).transform);

            // Hero tournament: the title inside a widget frame; the waiting list's grid in its scroll view.
            UIHeroTournament tournament = Screen<UIHeroTournament>(pool);
            tournament.titleName.transform.SetParent(Child(tournament.gameObject, "title_frame", typeof(UIWidget)).transform);
            InHolder(tournament.GetComponent<UIHeroTournament_Waiting>().gridPanel.gameObject);

            // Gold by silver: the list in its scroll view.
            InHolder(Screen<UIGoldBySilver>(pool).List);

            // Shop: the "Footer" beside the close button (objFooter finds it by name); the category and
            // set-quality tiles' icons and colours; the amulet's value copies (quality, stat, exp,
            // silver), its lines of three labels and its buy price inside its button (the code walks
            // up to the button and the disabled one beside it); the blacksmith row's grind effect and
            // name lines; the four premium offers, each button in its own frame with the sale badge;
            // the fitting room, whose overlay's tween runs its animation and which buys from the
            // shop's own set store.
            UIShopMain shop = Screen<UIShopMain>(pool);
            Child(shop.gameObject, "Footer");
            UIShopMain_ShowSets showSets = shop.Scene_sets.showSets;
            UnityEngine.Object.DestroyImmediate(showSets.shopMainSets.gameObject);
            showSets.shopMainSets = shop.Scene_sets;
            // Its avatar carries both figures with their parts (they get their gender below).
            UnityEngine.Object.DestroyImmediate(showSets.maniken.gameObject);
            showSets.maniken = Child(showSets.gameObject, "maniken", typeof(UIManikenMasterNGUI)).GetComponent<UIManikenMasterNGUI>();
            Engine.FillPlaceholders(showSets.maniken.gameObject);
            EventDelegate.Add(showSets.darkOverlayTA.onFinished, showSets.StartAnimation);
            // The main part carries a set store of its own, whose quality and rune sprites its rows take.
            shop.Scene_main.gameObject.AddComponent<UIShopMain_sets>();
            Engine.FillPlaceholders(shop.Scene_main.gameObject);
            for (int i = 0; i < 8; i++)
                shop.Scene_main.List_img_spr.Add(Child(shop.Scene_main.gameObject, "img" + i, typeof(UI2DSprite)).GetComponent<UI2DSprite>());
            for (int i = 0; i < 6; i++)
            {
                shop.Scene_main.List_items_img_spr.Add(Child(shop.Scene_main.gameObject, "set" + i, typeof(UI2DSprite)).GetComponent<UI2DSprite>());
                shop.Scene_main.List_items_colors.Add(Color.white);
            }
            UIShopMain_amulet amulet = shop.Scene_amulet;
            amulet.Dubles = new GameObject[4];
            for (int i = 0; i < 4; i++)
                amulet.Dubles[i] = amulet.transform.Find("value" + i).gameObject;
            foreach (var line in new[] { amulet.labelParamQuality, amulet.labelParamParams, amulet.labelParamExp, amulet.labelParamSilver })
                for (int i = 0; i < 3; i++)
                    line.listOfLabels.Add(line.transform.Find("label" + i).GetComponent<UILabel>());
            amulet.L_buy.transform.SetParent(amulet.transform.Find("BuyPanel/Button/Positioner"));
            shop.Scene_main.Item_grind.transform.Find("Animation2").GetComponent<EffectInitializer>();
            UIShopGrindElementTextFormat grindName = shop.Scene_main.Item_grind.transform.Find("Label_name").GetComponent<UIShopGrindElementTextFormat>();
            foreach (var labels in new[] { grindName.listOneLineLabels, grindName.listTwoLineLabels, grindName.listTwoLineSplitedLabels })
                for (int i = 0; i < 2; i++)
                    labels.Add(grindName.transform.Find("line" + labels.Count + "_" + i).GetComponent<UILabel>());
            UIShopMain_Premium premium = shop.Scene_premium;
            premium.buttons_buy = new FENNOVO_ExtraButton[4];
            premium.button_labels = new UILabel[4];
            premium.objAnimationPrefabs = new GameObject[4];
            premium.timerValue = new[] { 3, 7, 30, 60 };
            for (int i = 0; i < 4; i++)
            {
                premium.buttons_buy[i] = premium.transform.Find("offer" + i + "/Button").GetComponent<FENNOVO_ExtraButton>();
                premium.button_labels[i] = premium.transform.Find("offer" + i + "/Label").GetComponent<UILabel>();
                premium.objAnimationPrefabs[i] = premium.transform.Find("bought" + i).gameObject;
            }

            // Fight: the maze layer that holds the maze background (the fight hides that layer outside the maze);
            // the log's floating message, a prefab outside the log's children, which the log clears.
            UIFight fight = Screen<UIFight>(pool);
            fight.objMazeMg.transform.SetParent(Child(fight.gameObject, "maze").transform);
            UnityEngine.Object.DestroyImmediate(fight.log.message_prefab);
            fight.log.message_prefab = Resources.Load<GameObject>("FightLogMessage");

            // The lair bosses, from Resources (ids 1 to 4) or from bundles by name: each prefab's hit and death sounds.
            for (int id = 1; id <= Player.get_lair_id_max; id++)
            {
                string boss = id <= 4 ? "Bosses/boss_00" + id : string.Format("boss_{0:000}", id);
                UIFight_BossSounds sounds = Resources.Load<GameObject>(boss).GetComponent<UIFight_BossSounds>();
                sounds.listHit.Add(Resources.Load<AudioClip>("boss_hit"));
                sounds.listDeath.Add(Resources.Load<AudioClip>("boss_death"));
            }

            // Arena: the player's bar and stats, each inside its panel; the loot's row (a drop that
            // moves with the parallax), a prefab outside the loot's children, which ClearLoot destroys.
            UIArena2 arena = Screen<UIArena2>(pool);
            foreach (Component part in new Component[] { arena.progressHpPlayer, arena.paramPlayerDef, arena.paramPlayerHealth, arena.paramPlayerStr })
                InHolder(part.gameObject);
            UnityEngine.Object.DestroyImmediate(arena.lootAnimator.loot_prefab);
            arena.lootAnimator.loot_prefab = Row("LootRow", typeof(UILootItem), typeof(FENNOVO_parallax_object));

            // Travel: the wait panel's time-left row (hidden until a journey waits), which lays out
            // "time left" and the time.
            UITravelDirection travel = Screen<UITravelDirection>(pool);
            GameObject waitRow = Child(travel.WaitPanel, "time_left", typeof(FENNOVO_WidgetPositioner));
            waitRow.SetActive(false);
            travel.L_wait.transform.SetParent(waitRow.transform);
            waitRow.GetComponent<FENNOVO_WidgetPositioner>().labelPrev = travel.L_wait;
            Engine.FillPlaceholders(waitRow);

            // Quests: the list in its scroll view.
            InHolder(Screen<UIQuestLog>(pool).List);

            // Daily quests: the four multiplier stars and their eight digit sprites, the list in its
            // scroll view.
            UIDailyQuestsLog daily = Screen<UIDailyQuestsLog>(pool);
            for (int i = 0; i < 4; i++)
                daily.StarNumbers.Add(daily.gameObject.AddComponent<UI2DSprite>());
            for (int i = 0; i < 8; i++)
                daily.xNumbers.Add(Resources.Load<Sprite>("x" + i));
            InHolder(daily.list);

            // Maze: the map's key indicator inside the resource bar; its gold label inside the frame
            // that the map shows and hides (ShowGoldRes).
            UIMaze_Map mazeMap = Screen<UIMaze_Map>(pool);
            InHolder(mazeMap.mapKeyTs.gameObject);
            InHolder(mazeMap.labelGold.gameObject);
        }

        /// <summary>A list's row prefab: an inactive object with its parts, filled as the prefab's would be.</summary>
        static GameObject Row(string name, params Type[] components)
        {
            GameObject row = Root(name, components);
            Engine.FillPlaceholders(row);
            return row;
        }

        /// <summary>
        /// Puts the part inside a blank part of the prefab, for the code that reaches the part's parent
        /// and takes its parts (a scroll view, a panel).
        /// </summary>
        static void InHolder(GameObject part)
        {
            var holder = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>(part.name + "_holder"));
            holder.transform.SetParent(part.transform.parent);
            part.transform.SetParent(holder.transform);
        }

        static T Screen<T>(Transform pool) where T : Component
        {
            return pool.Find(typeof(T).Name).GetComponent<T>();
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

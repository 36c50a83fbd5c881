/*
 * Loads the sprites for game scenes at startup and afterwards, and drives the startup progress bar
 * while it does. Awake sizes the work from device memory and starts InitialLoadProcess and
 * ProcessLoadIndicator. InitialLoadProcess first downloads every bundle-type scene, then loads the
 * main scenes one at a time, then loads the optional scenes in the background. LoadScene sends
 * each scene either to LoadScenes, which reads sprites from Resources, or to LoadScenesFromBundle,
 * which reads them from a downloaded AssetBundle; both fill UI2DSprite references from shared
 * parallel lists. Loaders report progress only through SetLoadProgress, and ProcessLoadIndicator
 * then animates the bar towards that target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using GameCore.Common;
using GameCore.Common.SceneLoader;
using GameCore.Data;
using GameCore.Net;
using GameCore.Tools;
using GameCore.Tools.FENNOVO;
using GameCore.UI;
using GameCore.UI.Login;
using GameCore.UI.Loading;
using Random = UnityEngine.Random;

/// <summary>
/// Only one instance is expected: Awake sets the static instValue and StateMachine.TBSL, and the
/// loading coroutines share the instance lists below.
/// </summary>
public class _TEMP_BundleSpriteLoader : MonoBehaviour {
    public string bundle_version = "0";

    /// <summary>
    /// Parallel lists read at the same index i: the scene that owns the entry, the sprite widget to
    /// fill, the sprite's asset path, the sub-sprite name, and whether a low-quality copy exists.
    /// Entries for one scene must be contiguous, because the loaders walk forward from the scene's
    /// first index and stop at the first entry that belongs to another scene.
    /// </summary>
    public List<string> L_scene = new List<string>();
    public List<UI2DSprite> L_spr = new List<UI2DSprite>();
    public List<FENNOVO_Animation> L_anim = new List<FENNOVO_Animation>();
    public List<UI2DSpriteAnimation> L_anim_2D = new List<UI2DSpriteAnimation>();
    public List<string> L_sprite_path = new List<string>();
    public List<string> L_sprite_subsprite = new List<string>();
    public List<bool> L_sprite_low = new List<bool>();

    /// <summary>
    /// L_main holds the scenes loaded before the game starts; the other three hold optional scenes,
    /// which are loaded later and only when RAM clears their threshold. Awake moves the 512 and
    /// 1024 groups into L_main on devices with enough memory.
    /// </summary>
    public List<string> L_main = new List<string>();
    public List<string> L_main_512 = new List<string>();
    public List<string> L_main_1024 = new List<string>();
    public List<string> L_main_2048p = new List<string>();
    /// <summary>
    /// Main scenes already handed to the loader; LoadScene forces keep-alive for any scene in this
    /// list.
    /// </summary>
    private List<string> L_main_persistent = new List<string>();
    /// <summary>
    /// Parallel scene table: the scene name, the index of its first entry in L_scene, and a type
    /// string. A type containing "R" loads from Resources, and a type containing "B" loads from a
    /// bundle.
    /// </summary>
    public List<string> L_different_scenes = new List<string>();
    public List<int> L_different_num = new List<int>();
    public List<string> L_different_ltype = new List<string>();

    private static int varCounter = 0;
    /// <summary>
    /// Static so that loaded bundles survive beyond one instance; keyed by the lowercased scene
    /// name and emptied only by UnLoadSceneBundle.
    /// </summary>
    private static Dictionary<string, AssetBundle> Dict_asssets = new Dictionary<string, AssetBundle>();

    private float V_load_prog_from = 0.02f;

    /// <summary>
    /// A scene name sits in L_loading_scenes while its coroutine runs; InitialLoadProcess starts a
    /// new scene only when this list is empty, so loads are serialized.
    /// </summary>
    public List<string> L_loading_scenes = new List<string>();
	public List<string> L_loaded_scenes = new List<string>();

    /// <summary>
    /// Gates both animations in ProcessLoadIndicator; the download process sets it back to true
    /// whenever the number of remaining scenes drops.
    /// </summary>
    private static bool isHasInternet = true;

    private static _TEMP_BundleSpriteLoader instValue;

    /// <summary>
    /// Lazily looks up the component on the object named "_TEMP_assets_downloader" if Awake has not
    /// set it yet.
    /// </summary>
    public static _TEMP_BundleSpriteLoader inst {
        get {
            if (instValue == null) {
                instValue = GameObject.Find("_TEMP_assets_downloader").GetComponent<_TEMP_BundleSpriteLoader>();
            }

            return instValue;
        }
    }

    /// <summary>
    /// Device memory in MB, as adjusted in Awake; it chooses the scene groups, the low-quality
    /// folders and the keep-alive rules.
    /// </summary>
    public static int RAM;

    private GameObject Indicator;

    private GameObject Lock_1;
    private GameObject Lock_2;


    private float V_time_total_start;
    private float V_time_stage_start;

    /// <summary>
    /// total_bundles_num is the main-scene count fixed in Awake; bundles_num counts finished
    /// scenes. ProcessLoadIndicator does not start the game until the two match.
    /// </summary>
    private int total_bundles_num;
    private int bundles_num;

    private float time_wait;

    public static bool Is_loaded = false;

    private bool is_update_process;

    private long timeAnimationsForAllScenes = 0;
    private long timeBigSpritesForAllScenes = 0;
    private long timeOtherSpritesForAllScenes = 0;

    private long startTimeInTicks;

    [NonSerialized]
    public bool is_bundles_downloaded;

    /// <summary>
    /// Only ever incremented, once per frame of the main-scene loop and once per texture batch in
    /// LoadScenes; InitialLoadProcess uses its value as a progress offset.
    /// </summary>
    private float V_load_prog_to;

    private long newTimePoint;

    private float V_time_last_load;
    private int pixels;

    public GameCore.UI.Login.UILogin Login {
        get { return GameCore.UI.Login.UILogin.Inst; }
    }

    /// <summary>
    /// Awake sets this to true before it is tested, so the memory-based merge into L_main always
    /// runs there.
    /// </summary>
    public bool SetAllUnloadedToMain;
    public bool DontLoadAnimations = false;

    /// <summary>
    /// iPhone never counts as low quality; other platforms do when RAM is below 1500, and the
    /// Windows editor always does.
    /// </summary>
    public static bool isLowQuality {
        get {
            if (Application.platform == RuntimePlatform.IPhonePlayer) {
                return false;
            }

            if (RAM < 1500) return true;
            if (Application.platform == RuntimePlatform.WindowsEditor) return true;
            return false;
        }
    }

    /// <summary>
    /// Server folder for scene bundles: platform, then scene version, then a "Low/" subfolder when
    /// RAM is 1500 or less. Callers append the scene name and ".unity3d".
    /// </summary>
    public string strBundlePath_sv {
        get {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
                return AppplicationData.server_bundles
                       + "/iOS/Scenes/"
                       + ActionManager.Instance.versScenes.ToString()
                       + "/" + (RAM <= 1500 ? @"Low/" : string.Empty);
            else
                return AppplicationData.server_bundles
                       + "/Android/Scenes/"
                       + ActionManager.Instance.versScenes.ToString()
                       + "/" + (RAM <= 1500 ? @"Low/" : string.Empty);
        }
    }
    
    //==============================================

    private void Awake() {
        // A changed bundle_version wipes Unity's whole asset-bundle cache once, and the new value
        // is saved so the next launch skips this.
        if (string.Compare(bundle_version, PlayerPrefs.GetString("LastBundleVers", string.Empty)) != 0) {
            PlayerPrefs.SetString("LastBundleVers", bundle_version);
            Debug.LogError("CASHING CLEAR CASH");
            Caching.CleanCache();
        }

        // Runs before the merge below, so StateMachine receives the 1024 group even on devices
        // where it later moves into L_main.
        foreach (string M_scene in L_main_1024) {
            StateMachine.listScenesToUnload.Add(M_scene);
        }

        instValue = this;
        SetAllUnloadedToMain = true;

        startTimeInTicks = DateTime.Now.Ticks;

        AppplicationData.LoadAppData();

        // Reported memory is inflated by 15% before the thresholds apply. For example, a 1024 MB
        // device becomes 1177, which is above both 512 and 1024, so both optional groups join
        // L_main.
        RAM = SystemInfo.systemMemorySize;
        RAM = (int)(RAM * 1.15f);

        if (Application.platform == RuntimePlatform.IPhonePlayer && RAM > 1000) {
            RAM = 2200;
        }

        if (Application.platform == RuntimePlatform.WindowsEditor) {
            RAM = 900;
        }

        // With RAM 900 (the editor value), only L_main_512 merges, and L_main_1024 stays for
        // background loading. Merged lists are cleared so the later background loop does not load
        // them twice.
        if(SetAllUnloadedToMain)
        {
            if (RAM > 512)
            {
                foreach (string M_scene in L_main_512)
                {
                    L_main.Add(M_scene);
                }
                L_main_512.Clear();
            }
            if (RAM > 1024)
            {
                foreach (string M_scene in L_main_1024)
                {
                    L_main.Add(M_scene);
                }
                L_main_1024.Clear();
            }
        }

        ActionManager.Instance.GetComponent<FENNOVO_Paralax>().RoutineIgnoreGyro = true;

        V_time_total_start = Time.time;
        StateMachine.TBSL = this;

        // Must be read after the merge; the progress slices and the game-start wait both depend on
        // this count.
        total_bundles_num = L_main.Count;

        // -1 is SleepTimeout.NeverSleep, which keeps the screen on during the long load.
        Screen.sleepTimeout = -1;

        GeneralPrefs.isLoaded = true;

        if (!Login.gameObject.activeSelf) {
            Login.gameObject.SetActive(true);
        }

        Login.HideInput();

        // Repeats on every launch until TrackInstall sees a successful reply and stores the flag.
        if (PlayerPrefs.GetInt("InstallTracked", 0) == 0) {
            StartCoroutine(TrackInstall());
        }
        // Loading starts only when the hardware check passes; otherwise a failure request is sent
        // through the request pool's SendAndQuit.
        if (_TEMP_BundleSpriteLoaderTools.CheckSystemRequirements()) {
            Log.Write("TEST ASUS LOG: {0}", 3);
            Awake_Executing();
        }
        else {
            Log.Write("TEST ASUS LOG: {0}", 4);
            ActionManager.request_pool_static.GetRequest<SystemHardwareFailRequest>().SendAndQuit();
        }
    }
    /// <summary>
    /// Second half of startup, reached only after the hardware check. It finds the lock overlays by
    /// name, resets the bar to the 0–0.02 range, and starts the load and indicator coroutines
    /// together so the bar animates during loading.
    /// </summary>
    public void Awake_Executing() {
        Login.transform.Find("MemoryWarning").gameObject.SetActive(false);

        UILoading.inst.gameObject.SetActive(true);
        Lock_2 = UILoading.inst.transform.Find("Lock2").gameObject;

        is_update_process = false;

        Lock_1 = GameObject.Find("Loading").transform.Find("Lock_StartLoading").gameObject;
        GeneralPrefs.SetObjActive(Lock_1.transform.Find("wait_animation").gameObject, false);
        GeneralPrefs.SetObjActive(Lock_1, true);

        SetLoadProgress(0, 0.02f);

        var spaceOccupied = (int)(Caching.spaceOccupied / 1024 /1024);
        Log.WriteToScreen("Space occupied = " + spaceOccupied + "MB");

        // The value is in seconds: 60*60*24*30 is 2,592,000, which is 30 days.
        Caching.expirationDelay = 60*60*24*30; //30 days
        StartCoroutine(InitialLoadProcess());
        StartCoroutine(ProcessLoadIndicator());
    }

    /// <summary>
    /// Startup sequence, in order: bundle downloads, then serialized main-scene loads, then a wait
    /// for the game state to change, then background loads of the optional groups. At the end it
    /// disables this component.
    /// </summary>
    private IEnumerator InitialLoadProcess() {
        Debug.LogFormat("InitialLoadProcess start");

        AudioManager.PlayBackgroundSoundLoader();

        if (ActionManager.Instance.State.L_build_version != null) {
            ActionManager.Instance.State.L_build_version.text = "V. " + Player.App_version + ActionManager.Instance.versScenesPostfix;
            if (!AppplicationData.isReleaseVersion()) {
                ActionManager.Instance.State.L_build_version.text += " (ТЕСТ)";
            }
        }

        _TEMP_BundleSpriteLoaderTools.TicksToMileseconds(global::System.DateTime.Now.Ticks - startTimeInTicks, true, "start corutine");
        newTimePoint = global::System.DateTime.Now.Ticks;

        int player_level = Player.GetPlayerLevel();
        Debug.LogFormat("Загрузка бандлов перед запуском игры (уровень игрока {0})", player_level);
        // Players at level 10 or above get the first half of the bar for downloads and wait for
        // them. Lower levels pass 0, which disables download progress, and continue at once while
        // the downloads run in parallel.
        LoadAllBundlesToCache(player_level >= 10 ? 0.5f : 0f);

        // Only the level-10 branch blocks; for lower levels the condition is false at once.
        while (!is_bundles_downloaded && player_level >= 10) {
            yield return 0;
        }

        Debug.Log("Загрузка основных экранов -> " + V_load_prog_to);

        // The remaining part of the bar, up to 0.99, is split evenly between main scenes.
        float last_prog = 0.99f - V_load_prog_to;

        // A new main scene starts only when nothing is loading. Scenes that the helper marks as
        // bundle scenes are only counted here, because their bundles were handled by the download
        // step.
        while (L_main.Count != 0) {
            if (L_loading_scenes.Count == 0) {
                string tstr = string.Empty;
                L_main_persistent.Add(L_main[0]);
                if (!_TEMP_BundleSpriteLoaderTools.IsBundleScene(L_main[0])) {
                    LoadScene(L_main[0], true);
                }
                else {
                    bundles_num++;
                }

                L_main.Remove(L_main[0]);

                // Example with last_prog 0.99 and 5 main scenes: each slice is 0.198. After the
                // first scene is removed, 4 remain, so the target runs from 0.99-0.198*5=0 up to a
                // cap of 0.99-0.198*4=0.198.
                float v_scene_prog = last_prog / total_bundles_num;
                SetLoadProgress(0.99f - v_scene_prog * (L_main.Count + 1), 0.99f - v_scene_prog * L_main.Count);
            }

            V_load_prog_to++;
            yield return 0;
        }

        SetLoadProgress(0.99f, 1f);

        Debug.LogFormat("InitialLoadProcess scene loading finished");

        _TEMP_BundleSpriteLoaderTools.TicksToMileseconds(global::System.DateTime.Now.Ticks - newTimePoint, true, "main scenes loading");
        newTimePoint = global::System.DateTime.Now.Ticks;


        _TEMP_BundleSpriteLoaderTools.TicksToMileseconds(global::System.DateTime.Now.Ticks - startTimeInTicks, true, "all main loading");        
        PlayerPrefs.SetInt("VersionLoaded", ActionManager.Instance.versScenes);

		// Waits, polling every 0.1 s, until something else moves the game out of the state it had
		// when main loading finished.
		StateMachine.GameState state = ActionManager.Instance.State.state;
		while (state == ActionManager.Instance.State.state) 
			yield return new WaitForSeconds(0.1f);

        yield return new WaitForSeconds(3);

        StartCoroutine(ClearDebug());

        // Background loading of optional scenes, one at a time, in priority order. The 512 group
        // loads unconditionally, the 1024 group needs RAM of at least 1000, and the 2048 group
        // needs at least 2000. The loop ends when no group can supply a scene.
        var is_loading = true;
        while (is_loading) {
            if (L_loading_scenes.Count == 0) {
                if (L_main_512.Count != 0) {
                    LoadScene(L_main_512[0], true);
                    L_main_512.Remove(L_main_512[0]);
                }
                else if (L_main_1024.Count != 0 && RAM >= 1000) {
                    LoadScene(L_main_1024[0], true);
                    L_main_1024.Remove(L_main_1024[0]);
                }
                else if (L_main_2048p.Count != 0 && RAM >= 2000) {
                    LoadScene(L_main_2048p[0], true);
                    L_main_2048p.Remove(L_main_2048p[0]);
                }
                else is_loading = false;
            }

            yield return 0;
        }
		// Lets the last background load finish before the indicator is hidden.
		while (L_loading_scenes.Count != 0) 
			yield return 0;
		if (ActionManager.Instance.State.Loading_indicator.activeSelf)
			ActionManager.Instance.State.Loading_indicator.SetActive(false);

        enabled = false;
    }
    /// <summary>
    /// Collects every scene whose type contains "B" and starts downloading them. On Android,
    /// BundleSpriteLoaderAndroidCache.ClearExcludeCurrent runs first.
    /// </summary>
    private void LoadAllBundlesToCache(float progress_to) {
        var loaded_scenes = new List<string>();

        for (var i = 0; i < L_different_scenes.Count; i++) {
            if (L_different_ltype[i].IndexOf("B") < 0) continue;
            loaded_scenes.Add(L_different_scenes[i]);
        }

        if (Application.platform == RuntimePlatform.Android) {
            BundleSpriteLoaderAndroidCache.ClearExcludeCurrent();
        }

        StartCoroutine(LoadAllBundlesToCacheProcess(loaded_scenes, progress_to));
    }
    /// <summary>
    /// Downloads a list of scenes with a bounded number of parallel BundleLoaderService requests.
    /// Failed scenes go back on the list until all succeed; then it sets is_bundles_downloaded. The
    /// scene_list passed in is consumed.
    /// </summary>
    public IEnumerator LoadAllBundlesToCacheProcess(List<string> scene_list, float progress_to) {
        // Reserves the first 0.02 of the bar. A caller value of 0 becomes negative, which switches
        // off the progress updates below.
        progress_to -= 0.02f;
        var V_total_loading = scene_list.Count;
        var www_list = new List<BundleLoaderService>();
        // Android starts every request at once; other platforms keep at most 4 in flight.
        var www_max = Application.platform == RuntimePlatform.Android ? scene_list.Count : 4;
        var countToLoad = scene_list.Count;

        while (scene_list.Count > 0 || www_list.Count > 0) {
            // countToLoad is pending plus in-flight scenes. A failed request moves its scene back
            // to scene_list and leaves the sum unchanged, so only successes advance the progress.
            if (scene_list.Count + www_list.Count < countToLoad) {
                countToLoad = scene_list.Count + www_list.Count;
                isHasInternet = true;
                if (progress_to > 0) {
                    // Example with 10 scenes and progress_to 0.48: once 9 remain, the target is
                    // 0.02+0.48*1/10=0.068 and the cap is 0.02+0.48*2/10=0.116.
                    var newProgress = 0.02f + progress_to * ((V_total_loading - countToLoad) / (float)V_total_loading);
                    var newCapProgress = 0.02f + progress_to * ((V_total_loading - (countToLoad - 1)) / (float)V_total_loading);
                    SetLoadProgress(newProgress, newCapProgress);
                }
            }

            // Drains every finished request in list order. A successful one is only disposed, so
            // nothing from it is kept here.
            while (GetDoneWWW(www_list) != null) {
                var www = GetDoneWWW(www_list);

                if (www != null && www.isDone()) {
                    if (string.IsNullOrEmpty(www.error)) {
                        www.Dispose();
                    }
                    else {
                        Debug.LogFormat("SceneLoadError [[{0}] = {1}", www.scene_to_load, www.error);

                        var scene_name = www.scene_to_load;

                        // Waits 1 s before the failed scene is queued again at the end of the
                        // list, and shows the connection-error screen while the retries go on.
                        yield return new WaitForSeconds(1);

                        scene_list.Add(scene_name);
                        UILoadingConnectionError.Show();
                    }

                    www_list.Remove(www);
                }
            }

            // At most one new request starts per 0.05 s tick, even when several slots are free.
            if (scene_list.Count > 0 && www_list.Count < www_max) {
                var www = new BundleLoaderService(scene_list[0]);
                www_list.Add(www);
                scene_list.RemoveAt(0);
            }

            yield return new WaitForSeconds(0.05f);
        }

        // Reached only when no scene is pending and no request is in flight.
        is_bundles_downloaded = true;

        UILoadingConnectionError.CloseInstance();

        isHasInternet = true;
    }
    /// <summary>
    /// True only if every scene in the main and optional lists is in Unity's cache under
    /// bundle_version. int.Parse throws a FormatException if bundle_version is not an integer.
    /// Empty lists give true.
    /// </summary>
    private bool IsSceneBundlesCached() {
        var loaded_scenes = new List<string>();

        loaded_scenes.AddRange(L_main);
        loaded_scenes.AddRange(L_main_512);
        loaded_scenes.AddRange(L_main_1024);
        loaded_scenes.AddRange(L_main_2048p);

        for (var i = 0; i < loaded_scenes.Count; i++) {
            var resultPath = strBundlePath_sv + loaded_scenes[i] + ".unity3d";

            if (!Caching.IsVersionCached(resultPath, int.Parse(bundle_version))) return false;
        }

        return true;
    }

    /// <summary>
    /// Returns the first finished request in list order, or null when none has finished.
    /// </summary>
    private BundleLoaderService GetDoneWWW(List<BundleLoaderService> list) {
        foreach (var www in list) {
            if (www.isDone()) return www;
        }

        return null;
    }

    public void LoadScene(string Scene_name) {
        LoadScene(Scene_name, false);
    }

    /// <summary>
    /// Entry point for loading one scene. Names are lowercased, so L_different_scenes entries must
    /// be lowercase to be found. A scene missing from that table counts as loaded at once and is
    /// never added to L_loading_scenes.
    /// </summary>
    public void LoadScene(string Scene_name, bool is_not_destroy) {
        Debug.LogFormat("LoadScene [{0}]", Scene_name);

        Scene_name = Scene_name.ToLower();

        // A second request for a scene that is still loading is ignored, so its is_not_destroy
        // value is lost.
        if (L_loading_scenes.Contains(Scene_name)) {
            return;
        }

        // Main scenes stay alive even when the caller asks otherwise.
        if (L_main_persistent.IndexOf(Scene_name) >= 0) {
            is_not_destroy = true;
        }

        int index = L_different_scenes.IndexOf(Scene_name);

        if (index < 0) {
            L_loaded_scenes.Add(Scene_name);
            bundles_num++;
            return;
        }

        L_loading_scenes.Add(Scene_name);

        Debug.LogFormat("LoadScene name={0}, index = {1}", Scene_name, index);

        string ltype = L_different_ltype[index];

        // "R" is tested first, so a type containing both letters loads from Resources.
        if (ltype.IndexOf("R") >= 0) {
            StartCoroutine(LoadScenes(Scene_name, is_not_destroy));
        }
        else if (ltype.IndexOf("B") >= 0) {
            StartCoroutine(LoadScenesFromBundle(Scene_name, is_not_destroy));
        }
    }
    /// <summary>
    /// Downloads the scene's bundle unless Dict_asssets already holds it, loads every asset, and
    /// assigns the sprites to this scene's entries in L_spr. It then sets the keep-alive rule,
    /// stores the bundle, and updates progress. A download error exits early and leaves bundles_num
    /// unchanged.
    /// </summary>
    private IEnumerator LoadScenesFromBundle(string Scene_name, bool is_not_destroy) {
        float V_total_time = 0;

        Log.Write("Начинаем загрузку новой сцены: {0}", Scene_name);

        // A bundle already in Dict_asssets skips the download and the sprite assignment and goes
        // straight to the counting below.
        if (!Dict_asssets.ContainsKey(Scene_name)) {
            string Str_bundle_path = strBundlePath_sv + Scene_name + ".unity3d";

            Log.Write("2 загружаем сцену по адресу " + Str_bundle_path);

            using (var www2 = new BundleLoaderService(Scene_name)) {
                while (!www2.isDone()) {
                    yield return new WaitForSeconds(0.05f);
                }

                if (www2.error != null) {
                    Log.Write("WWW download had an error:" + Str_bundle_path + "   ERROR:" + www2.error);
                    // The scene leaves the loading list, so that the next LoadScene tries it again.
                    L_loading_scenes.Remove(Scene_name);
                    yield break;
                }

                Log.Write("Начинаем асинхронную загрузку всех ассетов");

                var Dict_spr = new Dictionary<string, Sprite>();

                V_total_time = 0;
                long TicksReturn = 0;
                TicksReturn = global::System.DateTime.Now.Ticks;
                var ABundle = www2.GetAssetBundle();
                var loadedAssetNames = ABundle.GetAllAssetNames();
                foreach (var item in loadedAssetNames) {
                    var tticks = DateTime.Now.Ticks;

                    var strname = " - ";
                    // Yields a frame whenever the helper's measure of time since the last yield
                    // exceeds 0.05, so a large bundle is spread over several frames.
                    if (_TEMP_BundleSpriteLoaderTools.TicksToMilesecondsFloat(global::System.DateTime.Now.Ticks - TicksReturn) > 0.05f) {
                        yield return null;
                        TicksReturn = global::System.DateTime.Now.Ticks;
                    }
                    var O = ABundle.LoadAsset(item);

                    Sprite s = null;
                    // Only assets whose exact type is Sprite are kept. Each one is renamed with a
                    // "[scene] " prefix and stored under its bundle asset path, which is the key
                    // matched against the lowercased L_sprite_path.
                    if (O.GetType() == typeof (Sprite)) {
                        s = (Sprite)ABundle.LoadAsset(item);
                        s.name = string.Format("[{0}] {1}", Scene_name, s.name);

                        // Several sprites can share one texture; the check keeps the prefix from
                        // being added more than once.
                        if (!s.texture.name.Contains(string.Format("[{0}]", Scene_name))) {
                            s.texture.name = string.Format("[{0}] {1}", Scene_name, s.texture.name);
                        }

                        Dict_spr.Add(item, s);
                    }

                    V_total_time += DateTime.Now.Ticks - tticks;
                }

                V_total_time = 0;

                // Starts at the scene's first index in the parallel lists and stops at the first
                // entry that belongs to another scene.
                int i = L_different_num[L_different_scenes.IndexOf(Scene_name)];
                while (i < L_scene.Count) {
                    var V_time = Time.realtimeSinceStartup;
                    if (L_scene[i] != Scene_name) {
                        break;
                    }
                    L_sprite_path[i] = L_sprite_path[i].ToLower();

                    // Widgets whose name contains "[S]" are left untouched.
                    if (L_spr[i] != null && L_spr[i].name.Contains("[S]")) {
                    }
                    else if (Dict_spr.ContainsKey(L_sprite_path[i])) {
                        if (L_spr[i] != null) {
                            L_spr[i].sprite2D = Dict_spr[L_sprite_path[i]];
                        }
                    }
                    else {
                        Log.Write(i + " не найден спрайт в базе: " + L_sprite_path[i]);
                    }

                    V_time = Time.realtimeSinceStartup - V_time;
                    V_total_time += V_time;

                    // Yields after about 30 ms of accumulated assignment time so the frame rate
                    // holds.
                    if (V_total_time > 0.03f) {
                        V_total_time = 0;
                        yield return null;
                    }

                    i++;
                }

                // Scenes loaded as main scenes always get Delete_on_disable set to false. Other
                // scenes get it set to false only when RAM exceeds 1000 and they are in
                // L_main_1024, or when RAM exceeds 2000 and they are in L_main_2048p.
                FENNOVO_destroy_on_deactivation RDOD = ActionManager.Instance.State.GetScene(Scene_name).AddMissingComponent<FENNOVO_destroy_on_deactivation>();

                if (is_not_destroy) {
                    RDOD.Delete_on_disable = false;
                }
                else {
                    if (RAM > 1000 && L_main_1024.Contains(Scene_name)) {
                        RDOD.Delete_on_disable = false;
                    }

                    if (RAM > 2000 && L_main_2048p.Contains(Scene_name)) {
                        RDOD.Delete_on_disable = false;
                    }
                }

                L_loading_scenes.Remove(Scene_name.ToLower());
                L_loaded_scenes.Add(Scene_name.ToLower());
                // Stores the bundle so later loads of this scene skip the download and
                // UnLoadSceneBundle can release it.
                Dict_asssets.Add(Scene_name, ABundle);
                www2.Dispose();
            }
        }

        Log.Write("Завершаем загрузку сцены {0}", Scene_name);

        // Each finished scene moves the target into the 0.9–0.99 band. For example, 3 of 6 gives
        // Lerp(0.9, 0.99, 0.5)=0.945. Counts beyond the total change nothing.
        bundles_num++;
        if (bundles_num <= total_bundles_num) {
            SetLoadProgress(Mathf.Lerp(0.9f, 0.99f, (float)bundles_num / (float)total_bundles_num), 1f);
        }

        // Runs on the already-loaded path as well, so L_loading_scenes is cleared on both paths.
        L_loading_scenes.Remove(Scene_name.ToLower());

    }
    /// <summary>
    /// Resources counterpart of LoadScenesFromBundle. For each entry of the scene, it loads all
    /// sprites at the entry's path once, keys them by path plus sprite name, and assigns the
    /// entry's sub-sprite. The keep-alive rules and progress counting are the same as for bundles.
    /// </summary>
    private IEnumerator LoadScenes(string Scene_name, bool is_not_destroy)
    {
        float timer = Time.realtimeSinceStartup;
        long timeAnimationsForScene = 0;
        long timeBigSpritesForScene = 0;
        long timeOtherSpritesForScene = 0;
        long sceneTimeStartLoading = DateTime.Now.Ticks;

        float V_start_time = Time.time;
        float V_total_time = 0;

        Debug.Log("Начинаем загрузку новой сцены: " + Scene_name);

        if (!Dict_asssets.ContainsKey(Scene_name))
        {
            var sprLoaded = new List<string>();
            var dictSceneSprites = new Dictionary<string, Sprite>();
            if (L_different_scenes.Contains(Scene_name))
            {
                for (int i = L_different_num[L_different_scenes.IndexOf(Scene_name)]; i < L_scene.Count; i++)
                {
                    var V_time = Time.realtimeSinceStartup;
                    if (L_scene[i] != Scene_name)
                    {
                        break;
                    }

                    L_sprite_path[i] = L_sprite_path[i].ToLower();

                    // sprLoaded stops a path shared by several entries from being loaded more than
                    // once.
                    if (!sprLoaded.Contains(L_sprite_path[i]))
                    {
                        if (!(L_spr[i] != null && L_spr[i].name.Contains("[S]")))
                        {
                            var newPath = @"Boundless/Scenes";

                            // Example trace: "assets/ui/bg.png" becomes
                            // "Boundless/Scenes/ui/bg.png", then "Boundless/Scenes/ui/bg" without
                            // its extension. The line below then adds one of the two folder
                            // prefixes.
                            var p = L_sprite_path[i].Replace("assets", newPath);
                            p = p.Substring(0, p.LastIndexOf("."));

                            // The low-quality folder is used only when the entry has a low copy
                            // and isLowQuality holds.
                            p = L_sprite_low[i] && isLowQuality ? ("Boundless/ScenesLow/" + p) : ("Boundless/Scenes/" + p);

                            var sprs = Resources.LoadAll<Sprite>(p);
                            Sprite s = null;

                            // Counts thousands of pixels from the first sprite's texture. For
                            // example, two 256x256 textures add 65 each; the sum of 130 passes 100
                            // and makes the coroutine yield.
                            pixels += sprs[0].texture.width * sprs[0].texture.height / 1000;

                            foreach (var b in sprs)
                            {
                                string c = b.name;
                                if (c.Contains("/"))
                                    c = c.Substring(c.LastIndexOf("/") + 1);
                                // The key is the lowercased path, then "_", then the sprite name
                                // after its last "/". The assignment below looks up the same form
                                // with L_sprite_subsprite.
                                dictSceneSprites.Add(L_sprite_path[i] + "_" + c, b);
                                UnityEngine.Debug.Log("Added::" + L_sprite_path[i] + "_" + c);
                            }
                            sprLoaded.Add(L_sprite_path[i]);

                            if (pixels > 100) {
                                pixels = 0;
                                V_load_prog_to++;

                                yield return null;
                            }
                        }
                    }

                    // This runs for "[S]" entries as well. It succeeds only if another entry has
                    // already loaded the same path; otherwise the missing key is logged and the
                    // loop goes on.
                    try
                    {
                        if (L_spr[i] != null)
                        {
                            L_spr[i].sprite2D = dictSceneSprites[L_sprite_path[i] + "_" + L_sprite_subsprite[i]];
                        }
                    }
                    catch (Exception ex) {
                        UnityEngine.Debug.LogFormat("{2} [{0}] key = {1}", i,
                                    L_sprite_path[i] + "_" + L_sprite_subsprite[i],
                            Scene_name);
                        UnityEngine.Debug.LogError("System.Exception = " + ex.Message);
                    }
                }
            }
            else
            {
                // A scene missing from L_different_scenes gets no sprites, but it is still marked
                // loaded and counted below.
                UnityEngine.Debug.LogError("Не загружены спрайты для сцены " + Scene_name);
            }
            UnityEngine.Debug.LogFormat("LoadScene finished [{0}]", Scene_name);
            V_total_time = Time.realtimeSinceStartup;

            // Same keep-alive rules as the bundle path.
            FENNOVO_destroy_on_deactivation RDOD = ActionManager.Instance.State.GetScene(Scene_name).AddMissingComponent<FENNOVO_destroy_on_deactivation>();

            if (is_not_destroy)
            {
                RDOD.Delete_on_disable = false;
            }
            else
            {
                if (RAM > 1000 && L_main_1024.Contains(Scene_name))
                {
                    RDOD.Delete_on_disable = false;
                }

                if (RAM > 2000 && L_main_2048p.Contains(Scene_name))
                {
                    RDOD.Delete_on_disable = false;
                }
            }

            L_loading_scenes.Remove(Scene_name.ToLower());
            L_loaded_scenes.Add(Scene_name.ToLower());
        }

        // Same progress step as the bundle path. A scene found in Dict_asssets skips the sprite
        // work but is still counted here.
        bundles_num++;
        if (bundles_num <= total_bundles_num)
        {
            SetLoadProgress(Mathf.Lerp(0.9f, 0.99f, (float)bundles_num / (float)total_bundles_num), 1f);
        }

        L_loading_scenes.Remove(Scene_name.ToLower());

        timeAnimationsForAllScenes += timeAnimationsForScene;
        timeBigSpritesForAllScenes += timeBigSpritesForScene;
        timeOtherSpritesForAllScenes += timeOtherSpritesForScene;
        yield break;
    }
    /// <summary>
    /// Dispatches on the scene's type string, with "R" tested first, as LoadScene does. The name is
    /// looked up without lowercasing, so it must match the table exactly.
    /// </summary>
    public void UnLoadScene(string Scene_name) {
        string ltype = L_different_ltype[L_different_scenes.IndexOf(Scene_name)];

        if (ltype.IndexOf("R") >= 0) {
            UnLoadSceneResources(Scene_name);
        }
        else if (ltype.IndexOf("B") >= 0) {
            UnLoadSceneBundle(Scene_name);
        }
    }
    /// <summary>
    /// Unload(true) also destroys the objects already loaded from the bundle, including sprites in
    /// use. A later LoadScene downloads the bundle again.
    /// </summary>
    public void UnLoadSceneBundle(string Scene_name) {
        Scene_name = Scene_name.ToLower();

        if (Dict_asssets.ContainsKey(Scene_name)) {
			Dict_asssets[Scene_name].Unload(true);
			Dict_asssets.Remove(Scene_name);

			L_loaded_scenes.Remove(Scene_name);
        }
    }
    /// <summary>
    /// Releases a Resources-loaded scene. It gathers the distinct textures behind this scene's
    /// assigned sprites, clears those widget references, unloads each texture, and then asks Unity
    /// to drop every unused asset. Scenes held in Dict_asssets are skipped.
    /// </summary>
    public void UnLoadSceneResources(string Scene_name) {
        Scene_name = Scene_name.ToLower();

        List<Texture> To_del = new List<Texture>();

        if (!Dict_asssets.ContainsKey(Scene_name)) {
            // Scene names are compared case-insensitively here, unlike in the loaders.
            for (int i = L_different_num[L_different_scenes.IndexOf(Scene_name)]; i < L_scene.Count; i++) {
                if (String.Compare(L_scene[i], Scene_name, true) != 0) {
                    break;
                }

                if ((L_spr[i] != null) && (L_spr[i].sprite2D != null)) {
                    if (!To_del.Contains(L_spr[i].sprite2D.texture)) {
                        To_del.Add(L_spr[i].sprite2D.texture);
                    }
                    L_spr[i].sprite2D = null;
                }
            }
        }

        foreach (Texture T in To_del) {
            Resources.UnloadAsset(T);
        }
        To_del.Clear();

        Resources.UnloadUnusedAssets();
    }

    ///==============================

    public void ShowLoading()
    {
        // Activates Lock_1's parent and Lock_2; Lock_1 keeps whatever active state it has.
        if (!Lock_1.transform.parent.gameObject.activeSelf)
            Lock_1.transform.parent.gameObject.SetActive(true);
        if (!Lock_2.activeSelf)
            Lock_2.SetActive(true);
    }

    public void HideLoading() {
        if (Lock_1.activeSelf) {
            Lock_1.SetActive(false);
        }
    }

    public void HideSceneLoading() {
        if (Lock_2.activeSelf) {
            Lock_2.SetActive(false);
        }
    }

    /// <summary>
    /// Only waits 3 s and does nothing else.
    /// </summary>
    private IEnumerator ClearDebug() {
        yield return new WaitForSeconds(3);
    }

    float V_cur_value = 0;
    float V_cur_value_sub = 0;
    /// <summary>
    /// Main bar value. Setting 0 hides the bar without resetting the stored value. Any other value
    /// below the current one is ignored, so the bar only moves forward. Values above 1 are clamped.
    /// </summary>
    private float Set_fill_sv {
        get { return V_cur_value; }
        set {
            if (value == 0) {
                GeneralPrefs.SetObjActive(Lock_1.transform.Find("Progress").gameObject, false);
            }
            else if (value >= Set_fill_sv) {
                var val = value;
                if (val > 1) {
                    val = 1;
                }
                if (Lock_1 == null) {
                    return;
                }
                GeneralPrefs.SetObjActive(Lock_1.transform.Find("Progress").gameObject, true);
                Lock_1.transform.Find("Progress").Find("FG").GetComponent<UI2DSprite>().fillAmount = val;
                var label = val;
                // The label is capped at 99%; for example, 0.456 shows 45.
                if (label > 0.999f) {
                    label = 0.999f;
                }
                Lock_1.transform.Find("Progress").Find("Label").GetComponent<UILabel>().text = ScriptLocalization.Get("loading.loading") + ((int)(label * 100)) + ScriptLocalization.Get("%");

                V_cur_value = val;
            }
        }
    }
    /// <summary>
    /// Secondary bar FG2. Unlike the main bar, it may go backwards, and setting 0 both hides it and
    /// resets it.
    /// </summary>
    private float Set_fill_sv_sub {
        get { return V_cur_value_sub; }
        set {
            if (value == 0) {
                GeneralPrefs.SetObjActive(Lock_1.transform.Find("Progress").Find("FG2").gameObject, false);
                V_cur_value_sub = 0;
            }
            else {
                var val = value;
                if (val >= 1) {
                    val = 1;
                }
                if (Lock_1 == null) {
                    return;
                }
                GeneralPrefs.SetObjActive(Lock_1.transform.Find("Progress").Find("FG2").gameObject, true);
                Lock_1.transform.Find("Progress").Find("FG2").GetComponent<UI2DSprite>().fillAmount = val;
                V_cur_value_sub = val;
            }
        }
    }

    /// <summary>
    /// Target pair from SetLoadProgress: indicator_real is where the bar moves quickly,
    /// indicator_cap is where it creeps slowly, and indicator_last_update counts down to the next
    /// step.
    /// </summary>
    private float indicator_cap = 0;
    private float indicator_real = 0;
    private float indicator_last_update = 0;

    /// <summary>
    /// State for the FG2 sweep: a flag raised by each new progress target, a countdown, and the
    /// current step interval.
    /// </summary>
    private bool holywood_cap_changed;
    private float holywood_last_update;
    private float holywood_speed = 0.01f;

    /// <summary>
    /// Only sets the targets; the bar moves in ProcessLoadIndicator. The cap is never below real.
    /// Resetting the countdown to 0 cuts short any long wait already scheduled.
    /// </summary>
    private void SetLoadProgress(float real, float cap) {
        V_load_prog_from = cap;
        indicator_real = real;
        indicator_cap = cap > real ? cap : real;
        indicator_last_update = 0;

        holywood_cap_changed = true;
    }

    /// <summary>
    /// Animates the bar until it reaches exactly 1. Then it waits for every main scene to be
    /// counted, starts the main scene, and keeps retrying InitMainScene while the startup overlay
    /// stays visible.
    /// </summary>
    private IEnumerator ProcessLoadIndicator() {
        var new_val = 0f;
        while (Set_fill_sv != 1) {
            indicator_last_update -= Time.deltaTime;

            // No step happens while isHasInternet is false.
            if (indicator_last_update <= 0) {
                if (isHasInternet) {
                    // Toward the real target the bar moves 0.01 every 0.01 s, then pauses 0.25 s
                    // once it arrives.
                    if (indicator_real > Set_fill_sv) {
                        new_val = Set_fill_sv + 0.01f;
                        if (new_val > indicator_real) {
                            new_val = indicator_real;
                        }
                        Set_fill_sv = new_val;
                        if (Set_fill_sv < indicator_real) {
                            indicator_last_update = 0.01f;
                        }
                        else {
                            indicator_last_update += 0.25f;
                        }
                    }
                    else if (indicator_cap > Set_fill_sv) {
                        // Past the real target the bar creeps toward the cap, one 0.01 step at a
                        // time, with pauses that grow as the gap shrinks.
                        new_val = Set_fill_sv + 0.01f;
                        if (new_val > indicator_cap) {
                            new_val = indicator_cap;
                        }
                        Set_fill_sv = new_val;
                        float v_div = indicator_cap - Set_fill_sv;
                        Debug.Log("v_div = " + v_div);
                        // Example: cap 0.2 with the bar at 0.1 steps to 0.11, leaving a gap of
                        // 0.09, so the next step waits 8 s. A gap of 0.03 or less waits 32 s until
                        // a new SetLoadProgress resets the countdown.
                        if (v_div <= 0.03f) {
                            indicator_last_update += 32;
                        }
                        else if (v_div <= 0.06f) {
                            indicator_last_update += 16;
                        }
                        else if (v_div <= 0.1f) {
                            indicator_last_update += 8;
                        }
                        else if (v_div <= 0.13f) {
                            indicator_last_update += 4;
                        }
                        else if (v_div <= 0.17f) {
                            indicator_last_update += 2;
                        }
                        else {
                            indicator_last_update += 1;
                        }
                    }
                    else {
                        // The bar is already at the cap, so it checks again in 1 s.
                        indicator_last_update += 1;
                    }
                }
            }

            // Runs only while is_update_process is true. FG2 fills by 0.03 per step; when full it
            // resets to 0 and waits a random 0.5–1 s before the next sweep.
            if (is_update_process) {
                if (isHasInternet) {
                    holywood_last_update -= Time.deltaTime;
                    if (holywood_cap_changed || holywood_last_update <= 0) {
                        if (Set_fill_sv < 1) {
                            holywood_last_update += holywood_speed;

                            if (Set_fill_sv_sub < 1) {
                                var val_ = Set_fill_sv_sub + 0.03f;
                                if (val_ > 1) {
                                    val_ = 1;
                                }
                                Set_fill_sv_sub = val_;
                            }
                            else {
                                Set_fill_sv_sub = 0;
                                holywood_cap_changed = false;
                                holywood_speed = Random.Range(0.5f, 1f);
                                holywood_last_update = holywood_speed;
                            }
                        }
                    }

                    if (Set_fill_sv == 1) {
                        Set_fill_sv_sub = 1;
                    }
                }
            }
            yield return 0f;
        }

        // The bar can be full before every main scene has been counted, so this polls every 0.25
        // s.
        while (total_bundles_num > bundles_num) {
            yield return new WaitForSeconds(0.25f);
        }

        Log.WriteToScreen("Инициируем начало игры. Время: " + (Time.time - V_time_total_start));

        _TEMP_BundleSpriteLoaderTools.TicksToMileseconds(timeAnimationsForAllScenes, false, "All animations time ");
        _TEMP_BundleSpriteLoaderTools.TicksToMileseconds(timeBigSpritesForAllScenes, false, "All big sprites time ");
        _TEMP_BundleSpriteLoaderTools.TicksToMileseconds(timeOtherSpritesForAllScenes, false, "All other sprites time ");

        yield return new WaitForSeconds(0.15f);
        
        // The 0.15 s wait above lets the full bar render before the main scene starts.
        ActionManager.Instance.State.InitMainScene();

        // Every 8 s, while the overlay is still visible, it calls InitMainScene again, but only if
        // the no-internet panel is hidden and no requests are pending.
        while (Lock_1.gameObject.activeInHierarchy) {
            yield return new WaitForSeconds(4f);

            if (Lock_1.gameObject.activeInHierarchy &&
                !UILoading.inst.objSystemNoInternet.activeSelf &&
                ActionManager.List_requests.Count <= 0)
                ActionManager.Instance.State.InitMainScene();
            yield return new WaitForSeconds(4f);
        }
    }

    /// <summary>
    /// Sends a system-info form to the server's pre-install endpoint and waits for the reply.
    /// </summary>
    private IEnumerator TrackInstall() {
        string url = AppplicationData.server_api + "/api/auth/preInstall";

        WWWForm form = StringTools.FormAddSystemInfo();

        Log.WriteToScreen("### === Install tracked url = " + url);

        JSONWWW www = new JSONWWW(url, form);
        while (www.processing) {
            yield return 0;
        }
        string result = www.requestString;

        Log.WriteToScreen("### === Install tracked = " + url + " ___ " + result);

        www.Dispose();

        // Only a reply containing "response" stores InstallTracked; any other reply leaves the
        // flag unset, so Awake tries again next launch.
        if (result.LastIndexOf("response") >= 0) {
            PlayerPrefs.SetInt("InstallTracked", 1);
        }
    }
}

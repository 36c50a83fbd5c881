/*
 * Builds layered paper-doll avatars out of NGUI UI2DSprite parts and manages the memory behind
 * them. WearAvatar keeps one ManikenClass record per id and starts the WearAvatar_ coroutine. That
 * coroutine parses the avatar string into eight slot ids and a gender flag, then hands off to a
 * loader selected by V_load_type, which queues LoadedElement entries. Once the loader sets
 * Loadig_finished, WearAvatar_ applies the sprites and compares old and new texture lists, queuing
 * unused textures in L_textures_loaded. Update and ForceUnload then unload them while
 * loading_started is zero. A static preload queue and a small-avatar lookup read the same avatar
 * string format.
 */
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;
using GameCore.UI.Maniken;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TestUnloadTextures : MonoBehaviour {
	private static TestUnloadTextures instValue;
	/// <summary>
	/// Lazy accessor for the shared instance. Unity's overloaded == also treats a destroyed
	/// component as null, so a destroyed instance is fetched again from ActionManager's state.
	/// </summary>
	public static TestUnloadTextures inst {
		get{
			if (instValue == null) {
				instValue = ActionManager.Instance.State.TUT_Mnaiken;
			}
			return instValue;
		}
	}

    /// <summary>
    /// The player's own full and mini mannequins. SetPlayerAvatar and SetPlayerAvatar_BigWithMini
    /// move them under new parents and load into them with the fixed ids -1 and -2.
    /// </summary>
    public UIManikenMasterNGUI Maniken_player_full;
    public UIManikenMasterNGUI Maniken_player_mini;

    /// <summary>
    /// Per-id record of what a mannequin shows, what it is loading and which sprites and textures
    /// it holds. WearAvatar creates it, WearAvatar_ fills it, and AddTextureToDelete and
    /// TextureDelete read it to decide whether a texture is still in use.
    /// </summary>
    public class ManikenClass {
        /// <summary>
        /// Lookup key in Maniken_list. The player's full mannequin uses -1 and the mini uses -2;
        /// other callers pass their own ids.
        /// </summary>
        public int id = 0;

        /// <summary>
        /// avatar_new is the most recently requested string. avatar is the one being applied or
        /// already applied. When they are equal and no coroutine runs, is_updated is true.
        /// </summary>
        public string avatar_new;
        public string avatar;

        /// <summary>
        /// Either target may be null. With no full mannequin, the avatar goes on the mini alone and
        /// only slots 0 and 2 are kept.
        /// </summary>
        public UIManikenMasterNGUI maniken;
        public UIManikenMasterNGUI maniken_mini;

        /// <summary>
        /// Set by SetNull(true) when WearAvatar_ starts and cleared when it ends. Further
        /// WearAvatar_ coroutines for the same record wait while it is true, so loads into one
        /// record run one at a time.
        /// </summary>
        public bool is_Corutine_playing = false;

        /// <summary>
        /// m is the root matching the avatar's gender, which receives the sprites and is shown. t
        /// is the other root, which is hidden.
        /// </summary>
        public UIManikenNGUI m;
        public UIManikenNGUI t;
        /// <summary>
        /// Armor data for m's gender, keyed by slot id. Each entry is an array of part records
        /// giving sprite names, rect sizes and positions.
        /// </summary>
        public UIArmorData data;

        //проп обозвался неправильно, но пусть так и остается
        public bool is_man = true;

        /// <summary>
        /// What the mannequin currently shows. After each load these lists are compared with the
        /// new lists to find sprites to blank and textures to release.
        /// </summary>
        public List<Texture> List_using_textures = new List<Texture>();
        public List<UI2DSprite> List_using_spr2d = new List<UI2DSprite>();

        /// <summary>
        /// can_replace lets a caller hold a finished load before it is applied: WearAvatar_ waits
        /// while it is false. ready_to_replace is false while sprites load and true once they are
        /// ready to apply.
        /// </summary>
        public bool can_replace = true;
        public bool ready_to_replace = true;

        /// <summary>
        /// Built while the loaded elements are applied. They then replace the using lists, and
        /// SetNull empties them.
        /// </summary>
        public List<Texture> List_new_textures = new List<Texture>();
        public List<UI2DSprite> List_new_spr2d = new List<UI2DSprite>();

        /// <summary>
        /// Output of the loader coroutines, one entry per sprite part in the order found.
        /// WearAvatar_ applies them in that order, so a later entry for the same widget wins.
        /// </summary>
        public List<LoadedElement> Elements_list = new List<LoadedElement>();

        /// <summary>
        /// Slot ids taken from the first eight underscore-separated fields of the avatar string. A
        /// zero means the slot is empty and loads nothing.
        /// </summary>
        public int[] ids = new int[8];

        public bool Loadig_finished = true;
        /// <summary>
        /// Pending per-slot coroutines for V_load_type 5. It starts at 8, and the coroutine that
        /// brings it to 0 sets Loadig_finished.
        /// </summary>
        public int waiting = 0;

        public bool is_updated { get {
                if (!is_Corutine_playing && avatar == avatar_new) return true;
                return false;
            } }

        /// <summary>
        /// Marks whether a coroutine owns this record and drops all pending load output.
        /// WearAvatar_ calls it with true both before loading and after applying, so the record
        /// stays claimed until the coroutine's last step.
        /// </summary>
        public void SetNull(bool is_in_corutine) {
            is_Corutine_playing = is_in_corutine;
            //отменяем загрузку, если маникен ему более не нужен и сбрасываем данные, чтобы он не перезагрузлся сам
            Loadig_finished = true;
            List_new_spr2d.Clear();
            List_new_textures.Clear();
            Elements_list.Clear();
        }
    }

    /// <summary>
    /// One queued assignment: the target widget, the sprite to put on it (null hides the widget)
    /// and the part data that gives its size and position.
    /// </summary>
    public class LoadedElement {
        public UI2DSprite Spr2D;
        public Sprite Spr;
        public UIArmorData.ArmorPeaceData p_data;
    }

    /// <summary>
    /// Textures waiting to be unloaded. AddTextureToDelete fills it, and ForceUnload removes one
    /// entry per call.
    /// </summary>
    [NonSerialized]
    public List<Texture> L_textures_loaded = new List<Texture>();
    /// <summary>
    /// Sprite cache used only while StateMachine.RAM is above V_RAM_need. Keys are sprite_name, or
    /// sprite_name + "___" + sub-sprite name for sheets. Only the Resources loader adds to it; both
    /// loaders read it.
    /// </summary>
    Dictionary<string, Sprite> Dict_const_Sprites = new Dictionary<string, Sprite>();

    [NonSerialized]
    public int V_load_type = 0;

    //0 - yield return null; редко, только один раз на поход
    //1 - очень маленький кусочек, но каждый слот "yield return null" - слоев 14 - пока вроде норм
    //2 - достаточно большой кусочек, но каждый слот "yield return null"
    //3 - достаточно большой кусочек, но каждый слот "yield return null"

    const int V_RAM_need = 1750;

    /// <summary>
    /// True means queued textures are released all at once whenever the game state changes. False
    /// means Update releases one texture every frame.
    /// </summary>
    bool isUnloadBetweenScenes = true;

    string Str_loaded_bundle = string.Empty;

    /// <summary>
    /// Game state seen at the last unload pass; Update compares against it to detect a state
    /// change.
    /// </summary>
    StateMachine.GameState OldState;
    public bool LoadingsFinished { get { if (loading_started == 0) return true; return false; } }
    /// <summary>
    /// False while any load runs. Also false while textures wait to be unloaded, unless PlayerPrefs
    /// "UnloadBetweenScenes" is non-zero (the default 0 counts as waiting).
    /// </summary>
    public bool IsReady { get {
            if (L_textures_loaded.Count > 0 && PlayerPrefs.GetInt("UnloadBetweenScenes", 0) == 0) return false;
            if (loading_started != 0) return false;
            return true;
        } 
    }

    /// <summary>
    /// Number of WearAvatar_ coroutines that are past their early checks and not yet finished.
    /// Every exit path of WearAvatar_ decrements it once.
    /// </summary>
    int loading_started = 0;
    /// <summary>
    /// Unloads only when no load is running, so a texture is not released while a coroutine may
    /// still pick it up.
    /// </summary>
    void Update() {

        if (!LoadingsFinished) return;
        if (L_textures_loaded.Count == 0) return;

        if (isUnloadBetweenScenes) {
            //выгружаем только после переключения окна
            if (ActionManager.Instance.State.state != OldState) {
                OldState = ActionManager.Instance.State.state;
                // Guard counter. Because i++ > 100 tests the value before incrementing,
                // ForceUnload runs at most 101 times per state change before the loop stops with a
                // log.
                int i = 0;
                while (L_textures_loaded.Count>0)
                {
                    if (i++>100)
                    {
                        Log.WriteToScreen("Unload Texture WHILE exception");
                        break;
                    }
                    ForceUnload();
                }
            }
        }
        else{
            //выгружаем без оглядки на окно
            ForceUnload();
        }
    }
    /// <summary>
    /// Sets a widget to the small avatar for img and flips it horizontally when
    /// Player.CheckGenderMen(img) is true. For a null or one-character img it returns without
    /// touching the widget, because setting spr to null changes only the local parameter.
    /// </summary>
    public void GetSmallAvatar(UI2DSprite spr, string img) {
        if (img == null) {
            spr = null;
            return; 
        }
        else if (img.Length < 2) {
            spr = null;
            return; 
        }
        spr.sprite2D = GetSmallAvatar(img);
        spr.flip = Player.CheckGenderMen(img) ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;
    }
    /// <summary>
    /// Strips action prefixes from the last path segment, splits on '_' and uses field 9 for gender
    /// and field 0 for the picture. At least ten fields are required, or mass[9] throws
    /// IndexOutOfRangeException. If field 9 holds neither tag, it logs and falls back to the man
    /// set.
    /// </summary>
    Sprite GetSmallAvatar(string img) {
        if (img == null) return Spr_avatars_null;
        if(img.Length<2) return Spr_avatars_null;

        string[] mass = img.Split('/');
        string val = mass[mass.Length - 1];
        // Replacements run in this order, so longer prefixes go first. Each Replace removes every
        // occurrence, not just a leading one; for example, "wb_" is removed before "b_" could
        // leave a stray "w".
        val = val.Replace("protect_def_", string.Empty);
        val = val.Replace("block_def_", string.Empty);
        val = val.Replace("_def_", string.Empty);
        val = val.Replace("punch_at_", string.Empty);
        val = val.Replace("rage_at_", string.Empty);
        val = val.Replace("wb_", string.Empty);
        val = val.Replace("h_", string.Empty);
        val = val.Replace("b_", string.Empty);
        mass = val.Split('_');

        bool isMen = true;
        if (mass[9].Contains("avatar0"))
            isMen = true;
        else if (mass[9].Contains("avatar1"))
            isMen = false;
        else
            Log.Write("Wrong small avatar img link");

        if (isMen) {
            // Field 0 maps to an index in the 21-entry array. For example, "42" gives index 1 and
            // "154" gives index 14. "26", "170" and any unlisted value give index 0.
            switch (mass[0]) {
                case "0":
                    return Spr_avatars_man[0];
                case "42":
                    return Spr_avatars_man[1];
                case "130":
                    return Spr_avatars_man[2];
                case "1":
                    return Spr_avatars_man[3];
                case "82":
                    return Spr_avatars_man[4];
                case "90":
                    return Spr_avatars_man[5];
                case "50":
                    return Spr_avatars_man[6];
                case "138":
                    return Spr_avatars_man[7];
                case "9":
                    return Spr_avatars_man[8];
                case "58":
                    return Spr_avatars_man[9];
                case "17":
                    return Spr_avatars_man[10];
                case "98":
                    return Spr_avatars_man[11];
                case "146":
                    return Spr_avatars_man[12];
                case "154":
                    return Spr_avatars_man[14];
                case "114":
                    return Spr_avatars_man[15];
                case "106":
                    return Spr_avatars_man[18];
                case "34":
                    return Spr_avatars_man[13];
                case "26":
                    return Spr_avatars_man[0];
                case "162":
                    return Spr_avatars_man[17];
                case "122":
                    return Spr_avatars_man[20];
                case "74":
                    return Spr_avatars_man[16];
                case "66":
                    return Spr_avatars_man[19];
                case "170":
                    return Spr_avatars_man[0];
                default:
                    return Spr_avatars_man[0];
            }
        }
        else {
            // Same mapping as the man table except "170", which gives index 20 here instead of 0.
            switch (mass[0]) {
                case "0":
                    return Spr_avatars_woman[0];
                case "42":
                    return Spr_avatars_woman[1];
                case "130":
                    return Spr_avatars_woman[2];
                case "1":
                    return Spr_avatars_woman[3];
                case "82":
                    return Spr_avatars_woman[4];
                case "90":
                    return Spr_avatars_woman[5];
                case "50":
                    return Spr_avatars_woman[6];
                case "138":
                    return Spr_avatars_woman[7];
                case "9":
                    return Spr_avatars_woman[8];
                case "58":
                    return Spr_avatars_woman[9];
                case "17":
                    return Spr_avatars_woman[10];
                case "98":
                    return Spr_avatars_woman[11];
                case "146":
                    return Spr_avatars_woman[12];
                case "154":
                    return Spr_avatars_woman[14];
                case "114":
                    return Spr_avatars_woman[15];
                case "106":
                    return Spr_avatars_woman[18];
                case "34":
                    return Spr_avatars_woman[13];
                case "26":
                    return Spr_avatars_woman[0];
                case "162":
                    return Spr_avatars_woman[17];
                case "122":
                    return Spr_avatars_woman[20];
                case "74":
                    return Spr_avatars_woman[16];
                case "66":
                    return Spr_avatars_woman[19];
                case "170":
                    return Spr_avatars_woman[20];
                default:
                    return Spr_avatars_woman[0];
            }
        }
    }
    /// <summary>
    /// Both arrays need all 21 slots filled, because the lookup uses indices 0 to 20.
    /// </summary>
    public Sprite[] Spr_avatars_man = new Sprite[21];
    public Sprite[] Spr_avatars_woman = new Sprite[21];

    /// <summary>
    /// Returned for a null or one-character avatar string.
    /// </summary>
    public Sprite Spr_avatars_null;

    public Sprite GetDefaultAvatar() {
        return Spr_avatars_man[0];
    }

    /// <summary>
    /// Unloads at most one texture per call. It removes the first non-null entry and breaks out
    /// right away, because continuing a foreach after List.Remove throws InvalidOperationException.
    /// If the list holds only nulls or nothing, it is cleared, which is what ends Update's drain
    /// loop.
    /// </summary>
    public void ForceUnload() {
        bool was_force = false;
        foreach (var item in L_textures_loaded) {
            if (item == null) continue;

            L_textures_loaded.Remove(item);
            // The entry leaves the queue even when TextureDelete decides to keep the texture, for
            // example when memory is high or another record now uses it.
            TextureDelete(item);
            was_force = true;
            // Raises the state machine's is_need_unloadassets flag after each texture is released.
            ActionManager.Instance.State.is_need_unloadassets = true;
            break;
        }
        if (was_force == false)
            L_textures_loaded.Clear();
    }

    public bool ABundle_ready { get { return ABundle != null; } }
    /// <summary>
    /// Source for V_load_type 4 and 5, which call LoadAssetAsync on it. ABundle_ready reports
    /// whether it is set.
    /// </summary>
    AssetBundle ABundle = null;

    /// <summary>
    /// Calls SetActive only when the state actually changes.
    /// </summary>
    public void SetPlayerAvatar_BigActive(bool is_active) {
        if (Maniken_player_full.gameObject.activeSelf != is_active) {
            Maniken_player_full.gameObject.SetActive(is_active);
        }
    }

    /// <summary>
    /// Moves the full player mannequin under Parent_full, scales it, centres it and loads the
    /// avatar on both the full and mini mannequins under id -1. The mini then copies slots 0 and 2
    /// from the full one. Returns null and does nothing when Parent_full is null.
    /// </summary>
    public ManikenClass SetPlayerAvatar_BigWithMini(Transform Parent_full, float scale_full, string avatar_str) {

        ManikenClass mc = null;
        if (Parent_full != null) {
            SetPlayerAvatar_BigActive(true);
            if (Parent_full != Maniken_player_full.transform.parent) {
                Maniken_player_full.transform.parent = Parent_full;
            }
            Maniken_player_full.transform.localScale = Vector3.one * scale_full;
            Maniken_player_full.transform.localPosition = Vector3.zero;
            mc = WearAvatar(Maniken_player_full, Maniken_player_mini, avatar_str, -1);
        }
        return mc;
    }
    /// <summary>
    /// return ссылку на созданный класс. автомтически загрузит аватар, если он в данный момент его не имеет
    /// </summary>

    public ManikenClass SetPlayerAvatar(Transform Parent_full, float scale_full, Transform Parent_mini, float scale_mini, string avatar_str) {

        // Loads the full mannequin under id -1 with no mini, then the mini separately under id -2.
        // With both parents given, the mini's record is returned. Because id -1 is also used by
        // SetPlayerAvatar_BigWithMini with a mini attached, switching between the two methods
        // counts as a target change and reloads.
        ManikenClass mc = null;
        if (Parent_full != null) {
            SetPlayerAvatar_BigActive(true);
            if (Parent_full != Maniken_player_full.transform.parent) {
                Maniken_player_full.transform.parent = Parent_full;
            }
            Maniken_player_full.transform.localScale = Vector3.one * scale_full;
            Maniken_player_full.transform.localPosition = Vector3.zero;
            mc = WearAvatar(Maniken_player_full, null, avatar_str, -1);
        }

        if (Parent_mini != null) {
            if (Parent_mini != Maniken_player_mini.transform.parent) {
                // The mini is turned off during the reparent and turned back on only if it was
                // active before, so its active state is kept.
                bool act = Maniken_player_mini.gameObject.activeSelf;
                Maniken_player_mini.gameObject.SetActive(false);
                Maniken_player_mini.transform.parent = Parent_mini;
                if (act) Maniken_player_mini.gameObject.SetActive(true);
            }
            Maniken_player_mini.transform.localScale = Vector3.one * scale_mini;
            Maniken_player_mini.transform.localPosition = Vector3.zero;
            mc = WearAvatar(null, Maniken_player_mini, avatar_str, -2);
        }
        return mc;
    }

    /// <summary>
    /// Clones the player's mini mannequin under Obj_parent with NGUITools.AddChild and activates
    /// the clone. Returns null when is_mini is false.
    /// </summary>
    public GameObject CopyPlayerAvatar(bool is_mini, GameObject Obj_parent) {
        if(is_mini) {
            GameObject x = NGUITools.AddChild(Obj_parent, Maniken_player_mini.gameObject);
            x.SetActive(true);
            return x;
        }
        return null;
    }

    /// <summary>
    /// Every live record, with at most one per id because a new record is added only when no id
    /// matches. Texture release checks this list to see whether a texture is still in use.
    /// </summary>
    List<ManikenClass> Maniken_list = new List<ManikenClass>();

    /// <summary>
    /// return ссылку на созданный класс. автомтически загрузит аватар, если он в данный момент его не имеет
    /// </summary>
    public ManikenClass WearAvatar(UIManikenMasterNGUI ManikenMaster_full, UIManikenMasterNGUI ManikenMaster_mini, string avatar_str, int id) {
        // Defaults set_can_replace to true, so the loaded avatar is applied as soon as it is
        // ready.
        return WearAvatar(ManikenMaster_full, ManikenMaster_mini, avatar_str, id, true);
    }
    /// <summary>
    /// Reuses the record for id, or creates and stores a new one. If the targets match and avatar
    /// already equals avatar_str, it returns without loading. Otherwise it records the new targets
    /// and request and starts WearAvatar_. When both targets are null, it logs and returns null; by
    /// then the record has already been stored and updated.
    /// </summary>
    public ManikenClass WearAvatar(UIManikenMasterNGUI ManikenMaster_full, UIManikenMasterNGUI ManikenMaster_mini, string avatar_str, int id, bool set_can_replace) {

        ManikenClass found_maniken = null;
        foreach (var man_class in Maniken_list) {
            if (man_class.id == id) {
                found_maniken = Maniken_list[Maniken_list.IndexOf(man_class)];
                if (found_maniken.maniken == ManikenMaster_full && found_maniken.maniken_mini == ManikenMaster_mini && found_maniken.avatar == avatar_str) {
                    return man_class;
                }
                // Ids are unique in the list, so the search stops at the first match.
                break;
            }
        }
        if (found_maniken == null) {
            found_maniken = new ManikenClass();
            Maniken_list.Add(found_maniken);
            found_maniken.id = id;
        }

        // Passing false makes WearAvatar_ finish loading and then wait until a caller sets
        // can_replace to true before the sprites change.
        found_maniken.can_replace = set_can_replace;
        found_maniken.maniken = ManikenMaster_full;
        found_maniken.maniken_mini = ManikenMaster_mini;
        found_maniken.avatar_new = avatar_str;

        if (found_maniken.maniken == null && found_maniken.maniken_mini == null) {
            Log.WriteToScreen("ОШИБКА: не был передан маникен для загрузки");
            return null;
        }
        // One coroutine per call. For example, with calls for A, B and C in quick succession, the
        // first loads A and the other two wait. The next one to resume sees avatar_new as C and
        // loads it. The last one then finds avatar equal to avatar_new and exits.
        StartCoroutine(WearAvatar_(found_maniken));
        return found_maniken;
    }

    /// <summary>
    /// Hides every sprite the record shows and queues its textures for release unless another
    /// record uses them. It then drops the record and clears its targets. A missing id is ignored.
    /// The textures are freed later by Update.
    /// </summary>
    public void UnLoadManiken(int id) {

        ManikenClass found_maniken = null;
        foreach (var man_class in Maniken_list) {
            if (man_class.id == id) {
                found_maniken = man_class;
                break;
            }
        }
        if (found_maniken == null) return;

        foreach (UI2DSprite ims in found_maniken.List_using_spr2d) {
            if (ims.gameObject.activeSelf) {
                ims.gameObject.SetActive(false);
            }
        }
        foreach (var txtr in found_maniken.List_using_textures) {
            AddTextureToDelete(txtr, found_maniken);
        }

        found_maniken.List_using_spr2d.Clear();
        found_maniken.List_using_textures.Clear();

        Maniken_list.Remove(found_maniken);

        found_maniken.maniken = null;
        found_maniken.maniken_mini = null;
    }

    /// <summary>
    /// Starts PreloadBundle_, which only sets manikenPreloaded.
    /// </summary>
    public void PreloadBundle() {
        StartCoroutine(PreloadBundle_());
    }

    /// <summary>
    /// Base folder for the mannequin bundle. iOS players use the iOS path and version, and every
    /// other platform uses the Android ones.
    /// </summary>
    public static string GetManikenBundleURL() {
        if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer) {
            return AppplicationData.server_bundles + "/iOS/Maniken/" + ActionManager.Instance.versManikenIos.ToString();
        }
        else {
            return AppplicationData.server_bundles + "/Android/Maniken/" + ActionManager.Instance.versManikenAndroid.ToString();
        }
    }
    public static string GetManikenBundleURL_file() {
		return GetManikenBundleURL() + "/armors_0.unity";
    }
	public static string GetManikenBundleURL_version(){
		return GetManikenBundleURL() + "/version.txt";
	}
	/// <summary>
	/// Combines the platform's mannequin version with the number read from the version text. For
	/// example, version 3 with "17" gives 3017. Text that does not parse counts as 0.
	/// </summary>
	public static int GetManikenBundleVersion(string vers){
		int _vers = 0;
		int.TryParse(vers, out _vers);
		if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer) {
			return ActionManager.Instance.versManikenIos * 1000 + _vers;
		} else {
			return ActionManager.Instance.versManikenAndroid * 1000 + _vers;
		}
	}

    IEnumerator PreloadBundle_() {
        manikenPreloaded = true;

        yield break;
    }

    /// <summary>
    /// Runs one avatar change for a record: wait for ownership, parse, start the loader, wait,
    /// apply, release unused assets and then release the record. Each early exit after
    /// loading_started++ decrements it and clears is_Corutine_playing so later requests are not
    /// blocked.
    /// </summary>
    IEnumerator WearAvatar_(ManikenClass new_maniken) {

        // Another coroutine owns the record; poll every 0.05 s until it finishes.
        while (new_maniken.is_Corutine_playing == true) {
            yield return new WaitForSeconds(0.05f);
        }
        // A coroutine that finished earlier already applied the newest request, so there is
        // nothing left to do.
        if (new_maniken.avatar == new_maniken.avatar_new) yield break;

        // From here until the end, Update will not unload textures and IsReady is false.
        loading_started++;

        // Claims the record and discards any leftover load output before new elements are queued.
        new_maniken.SetNull(true);

        new_maniken.ready_to_replace = false;
        float real_time = Time.realtimeSinceStartup;

        // Recorded before loading, so a WearAvatar call with the same string and targets during
        // the load returns the record without starting another load.
        new_maniken.avatar = new_maniken.avatar_new;
        // A null avatar skips parsing and applying, so the current sprites stay, and the coroutine
        // goes straight to finishing.
        if (new_maniken.avatar != null) {

            // Same normalisation as the small-avatar lookup. For example,
            // "x/0_12_0_0_0_0_0_0_5_avatar0" gives ten fields: eight slot ids, a ninth field this
            // method does not use, and "avatar0".
            string[] parts = new_maniken.avatar.Split('/');
            string value = parts[parts.Length - 1];
            value = value.Replace("protect_def_", string.Empty);
            value = value.Replace("block_def_", string.Empty);
            value = value.Replace("_def_", string.Empty);
            value = value.Replace("punch_at_", string.Empty);
            value = value.Replace("rage_at_", string.Empty);
            value = value.Replace("wb_", string.Empty);
            value = value.Replace("h_", string.Empty);
            value = value.Replace("b_", string.Empty);
            parts = value.Split('_');

            // Any other field count is rejected with an on-screen log before any sprite changes.
            if (parts.Length != 10) {
                Log.WriteToScreen("unsupported maniken string type (" + new_maniken.avatar + "), lenght = " + parts.Length);
                loading_started--;
                new_maniken.is_Corutine_playing = false;
                yield break;
            }

            // Hair is shown only when slot field 0 is "0"; the flag is applied at the end.
            bool isShowHair = parts[0] == "0" ? true : false;
            UIManikenMasterNGUI manik_ngui = null;

            // A fresh array replaces the old one. Convert.ToInt32 throws on a non-numeric slot
            // field.
            new_maniken.ids = new int[8];
            for (int i = 0; i < 8; ++i) {
                new_maniken.ids[i] = Convert.ToInt32(parts[i]);
            }

            bool full_maniken = true;
            // Mini-only load: slots 1 and 3 to 7 become 0, so only slots 0 and 2 load.
            if (new_maniken.maniken == null) {
                for (int i = 0; i < 8; ++i) {
                    if (i == 1 || i > 2) {
                        new_maniken.ids[i] = 0;
                    }
                }
                manik_ngui = new_maniken.maniken_mini;
                full_maniken = false;
            }
            else {
                manik_ngui = new_maniken.maniken;
            }

            // Stops without changes when the target or either gender root is missing.
            if (manik_ngui == null || manik_ngui.maniken_man == null || manik_ngui.maniken_woman == null) {
                loading_started--;
                new_maniken.is_Corutine_playing = false;
                yield break;
            }

            string Gender = "man";
            bool is_gender_m = true;
            // The seventh character of field 9 selects the gender: in "avatar0" it is '0' (man),
            // and '1' means woman. Field 9 must be at least seven characters long. Any other
            // character logs and uses the man roots, and Gender stays "man".
            if (parts[9][6] == '0') {
                new_maniken.m = manik_ngui.maniken_man;
                new_maniken.t = manik_ngui.maniken_woman;
            }
            else if (parts[9][6] == '1') {
                new_maniken.m = manik_ngui.maniken_woman;
                new_maniken.t = manik_ngui.maniken_man;
                Gender = "woman";
                is_gender_m = false;
            }
            else { Debug.Log("ERROR MANIKEN FORMAT " + parts[9][6]); new_maniken.m = manik_ngui.maniken_man; new_maniken.t = manik_ngui.maniken_woman; }
            new_maniken.is_man = is_gender_m;

            // The armor data is created on the gender root the first time and initialised again
            // for the gender on every load.
            if (new_maniken.m.data == null) {
                new_maniken.m.data = new UIArmorData();
            }
            new_maniken.m.data.Init(Gender);
            new_maniken.data = new_maniken.m.data;
            real_time = Time.realtimeSinceStartup;

            // Cleared before the loader starts. The loader sets it back to true, and the wait
            // below depends on that.
            new_maniken.Loadig_finished = false;
            Load_sync_1(new_maniken);

            while (new_maniken.Loadig_finished == false) {
                yield return new WaitForSeconds(0.01f);
            }

            // Loading is done; from here only can_replace can hold the apply step back.
            new_maniken.ready_to_replace = true;
            float total_time = Time.realtimeSinceStartup - real_time;

            while (new_maniken.can_replace == false) {
                yield return new WaitForSeconds(0.01f);
            }

            // Only the gender-matching root stays visible.
            if (!new_maniken.m.gameObject.activeSelf) {
                new_maniken.m.gameObject.SetActive(true);
            }
            if (new_maniken.t.gameObject.activeSelf) {
                new_maniken.t.gameObject.SetActive(false);
            }

            //загружаем спрайты
            foreach (var e in new_maniken.Elements_list) {
                // Applies each queued element in order and collects the textures and widgets now
                // in use, without duplicates. A null sprite hides its widget and adds no texture.
                ReplaceSprite(e.Spr2D, e.Spr, e.p_data);
                if (e.Spr2D.sprite2D != null && !new_maniken.List_new_textures.Contains(e.Spr2D.sprite2D.texture)) {
                    new_maniken.List_new_textures.Add(e.Spr2D.sprite2D.texture);
                }
                if (!new_maniken.List_new_spr2d.Contains(e.Spr2D)) {
                    new_maniken.List_new_spr2d.Add(e.Spr2D);
                }
            }

            //специально чтобы было видно бицепсы
            if (new_maniken.maniken != null && parts[1] != "0" && parts[2] == "0") {
                // Runs only on a full mannequin whose slot 1 is non-zero and slot 2 is zero. The
                // offset is added to the shoulder armor's current local position (right side +0.03
                // x and +0.13 y, left side -0.03 x and +0.13 y) rather than set to a fixed value.
                if (!is_gender_m) {
                    new_maniken.maniken.maniken_woman.sholderR_armor.transform.localPosition += Vector3.right * 0.03f + Vector3.up * 0.13f;
                    new_maniken.maniken.maniken_woman.sholderL_armor.transform.localPosition += Vector3.right * -0.03f + Vector3.up * 0.13f;
                }
                else {
                    new_maniken.maniken.maniken_man.sholderR_armor.transform.localPosition += Vector3.right * 0.03f + Vector3.up * 0.13f;
                    new_maniken.maniken.maniken_man.sholderL_armor.transform.localPosition += Vector3.right * -0.03f + Vector3.up * 0.13f;
                }
            }

            //загружаем в мелкий преобразователь
            if (full_maniken && new_maniken.maniken_mini != null) {

                // The full mannequin has a mini attached, so slots 0 and 2 are copied onto the
                // mini's gender-matching root and the other root is hidden.
                UIManikenNGUI m = new_maniken.maniken_mini.maniken_man;
                UIManikenNGUI t = new_maniken.maniken_mini.maniken_woman;
                if (!is_gender_m) {
                    m = new_maniken.maniken_mini.maniken_woman;
                    t = new_maniken.maniken_mini.maniken_man;
                }

                if (!m.gameObject.activeSelf) m.gameObject.SetActive(true);
                if (t.gameObject.activeSelf) t.gameObject.SetActive(false);

                // Slot id 0 gets an empty part array in data, so the loop below does nothing. A
                // non-zero id missing from data is skipped.
                int id1 = new_maniken.ids[0];
                if (id1 == 0 || new_maniken.data.data.ContainsKey(id1)) {
                    if (id1 == 0) {
                        new_maniken.data.data[id1] = new UIArmorData.ArmorPeaceData[0];
                    }
                    else {
                        m.UpdateDepth(id1);
                    }
                    foreach (var p in new_maniken.data.data[id1]) {

                        UI2DSprite spr = m.FindSpriteByPartId(p.part_id);
                        if (spr != null) {

                            ReplaceSprite(spr);

                            // The mini takes the sprite the full mannequin already shows for the
                            // same part, so nothing is loaded twice.
                            spr.sprite2D = new_maniken.m.FindSpriteByPartId(p.part_id).sprite2D;

                            // A rect width or height of 0 in the part data means the sprite's own
                            // size is used.
                            spr.SetRect(0, 0,
                                p.rect_width == 0 ? spr.sprite2D.rect.width : p.rect_width,
                                p.rect_height == 0 ? spr.sprite2D.rect.height : p.rect_height);
                            spr.transform.localPosition = p.pos;

                            if (!spr.gameObject.activeSelf) spr.gameObject.SetActive(true);

                            if (!new_maniken.List_new_textures.Contains(spr.sprite2D.texture)) {
                                new_maniken.List_new_textures.Add(spr.sprite2D.texture);
                            }
                            if (!new_maniken.List_new_spr2d.Contains(spr)) {
                                new_maniken.List_new_spr2d.Add(spr);
                            }
                        }
                    }
                }
                // Same copy as above for slot 2.
                id1 = new_maniken.ids[2];
                if (id1 == 0 || new_maniken.data.data.ContainsKey(id1)) {
                    if (id1 == 0) {
                        new_maniken.data.data[id1] = new UIArmorData.ArmorPeaceData[0];
                    }
                    else {
                        m.UpdateDepth(id1);
                    }
                    foreach (var p in new_maniken.data.data[id1]) {

                        UI2DSprite spr = m.FindSpriteByPartId(p.part_id);
                        if (spr != null) {

                            ReplaceSprite(spr);

                            spr.sprite2D = new_maniken.m.FindSpriteByPartId(p.part_id).sprite2D;

                            spr.SetRect(0, 0,
                                p.rect_width == 0 ? spr.sprite2D.rect.width : p.rect_width,
                                p.rect_height == 0 ? spr.sprite2D.rect.height : p.rect_height);
                            spr.transform.localPosition = p.pos;

                            if (!spr.gameObject.activeSelf) spr.gameObject.SetActive(true);

                            if (!new_maniken.List_new_textures.Contains(spr.sprite2D.texture)) {
                                new_maniken.List_new_textures.Add(spr.sprite2D.texture);
                            }
                            if (!new_maniken.List_new_spr2d.Contains(spr)) {
                                new_maniken.List_new_spr2d.Add(spr);
                            }
                        }
                    }
                }
            }


            //Чистим спрайты
            foreach (var spr in new_maniken.List_using_spr2d) {
                //если спрайт, который мы убираем отсутсвует в списке нового - его надо очистить!
                if (!new_maniken.List_new_spr2d.Contains(spr)) {
                    // A widget that was in use before but has no sprite in the new set is hidden
                    // and cleared.
                    ReplaceSprite(spr);
                }
            }
            //чистим текстуры
            foreach (var txtr in new_maniken.List_using_textures) {
                if (!new_maniken.List_new_textures.Contains(txtr)) {//если спрайт, который мы убираем отсутсвует в списке нового - его надо очистить!
                    // A texture that is no longer used is queued, but AddTextureToDelete leaves
                    // out any texture another record still uses.
                    AddTextureToDelete(txtr, new_maniken);
                }
            }
            // The new sets become the using sets, with null entries dropped.
            new_maniken.List_using_spr2d.Clear();
            new_maniken.List_using_textures.Clear();
            foreach (var spr in new_maniken.List_new_spr2d) {//добавляем новые использованные спрайт2d
                if (spr != null) {
                    new_maniken.List_using_spr2d.Add(spr);
                }
            }
            foreach (var txtr in new_maniken.List_new_textures) {//добавляем новые использованные текстуры
                if (txtr != null)
                    new_maniken.List_using_textures.Add(txtr);
            }
            // Clears the new lists and queued elements, which are already applied, while keeping
            // the record claimed until the last step.
            new_maniken.SetNull(true);

            //скрываем волосы каждый раз после создания, если это не буба
            GeneralPrefs.SetObjActive(new_maniken.m.body_baldhead.gameObject, isShowHair);
            // The bald-head and hair objects both follow the slot-0 check made during parsing.
            GeneralPrefs.SetObjActive(new_maniken.m.body_hair.gameObject, isShowHair);
        }

        // Balances the increment at the start. Update can unload again once every coroutine has
        // reached this point.
        loading_started--;
        // The player's mannequins (ids -1 and -2) are switched on after each load, including a
        // load with a null avatar.
        if (new_maniken.id == -1 || new_maniken.id == -2) {
            if (new_maniken.maniken != null && !new_maniken.maniken.gameObject.activeSelf) new_maniken.maniken.gameObject.SetActive(true);
            if (new_maniken.maniken_mini != null && !new_maniken.maniken_mini.gameObject.activeSelf) new_maniken.maniken_mini.gameObject.SetActive(true);
        }

        // Releases the record so a waiting WearAvatar_ for it can proceed.
        new_maniken.is_Corutine_playing = false;
        yield break;
    }

    /// <summary>
    /// Static preload state shared by all instances. The list holds raw sprite_name values still to
    /// load. The dictionary maps converted Resources paths to loaded sprites.
    /// </summary>
    static List<string> listOfPreloadTextures = new List<string>();
    static Dictionary<string, Sprite> dictOfPreloadTextures = new Dictionary<string, Sprite>();
    static bool isPreloadingInProcess = false;
    /// <summary>
    /// Extra delay for the preload coroutine. It waits this many seconds once and then resets the
    /// value to 0.
    /// </summary>
    public static float additionalWaitingPreload = 0f;

    /// <summary>
    /// Slot -1 means all eight slots are loaded in one coroutine.
    /// </summary>
    void Load_sync_1(ManikenClass m) {
        Load_sync_1(-1, m);
    }

    void Load_sync_1(int id, ManikenClass m) {
        // Types 0 to 3 load from Resources through the old coroutine. Type 4 runs one coroutine
        // over all eight slots (slot -1). Type 5 runs eight coroutines, one per slot, and the
        // mannequin's waiting count of 8 lets the last one to finish mark the load done.
        if (V_load_type < 4) {
            // Types 0 to 3 use the Resources loader, which reads V_load_type itself to decide
            // where to yield.
            StartCoroutine(Load_sync_1_cor_old(m));
        } else if (V_load_type == 4) {
            StartCoroutine(Load_async_1_cor(id, m));
        }else if (V_load_type == 5) {
            m.waiting = 8;
            StartCoroutine(Load_async_1_cor(0, m));
            StartCoroutine(Load_async_1_cor(1, m));
            StartCoroutine(Load_async_1_cor(2, m));
            StartCoroutine(Load_async_1_cor(3, m));
            StartCoroutine(Load_async_1_cor(4, m));
            StartCoroutine(Load_async_1_cor(5, m));
            StartCoroutine(Load_async_1_cor(6, m));
            StartCoroutine(Load_async_1_cor(7, m));
        }
    }

    /// <summary>
    /// Queues sprites for every non-empty slot from Resources. It reuses Dict_const_Sprites when
    /// memory is high and yields according to V_load_type. It queues elements and does not change
    /// widgets. It sets Loadig_finished when all slots are done.
    /// </summary>
    IEnumerator Load_sync_1_cor_old(ManikenClass m) {

        // Sheets loaded during this call, keyed by sprite_name + "___" + sub-sprite name. The
        // cache lasts only for this call.
        Dictionary<string, Sprite> Dict_SprSubs = new Dictionary<string, Sprite>();

        float real_time_peace = Time.realtimeSinceStartup;

        // Part depths are set for the whole id set before any slot loads.
        m.m.UpdateDepth(m.ids);
        for (int i = 0; i < 8; ++i) {//8
            int id = m.ids[i];

            if (id != 0 && m.data.data.ContainsKey(id) == false) continue;//если нет в файле - пропускаем, чтобы был естественный вид

            if (V_load_type == 1) yield return null;


            bool is_need_to_load_this_item = false;
            if (id != 0) {
                bool is_need_to_load = true;
                // With high memory, the cache is tried first. Parts found in it are queued. At the
                // first miss the whole slot is loaded from Resources, so parts queued before the
                // miss are queued again and the later entry applies last. With low memory the slot
                // always loads, and is_need_to_load_this_item stays false.
                if (StateMachine.RAM > V_RAM_need) {
                    is_need_to_load = false;
                    foreach (UIArmorData.ArmorPeaceData p in m.data.data[id]) {
                        UI2DSprite sr = m.m.FindSpriteByPartId(p.part_id);
                        if (sr != null) {
                            if (p.sprite_subname == null) {
                                if (Dict_const_Sprites.ContainsKey(p.sprite_name)) {
                                    AddSpriteKey(sr, Dict_const_Sprites[p.sprite_name], p, m);
                                }
                                else {
                                    is_need_to_load = true;
                                }
                            }
                            else {//из maltiple sprite берем extra текстуру - для новых head
                                if (Dict_const_Sprites.ContainsKey(p.sprite_name + "___" + p.sprite_subname)) {
                                    AddSpriteKey(sr, Dict_const_Sprites[p.sprite_name + "___" + p.sprite_subname], p, m);
                                }
                                else {
                                    is_need_to_load = true;
                                }
                            }
                        }
                        if (is_need_to_load) {
                            is_need_to_load_this_item = true;
                            break;
                        }
                    }
                }
                if (is_need_to_load) {
                    foreach (UIArmorData.ArmorPeaceData p in m.data.data[id]) {
                        UI2DSprite sr = m.m.FindSpriteByPartId(p.part_id);
                        if (sr != null) {
                            // Converts an asset path to a Resources path and drops the extension.
                            // For example, "assets/textures/a/b.png" becomes "Boundless/a/b". The
                            // name must contain a '.' because Substring uses LastIndexOf.
                            string youAssetName = p.sprite_name.Replace("assets/textures/", "Boundless/");
                            youAssetName = youAssetName.Substring(0, youAssetName.LastIndexOf("."));
                            if (p.sprite_subname == null) {
                                // Passing sprite_name lets AddSpriteKey add the loaded sprite to
                                // the persistent cache when memory is high.
                                AddSpriteKey(sr, Resources.Load<Sprite>(youAssetName), p, m, p.sprite_name);
                            }
                            else {
                                if (Dict_SprSubs.ContainsKey(p.sprite_name + "___" + p.sprite_subname)) {
                                    AddSpriteKey(sr, Dict_SprSubs[p.sprite_name + "___" + p.sprite_subname], p, m, p.sprite_name + "___" + p.sprite_subname);
                                }
                                else {
                                    // Loads every sprite of the sheet once and stores each one
                                    // under its sub-name, so later parts from the same sheet in
                                    // this call skip the load.
                                    var assets = Resources.LoadAll<Sprite>(youAssetName);
                                    if (assets != null)
                                        foreach (Sprite one in assets) {
                                            Dict_SprSubs.Add(p.sprite_name + "___" + one.name, one);
                                        }
                                    if (Dict_SprSubs.ContainsKey(p.sprite_name + "___" + p.sprite_subname)) {
                                        AddSpriteKey(sr, Dict_SprSubs[p.sprite_name + "___" + p.sprite_subname], p, m, p.sprite_name + "___" + p.sprite_subname);
                                    }
                                    else {
                                        // A sub-sprite missing from the sheet is queued as null,
                                        // which hides the widget when the element is applied.
                                        AddSpriteKey(sr, null, p, m);
                                    }
                                }
                            }
                        }

                        // Type 2 yields whenever more than 15 ms have passed since the last yield.
                        if (V_load_type == 2 && Time.realtimeSinceStartup - real_time_peace > 0.015f) {
                            real_time_peace = Time.realtimeSinceStartup;
                            yield return null;
                        }
                    }
                }
            }

            // Reached only after a cache miss in the high-memory branch, so low-memory loads never
            // yield here.
            if (is_need_to_load_this_item) {

                if (V_load_type == 0) yield return null;

                if (V_load_type == 1) yield return null;

                if (V_load_type == 3 && Time.realtimeSinceStartup - real_time_peace > 0.015f) {
                    real_time_peace = Time.realtimeSinceStartup;
                    yield return null;
                }
            }
        }

        m.Loadig_finished = true;
        yield break;
    }
    /// <summary>
    /// Async version that reads from ABundle. id_const -1 loops over all slots. A value from 0 to 7
    /// pins i to that slot, handles it once, decrements waiting and breaks. Only the
    /// Dict_const_Sprites lookup is shared; this loader never adds to that cache.
    /// </summary>
    IEnumerator Load_async_1_cor(int id_const, ManikenClass m) {

        Dictionary<string, Sprite> Dict_SprSubs = new Dictionary<string, Sprite>();

        float real_time_peace = Time.realtimeSinceStartup;

        // In type 5 each of the eight coroutines calls UpdateDepth with the full id set.
        m.m.UpdateDepth(m.ids);
        for (int i = 0; i < 8; ++i) {//8

            if (id_const >= 0) {
                i = id_const;
            }
            
            int id = m.ids[i];

            if (id != 0 && m.data.data.ContainsKey(id) == false) {
                // A per-slot coroutine whose id has no data still decrements waiting, so the
                // counter reaches zero and the mannequin is not left waiting.
                if (id_const >= 0) { m.waiting--; if (m.waiting == 0) m.Loadig_finished = true; break; }
                continue;//если нет в файле - пропускаем, чтобы был естественный вид
            }

            bool is_need_to_load_this_item = false;
            if (id != 0) {
                bool is_need_to_load = true;
                if (StateMachine.RAM > V_RAM_need) {
                    is_need_to_load = false;
                    foreach (UIArmorData.ArmorPeaceData p in m.data.data[id]) {
                        UI2DSprite sr = m.m.FindSpriteByPartId(p.part_id);
                        if (sr != null) {
                            if (p.sprite_subname == null) {
                                if (Dict_const_Sprites.ContainsKey(p.sprite_name)) {
                                    AddSpriteKey(sr, Dict_const_Sprites[p.sprite_name], p, m);
                                }
                                else {
                                    is_need_to_load = true;
                                }
                            }
                            else {//из maltiple sprite берем extra текстуру - для новых head
                                if (Dict_const_Sprites.ContainsKey(p.sprite_name + "___" + p.sprite_subname)) {
                                    AddSpriteKey(sr, Dict_const_Sprites[p.sprite_name + "___" + p.sprite_subname], p, m);
                                }
                                else {
                                    is_need_to_load = true;
                                }
                            }
                        }
                        if (is_need_to_load) {
                            is_need_to_load_this_item = true;
                            break;
                        }
                    }
                }
                if (is_need_to_load) {
                    foreach (UIArmorData.ArmorPeaceData p in m.data.data[id]) {
                        UI2DSprite sr = m.m.FindSpriteByPartId(p.part_id);
                        if (sr != null) {
                            if (p.sprite_subname == null) {
                                // Polls the async request every 2 ms and then takes the second
                                // entry of allAssets as the sprite.
                                AssetBundleRequest ABR = ABundle.LoadAssetAsync(p.sprite_name);
                                if (!ABR.isDone) {
                                    while (!ABR.isDone) {
                                        yield return new WaitForSeconds(0.002f);
                                    }
                                }
                                AddSpriteKey(sr, (Sprite)ABR.allAssets[1], p, m);
                            }
                            else {
                                if (Dict_SprSubs.ContainsKey(p.sprite_name + "___" + p.sprite_subname)) {
                                    Sprite s = Dict_SprSubs[p.sprite_name + "___" + p.sprite_subname];
                                    AddSpriteKey(sr, s, p, m);
                                }
                                else {

                                    // Loads the asset with its sub-assets and keeps only objects
                                    // whose exact type is Sprite, keyed by sub-name for the rest
                                    // of this call.
                                    AssetBundleRequest ABR = ABundle.LoadAssetWithSubAssetsAsync(p.sprite_name);
                                    if (!ABR.isDone) {
                                        while (!ABR.isDone) {
                                            yield return new WaitForSeconds(0.002f);
                                        }
                                    }

                                    List<Sprite> L_subs = new List<Sprite>();
                                    foreach (var o in ABR.allAssets) {
                                        if (o.GetType() == typeof(Sprite)) {
                                            L_subs.Add((Sprite)o);
                                        }
                                    }
                                    foreach (Sprite one in L_subs) {
                                        Dict_SprSubs.Add(p.sprite_name + "___" + one.name, one);
                                    }
                                    if (Dict_SprSubs.ContainsKey(p.sprite_name + "___" + p.sprite_subname)) {
                                        Sprite s = Dict_SprSubs[p.sprite_name + "___" + p.sprite_subname];
                                        AddSpriteKey(sr, s, p, m);
                                    }
                                    else {
                                        AddSpriteKey(sr, null, p, m);
                                    }

                                }
                            }
                            // AddSpriteKey only queues, so these checks and the rect and position
                            // updates act on the sprite the widget already shows. The queued
                            // sprite replaces it later in WearAvatar_.
                            if (sr.sprite2D == null) {
                                Log.WriteToScreen("cant load {0}", p.sprite_name);
                                // Skips the rest of this part, including the type-2 yield check
                                // below.
                                continue;
                            }
                            sr.SetRect(0, 0,
                                p.rect_width == 0 ? sr.sprite2D.rect.width : p.rect_width,
                                p.rect_height == 0 ? sr.sprite2D.rect.height : p.rect_height);
                            sr.transform.localPosition = p.pos;
                            if (!sr.gameObject.activeSelf) sr.gameObject.SetActive(true);
                        }
                        else {
                            Log.WriteToScreen("can't find sprite for " + p.part_id + "--");
                        }

                        if (V_load_type == 2 && Time.realtimeSinceStartup - real_time_peace > 0.015f) {
                            real_time_peace = Time.realtimeSinceStartup;
                            yield return null;
                        }
                    }
                }
            }

            if (is_need_to_load_this_item) {

                if (V_load_type == 0) yield return null;
                if (V_load_type == 2 && Time.realtimeSinceStartup - real_time_peace > 0.015f) {
                    real_time_peace = Time.realtimeSinceStartup;
                    yield return null;
                }
            }

            // Each per-slot coroutine decrements its mannequin's counter, and only the one reaching 0
            // marks the load finished.
            if (id_const >= 0) { m.waiting--; if(m.waiting==0) m.Loadig_finished = true; break; }
        }
        // Whole-slot mode finishes only after all eight slots are done.
        if (id_const < 0) {
            m.Loadig_finished = true;
        }

        yield break;
    }

    /// <summary>
    /// Queues without a cache name, so nothing is added to Dict_const_Sprites.
    /// </summary>
    void AddSpriteKey(UI2DSprite Spr2D, Sprite Spr, UIArmorData.ArmorPeaceData p, ManikenClass m) {
        AddSpriteKey(Spr2D, Spr, p, m, null);
    }

    /// <summary>
    /// Adds the sprite to the persistent cache only when a name is given, memory is above
    /// V_RAM_need and the key is new. A null sprite is stored and reused as null. It always queues
    /// a LoadedElement for later application.
    /// </summary>
    void AddSpriteKey(UI2DSprite Spr2D, Sprite Spr, UIArmorData.ArmorPeaceData p, ManikenClass m, string spr_name) {
        if (spr_name != null) {
            if (StateMachine.RAM > V_RAM_need) {
                if (!Dict_const_Sprites.ContainsKey(spr_name)) {
                    Dict_const_Sprites.Add(spr_name, Spr);
                }
            }
        }

        LoadedElement el = new LoadedElement();
        el.Spr2D = Spr2D;
        el.Spr = Spr;
        el.p_data = p;
        m.Elements_list.Add(el);
    }

    /// <summary>
    /// Puts a queued sprite on its widget. A null sprite hides the widget and leaves size and
    /// position alone. Otherwise the widget is shown, sized from the part rect (0 means the
    /// sprite's own size) and moved to the part position.
    /// </summary>
    void ReplaceSprite(UI2DSprite Spr2D, Sprite Spr, UIArmorData.ArmorPeaceData p) {

        if (Spr == null) {
            if (Spr2D.gameObject.activeSelf) {
                Spr2D.gameObject.SetActive(false);
            }
        }
        else if (!Spr2D.gameObject.activeSelf) {
            Spr2D.gameObject.SetActive(true);
        }

        Spr2D.sprite2D = Spr;
        if (Spr2D.sprite2D != null) {

            Spr2D.SetRect(0, 0,
                p.rect_width == 0 ? Spr2D.sprite2D.rect.width : p.rect_width,
                p.rect_height == 0 ? Spr2D.sprite2D.rect.height : p.rect_height);
            Spr2D.transform.localPosition = p.pos;
        }
    }
    /// <summary>
    /// Blanks a widget: hides it and removes its sprite.
    /// </summary>
    void ReplaceSprite(UI2DSprite Spr2D) {

        if (Spr2D.gameObject.activeSelf) {
            Spr2D.gameObject.SetActive(false);
        }

        Spr2D.sprite2D = null;
    }

    /// <summary>
    /// Queues a texture for release unless it is null, one of the two base mannequin textures, or
    /// used by any record other than ignore_maniken. There is no check for an existing entry, so
    /// the same texture can be queued more than once.
    /// </summary>
    void AddTextureToDelete(Texture txtr, ManikenClass ignore_maniken) {
        if (txtr == null) return;
        if (txtr.name == "maniken_man_ready" || txtr.name == "maniken_woman_ready") return;

        bool is_needed = true;
        if (is_needed) {
            foreach (var m in Maniken_list) {
                if (m != ignore_maniken) {
                    if (m.List_using_textures.Contains(txtr)) {
                        is_needed = false;
                        break;
                    }
                }
            }
        }
        if (is_needed) {
            L_textures_loaded.Add(txtr);
        }
    }


    /// <summary>
    /// Does the actual unload. Nothing is freed while memory is above V_RAM_need, so cached sprites
    /// keep their textures. This time every record is checked, including the one that queued the
    /// texture, because a later load may have started using it again.
    /// </summary>
    void TextureDelete(Texture txtr) {
        if (StateMachine.RAM > V_RAM_need) return;
        if (txtr == null) return;
        if (txtr.name == "maniken_man_ready" || txtr.name == "maniken_woman_ready") return;

        bool is_needed = true;
        if (is_needed) {
            foreach (var m in Maniken_list) {
                if (m.List_using_textures.Contains(txtr)) {
                    is_needed = false;
                    break;
                }
            }
        }
        if (is_needed) {
            // Resources.UnloadAsset frees the texture's memory, and Unity reloads it when
            // something references it again.
            Resources.UnloadAsset(txtr);
        }
    }

    /// <summary>
    /// Adds the sprite names for every non-zero slot of an avatar string to the static preload
    /// queue, without duplicates. If the preload coroutine is not running, it starts it on the
    /// shared instance. int.Parse throws on non-numeric fields, and a slot id missing from the
    /// armor data throws KeyNotFoundException.
    /// </summary>
    public static void PreloadAvatarTextures(string avatar) {
        if (armorMan == null) {
            armorMan = new UIArmorData();
            armorMan.Init("man");
            armorWoman = new UIArmorData();
            armorWoman.Init("woman");
        }

        string[] parts = avatar.Split('/');
        string value = parts[parts.Length - 1];
        value = value.Replace("protect_def_", string.Empty);
        value = value.Replace("block_def_", string.Empty);
        value = value.Replace("_def_", string.Empty);
        value = value.Replace("punch_at_", string.Empty);
        value = value.Replace("rage_at_", string.Empty);
        value = value.Replace("wb_", string.Empty);
        value = value.Replace("h_", string.Empty);
        value = value.Replace("b_", string.Empty);
        parts = value.Split('_');
        // Same gender character as WearAvatar_: '0' means man, and anything else is treated as
        // woman here.
        bool isMan = parts[9][6] == '0';

        for (int i = 0; i < 8; ++i) {
            int idp = int.Parse(parts[i]);
            if (idp > 0) {
                if (isMan) {
                    foreach (UIArmorData.ArmorPeaceData d in armorMan.data[idp]) {
                        if (!listOfPreloadTextures.Contains(d.sprite_name)) {
                            listOfPreloadTextures.Add(d.sprite_name);
                        }
                    }
                }
                else {
                    foreach (UIArmorData.ArmorPeaceData d in armorWoman.data[idp]) {
                        if (!listOfPreloadTextures.Contains(d.sprite_name)) {
                            listOfPreloadTextures.Add(d.sprite_name);
                        }
                    }
                }
            }
        }
        // Once started, the coroutine loops forever and the flag stays true, so later calls only
        // add to the queue.
        if (!isPreloadingInProcess) {
            inst.StartCoroutine(inst.preloadingCorutine());
        }
    }

    /// <summary>
    /// Set by PreloadBundle_.
    /// </summary>
    public static bool manikenPreloaded = false;

    /// <summary>
    /// Unloads the texture of every preloaded sprite and empties both preload collections. It then
    /// calls ForceUnload once, which releases at most one queued mannequin texture.
    /// </summary>
    public static void ClearPreloadedAvatarTextures() {
        string[] keys = new string[dictOfPreloadTextures.Count];
        dictOfPreloadTextures.Keys.CopyTo(keys, 0);
        for(int i = 0; i < keys.Length; i++) {
            Resources.UnloadAsset(dictOfPreloadTextures[keys[i]].texture);
        }
        listOfPreloadTextures.Clear();
        dictOfPreloadTextures.Clear();
        
        Debug.Log("PRELOADED TEXTURES CLEARED");
        inst.ForceUnload();
    }
    /// <summary>
    /// Preloading pauses while the queue is empty, an extra wait is pending or a tutorial runs.
    /// </summary>
    bool isReadyToPreload {
        get {
            if (listOfPreloadTextures.Count == 0 || additionalWaitingPreload > 0) return false;
            if (UITutorial.isTutorialInProcess) return false;
            return true;
        }
    }

    /// <summary>
    /// Endless loader that takes one queued name at a time, loads it with Resources.Load and waits
    /// 0.1 s between loads so the work is spread across frames. When not ready, it checks again
    /// every 0.5 s.
    /// </summary>
    public IEnumerator preloadingCorutine() {
        isPreloadingInProcess = true;
		while(true) {
            if (additionalWaitingPreload > 0) {
                yield return new WaitForSeconds(additionalWaitingPreload);
                additionalWaitingPreload = 0;
            }
            if (!isReadyToPreload ) {
                yield return new WaitForSeconds(0.5f);
            } else {
                string assetName = listOfPreloadTextures[0];
                listOfPreloadTextures.RemoveAt(0);

                // The dictionary keys are converted Resources paths, while this check uses the raw
                // queued name.
                if (dictOfPreloadTextures.ContainsKey(assetName)) continue;

                assetName = assetName.Replace("assets/textures/", "Boundless/");
                assetName = assetName.Substring(0, assetName.LastIndexOf("."));
                
                // A path that was already loaded is loaded again and overwritten.
                if (dictOfPreloadTextures.ContainsKey(assetName)) {
                    dictOfPreloadTextures[assetName] = Resources.Load<Sprite>(assetName);
                } else {
                    dictOfPreloadTextures.Add(assetName, Resources.Load<Sprite>(assetName));
                }
                UnityEngine.Debug.Log("Загружен: " + assetName + "    Осталось: " + listOfPreloadTextures.Count.ToString());
                Log.WriteToScreen("Загружен: " + assetName + "    Осталось: " + listOfPreloadTextures.Count.ToString());
                if (listOfPreloadTextures.Count == 0)
                    Log.WriteToScreen("ALL MANIKENS PRELOADED !!");
                yield return new WaitForSeconds(0.1f);
            }
        }
    }
	
    /// <summary>
    /// Armor data for both genders, built once by the first PreloadAvatarTextures call and shared
    /// by all later calls.
    /// </summary>
    static UIArmorData armorMan, armorWoman;
}

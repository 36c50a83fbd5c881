/*
 * Plays the game's audio from a single scene object: short effects come from a growing pool of
 * AudioSource children, and one dedicated source carries background music. Awake runs LoadData,
 * which builds the per-name entries in data that Play requires. After that, PlaySound maps a
 * SoundList value to a Resources path under "Boundless/Sounds/". Background requests only record
 * the wanted clip; Update then fades the old clip out, swaps in the new one at its remembered
 * position, and fades it back in. Effects listed in listDumpFx also lower the music while they
 * play, and the main-screen theme is re-rolled each time its playback wraps.
 */
using odnoklassniki;
namespace GameCore.Common
{
    using GameCore.Data;
    using GameCore.Tools;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using GameCore.UI;

    public class AudioManager : MonoBehaviour
    {
        /// <summary>
        /// Maps each resource name to its AudioData entries. Play reads per-name volume and delay
        /// from here, so a name with no entry is reported as not found.
        /// </summary>
        private Dictionary<string, List<AudioData>> data = new Dictionary<string, List<AudioData>>();
        public static bool IsLoaded = false;
        private static AudioManager InstValue;
        /// <summary>
        /// Pool of one-shot sources shared by every effect call. freeAudioSource adds to it, and
        /// nothing in this class removes entries.
        /// </summary>
        private static List<AudioSource> sound_list = new List<AudioSource>();
        public static bool isMainScreenBG = false;
        public static float MainScreenBGpos = -1;

        /// <summary>
        /// Current main-screen theme; SwitchBackgroundMusic replaces it at random.
        /// </summary>
        public static BackGroundSoundList BG_main = BackGroundSoundList.MainScreen;
        /// <summary>
        /// Remembers the battle theme chosen for each battle key, so the same key keeps its theme
        /// until SwitchBackgroundBattleMusic is called for it again.
        /// </summary>
        public static Dictionary<string, BackGroundSoundList> BG_battle_dictionary = new Dictionary<string, BackGroundSoundList>();
        public static Dictionary<BackGroundSoundList, string> DictBGSounds = new Dictionary<BackGroundSoundList, string>()
        {
            {BackGroundSoundList.MainScreen,"_background_new_1"},
            {BackGroundSoundList.MainScreen2,"_main_theme_2_rare"},
            {BackGroundSoundList.MainScreen3,"_main_theme_3_rare"},
            {BackGroundSoundList.MainBattle,"_battle_theme_1"},
            {BackGroundSoundList.MainBattle2,"_battle_theme_2"},
            {BackGroundSoundList.MainBattle3,"_battle_theme_3"},
            {BackGroundSoundList.MainBattle4,"_battle_theme_4"},
            {BackGroundSoundList.Loading,"_background_loader"}
        };
        /// <summary>
        /// Effects that duck the background music for the length of their clip, through
        /// SetTimeOfDumpFx.
        /// </summary>
        public static List<SoundList> listDumpFx = new List<SoundList>()
        {
            SoundList.RewardTrophy,    //звук выпадения жетона за босса
            SoundList.Reward,      //звук получения награды (сундук, награда за босса...)
            SoundList.RewardWin,  	 //победа в локе, битве... (

            SoundList.RewardLose,	  //проигрыш в локе, битве...
            SoundList.RewardLoseColisey, 	//проигрыш в битве против зомби
            SoundList.RewardLevelUp		,  //повышение уровня
            SoundList.RewardKillBoss, 	//победа в битве с боссом/Лагерем
            SoundList.ColiseyWin,	//победа в колизее

            SoundList.DailyReward, // выпадение ежедневного сундука
        };
        /// <summary>
        /// Every SoundList member must have an entry here, because LoadData indexes this dictionary
        /// with no check. Several members share one file, such as "open_window" and "reward_click".
        /// </summary>
        public static Dictionary<SoundList, string> DictSounds = new Dictionary<SoundList, string>()
        {
            {SoundList.ActionClick, "action_click"},
            {SoundList.MenuClick, "menu_click"},
            {SoundList.Close, "tap_exit"},
            {SoundList.LinkClick, "link_click"},

            {SoundList.HeartBeat, "heartbeat"},
            {SoundList.Login, "login_click"},
            {SoundList.LoginError, "login_error"},
            {SoundList.WindowOpens, "open_window"},

            {SoundList.Reward, "reward_click"},
            {SoundList.RewardWin, "reward_win"},
            {SoundList.RewardLose, "reward_lose"},
            {SoundList.RewardLoseColisey,   "reward_lose2"},
            {SoundList.RewardTrophy,        "trophey"},
            {SoundList.RewardLevelUp,       "new_level"},
            {SoundList.RewardKillBoss,      "lair_victory"},
            {SoundList.ColiseyWin,          "pvp_victory"},


            {SoundList.DailyReward,"daily_reward"},
            {SoundList.Cooldown,"main_cooldown"},
            {SoundList.MessageSend,"send_message"},
            {SoundList.PickupAward,"pick_up_award"},
            {SoundList.TrainParams,"train_click"},
            {SoundList.ActionAvailible,"action_available"},
            {SoundList.Notification,"notification"},
            {SoundList.Tooltip,"open_window"},
            {SoundList.WaitPlayersAddOne,"turn"},
            {SoundList.GrindItem,"item_join"},
            {SoundList.DropItem,"raise_thing"},

            {SoundList.AmuletUpgrade,"amulet_up"},
            {SoundList.ClanUpgrades,"reward_click"},

            {SoundList.BattleWinSimple,"arena_win"},
            {SoundList.BattleWinElite,"arena_win_red"},
            {SoundList.BattleLose,"reward_lose_man"},
            {SoundList.BattleEnemyEnter,"enemy_shown"},
            {SoundList.BattleEnemyEvade,"battle_evade_enemy"},
            {SoundList.BattlePlayerEvade,"battle_evade_self"},
            {SoundList.BattlePvpAttackEnemy,"self_attack"},
            {SoundList.BattlePvpAttackPlayer,"self_attack"},
            {SoundList.BattleAttack,"battle_attack"},
            {SoundList.BattleBossAttack,"boss_attack_part2"},
            {SoundList.BattleKillBoss,"killing_boss"},

            {SoundList.BattlePvpMiss,"miss_colosseum"},
            {SoundList.BattlePvpKillMen,"enemy_colosseum_death"},
            {SoundList.BattlePvpKillWomen,"enemy_colosseum_death_woman_"},
            {SoundList.BattleHealing,"PVP_Healing"},

            {SoundList.MonsterSnakeHit,"travel_snake_hit"},
            {SoundList.MonsterSnakeDeath,"travel_snake_death"},
            {SoundList.MonsterSkeletHit,"travel_skeleton_hit"},
            {SoundList.MonsterSkeletDeath,"travel_skeleton_death"},
            {SoundList.MonsterBatHit,"travel_bat_hit"},
            {SoundList.MonsterBatDeath,"travel_bat_death"},
            {SoundList.MonsterSpiderHit,"travel_spider_hit"},
            {SoundList.MonsterSpiderDeath,"travel_spider_death"},
            {SoundList.MonsterOrkHit,"travel_troll_hit"},
            {SoundList.MonsterOrkDeath,"travel_troll_death"},
            {SoundList.ItemWear,"item_wear"},
            {SoundList.ItemStrip,"item_strip"},
            {SoundList.BagOpen,"chest_open"},
            {SoundList.BagClose,"chest_close"},
            {SoundList.BottleUse,"lab_bottle"},
            {SoundList.HeadDrop,"reward_head_drop"},

            {SoundList.BuyPremium,"buy_premium"},

        };

        /// <summary>
        /// Number of numbered variants for a resource name. Play appends a random suffix from 1 to
        /// this count, so "battle_attack" with 3 loads "battle_attack1", "battle_attack2" or
        /// "battle_attack3".
        /// </summary>
        public static Dictionary<string, int> DictSoundsVariations = new Dictionary<string, int>()
        {
            {"miss_colosseum",4},
            {"enemy_colosseum_death",4},
            {"enemy_colosseum_death_woman_",4},
            {"arena_attack",3},
            {"battle_attack",3},
            {"boss_attack_part1",3},
            {"boss_attack_part2",3},
            {"self_attack",3}
        };

        /// <summary>
        /// Bundle part of the file name built by GetAudioBundleURL_file; -1 until something sets
        /// it.
        /// </summary>
        public static int bundle_vers = -1;

        public static bool IsNeedLoading
        {
            get
            {
                // True until the "AudioLoaded" pref is set to a non-zero value; a missing key
                // counts as 0.
                return PlayerPrefs.GetInt("AudioLoaded", 0) == 0;
            }
        }

        private AudioClip bgActualClip;
        /// <summary>
        /// Crossfade level from 0 to 1. UpdateBgMusic raises it while the wanted clip is playing
        /// and lowers it while a swap is pending.
        /// </summary>
        private float bgAudioDumper;
        private const float bgAudioDumperFX_min = 0.25f;
        private const float bgAudioDumperFX_speed = 2f;
        /// <summary>
        /// Ducking multiplier for the music, kept between bgAudioDumperFX_min and 1 and moved at
        /// bgAudioDumperFX_speed per second.
        /// </summary>
        private float bgAudioDumperFX = 1;
        /// <summary>
        /// Seconds of ducking still owed. SetTimeOfDumpFx only ever raises it, and UpdateBgMusic
        /// counts it down.
        /// </summary>
        [NonSerialized]public float timeOfDumpFx = 0f;
        private float bgCurrentAmplutude;
        /// <summary>
        /// Amplitude requested with the pending clip. It becomes bgCurrentAmplutude only when the
        /// swap actually happens.
        /// </summary>
        private float bgNextAmplutude;
        public AudioSource bgAudioSource;
        /// <summary>
        /// Last playback time for each background clip name, so returning to a theme resumes where
        /// it stopped.
        /// </summary>
        private Dictionary<string, float> bgDictSoundPositions = new Dictionary<string, float>();

        public static AudioManager Inst
        {
            get
            {
                // Found lazily by GameObject name, so the scene must contain an object named
                // "AudioManager" that has this component.
                if (InstValue == null)
                {
                    InstValue = GameObject.Find("AudioManager").GetComponent<AudioManager>();
                }
                return InstValue;
            }
        }

        public static bool isEnabled
        {
            get
            {
                return PlayerPrefs.GetInt("Sound", 1) == 1;
            }
            set
            {
                // Turning effects off stops every pooled source at once. Background music has its
                // own flag and is left alone.
                PlayerPrefs.SetInt("Sound", value ? 1 : 0);
                if (!value)
                {
                    StopAllSounds();
                }
            }
        }

        public static bool isEnabledBackground
        {
            get
            {
                return PlayerPrefs.GetInt("SoundBackground", 1) == 1;
            }
            set
            {
                PlayerPrefs.SetInt("SoundBackground", value ? 1 : 0);
                if (!value)
                {
                    // Off stops the music source and on restarts its current clip. No new clip is
                    // chosen here.
                    DumpMusic();
                }
                else
                {
                    PlayAgainMusic();
                }
            }
        }

        void Awake()
        {
            // Reads the music volume before the first Update uses backgroundVolumeSettings to set
            // the volume.
            UpdateBgVolumeSetting();

            try
            {
                Application.runInBackground = true;
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                // LoadData has no yield before its final yield break, so the whole load runs
                // inside this call and IsLoaded is true when Awake returns.
                StartCoroutine(LoadData());
            }
            catch (Exception ex)
            {
                ActionManager.Instance.ShowError(ex.Message, true);
            }
        }

        void Update()
        {
            UpdateBgMusic();
        }

        public void TestJumpToBackgroundEnd()
        {
            if (bgAudioSource.clip != null)
            {
                // Seeks to two seconds before the end. On the main screen the wrap that follows
                // triggers the theme switch in UpdateBgMusic.
                bgAudioSource.time = bgAudioSource.clip.length - 2f;
                Debug.LogError("ПЕРЕПРЫГНУЛИ!");
            }
        }

        private static AudioSource freeAudioSource
        {
            get
            {
                // Reuses the first pooled source that is idle. When all of them are busy, a new
                // child object "sound#N" is made, where N is the pool size before the add.
                foreach (var snd in sound_list)
                {
                    if (!snd.isPlaying)
                        return snd;
                }
                GameObject newSoundObj = new GameObject("sound#" + sound_list.Count, typeof(AudioSource));
                newSoundObj.transform.parent = Inst.gameObject.transform;
                AudioSource newSound = newSoundObj.GetComponent<AudioSource>();
                sound_list.Add(newSound);
                return newSound;
            }
        }

        public static void StopAllSounds()
        {
            foreach (AudioSource a in sound_list)
            {
                if (a.isPlaying)
                    a.Stop();
            }
        }


        public static void PlayBackgroundMusic()
        {
            isMainScreenBG = true;
            AudioManager.PlayBackgroundSound(BG_main);
        }

        public static void SwitchBackgroundMusic()
        {
            // Resetting to -1 lets the next UpdateBgMusic frame record the position afresh, so the
            // restarted theme does not trip the wrap check again.
            MainScreenBGpos = -1;
            // Half the time the theme is kept; otherwise one of the other two main themes is
            // picked.
            if (UnityEngine.Random.value < 0.5f)
            {
                Debug.Log("Музыки на главной не изменена");
                return;
            }
            List<BackGroundSoundList> mainSounds = new List<BackGroundSoundList>();
            mainSounds.Add(BackGroundSoundList.MainScreen);
            mainSounds.Add(BackGroundSoundList.MainScreen2);
            mainSounds.Add(BackGroundSoundList.MainScreen3);

            // Removing the current theme makes sure the pick differs from it: from MainScreen the
            // choice is between MainScreen2 and MainScreen3.
            mainSounds.Remove(BG_main);
            BG_main = mainSounds[NGUITools.RandomRange(0, mainSounds.Count - 1)];
            Debug.Log("Музыки на главной изменена на "+BG_main.ToString());
        }

        public static void PlayBackgroundBattleMusic(string val)
        {
            isMainScreenBG = false;
            // For an unseen key, a theme is first assigned and then the method calls itself. The
            // key now exists, so the second call plays it.
            if (!BG_battle_dictionary.ContainsKey(val))
            {
                AudioManager.SwitchBackgroundBattleMusic(val);
                AudioManager.PlayBackgroundBattleMusic(val);
            }
            else
            {
                AudioManager.PlayBackgroundSound(BG_battle_dictionary[val]);
            }
        }

        public static void SwitchBackgroundBattleMusic(string val)
        {
            List<BackGroundSoundList> mainSounds = new List<BackGroundSoundList>();
            mainSounds.Add(BackGroundSoundList.MainBattle);
            mainSounds.Add(BackGroundSoundList.MainBattle2);
            mainSounds.Add(BackGroundSoundList.MainBattle3);
            mainSounds.Add(BackGroundSoundList.MainBattle4);

            // Excluding the theme this key already had guarantees a change on re-roll; for a new
            // key all four battle themes stay eligible.
            if (BG_battle_dictionary.ContainsKey(val))
            {  
                mainSounds.Remove(BG_battle_dictionary[val]);
            }
            BG_battle_dictionary[val] = mainSounds[NGUITools.RandomRange(0, mainSounds.Count - 1)];
        }

        public static void PlaySound(SoundList name)
        {
            // A delay of -1 tells Play to use the delay stored in AudioData.
            PlaySound(name,-1f);
        }

        public static void PlaySound(SoundList name, float V_delay)
        {
            // A missing mapping is only logged, so an unmapped value plays nothing.
            if (DictSounds.ContainsKey(name))
            {
                bool isDumpFx = listDumpFx.Contains(name);
                Play(DictSounds[name], V_delay, isDumpFx);
            }
            else
            {
                Debug.LogError("НЕ УСТАНОВЛЕН ЗВУК В ДИКШИНАРИ: " + name);
            }
        }

        private static void Play(string name)
        {
            Play(name, -1f, false);
        }

        private static void Play(string name, float V_delay,bool isDumpFx)
        {
            try
            {
                // Muted effects return before a pooled source is taken.
                if (!isEnabled) return;

                if (Inst.data.ContainsKey(name))
                {
                    AudioSource source = freeAudioSource;
                    // Picks one of the name's AudioData entries at random; LoadData creates one
                    // entry per name.
                    int index = UnityEngine.Random.Range(0, Inst.data[name].Count);
                    AudioData audio = Inst.data[name][index];
                    string path = "Boundless/Sounds/" + name;
                    // UnityEngine.Random.Range with ints excludes the upper bound, so a count of 4
                    // gives a suffix of 1 to 4, for example "miss_colosseum3".
                    if (DictSoundsVariations.ContainsKey(name))
                    {
                        path = path+UnityEngine.Random.Range(1, 1+DictSoundsVariations[name]).ToString();
                    }

                    source.clip = Resources.Load<AudioClip>( path);
                    // Volume is the entry's percent times the global volume: 100 / 100 × 0.5 gives
                    // 0.5.
                    source.volume = ((float)audio.volime / 100f) * GetVolime();

                    if (V_delay == -1f)
                    {
                        source.PlayDelayed((float)audio.delay);
                    }
                    source.PlayDelayed(V_delay);
                    // Ducking lasts as long as the clip. A shorter effect never cuts short a
                    // longer one still in progress, because SetTimeOfDumpFx keeps the larger time.
                    if (isDumpFx)
                    {
                        SetTimeOfDumpFx(source.clip.length);
                    }
                }
                else
                {
                    Debug.LogError("Звук не найден: " + name);
                    Log.WriteToScreen("Звук не найден: " + name);
                }
            }
            catch (Exception ex)
            {
                // Failures inside playback are shown through ActionManager instead of being thrown
                // to the caller.
                ActionManager.Instance.ShowError(ex.Message, true);
            }
        }

        public static void PlayCostumSound(AudioClip ac,float delay)
        {
            if (!isEnabled) return;

            // Plays a clip the caller supplies, with no AudioData lookup and only the global
            // volume.
            AudioSource source = freeAudioSource;
            source.clip = ac;
            source.volume = GetVolime();
            // Any delay of zero or below starts playback immediately.
            if (delay <= 0)
            {
                source.Play();
            }
            else
            {
                source.PlayDelayed(delay);
            }
        }

        public static float GetVolime()
        {
            return PlayerPrefs.GetFloat("CurrentVolumeValue", 1f);
        }

        public static string GetAudioBundleURL()
        {
            // The base URL is the bundle server, then a platform folder, then that platform's
            // music version, for example ".../Android/Music/3".
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return AppplicationData.server_bundles + "/iOS/Music/" + ActionManager.Instance.versMusicIos.ToString();
            }
            else
            {
                return AppplicationData.server_bundles + "/Android/Music/" + ActionManager.Instance.versMusicAndroid.ToString();
            }
        }

        public static string GetAudioBundleURL_file()
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // With music version 3 and bundle_vers 5, the file is
                // ".../Music/3/sound_3_5.unity".
                return AudioManager.GetAudioBundleURL() + "/sound_" + ActionManager.Instance.versMusicIos.ToString()+"_"+bundle_vers.ToString()+".unity";
            }
            else
            {
                return AudioManager.GetAudioBundleURL() + "/sound_" + ActionManager.Instance.versMusicAndroid.ToString() + "_" + bundle_vers.ToString() + ".unity";
            }
        }

        public static string GetAudioBundleURL_version()
        {
            Debug.Log(AudioManager.GetAudioBundleURL() + "/version.txt");
            return AudioManager.GetAudioBundleURL() + "/version.txt";
        }

        public static int GetManikenBundleVersion(string vers)
        {
            // Text that does not parse leaves v at 0. So with music version 3, "7" gives 3007 and
            // "abc" gives 3000.
            int v = 0;
            int.TryParse(vers, out v);
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return ActionManager.Instance.versMusicIos*1000+v;
            }
            else
            {
                return ActionManager.Instance.versMusicAndroid*1000+v;
            }
        }

        //загружает все звуки
        IEnumerator LoadData()
        {
            // Gathers distinct resource names from both dictionaries. The de-duplication matters
            // because names such as "open_window" are mapped twice, and data.Add below would throw
            // on a repeated key.
            List<string> SoundList = new List<string>();

            foreach (BackGroundSoundList BGS in Enum.GetValues(typeof (BackGroundSoundList)))
            {
                // None has no entry in DictBGSounds, so it is skipped; every other
                // BackGroundSoundList member must have one.
                if (BGS == BackGroundSoundList.None) continue;
                string sound = DictBGSounds[BGS];
                if(SoundList.Contains(sound))
                {
                    
                }else
                {
                    SoundList.Add(sound);
                }
            }
            foreach (SoundList SL in Enum.GetValues(typeof(SoundList)))
            {
                // Indexing with no check means a SoundList member with no DictSounds entry throws
                // here and stops the load.
                string sound = DictSounds[SL];
                if (SoundList.Contains(sound))
                {
                    
                }
                else
                {
                    SoundList.Add(sound);
                }
            }

            
            Log.Write("Load Audio Data start");
            float FullTimer = Time.realtimeSinceStartup;//вермя, за которое произошла полная загрузка

            float simpleTimer = Time.realtimeSinceStartup;//текущее время

            Dictionary<string, string> soundcount = new Dictionary<string, string>();

            Dictionary<string, AudioClip> listSounds = new Dictionary<string, AudioClip>();

            bool isMonoBundle = true;

            int i = 0;
            foreach (string Sound in SoundList)
            {
                // n is the number of variants for a name, read from the second space-separated
                // field of a soundcount value. soundcount starts empty here, so each name gets a
                // single entry.
                int n = 1;
                if (soundcount.ContainsKey(Sound))
                {
                    int.TryParse(soundcount[Sound].Split(' ')[1], out n);
                }
                AudioClip clip = null;

                string resurl = null;

                List<AudioData> localdatalist = new List<AudioData>();

                for (int j = 0; j < n; j++)
                {
                    clip = null;
                    string name = Sound + (n > 1 ? (j + 1).ToString() : string.Empty);

                    // Defaults of full volume and no delay, so Play scales each effect by the
                    // global volume alone.
                    AudioData adata = new AudioData();
                    adata.save_playback_time = false;
                    adata.volime = 100;
                    adata.delay = 0;
                    localdatalist.Add(adata);
                }
                if (localdatalist != null && localdatalist.Count > 0)
                {
                    data.Add(Sound, localdatalist);
                }
            }

            // Marks loading as complete after every name has its entry.
            Resources.UnloadUnusedAssets();
            IsLoaded = true;
            Log.WriteToScreen("AudioManager: звуки загружены");

            yield break;
        }

        public static void PlayBackgroundSoundLoader()
        {
            PlayBackgroundSound(BackGroundSoundList.Loading);
        }

        public static void PlayBackgroundSound(BackGroundSoundList name)
        {
            // Main-screen themes turn on the wrap check in UpdateBgMusic; any other background
            // turns it off.
            isMainScreenBG = (name == BackGroundSoundList.MainScreen || name == BackGroundSoundList.MainScreen2 || name == BackGroundSoundList.MainScreen3);

            if (DictBGSounds.ContainsKey(name))
            {
                string resname = DictBGSounds[name];
                if (resname != null)
                {
                    // With background music disabled the request is dropped, and the previous clip
                    // stays as the wanted one.
                    if (isEnabledBackground)
                    {
                        string path = "Boundless/Sounds/" + resname;
                        // An amplitude of 100 becomes 1.0 inside SetBgMusic.
                        Inst.SetBgMusic(Resources.Load<AudioClip>(path), 100f);
                    }
                }
            }
            else
            {
                Debug.LogError("НЕ УСТАНОВЛЕН ФОНОВЫЙ ЗВУК В ДИКШИНАРИ: " + name.ToString());
            }
        }

        public static void DumpMusic()
        {
            Inst.bgAudioSource.Stop();
        }
        public static void PlayAgainMusic()
        {
            Inst.bgAudioSource.Play();
        }

        public static void UpdateBgVolumeSetting()
        {
            backgroundVolumeSettings = PlayerPrefs.GetFloat("CurrentVolumeValue", 1f);
            // A music toggle of 0 silences the background however the volume slider is set.
            if (PlayerPrefs.GetInt("MusicOnOffValue", 1) == 0) backgroundVolumeSettings = 0f;
        }

        private static float backgroundVolumeSettings = 1f;

        //Служебная процедура для запуска фоновой музыки
        private void SetBgMusic(AudioClip newClip, float amplitude)
        {
            // Only records what should play; UpdateBgMusic performs the swap. Asking again for the
            // clip already wanted is ignored, including its amplitude.
            if (bgActualClip != newClip)
            {
                bgActualClip = newClip;
                bgNextAmplutude = amplitude * 0.01f;
            }
        }

        public static void SetTimeOfDumpFx(float val)
        {
            // Keeps the longest remaining ducking time: calls with 1.5 and then 0.8 leave 1.5.
            if (Inst.timeOfDumpFx < val)
            {
                Inst.timeOfDumpFx = val;
            }
        }

        //Служебная процедура для обновления фоновой музыки
        private void UpdateBgMusic()
        {
            // When the wanted clip is already on the source, the crossfade level rises by one per
            // second of frame time up to 1. So a full fade in or out takes about one second.
            if (bgAudioSource.clip == this.bgActualClip)
            {
                bgAudioDumper += Time.smoothDeltaTime;
                if (bgAudioDumper > 1) bgAudioDumper = 1;
            }
            else
            {
                bgAudioDumper -= Time.smoothDeltaTime;
                // The swap happens only after the old clip has faded fully to 0. Its position is
                // saved under its clip name before the new clip replaces it.
                if (bgAudioDumper < 0)
                {
                    bgAudioDumper = 0;
                    if (bgActualClip != null)
                    {
                        if (bgAudioSource.clip != null)
                        {
                            if (bgDictSoundPositions.ContainsKey(bgAudioSource.clip.name))
                            {
                                bgDictSoundPositions[bgAudioSource.clip.name] = bgAudioSource.time;
                            }
                            else
                            {
                                bgDictSoundPositions.Add(bgAudioSource.clip.name, bgAudioSource.time);
                            }
                        }
                        bgAudioSource.clip = bgActualClip;
                        bgCurrentAmplutude = bgNextAmplutude;
                        if (bgAudioSource.clip != null && bgDictSoundPositions.ContainsKey(bgAudioSource.clip.name))
                        {
                            bgAudioSource.time = bgDictSoundPositions[bgAudioSource.clip.name];
                        }
                        // A resumed position past 90% of the clip restarts it from 0, so a theme
                        // is not brought back just before its end.
                        if (bgAudioSource.time > 0.9f * bgAudioSource.clip.length)
                        {
                            bgAudioSource.time = 0f;
                        }
                        bgAudioSource.Play();
                    }
                }
            }

            if (timeOfDumpFx > 0)
            {
                timeOfDumpFx -= Time.deltaTime;
                // Ducking stops early once the time left is less than the time needed to climb
                // back to full. At the floor of 0.25, that threshold is (1 − 0.25) × 2 = 1.5
                // seconds.
                if (timeOfDumpFx < (1 - bgAudioDumperFX)*2f)
                {
                    timeOfDumpFx = 0;
                }
                else if (bgAudioDumperFX > bgAudioDumperFX_min)
                {
                    // At 2 per second, the drop from 1 to the 0.25 floor takes 0.375 seconds.
                    bgAudioDumperFX -= bgAudioDumperFX_speed* Time.deltaTime;
                    if (bgAudioDumperFX < bgAudioDumperFX_min)
                    {
                        bgAudioDumperFX = bgAudioDumperFX_min;
                    }
                }
            }
            else
            {
                timeOfDumpFx = 0f;
                // Without pending ducking, the multiplier climbs back toward 1 at the same speed.
                bgAudioDumperFX+= bgAudioDumperFX_speed * Time.deltaTime;
                if(bgAudioDumperFX > 1)
                {
                    bgAudioDumperFX = 1f;
                }
            }

            // Final volume is the product of crossfade level, amplitude, user setting and ducking:
            // 0.5 × 1 × 0.8 × 0.25 gives 0.1.
            bgAudioSource.volume = bgAudioDumper * bgCurrentAmplutude * backgroundVolumeSettings * bgAudioDumperFX;
            if (isMainScreenBG)
            {
                // A time earlier than last frame's means the theme has wrapped or restarted, so a
                // new main theme may be chosen and requested.
                if (bgAudioSource.time < MainScreenBGpos)
                {
                    AudioManager.SwitchBackgroundMusic();
                    AudioManager.PlayBackgroundMusic();
                }
                else
                {
                    MainScreenBGpos = bgAudioSource.time;
                }
            }
        }

        #region Background audio player

        private bool is_paused = false;

        // OnApplicationPause occures after OnApplicationFocus
        // but not in editor...
        void OnApplicationPause(bool pauseStatus)
        {
            // Pausing always silences the global listener. Resuming unmutes it only if the app
            // also has focus, because the focus handler does the unmute when focus comes later.
            is_paused = pauseStatus;

            Debug.Log("OnApplicationPause state = " + pauseStatus);

            if (pauseStatus)
            {
                AudioListener.pause = true;
                AudioListener.volume = 0f;
            }
            else
            {
                if (is_focused)
                {
                    AudioListener.pause = false;
                    AudioListener.volume = 1f;
                }
            }

            // turn on music
            LifecicleMonitor.UnmuteGlobalSound();
        }

        private bool is_focused = true;

        void OnApplicationFocus(bool has_focus)
        {
            is_focused = has_focus;

            // fix global audio listener if silence is incorrect
            if (!is_paused && has_focus)
            {
                AudioListener.pause = false;
                AudioListener.volume = 1f;
            }
        }
        #endregion Backround audio player fixer


        #region addition classes
        class AudioData
        {
            public AudioClip clip;
            /// <summary>
            /// Percent of the global volume, applied in Play; LoadData sets 100.
            /// </summary>
            public int volime;
            /// <summary>
            /// Seconds passed to PlayDelayed when the caller gives -1.
            /// </summary>
            public int delay;
            public bool save_playback_time;
            public float playback_time;
        }

        #endregion addition classes


        public enum BackGroundSoundList
        {
            MainScreen,
            MainScreen2,
            MainScreen3,
            MainBattle,
            MainBattle2,
            MainBattle3,
            MainBattle4,
            Loading,
            /// <summary>
            /// Placeholder member with no resource name; LoadData skips it.
            /// </summary>
            None
        }

        /// <summary>
        /// Adding a member requires a matching DictSounds entry, or LoadData throws during Awake.
        /// </summary>
        public enum SoundList
        {
            ActionClick,
            MenuClick,
            Close,
            LinkClick,
            HeartBeat,
            Login,
            LoginError,
            WindowOpens,
            Reward,
            RewardWin,
            RewardLose,
            RewardLoseColisey,
            RewardLevelUp,
            RewardTrophy,
            RewardKillBoss,
            ColiseyWin,

            DailyReward,
            Cooldown,
            MessageSend,
            PickupAward,
            TrainParams,
            ActionAvailible,
            Notification,
            Tooltip,
            WaitPlayersAddOne,
            GrindItem,
            DropItem,

            AmuletUpgrade,
            ClanUpgrades,

            BattleWinSimple,
            BattleWinElite,
            BattleLose,
            BattleEnemyEnter,
            BattleEnemyEvade,
            BattlePlayerEvade,
            BattlePvpAttackEnemy,
            BattlePvpAttackPlayer,
            BattlePvpMiss,
            BattlePvpKillMen,
            BattlePvpKillWomen,
            BattleAttack,
            BattleBossAttack,
            BattleKillBoss,
            BattleHealing,

            MonsterSnakeHit,
            MonsterSnakeDeath,
            MonsterSpiderHit,
            MonsterSpiderDeath,
            MonsterBatHit,
            MonsterBatDeath,
            MonsterSkeletHit,
            MonsterSkeletDeath,
            MonsterOrkHit,
            MonsterOrkDeath,
            ItemWear,
            ItemStrip,
            BagOpen,
            BagClose,
            BottleUse,
            HeadDrop,
            BuyPremium,   
        }
    }
}

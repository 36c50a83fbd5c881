using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameCore.UI.Fight;
using GameCore.Data;
using GameCore.Tests;
using GameCore;
using GameCore.Common;

namespace GameCore.Tools.Memory
{
    /// <summary>
    /// Общий инструмент для загрузки и уничтожения бандлов боссов
    /// </summary>
    public class FENNOVO_boss_pool:MonoBehaviour
    {
		/// <summary>
		/// An id enters L_boss_id as soon as an instance is requested, before the async load adds
		/// it to Dict_boss.
		/// </summary>
		static Dictionary<int,Transform> Dict_boss = new Dictionary<int, Transform>();
		static List<int> L_boss_id = new List<int>();
		/// <summary>
		/// Set in Start from UIFight's Boss_poll and used as the parent by PrepareBossByID and
		/// ReturnBosses.
		/// </summary>
		public static GameObject collection;
        /// <summary>
        /// Raising is_boss_preloading starts the preload loop in Update; V_boss_preload_num is the
        /// next id to warm and V_boss_version is the last version read, used in the PlayerPrefs
        /// key.
        /// </summary>
        static public bool is_boss_preloading = false;
        static public bool is_corutine_action = false;
        static public bool is_all_boos_preloaded = false;
        static public int V_boss_preload_num = 1;
        static public int V_boss_version = -1;
        private static string Str_url = "http://bundles.example/assets/bundles_bosses/";

        /// <summary>
        /// Assigned in Start; while it is null, Init_BossSet starts no load.
        /// </summary>
        public static FENNOVO_boss_pool Instance_;


        public static FENNOVO_boss_pool Instance {
			get {
				return Instance_;
			}
		}

        private bool isCorutineLoading = false;
		void Start (){collection = ActionManager.Instance.State.GetSceneComponent<UIFight>().Boss_poll; Instance_ = this;}

        /// <summary>
        /// Проверка необходима ли загрузка бандлов
        /// </summary>
        public static bool is_need_loading { get { return !PlayerPrefs.HasKey("BossLoadedVers_" + V_boss_version.ToString()); } }

        #region Get web bundle values
        /// <summary>
        /// Every platform other than iPhone uses the Android folder and version.
        /// </summary>
        public static string GetBossBundleURL()
        {
            if(Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return AppplicationData.server_bundles + "/iOS/Bosses/" + ActionManager.Instance.versBossIos.ToString();
            }
            else
            {
                return AppplicationData.server_bundles + "/Android/Bosses/" + ActionManager.Instance.versBossAndroid.ToString();
            }
        }

        public static string GetBossBundleURL_file(string name)
        {
            return GetBossBundleURL() + "/"+ name;
        }

        public static string GetBossBundleURL_version()
        {
            return GetBossBundleURL() + "/version.txt";
        }

        /// <summary>
        /// Platform version times 1000 plus the file value; platform 3 with "17" gives 3017, and
        /// text that does not parse counts as 0.
        /// </summary>
        public static int GetManikenBundleVersion(string vers)
        {
            int val = 0;
            int.TryParse(vers, out val);
            if(Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return ActionManager.Instance.versBossIos * 1000 + val;
            }
            else
            {
                return ActionManager.Instance.versBossAndroid * 1000 + val;
            }
        }
        #endregion

        /// <summary>
        /// Функция подготовки босса по id
        /// </summary>
        /// <param name="id"></param>
		static public void PrepareBossByID(int id){
            // Skips ids below 1 and ids that already have an instance, then requests one under
            // collection.
            if (id < 1) return;
			if(Dict_boss.ContainsKey(id))return;
			string a = "boss_00"+id.ToString();
			if(id>99)    a = "boss_"+id.ToString();
			else if(id>9)a = "boss_0"+id.ToString();
            FENNOVO_boss_pool.Init_BossSet(id, collection);
        }
   
        /// <summary>
        /// Функция возвращает босса по id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
		static public Transform GetBossByID(int id){
			// Returns null until the async load has added the instance.
			if(!Dict_boss.ContainsKey(id))return null;
            Debug.Log("Dictionary содержит ключ для данного босса " + id);
            return Dict_boss[id];
		}

        /// <summary>
        /// Функция возвращает пустого босса в анимации появления босса
        /// </summary>
        /// <returns></returns>
        static public Transform GetIntroBoss()
        {
            // Each call instantiates a new copy, and the caller is left to destroy it.
            GameObject obj = (GameObject)Instantiate(Resources.Load("Intro/bossIntro", typeof(GameObject)));
            return obj.transform;
        }

        /// <summary>
        /// Функция для удаления всех боссов, кроме логова (коллекция сообразуется с id)
        /// </summary>
        static public void ReturnBosses() { ReturnBosses(-1); }

        /// <summary>
        /// Функция для удаления всех боссов, кроме указанного
        /// </summary>
        /// <param name="notReturn"></param>
		static public void ReturnBosses(int notReturn){

			// A copy of the list is iterated because entries are removed inside the loop.
			foreach(int id in L_boss_id.ToArray()){
				if(id == notReturn) continue;
				if(!Dict_boss.ContainsKey(id))continue;
				// The lair boss is kept; if it was moved, it goes back under collection, its IMG
				// is shown again and the victory tweens are rewound to their start.
				if(id!=Player.lair_id){
					L_boss_id.Remove(id);
					Destroy (Dict_boss[id].gameObject);
					Dict_boss.Remove(id);
				}else 
				if(Dict_boss[id].parent != collection.transform) {
					Dict_boss[id].parent = collection.transform;
					if(!Dict_boss[id].Find("boss").Find("IMG").gameObject.activeSelf) Dict_boss[id].Find("boss").Find("IMG").gameObject.SetActive(true);
					Transform victory = Dict_boss[id].Find("boss").Find("victory");
					victory.Find("Tween").GetComponent<TweenPosition>().tweenFactor = 0;
					victory.Find("Tween").GetComponent<TweenPosition>().value = victory.Find("Tween").GetComponent<TweenPosition>().from;
					victory.Find("Tween").GetComponent<TweenRotation>().tweenFactor = 0;
					Vector3 tmpv3 = victory.Find("Tween").GetComponent<TweenRotation>().from;
					victory.Find("Tween").GetComponent<TweenRotation>().value = new Quaternion(tmpv3.x,tmpv3.y,tmpv3.z,0);
					if(victory.gameObject.activeSelf) victory.gameObject.SetActive(false);
				}
			}
		}

        void Update()
        {
            UpdateBossesPreloaded();
            if (is_boss_preloading)
            {
                if (FENNOVO_boss_pool.is_corutine_action == false)
                {
                    // Once every lair id has been warmed, the PlayerPrefs flag makes
                    // is_need_loading false for this version.
                    if (V_boss_preload_num > Player.get_lair_id_max)
                    {
                        PlayerPrefs.SetInt("BossLoadedVers_" + V_boss_version.ToString(), 1);
                        is_all_boos_preloaded = true;
                        is_boss_preloading = false;
                    }
                    else
                    {
                        FENNOVO_boss_pool.is_corutine_action = true;
                        // A null parent only fills the cache; the coroutine reopens the gate when
                        // done.
                        FENNOVO_boss_pool.Init_BossSet(V_boss_preload_num, null);
                        V_boss_preload_num++;
                    }
                }
            }
        }
		public static void Init_BossSet(int id, GameObject parent_obj){
			
			// Only instantiating calls are recorded and checked, so cache-only calls with a
			// null parent can repeat for the same id.
			if(parent_obj!=null && L_boss_id.Contains(id)) return;
			
			// Recording the id before the async load blocks a second instance, and a duplicate
			// Dict_boss.Add, while the first load is running.
			if(parent_obj!=null)
			{
				L_boss_id.Add(id);
			}

			string Str_boss = GetBossString(id); 
			
			if(Instance != null)
			{
				// Ids up to 4 are built into the app's Resources, and higher ids come from
				// bundles.
				if(id<=4) Instance.StartCoroutine(Instance.BossSetFromResources(id, Str_boss, parent_obj));
				else Instance.StartCoroutine(Instance.BossSet(id, Str_boss, parent_obj));
			}
		}

		/// <summary>
		/// Pads to three digits: 7 gives boss_007, 42 gives boss_042, 123 gives boss_123.
		/// </summary>
		private static string GetBossString(int id){
			string Str_boss = "boss_00"+id.ToString();
			if(id>99)    Str_boss = "boss_"+id.ToString();
			else if(id>9)Str_boss = "boss_0"+id.ToString();
			return Str_boss;
		}

        /// <summary>
        /// Fetched once per pool instance; -1 means not fetched yet.
        /// </summary>
        private int version = -1;
		private IEnumerator BossSetFromResources(int id, string Str_boss, GameObject parent_obj)
		{
			isCorutineLoading = true;
            if (version == -1)
            {
                WWW www_version = new WWW(GetBossBundleURL_version());
                yield return www_version;

                System.IO.StringReader lines = new System.IO.StringReader(www_version.text);
                string vers = lines.ReadLine();
                version = GetManikenBundleVersion(vers);
                www_version.Dispose();
            }

            // For cache-only calls the Resources path loads nothing; it only ends preloading if
            // this version is already marked done, or else reopens the gate.
            if (parent_obj==null && PlayerPrefs.HasKey("BossLoadedVers_" + version.ToString()) && FENNOVO_boss_pool.is_boss_preloading)
            {
                is_corutine_action = false;
                is_all_boos_preloaded = true;
                is_boss_preloading = false;
            }
            else if(parent_obj==null)
            {
                FENNOVO_boss_pool.is_corutine_action = false;
            }
            else
            {
                V_boss_version = version;

                FPSMeter.DontClear(10);
                GameObject Prefab;
                Prefab = Resources.Load<GameObject>("Bosses/"+Str_boss);
                // Instantiates the prefab as a child of parent_obj and names it after the boss.
                GameObject Profab_obj = NGUITools.AddChild(parent_obj, Prefab );
                Profab_obj.name = Str_boss;
                Dict_boss.Add(id, Profab_obj.transform);
            }

            isCorutineLoading = false;
            yield break;
        }
        
        private IEnumerator BossSet(int id, string Str_boss, GameObject parent_obj){
			
            isCorutineLoading = true;
			
            if(version==-1)
            {
                WWW www_version = new WWW(GetBossBundleURL_version());
                yield return www_version;

                System.IO.StringReader lines = new System.IO.StringReader(www_version.text);
                string vers = lines.ReadLine();
                version = GetManikenBundleVersion(vers);
				www_version.Dispose();				
            }

            if (parent_obj==null && PlayerPrefs.HasKey("BossLoadedVers_" + version.ToString()) && FENNOVO_boss_pool.is_boss_preloading)
            {
                is_corutine_action = false;
                is_all_boos_preloaded = true;
                is_boss_preloading = false;
            }
            else
            {
                V_boss_version = version;
                string Str_bundle_path = string.Empty;
                Str_bundle_path = GetBossBundleURL_file(Str_boss + ".prefab.unity");
			
                FPSMeter.DontClear(10);
			
                Log.Write(Str_bundle_path + "    version of bundles   " + version.ToString());
			
                // LoadFromCacheOrDownload is only started once the cache system is ready.
                while (!Caching.ready)
                    yield return null;

                // Start a download of the given URL
                using (WWW www = WWW.LoadFromCacheOrDownload (Str_bundle_path, version))
                {
                    // Wait for download to complete
                    yield return www;

                    // Check for error.
                    if(www.error != null)
                    {
                        // A download error is logged and the load is released so the id can be tried again.
                        Log.Write("WWW download had an error:" + Str_bundle_path + "   ERROR:" + www.error);
                        // The preload counter has already moved on in Update, so an id that fails
                        // during preloading is not retried by that loop.
                        if(parent_obj==null) is_corutine_action = false;
                        else L_boss_id.Remove(id);
                        isCorutineLoading = false;
                        yield break;
                    }
                    // Load from the cached AssetBundle. 
                    if(parent_obj==null)
                    {
                        // The download alone stores the bundle in the cache; nothing is
                        // instantiated.
                        is_corutine_action = false;
                    }
                    else
                    {
                        AssetBundle bundle = www.assetBundle;
			
                        // Load all assets.
                        Object[] assets = bundle.LoadAllAssets<Object>();
                        // Each asset in the bundle is instantiated under parent_obj and registered
                        // under this id.
                        foreach (Object prefab in assets)
                        {
                            GameObject Profab_obj = NGUITools.AddChild(parent_obj, (GameObject)prefab );
                            Profab_obj.name = Str_boss;
                            Dict_boss.Add(id, Profab_obj.transform);
                        }
		
                        // Free the memory of the asset bundle, keeping the loaded objects.
                        bundle.Unload(false);   
                        bundle = null;
                    }

                    www.Dispose();
                } 
            }
            isCorutineLoading = false;
        }

        /// <summary>
        /// Runs every frame once a player is logged in and no load is running. A first pass with no
        /// version yet starts a cache-only load for the lair, which fetches the version. After
        /// that, it makes sure the current and the next lair bundles are cached, one request per
        /// frame. Then it records the player and lair, so nothing more happens until either
        /// changes.
        /// </summary>
        void UpdateBossesPreloaded()
        {
			if (Player.player_id < 1) return;

            if (isCorutineLoading) return;

			if (Player.player_id == playerIdBossLoaded && playerLairBossLoaded == Player.get_lair_id) return;

			int id = Player.get_lair_id;
			if (version<0) {
				Log.Write ("Запускаем загрузку босса " + id);
				FENNOVO_boss_pool.Init_BossSet (id, null);
				return;
			}
			string tmp = GetBossBundleURL_file (GetBossString (id) + ".prefab.unity");
			if (id > 4 && !Caching.IsVersionCached (tmp, version)) {
				FENNOVO_boss_pool.Init_BossSet (id, null);
				return;
			}

			// The next lair is only checked below the highest lair id.
			if (id < Player.get_lair_id_max) {
				id++;
				tmp = GetBossBundleURL_file (GetBossString (id) + ".prefab.unity");
				if (id > 4 && !Caching.IsVersionCached (tmp, version)) {
					FENNOVO_boss_pool.Init_BossSet (id, null);
					return;
				}
			}

			playerIdBossLoaded = Player.player_id;
			playerLairBossLoaded = Player.get_lair_id;
		}
        /// <summary>
        /// Player ids below 1 return early, so the zero start values never match a real player and
        /// the first pass always runs.
        /// </summary>
        private int playerIdBossLoaded=0;
		private int playerLairBossLoaded=0;
    }
}

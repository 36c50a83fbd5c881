/*
 * Keeps Unity AssetBundles downloaded from the server_assets base URL, and the assets loaded out
 * of them, behind static methods. One MonoBehaviour instance runs the coroutines, and Awake must
 * run before any static call because it creates the shared dictionaries and sets instance. The
 * two-argument LoadBundle queues callbacks in bundles_at_load so that requests made during a
 * download share that download, and PostResult then stores the bundle in data and drains the
 * queue. The four-argument LoadBundle downloads the bundle and pulls the named assets into its
 * DataToken before calling back. LoadAsset, LoadAllAssets and LoadSubAsset read those caches and
 * fall back to synchronous loads from the stored bundle, while UnloadAsset and UnloadBundle drop
 * entries.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameCore.UI.Social;
using System;
using Object = UnityEngine.Object;

namespace GameCore.Tools.Memory
{
    /// <summary>
    /// All state is static, so the component that ran Awake last owns the instance that the static
    /// methods use to start coroutines.
    /// </summary>
    public class MemoryManager : MonoBehaviour
    {
        /// <summary>
        /// Per-bundle cache: the loaded bundle plus three lookup tables of objects already pulled
        /// from it, so that repeated requests do not hit the bundle again.
        /// </summary>
        class DataToken
        {
            public AssetBundle bundle;
            /// <summary>
            /// Filled by LoadAsset and by the asset loaders for names whose asset_names value is
            /// null.
            /// </summary>
            public Dictionary<string, Object> asset_single;
            /// <summary>
            /// Keyed by the requested type, so LoadAllAssets&lt;Sprite&gt; and
            /// LoadAllAssets&lt;Texture2D&gt; on the same bundle are cached separately.
            /// </summary>
            public Dictionary<System.Type, Object[]> asset_multiple;
            /// <summary>
            /// Holds the main asset and all its sub-assets under the main asset's name.
            /// LoadSubAsset and the four-argument LoadBundle read it.
            /// </summary>
            public Dictionary<string, Object[]> asset_with_subs;

            public DataToken()
            {
                asset_single = new Dictionary<string, Object>();
                asset_multiple = new Dictionary<System.Type, Object[]>();
                asset_with_subs = new Dictionary<string, Object[]>();
            }
        }

        /// <summary>
        /// Per-bundle settings. Of these fields, only version is read in this class, as the cache
        /// version passed to the download.
        /// </summary>
        class BundleData
        {
            public string url;
            public int version;
            public bool auto_load = false;
            public int priority_default = 0;
        }

        /// <summary>
        /// Bundle name to cache. Its presence means a download has finished, but the Sync and Async
        /// loaders can also write an entry whose bundle is null after a failed download.
        /// </summary>
        static Dictionary<string, DataToken> data;
        /// <summary>
        /// LoadBundleInfo creates this empty and nothing in this class adds to it, so each version
        /// lookup falls back to its default.
        /// </summary>
        static Dictionary<string, BundleData> bundle_info;
        /// <summary>
        /// Bundle name to the callbacks waiting on a download in progress. A key exists only
        /// between the start of LoadBundleProcess and PostResult for that name.
        /// </summary>
        static Dictionary<string, List<Action<string>>> bundles_at_load;
        /// <summary>
        /// Passes reads and writes straight through to UniClipboard and keeps no copy.
        /// </summary>
        public static string Clipboard
        {
            get
            {
                return UniClipboard.GetText();
			}
			set
			{
                UniClipboard.SetText(value);
			}
		}

        /// <summary>
        /// data and bundles_at_load are created here, so a static call made before Awake runs would
        /// dereference null dictionaries.
        /// </summary>
        void Awake()
        {
            data = new Dictionary<string, DataToken>();
            LoadBundleInfo();

            bundles_at_load = new Dictionary<string, List<Action<string>>>();
            // Each Awake replaces the dictionaries, so bundles and assets cached by an earlier
            // instance are forgotten without being unloaded.
            instance = this;
        }

        private static MemoryManager instance = null;

        /// <summary>
        /// Starts a download with no callback. It does nothing if the bundle is already cached or
        /// already being downloaded.
        /// </summary>
        public static void PreLoadBundle(string bundle_name)
        {
            LoadBundle(bundle_name, null);
        }

        /// <summary>
        /// Calls func at once if the bundle is cached. Otherwise it adds func to the waiting list,
        /// and only the first request for a name starts a coroutine. For example, three calls for
        /// the same name during a download produce one LoadBundleProcess, and all three callbacks
        /// run when it ends.
        /// </summary>
        public static void LoadBundle(string bundle_name, System.Action<string> func)
        {
            if (bundle_name == null)
                return;

            // With no callback, a cached or in-progress bundle needs nothing more. This return
            // also guarantees that func is non-null in the cached branch below.
            if(func == null)
                if(data.ContainsKey(bundle_name) || bundles_at_load.ContainsKey(bundle_name))
                    return;

            if (data.ContainsKey(bundle_name))
            {
                Log.Write("MemoryManager.LoadBundle use callback [{0}]", Time.realtimeSinceStartup);
                func.Invoke(bundle_name);
            }
            else
            {
                // Without a live instance no coroutine can start, so the request is dropped and
                // func is never called.
                if (instance != null)
                {
                    // A download is already running, so func only joins the queue. It cannot be
                    // null here because the null case returned earlier.
                    if (bundles_at_load.ContainsKey(bundle_name))
                    {
                        bundles_at_load[bundle_name].Add(func);
                    }
                    else
                    {
                        // The queue is created even when func is null, which is what makes later
                        // PreLoadBundle calls for the same name return early.
                        bundles_at_load[bundle_name] = new List<Action<string>>();
                        if(func != null) bundles_at_load[bundle_name].Add(func);

                        // Default cache version used when bundle_info has no entry for the name.
                        int cur_version = 10;
                        if(bundle_info.ContainsKey(bundle_name))
                            cur_version = bundle_info[bundle_name].version;

                        // The coroutine runs on the static instance, so it stops if that
                        // GameObject is destroyed or deactivated.
                        instance.StartCoroutine(instance.LoadBundleProcess(bundle_name, cur_version));
                    }
                }
            }
        }

        /// <summary>
        /// Downloads a bundle for the two-argument LoadBundle and always finishes by calling
        /// PostResult, with null on error.
        /// </summary>
        IEnumerator LoadBundleProcess(string bundle_name, int bundle_version)
        {
            string url = GameCore.Data.AppplicationData.server_assets + bundle_name;
            // Unity's cache returns the stored bundle when this URL was already cached with this
            // version number, and downloads again for a different number.
            var www = WWW.LoadFromCacheOrDownload(url, bundle_version);
            // The yield is skipped when the request already completed, such as a fast cache hit,
            // which saves a frame.
            if(!www.isDone)
                yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Log.Write(url + " ===ERROR: " + www.error);
                PostResult(bundle_name, null);
                yield break;
            }
            // The bundle reference is taken before Dispose, and the bundle object stays loaded
            // after the WWW is disposed.
            var result = www.assetBundle;
            www.Dispose();
            PostResult(bundle_name, result);
        }

        /// <summary>
        /// Runs at the end of each LoadBundleProcess. On failure data is not written, so the next
        /// LoadBundle for this name starts a fresh download.
        /// </summary>
        void PostResult(string bundle_name, AssetBundle result)
        {
            Debug.LogError("bundle_name " + bundle_name);
            if (result != null)
            {
                // The bundle is kept only if at least one callback was queued for it.
                if (bundles_at_load.ContainsKey(bundle_name) && bundles_at_load[bundle_name].Count > 0)
                {
                    data[bundle_name] = new DataToken();
                    data[bundle_name].bundle = result;
                }
                else
                {
                    // Unload(true) also destroys any objects already loaded from this bundle.
                    result.Unload(true);
                }
            }

            // Callbacks run on success and failure alike. The entry is removed before they run,
            // so a callback may request the bundle again.
            if (bundles_at_load.ContainsKey(bundle_name))
            {
                var callbacks = bundles_at_load[bundle_name];
                bundles_at_load.Remove(bundle_name);
                foreach (var f in callbacks)
                    f.Invoke(bundle_name);
            }
        }

        /// <summary>
        /// Unlike the two-argument overload, this one does not use bundles_at_load, so each call
        /// that gets past the checks starts its own LoadBundleProcessSync coroutine. Keys of
        /// asset_names are asset names; a null value asks for the single asset and a non-null value
        /// asks for the asset with its sub-assets. Exceptions are logged and func is then not
        /// called.
        /// </summary>
        public static void LoadBundle(string bundle_name, Dictionary<string, string> asset_names, System.Type type, System.Action<string> func)
        {
            try
            {
                if (string.IsNullOrEmpty(bundle_name))
                    return;

                if (func == null)
                    if (data.ContainsKey(bundle_name) || bundles_at_load.ContainsKey(bundle_name))
                        return;

                if (data.ContainsKey(bundle_name))
                {
                    bool need_reload = false;
                    // A cached bundle is reused without a coroutine only when every requested name
                    // is already in asset_with_subs. One missing name sends the whole request
                    // through the coroutine, which skips names already cached.
                    foreach (var s in asset_names.Keys)
                    {
                        if(!data[bundle_name].asset_with_subs.ContainsKey(s))
                        {
                            need_reload = true;
                            break;
                        }
                    }

                    if (!need_reload)
                    {
                        func.Invoke(bundle_name);
                        return;
                    }
                }

                // With no instance nothing is started and func is not called.
                if (instance != null)
                {
                    int cur_version = 10;
                    if (bundle_info.ContainsKey(bundle_name))
                        cur_version = bundle_info[bundle_name].version;

                    // The version is read here, when the call is made, and is used only if the
                    // coroutine has to download.
                    instance.StartCoroutine(instance.LoadBundleProcessSync(bundle_name, asset_names, type, func, cur_version));
                }
            }
            catch (System.Exception ex)
            {
                Log.Write(ex.Message);
            }
        }

        /// <summary>
        /// Reuses or downloads the bundle, loads the requested assets into its DataToken, then
        /// calls func. func is also called when the download failed, so callers should check
        /// GetBundle or the returned assets.
        /// </summary>
        IEnumerator LoadBundleProcessSync(string bundle_name, Dictionary<string, string> asset_names, System.Type type, System.Action<string> func, int bundle_version)
        {
            Log.Write("load_bundle_async = {0}", bundle_name);
            AssetBundle bundle = null;
            // The try only guards the lookup. A yield cannot appear inside a try block that has a
            // catch, so the download is done outside it.
            try
            {
                if (data.ContainsKey(bundle_name) && data[bundle_name].bundle != null)
                {
                    bundle = data[bundle_name].bundle;
                }
            }
            catch(System.Exception ex)
            {
                Log.Write(ex.Message);
            }
            if (bundle == null)
            {
                string url = GameCore.Data.AppplicationData.server_assets + bundle_name;
                var www = WWW.LoadFromCacheOrDownload(url, bundle_version);
                // As in LoadBundleProcess, a request that is already complete costs no frame.
                if (!www.isDone)
                    yield return www;

                if (string.IsNullOrEmpty(www.error))
                {
                    bundle = www.assetBundle;
                }
                else
                {
                    Debug.Log(www.error + " [" + url + "]");
                }
                www.Dispose();

                // The entry is written even when the download failed, with a null bundle, and it
                // replaces any entry that had no bundle. An entry whose bundle was loaded by
                // another call meanwhile is kept. LoadAsset and the check below treat a
                // null bundle as not loaded.
                if (data.ContainsKey(bundle_name) && data[bundle_name].bundle != null)
                {
                    if (bundle != null && bundle != data[bundle_name].bundle)
                        bundle.Unload(false);
                    bundle = data[bundle_name].bundle;
                }
                else
                {
                    data[bundle_name] = new DataToken();
                    data[bundle_name].bundle = bundle;
                }
            }

            // With no asset names the coroutine ends here, and func is not called on this path.
            if (asset_names == null)
                yield break;

            // A failed download left a null bundle, so no asset loading happens and the code goes
            // straight to the callback.
            if (data.ContainsKey(bundle_name) && data[bundle_name] != null && data[bundle_name].bundle != null)
            {
                string[] load_strategy_list = new string[]{"sync_part_async", "async_all_at_one", "async_one_by_one", "sync_one_per_frame"};
                string load_strategy = "sync_one_per_frame";

                float load_timer = Time.realtimeSinceStartup;

                // The switch runs the case whose label equals load_strategy, which is set to
                // sync_one_per_frame just above.
                switch(load_strategy)
                {
                    // Mixes at most one outstanding AssetBundleRequest, tracked in request,
                    // request_asset_name and request_for_single, with synchronous loads. A name
                    // that starts a request skips the synchronous path through continue, and a
                    // finished request is stored at the start of a later iteration or after the
                    // loop.
                    case "sync_part_async":
                        if (data.ContainsKey(bundle_name) && data[bundle_name].bundle != null)
                        {
                            AssetBundleRequest request = null;
                            string request_asset_name = null;
                            bool request_for_single = true;
                            float request_time = 0;

                            foreach (var s in asset_names.Keys)
                            {
                                try
                                {
                                    // A finished request is stored only if its name was not cached
                                    // meanwhile, and a null result is logged instead of stored.
                                    if (request != null && request.isDone)
                                    {
                                        if (request_for_single && !data[bundle_name].asset_single.ContainsKey(request_asset_name))
                                        {
                                            if (request.asset != null)
                                            {
                                                data[bundle_name].asset_single[request_asset_name] = request.asset;
                                            }
                                            else
                                            {
                                                Log.Write("MemoryManager: cant load asset {0}", request_asset_name);
                                            }
                                        }
                                        else if (!request_for_single && !data[bundle_name].asset_with_subs.ContainsKey(request_asset_name))
                                        {
                                            if (request.allAssets != null)
                                            {
                                                data[bundle_name].asset_with_subs[request_asset_name] = request.allAssets;
                                            }
                                            else
                                            {
                                                Log.Write("MemoryManager: cant load multi asset {0}", request_asset_name);
                                            }
                                        }
                        
                                        request = null;
                                        request_asset_name = null;
                                    }

                                    if (request == null && asset_names[s] == null)
                                    {
                                        if(!data[bundle_name].asset_single.ContainsKey(s))
                                        {
                                            request = bundle.LoadAssetAsync(s, type);
                                            request_asset_name = s;
                                            request_for_single = true;
                                            request_time = Time.realtimeSinceStartup;
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        if(!data[bundle_name].asset_with_subs.ContainsKey(s))
                                        {
                                            request = bundle.LoadAssetWithSubAssetsAsync(s, type);
                                            request_asset_name = s;
                                            request_for_single = false;
                                            request_time = Time.realtimeSinceStartup;
                                            continue;
                                        }
                                    }

                                    // Reached when a request is still pending or the name was
                                    // already cached. The name is loaded synchronously unless it
                                    // is already in the matching table.
                                    if (asset_names [s] == null) {
                                        if (!data [bundle_name].asset_single.ContainsKey (s)) {
                                            float t = Time.realtimeSinceStartup;
                                            var single_obj = bundle.LoadAsset (s, type);
                                            if (single_obj != null) {
                                                data [bundle_name].asset_single [s] = single_obj;
                                            } else {
                                                Log.Write ("MemoryManager: cant load asset {0}", s);
                                            }
                                        }
                                    } else {
                                        if (!data [bundle_name].asset_with_subs.ContainsKey (s)) {
                                            float t = Time.realtimeSinceStartup;
                                            var multi_objs = bundle.LoadAssetWithSubAssets (s, type);
                                            if (multi_objs != null) {
                                                data [bundle_name].asset_with_subs [s] = multi_objs;
                                            } else {
                                                Log.Write ("MemoryManager: cant load multi asset {0}", s);
                                            }
                                        }
                                    }
                                }
                                catch(System.Exception ex2)
                                {
                                    Log.Write(ex2.Message);
                                }
                                // Each name costs one frame, whichever way it was loaded.
                                yield return 0;
                            }

                            // After the loop, a request still pending gets one more frame before
                            // the final check.
                            if(request != null && !request.isDone)
                            {
                                yield return 0;
                            }
                            if(request != null && request.isDone)
                            {
                                if(request_for_single && !data[bundle_name].asset_single.ContainsKey(request_asset_name))
                                {
                                    data[bundle_name].asset_single[request_asset_name] = request.asset;
                                }
                                else if(!request_for_single && !data[bundle_name].asset_with_subs.ContainsKey(request_asset_name))
                                {
                                    data[bundle_name].asset_with_subs[request_asset_name] = request.allAssets;
                                }

                                request = null;
                                request_asset_name = null;
                            }
                        }

                        break;

                    // Starts one request per missing name in the same frame, waits until all are
                    // done, then copies the results into the caches. Names already cached get no
                    // request.
                    case "async_all_at_one":
                        if (data.ContainsKey(bundle_name) && data[bundle_name].bundle != null)
                        {
                            List<string> asset_to_load = new List<string>();
                            List<string> asset_subs_to_load = new List<string>();
                            List<AssetBundleRequest> request_to_perform = new List<AssetBundleRequest>();
                            Dictionary<string, AssetBundleRequest> asset_name_to_request = new Dictionary<string, AssetBundleRequest>();

                            Log.Write("assets to load = {0}", asset_names.Count);
                            foreach (var s in asset_names.Keys)
                            {
                                if (asset_names[s] == null)
                                {
                                    if(!data[bundle_name].asset_single.ContainsKey(s))
                                    {
                                        asset_to_load.Add(s);
                                        var request = bundle.LoadAssetAsync(s, type);
                                        asset_name_to_request.Add(s, request);
                                        request_to_perform.Add(request);
                                    }
                                }
                                else
                                {
                                    if(!data[bundle_name].asset_with_subs.ContainsKey(s))
                                    {
                                        asset_subs_to_load.Add(s);
                                        var request = bundle.LoadAssetWithSubAssetsAsync(s, type);
                                        asset_name_to_request.Add(s, request);
                                        request_to_perform.Add(request);
                                    }
                                }
                            }

                            float t = Time.realtimeSinceStartup;
                            // With nothing to load the list is empty, isRequestListDone returns
                            // true, and no frame is spent waiting.
                            while(!isRequestListDone(request_to_perform))
                            {
                                yield return 0;
                            }
                            Log.Write("[{0}] Wait all request done {1}", Time.renderedFrameCount, Time.realtimeSinceStartup - t);

                            float t1 = Time.realtimeSinceStartup;
                            foreach (var s in asset_to_load)
                            {
                                var request = asset_name_to_request[s];
                                if (request.asset != null)
                                {
                                    data[bundle_name].asset_single[s] = request.asset;
                                }
                            }
                            foreach (var s in asset_subs_to_load)
                            {
                                var request = asset_name_to_request[s];
                                if (request.allAssets != null)
                                {
                                    data[bundle_name].asset_with_subs[s] = request.allAssets;
                                }
                            }
                            Log.Write("[{0}] Unpacking from requests finished {1}", Time.renderedFrameCount, Time.realtimeSinceStartup - t1);
                        }
                        Log.Write("[{0}] Total time to load {1}", Time.renderedFrameCount, Time.realtimeSinceStartup - load_timer);

                        break;

                    // Starts one request at a time and waits for each before starting the next, so
                    // the number of frames grows with the number of missing names. Results are
                    // copied only after all have finished.
                    case "async_one_by_one":
                        if (data.ContainsKey(bundle_name) && data[bundle_name].bundle != null)
                        {
                            List<string> asset_to_load = new List<string>();
                            List<string> asset_subs_to_load = new List<string>();
                            List<AssetBundleRequest> request_to_perform = new List<AssetBundleRequest>();
                            Dictionary<string, AssetBundleRequest> asset_name_to_request = new Dictionary<string, AssetBundleRequest>();

                            foreach (var s in asset_names.Keys)
                            {
                                if (asset_names[s] == null)
                                {
                                    if(!data[bundle_name].asset_single.ContainsKey(s))
                                    {
                                        float t = Time.realtimeSinceStartup;
                                        asset_to_load.Add(s);
                                        var request = bundle.LoadAssetAsync(s, type);
                                        yield return request;
                                        asset_name_to_request.Add(s, request);
                                        Log.Write("[{0}] Load Single Asset finished {1}", Time.renderedFrameCount, Time.realtimeSinceStartup - t);
                                    }
                                }
                                else
                                {
                                    if(!data[bundle_name].asset_with_subs.ContainsKey(s))
                                    {
                                        float t = Time.realtimeSinceStartup;
                                        asset_subs_to_load.Add(s);
                                        var request = bundle.LoadAssetWithSubAssetsAsync(s, type);
                                        yield return request;
                                        asset_name_to_request.Add(s, request);
                                        Log.Write("[{0}] Load Multiple Asset finished {1}", Time.renderedFrameCount, Time.realtimeSinceStartup - t);
                                    }
                                }
                            }

                            float t1 = Time.realtimeSinceStartup;
                            foreach (var s in asset_to_load)
                            {
                                var request = asset_name_to_request[s];
                                if (request.asset != null)
                                {
                                    data[bundle_name].asset_single[s] = request.asset;
                                }
                            }
                            foreach (var s in asset_subs_to_load)
                            {
                                var request = asset_name_to_request[s];
                                if (request.allAssets != null)
                                {
                                    data[bundle_name].asset_with_subs[s] = request.allAssets;
                                }
                            }
                            Log.Write("[{0}] Unpacking from requests finished {1}", Time.renderedFrameCount, Time.realtimeSinceStartup - t1);
                        }
                        Log.Write("[{0}] Total time to load {1}", Time.renderedFrameCount, Time.realtimeSinceStartup - load_timer);

                        break;

                    // Loads one name per frame with synchronous calls: three names take at least
                    // three frames before func runs, even if some were already cached, because the
                    // yield is outside the cache check.
                    case "sync_one_per_frame":
                        int frame_used = 0;
                        foreach (var s in asset_names.Keys)
                        {
                            if (asset_names[s] == null)
                            {
                                if(!data[bundle_name].asset_single.ContainsKey(s))
                                {
                                    float t = Time.realtimeSinceStartup;
                                    // A null result is stored too, so a later LoadAsset for this
                                    // name returns null from the cache without asking the bundle
                                    // again.
                                    data[bundle_name].asset_single[s] = bundle.LoadAsset(s, type);
                                }
                            }
                            else
                            {
                                if(!data[bundle_name].asset_with_subs.ContainsKey(s))
                                {
                                    float t = Time.realtimeSinceStartup;
                                    data[bundle_name].asset_with_subs[s] = bundle.LoadAssetWithSubAssets(s, type);
                                }
                            }
                            frame_used++;
                            yield return 0;
                        }
                        break;
                }
            }

            // Exceptions thrown by the caller's callback are logged so that they do not end the
            // coroutine with an error.
            try
            {
            if (func != null)
                func.Invoke(bundle_name);
            }
            catch(Exception e)
            {
                Log.Write(e.Message);
            }
        }

        /// <summary>
        /// Same flow as LoadBundleProcessSync using only one-at-a-time async requests. It differs
        /// in that a download always replaces the data entry, even one another call filled
        /// meanwhile.
        /// </summary>
        IEnumerator LoadBundleProcessAsync(string bundle_name, Dictionary<string, string> asset_names, System.Type type, System.Action<string> func, int bundle_version)
        {
            Log.Write("load_bundle_async = {0}", bundle_name);
            AssetBundle bundle = null;
            if (data.ContainsKey(bundle_name) && data[bundle_name].bundle != null)
            {
                bundle = data[bundle_name].bundle;
            }
            else
            {
                string url = GameCore.Data.AppplicationData.server_assets + bundle_name;
                var www = WWW.LoadFromCacheOrDownload(url, bundle_version);
                if(!www.isDone)
                    yield return www;

                if (string.IsNullOrEmpty(www.error))
                {
                    bundle = www.assetBundle;
                }
                else
                {
                    Debug.Log(www.error + " [" + url + "]");
                }
                www.Dispose();

                // Written even when the download failed, with a null bundle, and this replaces any
                // existing DataToken along with its cached assets.
                data[bundle_name] = new DataToken();
                data[bundle_name].bundle = bundle;
            }

            // A null bundle skips loading, and func still runs at the end.
            if (data.ContainsKey(bundle_name) && data[bundle_name].bundle != null)
            {
                List<string> asset_to_load = new List<string>();
                List<string> asset_subs_to_load = new List<string>();
                List<AssetBundleRequest> request_to_perform = new List<AssetBundleRequest>();
                Dictionary<string, AssetBundleRequest> asset_name_to_request = new Dictionary<string, AssetBundleRequest>();

                foreach (var s in asset_names.Keys)
                {
                    if (asset_names[s] == null)
                    {
                        if(!data[bundle_name].asset_single.ContainsKey(s))
                        {
                            asset_to_load.Add(s);
                            var request = bundle.LoadAssetAsync(s, type);
                            // Waits for this request before the next name is started.
                            yield return request;
                            asset_name_to_request.Add(s, request);
                        }
                    }
                    else
                    {
                        if(!data[bundle_name].asset_with_subs.ContainsKey(s))
                        {
                            asset_subs_to_load.Add(s);
                            var request = bundle.LoadAssetWithSubAssetsAsync(s, type);
                            yield return request;
                            asset_name_to_request.Add(s, request);
                        }
                    }
                }

                // Results are copied in a second pass, after every request has completed.
                foreach (var s in asset_to_load)
                {
                    var request = asset_name_to_request[s];
                    if (request.asset != null)
                    {
                        data[bundle_name].asset_single[s] = request.asset;
                    }
                }
                foreach (var s in asset_subs_to_load)
                {
                    var request = asset_name_to_request[s];
                    if (request.allAssets != null)
                    {
                        Log.Write("texture loaded format = {0}", (request.allAssets[0] as Sprite).texture.format.ToString());
                        data[bundle_name].asset_with_subs[s] = request.allAssets;
                    }
                }
            }

            if (func != null)
                func.Invoke(bundle_name);
        }

        /// <summary>
        /// Returns true for an empty list, and false as soon as any request is unfinished.
        /// </summary>
        static bool isRequestListDone(List<AssetBundleRequest> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (!list[i].isDone)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null when the bundle is not loaded. Otherwise it returns the cached object or
        /// loads it synchronously and caches the result.
        /// </summary>
        public static T LoadAsset<T>(string bundle_name, string asset_name) where T: Object
        {
            if (data.ContainsKey(bundle_name) && data[bundle_name].bundle != null)
            {
                T result = null;
                if (data[bundle_name].asset_single.ContainsKey(asset_name))
                {
                    // The cache is keyed by name only, so an object cached under another type
                    // gives null here after the as cast, and no reload is tried.
                    result = data[bundle_name].asset_single[asset_name] as T;
                }
                else
                {
                    Log.Write("{0} Load {1}", Time.renderedFrameCount, asset_name);
                    result = data[bundle_name].bundle.LoadAsset<T>(asset_name);
                    // A null result is cached as well, so later calls do not retry the bundle.
                    data[bundle_name].asset_single[asset_name] = result;
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Unloads the cached objects for this name from both name-keyed tables and forgets them.
        /// The bundle stays loaded, so a later load can bring them back. Objects in asset_multiple
        /// are not touched.
        /// </summary>
        public static void UnloadAsset(string bundle_name, string asset_name)
        {
            Debug.LogError("bundle_name " + bundle_name);
            if (data.ContainsKey(bundle_name))
            {
                if (data[bundle_name].asset_single.ContainsKey(asset_name))
                {
                    Resources.UnloadAsset(data[bundle_name].asset_single[asset_name]);
                    data[bundle_name].asset_single.Remove(asset_name);
                }
                if (data[bundle_name].asset_with_subs.ContainsKey(asset_name))
                {
                    foreach (var o in data[bundle_name].asset_with_subs[asset_name])
                    {
                        Resources.UnloadAsset(o);
                    }
                    data[bundle_name].asset_with_subs.Remove(asset_name);
                }
            }
        }

        /// <summary>
        /// Loads every asset of type T in the bundle once and caches the array by type. It returns
        /// null when the bundle is not loaded.
        /// </summary>
        public static T[] LoadAllAssets<T>(string bundle_name) where T: Object
        {
            if (data.ContainsKey(bundle_name) && data[bundle_name].bundle != null)
            {
                T[] result = null;
                System.Type type = typeof(T);
                if (data[bundle_name].asset_multiple.ContainsKey(type))
                {
                    // The stored array was created as T[] for this same type key, so the cast gets
                    // it back.
                    result = data[bundle_name].asset_multiple[type] as T[];
                }
                else
                {
                    result = data[bundle_name].bundle.LoadAllAssets<T>();
                    data[bundle_name].asset_multiple[type] = result;
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Loads the main asset with all sub-assets on first use, then returns the first one whose
        /// name equals subasset_name and is a T. It returns null if there is no match.
        /// </summary>
        public static T LoadSubAsset<T>(string bundle_name, string asset_name, string subasset_name) where T : Object
        {
            if (data.ContainsKey(bundle_name))
            {
                T result = null;
                // This load passes no type, so every sub-asset is cached, and later calls with
                // other T values search the same array.
                if (!data[bundle_name].asset_with_subs.ContainsKey(asset_name) && data[bundle_name].bundle != null)
                {
                    var objects = data[bundle_name].bundle.LoadAssetWithSubAssets(asset_name);
                    if(objects != null)
                        data[bundle_name].asset_with_subs.Add(asset_name, objects);
                }
                if (data[bundle_name].asset_with_subs.ContainsKey(asset_name))
                {
                    foreach (var o in data[bundle_name].asset_with_subs[asset_name])
                    {
                        if (o.name == subasset_name)
                        {
                            result = o as T;
                            break;
                        }
                    }
                }
                return result;
            }

            return null;
        }

        /// <summary>
        /// Asks Unity to free assets no longer referenced. The call returns without waiting for
        /// that to finish.
        /// </summary>
        public static void UnloadUnusedAssets()
        {
            Debug.LogError("UnloadUnusedAssets ");
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Unload(true) destroys objects already loaded from the bundle as well. Removing the entry
        /// drops all its caches, so the next load goes through a download again.
        /// </summary>
        public static void UnloadBundle(string bundle_name)
        {
            Debug.LogError("bundle_name " + bundle_name);
            if (data.ContainsKey(bundle_name))
            {
                if (data[bundle_name].bundle != null)
                    data[bundle_name].bundle.Unload(true);
                data.Remove(bundle_name);
            }
        }

        /// <summary>
        /// Starts each bundle with no settings, which leaves every download on the default version.
        /// </summary>
        void LoadBundleInfo()
        {
            bundle_info = new Dictionary<string, BundleData>();
        }

        /// <summary>
        /// Counts each single-asset entry as one, and each sub-asset entry by its array length: two
        /// singles plus one entry of five sub-assets log 7. asset_multiple is not counted.
        /// </summary>
        public static void LogLoadedAssets()
        {
            int count = 0;
            foreach (var k in data.Keys)
            {
                foreach (var asset_name in data[k].asset_single.Keys)
                {
                    count++;
                }
                foreach(var asset_name in data[k].asset_with_subs.Keys)
                {
                    count += data[k].asset_with_subs[asset_name].Length;
                }
            }
            Log.Write("MemoryManager loaded resource count = {0}", count);
        }

        /// <summary>
        /// Takes the bundle name from UIArmorData.GetBundleName and loads it through the queued
        /// overload.
        /// </summary>
        public static void PreloadArmorBundle(System.Action<string> func)
        {
            // This local holds a bundle name and hides the static data field inside this method.
            var data = GameCore.UI.Maniken.UIArmorData.GetBundleName();
            LoadBundle(data, func);
        }

        /// <summary>
        /// Returns null for an unknown name, and also for an entry written after a failed download.
        /// </summary>
        public static AssetBundle GetBundle(string name)
        {
            if(data.ContainsKey(name))
                return data[name].bundle;

            return null;
        }
    }
}

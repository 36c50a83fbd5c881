/*
 * Downloads an audio clip from url on Awake and hands it to each GameObject in targets. Delay and
 * volume come from a JSON file whose URL is url with ".wav" replaced by ".txt". The clip download
 * is retried, the metadata download is tried once, and isDone turns true when the coroutine runs
 * to its end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameCore.UI.Common;
using GameCore.Common;
using MiniJSON;
using I2.Loc;
using GameCore.Data;
using UnityEngine;

namespace GameCore.Data
{
    public class TestAudioAsset : MonoBehaviour
    {
        public string url;
        public string register_by_name;
        public GameObject[] targets;

        public bool isDone;

        void Awake()
        {
            StartCoroutine(DownloadAsset());
        }

        IEnumerator DownloadAsset()
        {
            WWW www = null;          
            // Up to 10 attempts. The loop leaves on the first success; it ends the whole coroutine
            // at once on an error mentioning 404 or after the tenth failure, and isDone then stays
            // false.
            int count = 10;

            for (int i = 0; i < count; i++)
            {
                www = new WWW(url);

                yield return www;

                if (!string.IsNullOrEmpty(www.error))
                {
                    if(www.error.Contains("404") || i == count - 1)
                    {
                        Debug.Log("Error while downloading audio asset : " + url);
                        Debug.Log(www.error);
                        yield break;
                    }
                }
                else
                {
                    break;
                }
            }

            // Get the contents of the audio file
            AudioClip clip = null;

            try
            {
                // If GetAudioClip throws, the message is logged and no target is changed. The
                // metadata request still runs and isDone still becomes true.
                clip = www.GetAudioClip();
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);

                clip = null;
            }
            finally
            {
                www.Dispose();
            }

            WWW meta_www = new WWW(url.Replace(".wav", ".txt"));

            yield return meta_www;

            JSONObject metadata = null;
            if(string.IsNullOrEmpty(meta_www.error))
            {
                metadata = JSONObject.Parse(meta_www.text);

                meta_www.Dispose();
            }

            // set AudioSource components
            if (clip != null)
            {
                foreach(GameObject go in targets)
                {
                    DelayedSound audio_target = go.GetComponent<DelayedSound>();

                    if(audio_target != null)
                    {
                        // Without metadata the delay is 0 and the volume 100; the volume key is
                        // read as "volime". A DelayedSound target takes the clip through Set and
                        // skips the AudioSource and UIPlaySound checks.
                        audio_target.Set(clip, metadata == null ? 0f : (float)metadata.GetNumber("delay"), metadata == null ? 100 : metadata.GetInt("volime"));
                        continue;
                    }

                    AudioSource audio_source = go.GetComponent<AudioSource>();

                    if(audio_source != null)
                    {
                        // An object may carry both an AudioSource and a UIPlaySound, and each one
                        // found gets the clip.
                        audio_source.clip = clip;
                    }

                    // If its a NGUI audio source..
                    UIPlaySound target = go.GetComponent<UIPlaySound>();

                    if (target != null)
                    {
                        target.audioClip = clip;
                    }
                }
            }         

            isDone = true;
        }
    }
}

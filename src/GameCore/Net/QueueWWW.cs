using System;
using System.Collections.Generic;
using UnityEngine;
using GameCore.Tools;

namespace GameCore.Net
{
    /// <summary>
    /// A request that must reach the server (purchases, partner and install data): a failed try is
    /// made again after V_retry_delay seconds, up to V_attempts tries, before error is set. Requests
    /// are kept by id until disposed: while one with the same id is on its first try, GetInstance
    /// gives null; once it has failed, a new one takes over and the old one ends with its error. A
    /// null id is never shared. The session id goes with each request.
    /// </summary>
    public class QueueWWW : IDisposable
    {
        public static float V_retry_delay = 5f;
        public static int V_attempts = 3;

        static readonly List<QueueWWW> instances = new List<QueueWWW>();

        /// <summary>
        /// Requests made and not yet disposed.
        /// </summary>
        public static int DownloadInQueue
        {
            get
            {
                return instances.Count;
            }
        }

        readonly string id;
        readonly string url;
        readonly WWWForm form;
        WWW www;
        int failures = 0;
        float retry_time;
        bool is_replaced = false;
        bool is_finished = false;
        string last_error;
        string result_text = string.Empty;
        string result_error;

        public static QueueWWW GetInstance(string id, string url)
        {
            return GetInstance(id, url, null);
        }

        public static QueueWWW GetInstance(string id, string url, WWWForm form)
        {
            if (id != null)
            {
                foreach (QueueWWW q in instances)
                {
                    if (q.id == id && q.processing)
                    {
                        if (q.failures == 0)
                        {
                            return null;
                        }
                        q.is_replaced = true;
                    }
                }
            }
            QueueWWW request = new QueueWWW(id, url, form);
            instances.Add(request);
            return request;
        }

        QueueWWW(string id, string url, WWWForm form)
        {
            this.id = id;
            this.url = JSONWWW.UrlFinalizer(url);
            this.form = form;
            Begin();
        }

        void Begin()
        {
            www = (form == null) ? new WWW(url) : new WWW(url, form);
        }

        /// <summary>
        /// Read by the caller each frame; it also moves the tries on.
        /// </summary>
        public bool processing
        {
            get
            {
                if (is_finished)
                {
                    return false;
                }
                if (is_replaced)
                {
                    if (www != null)
                    {
                        www.Dispose();
                        www = null;
                    }
                    Finish(null, last_error ?? "Replaced by a newer request");
                    return false;
                }
                if (www == null)
                {
                    if (Time.realtimeSinceStartup >= retry_time)
                    {
                        Begin();
                    }
                    return true;
                }
                if (!www.isDone)
                {
                    return true;
                }
                if (string.IsNullOrEmpty(www.error))
                {
                    Finish(www.text, null);
                    return false;
                }
                last_error = www.error;
                failures++;
                www.Dispose();
                www = null;
                if (failures >= V_attempts)
                {
                    Finish(null, last_error);
                    return false;
                }
                Log.Write("QueueWWW {0}: try {1} failed ({2}), again in {3} s", id, failures, last_error, V_retry_delay);
                retry_time = Time.realtimeSinceStartup + V_retry_delay;
                return true;
            }
        }

        void Finish(string text, string error)
        {
            is_finished = true;
            result_text = text ?? string.Empty;
            result_error = error;
        }

        public string text
        {
            get
            {
                return result_text;
            }
        }

        public string error
        {
            get
            {
                return result_error;
            }
        }

        public void Dispose()
        {
            if (www != null)
            {
                www.Dispose();
                www = null;
            }
            is_finished = true;
            instances.Remove(this);
        }
    }
}

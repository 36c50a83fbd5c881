using System;
using UnityEngine;

namespace GameCore.Net
{
    /// <summary>
    /// A plain request whose reply the caller reads itself (text, error). The URL is used as given,
    /// so callers pass it through JSONWWW.UrlFinalizer first. With a form it is a POST.
    /// </summary>
    public class ManagedWWW : IDisposable
    {
        readonly WWW www;

        public ManagedWWW(string url)
        {
            www = new WWW(url);
        }

        public ManagedWWW(string url, WWWForm form)
        {
            www = new WWW(url, form);
        }

        public bool processing
        {
            get
            {
                return !www.isDone;
            }
        }

        public string text
        {
            get
            {
                return www.text;
            }
        }

        public string error
        {
            get
            {
                return www.error;
            }
        }

        public void Dispose()
        {
            www.Dispose();
        }
    }
}

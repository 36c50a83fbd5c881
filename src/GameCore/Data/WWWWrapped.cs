/*
 * Handle over ImageStorage for one URL: the constructor registers the URL with
 * ImageStorage.AddTexture, and isDone and texture look that URL up on each read. Dispose does
 * nothing.
 */
using System;
using UnityEngine;

namespace GameCore.Data
{
    public class WWWWrapped : IDisposable
    {    
        string url;

        public WWWWrapped(string url)
        {
            this.url = url;

            ImageStorage.AddTexture(url);            
        }

        public bool isDone
        {
            get
            {
                return ImageStorage.IsDone(url);
            }
        }

        public Texture2D texture
        {
            get
            {
                return ImageStorage.GetTexture(url);
            }
        }

        public void Dispose()
        {

        }
    }
}

/*
 * Downloads a texture from url on Awake with the same retry rules as the audio loader and assigns
 * it to each target's UITexture and UI2DSprite. isDone is cleared at the start and set only when
 * the coroutine reaches its end.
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
    public class TestImageAsset : MonoBehaviour
    {
        public string url;
        public GameObject[] targets;

        public bool isDone;

        void Awake()
        {
            StartCoroutine(DownloadAsset());           
        }

        IEnumerator DownloadAsset()
        {
            WWW www = null;
            int count = 10;
            isDone = false;

            // At most 10 tries. An error containing "404", or a failure on the last try, ends the
            // coroutine with isDone still false.
            for (int i = 0; i < count; i++)
            {
                www = new WWW(url);
                yield return www;

                if (!string.IsNullOrEmpty(www.error))
                {
                    if(www.error.Contains("404") || i == count - 1)
                    {
                        Debug.Log("Error while downloading texture asset : " + url);
                        Debug.Log(www.error);
                        yield break;
                    }
                }
                else
                {
                    break;
                }
            }

            Texture2D texture = null;
            // A UnityException while reading the texture is logged and leaves every target
            // unchanged, though isDone still becomes true.
            try
            {
                texture = www.texture;
            }
            catch(UnityEngine.UnityException e)
            {
                Debug.Log(e.Message);
                texture = null;
            }
            finally
            {
                www.Dispose();
            }

            Sprite sprite = null;
            if (texture != null)
            {
                foreach (GameObject go in targets)
                {
                    UITexture image = go.GetComponent<UITexture>();

                    if (image != null)
                    {
                        image.mainTexture = texture;
                    }

					UI2DSprite tex_2d = go.GetComponent<UI2DSprite>();
					if (tex_2d != null)
					{
						// One sprite covering the whole texture, with its pivot at the
						// bottom-left, is created for the first UI2DSprite found and shared by all
						// later ones.
						if (sprite == null)
						{
							sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
						}
						
						tex_2d.sprite2D = sprite;
					}
                }
            }

            isDone = true;
        }
    }
}

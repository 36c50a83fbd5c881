/*
 * Provides static helpers for BB-code style text: bullet markers, a case-insensitive lookup from
 * color name to hex, smile tags and remote images. Each image tag that is not a preloaded icon
 * gets one shared imageLoaderClass. Setting the loader's url registers the tag and starts
 * ProcessLoadImage on the inst component; the WWW result becomes a sprite that is pushed to every
 * waiting UI2DSprite. Every five seconds Update asks each registered loader to check itself. A
 * loaded image whose targets have all been destroyed, and that has been idle for over 90 seconds,
 * frees its texture and leaves the shared tables, which are static and so shared by all
 * components.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GameCore.Data;

namespace GameCore.Tools.FENNOVO
{

    public class FENNOVO_BBcodes : MonoBehaviour
    {
        public const string chSpace = "  ";
        public const string chFigureSpace = "~";
        private static FENNOVO_BBcodes instValue;

        public static string bulletValue = "  •  ";                                                                        // символ bullets (окроглые точки для списка)
        /// <summary>
        /// Swaps each double space for "~", so "  •  " becomes "~•~".
        /// </summary>
        public static string bullet
        {
            get
            {
                return bulletValue.Replace(chSpace, chFigureSpace);
            }
        }
        public const float bulletSpaces = 40;                                                                               // кол-во пробелов в красной строке
        public const int bulletLineSpaces = 12;                                                                             // кол-во пробелов в красной строке

        /// <summary>
        /// The keys mix casing. GetHtmlColorByName compares them case-insensitively, but direct
        /// indexing would not. Values are six hex digits without a leading '#'.
        /// </summary>
        static Dictionary<string, string> dictOfColors = new Dictionary<string, string>
        {
            { "aliceblue", "F0F8FF" },
            { "antiquewhite", "FAEBD7" },
            { "aqua", "00FFFF" },
            { "Aquamarine", "7FFFD4" },
            { "Azure", "F0FFFF" },
            { "Beige", "F5F5DC" },
            { "Bisque", "FFE4C4" },
            { "Black", "000000" },
            { "BlanchedAlmond", "FFEBCD" },
            { "BlueViolet", "8A2BE2" },
            { "Brown", "A52A2A" },
            { "BurlyWood", "DEB887" },
            { "CadetBlue", "5F9EA0" },
            { "Chartreuse", "7FFF00" },
            { "Chocolate", "D2691E" },
            { "Coral", "FF7F50" },
            { "CornflowerBlue", "6495ED" },
            { "Cornsilk", "FFF8DC" },
            { "Crimson", "DC143C" },
            { "Cyan", "00FFFF" },
            { "DarkBlue", "00008B" },
            { "DarkCyan", "008B8B" },
            { "DarkGoldenRod", "B8860B" },
            { "DarkGray", "A9A9A9" },
            { "DarkGreen", "006400" },
            { "DarkKhaki", "BDB76B" },
            { "DarkMagenta", "8B008B" },
            { "DarkOliveGreen", "556B2F" },
            { "DarkOrange", "FF8C00" },
            { "DarkOrchid", "9932CC" },
            { "DarkRed", "8B0000" },
            { "DarkSalmon", "E9967A" },
            { "DarkSeaGreen", "8FBC8F" },
            { "DarkSlateBlue", "483D8B" },
            { "DarkSlateGray", "2F4F4F" },
            { "DarkTurquoise", "00CED1" },
            { "DarkViolet", "9400D3" },
            { "DeepPink", "9400D3" },
            { "DeepSkyBlue", "00BFFF" },
            { "DimGray", "696969" },
            { "DodgerBlue", "1E90FF" },
            { "FireBrick", "B22222" },
            { "FloralWhite", "FFFAF0" },
            { "ForestGreen", "228B22" },
            { "Fuchsia", "FF00FF" },
            { "Gainsboro", "DCDCDC" },
            { "GhostWhite", "F8F8FF" },
            { "Gold", "FFD700" },
            { "GoldenRod", "DAA520" },
            { "Gray", "808080" },
            { "Green", "008000" },
            { "GreenYellow", "ADFF2F" },
            { "HoneyDew", "F0FFF0" },
            { "HotPink", "FF69B4" },
            { "IndianRed", "CD5C5C" },
            { "Indigo", "4B0082" },
            { "Ivory", "FFFFF0" },
            { "Khaki", "F0E68C" },
            { "Lavender", "E6E6FA" },
            { "LavenderBlush", "FFF0F5" },
            { "LawnGreen", "7CFC00" },
            { "LemonChiffon", "FFFACD" },
            { "LightBlue", "ADD8E6" },
            { "LightCoral", "F08080" },
            { "LightCyan", "E0FFFF" },
            { "LightGoldenRodYellow", "FAFAD2" },
            { "LightGray", "D3D3D3" },
            { "LightGreen", "90EE90" },
            { "LightPink", "FFB6C1" },
            { "LightSalmon", "FFA07A" },
            { "LightSeaGreen", "20B2AA" },
            { "LightSkyBlue", "87CEFA" },
            { "LightSlateGray", "778899" },
            { "LightSteelBlue", "B0C4DE" },
            { "LightYellow", "FFFFE0" },
            { "Lime", "00FF00" },
            { "LimeGreen", "32CD32" },
            { "Linen", "FAF0E6" },
            { "Magenta", "FF00FF" },
            { "Maroon", "800000" },
            { "MediumAquaMarine", "66CDAA" },
            { "MediumBlue", "0000CD" },
            { "MediumOrchid", "BA55D3" },
            { "MediumPurple", "9370DB" },
            { "MediumSeaGreen", "3CB371" },
            { "MediumSlateBlue", "7B68EE" },
            { "MediumSpringGreen", "00FA9A" },
            { "MediumTurquoise", "48D1CC" },
            { "MediumVioletRed", "C71585" },
            { "MidnightBlue", "191970" },
            { "MintCream", "F5FFFA" },
            { "MistyRose", "FFE4E1" },
            { "Moccasin", "FFE4B5" },
            { "NavajoWhite", "FFDEAD" },
            { "Navy", "000080" },
            { "OldLace", "FDF5E6" },
            { "Olive", "808000" },
            { "OliveDrab", "6B8E23" },
            { "Orange", "FFA500" },
            { "OrangeRed", "FF4500" },
            { "Orchid", "DA70D6" },
            { "PaleGoldenRod", "EEE8AA" },
            { "PaleGreen", "98FB98" },
            { "PaleTurquoise", "AFEEEE" },
            { "PaleVioletRed", "DB7093" },
            { "PapayaWhip", "FFEFD5" },
            { "PeachPuff", "FFDAB9" },
            { "Peru", "CD853F" },
            { "Pink", "FFC0CB" },
            { "Plum", "DDA0DD" },
            { "PowderBlue", "B0E0E6" },
            { "Purple", "800080" },
            { "RebeccaPurple", "663399" },
            { "Red", "FF0000" },
            { "RosyBrown", "BC8F8F" },
            { "RoyalBlue", "4169E1" },
            { "SaddleBrown", "8B4513" },
            { "Salmon", "FA8072" },
            { "SandyBrown", "F4A460" },
            { "SeaGreen", "2E8B57" },
            { "SeaShell", "FFF5EE" },
            { "Sienna", "A0522D" },
            { "Silver", "C0C0C0" },
            { "SkyBlue", "87CEEB" },
            { "SlateBlue", "6A5ACD" },
            { "SlateGray", "708090" },
            { "Snow", "FFFAFA" },
            { "SpringGreen", "00FF7F" },
            { "SteelBlue", "4682B4" },
            { "Tan", "D2B48C" },
            { "Teal", "008080" },
            { "Thistle", "D8BFD8" },
            { "Tomato", "FF6347" },
            { "Turquoise", "40E0D0" },
            { "Violet", "EE82EE" },
            { "Wheat", "F5DEB3" },
            { "White", "FFFFFF" },
            { "WhiteSmoke", "F5F5F5" },
            { "Yellow", "FFFF00" },
            { "YellowGreen", "9ACD32" },

        };

        /// <summary>
        /// Built on the first lookup. The table never changes afterwards, so the cached copy stays
        /// in step.
        /// </summary>
        static string[] dictOfColors_keys = null;

        public static FENNOVO_BBcodes inst                                                                          // Instance of this class
        {
            get
            {
                // Resolved lazily from the ActionManager object and null if no FENNOVO_BBcodes is
                // attached there.
                if (instValue == null) instValue = GameCore.Common.ActionManager.Instance.gameObject.GetComponent<FENNOVO_BBcodes>();
                return instValue;
            }
        }

        /// <summary>
        /// Parallel lists: the sprite at index i belongs to the tag at the same index. The icon
        /// lists pair up the same way.
        /// </summary>
        public List<Sprite> listSmilesSprites = new List<Sprite>();                                             // список загружаемых спрайтов для смайлов
        public List<string> listSmilesTags = new List<string>();                                                // список тегов загружаемых спрайтов для смайлов
        public List<char> listSmilesTagsChars = new List<char>();                                               // список первых символав тегов загружаемых спрайтов для смайлов
        /// <summary>
        /// Guards the one-time build in CheckSmileChar.
        /// </summary>
        bool isCheckSmileCharInited = false;

        public List<Sprite> listIconsSprites = new List<Sprite>();                                              // список загружаемых спрайтов для иконок
        public List<string> listIconsTags = new List<string>();                                                 // список тегов загружаемых спрайтов для иконок

        /// <summary>
        /// One loader per image tag, shared by all components. dictImageLoadersKeys mirrors the
        /// keys so that Update can walk them by index while entries are being removed.
        /// </summary>
        static Dictionary<string, imageLoaderClass> dictImageLoaders = new Dictionary<string, imageLoaderClass>();
        static List<string> dictImageLoadersKeys = new List<string>();

        /// <summary>
        /// Counts down in Update, and the unloading pass runs each time it reaches zero.
        /// </summary>
        float unloadTimer = unloadTimerMaxValue;                                                                // таймер выгрузки ресурсов
        const float unloadTimerMaxValue = 5f;                                                                   // таймер выгрузки ресурсов в секундах

        /// <summary>
        /// Matches either form of the bullet, the one with '~' or the one with the original spaces.
        /// </summary>
        public static bool CheckBulletInText(string text)
        {
            return text.IndexOf(bullet) >= 0 || text.IndexOf(bulletValue) >= 0;                                 // если есть пустой bullet, то будет True
        }

        /// <summary>
        /// A linear, culture-sensitive, case-insensitive scan, so "RED" finds "Red". Unknown names
        /// and null give null.
        /// </summary>
        public static string GetHtmlColorByName(string colorName)
        {
            if (dictOfColors_keys == null)
            {
                dictOfColors_keys = new string[dictOfColors.Keys.Count];
                dictOfColors.Keys.CopyTo(dictOfColors_keys, 0);                                                 // кэшируем набор ключей типа цветов
            }
            for (int i = 0; i < dictOfColors_keys.Length; i++)                                                  // проверяем все типы цветов
            {
                if (string.Compare(colorName, dictOfColors_keys[i], true) == 0)                                 // если совпадает с указанным названием типа цвета, то значит наш ключ уже правильный
                {
                    return dictOfColors[dictOfColors_keys[i]];
                }
            }
            return null;
        }

        /// <summary>
        /// Goes through inst, so it needs a FENNOVO_BBcodes on the ActionManager object. Returns
        /// true as soon as any non-empty smile tag appears in the text.
        /// </summary>
        public static bool CheckSmiles(string text)
        {
            for (int i = 0; i < inst.listSmilesTags.Count; i++)
            {
                if (inst.listSmilesTags[i].Length >= 1)                                                         // пустые теги пропускаем
                {
                    if (text.IndexOf(inst.listSmilesTags[i]) >= 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Preloaded icons are assigned at once. Any other tag is fetched from the image server,
        /// and the sprite is filled when that load completes, or immediately if it already has.
        /// </summary>
        public void LoadImageToSprite(UI2DSprite sprObject, string strImageTag)
        {
            if (listIconsTags.Contains(strImageTag))
            {
                sprObject.sprite2D = listIconsSprites[listIconsTags.IndexOf(strImageTag)];
            }
            else
            {
                // загружаем текстуру
                if (!dictImageLoaders.ContainsKey(strImageTag))
                {
                    // The loader is stored before url is set, because the url setter starts the
                    // download coroutine.
                    dictImageLoaders.Add(strImageTag, new imageLoaderClass());
                    dictImageLoaders[strImageTag].url = strImageTag;
                }
                dictImageLoaders[strImageTag].AddSpriteObj(sprObject);
            }
        }

        public void LoadImage(string strImageTag)
        {
            // Starts a download with no target sprite. Icon tags need no download.
            if (!listIconsTags.Contains(strImageTag))
            {
                // загружаем текстуру
                if (!dictImageLoaders.ContainsKey(strImageTag))
                {
                    dictImageLoaders.Add(strImageTag, new imageLoaderClass());
                    dictImageLoaders[strImageTag].url = strImageTag;
                }
            }
        }

        public bool CheckSpriteLoaded(string strImageTag)
        {
            if (dictImageLoaders.ContainsKey(strImageTag))
            {
                // A tag with a loader reports whether its download has finished. An icon tag never
                // gets a loader, so it always gives false here.
                return dictImageLoaders[strImageTag].isReady;
            }
            else
            {
                // An unknown tag starts its download and counts as not loaded yet.
                LoadImage(strImageTag);
                return false;
            }
        }

        public void LoadSmile(UI2DSprite sprObject, string strImageTag)
        {
            if (listSmilesTags.Contains(strImageTag))
            {
                sprObject.sprite2D = listSmilesSprites[listSmilesTags.IndexOf(strImageTag)];
            }
            else
            {
                // An unknown tag clears the sprite rather than keeping the old image.
                sprObject.sprite2D = null;
            }
        }

        public bool CheckSmileChar(char tChar)
        {
            // The first-character set is built once, so tags added later are not seen. Empty tags
            // are skipped, because tStr[0] is read.
            if (!isCheckSmileCharInited)
            {
                foreach (string tStr in listSmilesTags)
                {
                    if (tStr.Length >= 1 && !listSmilesTagsChars.Contains(tStr[0]))
                    {
                        listSmilesTagsChars.Add(tStr[0]);
                    }
                }
                isCheckSmileCharInited = true;
            }
            // Example: the tags ":)" and ":(" share one first character, so the set holds just
            // ':'.
            return listSmilesTagsChars.Contains(tChar);
        }

        void Update()
        {
            // With the 5 s period, a loader idle past 90 s is freed between 90 and 95 s after its
            // last trigger.
            unloadTimer -= Time.deltaTime;
            if (unloadTimer <= 0)
            {
                unloadTimer = unloadTimerMaxValue;
                if (dictImageLoadersKeys.Count > 0)
                {
                    // Walks backwards because CheckUnloading and the branch below can remove the
                    // current key, which would otherwise make the loop skip the next one.
                    for (int i = dictImageLoadersKeys.Count - 1; i >= 0; i--)
                    {
                        string ttUrl = dictImageLoadersKeys[i];
                        if (dictImageLoaders.ContainsKey(ttUrl))
                        {
                            dictImageLoaders[ttUrl].CheckUnloading();
                        }
                        else
                        {
                            LogError("Not such key in dictionary: " + ttUrl);
                            dictImageLoadersKeys.Remove(ttUrl);
                        }
                    }
                }
            }
        }

        //**********************************************************************************************
        public class imageLoaderClass
        {
            string urlValue;
            string key;

            /// <summary>
            /// Refreshed when a new target is added, on load, while the download is pending, and
            /// while any target is still alive.
            /// </summary>
            public DateTime dateOfLastTrigger;
            public bool isReady = false;                                                        // загрузили (а) картинку (нет)
            Sprite loadedSprite;                                                                // загруженный спрайт
            List<UI2DSprite> listOfSprites = new List<UI2DSprite>();                           // список объектов, которым нужно отобразить этот спрайт

            public void AddSpriteObj(UI2DSprite sprObj)
            {
                // Null and repeated targets are ignored, so each sprite is filled only once.
                if (sprObj == null) return;
                if (listOfSprites.Contains(sprObj)) return;
                listOfSprites.Add(sprObj);
                if (isReady)
                {
                    sprObj.sprite2D = loadedSprite;
                }
                dateOfLastTrigger = DateTime.Now;
            }

            public string url
            {
                get{ return urlValue;}
                // Each set registers the tag and starts one more download, so url is set exactly
                // once, right after the loader is created. The full address is the server_images
                // prefix plus the tag.
                set
                {
                    key = value;
                    urlValue = AppplicationData.server_images + key;
                    FENNOVO_BBcodes.dictImageLoadersKeys.Add(key);
                    FENNOVO_BBcodes.inst.StartCoroutine(FENNOVO_BBcodes.inst.ProcessLoadImage(this));
                }
            }

            public void SpriteLoaded(Texture2D img)
            {
                isReady = true;
                Texture2D tTexture = img;

                // The sprite covers the whole texture, with its pivot at the bottom-left corner.
                loadedSprite = Sprite.Create(tTexture, new Rect(0, 0, tTexture.width, tTexture.height), Vector2.zero);
                dateOfLastTrigger = DateTime.Now;

                foreach (UI2DSprite tSpr in listOfSprites)
                {
                    // Destroyed targets compare equal to null in Unity and are skipped.
                    if (tSpr == null) continue;
                    tSpr.sprite2D = loadedSprite;
                }
            }

            public void CheckUnloading()
            {
                // A pending download is never unloaded, and its timestamp keeps moving, so the 90
                // s count starts only after loading.
                if (!isReady)
                {
                    dateOfLastTrigger = DateTime.Now;
                    return;
                }
                else
                {
                    if ((DateTime.Now - dateOfLastTrigger).TotalSeconds > 90)
                    {
                        bool noObjs = true;
                        // Any target that is still alive postpones unloading by another 90 s.
                        foreach (UI2DSprite tSpr in listOfSprites)
                        {
                            if (tSpr != null)
                            {
                                noObjs = false;
                                dateOfLastTrigger = DateTime.Now;
                                break;
                            }
                        }
                        if (noObjs)
                        {
                            // All targets are gone, so the texture and sprite are destroyed and
                            // the tag is dropped. A later request downloads it again.
                            listOfSprites.Clear();
                            if (loadedSprite != null)
                            {
                                Destroy(loadedSprite.texture);
                                Destroy(loadedSprite);
                                FENNOVO_BBcodes.dictImageLoaders.Remove(key);
                                FENNOVO_BBcodes.dictImageLoadersKeys.Remove(key);
                            }
                        }
                    }
                }
            }
        }

        public static void LogError(string text)
        {
            // Prefixes every message with the class name.
            UnityEngine.Debug.LogError("FENNOVO_BBcodes: " + text);
        }

        public IEnumerator ProcessLoadImage(imageLoaderClass imageLoader)
        {
            
            string url = imageLoader.url;
            // Progress messages also go through LogError, so they show up as errors in the
            // console.
            LogError(" ### загружаем картинку по адресу " + url);
            WWW imgRes = new WWW(url);
            // Waits for the request to finish. On success the texture it yields is passed on as is;
            // a failed request drops the loader so that a later request starts the download again.
            yield return imgRes;
            if (!string.IsNullOrEmpty(imgRes.error))
            {
                LogError("Image load failed: " + url + "    " + imgRes.error);
                // The loader's key is private, so the tag is found by matching the loader itself.
                // With no match the key is null and nothing is removed.
                string failedKey = dictImageLoaders.FirstOrDefault(p => p.Value == imageLoader).Key;
                if (failedKey != null)
                {
                    dictImageLoaders.Remove(failedKey);
                    dictImageLoadersKeys.Remove(failedKey);
                }
                yield break;
            }
            Texture2D mainTexture = imgRes.texture;
            LogError(" ### картинка загружена по адресу " + url + "    " + mainTexture.width.ToString());
            imageLoader.SpriteLoaded(mainTexture);
        }
    }

}//namespace

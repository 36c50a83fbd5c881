/*
 * Lays out a grid of gift icons and shows the gift price. Set creates frames only while there are
 * fewer frames than infos and never destroys any. It hides the surplus frames and gives each
 * visible frame its gift id, its icon and the same gold value. Clicking a frame is handled by
 * UIMailGiftFrame.
 */
using UnityEngine;
using System.Collections.Generic;
using GameCore.UI.Common;

namespace GameCore.UI.Mail
{
    public class UIMailGiftChoice : MonoBehaviour, UIRootNode
    {
        public GameObject gift_prefab;
        public GameObject gift_root;

        public UILabel gift_price;

        public class GiftInfo
        {
            public int id;
            public Texture2D icon;
        }

        private List<UIMailGiftFrame> gift_frames = new List<UIMailGiftFrame>();

        public void Set(int gold, List<GiftInfo> infos)
        {
            // Frames accumulate across calls, so a later call with fewer gifts reuses the existing
            // ones and only hides the rest.
            while (gift_frames.Count < infos.Count)
            {
                GameObject obj = NGUITools.AddChild(gift_root, gift_prefab);
                // The grid has six columns at a 65-unit pitch. Frame index 7 gets x = (7 % 6) * 65
                // = 65 and y = -(7 / 6) * 65 = -65, which puts it in the second row, second
                // column.
                obj.transform.localPosition = new Vector3((gift_frames.Count % 6) * 65, -(gift_frames.Count / 6) * 65, 0);
                gift_frames.Add(obj.GetComponent<UIMailGiftFrame>());
            }

            for (int i = 0; i < gift_frames.Count; i++ )
            {
                if (i < infos.Count)
                {
                    // Every gift frame receives the same gold price that is shown in gift_price.
                    gift_frames[i].Set(infos[i].id, infos[i].icon, gold);
                    if (!gift_frames[i].gameObject.activeSelf)
                    {
                        gift_frames[i].gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (gift_frames[i].gameObject.activeSelf)
                    {
                        gift_frames[i].gameObject.SetActive(false);
                    }
                }
            }

            gift_price.text = gold.ToString();
        }


        public void Back()
        {
        }
    }
}

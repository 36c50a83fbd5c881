/*
 * Drives one row of the clan leaderboard. Set fills in the place, name, rating and the clan's herb
 * icon, resizes the row to fit a one- or two-line name, and marks the local player's clan.
 * OnGoToClan queues a clan view request once the player has reached level 10. Update swaps in a
 * downloaded image when image_url finishes, tracks scroll distance during a press the same way the
 * player row does, and fades TA_HightLight by the result. OnEnable restores the row from
 * UIBest.Prefab_element_clan.
 */
using UnityEngine;
using GameCore.Common;
using GameCore.UI.Tooltip;
using GameCore.Data;
using GameCore.Tools.Memory;
using GameCore.Tools;

namespace GameCore.UI.Best
{
    public class UIBest_element_clan : MonoBehaviour
    {
        [HideInInspector]
        public int id;

        public UI2DSprite Img;
        public UILabel Place;
        public UILabel Name;
        public UILabel Rating;
        public UI2DSprite sprHighLight; public TweenAlpha TA_HightLight;

        UIPanel Pan;
        /// <summary>
        /// Pending image download; Update reads it once and then clears it.
        /// </summary>
        WWWWrapped image_url;
        bool is_light;
        bool is_request;
        bool is_last_state_pressed;
        float time_pressed;
        float last_pos;
        float div_pos;
        /// <summary>
        /// Scroll distance limit for a press to still count as a tap.
        /// </summary>
        const float div_pos_max = 15f;

        Transform prefab_orig;

        public void OnGoToClan()
        {
            // Below level 10 only a tooltip shows, with 10 put into the localized text; no sound
            // plays and no request follows.
            if (Player.level < 10)
            {
                UITooltip.Show(string.Format(I2.Loc.ScriptLocalization.Get("clan_not_available_until_10"), 10));
                return;
            }

            AudioManager.PlaySound(AudioManager.SoundList.LinkClick);               

            // Queues a clan view for this row's id.
            ActionManager.RequestClass_add(ActionManager.RequestTypes.ClanShow, id);

            Debug.Log("OnGoToClan(); ====");
        }

        public void GoToClan()
        {
            if (div_pos >= div_pos_max) return;
        }

        public void Set
        (
            int set_id,
            int place,
            string name,
            int rating) { Set(set_id, place, name, rating, null, false, 0); }

        public void Set
        (
            int set_id,
            int place,
            string name,
            int rating,
            WWWWrapped Url) { Set(set_id, place, name, rating, Url, false, 0); }

        public void Set
        (
            int set_id,
            int place,
            string name,
            int rating,
            WWWWrapped Url,
            bool me,
            int herb_id
        )
        {
            if (me)
            {
                Debug.Log("UIBest.CenterElement = transform");
                UIBest.CenterElement = transform;
            }

            // The static highlight sprite shows only on the local clan's row.
            GeneralPrefs.SetObjActive(sprHighLight.gameObject, me);
                       
            // The icon is chosen by herb_id from IconCollection; the shorter overloads pass 0.
            Img.sprite2D = Tools.Memory.IconCollection.GetClanHerb( herb_id );

            // Only the &quot; entity is turned back into a quote mark. A null name throws here.
            name = name.Replace( "&quot;", "\"" );

            // Dark grey for other clans, pale yellow for the local clan.
            Color col_1 = new Vector4(0.05f, 0.05f, 0.05f, 1f); // серый цвет
            if (me) col_1 = new Vector4(0.96f, 0.94f, 0.57f, 1f);

            id = set_id;
            Place.text = place.ToString();            
            Name.text = name;            
            Rating.text = rating.ToString();

            // A name label taller than 30 is treated as wrapped: the row widget becomes 40 high
            // and its background 78, otherwise they become 30 and 68. Either way the background
            // stays 38 taller than the row.
            if (Name.height > 30)
            {
                Name.transform.parent.parent.GetComponent<UIWidget>().height = 40;
                Name.transform.parent.parent.Find("background").GetComponent<UIWidget>().height = 78;
            }
            else
            {
                Name.transform.parent.parent.GetComponent<UIWidget>().height = 30;
                Name.transform.parent.parent.Find("background").GetComponent<UIWidget>().height = 68;
            }

            // Recentres the background after the resize.
            Name.transform.parent.parent.Find("background").transform.localPosition = Vector3.zero;
        }

        void Update()
        {
            // Runs once per download: the wrapper is disposed and set to null right after its
            // texture is read.
            if( image_url != null && image_url.isDone == true )
            {
                if (Img.gameObject.activeSelf == true)
                    Img.gameObject.SetActive(true);

                Texture2D texture = image_url.texture;

                image_url.Dispose();
                image_url = null;

                // The sprite covers the whole texture, with its pivot at the bottom-left corner.
                Img.sprite2D = Sprite.Create(texture, new Rect(0f, 0f, (float)texture.width, (float)texture.height), Vector2.zero);
            }

            if (Pan == null)
            {
                // The grandparent panel, whose clip offset moves when the list scrolls.
                Pan = transform.parent.parent.GetComponent<UIPanel>();
            }


            // A release with no touch and no mouse button resets the press tracking.
            if (Input.touchCount == 0 && !Input.GetMouseButton(0))
            {
                div_pos = 0f;
                is_last_state_pressed = false;
                is_light = false;
            }

            if (is_last_state_pressed)
            {
                // While a press is tracked, scroll adds up here. Over 15 units drops the
                // highlight; a hold over 0.35 s without that much scroll lights it.
                div_pos += Mathf.Abs(last_pos - Pan.clipOffset.y);
                last_pos = Pan.clipOffset.y;
                if (div_pos > div_pos_max)
                {
                    is_light = false;
                }
                else
                if (Time.time - time_pressed > 0.35f)
                {
                    is_light = true;
                }
            }

            if (is_light || is_request)
            {
                // Called every frame without checking the tween's current position, unlike the
                // player row.
                TA_HightLight.PlayForward();
            }
            else
            {
                TA_HightLight.PlayReverse();
            }
        }

        void OnEnable()
        {
            if (prefab_orig == null)
                prefab_orig = ActionManager.Instance.State.GetSceneComponent<UIBest>().Prefab_element_clan.transform;

            // если префаб не null, и если префаб не является тем же, что и есть у объекта
            if (prefab_orig != null && prefab_orig != this)
            {
                // Restores this clone from the clan row prefab.
                Tools.PrefabRestorator.RestoreClone(prefab_orig.transform, transform);
            }
        }
    }
}

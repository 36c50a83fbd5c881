/*
 * Drives one row of the player leaderboard. Set fills in the place, name, rating and avatar, and
 * marks the local player's row. GoToPlayer opens that player's profile on a tap, and Update tells
 * a tap from a scroll drag. Update adds up how far the parent panel's clip offset moves while the
 * button is held. That running distance, div_pos, both gates GoToPlayer and decides whether the
 * press tint TA_pressed fades in. OnDisable and OnEnable reset the tween and restore the row from
 * the list's prefab, so a reused row starts clean.
 */
using UnityEngine;
using GameCore.Common;
using GameCore.UI.Common;
using GameCore.UI.Tooltip;
using GameCore.Data;

namespace GameCore.UI.Best
{
    public class UIBest_element : MonoBehaviour
    {
        [HideInInspector]
        public int id;

        public UILabel Place;
        public UILabel Name;
        public UILabel Rating;
        public UIButton Btn;
        public UI2DSprite TA_HightLight;  public TweenAlpha TA_pressed;
        
        public UI2DSprite icon;

        public TweenPosition push_effect;

        int V_place;
        /// <summary>
        /// Read-only view of the place last passed to Set.
        /// </summary>
        public int V_place_sv { get { return V_place; } }

        UIPanel Pan;
        bool is_light;
        bool is_request;
        bool is_last_state_pressed;
        float time_pressed;
        float last_pos;
        /// <summary>
        /// Total vertical scroll since the press started; at 15 or more the press counts as a drag,
        /// not a tap.
        /// </summary>
        float div_pos;
        const float div_pos_max = 15f;

        Transform prefab_orig;

        public void GoToPlayer()
        {
            // Ignores a release that ended a scroll. For example, if the list moved 6 and then 10
            // units while held, div_pos is 16 and nothing opens. Exactly 15 already blocks here,
            // while Update only drops the tint above 15.
            if (div_pos >= div_pos_max) return;

            AudioManager.PlaySound(AudioManager.SoundList.LinkClick);

            Debug.Log("переходим к игроку с ID " + id.ToString());
            if (id != 0)
            {
                // The shop view is switched out of own-shop mode before the profile request is
                // queued.
                ActionManager.Instance.State.GetSceneComponent<UI.ShopMain.UIShopMain>().IsMyShop = false;
                ActionManager.RequestClass_add(ActionManager.RequestTypes.OtherProfile, id);
            }
            // Set even when id is 0, so the row still shows the pressed tint and the push
            // animation.
            is_request = true;

            // Rewinds the push tween so it replays from the start on every tap.
            push_effect.tweenFactor = 0f;
            push_effect.PlayForward();
        }

        public void Set
        (   
            int set_id,
            int place,
            string name,
            int rating,
            string avatar_str,
            bool me
        )
        {
            // The local player's row is registered as UIBest.CenterElement.
            if (me)
                UIBest.CenterElement = transform;

            ActionManager.Instance.State.TUT_Mnaiken.GetSmallAvatar(icon, avatar_str);


            Color col_stain = new Color32(209, 168, 83, 255); // ярко-золотистый цвет
            Color col_1 = me ? new Color32(254, 228, 134, 255) : new Color32(209, 168, 83, 255); // желтый цвет
            Color col_2 = new Color32(0, 0, 0, 255); // черный цвет

            id = set_id;
            Place.text = place.ToString();
            Place.color = col_1;

            if (me)
            {
                // For the local player the name argument is ignored: the saved player name shows
                // if there is one, otherwise the localized word for "you".
                Name.text = Data.Player.is_saved_player ? Data.Player.player_name : I2.Loc.ScriptLocalization.main_you;   // "Ты";
            }
            else
            {
                Name.text = name;
            }

            Name.GetComponent<UIButton>().defaultColor = col_2;
            // The local player's own name button is switched off, so it takes no clicks.
            if (me) Name.GetComponent<UIButton>().enabled = false;

            Rating.text = rating.ToString();
            Rating.color = col_2;
            V_place = place;

            TA_HightLight.gameObject.SetActive(me);
        }

        void Update()
        {
            if (Pan == null)
            {
                // Looked up lazily from the grandparent; this is the panel whose clip offset moves
                // when the list scrolls.
                Pan = transform.parent.parent.GetComponent<UIPanel>();
            }

            // Only the first pressed frame records the start time and scroll offset; later pressed
            // frames leave them as they are.
            if (Btn.state == UIButtonColor.State.Pressed && !is_last_state_pressed)
            {
                is_last_state_pressed = true;
                time_pressed = Time.time;
                last_pos = Pan.clipOffset.y;
            }

            // No touch and no held mouse button counts as a release and clears the press tracking
            // for the next press.
            if (Input.touchCount == 0 && !Input.GetMouseButton(0))
            {
                div_pos = 0f;
                is_last_state_pressed = false;
                is_light = false;
            }

            if (is_last_state_pressed)
            {
                // Adds each frame's scroll step, so back-and-forth scrolling also adds up toward
                // the limit.
                div_pos += Mathf.Abs(last_pos - Pan.clipOffset.y);
                last_pos = Pan.clipOffset.y;
                // A hold longer than 0.25 s with at most 15 units of scroll lights the row; more
                // scroll turns it off again.
                if (div_pos > div_pos_max)
                {
                    is_light = false;
                }
                else
                if (Time.time - time_pressed > 0.25f)
                {
                    is_light = true;
                }
            }

            if (is_light || is_request)
            {
                // Playing only when the tween is not already at its end keeps it from restarting
                // every frame.
                if (TA_pressed.tweenFactor != 1f)
                {
                    TA_pressed.PlayForward();
                }
            }
            else
            {
                if (TA_pressed.tweenFactor != 0f)
                {
                    TA_pressed.PlayReverse();
                }
            }
        }

        void OnDisable()
        {
            is_request = false;
            // Snaps the tint back to its start value at once, so a row shown again does not appear
            // pressed.
            TA_pressed.value = TA_pressed.from;
            TA_pressed.tweenFactor = 0f;
            TA_pressed.Sample(0f, true);
        }

        void OnEnable()
        {
            if (prefab_orig == null)
                prefab_orig = ActionManager.Instance.State.GetSceneComponent<UIBest>().Prefab_element.transform;

            // если префаб не null, и если префаб не является тем же, что и есть у объекта
            if(prefab_orig != null && prefab_orig != this)            
            {
                // Copies the state of the prefab from UIBest.Prefab_element back onto this clone
                // through Tools.PrefabRestorator.
                Tools.PrefabRestorator.RestoreClone(prefab_orig.transform, transform);
            }
        }
    }
}

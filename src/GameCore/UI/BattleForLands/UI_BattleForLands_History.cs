/*
 * Shows the clan's battle history in a scrolling window filled from three object pools. Set does
 * nothing while its GameObject is inactive and rebuilds only when the response is null, is the
 * first one, or differs from the previous one in its string form. A rebuild lays out, for each
 * castle, a castle row, one row per player and an optional capture row, using the running
 * scrollHeight as the y offset and then to size the background widget. FixedUpdate resets and
 * updates the scroll view on every fixed step for one second after each rebuild.
 */
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools.Memory;
using MiniJSON;
using I2.Loc;
using UnityEngine;

namespace GameCore.UI.BattleForLands
{
    public class UI_BattleForLands_History : MonoBehaviour
    {
        static UI_BattleForLands_History InstVal;

        public static UI_BattleForLands_History Inst
        {
            get
            {
                if (InstVal == null)
                    InstVal = UI_BattleForLands.Inst.GetComponent<UI_BattleForLands_History>();
                return InstVal;
            }
        }

        #region Элементы UI
        [SerializeField]
		GameObject           window;
        [SerializeField]
		UIScrollView         scroll;
        [SerializeField]
        UILabel labelDate, labelPlayersCounter, labelCapturedLands, labelNoHistory;

		[SerializeField]
		FENNOVO_pool_manager     poolCastle;
        [SerializeField]
		FENNOVO_pool_manager     poolPlayer;
        [SerializeField]
		FENNOVO_pool_manager     poolCaptured;
        #endregion

        #region Вспомогательные переменные
        /// <summary>
        /// NGUI color tags: the dark one for captions, the light one for values.
        /// </summary>
        const string
            colorTagDark = "[866641]",
            colorTagLight = "[c9b787]";

        /// <summary>
        /// Kept to compare by string form and skip rebuilding identical data.
        /// </summary>
        JSONObject lastResponse;
        
        /// <summary>
        /// Seconds left for FixedUpdate to keep resetting the scroll; set to 1 on each rebuild.
        /// </summary>
        float updateScrollTimer;
        /// <summary>
        /// Running y offset of the next row; after a rebuild it holds the total content height.
        /// </summary>
        float scrollHeight;
        #endregion

        public void Set(JSONObject response)
        {
            // Returns before the window is shown, so an inactive host never opens it.
            if (!gameObject.activeSelf) return;

            // A null response always rebuilds, which switches to the no-history label.
            if ((lastResponse == null) || (response == null) || (
                (string.Compare(response.ToString(), lastResponse.ToString()) != 0)
                ))
            {
                SetNull();
                lastResponse = response;

                bool isResponseNull = response == null;
                labelNoHistory.gameObject.SetActive(isResponseNull);
                labelDate.transform.parent.gameObject.SetActive(!isResponseNull);
                labelCapturedLands.transform.parent.gameObject.SetActive(!isResponseNull);
                if (isResponseNull)
                {
                    // With no history the background has a fixed height of 150.
                    labelNoHistory.transform.parent.GetComponent<UIWidget>().height = 150;
                }
                else
                {
                    labelDate.text = colorTagDark + response.GetString("date");
                    // The percent follows the count in parentheses, so a count of 12 and a percent
                    // of 40 give 12 (40%).
                    labelPlayersCounter.text = colorTagDark + ScriptLocalization.Get("Сражалось героев из нашего клана") + $": {colorTagLight}" + response.GetString("playerCount") + " (" + response.GetString("playerCountPercent") + "%)";
                    string lands = response.GetString("lands");
                    labelCapturedLands.text = colorTagLight + lands;
                    labelCapturedLands.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(lands));

                    scrollHeight = 0f;
                    updateScrollTimer = 1f;

                    JSONArray castles = response.GetArray("castles");

                    bool isFirstCastle = true;
                    foreach (var c in castles)
                    {
                        PrepareTableElements(new JSONObject(c), isFirstCastle);
                        isFirstCastle = false;
                    }

                    // Without captured lands the scroll panel's bottom margin drops from 105 to 18
                    // and 70 is taken off the measured height.
                    if (string.IsNullOrEmpty(lands))
                    {
                        scroll.GetComponent<UIPanel>().bottomAnchor.absolute = 18;
                        scrollHeight -= 70f;
                    }
                    else
                    {
                        scroll.GetComponent<UIPanel>().bottomAnchor.absolute = 105;
                    }                       

                    // The background is 880 minus the unused part of a 640 window, capped at 880;
                    // scrollHeight 500 gives 880 - 140 = 740, and with no castles and no lands
                    // (-70) it gives 170.
                    if (scrollHeight <= 640f)
                    {
                        labelNoHistory.transform.parent.GetComponent<UIWidget>().height = 880 - (int)(640f - scrollHeight);
                    }
                    else
                    {
                        labelNoHistory.transform.parent.GetComponent<UIWidget>().height = 880;
                    }
                }
            }
            // Shown even when the data was unchanged and no rebuild happened.
            window.SetActive(true);
        }

        /// <summary>
        /// Counts down by the fixed timestep, so the reset lasts one second of fixed-step time
        /// whatever the frame rate.
        /// </summary>
        private void FixedUpdate()
        {
            if (updateScrollTimer > 0)
            {
                scroll.ResetPosition();
                scroll.UpdatePosition();
                updateScrollTimer -= Time.fixedDeltaTime;
            }
        }

        public void OnHide()
        {
            window.SetActive(false);
        }

        /// <summary>
        /// Deactivates the items of all three pools before rows are taken out again.
        /// </summary>
        void SetNull()
        {
            poolCastle.Deactivate_items();
            poolPlayer.Deactivate_items();
            poolCaptured.Deactivate_items();
        }

        /// <summary>
        /// Each row is placed at the current scrollHeight and then advances it by the row widget's
        /// height, so rows stack downward in order; 50 is added after the castle's last row as a
        /// gap.
        /// </summary>
        void PrepareTableElements(JSONObject response, bool isFirstCastle)
        {
            Transform t = poolCastle.Get_Item();
            // The separator is hidden only on the first castle.
            t.transform.Find("Seperator").gameObject.SetActive(!isFirstCastle);
            t.localPosition = Vector3.down * scrollHeight;
            scrollHeight += t.GetComponent<UIWidget>().height;
            t.transform.Find("Icon").GetComponent<UI2DSprite>().sprite2D = UI_BattleForLands_Map.GetCastleSprite(response.GetInt("id"));
            t.transform.Find("Label").GetComponent<UILabel>().text = response.GetString("title");
            t.gameObject.SetActive(true);

            JSONArray players = response.GetArray("players");
            foreach (var p in players)
            {
                JSONObject POBJ = new JSONObject(p);
                Transform t1 = poolPlayer.Get_Item();
                t1.localPosition = Vector3.down * scrollHeight;
                scrollHeight += t1.GetComponent<UIWidget>().height;
                // Captured per player by the click closure; ids of 0 or less and the local
                // player's own id open no profile.
                int userId = POBJ.GetInt("id");
                t1.Find("name_label").GetComponent<UILabel>().text = POBJ.GetString("name");
                t1.Find("frag_label").GetComponent<UILabel>().text = POBJ.GetString("kills");
                t1.Find("damage_label").GetComponent<UILabel>().text = POBJ.GetString("damage");
                ActionManager.Instance.State.TUT_Mnaiken.GetSmallAvatar(t1.Find("Round_spr/Avatar").GetComponent<UI2DSprite>(), POBJ.GetString("avatar"));

                FENNOVO_Button rb = t1.GetComponent<FENNOVO_Button>();
                // Pooled rows are reused, so the previous click handler is cleared before the new
                // one is added.
                rb.onClick.Clear();
                EventDelegate.Add(rb.onClick, () =>
                {
                    Debug.LogWarning("USER ID = " + userId);
                    if ((userId > 0) && (userId != Player.player_id))
                    {
                        AudioManager.PlaySound(AudioManager.SoundList.LinkClick);
                        ActionManager.RequestClass_add(ActionManager.RequestTypes.OtherProfile, userId);
                    }
                });
                t1.gameObject.SetActive(true);
            }

            // A capture row is added only when takeStatus is true; a missing value counts as
            // false.
            if (response.DefGetBool("takeStatus", false))
            {
                Transform t2 = poolCaptured.Get_Item();
                t2.localPosition = Vector3.down * scrollHeight;
                scrollHeight += t2.GetComponent<UIWidget>().height;
                t2.transform.Find("Label").GetComponent<UILabel>().text = response.GetString("takeDesc");
                t2.gameObject.SetActive(true);
            }

            scrollHeight += 50;
        }
    }
}

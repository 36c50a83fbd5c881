/*
 * Renders one castle or land marker on the battle map and handles clicks on it and on its clan
 * line. Awake fixes label sizes, anchors and a 175-pixel square widget, then shifts every widget
 * depth in the subtree by additionalDepth. Init stores the panel data, registers entries with a
 * positive castle id in the map's shared dictionary, and shows the belt's first child when more
 * than one clan is present during status 2 for those entries or status 4 for entries with an id of
 * 0 or less. The clan line, the enter indicator and the click handler all read the map's static
 * currentStatus and timerEnterState together with the stored data, so those must be set before
 * Init or UpdateEnterStatus runs; Update keeps the indicator's scale tween in step with the map's
 * shared tweener.
 */
using GameCore.Common;
using GameCore.Data;
using GameCore.UI.Common;
using UnityEngine;

namespace GameCore.UI.BattleForLands
{
    public class UI_BattleForLands_Castles : MonoBehaviour
    {
        #region Элементы UI
        public GameObject objEnterIndicator;
        public UI2DSprite sprCastle, sprBelt, sprMark;
        public UILabel lName, lClan;
        #endregion

        #region Вспомогательные переменные
        /// <summary>
        /// Added to every widget depth under this object, only in Awake, so it has to be assigned
        /// in the inspector before Awake runs.
        /// </summary>
        public int additionalDepth;
        FENNOVO_Button btn;
        /// <summary>
        /// Last data passed to Init; the clan line, the click handler and the enter indicator all
        /// read it, so Init must run before UpdateEnterStatus or a click.
        /// </summary>
        UI_BattleForLands_Map.PanelDataCastle lastData;
        #endregion

        /// <summary>
        /// Fixed layout applied once: the clan label's SmoothBg and Mark children are restyled and
        /// re-anchored, and the enter indicator is re-parented under the name label 50 units up;
        /// the SmoothBg and Mark children must exist.
        /// </summary>
        private void Awake()
        {
            lName.fontSize = 26;
            UI2DSprite lBg = lClan.transform.Find("SmoothBg").GetComponent<UI2DSprite>();
            lBg.depth = 16;
            lBg.alpha = 0.5f;
            lBg.topAnchor.absolute = 10;
            lBg.bottomAnchor.absolute = -10;
            UI2DSprite lMark = lClan.transform.Find("Mark").GetComponent<UI2DSprite>();
            lMark.leftAnchor.absolute = -38;
            lMark.rightAnchor.absolute = -4;
            lMark.topAnchor.relative = lMark.bottomAnchor.relative = 0.5f;
            lMark.topAnchor.absolute = 16;
            lMark.bottomAnchor.absolute = -18;
            objEnterIndicator.transform.parent = lName.transform;
            objEnterIndicator.transform.localPosition = Vector3.up * 50;
            UIWidget thisWidget = GetComponent<UIWidget>();
            thisWidget.height = thisWidget.width = 175;
            // The collider is resized after the size change so the clickable area matches the 175
            // by 175 widget.
            thisWidget.ResizeCollider();
            // Called only here; running it again would add additionalDepth a second time.
            UpdateChildsDepth(transform);
        }
        /// <summary>
        /// Recursive walk of the whole subtree adding additionalDepth to each UIWidget; objects
        /// without a widget are skipped but their children are still visited.
        /// </summary>
        void UpdateChildsDepth(Transform tr)
        {
            var w = tr.GetComponent<UIWidget>();
            if (w != null)
                w.depth += additionalDepth;

            foreach (Transform tra in tr)
                UpdateChildsDepth(tra);
        }

        public void Init(UI_BattleForLands_Map.PanelDataCastle data)
        {
            lastData = data;
            lName.text = data.castleName;

            PrepareClanTextLine(data.clanName, data.countClans);

            // Only the first instance registered for a castle id stays in the shared dictionary;
            // later duplicates are ignored.
            if (data.castleId > 0)
            {
                if (!UI_BattleForLands_Map.dictOfCastles.ContainsKey(data.castleId))
                    UI_BattleForLands_Map.dictOfCastles.Add(data.castleId, this);

                // The belt's first child needs more than one clan, for example 3 clans at status 2
                // shows it and 1 clan does not.
                GeneralPrefs.SetObjActive(sprBelt.transform.GetChild(0), (data.countClans > 1) && (UI_BattleForLands_Map.currentStatus == 2));
            }
            else
            {
                GeneralPrefs.SetObjActive(sprBelt.transform.GetChild(0), (data.countClans > 1) && (UI_BattleForLands_Map.currentStatus == 4));
            }

            PrepareLinkClan(data.clanId);
        }
        /// <summary>
        /// isTowerBattleStatus needs at least one clan in statuses 1 and 3 but at least two in 2
        /// and 4. With both flags and the enter timer on, the label shows the clan count in
        /// statuses 1 and 3 or the in-progress text in 2 and 4, and the mark is hidden; otherwise
        /// it shows the clan name beside the mark, shifted 15 units right. Both branches place the
        /// label 34 units below the belt's parent.
        /// </summary>
        void PrepareClanTextLine(string dataClanName, int clanCount)
        {
            lClan.fontSize = 26;
            GeneralPrefs.SetObjActive(lName.gameObject);

            bool isTowerBattleStatus = ((UI_BattleForLands_Map.currentStatus == 1) || (UI_BattleForLands_Map.currentStatus == 3)) && lastData.countClans > 0;
            if (!isTowerBattleStatus)
            {
                isTowerBattleStatus = ((UI_BattleForLands_Map.currentStatus == 2) || (UI_BattleForLands_Map.currentStatus == 4)) && lastData.countClans > 1;
            }
            // Since && binds tighter than ||, this reads as (status 1 or 2 with a positive castle
            // id) or (status 3 or 4 with an id of 0 or less).
            bool isPanelTowerStatus = ((UI_BattleForLands_Map.currentStatus == 1) || (UI_BattleForLands_Map.currentStatus == 2)) && (lastData.castleId > 0) || ((UI_BattleForLands_Map.currentStatus == 3) || (UI_BattleForLands_Map.currentStatus == 4)) && (lastData.castleId <= 0);

            if (isTowerBattleStatus && (UI_BattleForLands_Map.timerEnterState) && isPanelTowerStatus)
            {
                if ((UI_BattleForLands_Map.currentStatus == 1) || (UI_BattleForLands_Map.currentStatus == 3))
                {
                    lClan.text = UI_BattleForLands.localize_ClanCount + ": " + clanCount;
                    lClan.fontSize = 28;
                }
                else
                {
                    lClan.text = UI_BattleForLands.localize_BattleInProcess;
                }
                GeneralPrefs.SetObjActive(sprMark.gameObject, false);
                lClan.transform.localPosition = sprBelt.transform.parent.localPosition + Vector3.down * 34f;
            }
            else
            {
                lClan.text = dataClanName;
                GeneralPrefs.SetObjActive(sprMark.gameObject, true);
                lClan.transform.localPosition = sprBelt.transform.parent.localPosition + Vector3.right * 15f + Vector3.down * 34f;
            }

            // At status 1 with the enter timer on, entries with an id of 0 or less hide both name
            // and clan labels, overriding the branch above.
            if ((UI_BattleForLands_Map.currentStatus == 1) && (UI_BattleForLands_Map.timerEnterState) && (lastData.castleId <= 0))
            {
                lClan.text = string.Empty;
                GeneralPrefs.SetObjActive(lClan.gameObject, false);
                GeneralPrefs.SetObjActive(lName.gameObject, false);
            }

            // An empty or null text hides the clan line, for example an empty clan name in the
            // else branch.
            GeneralPrefs.SetObjActive(lClan.transform, !string.IsNullOrEmpty(lClan.text));
        }
        /// <summary>
        /// Adds the button only once, so repeated calls do not stack handlers. The handler reads
        /// lastData at click time: positive castle ids are sent as they are, other entries send
        /// landId + 100, so land 3 sends 103.
        /// </summary>
        public void InitBtn()
        {
            if (btn == null)
            {
                btn = gameObject.AddComponent<FENNOVO_Button>();
                EventDelegate.Add(btn.onClick, () => {
                    AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                    if (lastData.castleId > 0)
                    {
                        ActionManager.RequestAdd(() => ActionManager.Request<Net.BattleForLandsRequest>().SendMainCastle(lastData.castleId), "Throne_force");
                    }
                    else
                    {
                        ActionManager.RequestAdd(() => ActionManager.Request<Net.BattleForLandsRequest>().SendMainCastle(lastData.landId + 100), "Throne_force");
                    }
                });
            }
        }

        /// <summary>
        /// In statuses 1 and 3 the indicator shows only while isTimeToEnter is true: an enterable
        /// castle at status 1 is white at half alpha, or green if already entered, and an entered
        /// entry with id 0 or less at status 3 is green. In statuses 2 and 4 an entered entry of
        /// the matching kind is green with its scale tween enabled; every other case hides it and
        /// stops the tween.
        /// </summary>
        public void UpdateEnterStatus(bool isTimeToEnter)
        {
            if (((UI_BattleForLands_Map.currentStatus == 1) || (UI_BattleForLands_Map.currentStatus == 3)))
            {
                bool needToActivateStatus = ((lastData.isCanEnter) && (lastData.castleId > 0) && (isTimeToEnter) && (UI_BattleForLands_Map.currentStatus == 1));
                if (!needToActivateStatus)
                {
                    needToActivateStatus = ((lastData.isEntered) && (lastData.castleId <= 0) && (isTimeToEnter) && (UI_BattleForLands_Map.currentStatus == 3));
                    if (!needToActivateStatus)
                    {
                        GeneralPrefs.SetTweensToNull(true, objEnterIndicator.GetComponent<TweenScale>());
                        objEnterIndicator.GetComponent<UI2DSprite>().alpha = 0f;
                    }
                    else
                    {
                        objEnterIndicator.GetComponent<UI2DSprite>().color = Color.green;
                        objEnterIndicator.GetComponent<UI2DSprite>().alpha = 0.85f;
                    }
                }
                else if (lastData.isEntered)
                {
                    objEnterIndicator.GetComponent<UI2DSprite>().color = Color.green;
                    objEnterIndicator.GetComponent<UI2DSprite>().alpha = 0.85f;
                }
                else
                {
                    objEnterIndicator.GetComponent<UI2DSprite>().color = Color.white;
                    objEnterIndicator.GetComponent<UI2DSprite>().alpha = 0.5f;
                }

                GeneralPrefs.SetObjActive(objEnterIndicator, needToActivateStatus);
            }
            else if (((UI_BattleForLands_Map.currentStatus == 2) || (UI_BattleForLands_Map.currentStatus == 4)))
            {
                bool needToActivateStatus = lastData.isEntered;
                if (!needToActivateStatus)
                {
                    GeneralPrefs.SetTweensToNull(true, objEnterIndicator.GetComponent<TweenScale>());
                }
                else
                {
                    needToActivateStatus = false;
                    if ((lastData.castleId <= 0) && (UI_BattleForLands_Map.currentStatus == 4))
                    {
                        needToActivateStatus = true;
                    }
                    if ((lastData.castleId > 0) && (UI_BattleForLands_Map.currentStatus == 2))
                    {
                        needToActivateStatus = true;
                    }

                    if (!needToActivateStatus)
                    {
                        GeneralPrefs.SetTweensToNull(true, objEnterIndicator.GetComponent<TweenScale>());
                    }
                    else
                    {
                        objEnterIndicator.GetComponent<TweenScale>().enabled = true;
                        objEnterIndicator.GetComponent<UI2DSprite>().color = Color.green;
                        objEnterIndicator.GetComponent<UI2DSprite>().alpha = 0.85f;
                    }
                }
                GeneralPrefs.SetObjActive(objEnterIndicator, needToActivateStatus);
            }
            else
            {
                GeneralPrefs.SetObjActive(objEnterIndicator, false);
            }
        }

        /// <summary>
        /// Created lazily as a child of the clan label on the first PrepareLinkClan call.
        /// </summary>
        FENNOVO_Button btnLinkClan;
        private void PrepareLinkClan(int clnId)
        {
            if (btnLinkClan == null)
            {
                GameObject obj = NGUITools.AddChild(lClan.gameObject);
                obj.AddComponent<UIWidget>().depth = 255;
                // Gives a 185 by 35 by 35 collider: 35 on each axis plus 150 on x.
                obj.AddComponent<BoxCollider>().size = Vector3.one * 35 + Vector3.right * 150;
                btnLinkClan = obj.AddComponent<FENNOVO_Button>();
            }
            // The button is built once, but its click list is cleared on every call so only the
            // latest clan id is linked.
            btnLinkClan.onClick.Clear();
            EventDelegate.Add(btnLinkClan.onClick, () => {
                UI_BattleForLands_Map.Inst.OnLinkClan(clnId);
            });
        }

        /// <summary>
        /// Samples the indicator's TweenScale from the map's shared factor every frame, so all
        /// markers use the same value; a TweenScale must be present on the indicator.
        /// </summary>
        void Update()
        {
            objEnterIndicator.GetComponent<TweenScale>().Sample(UI_BattleForLands_Map.getCommonTweener, true);
        }
    }
}

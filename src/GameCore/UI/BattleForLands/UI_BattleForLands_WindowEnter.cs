using GameCore.Common;
using GameCore.Net;
using UnityEngine;

namespace GameCore.UI.BattleForLands
{
    /// <summary>
    /// Window of one castle or land on the map: owner, bonus, counters and the button to sign up
    /// for its battle. A castleId above 0 is a castle, anything else a land (sent as landId + 100,
    /// as the map markers do).
    /// </summary>
    public class UI_BattleForLands_WindowEnter : MonoBehaviour
    {
        static UI_BattleForLands_WindowEnter InstVal;

        public static UI_BattleForLands_WindowEnter Inst
        {
            get
            {
                if (InstVal == null)
                    InstVal = UI_BattleForLands.Inst.GetComponent<UI_BattleForLands_WindowEnter>();
                return InstVal;
            }
        }

        #region Элементы UI
        public GameObject window;
        public GameObject buttonEnter;
        public UILabel labelEnterButton;
        public UILabel labelTitle;
        public UILabel labelDescription;
        public UILabel labelBonus;
        public UILabel labelOwner;
        public UILabel labelClan;
        public UILabel labelCounter;
        public UI2DSprite sprCastle;
        public UIButton buttonClose;
        #endregion

        UI_BattleForLands_Map.PanelDataCastle lastData;

        void Awake()
        {
            EventDelegate.Add(buttonEnter.GetComponent<UIButton>().onClick, OnEnter);
            EventDelegate.Add(buttonClose.onClick, OnClose);
        }

        /// <summary>
        /// With isShowWindow false an open window is refreshed and a closed one stays closed.
        /// </summary>
        public void Init(UI_BattleForLands_Map.PanelDataCastle data, bool isShowWindow)
        {
            lastData = data;
            bool isCastle = data.castleId > 0;

            labelTitle.text = data.castleName;
            sprCastle.sprite2D = UI_BattleForLands_Map.GetCastleSprite(data.castleId);

            if (data.isEntered)
            {
                labelDescription.text = string.Format(UI_BattleForLands.localize_EnterDescr_1a, data.castleNameB);
            }
            else if (isCastle)
            {
                labelDescription.text = UI_BattleForLands.localize_CastleDescr + "\n" + UI_BattleForLands.localize_CastleDescrTime;
            }
            else
            {
                labelDescription.text = UI_BattleForLands.localize_LandDescr;
            }

            labelBonus.text = string.Format(isCastle ? UI_BattleForLands.localize_CastleBonus : UI_BattleForLands.localize_LandBonus, data.castleBonusExp)
                + (string.IsNullOrEmpty(data.castleBonus) ? string.Empty : "\n" + data.castleBonus);

            if (data.kingId > 0)
            {
                string title = isCastle
                    ? (data.isKingMan ? UI_BattleForLands.localize_Baron_M : UI_BattleForLands.localize_Baron_W)
                    : (data.isKingMan ? UI_BattleForLands.localize_King_M : UI_BattleForLands.localize_King_W);
                labelOwner.text = title + ": " + data.kingName;
            }
            else
            {
                labelOwner.text = UI_BattleForLands.localize_NoKing;
            }
            labelClan.text = data.clanId > 0
                ? (isCastle ? UI_BattleForLands.localize_CastleOwn : UI_BattleForLands.localize_LandOwn) + ": " + data.clanName
                : string.Empty;

            labelCounter.text = UI_BattleForLands.localize_ClanCount + ": " + data.countClans + "\n"
                + UI_BattleForLands.GetCounterString(data.countFriends.ToString(), data.countEnemies.ToString());

            labelEnterButton.text = UI_BattleForLands.localize_EnterButton;
            buttonEnter.SetActive(!data.isEntered);

            if (isShowWindow)
            {
                window.SetActive(true);
            }
        }

        /// <summary>
        /// Sign-up is asked of the server only when it allows it and the 15-minute window before
        /// the battle is open; otherwise the reason is shown at the button.
        /// </summary>
        public void OnEnter()
        {
            if (lastData == null)
            {
                return;
            }
            if (!lastData.isCanEnter)
            {
                UI_BattleForLands_Map.Inst.ShowEnterError(string.IsNullOrEmpty(lastData.deniedMessage) ? UI_BattleForLands.localize_CastleDescrTime : lastData.deniedMessage);
                return;
            }
            if (!UI_BattleForLands_Map.timerEnterState)
            {
                UI_BattleForLands_Map.Inst.ShowEnterError(UI_BattleForLands.localize_CastleDescrTime);
                return;
            }
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            int castleId = lastData.castleId > 0 ? lastData.castleId : lastData.landId + 100;
            ActionManager.RequestAdd(() => ActionManager.Request<BattleForLandsRequest>().SendEnter(castleId), "Throne_force");
        }

        public void OnHide()
        {
            window.SetActive(false);
        }

        /// <summary>
        /// Closing by the player also drops the castle from the map's refresh, which would
        /// otherwise open the window again.
        /// </summary>
        public void OnClose()
        {
            AudioManager.PlaySound(AudioManager.SoundList.Close);
            BattleForLandsRequest.castleIdStat = -1;
            OnHide();
        }
    }
}

using System.Collections.Generic;
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.UI.Common;
using GameCore.UI.MainMenu;
using GameCore.UI.SalePromotion;
using I2.Loc;
using MiniJSON;
using UnityEngine;

namespace GameCore.UI
{
    /// <summary>
    /// Sale offer window over the main menu, with a second panel for the gold chests. The offer
    /// lives in the static panelData, so it outlives the scene component; null means there is no
    /// offer to show.
    /// </summary>
    public class UI_SalePromotion : MonoBehaviour, UIRootNode
    {
        public class PanelData
        {
            public string title = string.Empty;
            public string description = string.Empty;
            /// <summary>
            /// The last day of the offer, as the server words it.
            /// </summary>
            public string duration = string.Empty;
            public bool isLastDay;
            public bool isGoldChests;
        }

        /// <summary>
        /// Gold chest state from the /api/goldChest replies. Missing keys read as 0 or empty.
        /// </summary>
        public class PanelDataGoldChest
        {
            public int keys;
            public int keyPrice;
            public int refreshPrice;
            public int timeLeft;
            public List<string> log = new List<string>();

            public PanelDataGoldChest(JSONObject response)
            {
                keys = response.DefGetInt("keys", 0);
                keyPrice = response.DefGetInt("key_price", 0);
                refreshPrice = response.DefGetInt("refresh_price", 0);
                timeLeft = response.DefGetInt("time_left", 0);
                if (response.ContainsKey("log"))
                {
                    foreach (object line in response.GetArray("log"))
                    {
                        log.Add(line == null ? string.Empty : line.ToString());
                    }
                }
            }
        }

        public GameObject panelSale;
        public UILabel labelTitle;
        public UILabel labelDescription;
        public UILabel labelDuration;
        public UIButton buttonBuy;
        public UIButton buttonGoldChests;
        public UIButton buttonClose;

        public GameObject panelGoldChest;
        public UILabel labelKeys;
        public UILabel labelKeyPrice;
        public UILabel labelRefreshPrice;
        public UILabel labelTimer;
        public UIButton buttonOpenKey;
        public UIButton buttonOpenGold;
        public UIButton buttonRefresh;
        [SerializeField]
        UISale_GC_RewardLog rewardLog;

        static PanelData panelData;
        static PanelDataGoldChest goldChestData;
        static UI_SalePromotion instValue;

        Player.CoolDown chestTimer = new Player.CoolDown();

        /// <summary>
        /// Looked up from the scene on first use and cached after that.
        /// </summary>
        public static UI_SalePromotion Inst
        {
            get
            {
                if (instValue == null)
                {
                    instValue = ActionManager.Instance.State.GetSceneComponent<UI_SalePromotion>();
                }
                return instValue;
            }
        }

        void Awake()
        {
            EventDelegate.Add(buttonBuy.onClick, OnBuy);
            EventDelegate.Add(buttonGoldChests.onClick, OnGoldChests);
            EventDelegate.Add(buttonClose.onClick, Close);
            EventDelegate.Add(buttonOpenKey.onClick, OnOpenKey);
            EventDelegate.Add(buttonOpenGold.onClick, OnOpenGold);
            EventDelegate.Add(buttonRefresh.onClick, OnRefresh);
        }

        void Update()
        {
            if (panelGoldChest.activeSelf && goldChestData != null)
            {
                labelTimer.text = chestTimer.textValue;
            }
        }

        public static void SetNull()
        {
            panelData = null;
            goldChestData = null;
        }

        public static void Set(PanelData data)
        {
            panelData = data;
            Inst.FillSale();
            Show();
        }

        public static void SetGold(PanelDataGoldChest data)
        {
            goldChestData = data;
            Inst.FillGoldChest();
            Show();
        }

        /// <summary>
        /// Opens the offer already received, or asks the server for it first.
        /// </summary>
        public static void FastSet()
        {
            if (panelData != null)
            {
                Inst.FillSale();
                Show();
            }
            else
            {
                ActionManager.RequestAdd(() => { ActionManager.Request<SalePromotionRequest>().Send(); });
            }
        }

        /// <summary>
        /// After Close the state is still SalePromotion, and setting the same state again does
        /// nothing; the window is then switched on directly.
        /// </summary>
        static void Show()
        {
            if (StateMachine.currentState == StateMachine.GameState.SalePromotion)
            {
                Inst.gameObject.SetActive(true);
            }
            else
            {
                ActionManager.Instance.State.state = StateMachine.GameState.SalePromotion;
            }
        }

        void FillSale()
        {
            panelSale.SetActive(true);
            panelGoldChest.SetActive(false);
            labelTitle.text = panelData.title;
            labelDescription.text = panelData.description;
            labelDuration.text = panelData.isLastDay ? ScriptLocalization.Get("Последний день акции") : panelData.duration;
            buttonGoldChests.gameObject.SetActive(panelData.isGoldChests);
        }

        void FillGoldChest()
        {
            panelSale.SetActive(false);
            panelGoldChest.SetActive(true);
            labelKeys.text = goldChestData.keys.ToString();
            labelKeyPrice.text = goldChestData.keyPrice.ToString();
            labelRefreshPrice.text = goldChestData.refreshPrice.ToString();
            chestTimer.cooldown = goldChestData.timeLeft;
            labelTimer.text = chestTimer.textValue;
            buttonOpenKey.isEnabled = goldChestData.keys > 0;
            rewardLog.Set(goldChestData.log);
        }

        /// <summary>
        /// The offer is bought in the gold shop.
        /// </summary>
        public void OnBuy()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Gold);
        }

        public void OnGoldChests()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestAdd(() => { ActionManager.Request<SalePromotionRequest>().SendGoldChest(); });
        }

        public void OnOpenKey()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestAdd(() => { ActionManager.Request<SalePromotionRequest>().SendGoldChest_OpenKey(); });
        }

        public void OnOpenGold()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestAdd(() => { ActionManager.Request<SalePromotionRequest>().SendGoldChest_OpenGold(); });
        }

        public void OnRefresh()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestAdd(() => { ActionManager.Request<SalePromotionRequest>().SendGoldChest_Refresh(); });
        }

        /// <summary>
        /// Hides the window and leaves the main menu under it as it is.
        /// </summary>
        public void Close()
        {
            AudioManager.PlaySound(AudioManager.SoundList.Close);
            gameObject.SetActive(false);
            UIMainMenu.inst.Common_set();
        }
    }
}

using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.Tools;
using GameCore.UI.Common;
using UnityEngine;

namespace GameCore.UI.Clan
{
    /// <summary>
    /// One action row of a clan building: speed up a build, buy a buff, upgrade, or build. The
    /// price is paid from the clan treasury in gold or silver; the button asks the server, whose
    /// reply redraws the building panel. A speed row also counts down the build in progress.
    /// </summary>
    public class UIBuildUpgrade : MonoBehaviour
    {
        public enum UpgradeType
        {
            speed,
            buff,
            upgrade,
            build
        }

        public class UpgradeInfo
        {
            public ClanInfo clan_info;
            public UpgradeType uType;
            /// <summary>
            /// The server's building id, starting at 1.
            /// </summary>
            public int buildType;
            /// <summary>
            /// The price; 0 or below shows no button.
            /// </summary>
            public int upgradeCount;
            public int gold_speed;
            public string description = string.Empty;
            public string progressText = string.Empty;
            public int secToComplete;
            public int secLength = 1;
            public string buttonText = string.Empty;
            public bool levelUp;
            public bool goldValue;
        }

        public UILabel description;
        public UILabel progress_label;
        public UIProgressBar progress_bar;
        public UILabel button_label;
        public UILabel price_label;
        public GameObject gold_icon;
        public GameObject silver_icon;
        public GameObject level_up_icon;
        public UIButton button;

        UpgradeInfo info;
        Player.CoolDown build_timer = new Player.CoolDown();

        void Awake()
        {
            EventDelegate.Add(button.onClick, OnButton);
        }

        public void Set(UpgradeInfo sui)
        {
            info = sui;

            description.text = sui.description;
            button_label.text = sui.buttonText;
            price_label.text = sui.upgradeCount.ToString();
            gold_icon.SetActive(sui.goldValue);
            silver_icon.SetActive(!sui.goldValue);
            level_up_icon.SetActive(sui.levelUp);
            button.gameObject.SetActive(sui.upgradeCount > 0);

            bool in_progress = sui.uType == UpgradeType.speed && sui.secToComplete > 0;
            progress_bar.gameObject.SetActive(in_progress);
            progress_label.gameObject.SetActive(in_progress);
            build_timer.cooldown = sui.secToComplete;
            UpdateProgress();
        }

        void Update()
        {
            if (info != null && progress_bar.gameObject.activeSelf)
            {
                UpdateProgress();
            }
        }

        /// <summary>
        /// Example: 600 s left of a 2400 s build fills the bar to 0.75.
        /// </summary>
        void UpdateProgress()
        {
            int left = build_timer.cooldown;
            int length = info.secLength > 0 ? info.secLength : 1;
            progress_bar.value = Mathf.Clamp01(1f - (float)left / length);
            progress_label.text = info.progressText + " " + StringTools.SecondsToCooldown(left);
        }

        public void OnButton()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ClanRequest request = ActionManager.Instance.request_pool.GetRequest<ClanRequest>();
            switch (info.uType)
            {
                case UpgradeType.speed:
                    request.BuildSpeed(info.clan_info.id, info.buildType);
                    break;
                case UpgradeType.buff:
                    request.BuildBuff(info.clan_info.id, info.buildType, info.goldValue);
                    break;
                case UpgradeType.upgrade:
                    request.BuildUpgrade(info.clan_info.id, info.buildType);
                    break;
                case UpgradeType.build:
                    request.Build(info.clan_info.id, info.buildType);
                    break;
            }
        }
    }
}

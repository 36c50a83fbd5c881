namespace GameCore.UI.MainMenu
{
    using System;
    using System.Runtime.CompilerServices;

    using I2.Loc;

    using GameCore.Common;
    using GameCore.Data;
    using GameCore.Tools;
    using GameCore.UI.Tooltip;

    using UnityEngine;


    /// <summary>
    /// Панель опций.
    /// </summary>
    public class UISettingsPanel : MonoBehaviour, GameCore.UI.Common.UIRootNode
    {
        public static int vPrice = 1000;
        private static UISettingsPanel instValue;
        public GameObject PanelPlayerSettings;
        public GameObject PanelGameSettings;

        public GameObject ButtonsGameSettings;
        public GameObject ButtonsPlayerSettings;

        public UIButton CheckboxMusic;
        public UIButton CheckboxSound;
        public UIButton CheckboxTornamentPush;
        public UIButton CheckboxArenaPush;
        public UISlider SliderVolumeValue;

        public UIInput input_name;
        public UIInput input_pass;

        public bool MusicOnOffValue;

        [SerializeField] public Sprite[] man_sprites;
        [SerializeField] public Sprite[] woman_sprites;

        public UI2DSprite icon_man;
        public UI2DSprite icon_woman;

        public UILabel label_id;
        public FENNOVOLabel label_footer;

        public GameObject BtnSaveFree;
        public GameObject BtnSavePrice;

        [NonSerialized] public bool nameExist = false;

        public UILabel labelCurrentLang;

        ///////////////////////

        private int CurrentPanel = 1;
        private float SavedVolumeMusic;
        private string start_pass;
        private int gender_current = 0;
        private string save_str_current;
        private PanelData panel_data;

        private int updCounter;
        public void Show(PanelData data)
        {
            this.panel_data = data;
            this.ButtonsGameSettings.transform.Find("ButtonPlayerSettings").GetComponent<FENNOVO_ExtraButton>().SwitchType(FENNOVO_ExtraButton.ButtonType.Additional);

            this.start_pass = string.Empty;

            this.input_name.value = Player.player_name;
            this.input_name.defaultText = Player.player_name;
            this.input_pass.value = string.Empty;
            this.input_pass.defaultText = "********";

            this.nameExist = data.nameExist;

            this.SetGender(data.gender);
            this.CalculateSavePrice();

            this.UpdateSaveBtn();

            this.input_name.onChange.Clear();
            this.input_name.onChange.Add(new EventDelegate(this, "CalculateSavePrice"));

            this.UpdateLocals();

            GeneralPrefs.SetObjActive(this.gameObject, true);
        }

        public void Hide()
        {
            AudioManager.PlaySound(AudioManager.SoundList.Close);
            this.HideWithoutSound();
        }

        public void HideWithoutSound()
        {
            if (gameObject.activeSelf)
            {
                GeneralPrefs.SetObjActive(gameObject, false);
                PlayerPrefs.SetInt("CurrentSettingsPanel", this.CurrentPanel);

                SaveOptions();
            }
        }

        public static void HideWindowStatic()
        {
            ActionManager.Instance.State.GetScene("UISettingsPanel").GetComponent<UISettingsPanel>().HideWithoutSound();
        }

        public static UISettingsPanel inst
        {
            get
            {
                if (instValue == null)
                {
                    instValue = ActionManager.Instance.State.GetScene("UISettingsPanel").GetComponent<UISettingsPanel>();
                }
                return instValue;
            }
        }

        public void Show()
        {
            Debug.Log("showSetting");
            GeneralPrefs.SetObjActive(this.gameObject, true);
            this.ButtonsGameSettings.transform.Find("ButtonPlayerSettings").GetComponent<FENNOVO_ExtraButton>().SwitchType(FENNOVO_ExtraButton.ButtonType.Disable);
        }

        void Awake()
        {
            this.LoadOptions();
        }

        void OnEnable()
        {
            this.LoadOptions();

            this.UpdateTornPushStat();

            UpdateCurrentLang();

            if (this.CurrentPanel == 0)
            {
                this.PanelGameSettings.SetActive(false);
                this.PanelPlayerSettings.SetActive(true);
            }
            else
            {
                this.PanelPlayerSettings.SetActive(false);
                this.PanelGameSettings.SetActive(true);
            }
        }

        void Update()
        {
            if (this.updCounter > 0)
            {
                this.updCounter--;
                this.SliderVolumeValue.ForceUpdate();
            }
        }

        private void LoadOptions()
        {
            if (PlayerPrefs.GetInt("MusicOnOffValue", 1) == 1)
            {
                this.CheckboxMusic.transform.GetChild(0).gameObject.SetActive(true);
            }
            else
            {
                this.CheckboxMusic.transform.GetChild(0).gameObject.SetActive(false);
            }

            // загружаем звук
            this.CheckboxSound.transform.GetChild(0).gameObject.SetActive(AudioManager.isEnabled);
            this.SliderVolumeValue.value = AudioManager.GetVolime();
            this.SliderVolumeValue.ForceUpdate();
            this.updCounter = 5;
        }

        void OnDisable()
        {
            this.SaveOptions();
            PlayerPrefs.SetInt("CurrentSettingsPanel", this.CurrentPanel);
        }

        /// <summary>
        /// сохранить опции игрока
        /// </summary>
        private void SaveOptions()
        {
            // сохраняем музыку
            if (this.CheckboxMusic.transform.GetChild(0).gameObject.activeSelf)
            {
                PlayerPrefs.SetInt("MusicOnOffValue", 1);
            }
            else
            {
                PlayerPrefs.SetInt("MusicOnOffValue", 0);
            }

            // сохраняем звук
            AudioManager.isEnabled = this.CheckboxSound.transform.GetChild(0).gameObject.activeSelf;

            // сохраняем громкость
            PlayerPrefs.SetFloat("CurrentVolumeValue", this.SliderVolumeValue.value);
#if !UNITY_EDITOR
        AudioManager.UpdateBgVolumeSetting();
#endif
        }

        public void ShowPanelGameSettings()
        {
            LoadOptions();

            if (this.CurrentPanel == 0)
            {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                this.CurrentPanel = 1;
                this.PanelPlayerSettings.SetActive(false);
                this.PanelGameSettings.SetActive(true);
            }
        }

        public void ShowPanelPlayerSettings()
        {
            this.SaveOptions();

            if (this.CurrentPanel == 1)
            {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                this.CurrentPanel = 0;
                this.PanelGameSettings.SetActive(false);
                this.PanelPlayerSettings.SetActive(true);
            }
        }

        // включаем-выключаем музыку
        public void MusicOnOff()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            if (PlayerPrefs.GetInt("MusicOnOffValue") == 0)
            {
                PlayerPrefs.SetInt("MusicOnOffValue", 1);
                this.CheckboxMusic.transform.GetChild(0).gameObject.SetActive(true);
            }
            else
            {
                PlayerPrefs.SetInt("MusicOnOffValue", 0);
                this.CheckboxMusic.transform.GetChild(0).gameObject.SetActive(false);
            }

            this.SaveOptions();
        }

        // включаем-выключааем звук
        public void SoundOnOff()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            AudioManager.isEnabled = !AudioManager.isEnabled;
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            this.CheckboxSound.transform.GetChild(0).gameObject.SetActive(AudioManager.isEnabled);

            this.SaveOptions();
        }

        private void UpdateSaveBtn()
        {
            if (panel_data.gender == this.gender_current && panel_data.name == this.input_name.value)
            {
                this.BtnSaveFree.GetComponent<FENNOVO_ExtraButton>().SwitchType(FENNOVO_ExtraButton.ButtonType.Disable);
                this.BtnSavePrice.GetComponent<FENNOVO_ExtraButton>().SwitchType(FENNOVO_ExtraButton.ButtonType.Disable);
            }
            else
            {
                this.BtnSaveFree.GetComponent<FENNOVO_ExtraButton>().SwitchType(FENNOVO_ExtraButton.ButtonType.Main);
                this.BtnSavePrice.GetComponent<FENNOVO_ExtraButton>().SwitchType(FENNOVO_ExtraButton.ButtonType.Main);
            }
        }

        public void SetVolume()
        {
            this.SaveOptions();
        }

        public void Save()
        {
            int gender =  this.panel_data.gender == this.gender_current ? -1 : this.gender_current;
            string name = this.panel_data.name == this.input_name.value ? string.Empty : this.input_name.value;
            string pass = this.input_pass.value;
           
            Log.Write("name = {0}, pass = {1}, gender = {2}", name, string.IsNullOrEmpty(pass) ? string.Empty : "********", gender);

            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

            if (for_price) // если происходит платная смена ника или пола - проверяем, хватает ли средств
            {
                if (!PaymentVerificator.CanPay(vPrice, 0, 0))
                    return;
            }

            ActionManager.RequestClass_add(ActionManager.RequestTypes.SettingsSave, gender, name, pass);
        }

        public void ChangeGender()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

            int tmp;

            if (this.gender_current == 0)
            {
                tmp = 1;
            }
            else
            {
                tmp = 0;
            }

            this.SetGender(tmp);
        }

        // установить пол
        private void SetGender(int index)
        {
            if (index == 0)
            {
                this.gender_current = 0;
                this.icon_man.sprite2D = this.man_sprites[0];
                this.icon_woman.sprite2D = this.woman_sprites[1];
                this.icon_man.GetComponent<UIButton>().normalSprite2D = this.man_sprites[0];
                this.icon_woman.GetComponent<UIButton>().normalSprite2D = this.woman_sprites[1];

                this.icon_woman.GetComponent<BoxCollider>().enabled = true;
                this.icon_man.GetComponent<BoxCollider>().enabled = false;
            }
            else
            {
                this.gender_current = 1;
                this.icon_man.sprite2D = this.man_sprites[1];
                this.icon_woman.sprite2D = this.woman_sprites[0];
                this.icon_man.GetComponent<UIButton>().normalSprite2D = this.man_sprites[1];
                this.icon_woman.GetComponent<UIButton>().normalSprite2D = this.woman_sprites[0];

                this.icon_woman.GetComponent<BoxCollider>().enabled = false;
                this.icon_man.GetComponent<BoxCollider>().enabled = true;
            }

            this.CalculateSavePrice();
        }

        // проверка, произошло ли изменения ника или пола
        private void CalculateSavePrice()
        {
            this.for_price = false;

            this.UpdateSaveBtn();

            if (this.panel_data.free_save == 0) // еали есть ограничения по смене ника или пола
            {
                if (this.input_name.value != string.Empty && this.input_name.value != this.panel_data.name) // если сохраняем не пустой и пытаемся сохранить не свое имя
                {
                    this.for_price = true;
                }

                if (this.panel_data.gender != this.gender_current) // если пытаемся изменить пол
                {
                    this.for_price = true;
                }
            }

            if (!this.for_price)
            {
                GeneralPrefs.SetObjActive(this.BtnSaveFree, false);
                GeneralPrefs.SetObjActive(this.BtnSavePrice, true);
            }
            else
            {
                GeneralPrefs.SetObjActive(this.BtnSaveFree, true);
                GeneralPrefs.SetObjActive(this.BtnSavePrice, false);

                var p = this.BtnSaveFree.transform.GetChild(0).GetComponent<FENNOVO_WidgetPositioner>();
                if (p != null)
                    p.UpdatePositions();
            }
        }

        private void UpdateTornPushStat()
        {
            var torn = PushNotificationService.isPushDeviceSettingsActive && PushNotificationService.isTournamentPushGameSettingsActive;
            GeneralPrefs.SetObjActive(this.CheckboxTornamentPush.transform.Find("Checkmark"), torn);
            if (!torn)
                PushNotificationService.CancelTournamentPush();

            var arena = PushNotificationService.isPushDeviceSettingsActive && PushNotificationService.isArenaPushGameSettingsActive;
            GeneralPrefs.SetObjActive(this.CheckboxArenaPush.transform.Find("Checkmark"), arena); 
            if (!arena)
                PushNotificationService.CancelArenaPush();
        }

        private bool CheckCanTornPush()
        {
            var needRepeat = !PushNotificationService.isRegistred;
            if (needRepeat) // если еще не предлагали принять деволтный вид уведомлений - принудительно предложим
            {
                PushNotificationService.RegisterForNotif(true);
            }

            if (!PushNotificationService.isPushDeviceSettingsActive)
            {
                if (needRepeat) // если первый раз, то не засоряем ненужной ошибкой
                    return false;

                String Text = null;
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                    Text = ScriptLocalization.Get("Вы запретили отправку уведомлений iOS");
                else
                    Text = ScriptLocalization.Get("Вы запретили отправку уведомлений Android");

                if (Text != null)
                {
                    Log.WriteToScreen(Text);
                    Debug.Log(Text);
                    UITooltip.Show(Text, this.CheckboxTornamentPush.transform, -200f, 175f, 10f);
                }

                return false;
            }

            return true;
        }

        public void SwitchTornPushStat()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

            if (this.CheckCanTornPush())
            {
                PushNotificationService.isTournamentPushGameSettingsActive = !PushNotificationService.isTournamentPushGameSettingsActive;
                this.UpdateTornPushStat();
            }
        }

        public void SwitchArenaPushStat()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

            if (this.CheckCanTornPush())
            {
                PushNotificationService.isArenaPushGameSettingsActive = !PushNotificationService.isArenaPushGameSettingsActive;
                this.UpdateTornPushStat();
            }
        }

        public static void UpdateCurrentLang()
        {
            inst.UpdateLocals();
            inst.labelCurrentLang.text = ScriptLocalization.Get("Язык") + @": [C9C9C9]" + FENNOVO_Localization.LangsToStringValue(FENNOVO_Localization.currentLang);
        }

        public void SwitchLang()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            UISwitchLang.Activate();
        }

        private bool for_price = false;

        private void UpdateLocals()
        {
            this.label_id.text = string.Format(ScriptLocalization.settings_yourID, Player.player_id);
            this.label_footer.GenerateLabelObjects(string.Format(ScriptLocalization.settings_changePrice, "[img=18]/view/image/icons/gold.png[/img]" + vPrice.ToString()));
        }

        #region PanelData
        public class PanelData
        {
            public int free_save = 0;
            public string name = null;
            public int gender = 0;
            public bool nameExist = false;
        }
        #endregion
    }
}

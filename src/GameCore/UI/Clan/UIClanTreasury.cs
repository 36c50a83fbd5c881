/*
 * Runs the clan treasury window: it shows clan and player balances, turns the fixed-amount deposit
 * buttons on or off, and sends a confirmed gold or silver amount to the server as a treasury
 * deposit. Set stores a PanelData and refreshes the view through updateForm. OnEnable also calls
 * updateForm and reads panel_data, so panel_data must be assigned before the object is first
 * enabled. The preset buttons and OnAddMoney open a dialog and record the current currency and
 * input pair in shared fields. OnGoldInput and OnYesAddMoney then read those fields, so one of the
 * openers must run before either of them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.Tools;
using I2.Loc;
using GameCore.UI.Common;

namespace GameCore.UI.Clan
{
    public class UIClanTreasury : MonoBehaviour, UIRootNode
    {
        //Сам класс
        public static UIClanTreasury inst
        {
            // The instance is looked up lazily through the scene state and then cached in
            // instValue. If the lookup returns null, the next access tries the lookup again.
            get
            {
                if (instValue == null)
                    instValue = ActionManager.Instance.State.GetSceneComponent<UIClanTreasury>();
                return instValue;
            }
        }

        private static UIClanTreasury instValue;

        /// <summary>
        /// Returns true only while the game state is ClanTreasury and this window's object is
        /// active. When isClose is true, it also closes the window first.
        /// </summary>
        public static bool CheckShown(bool isClose)
        {
            if ((StateMachine.inst.state == StateMachine.GameState.ClanTreasury) && UIClanTreasury.inst.gameObject.activeSelf)
            {
                if (isClose)
                    UIClanTreasury.inst.OnCloseWindow();

                return true;
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// A snapshot of the clan treasury used by updateForm. gold_limit caps any gold deposit,
        /// and can_budget_time_left is the number of seconds shown in the cooldown text while
        /// can_add_budget is false.
        /// </summary>
        public class PanelData
        {
            public int id;
            public string name;
            public int can_budget_time_left;
            public long gold;
            public long silver;
            public int diamond;
            public int gold_limit;
            public bool can_add_budget;
        }

        public PanelData panel_data;

        public UILabel clan_gold;
        public UILabel clan_silver;
        public UILabel clan_diamond;
        
        public UILabel your_gold;
        public UILabel your_silver;
  
        public TweenValue tween_clan_gold;
        public TweenValue tween_clan_silver;
        public TweenValue tween_clan_diamond;
        public TweenValue tween_your_gold;
        public TweenValue tween_your_silver;

        public FENNOVO_ExtraButton button_silver_1;
        public FENNOVO_ExtraButton button_silver_2;
        public FENNOVO_ExtraButton button_silver_3;

        public FENNOVO_ExtraButton button_gold_1;
        public FENNOVO_ExtraButton button_gold_2;
        public FENNOVO_ExtraButton button_gold_3;

        public TweenScale tween_window_scale;
        public GameObject cannot_titie;
        public GameObject add_group;

        /// <summary>
        /// A null button is ignored. Otherwise the button is given the Main type when sActive is
        /// true and the Disable type when it is false.
        /// </summary>
        public void SetButtonActive(FENNOVO_ExtraButton buttonUi, bool sActive)
        {
            if (buttonUi == null) return;

            if (sActive)
            {
                buttonUi.SwitchType(FENNOVO_ExtraButton.ButtonType.Main);
            }
            else
            {
                buttonUi.SwitchType(FENNOVO_ExtraButton.ButtonType.Disable);
            }
        }

        void OnEnable()
        {
            updateForm();
        }

        /// <summary>
        /// Starts the count tweens from panel_data and Player, then enables each preset button only
        /// if deposits are allowed and its amount is affordable. Example: Player.gold 150,
        /// gold_limit 120 and can_add_budget true enable the 10 and 100 gold buttons and disable
        /// the 1000 button.
        /// </summary>
        public void updateForm()
        {
            tween_clan_gold.Play(panel_data.gold);
            tween_clan_silver.Play(panel_data.silver);
            tween_clan_diamond.Play(panel_data.diamond);

            tween_your_gold.Play(Player.gold);
            tween_your_silver.Play(Player.silver);
            Debug.Log("--==Player.silver " + Player.silver);

            //кнопки
            SetButtonActive(button_gold_1, panel_data.can_add_budget && Player.gold >= 10 && panel_data.gold_limit >= 10);
            SetButtonActive(button_gold_2, panel_data.can_add_budget && Player.gold >= 100 && panel_data.gold_limit >= 100);
            SetButtonActive(button_gold_3, panel_data.can_add_budget && Player.gold >= 1000 && panel_data.gold_limit >= 1000);

            // Silver thresholds check only the player's silver; gold_limit does not apply to them.
            SetButtonActive(button_silver_1, panel_data.can_add_budget && Player.silver >= 1000);
            SetButtonActive(button_silver_2, panel_data.can_add_budget && Player.silver >= 10000);
            SetButtonActive(button_silver_3, panel_data.can_add_budget && Player.silver >= 100000);
            
            
            cannot_titie.SetActive(!panel_data.can_add_budget);
            // The cooldown text is rebuilt on every refresh, even while its label is hidden.
            cannot_titie.GetComponent<UILabel>().text = string.Format(ScriptLocalization.clan_coffers_period, StringTools.SecondsToLongCooldown(panel_data.can_budget_time_left));


            add_group.SetActive(panel_data.can_add_budget);

            //diolog
            dialogInform.text = string.Format(ScriptLocalization.clan_coffers_goldLimit, panel_data.gold_limit);

            // Both amount dialogs are closed on every refresh, so a Set call also dismisses a
            // dialog that is open.
            addMoneyDialogGold.SetActive(false);
            addMoneyDialogSilver.SetActive(false);
        }

        public void Set(PanelData data)
        {
            this.panel_data = data;

            updateForm();
        }

        /// <summary>
        /// Plays the close sound and hands control back to the Clan state.
        /// </summary>
        public void OnCloseWindow()
        {
            AudioManager.PlaySound(AudioManager.SoundList.Close);
            ActionManager.Instance.State.state = StateMachine.GameState.Clan;
        }

        System.Collections.IEnumerator leaveFromWindow()
        {
            yield return new WaitForSeconds(0.3f);
        }

        public Color32 activeColor;
        public Color32 disableColor;

        public GameObject addMoneyDialogGold;
        public GameObject addMoneyDialogSilver;
        public UILabel dialogTitle;
        public UILabel dialogInform;
        public UILabel inputFieldGold;
        public UILabel inputFieldSilver;
        public UIInput inputObjectGold;
        public UIInput inputObjectSilver;
        

        /// <summary>
        /// The label and input of the dialog that is open now, set by whichever opener ran last.
        /// isGoldInput decides whether OnYesAddMoney sends the confirmed amount as gold or as
        /// silver.
        /// </summary>
        UILabel inputField;
        UIInput inputObject;
        bool isGoldInput = true;

        /// <summary>
        /// These silver presets (1000, 10000, 100000) match the thresholds updateForm uses to
        /// enable the silver buttons.
        /// </summary>
        public void OnAdd_silver_1() { OnAdd_silver(1000); }

        public void OnAdd_silver_2() { OnAdd_silver(10000); }

        public void OnAdd_silver_3() { OnAdd_silver(100000); }

        /// <summary>
        /// Points the shared input pair at the silver dialog, opens it, and fills the display
        /// label, the input value and the input's own label with the preset. defaultText "0" is
        /// what the input shows once it is emptied.
        /// </summary>
        void OnAdd_silver(int val)
        {
            isGoldInput = false;
            inputField = inputFieldSilver;
            inputObject = inputObjectSilver;

            addMoneyDialogSilver.SetActive(true);
            inputField.text = val.ToString();
            inputObject.value = val.ToString();
            inputObject.label.text = val.ToString();
            inputObject.defaultText = "0";
        }
        
        /// <summary>
        /// These gold presets (10, 100, 1000) match the gold thresholds in updateForm.
        /// </summary>
        public void OnAdd_gold_1() { OnAdd_gold(10); }
        public void OnAdd_gold_2() { OnAdd_gold(100); }

        public void OnAdd_gold_3() { OnAdd_gold(1000); }

        void OnAdd_gold(int val)
        {
            isGoldInput = true;
            inputField = inputFieldGold;
            inputObject = inputObjectGold;

            addMoneyDialogGold.SetActive(true);
            inputField.text = val.ToString();
            inputObject.value = val.ToString();
            inputObject.label.text = val.ToString();
            inputObject.defaultText = "0";

        }

        /// <summary>
        /// Opens a dialog from the amounts on the clicked object's UIClanAddButton, but only if
        /// that button is available. A positive gold amount takes precedence over silver; if
        /// neither is positive, nothing opens. Unlike the preset openers, it does not set
        /// inputObject.label or defaultText.
        /// </summary>
        public void OnAddMoney(GameObject addButton)
        {
           AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            if (addButton.GetComponent<UIClanAddButton>().available)
            {
                if (addButton.GetComponent<UIClanAddButton>().gold > 0)
                {
                    inputField = inputFieldGold;
                    inputObject = inputObjectGold;
                    addMoneyDialogGold.SetActive(true);
                    inputField.text = addButton.GetComponent<UIClanAddButton>().gold.ToString();
                    inputObject.value = addButton.GetComponent<UIClanAddButton>().gold.ToString();
                    isGoldInput = true;
                }
                else if (addButton.GetComponent<UIClanAddButton>().silver > 0)
                {
                    inputField = inputFieldSilver;
                    inputObject = inputObjectSilver;
                    addMoneyDialogSilver.SetActive(true);
                    inputField.text = addButton.GetComponent<UIClanAddButton>().silver.ToString();
                    inputObject.value = addButton.GetComponent<UIClanAddButton>().silver.ToString();
                    isGoldInput = false;
                }
            }
        }

        /// <summary>
        /// Closes both dialogs whichever one is open, so it does not depend on isGoldInput.
        /// </summary>
        public void OnCloseAddMoneyDialog()
        {
           AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            addMoneyDialogGold.SetActive(false);
            addMoneyDialogSilver.SetActive(false);
        }

        System.Collections.IEnumerator leaveFromDialog()
        {
            yield return new WaitForSeconds(0.3f);
            addMoneyDialogGold.SetActive(false);
            addMoneyDialogSilver.SetActive(false);
        }

        /// <summary>
        /// Plays the reward sound and sends the deposit through the pooled ClanRequest. Nothing
        /// here changes the balances on screen; that waits for a new Set.
        /// </summary>
        public void PostAddMoney(int gold,int silver)
        {
           AudioManager.PlaySound(AudioManager.SoundList.Reward);
            Debug.Log("===Pos-Запрос на добавление золота на "+ gold +" и серебра на " + silver);
            ActionManager.Instance.request_pool.GetRequest<ClanRequest>().SendTreasuryAddMoney(gold, silver);
        }

        /// <summary>
        /// A value that does not parse, is zero or is negative becomes val 0. That plays the error
        /// sound and leaves the dialog open. Example: with the silver dialog open and "5000" typed,
        /// the dialog closes and PostAddMoney(0, 5000) is sent.
        /// </summary>
        public void OnYesAddMoney()
        {
            int val = 0;
            int.TryParse(inputObject.value, out val);
            if (val > 0)
            {
                OnCloseAddMoneyDialog();
                int gold = 0;
                int silver = 0;

                if (isGoldInput)
                {
                    gold = val;
                }
                else
                {
                    silver = val;
                }

                PostAddMoney(gold,silver);

            }
            else
            {
               AudioManager.PlaySound(AudioManager.SoundList.LoginError);
                
            }
        }

        void Start()
        {
        }
			
        /// <summary>
        /// Cleans up each edit. Text that contains a minus sign, is below 1 or does not parse as an
        /// int (including values too large for it) is cleared. Gold is capped first at gold_limit
        /// and then at Player.gold. Example: limit 500, Player.gold 300 and "800" typed gives
        /// curVal 500, which still exceeds 300, so the field becomes "300". Silver is capped only
        /// at Player.silver.
        /// </summary>
        public void OnGoldInput()
        {
            if (inputObject.value.Length <= 0)
            {
                inputObject.value = string.Empty;
            }
            int curVal = 0;
            int.TryParse(inputObject.value, out curVal);
            if (inputObject.value.Contains("-") || curVal < 1)
            {
                curVal = 0;
                inputObject.value = string.Empty;
            }
            if (isGoldInput)
            {
                if (curVal > panel_data.gold_limit)
                {
                    curVal = panel_data.gold_limit;
                    inputObject.value = panel_data.gold_limit.ToString();
                }
                if (curVal > Player.gold)
                {
                    inputObject.value = Player.gold.ToString();
                }
            }
            else
            {
                if (curVal > Player.silver)
                {
                    inputObject.value = Player.silver.ToString();
                }
            }
            // Copies the cleaned value to the display label and redraws the input's own label.
            inputField.text = inputObject.value;
            inputObject.UpdateLabel();
        }
        // Update is called once per frame
        void Update()
        {
        }


      

    }

   
}

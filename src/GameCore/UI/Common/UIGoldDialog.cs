using System;
using GameCore.Common;
using I2.Loc;
using UnityEngine;

namespace GameCore.UI.Common
{
    /// <summary>
    /// Yes/no dialog for a shortfall: silver to be paid with gold, or a clan treasury short of
    /// silver or gold. Yes only runs the caller's action, which asks the server; nothing is paid
    /// here.
    /// </summary>
    public class UIGoldDialog : MonoBehaviour, UIRootNode
    {
        public UILabel label_message;
        public UILabel label_yes;
        public UIButton button_yes;
        public UIButton button_no;

        static UIGoldDialog instValue;

        Action action_yes;

        /// <summary>
        /// Looked up from the scene on first use and cached after that.
        /// </summary>
        static UIGoldDialog Inst
        {
            get
            {
                if (instValue == null)
                {
                    instValue = ActionManager.Instance.State.GetSceneComponent<UIGoldDialog>();
                }
                return instValue;
            }
        }

        void Awake()
        {
            EventDelegate.Add(button_yes.onClick, OnYes);
            EventDelegate.Add(button_no.onClick, OnNo);
        }

        public static void ShowDialogSilver(Action action_yes, long need_silver, long need_gold)
        {
            string message = ScriptLocalization.Get("Вам не хватает серебра") + ": " + need_silver.ToString() + "\n"
                + ScriptLocalization.Get("Доплата") + ": " + need_gold.ToString() + " " + ScriptLocalization.Get("золота");
            Inst.Show(message, ScriptLocalization.main_yes, action_yes);
        }

        public static void ShowDialogClanSilver(Action action_apply, string message)
        {
            Inst.Show(message, ScriptLocalization.Get("В казну"), action_apply);
        }

        public static void ShowDialogClanGold(Action action_apply)
        {
            Inst.Show(ScriptLocalization.Get("В казне не хватает золота"), ScriptLocalization.Get("В казну"), action_apply);
        }

        void Show(string message, string yes_text, Action action)
        {
            label_message.text = message;
            label_yes.text = yes_text;
            action_yes = action;
            gameObject.SetActive(true);
        }

        public void OnYes()
        {
            gameObject.SetActive(false);
            Action action = action_yes;
            action_yes = null;
            if (action != null)
            {
                action();
            }
        }

        public void OnNo()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            action_yes = null;
            gameObject.SetActive(false);
        }
    }
}

/*
 * Two list-row components, one for a chat message and one for a received gift. Each is filled from
 * an element's response data by Init, then answers GetMainWidget, GetHeight and GetElement. Both
 * resize their main widget's collider every frame so the touch area follows the content. The chat
 * row picks a BBCode label or a plain label depending on whether the message holds a card tag. The
 * gift row reveals its delete button on press only when the viewed profile panel data has me set,
 * and deleting goes through a yes/no dialog before the request is sent.
 */
using UnityEngine;
using EvnoNor;
using GameCore;
using System;
using GameCore.Common;
using GameCore.Net;
using GameCore.UI;
using GameCore.UI.ProfileMain;

namespace EvnoNor
{
    #region RULE_Chat
    public class RULE_Chat : UnityEngine.MonoBehaviour, GalvaroUnlimitedListElement
    {
        private DateTime timerDT = System.DateTime.Now;
        private GalvaroUnlimitedList.ElementData elementData;
        private long timerLong;
        private long timerMessageLong;
        private int userId;
        private bool msgForMe;

        public UIWidget mainWgt;

        public UILabel labelText;
        public FENNOVOLabel labelBBCodes;

        public UILabel labelName;
        public UILabel labelTimer;

        public UI2DSprite sprAvatar;

        public UIButton btnAnswer;
        public UIButton btnProfile;

        // Update is called once per frame
        void Update()
        {
            mainWgt.ResizeCollider();
        }

        /// <summary>
        /// Keeps the element data for GetElement, then fills labels and sizes the row; the anchor
        /// refresh must come after both label branches so the main widget takes the final height.
        /// </summary>
        public void Init(GalvaroUnlimitedList.ElementData data)
        {
            elementData = data;
            // msgForMe is optional in the response; when absent the field keeps its earlier value,
            // false on a fresh component.
            if (data.response.ContainsKey("msgForMe"))
            {
                msgForMe = data.response.GetBoolean("msgForMe");
            }

            // The server time and the message time stamp are stored together with the local time
            // of this call, so later timing can be measured from here.
            timerLong = data.response.GetLong("timeServer");
            timerMessageLong = data.response.GetLong("timeStamp");
            timerDT = System.DateTime.Now;
            UpdateTimer();

            labelName.text = data.response.GetString("name");
            string _message = data.response.GetString("msg");
            // Any message containing "[card=" goes to the BBCode label, prefixed with the sender
            // name and a tab; the plain label is then emptied and only reserves height.
            bool cardAllow = (_message.IndexOf("[card=")) >= 0;
            if (cardAllow)
            {
                labelBBCodes.GenerateLabelObjects(labelName.text + ":[-]\t " + _message);
                labelText.text = string.Empty;

                // The emptied plain label is held at the BBCode block's height but never below two
                // lines of its font; e.g. font size 20 and a 30-high block give height 40.
                labelText.overflowMethod = UILabel.Overflow.ShrinkContent;
                labelText.height = labelBBCodes.GetComponent<UIWidget>().height;
                if (labelText.height < labelText.fontSize * 2) {
                    labelText.height = labelText.fontSize * 2;
                }
                labelText.UpdateNGUIText();
            }
            else
            {
                labelBBCodes.SetNull();
                labelText.text = _message;
                // ResizeHeight lets the label grow with the text; if the result is under two lines
                // it switches to ShrinkContent at a fixed two-line height, so short messages keep
                // a minimum row height.
                labelText.overflowMethod = UILabel.Overflow.ResizeHeight;
                labelText.color = Color.white;
                labelText.UpdateNGUIText();
                if (labelText.height < labelText.fontSize*2) {
                    labelText.overflowMethod = UILabel.Overflow.ShrinkContent;           
                    labelText.height = labelText.fontSize * 2;
                    labelText.UpdateNGUIText();
                }
            }

            userId = data.response.GetInt("userId");

            mainWgt.ResetAndUpdateAnchors();
        }

        public void UpdateTimer()
        {
        }

        public void OnProfile()
        {
        }

        public void OnResend()
        {
        }

        public void OnEdit()
        {
        }

        public UIWidget GetMainWidget()
        {
            return mainWgt;
        }

        public int GetHeight()
        {
            // The reported height adds a 4-unit gap to the main widget; e.g. a 120-high widget
            // reports 124.
            return mainWgt.height + 4;
        }

        public GalvaroUnlimitedList.ElementData GetElement()
        {
            return elementData;
        }
    }
    #endregion

    public class RULE_Gift : MonoBehaviour, GalvaroUnlimitedListElement
    {
        public UI2DSprite sprGift;
        public UILabel labelName, labelText, labelDate;
        public GameObject objBtnDelete;

        private GalvaroUnlimitedList.ElementData elementData;
        public UIWidget mainWgt;

        private long timerLong;
        private long timerMessageLong;
        private int userId;
        private bool msgForMe;

        private DateTime timerDT = System.DateTime.Now;

		/// <summary>
		/// Activates the row, fills name, message and localized date text, and picks the sprite by
		/// gift_id; the delete button always starts hidden.
		/// </summary>
		public void Init(GalvaroUnlimitedList.ElementData data)
		{           
			elementData = data;
            gameObject.SetActive(true);
            labelName.text = data.response.GetString("name");
			labelText.text = data.response.GetString("message");
			labelText.UpdateNGUIText();
			// Only a message label taller than 50 grows the row, to label height plus 110; e.g. 70
			// gives 180, while shorter messages keep the widget's current height.
			if (labelText.height > 50) mainWgt.height = labelText.height + 110;
			labelDate.text = I2.Loc.ScriptLocalization.Get("получен") + " " + data.response.GetString("date");
			sprGift.sprite2D = GiftsManager.GetGiftSprite(data.response.GetInt("gift_id"));
            objBtnDelete.SetActive(false);
		}
        void Update()
        {
             mainWgt.ResizeCollider();
        }
        public UIWidget GetMainWidget()
        {
            return mainWgt;
        }

        public int GetHeight()
        {
            return mainWgt.height + 4;
        }

        public GalvaroUnlimitedList.ElementData GetElement()
        {
            return elementData;
        }

        public void OnPressGift()
        {
            if (GameCore.UI.ProfileMain.UIProfileMain.static_panel_data.me) objBtnDelete.SetActive(true);
        }

        public void OnDelete()
        {
			GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
			// Plays the click sound and hands the confirmation dialog to ActionManager.RequestAdd
			// under the "deletegift" key instead of showing it directly.
			ActionManager.RequestAdd(() => { ShowDeleteDialog(); }, "deletegift");
        }

		void ShowDeleteDialog()
		{
			// Both answers play the click sound; only yes sends the delete request, using the id
			// field of this row's response data.
			Action noDelegate = () => { AudioManager.PlaySound(AudioManager.SoundList.MenuClick); };
			Action yesDelegate = () => {
				AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
				ActionManager.Request<ProfileGiftRequest>().SendDelete(elementData.response.GetInt("id"));
			};

			ActionManager.Instance.ShowYesNo(I2.Loc.ScriptLocalization.Get("Вы действительно хотите удалить подарок?"), noDelegate, yesDelegate, true, false, true, I2.Loc.ScriptLocalization.main_no, I2.Loc.ScriptLocalization.main_yes);
		}
    }
}

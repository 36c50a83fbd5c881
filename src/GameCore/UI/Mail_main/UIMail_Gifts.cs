/*
 * Builds a three-column grid of gift buttons once, and a click opens the send panel with the
 * chosen gift's sprite. The send button then queues a MailMainRequest.SendNewPost with the current
 * mail id, the typed message and the gift number. Show calls Awake directly, so an isAwaked flag
 * keeps the grid from being built twice.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using GameCore.Common;
using GameCore.Net;

namespace GameCore.UI.Mail_main
{
	public class UIMail_Gifts : MonoBehaviour
	{
		/// <summary>
		/// Distance in local units between grid cells.
		/// </summary>
		const float horizontalDiv = 170;
		const float verticalDiv = 170;
		const int costValue = 10;

		public GameObject giftPanel;
		public GameObject anchor;
		public GameObject prefab;
		public UILabel priceLabel;

		public GameObject giftSendPanel;
		public UI2DSprite sprGiftSend;
		public UILabel priceSendlabel;
		public UIInput inputMessage;
		public FENNOVO_Button btnSend;

		public UIScrollView scroll_view;
		public UIShopMain_paging paging_element;
		
		private bool isAwaked = false;

		public static UIMail_Gifts inst
		{
			// Looked up on UIMail_main's object on each access, so this component must sit there.
			get { return UIMail_main.inst.GetComponent<UIMail_Gifts>(); }
		}

		void Awake()
		{
			if (isAwaked)
				return;

			#region Saving space for new elements
			paging_element.show_always = true;
			paging_element.SetPaging(scroll_view, 2);
			#endregion
			
			isAwaked = true;
			InitGiftCollection();
		}
		
		void OnEnable()
		{
			Hide();
			// Localized placeholder marking the message as optional; the price labels show the
			// fixed cost.
			inputMessage.defaultText = ScriptLocalization.Get("Введите сообщение") + " (" + ScriptLocalization.Get("не обязательно") + ")";
			priceLabel.text = priceSendlabel.text = costValue.ToString();
		}
		
		public void Hide()
		{
			giftPanel.SetActive(false);
			giftSendPanel.SetActive(false);
		}
		
		public void HideButton()
		{
			AudioManager.PlaySound(AudioManager.SoundList.Close);
			Hide();
		}

		public void HideButtonSend()
		{
			AudioManager.PlaySound(AudioManager.SoundList.Close);
			giftSendPanel.SetActive(false);
		}
		
		public void Show()
		{
			if (giftPanel.activeSelf)
				return;
			
			Awake();
			giftPanel.SetActive(false);
			giftPanel.SetActive(true);
		}
		
		void InitGiftCollection()
		{
			GiftsManager.LoadImagesToMemoryFromResources("Gift");

			var listOfElements = new List<GameObject>();
			// Gifts are numbered from 1 to elementsCount; giftNum is copied so each click handler
			// keeps its own number.
			for(int i = 1; i < (1 + GiftsManager.elementsCount); i++)
			{
				var prefabObj = NGUITools.AddChild(anchor, prefab);
				prefabObj.GetComponent<UI2DSprite>().sprite2D = GiftsManager.GetGiftSprite(i);
				int giftNum = i;
				EventDelegate.Add(prefabObj.GetComponent<FENNOVO_Button>().onClick, delegate {
					AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
					ShowSend(giftNum);
				});

				listOfElements.Add(prefabObj);
				int count = listOfElements.Count - 1;
				// Index 0 lands at x -170, y 0; index 4 lands in column 1 at x 0 and row 1 at y
				// -170.
				prefabObj.transform.localPosition = Vector3.right * (horizontalDiv * ((count % 3) - 1)) - 
					Vector3.up * (verticalDiv * (count / 3));
			}
			anchor.GetComponent<UIWidget>().height = 915;
			// Integer math: (915 - 56) / 2 = 429, so the anchor is moved up 429 units.
			anchor.transform.localPosition = Vector3.up * ((anchor.GetComponent<UIWidget>().height - 56) / 2);
		}

		void ShowSend(int num)
		{
			sprGiftSend.sprite2D = GiftsManager.GetGiftSprite(num);
			inputMessage.value = null;
			giftSendPanel.SetActive(true);

			// Clearing first leaves only the handler for the gift shown last.
			btnSend.onClick.Clear();
			EventDelegate.Add(btnSend.onClick, delegate {
				AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
				Send(num);
			});
		}

		public void Send(int num)
		{
			// The message is read when the queued action runs, not when Send is called.
			ActionManager.RequestAdd(()=> {
				ActionManager.Request<MailMainRequest>().SendNewPost(UIMail_main.currentId, inputMessage.value, num);
			});
		}
	}
}

/*
 * Decides when to ask the player to rate the game and runs the prompt. Static Check methods record
 * a pending prompt with its kind, condition and value. Init shows the window only if a prompt is
 * pending, at least 24 hours have passed since the last one and the per-player counter in
 * PlayerPrefs is below 2. Button handlers raise that counter, send an analytics event, and either
 * open the store page or switch to the written-feedback frame.
 */
using UnityEngine;
using System;
using I2.Loc;
using GameCore.UI.Notification;

namespace GameCore.UI.MarketRating {
	public class UIMarketRating : MonoBehaviour, Common.UIRootNode
	{
		static UIMarketRating instElement;

		/// <summary>
		/// The keys include the player id, so each player on the device keeps a separate counter.
		/// </summary>
		static private string prefsCollisey { get { return "MarketRatingType_Collisey_" + GameCore.Data.Player.player_id; } }
		static private string prefsCounter { get { return "MarketRatingType_Counter_" + GameCore.Data.Player.player_id; } }

		//---------------------------------------EXTERNAL CALLS-----------------

		static MessageType currentType = MessageType.Main;

		static int[] targetLevels = new int[] { 
			15, 20, 25
		};

		static int[] targetBoss = new int[] {
			4, 8, 12
		};

		static int[] targetTrophy = new int[] {
			3, 4, 5
		};

		/// <summary>
		/// An exact match on a target level marks the prompt as pending, and the values stay until
		/// Init shows it.
		/// </summary>
		static public void CheckRewardLevel(int level)
		{
			for (int i = 0; i < targetLevels.Length; i++)
				if (level == targetLevels[i]) {
					currentType = MessageType.Main;
					condition = "level";
					conditionVal = targetLevels[i];
					isShowWindow = true;
					break;
				}
		}

		static public void CheckRewardBoss(bool isWin, int bossnum)
		{
			// The number is decremented before the check, so a won boss 5 matches target 4.
			bossnum -= 1;

			if (!isWin)
				return;
			
			for (int i = 0; i < targetBoss.Length; i++)
				if (bossnum == targetBoss[i]) {
					currentType = MessageType.Battle;
					condition = "boss";
					conditionVal = targetBoss[i];
					isShowWindow = true;
					break;
				}
		}

		static public void CheckRewardTrophy(int trophyNum)
		{
			for (int i = 0; i < targetTrophy.Length; i++)
				if (trophyNum == targetTrophy[i]) {
					currentType = MessageType.Main;
					condition = "closeChapter";
					conditionVal = targetTrophy[i];

					isShowWindow = true;
					break;
				}
		}

		static public void CheckRewardCollisey(bool isWin)
		{
		}

		static public void CheckRewardMaze(bool isWin)
		{
		}

		/// <summary>
		/// Set by the Check methods and cleared when Init shows the window.
		/// </summary>
		static bool isShowWindow = false;
		//--------------------------------------------------------------------------
		static DateTime lastTime = new DateTime(1990, 1, 1);

		static int rate = 0;

		enum MessageType {
			Main,Battle
		}

		static string condition = null;
		static int conditionVal = 0;

		static public UIMarketRating Inst
		{
			get {
				if (instElement == null)
					instElement = GameCore.Common.ActionManager.Instance.State.GetSceneComponent<UIMarketRating>();
				return instElement;
			}
		}

		static void SendApsflyer(string text)
		{
			// The event name joins the condition, value and answer, for example rate_level_15_ok.
			text = "rate_" + condition + "_" + conditionVal + "_" + text;
			Debug.LogError("AF = " + text);
			AppsFlyerTrackerCallbacks.TrackEvent(text);
		}

		//-------------------------------------------------------------------------

		public FENNOVO_Button btnClose;
		public GameObject mainFrame;
		public UILabel labelDescription;
		public UILabel labelDescription2;
		public FENNOVO_Button[] btnRateGame = new FENNOVO_Button[5];

		public GameObject writingFrame;
		public FENNOVO_Button btnCloseWriting;
		public UIButton btnSend;
		public UIInput inputMessage;

		void Awake()
		{
			for (int i = 0; i < 5; i++) {
				// rating is copied on each pass so that each delegate keeps its own value from 1
				// to 5 rather than the final loop value.
				int rating = i + 1;
				EventDelegate.Add(btnRateGame[i].onClick, delegate {

					rate = rating;
					// Adding 100 puts the counter past the limit of 2 checked in Init, so after
					// any rating the prompt never shows again for this player.
					PlayerPrefs.SetInt(prefsCounter, PlayerPrefs.GetInt(prefsCounter, 0) + 100);

					// Ratings 1 to 3 switch to the writing frame; ratings 4 and 5 open the store
					// and close the window.
					if (rating < 4) {
						SendApsflyer("no");
						ShowFrame(false);
					} else {
						SendApsflyer("ok");
						UINotification.GoToMarketStatic();
						UpdateConditions();
					}
				});
				btnRateGame [i].transform.Find ("Num").GetComponent<UIWidget> ().color = Color.white;
			}

			EventDelegate.Add(btnClose.onClick, delegate {
				UpdateConditions();
			});

			EventDelegate.Add(btnCloseWriting.onClick, delegate {
				UpdateConditions();
			});

			EventDelegate.Add(btnSend.onClick, delegate {
				UpdateConditions();
				Tooltip.UITooltip.Show(I2.Loc.ScriptLocalization.Get("Спасибо") + "! " + I2.Loc.ScriptLocalization.Get("Ваша оценка отправлена разработчикам."), btnSend.transform, 0f, 100f);
			});

		}

		/// <summary>
		/// Hides quest notifications every frame while this window is active.
		/// </summary>
		void Update()
		{
			UINotification.HideQuestNotification ();
		}

		public void Init()
		{
			// At level 1 the counter and the timer are reset and nothing is shown.
			if (Data.Player.level == 1)
			{
				PlayerPrefs.DeleteKey (prefsCounter);
				lastTime = new DateTime(1990, 1, 1);

				return;
			}

			if (!isShowWindow)
				return;

			// This registration happens before the time and counter checks, so it runs whenever a
			// prompt is pending.
			if (!GameCore.Common.ActionManager.Instance.State.L_obj_not_disable.Contains(gameObject))
				GameCore.Common.ActionManager.Instance.State.L_obj_not_disable.Add(gameObject);

			// lastTime is static and starts in 1990, so the first prompt after launch passes, and
			// the 24-hour gap holds only within a session.
			TimeSpan ts = DateTime.UtcNow.Subtract(lastTime);
			if (ts.TotalHours < 24)
				return;

			if (gameObject.activeSelf)
				return;

			if (PlayerPrefs.GetInt(prefsCounter, 0) >= 2)
				return;
			
			Data.GeneralPrefs.SetObjActive(gameObject);

			ShowFrame(true);

			lastTime = DateTime.UtcNow;

			isShowWindow = false;

			switch (currentType) {
				case MessageType.Main:

					labelDescription.text = ScriptLocalization.Get("Хочешь реально улучшить игру?");
					labelDescription2.text = ScriptLocalization.Get("Дай 5 и напиши в отзывах, что улучшить!");

					break;
				case MessageType.Battle:

					labelDescription.text = ScriptLocalization.Get("Хочешь новые сражения?");
					labelDescription2.text = ScriptLocalization.Get("Дай пять и напиши в отзывах какие!");

					break;
			}

			inputMessage.defaultText = ScriptLocalization.Get("Введите текст отзыва") + "...";
		}

		/// <summary>
		/// Each dismissal or send adds 1, so two dismissals also stop future prompts; the window is
		/// then hidden.
		/// </summary>
		void UpdateConditions()
		{
			PlayerPrefs.SetInt(prefsCounter,PlayerPrefs.GetInt(prefsCounter, 0) + 1);
			Data.GeneralPrefs.SetObjActive(gameObject, false);
		}

		/// <summary>
		/// Exactly one of the rating frame and the writing frame is active.
		/// </summary>
		void ShowFrame(bool isMain)
		{
			Data.GeneralPrefs.SetObjActive(mainFrame, isMain);
			Data.GeneralPrefs.SetObjActive(writingFrame, !isMain);
		}
	}

}//namespace

/*
 * Controls the gifts frame on a profile. PrepareList clears the list when the viewed profile id
 * changes from the last one seen, and Show opens the frame and adjusts the list panel for one's
 * own profile. LoadPrevios and LoadNext queue paged requests around the ids of the first and last
 * loaded elements. Update repositions the list for 0.75 s after each opening.
 */
using UnityEngine;
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using EvnoNor;

namespace GameCore.UI.ProfileMain
{
	public class UIProfileMain_Gifts : MonoBehaviour
	{
		private static UIProfileMain_Gifts instValue;
		public static UIProfileMain_Gifts inst {
			get {
				if (instValue == null) {
					instValue = UIProfileMain.inst.GetComponent<UIProfileMain_Gifts> ();
				}
				return instValue;
			}
		}
		
		public GameObject objGiftsFrame;
		public GameObject objEditDescription;
		public GalvaroUnlimitedList unlimitedList;
		
		float countUpdate = 0;
		int lastId=-1;
		void OnEnable()
		{
			// Every enable starts with the frame closed and the list emptied.
			Hide();
		}
		public void Hide()
		{
			objGiftsFrame.SetActive(false);
			unlimitedList.SetNull();
		}
		/// <summary>
		/// Unlike Hide, this leaves the loaded list in place.
		/// </summary>
		public void HideWithSound()
		{
			AudioManager.PlaySound(AudioManager.SoundList.Close);
			objGiftsFrame.SetActive(false);
		}
		public void PrepareList()
		{
			// lastId starts at -1, so the first call records the current profile id and clears the
			// list.
			if(lastId!=UIProfileMain.static_panel_data.profile_id)
				unlimitedList.SetNull();
			lastId = UIProfileMain.static_panel_data.profile_id;
		}
		 
		public void Show()
		{
			if (!objGiftsFrame.activeSelf)
			{
				objGiftsFrame.SetActive(true);
				// Set only on an actual opening, which starts the relayout period in Update.
				countUpdate = 0.75f;
			}
			objEditDescription.SetActive(UIProfileMain.static_panel_data.me);
			if (UIProfileMain.static_panel_data.me)
				unlimitedList.panel.bottomAnchor.absolute = 55;
			else
				unlimitedList.panel.bottomAnchor.absolute = 5;
		}
		public void LoadPrevios()
		{
			ActionManager.RequestAdd(delegate{
				
				// Requires at least one loaded element; the first element's id is the paging
				// point, with true for earlier entries.
				ActionManager.Request<ProfileGiftRequest>().Send(true,unlimitedList.listOfElements[0].id);
			},"pgifts");
		}
		public void LoadNext()
		{
			ActionManager.RequestAdd(delegate{
				// Uses the last loaded element's id with false; both requests are queued under the
				// same "pgifts" key.
				ActionManager.Request<ProfileGiftRequest>().Send(false,unlimitedList.listOfElements[unlimitedList.listOfElements.Count-1].id);
			}
			,"pgifts");
		}
		
		
		void Update()
		{
			
			if (countUpdate > 0f)
			{
				// Runs every frame until the timer drops to zero, re-laying out the elements and
				// snapping the scroll view back to the top pivot.
				countUpdate-=Time.deltaTime;
				unlimitedList.ForceRepositElements();
				unlimitedList.scroll.contentPivot = UIWidget.Pivot.Top;
				unlimitedList.scroll.ResetPosition();
				
				unlimitedList.scroll.UpdatePosition();
				
			}
			
		}
		
	}
}

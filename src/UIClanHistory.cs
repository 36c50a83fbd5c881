/*
 * Drives the clan history screen. Set stores the data and resets the scroll view, and Update keeps
 * resetting it for a number of frames afterwards. ListGetPrev and ListGetNext request more entries
 * beyond the list's current id range. OnClose returns to the clan info view.
 */
using UnityEngine;
using GameCore.Tools;
using GameCore.Common;

using GameCore.UI.Animations;
using GameCore.UI.Common;
using GameCore.UI.Clan;
using GameCore.Data;

public class UIClanHistory : MonoBehaviour,UIRootNode
{
	#region SINGLETON

	static UIClanHistory instValue;
	public static UIClanHistory inst
    {
		get
        {
			if (instValue == null)
				instValue = ActionManager.Instance.State.GetSceneComponent<UIClanHistory>();
			return instValue;
		}
	}

	#endregion SINGLETON

	public UIScrollView scrollView;
	public FENNOVO_UnlimitedList_2 unlimitedList; 
	private PanelData lastPanelData;
	/// <summary>
	/// Frames left during which Update resets the scroll position; Set raises it to 10, so the
	/// reset runs on each of the next 10 frames.
	/// </summary>
	int isNeedResetPosition=3; //для корректной перезагрузки 

	public class PanelData
	{
        public PanelData()
        {
        }
	}

	public void Set(PanelData data)
	{
		isNeedResetPosition = 10; //для корректной перезагрузки 
		lastPanelData = data;
		scrollView.ResetPosition();
	}

	void OnDisable()
	{
		SetNull();
	}
	private void SetNull()
	{
	}

	void Update ()
	{
		if(isNeedResetPosition>0)
        {
			scrollView.ResetPosition();
			isNeedResetPosition--;
        }
	}

	public void  OnClose()
	{
		UIClanMain.fromClanInformWindow = false;
		ActionManager.Instance.State.GetSceneComponent<UIClanMain>().ShowClanInfo();
		AudioManager.PlaySound(AudioManager.SoundList.Close);
	}


	//Функция запроса продолжения списка
	public void ListGetPrev()
	{
		// A negative minCurId sends no request. The array holds a direction and a boundary id: -1
		// here, 1 in ListGetNext.
		if(unlimitedList.minCurId >= 0)
		{
			ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_History, new int[2]{-1, unlimitedList.minCurId});
		}
	}

	public void ListGetNext()
	{
		if(unlimitedList.maxCurId >= 0)
		{
			ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_History, new int[2]{1, unlimitedList.maxCurId});
		}
	}
}

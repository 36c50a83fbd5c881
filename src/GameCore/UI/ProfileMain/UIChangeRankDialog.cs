using GameCore.Common;
using GameCore.Net;
using GameCore.UI.ProfileMain;
using UnityEngine;

/// <summary>
/// Clan rank choice on the other player's profile. Button i stands for rank id i + 1. While a
/// change is with the server all buttons are off; ClanRequest.ChangeRank then selects the new rank
/// or turns them all on again.
/// </summary>
public class UIChangeRankDialog : MonoBehaviour
{
    public UIButton[] rankButtons = new UIButton[0];
    public UIButton buttonClose;

    int selectedRank = -1;

    void Awake()
    {
        for (int i = 0; i < rankButtons.Length; i++)
        {
            int rank = i + 1;
            EventDelegate.Add(rankButtons[i].onClick, () => { OnRank(rank); });
        }
        EventDelegate.Add(buttonClose.onClick, OnClose);
    }

    /// <summary>
    /// With enableAll every rank button is turned on again first, as after a failed change.
    /// </summary>
    public void ShowChangeRankDialog(bool enableAll = false)
    {
        if (enableAll)
        {
            EnableRunkAll(true);
        }
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Marks rank as the current one: its button goes off and the others on.
    /// </summary>
    public void SelectRunk(int rank)
    {
        selectedRank = rank;
        for (int i = 0; i < rankButtons.Length; i++)
        {
            rankButtons[i].isEnabled = i + 1 != rank;
        }
    }

    public void EnableRunkAll(bool enable)
    {
        for (int i = 0; i < rankButtons.Length; i++)
        {
            rankButtons[i].isEnabled = enable;
        }
    }

    void OnRank(int rank)
    {
        if (rank == selectedRank)
        {
            return;
        }
        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        EnableRunkAll(false);
        ActionManager.Instance.request_pool.GetRequest<ClanRequest>().ChangeRank(UIProfileMain.otherProfileId.ToString(), rank.ToString());
    }

    public void OnClose()
    {
        AudioManager.PlaySound(AudioManager.SoundList.Close);
        gameObject.SetActive(false);
    }
}

/*
 * On start, copies UITickets.strDeviceInformation into label; Update does nothing.
 */
using UnityEngine;

using GameCore.UI.Tickets;

public class LairCooldownTest : MonoBehaviour
{
    public UILabel label;

    void Start()
    {
        label.text = UITickets.strDeviceInformation;
    }
    void Update()
    {
    }
}

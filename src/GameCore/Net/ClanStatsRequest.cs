/*
 * Unity component exposing a clan budget history entry point that takes an integer id.
 */
using UnityEngine;
using MiniJSON;
using GameCore.Data;
using GameCore.UI;

namespace GameCore.Net
{
    public class ClanStatsRequest : MonoBehaviour
    {
        public void SendClanBudgetHistory(int id)
        {
        }
    }
}

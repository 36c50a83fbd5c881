using System.Collections.Generic;
using UnityEngine;
using GameCore.Common;
using GameCore.Data;
using GameCore.UI.FightMain_PVP;

namespace GameCore.UI.Reward
{
	/// <summary>
	/// The coliseum part of the reward window: the table of the fight's players with their points,
	/// the player's own line marked. UIFightMain_PVP hands the players over in L_players before it
	/// shows the reward.
	/// </summary>
	public class UIReward_v4_Colisey : MonoBehaviour, UIReward_v4_SceneInterface
	{
		public static List<UIFightMain_PVP.players> L_players;

		public UIGrid grid;
		public UILabel line_prefab;
		public Color color_me = new Color(1f, 0.9f, 0.5f);
		public Color color_other = Color.white;

		List<GameObject> lines = new List<GameObject>();

		public void PlayRewardSound()
		{
			bool win = L_players != null && L_players.Count > 0 && L_players[0].id == Player.player_id;
			AudioManager.PlaySound(win ? AudioManager.SoundList.ColiseyWin : AudioManager.SoundList.RewardLoseColisey);
		}

		public void PrepareDecorElements()
		{
			Clear();
			GeneralPrefs.SetObjActive(gameObject, true);
			if (L_players == null)
			{
				return;
			}
			int place = 1;
			foreach (UIFightMain_PVP.players p in L_players)
			{
				GameObject row = NGUITools.AddChild(grid.gameObject, line_prefab.gameObject);
				UILabel label = row.GetComponent<UILabel>();
				label.text = place + ". " + p.name + "  " + p.points;
				label.color = p.id == Player.player_id ? color_me : color_other;
				row.name = place.ToString("000");
				row.SetActive(true);
				lines.Add(row);
				place++;
			}
			grid.Reposition();
		}

		public void OnClose()
		{
			L_players = null;
			OnDisactive();
		}

		public void OnDisactive()
		{
			Clear();
			GeneralPrefs.SetObjActive(gameObject, false);
		}

		void Clear()
		{
			foreach (GameObject row in lines)
			{
				Destroy(row);
			}
			lines.Clear();
		}
	}
}

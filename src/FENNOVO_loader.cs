using System;
using System.Collections.Generic;
using UnityEngine;
using GameCore.Common;

/// <summary>
/// Art sets that screens load on demand, kept on the ActionManager object. questChapters holds the
/// decoration of each quest chapter (chapter 1 first), as the prefab sets it.
/// </summary>
public class FENNOVO_loader : MonoBehaviour
{
	[Serializable]
	public class QuestDecore
	{
		public Sprite[] sprites = new Sprite[5];
		public Vector3[] positions = new Vector3[5];
		public int[] depths = new int[5];
		public Sprite title;
	}

	public List<QuestDecore> questChapters = new List<QuestDecore>();

	/// <summary>
	/// The decoration of the chapter last prepared: five slots (a null sprite is an empty slot)
	/// and the title picture.
	/// </summary>
	public static class FENNOVO_quest_decore_loader
	{
		public static Sprite[] Spr_decore = new Sprite[5];
		public static Vector3[] V3_decore_pos = new Vector3[5];
		public static int[] int_decore_depth = new int[5];
		public static Sprite Spr_title;

		/// <summary>
		/// A chapter with no decoration set, or no loader on the ActionManager object, leaves
		/// every slot empty.
		/// </summary>
		public static void PrepareChapter(int chapter)
		{
			FENNOVO_loader loader = ActionManager.Instance != null ? ActionManager.Instance.GetComponent<FENNOVO_loader>() : null;
			QuestDecore decore = null;
			if (loader != null && chapter >= 1 && chapter <= loader.questChapters.Count)
			{
				decore = loader.questChapters[chapter - 1];
			}
			for (int x = 0; x < Spr_decore.Length; x++)
			{
				bool isSet = decore != null && x < decore.sprites.Length;
				Spr_decore[x] = isSet ? decore.sprites[x] : null;
				V3_decore_pos[x] = isSet && x < decore.positions.Length ? decore.positions[x] : Vector3.zero;
				int_decore_depth[x] = isSet && x < decore.depths.Length ? decore.depths[x] : 0;
			}
			Spr_title = decore != null ? decore.title : null;
		}
	}
}

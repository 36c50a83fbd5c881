using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore.UI.Shop
{
    /// <summary>
    /// The row pool of the shop's lists: rows are made from a prefab under the grid as a list grows
    /// and kept after that; each fill sets and shows the first rows, hides the rest and lays the
    /// grid out.
    /// </summary>
    public static class UIShopRows
    {
        /// <summary>
        /// Adds copies of prefab (their T) to rows until there is one for each info, fills each of
        /// those rows with its info and shows it, hides the rows past the list, and repositions the
        /// grid.
        /// </summary>
        public static void Show<TRow, TInfo>(List<TRow> rows, List<TInfo> infos, UIGrid grid, GameObject prefab, Action<TRow, TInfo> fill) where TRow : Component
        {
            while (rows.Count < infos.Count)
            {
                rows.Add(NGUITools.AddChild(grid.gameObject, prefab).GetComponent<TRow>());
            }

            for (int i = 0; i < rows.Count; i++)
            {
                if (i < infos.Count)
                {
                    fill(rows[i], infos[i]);
                    rows[i].gameObject.SetActive(true);
                }
                else
                {
                    rows[i].gameObject.SetActive(false);
                }
            }

            grid.Reposition();
        }

        /// <summary>
        /// The row's button runs onClick and nothing else: a reused row drops its last action.
        /// </summary>
        public static void SetClick(Component row, EventDelegate.Callback onClick)
        {
            UIButton button = row.GetComponent<UIButton>();
            button.onClick.Clear();
            EventDelegate.Add(button.onClick, onClick);
        }
    }
}

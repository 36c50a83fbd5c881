using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

namespace EvnoNor
{
    /// <summary>
    /// A list of server records (such as received gifts) shown as rows under the scroll view, one
    /// below another in the order they were added. Each row is made from prefab and filled by its
    /// GalvaroUnlimitedListElement. Rows deleted without force stay until CheckForceDeleting.
    /// </summary>
    public class GalvaroUnlimitedList : MonoBehaviour
    {
        /// <summary>
        /// One record: its id, its row's height (0 until the row has been filled) and the server's
        /// data for it.
        /// </summary>
        public class ElementData
        {
            public int id;
            public int height;
            public JSONObject response;
            public GameObject obj;

            public ElementData(int id, int height, JSONObject response)
            {
                this.id = id;
                this.height = height;
                this.response = response;
            }
        }

        public UIPanel panel;
        public UIScrollView scroll;
        public GameObject prefab;

        public List<ElementData> listOfElements = new List<ElementData>();

        List<GameObject> rowsToDelete = new List<GameObject>();

        public void AddElement(ElementData data)
        {
            listOfElements.Add(data);
            data.obj = NGUITools.AddChild(scroll.gameObject, prefab);
            GalvaroUnlimitedListElement element = data.obj.GetComponent<GalvaroUnlimitedListElement>();
            if (element != null)
            {
                element.Init(data);
                data.height = element.GetHeight();
            }
            ForceRepositElements();
        }

        /// <summary>
        /// The record leaves the list at once; its row goes now with isForce, otherwise at the next
        /// CheckForceDeleting.
        /// </summary>
        public void DeleteElement(ElementData data, bool isForce)
        {
            listOfElements.Remove(data);
            if (data.obj != null)
            {
                rowsToDelete.Add(data.obj);
                data.obj = null;
            }
            if (isForce)
            {
                CheckForceDeleting();
            }
        }

        public void CheckForceDeleting()
        {
            if (rowsToDelete.Count == 0)
            {
                return;
            }
            foreach (GameObject row in rowsToDelete)
            {
                if (row != null)
                {
                    Destroy(row);
                }
            }
            rowsToDelete.Clear();
            ForceRepositElements();
        }

        /// <summary>
        /// After rows have gone, the view is brought back inside the remaining rows: to the top when
        /// they fit, otherwise so the last row ends at the bottom of the view.
        /// </summary>
        public void CheckForceScrollReposition()
        {
            float content = 0;
            foreach (ElementData d in listOfElements)
            {
                content += d.height;
            }
            float viewHeight = panel.GetViewSize().y;
            float viewBottom = panel.baseClipRegion.y + panel.clipOffset.y - viewHeight / 2f;
            if (content <= viewHeight)
            {
                scroll.ResetPosition();
            }
            else if (viewBottom < -content)
            {
                scroll.MoveRelative(Vector3.up * (viewBottom + content));
            }
        }

        /// <summary>
        /// Stacks the rows from the top of the scroll view down, each as high as its element says.
        /// </summary>
        public void ForceRepositElements()
        {
            float y = 0;
            foreach (ElementData d in listOfElements)
            {
                if (d.obj == null)
                {
                    continue;
                }
                GalvaroUnlimitedListElement element = d.obj.GetComponent<GalvaroUnlimitedListElement>();
                if (element != null)
                {
                    d.height = element.GetHeight();
                }
                d.obj.transform.localPosition = new Vector3(d.obj.transform.localPosition.x, -y, 0);
                y += d.height;
            }
        }

        public void SetNull()
        {
            foreach (ElementData d in listOfElements)
            {
                if (d.obj != null)
                {
                    rowsToDelete.Add(d.obj);
                }
            }
            listOfElements.Clear();
            CheckForceDeleting();
        }
    }
}

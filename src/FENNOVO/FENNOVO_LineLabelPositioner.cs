namespace FENNOVO {
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// A line of labels side by side: Init gives each label its text and lines them up from the
    /// left, width is the length of the whole line, and SetLinePosition moves the line's start.
    /// Labels missing for the texts given are made as children.
    /// </summary>
    public class FENNOVO_LineLabelPositioner : MonoBehaviour {
        public List<UILabel> listOfLabels = new List<UILabel>();

        public float width;

        public void Init(string[] texts) {
            while (listOfLabels.Count < texts.Length) {
                UILabel made = NGUITools.AddChild(gameObject).AddComponent<UILabel>();
                made.overflowMethod = UILabel.Overflow.ResizeFreely;
                if (listOfLabels.Count > 0 && listOfLabels[0] != null) {
                    made.fontSize = listOfLabels[0].fontSize;
                    made.trueTypeFont = listOfLabels[0].trueTypeFont;
                    made.depth = listOfLabels[0].depth;
                }
                listOfLabels.Add(made);
            }
            width = 0;
            for (int i = 0; i < listOfLabels.Count; i++) {
                UILabel label = listOfLabels[i];
                bool isUsed = i < texts.Length;
                if (label.gameObject.activeSelf != isUsed)
                    label.gameObject.SetActive(isUsed);
                if (!isUsed)
                    continue;
                label.pivot = UIWidget.Pivot.Left;
                label.text = texts[i];
                label.AssumeNaturalSize();
                label.transform.localPosition = new Vector3(width, label.transform.localPosition.y, 0);
                width += label.width;
            }
        }

        public void SetLinePosition(float x) {
            Vector3 p = transform.localPosition;
            transform.localPosition = new Vector3(x, p.y, p.z);
        }
    }
}

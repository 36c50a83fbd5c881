namespace GameCore.Tools
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Vertical layout of widgets that share a parent, in the parent's local units.
    /// </summary>
    public static class WidgetHelper
    {
        /// <summary>
        /// Stacks the active widgets from top to bottom in list order: the first stays where it
        /// is, each next one is moved so that its top edge is spacing below the bottom edge of
        /// the one before.
        /// </summary>
        public static void Arrange(List<UIWidget> widgets, float spacing)
        {
            bool first = true;
            float bottom = 0f;
            foreach (UIWidget widget in widgets)
            {
                if (widget == null || !widget.gameObject.activeSelf)
                {
                    continue;
                }
                if (!first)
                {
                    SetTop(widget, bottom - spacing);
                }
                first = false;
                bottom = Top(widget) - widget.height;
            }
        }

        /// <summary>
        /// Sets the background's height and vertical position so that it covers the active
        /// widgets with padding above and below.
        /// </summary>
        public static void ResizeToFit(UIWidget background, List<UIWidget> widgets, float padding)
        {
            if (background == null)
            {
                return;
            }
            bool any = false;
            float top = 0f;
            float bottom = 0f;
            foreach (UIWidget widget in widgets)
            {
                if (widget == null || !widget.gameObject.activeSelf)
                {
                    continue;
                }
                float t = Top(widget);
                float b = t - widget.height;
                if (!any || t > top)
                {
                    top = t;
                }
                if (!any || b < bottom)
                {
                    bottom = b;
                }
                any = true;
            }
            if (!any)
            {
                return;
            }
            background.height = Mathf.RoundToInt(top - bottom + padding * 2f);
            SetTop(background, top + padding);
        }

        /// <summary>
        /// Share of the height below the pivot: 0 for bottom pivots, 0.5 for middle ones, 1 for
        /// top ones.
        /// </summary>
        static float PivotY(UIWidget widget)
        {
            switch (widget.pivot)
            {
                case UIWidget.Pivot.TopLeft:
                case UIWidget.Pivot.Top:
                case UIWidget.Pivot.TopRight:
                    return 1f;
                case UIWidget.Pivot.BottomLeft:
                case UIWidget.Pivot.Bottom:
                case UIWidget.Pivot.BottomRight:
                    return 0f;
                default:
                    return 0.5f;
            }
        }

        static float Top(UIWidget widget)
        {
            return widget.transform.localPosition.y + (1f - PivotY(widget)) * widget.height;
        }

        static void SetTop(UIWidget widget, float top)
        {
            Vector3 pos = widget.transform.localPosition;
            pos.y = top - (1f - PivotY(widget)) * widget.height;
            widget.transform.localPosition = pos;
        }
    }
}

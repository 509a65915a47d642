/*
 * Makes several chart elements act as one, so that a chart can treat an indicator's lines, areas
 * and candlesticks as a single element. Each call is passed down to the parts, and their answers
 * are combined: the horizontal extent comes from the outermost parts, the value range spans every
 * part's range, and mouse distance is taken from the nearest visible part. Insert registers each
 * part as a logical and visual child of the group and hands it the group's chart. That way a part
 * added before or after the group joins a chart still ends up pointing at that chart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ChartSellaVik.Viz
{
    /// <summary>
    /// A chart element made of chart elements (an indicator's lines, areas and candlesticks).
    /// The parts are its children: they draw themselves and find their resources through it.
    /// </summary>
    public class ChartElementGroup : ChartElement
    {
        /// <summary>
        /// Order matters: GetVisualChild serves the parts in this order, so the parts at the front
        /// are drawn first.
        /// </summary>
        private List<ChartElement> elements = new List<ChartElement>();

        #region properties

        /// <summary>
        /// The leftmost Left of the parts. For example, parts at 3 and 1 give 1. With no parts the
        /// result stays NaN.
        /// </summary>
        public override double Left
        {
            get
            {
                double left = double.NaN;
                foreach (ChartElement ce in elements)
                {
                    if (double.IsNaN(left) || ce.Left < left)
                        left = ce.Left;
                }
                return left;
            }
        }

        /// <summary>
        /// The rightmost Right of the parts, found the same way as Left. With no parts the result
        /// stays NaN.
        /// </summary>
        public override double Right
        {
            get
            {
                double right = double.NaN;
                foreach (ChartElement ce in elements)
                {
                    if (double.IsNaN(right) || ce.Right > right)
                        right = ce.Right;
                }
                return right;
            }
        }

        public override bool Highlight
        {
            get { return base.Highlight; }
            // Highlighting the group highlights every part, so the whole indicator lights up
            // together.
            set
            {
                base.Highlight = value;
                foreach (ChartElement ce in elements)
                {
                    ce.Highlight = value;
                }
            }
        }

        /// <summary>
        /// WPF reads this count and GetVisualChild to walk the group's visual tree. Both come from
        /// the same list, so they always agree.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return elements.Count; }
        }

        protected override IEnumerator LogicalChildren
        {
            get { return elements.GetEnumerator(); }
        }

        #endregion

        #region parts

        public void Add(ChartElement ce)
        {
            Insert(elements.Count, ce);
        }

        /// <summary>
        /// Inserts a part; the ones at the front are drawn first, under the others
        /// </summary>
        public void Insert(int index, ChartElement ce)
        {
            // The part is added to the list and also attached as a logical and visual child.
            // Without both links WPF would neither lay the part out nor render it.
            elements.Insert(index, ce);
            AddLogicalChild(ce);
            AddVisualChild(ce);
            // A group not yet on a chart passes the chart on later, through SetParentChart.
            if (ParentChart != null)
                ce.SetParentChart(ParentChart);
            InvalidateMeasure();
            InvalidateVisual();
        }

        /// <summary>
        /// Takes all the parts out
        /// </summary>
        public void Clear()
        {
            // Each part is detached from the visual and logical trees before the list is emptied,
            // so no part is left attached without being listed.
            foreach (ChartElement ce in elements)
            {
                RemoveVisualChild(ce);
                RemoveLogicalChild(ce);
            }
            elements.Clear();
            InvalidateMeasure();
            InvalidateVisual();
        }

        protected override Visual GetVisualChild(int index)
        {
            return elements[index];
        }

        public override void SetParentChart(Chart chart)
        {
            base.SetParentChart(chart);
            foreach (ChartElement ce in elements)
            {
                ce.SetParentChart(chart);
            }
        }

        #endregion

        #region ChartElement

        /// <summary>
        /// Asks the parts in list order. The first index other than -1 wins, and -1 means no part
        /// has a point at x.
        /// </summary>
        public override int Find(double x)
        {
            foreach (ChartElement ce in elements)
            {
                int i = ce.Find(x);
                if (i != -1)
                    return i;
            }
            return -1;
        }

        public override double MouseDistance(Point p)
        {
            // Hidden parts are skipped. If no part is visible, the result stays at positive
            // infinity, so the group is never the nearest element.
            double distance = double.PositiveInfinity;
            foreach (ChartElement ce in elements)
            {
                if (ce.Visibility == Visibility.Visible)
                    distance = Math.Min(distance, ce.MouseDistance(p));
            }
            return distance;
        }

        public override void FilterPoints()
        {
            foreach (ChartElement ce in elements)
            {
                ce.FilterPoints();
            }
            // The range is computed only after every part has refreshed its own Max and Min.
            SetRange();
        }

        public override void AbsoluteFilterPoints()
        {
            foreach (ChartElement ce in elements)
            {
                ce.AbsoluteFilterPoints();
            }
            SetRange();
        }

        private void SetRange()
        {
            // Starts from the opposite extremes. A part whose Max or Min is NaN adds nothing. For
            // example, Maxes of 5, NaN and 8 give 8. If every part is NaN, or there are no parts,
            // Max stays double.MinValue and Min stays double.MaxValue.
            Max = double.MinValue;
            Min = double.MaxValue;
            foreach (ChartElement ce in elements)
            {
                if (!double.IsNaN(ce.Max))
                    Max = Math.Max(Max, ce.Max);
                if (!double.IsNaN(ce.Min))
                    Min = Math.Min(Min, ce.Min);
            }
        }

        public override void SourceChanged()
        {
            SourceChanged(true);
        }

        /// <summary>
        /// Refresh set to false recomputes the points and range but leaves the redraw to the
        /// caller.
        /// </summary>
        public void SourceChanged(bool Refresh)
        {
            AbsoluteFilterPoints();

            if (Refresh)
                InvalidateVisual();
        }

        public override void Destroy()
        {
            base.Destroy();
            foreach (ChartElement ce in elements)
            {
                ce.Destroy();
            }
        }

        #endregion

        #region layout and rendering

        /// <summary>
        /// Every part is measured with all the available space. The group itself asks for no size.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (ChartElement ce in elements)
            {
                ce.Measure(availableSize);
            }
            return new Size();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (ChartElement ce in elements)
            {
                // Each part is arranged in the group's whole rectangle from its origin, so all
                // parts share one coordinate space.
                ce.Arrange(new Rect(finalSize));
            }
            return finalSize;
        }

        /// <summary>
        /// The group has nothing of its own to draw: it has its parts draw themselves again
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            foreach (ChartElement ce in elements)
            {
                ce.InvalidateVisual();
            }
        }

        #endregion
    }
}

using System.Windows;
using System.Windows.Media;
using ChartSellaVik.Helper;

namespace ChartSellaVik.Viz
{
    /// <summary>
    /// Tracks a chart's current view params
    /// </summary>
    public class ViewMatrix
    {
        public Transform Transform { get; set; }
        public Chart Parent { get; private set; }
        public bool RestrictChart { get; set; }

        public ViewMatrix(Chart _Parent)
        {
            Parent = _Parent;
            RestrictChart = true;
            Transform = new TranslateTransform(0, 0);
        }

        public XAxisLink XAxisLink { get; set; }

        /// <summary>
        /// Converts screen point to relative location point using the Transform
        /// </summary>
        /// <param name="point">   
        /// A point that is going to be changed according to Method passed
        /// </param>
        /// <returns>Returns the required relative location point</returns>
        public Point PointFromScreen(Point point)
        {
            return Transform.Inverse.Transform(point);
        }

        /// <summary>
        /// Converts  relative location point to screen point using the Transform
        /// </summary>
        /// <param name="point">   
        /// A point that is going to be changed according to Method passed
        /// </param>
        /// <returns>Returns the required screen location point</returns>
        public Point PointToScreen(Point point)
        {
            return Transform.Transform(point);
        }

        /// <summary>
        /// Uses only M22 and OffsetY, so it matches PointToScreen only while the transform has no
        /// rotation or shear. XToScreen depends on the same condition.
        /// </summary>
        public double YToScreen(double Y)
        {
            return Transform.Value.M22 * Y + Transform.Value.OffsetY;
        }

        public double XToScreen(double X)
        {
            return Transform.Value.M11 * X + Transform.Value.OffsetX;
        }

        public double YFromScreen(double Y)
        {
            return (Y - Transform.Value.OffsetY) / Transform.Value.M22;
        }

        public double XFromScreen(double X)
        {
            return (X - Transform.Value.OffsetX) / Transform.Value.M11;
        }

        /// <summary>
        /// Composes the current matrix with M, with M applied after the current transform. If any
        /// resulting term is not finite the change is dropped and the transform stays as it was.
        /// </summary>
        private void ThisMatrixModify(Transform M)
        {
            var m11 = (Transform.Value.M11 * M.Value.M11 + Transform.Value.M12 * M.Value.M21);
            var m12 = Transform.Value.M11 * M.Value.M12 + Transform.Value.M12 * M.Value.M22;
            var m21 = Transform.Value.M21 * M.Value.M11 + Transform.Value.M22 * M.Value.M21;
            var m22 = Transform.Value.M21 * M.Value.M12 + Transform.Value.M22 * M.Value.M22;
            var offsetX = Transform.Value.OffsetX * M.Value.M11 + Transform.Value.OffsetY * M.Value.M21 + M.Value.OffsetX;
            var offsetY = Transform.Value.OffsetX * M.Value.M12 + Transform.Value.OffsetY * M.Value.M22 + M.Value.OffsetY;
            if (!m11.IsFinite() || !m12.IsFinite() || !m21.IsFinite() || !m22.IsFinite() || !offsetX.IsFinite() || !offsetY.IsFinite())
                return;

            // When linked to another chart's X axis, the X scale and offset are copied from that
            // chart and only the Y terms come from this composition. This keeps both charts
            // aligned horizontally.
            if (XAxisLink != null && XAxisLink.MotherChart != Parent)
            {
                Transform = new MatrixTransform(XAxisLink.MotherChart.View.Transform.Value.M11, XAxisLink.MotherChart.View.Transform.Value.M12, m21, m22, XAxisLink.MotherChart.View.Transform.Value.OffsetX, offsetY);
            }
            else
                Transform = new MatrixTransform(m11, m12, m21, m22, offsetX, offsetY);
        }

        public void MirrorX()
        {
            if (XAxisLink != null)
            {
                XAxisLink.Mirror();
            }
        }

		// This is the main method that modifies the matrix.
        public bool MatrixModify(Transform M)
        {
            var prevMatrix = Transform.Value;
            ThisMatrixModify(M);

            // Keeps the data on screen. If both data ends fall between 0 and 75% of the canvas
            // width, the view was zoomed out too far and the change is undone. Otherwise the left
            // end is pulled to 0, and a right end short of 75% is stretched about x = 0 to reach
            // it. Example: right at 300 on an 800-wide canvas scales by 600 / 300 = 2.
            if (RestrictChart)
            {
                var visibleRange = Parent.GetElementsLeftRight();
                // These sentinel values mean no element reported a range, so no restriction
                // applies.
                var noRange = visibleRange.Left == double.MaxValue || visibleRange.Right == double.MinValue;
                if (!noRange)
                {
                    var left = PointToScreen(new Point(visibleRange.Left, 0)).X;
                    var right = PointToScreen(new Point(visibleRange.Right, 0)).X;
                    var screenLeft = 0;
                    var screenRight = Parent.Canvas.ActualWidth* 0.75;
                    if (left > screenLeft && right < screenRight)
                        ThisMatrixModify(M.Inverse as Transform);
                    else
                    {
                        if (left > screenLeft)
                            ThisMatrixModify(new TranslateTransform(screenLeft - left, 0));
                        if (right < screenRight)
                        {
                            // Scaling about the origin only works while right is positive; at or
                            // below 0 a translate is used instead.
                            if (right > screenLeft)
                                ThisMatrixModify(new ScaleTransform(screenRight / right, 1));
                            else
                                ThisMatrixModify(new TranslateTransform(screenRight - right, 0));
                        }
                    }
                }
            }
            return prevMatrix != Transform.Value;
        }

        /// <summary>
        /// If value is 0, the chart does not change at all.
        /// Positive value mean zoom in, negative means zoom out.
        /// If value is 1.0, then chart is twice as big, if it is -0.5, then the chart is half as big.
        /// The scale factor is (1.0 + amount).
        /// </summary>
        /// <param name="amount"></param>
        public void Zoom(double amount, double centerX, double centerY)
        {
            MatrixModify(new ScaleTransform(1 + amount, 1 + amount, centerX, centerY));
            MirrorX();
        }

        public void Zoom(double amount, Point center)
        {
            Zoom(amount, center.X, center.Y);
        }

        public bool Pan(double X, double Y)
        {
            var RetVal = Translate(X, Y);
            MirrorX();
            return RetVal;
        }

        public bool Translate(double X, double Y)
        {
            return MatrixModify(new TranslateTransform(X, Y));
        }

        public void Scale(double X, double Y)
        {
            MatrixModify(new ScaleTransform(X, Y));
        }

        public void AdjustLeftRight(LeftRight data)
        {
            if (Parent.Canvas.ActualWidth != 0 && !double.IsNaN(data.Left) && !double.IsNaN(data.Right))
            {
                // Translates without restriction so data.Left lands on screen x 0. It then scales
                // so data.Right lands on the canvas width. Example: Right at 400 on a 1000-wide
                // canvas scales by 2.5. Skipped on a zero-width canvas or NaN bounds.
                var Left = PointToScreen(new Point(data.Left, 0));
                ThisMatrixModify(new TranslateTransform(0 - Left.X, 0));
                var Right = PointToScreen(new Point(data.Right, 0));
                MatrixModify(new ScaleTransform(Parent.Canvas.ActualWidth / Right.X, 1));
            }
            MirrorX();
        }
    }
}

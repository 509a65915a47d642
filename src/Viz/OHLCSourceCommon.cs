/*
 * Wraps a sequence of OHLCPoint as an OHLC source, where each array delegate returns the sequence
 * itself and each value delegate picks one field. Also defines two small value types, a left/right
 * range and an area point with one X and two Y bounds.
 */
using System;
using System.Collections.Generic;
using System.Windows;
namespace ChartSellaVik.Viz
{
    public class OHLCSourceCommon
    {
        public static OHLCSource<IEnumerable<OHLCPoint>, OHLCPoint, OHLCPoint, OHLCPoint, OHLCPoint, OHLCPoint> FromOHLCPoint(IEnumerable<OHLCPoint> Data)
        {
            return new OHLCSource<IEnumerable<OHLCPoint>, OHLCPoint, OHLCPoint, OHLCPoint, OHLCPoint, OHLCPoint>(Data)
                {
                    GetXArray = x => x,
                    GetXValue = x => x.X,
                    GetCloseArray = y => y,
                    GetCloseValue = y => y.Close,
                    GetOpenArray = y => y,
                    GetOpenValue = y => y.Open,
                    GetHighArray = y => y,
                    GetHighValue = y => y.High,
                    GetLowArray = y => y,
                    GetLowValue = y => y.Low,
                };
        }
    }
    public struct LeftRight
    {
        public double Left;
        public double Right;

        public LeftRight(double _Left, double _Right)
        {
            Left = _Left;
            Right = _Right;
        }

        public LeftRight(DateTime _Left, DateTime _Right)
        {
            // DateTime ends go through HideWeekend.CompressUp rather than being stored as raw
            // dates.
            Left = HideWeekend.CompressUp(_Left);
            Right = HideWeekend.CompressUp(_Right);
        }

        public override string ToString()
        {
            // Uses current-culture number formatting: Left 1.5 and Right 2 give "1.5,2" under a
            // period-decimal culture.
            return Left.ToString() + "," + Right.ToString();
        }
    }
    public struct AreaPoint
    {
        public double X;
        public double High;
        public double Low;

        public AreaPoint(double X, double High, double Low)
        {
            this.X = X;
            this.High = High;
            this.Low = Low;
        }
    }
}

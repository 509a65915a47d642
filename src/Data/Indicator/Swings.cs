/*
 * Builds a zigzag of swing points. X and Y hold alternating swing highs and lows, and the last
 * entry is the extreme of the leg still in progress. Calculate starts from the first close,
 * assuming an upward leg. For each later bar it either moves that last point to a more extreme
 * price, or, when price reverses by at least Sensitivity percent, appends a new point and flips
 * direction. The second constructor sets the asset and parameter and calculates at once, without
 * the volume check in Load.
 */
using System;
using System.Collections.Generic;
using ChartSellaVik.Viz;

namespace ChartSellaVik.Data.Indicator
{
    public class Swings : Indicator
    {
        public List<DateTime> X;
        public List<Double> Y;


        #region Load

        public Swings()
        {
            Info = new IndicatorInfo.IndInfo(1, 1);

            Info.ShortName = "Swings";
            Info.FullName = "Swings";
            Info.Overlay = true;

            // NumParams
            Info.NumParam[0] = new IndicatorInfo.NumParam() { Name = "Sensitivity", Value = 5, Min = 1, Max = 30, Increment = 1 };

            // Line Components
            Info.LineComponent[0] = new IndicatorInfo.Line()
            {
                Source = new LineSource<Swings, DateTime, Double>(this)
                {
                    GetXArray = (Swings y) => { return y.X; },
                    GetXValue = (DateTime y) => { return y.ToOADate(); },
                    GetYArray = (Swings y) => { return y.Y; },
                    GetYValue = (Double y) => { return y; }
                },
                doColor = true,
                Fill = true
            };
        }

        public Swings(Asset _asset, Int32 _Period)
            : this()
        {
            Asset = _asset;

            Info.NumParam[0].Value = _Period;

            Calculate();
        }

        #endregion


        public override void Calculate()
        {
            X = new System.Collections.Generic.List<DateTime>();
            Y = new System.Collections.Generic.List<Double>();

            X.Add(Asset.OHLC.Time(0));
            Y.Add(Asset.OHLC.Close(0));

            int sensitivity = (int)Info.NumParam[0].Value;
            // Sensitivity is a percentage of the last swing price. For 5 the fraction is 0.05, so
            // from a swing high of 200 a low of 190 or less (200 − 190 = 10 ≥ 10) starts a down
            // leg.
            double reversalFraction = .01 * sensitivity;

            bool up = true;
            
            for (int i=1;i<Asset.OHLC.Count;i++)
            {
                bool newhigh = false;
                bool newlow = false;

                // In an up leg a higher high extends the leg, while a large enough drop signals a
                // reversal; the down branch mirrors this.
                if (up)
                {
                    if (Asset.OHLC.High(i) > Y[Y.Count - 1])
                    {
                        newhigh = true;
                    }

                    if (Y[Y.Count - 1] - Asset.OHLC.Low(i) >= (Y[Y.Count - 1] * reversalFraction))
                    {
                        newlow = true;
                    }
                }
                else
                {
                    if (Asset.OHLC.Low(i) < Y[Y.Count - 1])
                    {
                        newlow = true;
                    }

                    if (Asset.OHLC.High(i) - Y[Y.Count - 1] >= (Y[Y.Count - 1] * reversalFraction))
                    {
                        newhigh = true;
                    }
                }

                // When one bar both extends the leg and reaches the reversal distance, the leg is
                // extended rather than reversed, so no point is appended.
                if (newhigh && newlow)
                {
                    //Outside Bar
                    if (up)
                    {
                        X[X.Count - 1] = Asset.OHLC.Time(i);
                        Y[Y.Count - 1] = Asset.OHLC.High(i);
                    }
                    else
                    {
                        X[X.Count - 1] = Asset.OHLC.Time(i);
                        Y[Y.Count - 1] = Asset.OHLC.Low(i);
                    }
                }
                else if (newhigh)
                {
                    // In an up leg the last point moves to this bar's high. In a down leg the high
                    // is far enough above the last low to start a new up leg, so a point is
                    // appended.
                    if (up)
                    {
                        X[X.Count - 1] = Asset.OHLC.Time(i);
                        Y[Y.Count - 1] = Asset.OHLC.High(i);
                    }
                    else
                    {
                        X.Add(Asset.OHLC.Time(i));
                        Y.Add(Asset.OHLC.High(i));
                        up = true;
                    }
                }
                else if (newlow)
                {
                    // Mirror of the high case: an up leg reverses by appending this low, while a
                    // down leg moves its last point to the lower low.
                    if (up)
                    {
                        X.Add(Asset.OHLC.Time(i));
                        Y.Add(Asset.OHLC.Low(i));
                        up = false;
                    }
                    else
                    {
                        X[X.Count - 1] = Asset.OHLC.Time(i);
                        Y[Y.Count - 1] = Asset.OHLC.Low(i);
                    }
                }
            }
        }
    }
}

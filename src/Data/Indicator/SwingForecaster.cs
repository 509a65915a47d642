/*
 * Forecasts the next swing point of an asset from its past swing legs. Calculate turns each leg
 * into a Fibonacci-rounded percent move. It predicts each next move as a weighted sum of earlier
 * moves and adjusts the weights by the prediction error as it goes. It then appends one projected
 * swing beyond the last real one. FindBest reruns Calculate over a grid of window sizes and
 * learning rates and keeps the pair whose forecasts best matched the later actual swings; setting
 * Period triggers that search, while setting Size or LearningRate only recalculates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChartSellaVik.Data;
using System.Windows;
using System.Windows.Controls;
using ChartSellaVik.Viz;
using ChartSellaVik.Helper;

namespace ChartSellaVik.Data.Indicator
{
  public class SwingForecaster : Indicator
  {

    #region State
    /// <summary>
    /// One entry per observed leg: the Fibonacci-rounded move divided by the price at the leg's
    /// start. These are both the inputs and the targets of the weight update.
    /// </summary>
    public List<double> PercentChange;

    /// <summary>
    /// Start point of each forecast leg, paired by index with Xf and Yf.
    /// </summary>
    public List<double> YStart;
    public List<DateTime> XStart;

    public List<DateTime> Xf;
    public List<double> Yf;

    /// <summary>
    /// Swing points rebuilt by each Calculate; the forecast point is appended to its lists.
    /// </summary>
    private Swings swings;

    private double[] fib = { 0.0, 0.236, 0.382, 0.5, 0.618, 0.764, 1.0 };
    /// <summary>
    /// Number of passes Calculate runs past the last real swing, and the offset FindBest uses to
    /// line forecasts up with actual swings.
    /// </summary>
    private int horizon = 1;
    private int _period = 10;
    private int _size = 2;
    private double _learningrate = 0.1;
    public int Period
    {
      get
      {
        return this._period;
      }
      set
      {
        if (value >= 1)
        {
          _period = value;
          // A valid Period starts the full search, which ends by recalculating.
          FindBest();
        }
      }
    }

    public int Size
    {
      get
      {
        return this._size;
      }
      set
      {
        if (value >= 1)
        {
          _size = value;
          Calculate();
        }
      }
    }

    public double LearningRate
    {
      get { return _learningrate; }
      set
      {
        if (value > 0)
        {
          _learningrate = value;
          Calculate();
        }
      }
    }
    #endregion

    #region Constructor
    public SwingForecaster()
    {
    }

    public SwingForecaster(Asset _asset)
    {
      this.Asset = _asset;

      // The search already ends with a Calculate of its own, so this call recomputes the same
      // result.
      FindBest();
      Calculate();
    }

    public SwingForecaster(Asset _asset, int _Period)
    {
      this.Asset = _asset;
      // Assigns the field so the search is skipped and the default Size and LearningRate are used.
      _period = _Period;
      Calculate();
    }
    #endregion
    #region Methods

    /// <summary>
    /// Rounds a ratio to the nearest Fibonacci level above its whole part.
    /// </summary>
    public double RoundToFib(double ratio)
    {
      // Example: 1.55 floors to 1, and the nearest of 1.0 through 2.0 is 1.5. Level 1.0 lets 1.9
      // round up to 2.0, and the strict comparison keeps the lower level on a tie.
      double subtraction = Math.Floor(ratio);
      double returnValue = subtraction;
      double difference = double.MaxValue;
      foreach (double level in fib)
      {
        if (Math.Abs(ratio - (subtraction + level)) < difference)
        {
          returnValue = subtraction + level;
          difference = Math.Abs(ratio - returnValue);
        }
      }
      return returnValue;
    }


    public void Calculate()
    {
      double[] weights = new double[Size];

      Xf = new List<DateTime>();
      Yf = new List<double>();

      XStart = new List<DateTime>();
      YStart = new List<double>();

      PercentChange = new List<double>();

      swings = new Swings(this.Asset, Period);

      double minRatio = double.MaxValue;
      double maxRatio = double.MinValue;
      double minSlope = double.MaxValue;
      double maxSlope = double.MinValue;
      double minPrice = double.MaxValue;
      double maxPrice = double.MinValue;

      double timeFromSwingToStart = 0;
      double numberOfSwings = 0;

      int ONEPAST = swings.Y.Count;

      // Too few swings for a window of Size earlier moves plus the two points a leg needs, so the
      // outputs stay empty.
      if (Size >= ONEPAST - 2)
      {
        return;
      }

      // With horizon 1, the pass at i == ONEPAST produces the forecast past the last real swing.
      for (int i = 2; i < ONEPAST + horizon; i++)
      {
        double slope = swings.Y[i - 1] - swings.Y[i - 2];

        double Change = 0;

        // Prediction needs more than Size stored moves because the window below skips the newest
        // one.
        if (this.PercentChange.Count > this.Size)
        {
          for (int k = 0; k < weights.Length; k++)
          {
            // The index runs from Count-1-Size up to Count-2; with Size 2 and Count 3 it reads
            // entries 0 and 1.
            Change += weights[k] * (PercentChange[(PercentChange.Count - 1) - (weights.Length - k)]);
          }

          // Floors the predicted fraction at Period/100, e.g. 0.1 for Period 10.
          Change = Math.Max(Change, this.Period * 0.01);

          double price = swings.Y[i - 1] * Change;
          double value = Math.Abs(price / slope);
          value = RoundToFib(value);

          slope = swings.Y[i - 1] - swings.Y[i - 2];

          // Subtracting slope times the Fibonacci multiple moves opposite to the previous leg.
          // Example: a rise of 10 ending at 100 with Change 0.1 gives price 10, value 1.0 and
          // predict 90.
          double predict = (swings.Y[i - 1]) - slope * value;

          if (i < ONEPAST)
          {
            Xf.Add(swings.X[i]);
            Yf.Add(predict);
          }
          else
          {
            DateTime lastSwing = swings.X.Last();
            // The projected time is the last swing plus the mean leg duration in OLE days, but
            // never earlier than the last bar.
            DateTime newEnd = DateTime.FromOADate(lastSwing.ToOADate() + (timeFromSwingToStart / numberOfSwings));
            newEnd = DateTime.FromOADate(Math.Max(newEnd.ToOADate(), this.Asset.OHLC.Time(this.Asset.OHLC.Count-1).ToOADate()));
            Xf.Add(newEnd);
            Yf.Add(predict);
            // Appending puts the forecast into the swing series, so the training block below
            // treats it as the next point.
            swings.X.Add(newEnd);
            swings.Y.Add(predict);
          }

          XStart.Add(swings.X[i - 1]);
          YStart.Add(swings.Y[i - 1]);
        }


        if (i < swings.Y.Count)
        {
          double priceChange = swings.Y[i] - swings.Y[i - 1];

          // Size of this leg as a Fibonacci multiple of the previous leg; slope2 turns it back
          // into a price distance.
          double ratio = Math.Abs(priceChange / slope);
          ratio = RoundToFib(ratio);

          double slope2 = Math.Abs(slope * ratio);

          double pricePercentChange = slope2 / swings.Y[i - 1];

          minRatio = Math.Min(minRatio, ratio);
          maxRatio = Math.Max(maxRatio, ratio);

          minSlope = Math.Min(minSlope, slope2);
          maxSlope = Math.Max(maxSlope, slope2);

          minPrice = Math.Min(minPrice, pricePercentChange);
          maxPrice = Math.Max(maxPrice, pricePercentChange);

          PercentChange.Add(pricePercentChange);
          timeFromSwingToStart += swings.X[i].ToOADate() - swings.X[i - 1].ToOADate();
          numberOfSwings += 1;

          if (PercentChange.Count > Size)
          {
            // Delta rule: the gap between the newest observed fraction and this pass's Change
            // moves each weight along its input. Change is 0 on passes where no prediction was
            // made.
            double error = (PercentChange.Last() - Change);
            for (int k = 0; k < weights.Length; k++)
            {
              weights[k] = weights[k] + (LearningRate) * error * (PercentChange[(PercentChange.Count - 1) - (weights.Length - k)]);
            }
          }
        }
      }
    }

    /// <summary>
    /// Searches size and learning rate for the most accurate forecast, then recalculates with them.
    /// </summary>
    public void FindBest()
    {
      double maxRatio = double.MinValue;
      int maxSize = 0;
      double maxLR = 0;
      for (int size = 1; size < 10; size++)
      {
        // Sizes 1 to 9, each with rates from 0.01 to about 0.25 in steps of 0.01.
        for (double lr = 0.01; lr < 0.255; lr += 0.01)
        {

          // Fields are set directly so the property setters don't start Calculate or FindBest
          // again.
          _learningrate = lr;
          _size = size;

          Calculate();


          double total = 0;
          double counter = 0;

          // After the forecast is appended, Count-1-horizon is the last real swing and
          // Yf.Count-1-horizon the forecast made for it, so both indexes walk back in step.
          int innerCounter = swings.Y.Count - 1 - horizon;

          // Scores only the later half of the forecasts; with 10 forecasts, i runs from 8 down to
          // 4.
          for (int i = Yf.Count - 1 - horizon;
            i >= Math.Max(Math.Round((double)Yf.Count / 2 - 1), 0); i--)
          {
            // One minus the relative error, so a perfect forecast scores 1.
            double delta = 1 - (Math.Abs(swings.Y[innerCounter] - Yf[i]) / swings.Y[innerCounter]);
            total += delta;
            counter += 1;

            innerCounter -= 1;
          }

          // An average over zero entries is NaN and never wins this comparison.
          if (total / counter > maxRatio)
          {
            maxRatio = total / counter; maxSize = size; maxLR = lr;
          }
        }
      }
      Debug.WriteLine("Max: " + maxRatio + " Size: " + maxSize + " Learn: " + maxLR);
      _size = maxSize;
      _learningrate = maxLR;

      Calculate();
    }
    #endregion
  }
}

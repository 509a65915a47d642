/*
 * Holds one traded instrument's quote, its fundamentals and its price history, and raises
 * PropertyChanged so bound views refresh. The setters for stored values compare first and notify
 * only on a change. Each setter also notifies the derived properties that read it, such as Change
 * or CalculatedPE. The derived ratios are recomputed from LastPrice and fall back to the stored
 * figure when the result is not usable. PreviousClose falls back to the OHLC history until it is
 * set, and UpdateFromOther copies quote and sync fields from another Asset.
 */
using System;
using System.ComponentModel;
using System.Windows;
using ChartSellaVik.Viz;

namespace ChartSellaVik.Data
{
    public class Asset : INotifyPropertyChanged
    {
        // basic info

        public int ID { get; set; }
        public string Exchange { get; set; }
        public string Sector { get; set; }
        public string Industry { get; set; }

        string _symbol;
        public string Symbol
        {
            get { return _symbol; }
            set { if (value != _symbol) { _symbol = value; OnPropertyChanged("Symbol"); } }
        }

        string _name;
        public string Name
        {
            get { return _name; }
            set { if (value != _name) { _name = value; OnPropertyChanged("Name"); } }
        }

        // stock info
        double _lastprice;
        public double LastPrice
        {
            get { return _lastprice; }
            set
            {
                if (value != _lastprice)
                {
                    _lastprice = value;

                    OnPropertyChanged("LastPrice");

                    // Every derived property that reads LastPrice is listed here; a new derived
                    // property that uses the price must be added too, or bound views keep showing
                    // its old value.
                    OnPropertyChanged("Change");
                    OnPropertyChanged("ChangeInPercent");
                    OnPropertyChanged("CalculatedPTB");
                    OnPropertyChanged("CalculatedPTS");
                    OnPropertyChanged("CalculatedDivYield");
                    OnPropertyChanged("CalculatedPE");
                }
            }
        }


        /// <summary>
        /// NaN marks the value as not set, and the getter then derives it from the history instead.
        /// </summary>
        double _previousclose = Double.NaN;

        public double PreviousClose
        {
            get
            {
                // When unset, the getter returns the close at index Count - 2 of OHLC, the entry
                // before the last; with fewer than two entries it returns NaN, which makes Change
                // NaN and ChangeInPercent 0.
                if (Double.IsNaN(_previousclose))
                {
                    // if this is not the first index
                    if (OHLC.Count > 1)
                        return OHLC.Close(OHLC.Count - 2);
                    else
                        return Double.NaN;
                }
                else
                    return _previousclose;
            }
            set
            {
                if (value != _previousclose)
                {
                    _previousclose = value;
                    OnPropertyChanged("PreviousClose");
                    OnPropertyChanged("Change");
                    OnPropertyChanged("ChangeInPercent");
                }
            }
        }

        bool _isupdating;
        public bool IsUpdating
        {
            get { return _isupdating; }
            set
            {
                if (value != _isupdating)
                {
                    _isupdating = value;
                    OnPropertyChanged("IsUpdating");
                    OnPropertyChanged("IsNotUpdating");
                }
            }
        }
        public bool IsNotUpdating
        {
            get { return !_isupdating; }
        }

        double _pe;
        public double PE
        {
            get { return _pe; }
            set
            {
                if (value != _pe)
                {
                    _pe = value;
                    OnPropertyChanged("PE");
                    OnPropertyChanged("CalculatedPE");
                    OnPropertyChanged("CalculatedPTB");
                    OnPropertyChanged("CalculatedPTS");
                }
            }
        }
        public double CalculatedPE
        {
            get
            {
                // Example: LastPrice 50 and EPS 2.5 give 20. An EPS of 0 gives infinity and a
                // negative EPS gives a negative ratio; both cases fall back to the stored PE.
                double result = LastPrice / EPS;

                if (Helper.MyMath.IsFinite(result) && result > 0)
                    return result;

                return PE;
            }
        }

        double _eps;
        public double EPS
        {
            get { return _eps; }
            set
            {
                if (_eps != value)
                {
                    _eps = value;
                    OnPropertyChanged("EPS");
                    OnPropertyChanged("CalculatedPE");
                    OnPropertyChanged("CalculatedPTB");
                    OnPropertyChanged("CalculatedPTS");
                }
            }
        }

        double _divyield;
        public double DivYield
        {
            get { return _divyield; }
            set
            {
                if (_divyield != value)
                {
                    _divyield = value;
                    OnPropertyChanged("DivYield");
                    OnPropertyChanged("CalculatedDivYield");
                }
            }
        }
        public double CalculatedDivYield
        {
            get
            {
                // The stored DivYield is used when there is no positive dividend per share or no
                // positive price. NaN needs its own check because NaN <= 0 is false. Otherwise DPS
                // 2 at price 50 gives 4 percent.
                if (DPS <= 0 || double.IsNaN(DPS) || LastPrice <= 0)
                    return DivYield;

                return DPS / LastPrice * 100;
            }
        }

        double _shares;
        public double Shares
        {
            get { return _shares; }
            set
            {
                if (_shares != value)
                {
                    _shares = value;
                    OnPropertyChanged("Shares");
                }
            }
        }

        double _dps;
        public double DPS
        {
            get { return _dps; }
            set
            {
                if (_dps != value)
                {
                    _dps = value;
                    OnPropertyChanged("DPS");
                    OnPropertyChanged("CalculatedDivYield");
                }
            }
        }

        double _peg;
        public double PEG
        {
            get { return _peg; }
            set
            {
                if (_peg != value)
                {
                    _peg = value;
                    OnPropertyChanged("PEG");
                }
            }
        }

        double _pts;
        public double PTS
        {
            get { return _pts; }
            set
            {
                if (_pts != value)
                {
                    _pts = value;

                    OnPropertyChanged("PTS");
                    OnPropertyChanged("CalculatedPTS");
                }
            }
        }
        public double CalculatedPTS
        {
            get
            {
                // PE * EPS is the price implied by the stored ratios, and dividing it by PTS gives
                // sales per share, so the current price over that rescales PTS. Example: PE 20,
                // EPS 2.5 and PTS 2 give 50 / 2 = 25, so a price of 60 yields 2.4. A zero PE or
                // EPS, or any NaN input, gives a non-finite result, and the stored PTS is
                // returned.
                double result = LastPrice / ((PE * EPS) / PTS);
                if (Helper.MyMath.IsFinite(result))
                    return result;

                return PTS;
            }
        }

        double _ptb;
        public double PTB
        {
            get { return _ptb; }
            set
            {
                if (_ptb != value)
                {
                    _ptb = value;
                    OnPropertyChanged("PTB");
                    OnPropertyChanged("CalculatedPTB");
                }
            }
        }
        public double CalculatedPTB
        {
            get
            {
                // Logs the stored PTB on every read, and bound views read this property whenever
                // LastPrice, PE, EPS or PTB changes.
                Helper.Debug.WriteLine(PTB);
                // Uses the same rescaling as CalculatedPTS: PE * EPS / PTB is book value per
                // share. Example: PE 10, EPS 3 and PTB 1.5 give 20, so a price of 40 yields 2.
                double result = LastPrice / (PE * EPS / PTB);

                if (Helper.MyMath.IsFinite(result))
                    return result;

                return PTB;
            }
        }

        public bool DoLiveUpdates = true;

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion


        public System.DateTime LastSyncWithServer = Database.MinDateTime;

        public System.DateTime LastHistoricalServerUpdateDate = Database.MinDateTime;

        /// <summary>
        /// Created in the constructor, so the PreviousClose getter can read OHLC.Count without a
        /// null check.
        /// </summary>
        public OHLC OHLC;

        public object Tag;

        public Asset()
        {
            OHLC = new OHLC();
        }

        public void UpdateFromOther(Asset other)
        {
            // Copies only quote and sync fields; the fundamentals, Sector, Industry, ID and the
            // OHLC history stay as they were. Reading other.PreviousClose may return a value
            // derived from the other asset's history, which is then stored here as a fixed value.
            Symbol = other.Symbol;
            Name = other.Name;
            LastPrice = other.LastPrice;
            Exchange = other.Exchange;
            LastSyncWithServer = other.LastSyncWithServer;
            PreviousClose = other.PreviousClose;
            LastHistoricalServerUpdateDate = other.LastHistoricalServerUpdateDate;
        }


        public class InvalidAssetException : ApplicationException
        {
            public InvalidAssetException(string message) : base(message)
            {

            }
        }
        /// <summary>
        /// Unlike InvalidAssetException, building one of these also writes its message to the debug
        /// log.
        /// </summary>
        public class AssetIsNullException : ApplicationException
        {
            public AssetIsNullException(string message) : base(message)
            {
                Helper.Debug.WriteLine(message);
            }
        }

        /// <summary>
        /// Example: LastPrice 52 and PreviousClose 50 give 2. The setter inverts this, so setting
        /// Change to 2 at price 52 stores PreviousClose 50.
        /// </summary>
        public double Change
        {
            get { return LastPrice - PreviousClose; }

            set
            {
                PreviousClose = LastPrice - value;
            }
        }

        public double ChangeInPercent
        {
            get
            {
                // With the numbers above, 2 / 50 * 100 = 4. A zero or NaN previous close makes the
                // result infinite or NaN, and that is reported as 0.
                double ret = Change / PreviousClose * 100;

                if (!Double.IsNaN(ret) && !Double.IsInfinity(ret))
                    return ret;

                return 0;
            }
        }

        public override string ToString()
        {
            return Symbol + " " + Exchange;
        }




        // Diagnostic



        public bool HasData
        {
            get { return (OHLC != null && OHLC.Count > 0); }
        }

        public bool IsValid
        {
            // Requires a Name other than the empty string, and both LastPrice and PreviousClose
            // not NaN; PreviousClose here may be the value derived from OHLC.
            get { return (Name != "" && !Double.IsNaN(LastPrice) && !Double.IsNaN(PreviousClose)); }
        }
        public bool IsQuoteUpdateOld
        {
            get
            { 
                // Whether the quote is stale is decided entirely by SellaVik.NeedUpdating for this
                // asset.
                return SellaVik.NeedUpdating(this);
            }
        }
    }
}

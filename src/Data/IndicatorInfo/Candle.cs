/*
 * Holds the plain data objects that describe how an indicator is drawn and configured: Candle for
 * a candle series, and IndInfo for names, parameters and the arrays of line, area and text
 * components. Indicators fill an IndInfo in their constructors. The sized constructors only
 * allocate the arrays, and the caller must set each element.
 */
using System;

namespace ChartSellaVik.Data.IndicatorInfo
{
    public class Candle
    {
        public Viz.IOHLCSource Source;
        public string Name = "";
        public string UpColor = "UpCandleColor";
        public string DownColor = "DownCandleColor";
        public string OutlineColor = "";
        public string StrokeColor = "";
        /// <summary>
        /// ShowAsLine starts true, so an indicator that wants real candles must set it false
        /// itself.
        /// </summary>
        public bool doColor, doFill, ShowAsLine = true, ModifyShowAsLine;
    }

    

    public class IndInfo
    {
        public string ShortName, FullName;

        public bool Overlay, doThickness = true, ShowContextMenuOnFirstCreate = true;

        public NumParam[] NumParam;
        public Line[] LineComponent;
        public Area[] AreaComponent;
        public AreaSingleColor[] AreaSingleColorComponent;
        public Candle CandleComponent;
        public TextOutput[] TextOutput;
        public BoolParam[] BoolParam;

        public bool RequireVolume = false, ForRegisteredOnly;

        public int MainLineIndex = 0;

        public IndInfo()
        {
        }

        public IndInfo(int num_NumParam, int num_LineComponent)
        {
            NumParam = new NumParam[num_NumParam];
            LineComponent = new Line[num_LineComponent];
        }
        public IndInfo(int num_NumParam, int num_LineComponent, int num_AreaComponent)
        {
            NumParam = new NumParam[num_NumParam];
            LineComponent = new Line[num_LineComponent];
            AreaComponent = new Area[num_AreaComponent];
        }

        public string GetExtraText()
        {
            if (NumParam == null || NumParam.Length == 0)
                return "";
            string result = "(";
            foreach (NumParam np in NumParam)
            {
                // Each value is rounded to at most two decimals, and the trailing ", " is then
                // trimmed. Values 10 and 2.5 give "(10, 2.5)", and a single value of 1.234 gives
                // "(1.23)".
                result += string.Format("{0:0.##}", np.Value) + ", ";
            }
            result = result.TrimEnd(' ');
            result = result.TrimEnd(',');
            result += ")";
            
            return result;
        }
    }
}

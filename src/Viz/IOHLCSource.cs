/*
 * Gives candlestick bars by index: an x value with open, high, low and close, plus the object
 * returned by PointerDataSource.
 */
namespace ChartSellaVik.Viz
{
    public interface IOHLCSource
    {
        int Count();
        double X(int index);
        double Close(int index);
        double Open(int index);
        double High(int index);
        double Low(int index);
        object PointerDataSource();
    }
}

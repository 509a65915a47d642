/*
 * Gives an area's points by index: an x value with an upper and a lower bound.
 */
namespace ChartSellaVik.Viz
{
    public interface IAreaSource
    {
        int Count();
        double X(int index);
        double High(int index);
        double Low(int index);
    }
}

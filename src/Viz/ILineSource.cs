/*
 * Gives a line's points by index: an x value and a y value for each.
 */
namespace ChartSellaVik.Viz
{
    public interface ILineSource
    {
        int Count();
        double X(int index);
        double Y(int index);
    }
}

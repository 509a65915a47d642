/*
 * Enumerates two period choices, Daily and Weekly, and no others.
 */
namespace ChartSellaVik.Data
{
    public enum Periods { Daily, Weekly }
}

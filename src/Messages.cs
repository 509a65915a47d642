/*
 * Builds the message shown when an indicator needs volume data that an asset lacks.
 */
namespace ChartSellaVik
{
    public static class Messages
    {
        public static string NoVolume(Data.Asset asset)
        {
            return asset.Symbol + " has no volume data, and this indicator needs it.";
        }
    }
}

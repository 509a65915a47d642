/*
 * Holds two indices, a fill flag and a name for a single-colour area.
 */
namespace ChartSellaVik.Data.IndicatorInfo
{
	public class AreaSingleColor{
		public int HighIndex;
		public int LowIndex;
		public bool doFill = true;

		public string Name = "";
	}
}

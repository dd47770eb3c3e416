namespace SoaringDotNET.Data
{
	/// <summary>
	/// One recorded fix; fixTime in seconds (UTC of day), altitudes in metres.
	/// </summary>
	public class FlightPoint : WgsPoint
	{
		public int pAlt;
		public int gnssAlt;
		public int fixTime;
		public int engineNoiseLevel;

		public FlightPoint()
		{
		}

		public FlightPoint(int lat, int lon, int fixTime, int pAlt, int gnssAlt, int engineNoiseLevel) : base(lat, lon)
		{
			this.fixTime = fixTime;
			this.pAlt = pAlt;
			this.gnssAlt = gnssAlt;
			this.engineNoiseLevel = engineNoiseLevel;
		}

		/// <summary>
		/// The barometric altitude.
		/// </summary>
		public int Elevation
		{
			get { return pAlt; }
		}

		/// <summary>
		/// Ground speed from this fix to next; 0 when no time lies between them.
		/// </summary>
		public double speedKMH(FlightPoint next)
		{
			int dt = next.fixTime - fixTime;
			return dt == 0 ? 0 : distanceNM(next) * ConvertionFactors.NAUTICMILES2KILOMETERS * 3600.0 / dt;
		}

		/// <summary>
		/// Climb rate from this fix to next; 0 when no time lies between them.
		/// </summary>
		public double varioMPS(FlightPoint next)
		{
			int dt = next.fixTime - fixTime;
			return dt == 0 ? 0 : (double)(next.Elevation - Elevation) / dt;
		}
	}
}

using System;

namespace SoaringDotNET.Data
{
	/// <summary>
	/// A WGS 84 position in 1/100 arc-seconds: latitude negative north of the equator, longitude
	/// positive east.
	/// </summary>
	public class WgsPoint
	{
		public int Latitude;
		public int Longitude;

		public WgsPoint()
		{
		}

		public WgsPoint(int lat, int lon)
		{
			Latitude = lat;
			Longitude = lon;
		}

		/// <summary>
		/// Great circle distance in nautical miles, one minute of arc each.
		/// </summary>
		public double distanceNM(WgsPoint p)
		{
			double lat1 = ToRad(-Latitude), lat2 = ToRad(-p.Latitude);
			double dLat = lat2 - lat1, dLon = ToRad(p.Longitude - Longitude);
			double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(dLon / 2), 2);
			return 2 * Math.Asin(Math.Min(1.0, Math.Sqrt(a))) * 180.0 / Math.PI * 60.0;
		}

		/// <summary>
		/// Formats a coordinate as "51:30:00 N" or "001:15:00 W", rounded to the second.
		/// </summary>
		public static string ToColonString(int val, bool isLat)
		{
			int sec = (int)Math.Round(Math.Abs(val) / 100.0);
			return String.Format(isLat ? "{0:00}:{1:00}:{2:00} {3}" : "{0:000}:{1:00}:{2:00} {3}",
				sec / 3600, sec / 60 % 60, sec % 60, isLat ? (val <= 0 ? 'N' : 'S') : (val < 0 ? 'W' : 'E'));
		}

		private static double ToRad(int val)
		{
			return val / 360000.0 * Math.PI / 180.0;
		}
	}
}

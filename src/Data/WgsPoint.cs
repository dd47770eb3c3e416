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

		/// <summary>
		/// Reads "51:30:00 N", "001:15:00 W" or minutes with decimals ("51:30.5N").
		/// </summary>
		public static int FromColonString(string s, bool isLat)
		{
			s = s.Trim().ToUpper();
			char hemisphere = s[s.Length - 1];
			string[] parts = s.Substring(0, s.Length - 1).Trim().Split(':');
			double sec = 0;
			for (int i = 0; i < parts.Length; i++)
				sec += double.Parse(parts[i], AppContents.ni) * Math.Pow(60, 2 - i);
			int val = (int)Math.Round(sec * 100);
			return (hemisphere == 'N' || hemisphere == 'W') ? -val : val;
		}

		/// <summary>
		/// Formats a coordinate in the compact form "N513000" or "W0011500", to the second.
		/// </summary>
		public static string ToCompactString(int val, bool isLat)
		{
			string s = ToColonString(val, isLat);
			return s[s.Length - 1] + s.Substring(0, s.Length - 2).Replace(":", "");
		}

		public static int FromCompactString(string s, bool isLat)
		{
			s = s.Trim();
			int deg = isLat ? 2 : 3;
			return FromColonString(String.Format("{0}:{1}:{2}{3}", s.Substring(1, deg), s.Substring(deg + 1, 2), s.Substring(deg + 3, 2), s[0]), isLat);
		}

		/// <summary>
		/// The point km away from this one along the great circle starting in bearing
		/// (radians, clockwise from north).
		/// </summary>
		public WgsPoint PosOfDistAndBearing(double bearing, double km)
		{
			double d = km / ConvertionFactors.NAUTICMILES2KILOMETERS / 60.0 * Math.PI / 180.0;
			double lat1 = ToRad(-Latitude), lon1 = ToRad(Longitude);
			double lat2 = Math.Asin(Math.Sin(lat1) * Math.Cos(d) + Math.Cos(lat1) * Math.Sin(d) * Math.Cos(bearing));
			double lon2 = lon1 + Math.Atan2(Math.Sin(bearing) * Math.Sin(d) * Math.Cos(lat1), Math.Cos(d) - Math.Sin(lat1) * Math.Sin(lat2));
			return new WgsPoint((int)Math.Round(-lat2 * 180.0 / Math.PI * 360000.0), (int)Math.Round(lon2 * 180.0 / Math.PI * 360000.0));
		}

		private static double ToRad(int val)
		{
			return val / 360000.0 * Math.PI / 180.0;
		}
	}
}

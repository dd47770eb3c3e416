using System;

namespace SoaringDotNET.Data
{
	public class Time
	{
		/// <summary>
		/// Seconds of the day as "HH:MM:SS".
		/// </summary>
		public static string ToTimeString(int seconds)
		{
			return String.Format("{0:00}:{1:00}:{2:00}", seconds / 3600, seconds / 60 % 60, seconds % 60);
		}
	}
}

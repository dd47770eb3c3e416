using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using SoaringDotNET.GUI;

namespace SoaringDotNET.Data
{
	/// <summary>
	/// What the whole program shares.
	/// </summary>
	public class AppContents
	{
		/// <summary>
		/// The main window, set when it is made.
		/// </summary>
		public static MainForm application;
		/// <summary>
		/// Numbers in files use "." as decimal separator, whatever the culture.
		/// </summary>
		public static NumberFormatInfo ni = NumberFormatInfo.InvariantInfo;

		public static ClassColor classFColor = new ClassColor(Color.DarkGreen, 2);
		public static ClassColor classGColor = new ClassColor(Color.Gray, 2);
		public static ClassColor classProhibitedColor = new ClassColor(Color.Red, 2);
		public static ClassColor classSoaringColor = new ClassColor(Color.Green, 2);
		public static ClassColor classTCAColor = new ClassColor(Color.Blue, 2);

		private static Hashtable dafifCountries;

		/// <summary>
		/// The DAFIF country of a code, from the country list beside the program (read once).
		/// </summary>
		public static DafifCountry CountryFromDafif(string code)
		{
			if (dafifCountries == null)
			{
				dafifCountries = new Hashtable();
				string file = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, Path.Combine("Data", "DafifCountries.txt"));
				foreach (string line in File.ReadAllLines(file))
				{
					string[] vals = line.Split('\t');
					DafifCountry country = new DafifCountry();
					country.code = vals[0];
					country.name = vals[1];
					country.keys.Add(country.code, null);
					dafifCountries.Add(country.code, country);
				}
			}
			return (DafifCountry)dafifCountries[code];
		}
	}
}

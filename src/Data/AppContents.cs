using System.Drawing;
using System.Globalization;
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
	}
}

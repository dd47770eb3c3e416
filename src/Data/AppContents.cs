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
	}
}

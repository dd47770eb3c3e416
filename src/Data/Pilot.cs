/*
 * Holds a pilot's first and last name, both empty by default.
 */
namespace SoaringDotNET.Data
{
	public class Pilot
	{
		public string FirstName = "";
		public string LastName = "";
	}
}

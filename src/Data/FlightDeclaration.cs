namespace SoaringDotNET.Data
{
	/// <summary>
	/// What a pilot declares before a flight.
	/// </summary>
	public class FlightDeclaration
	{
		public string pilot = "";
		public string gliderId = "";
		public string gliderType = "";
		public string competitionClass = "";
		public string competitionId = "";
	}
}

namespace SoaringDotNET.Data
{
	/// <summary>
	/// Provides general information about a competition country.
	/// </summary>
	public class CompetitionCountry 
	{
		private string name;
		private string url;
		private string[] countryIDs;
		
		public CompetitionCountry(string name, string[] countryIDs, string url)
		{
			this.name		= name;
			this.url		= url;
			// The array is stored as a reference, so changes made by the caller are visible here.
			this.countryIDs = countryIDs;
		}

		/// <summary>
		/// Override the ToString method to return the name of the competition
		/// </summary>
		/// <returns>Name of the competition country</returns>
		public override string ToString()
		{
			return name;
		}
		
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// URL to see the scores online.
		/// </summary>
		public string URL
		{
			get { return url; }
			set { url = value; }
		}

		/// <summary>
		/// IDs of the countries belonging to the competition country.
		/// </summary>
		public string[] CountryIDs
		{
			get { return countryIDs; }
			set { countryIDs = value; }
		}
	}
}

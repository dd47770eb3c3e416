namespace SoaringDotNET.Data
{
	/// <summary>
	/// A country code and name, from DAFIF.
	/// </summary>
	public class DafifCountry
	{
		public string code;
		public string name;
		public System.Collections.Hashtable keys;
		/// <summary>
		/// Table starts empty and non-null, so callers can add keys without a null check.
		/// </summary>
		public DafifCountry(){keys = new System.Collections.Hashtable();}
		public override string ToString()
		{
			// Null name or code formats as empty, e.g. "Chad ()".
			return string.Format("{0} ({1})", name, code);
		}
	}
}

namespace SoaringDotNET.FileFormats
{
	/// <summary>
	/// The airspace type an import may force.
	/// </summary>
	public enum SUATypes
	{
		CTACTR,
		Alert,
		Danger,
		MilitaryAerodromeTraffic,
		Military,
		Other,
		Prohibited,
		Restricted,
		Soaring,
		Temporary,
		TMZ,
		Unknown,
		Warning,
		Airway,
		GliderProhibited
	}

	public enum SUAFileFormat
	{
		Unknown,
		TNP,
		OpenAir
	}
}

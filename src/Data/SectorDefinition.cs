namespace SoaringDotNET.Data
{
	public enum SectorTypes
	{
		Line,
		Sector
	}

	/// <summary>
	/// The observation zone of a task point: direction in degrees, radii in metres.
	/// </summary>
	public class SectorDefinition
	{
		public SectorTypes sectorType;
		public int directionFrom;
		public int radius1;
		public int radius2;
	}
}

/*
 * A named position with elevation, kind, surface and landing flag, built on WgsPoint coordinates.
 */
namespace SoaringDotNET.Data
{
	public enum WayPointTypeId
	{
		Unknown,
		Airport,
		Glidersite
	}

	public enum SurfaceTypeId
	{
		Hard,
		Grass
	}

	public class WayPoint : WgsPoint
	{
		public string longName;
		public string shortName;
		public int elevation;
		public WayPointTypeId type;
		public SurfaceTypeId surface;
		public bool landable;
		/// <summary>
		/// The fix that reached this point; a negative fixTime while no fix has.
		/// </summary>
		public FlightPoint reachPoint = new FlightPoint(0, 0, -1, 0, 0, 0);

		/// <summary>
		/// Elevation 0 and type Unknown; both names take name, and surface and landable keep their
		/// defaults, Hard and false.
		/// </summary>
		public WayPoint(int lat, int lon, string name) : this(lat, lon, 0, name, WayPointTypeId.Unknown)
		{
		}

		public WayPoint(int lat, int lon, int elevation, string name, WayPointTypeId type) : base(lat, lon)
		{
			this.elevation = elevation;
			this.longName = name;
			this.shortName = name;
			this.type = type;
		}
	}
}

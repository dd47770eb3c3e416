using System.Collections;

namespace SoaringDotNET.Data
{
	public enum AirspaceClasses
	{
		A, B, C, D, E, F, G, Unknown
	}

	public enum AirspaceTypes
	{
		ControlArea,
		ControlZone,
		TerminalControlArea,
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

	public enum AirspaceSegmentTypes
	{
		Unknown,
		Line,
		Circle,
		ArcClock,
		ArcCounterClock
	}

	/// <summary>
	/// One piece of an airspace outline. Coordinates in 1/100 arc-seconds, radius in NM.
	/// </summary>
	public class AirspaceSegment
	{
		public AirspaceSegmentTypes type = AirspaceSegmentTypes.Unknown;
		public int latFrom, lonFrom, latTo, lonTo, latCenter, lonCenter;
		public float radius;
	}

	/// <summary>
	/// An airspace: its names, bounds and outline (points, a list of AirspaceSegment).
	/// </summary>
	public class Airspace
	{
		public string name = "";
		public string id = "";
		public string lowerBound = "";
		public string upperBound = "";
		public string remark = "";
		public string commName = "";
		public string radioFrequency = "";
		public AirspaceClasses airspaceClass = AirspaceClasses.Unknown;
		public AirspaceTypes airspaceType = AirspaceTypes.Unknown;
		public ArrayList points = new ArrayList();

		public Airspace()
		{
		}

		public Airspace(AirspaceClasses airspaceClass)
		{
			this.airspaceClass = airspaceClass;
		}
	}
}

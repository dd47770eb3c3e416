/*
 * Collects waypoints in the order added and enumerates them in that order; nothing is looked up or
 * removed.
 */
using System.Collections;

namespace SoaringDotNET.Data
{
	/// <summary>
	/// A list of waypoints.
	/// </summary>
	public class WaypointCatalog : IEnumerable
	{
		private ArrayList wayPoints = new ArrayList();

		public void Add(WayPoint wp)
		{
			wayPoints.Add(wp);
		}

		public IEnumerator GetEnumerator()
		{
			return wayPoints.GetEnumerator();
		}
	}
}

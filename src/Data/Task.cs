/*
 * Keeps waypoints and their sectors in two parallel lists, index i of one matching index i of the
 * other. Add and Clear change both lists together, and enumeration yields only the waypoints.
 */
using System.Collections;
using SoaringDotNET.Optimization;

namespace SoaringDotNET.Data
{
	/// <summary>
	/// An ordered list of waypoints, each with its sector.
	/// </summary>
	public class Task : IEnumerable
	{
		private ArrayList wayPoints = new ArrayList();
		private ArrayList sectors = new ArrayList();
		private string name;
		private OptimizeTypes optimizedFor;

		public Task() : this("")
		{
		}

		public Task(string name)
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}

		public int Count
		{
			get { return wayPoints.Count; }
		}

		public WayPoint this[int idx]
		{
			get { return (WayPoint)wayPoints[idx]; }
		}

		public void Add(WayPoint wp)
		{
			wayPoints.Add(wp);
			// Each new waypoint gets a default sector, so GetSector and SetSector can use the same
			// index.
			sectors.Add(new SectorDefinition());
		}

		public void Clear()
		{
			wayPoints.Clear();
			sectors.Clear();
		}

		public SectorDefinition GetSector(int idx)
		{
			return (SectorDefinition)sectors[idx];
		}

		public void SetSector(int idx, SectorDefinition sector)
		{
			// Replaces in place: idx must already exist, because an ArrayList indexer does not
			// grow the list.
			sectors[idx] = sector;
		}

		public OptimizeTypes OptimizedFor
		{
			get { return optimizedFor; }
			set { optimizedFor = value; }
		}

		public IEnumerator GetEnumerator()
		{
			return wayPoints.GetEnumerator();
		}
	}
}

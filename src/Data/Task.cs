using System.Collections;

namespace SoaringDotNET.Data
{
	/// <summary>
	/// An ordered list of waypoints.
	/// </summary>
	public class Task : IEnumerable
	{
		private ArrayList wayPoints = new ArrayList();
		private string name;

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
			set { name = value; }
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
		}

		public void Clear()
		{
			wayPoints.Clear();
		}

		public IEnumerator GetEnumerator()
		{
			return wayPoints.GetEnumerator();
		}
	}
}

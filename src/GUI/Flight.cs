using System.Collections;
using SoaringDotNET.Data;

namespace SoaringDotNET.GUI
{
	/// <summary>
	/// A recorded flight: its fixes in time order and the task flown.
	/// </summary>
	public class Flight
	{
		private ArrayList fixes;
		/// <summary>
		/// Index of the start and stop markers, -1 while unset.
		/// </summary>
		public int Start = -1;
		public int Stop = -1;
		public Task currentTask = new Task();

		/// <param name="fixes">The FlightPoints of the flight</param>
		public Flight(ArrayList fixes)
		{
			this.fixes = fixes;
		}

		public FlightPoint this[int idx]
		{
			get { return (FlightPoint)fixes[idx]; }
		}

		public int Count
		{
			get { return fixes.Count; }
		}

		/// <summary>
		/// Seconds from the first fix to the last.
		/// </summary>
		public int RecordingTime
		{
			get { return this[Count - 1].fixTime - this[0].fixTime; }
		}
	}
}

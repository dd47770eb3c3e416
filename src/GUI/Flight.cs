using System;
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
		private float[][] lengths;
		private int[] minElevation;
		private int minElevationStart;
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

		/// <summary>
		/// The fix from which the glider first moves faster than 30 km/h, else the first.
		/// </summary>
		public int Takeoff
		{
			get
			{
				for (int i = 0; i < Count - 1; i++)
					if (this[i].speedKMH(this[i + 1]) > 30)
						return i;
				return 0;
			}
		}

		/// <summary>
		/// The last fix reached faster than 30 km/h, else the last.
		/// </summary>
		public int Landing
		{
			get
			{
				for (int i = Count - 1; i > 0; i--)
					if (this[i - 1].speedKMH(this[i]) > 30)
						return i;
				return Count - 1;
			}
		}

		/// <summary>
		/// km between fixes i and j, as lengthMatrix[i][j] for j &lt;= i.
		/// </summary>
		public float[][] lengthMatrix
		{
			get
			{
				if (lengths == null)
				{
					lengths = new float[Count][];
					for (int i = 0; i < Count; i++)
					{
						lengths[i] = new float[i + 1];
						for (int j = 0; j < i; j++)
							lengths[i][j] = (float)(this[i].distanceNM(this[j]) * ConvertionFactors.NAUTICMILES2KILOMETERS);
					}
				}
				return lengths;
			}
		}

		/// <summary>
		/// Per fix, the lowest elevation from the start of the task (the start marker, else the
		/// takeoff) up to that fix; fixes before it hold their own.
		/// </summary>
		public int[] minElevationSinceStartOfTask
		{
			get
			{
				int start = Start != -1 ? Start : Takeoff;
				if (minElevation == null || minElevationStart != start)
				{
					minElevation = new int[Count];
					for (int i = 0; i < Count; i++)
						minElevation[i] = i > start ? Math.Min(minElevation[i - 1], this[i].Elevation) : this[i].Elevation;
					minElevationStart = start;
				}
				return minElevation;
			}
		}
	}
}

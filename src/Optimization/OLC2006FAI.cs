using System;
using System.Collections;
using System.Windows.Forms;

using SoaringDotNET.Data;
using SoaringDotNET.GUI;

namespace SoaringDotNET.Optimization
{
    /// <summary>
    /// Optimzation class to calculate an OLC 2006 FAI Triangle.
    /// 
	/// Evaluation is based on a comparison of the different FAI-Triangles found. The definition of the FAI 
	/// triangle defines that the triangle cannot look as follows:
	///
	///        THIS ISN'T AN FAI TRIANGLE!
	///        .
	///        .
	///        .            .
	///        .       .  A
	///        .    B     .
	///        .       C     .
	///        .            D      .
	/// START . . . . . . . . . . . . . . . . . . .FINISH
	/// </summary>
	public class OLC2006FAI : TriangleOptimizationBase
	{
		public OLC2006FAI(Flight flight) : base(flight) 
		{
			weight = new float[] { 1, 1, 1 };
			optimizedTask.OptimizedFor = OptimizeTypes.OLC;
		}

		/// <summary>
		/// Main part of the optimzation. Invokes all private methods
		/// </summary>
		public override void Optimize()
		{
			int loopA, loopB, loopC, stepSize;
			int[] start = new int[3], stop = new int[3];
			ArrayList resultsList = new ArrayList();
			FAITriangle[] results = new FAITriangle[25];
			FAITriangle FAIResult;
			WayPoint wayPoint;
			FlightPoint fp;
            SectorDefinition sd;

			// An unset start or stop, given as -1, widens the search to the first or last recorded
			// fix.
			loopA = ( flight.Start != -1 ? flight.Start : 0);
			loopC = (flight.Stop != -1 ? flight.Stop : flight.Count - 1);

			status = OptimizataionStatus.Running;
			optimizedTask.Clear();

			// initialize result list
			for (loopB = 0; loopB < 25; loopB++)
				resultsList.Add(new FAITriangle());

			// first pass:
            start[0] = loopA;
			start[1] = loopA;
			start[2] = loopA;
			stop[0] = loopC;
			stop[1] = loopC;
			stop[2] = loopC;
			// The first pass scans the whole soaring window with a coarse step and fills the
			// 25-entry result list used for refinement.
			stepSize = CalcStepSize(loopA, loopC);
			OptimizeFAITriangle(start, stop, stepSize, loopA, loopC, resultsList, true);

			//  second pass
			resultsList.CopyTo(results);
			// Each coarse result is refined over a window of two steps around its points with step
			// 1; for example, p1 = 500 and step 20 give 480 to 520, clamped to loopA and loopC.
			foreach(FAITriangle res in results)
			{
				//  all directions from results have to be examined
				start[0] = Math.Max(res.p1 - stepSize, loopA);
				start[1] = Math.Max(res.p2 - stepSize, loopA);
				start[2] = Math.Max(res.p3 - stepSize, loopA);

				stop[0] = Math.Min(start[0] + 2 * stepSize, loopC);
				stop[1] = Math.Min(start[1] + 2 * stepSize, loopC);
				stop[2] = Math.Min(start[2] + 2 * stepSize, loopC);

				// Refinement runs only when all three windows start after point 0 and end inside
				// the recorded fixes; otherwise that candidate is skipped.
				if (start[0] > 0 && start[1] > 0 && start[2] > 0 &&
					stop[0] < flight.Count && stop[1] < flight.Count && stop[2] < flight.Count)
				{
					OptimizeFAITriangle(start, stop, 1, loopA, loopC, resultsList, false);
				}
			}

			//  evaluate results
			FAIResult = (FAITriangle)resultsList[0];

			//  validate if something was found
			if (FAIResult.length > 0.0)
			{
				//  check if legal
				if (FAIResult.p1 > FAIResult.p2 || FAIResult.p1 > FAIResult.p3 ||
					FAIResult.p2 > FAIResult.p3)
				{
					MessageBox.Show("No valid or finished FAI triangle found!", 
						"Inforamtion", MessageBoxButtons.OK, 
						MessageBoxIcon.Asterisk);
				}
				else
				{
					// The task order is fixed: takeoff, start, three turnpoints, finish, landing;
					// sector 1 below refers to the start entry.
					fp = flight[flight.Takeoff];
					wayPoint = new WayPoint(fp.Latitude, fp.Longitude, fp.pAlt, 
						"Takeoff", WayPointTypeId.Unknown);
					wayPoint.reachPoint = fp;
					optimizedTask.Add(wayPoint);

					//  set task in results
					fp = flight[FAIResult.idx1];
					wayPoint = new WayPoint(fp.Latitude, fp.Longitude, fp.pAlt, 
						"Start", WayPointTypeId.Unknown);
					wayPoint.reachPoint = fp;
					optimizedTask.Add(wayPoint);

					fp = flight[FAIResult.p1];
					wayPoint = new WayPoint(fp.Latitude, fp.Longitude, fp.pAlt, 
						"TP 1", WayPointTypeId.Unknown);
					wayPoint.reachPoint = fp;
					optimizedTask.Add(wayPoint);

					fp = flight[FAIResult.p2];
					wayPoint = new WayPoint(fp.Latitude, fp.Longitude, fp.pAlt, 
						"TP 2", WayPointTypeId.Unknown);
					wayPoint.reachPoint = fp;
					optimizedTask.Add(wayPoint);

					fp = flight[FAIResult.p3];
					wayPoint = new WayPoint(fp.Latitude, fp.Longitude, fp.pAlt, 
						"TP 3", WayPointTypeId.Unknown);
					wayPoint.reachPoint = fp;
					optimizedTask.Add(wayPoint);

					fp = flight[FAIResult.idx2];
					wayPoint = new WayPoint(fp.Latitude, fp.Longitude, fp.pAlt, 
						"Finish", WayPointTypeId.Unknown);
					wayPoint.reachPoint = fp;
					optimizedTask.Add(wayPoint);

					fp = flight[flight.Landing];
					wayPoint = new WayPoint(fp.Latitude, fp.Longitude, fp.pAlt, 
						"Landing", WayPointTypeId.Unknown);
					wayPoint.reachPoint = fp;
					optimizedTask.Add(wayPoint);

					//  special case for 2010 fai sector: second point MSR
                    sd = optimizedTask.GetSector(1);
                    // The start sector gets a second radius of 1000 and the sector shape for the
                    // 2010 FAI rules.
                    sd.radius2 = 1000;
                    sd.sectorType = SectorTypes.Sector;
                    optimizedTask.SetSector(1, sd);
				}
			}

			// Status returns to Idle on every path, whether or not a triangle was found.
			status = OptimizataionStatus.Idle;
		}

		/// <summary>
		/// Overriden ToString to present the important information to the user
		/// </summary>
		/// <returns>Some Information in textual form</returns>
		public override string ToString()
		{
			return "OLC 2006 FAI Triangle";
		}

		protected override bool isValid(int loopA, int loopC, int soaringStart, int soaringStop, ref int startOfTask, ref int stopOfTask)
		{
			// The reference altitude is taken at the candidate start; every fix from loopC up to
			// soaringStop is tested against it.
			int highestPoint = flight.minElevationSinceStartOfTask[loopA];
			bool found = false;
			int loopB;
			float [][] lm = flight.lengthMatrix;

			for (loopB = loopC; loopB <= soaringStop; loopB++)
				if (highestPoint - flight[loopB].Elevation <= 1000)
				{
					found = true;
					break;
				}

			// Closure is searched again only when the candidate extends outside the current task
			// window; otherwise the altitude result stands.
			if (found && (loopA < startOfTask || loopC > stopOfTask))
			{
				found = false;
				// Finish candidates run backwards from soaringStop and starts forwards from
				// soaringStart, so the first pair within a length of 1 becomes the task window and
				// returns immediately.
				for (loopB = soaringStop; loopB >= loopC; loopB--)
				{
					for (int k = soaringStart; k <= loopA; k++)
						if (lm[loopB][k] <= 1)
						{
							startOfTask = k;
							stopOfTask = loopB;
							return true;
						}
				}
			}
			return found;
		}
	}	
}

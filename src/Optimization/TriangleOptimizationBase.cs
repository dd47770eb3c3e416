using System;
using System.Collections;
using SoaringDotNET.Data;
using SoaringDotNET.GUI;

namespace SoaringDotNET.Optimization
{
	public enum OptimizataionStatus
	{
		Idle,
		Running
	}

	public enum OptimizeTypes
	{
		OLC
	}

	/// <summary>
	/// A triangle found in a flight: turnpoint fixes p1 &lt; p2 &lt; p3, start and finish fixes
	/// idx1 and idx2, and its weighted length in km.
	/// </summary>
	public class FAITriangle
	{
		public int p1, p2, p3;
		public int idx1, idx2;
		public double length;
	}

	/// <summary>
	/// Searches a flight for its longest FAI triangles; a subclass sets the leg weights and
	/// decides which triangles are valid, and builds the task from the best one.
	/// </summary>
	public abstract class TriangleOptimizationBase
	{
		protected Flight flight;
		public Task optimizedTask = new Task();
		protected float[] weight = new float[] { 1, 1, 1 };
		protected OptimizataionStatus status = OptimizataionStatus.Idle;

		public TriangleOptimizationBase(Flight flight)
		{
			this.flight = flight;
		}

		public abstract void Optimize();

		/// <summary>
		/// True when the triangle with turnpoints loopA and loopC (first and last) can be flown
		/// within soaringStart to soaringStop; startOfTask and stopOfTask then hold the start and
		/// finish fixes.
		/// </summary>
		protected abstract bool isValid(int loopA, int loopC, int soaringStart, int soaringStop, ref int startOfTask, ref int stopOfTask);

		/// <summary>
		/// A step that keeps the coarse scan to about a hundred fixes per turnpoint.
		/// </summary>
		protected int CalcStepSize(int start, int stop)
		{
			return Math.Max(1, (stop - start) / 100);
		}

		/// <summary>
		/// Tries turnpoints p1 &lt; p2 &lt; p3 inside start[i] to stop[i] at stepSize and keeps the
		/// valid FAI triangles among the 25 longest in results, longest first. The first pass
		/// scans the coarse grid; later passes refine around earlier results fix by fix.
		/// </summary>
		protected void OptimizeFAITriangle(int[] start, int[] stop, int stepSize, int soaringStart, int soaringStop, ArrayList results, bool firstPass)
		{
			float[][] lm = flight.lengthMatrix;
			int startOfTask = -1, stopOfTask = -1;

			for (int p1 = start[0]; p1 <= stop[0]; p1 += stepSize)
				for (int p2 = firstPass ? p1 + stepSize : Math.Max(start[1], p1 + 1); p2 <= stop[1]; p2 += stepSize)
					for (int p3 = firstPass ? p2 + stepSize : Math.Max(start[2], p2 + 1); p3 <= stop[2]; p3 += stepSize)
					{
						double a = lm[p2][p1], b = lm[p3][p2], c = lm[p3][p1];
						double min = 0.28 * (a + b + c);
						if (a < min || b < min || c < min)
							continue;

						double length = weight[0] * a + weight[1] * b + weight[2] * c;
						if (length <= ((FAITriangle)results[results.Count - 1]).length || Contains(results, p1, p2, p3))
							continue;

						if (isValid(p1, p3, soaringStart, soaringStop, ref startOfTask, ref stopOfTask))
						{
							FAITriangle t = new FAITriangle();
							t.p1 = p1;
							t.p2 = p2;
							t.p3 = p3;
							t.idx1 = startOfTask;
							t.idx2 = stopOfTask;
							t.length = length;

							int i = 0;
							while (((FAITriangle)results[i]).length >= length)
								i++;
							results.Insert(i, t);
							results.RemoveAt(results.Count - 1);
						}
					}
		}

		private static bool Contains(ArrayList results, int p1, int p2, int p3)
		{
			foreach (FAITriangle t in results)
				if (t.p1 == p1 && t.p2 == p2 && t.p3 == p3)
					return true;
			return false;
		}
	}
}

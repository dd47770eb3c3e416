/*
 * Tests the FAI triangle optimizer on synthetic flights. FlightBuilder flies straight legs between
 * points given in km around 50 N 8 E and records a fix every 10 s. Optimize runs the optimizer and
 * expects no message box, and Legs measures the three sides between task points 2 to 4 in km. The
 * tests check the task layout, closing distance, 28 % leg rule and height-loss rule, and that the
 * diagram draws the task in goldenrod.
 */
using System;
using System.Collections;
using System.Drawing;
using SoaringDotNET.Data;
using SoaringDotNET.GUI;
using SoaringDotNET.Optimization;
using Xunit;

namespace GliderTools.Tests
{
	public class OLC2006FAITests
	{
		/// <summary>
		/// Builds a flight from km east and north of 50 N 8 E: fixes 10 s apart, 250 m apart in
		/// the air.
		/// </summary>
		class FlightBuilder
		{
			public ArrayList fixes = new ArrayList();
			double x, y, alt;
			int time = 36000;

			void Add()
			{
				// One km is 6000 / 1.852 ≈ 3239.7 units of latitude. North is subtracted from
				// -18000000 (50 N) because north is negative, and east is divided by cos 50° so it
				// too stays in km.
				fixes.Add(new FlightPoint((int)(-18000000 - y * 3239.7), (int)(2880000 + x * 3239.7 / Math.Cos(50 * Math.PI / 180)), time, (int)alt, (int)alt, 0));
				time += 10;
			}

			public FlightBuilder Ground(double x, double y, int count)
			{
				this.x = x;
				this.y = y;
				alt = 200;
				for (int i = 0; i < count; i++) Add();
				return this;
			}

			/// <summary>
			/// Flies straight to x, y, reaching alt there; the index of the fix at x, y is last.
			/// </summary>
			public FlightBuilder FlyTo(double x, double y, double alt)
			{
				double x0 = this.x, y0 = this.y, alt0 = this.alt;
				// Steps are at most 0.25 km, so a 30 km leg gives 120 fixes. The altitude is
				// interpolated linearly, so the last fix lands exactly on x, y, alt.
				int n = (int)Math.Ceiling(Math.Sqrt((x - x0) * (x - x0) + (y - y0) * (y - y0)) / 0.25);
				for (int i = 1; i <= n; i++)
				{
					this.x = x0 + (x - x0) * i / n;
					this.y = y0 + (y - y0) * i / n;
					this.alt = alt0 + (alt - alt0) * i / n;
					Add();
				}
				last = fixes.Count - 1;
				return this;
			}

			public int last;
		}

		static Task Optimize(Flight flight)
		{
			OLC2006FAI olc = new OLC2006FAI(flight);
			Assert.Equal(0, MessageBoxes.Dismiss(olc.Optimize));
			return olc.optimizedTask;
		}

		static double Km(WgsPoint a, WgsPoint b)
		{
			return a.distanceNM(b) * ConvertionFactors.NAUTICMILES2KILOMETERS;
		}

		static double[] Legs(Task task)
		{
			return new double[] { Km(task[2], task[3]), Km(task[3], task[4]), Km(task[4], task[2]) };
		}

		[Fact]
		public void FindsTheTriangleOfAClosedFlightAndTheDiagramDrawsIt()
		{
			FlightBuilder b = new FlightBuilder().Ground(0, 0, 10);
			int takeoff = b.fixes.Count - 1;
			// The corners -15,0, 0,25.98 and 15,0 form an equilateral triangle with 30 km sides,
			// since 15 × √3 ≈ 25.98, so the perimeter is at most 90 km.
			int a = b.FlyTo(-15, 0, 1000).last, top = b.FlyTo(0, 25.98, 1000).last, c = b.FlyTo(15, 0, 1000).last;
			int landing = b.FlyTo(0, 0, 200).last;
			b.Ground(0, 0, 10);
			Flight flight = new Flight(b.fixes);

			Task task = Optimize(flight);
			Assert.Equal(7, task.Count);
			string[] names = { "Takeoff", "Start", "TP 1", "TP 2", "TP 3", "Finish", "Landing" };
			for (int i = 0; i < 7; i++)
				Assert.Equal(names[i], task[i].longName);
			Assert.Same(flight[takeoff], task[0].reachPoint);
			Assert.Same(flight[landing], task[6].reachPoint);
			// Each turnpoint may lie within two fixes, about 0.5 km, of its corner.
			Assert.InRange(Array.IndexOf(b.fixes.ToArray(), task[2].reachPoint), a - 2, a + 2);
			Assert.InRange(Array.IndexOf(b.fixes.ToArray(), task[3].reachPoint), top - 2, top + 2);
			Assert.InRange(Array.IndexOf(b.fixes.ToArray(), task[4].reachPoint), c - 2, c + 2);
			double[] legs = Legs(task);
			// The lower bound is the exact perimeter through the corner fixes, less 0.5 km.
			Assert.InRange(legs[0] + legs[1] + legs[2], Km(flight[a], flight[top]) + Km(flight[top], flight[c]) + Km(flight[c], flight[a]) - 0.5, 90.0);
			Assert.True(Km(task[1], task[5]) <= 1);
			Assert.Equal(SectorTypes.Sector, task.GetSector(1).sectorType);
			Assert.Equal(1000, task.GetSector(1).radius2);

			using (MainForm form = new MainForm())
			{
				form.Show();
				form.diagram.Switch(flight);
				// The goldenrod task appears on the middle row only after the task becomes the
				// flight's current task.
				Assert.False(Draws(form, Color.Goldenrod));
				flight.currentTask = task;
				Assert.True(Draws(form, Color.Goldenrod));
			}
		}

		static bool Draws(MainForm form, Color color)
		{
			Bitmap bmp = new Bitmap(form.diagram.Width, form.diagram.Height);
			form.diagram.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
			for (int x = 0; x < bmp.Width; x++)
				if (bmp.GetPixel(x, bmp.Height / 2).ToArgb() == color.ToArgb())
					return true;
			return false;
		}

		[Fact]
		public void StartAndFinishCloseWithinAKilometre()
		{
			foreach (double back in new double[] { 0.8, 1.5 })
			{
				FlightBuilder b = new FlightBuilder().Ground(0, 0, 10);
				b.FlyTo(-15, 0, 1000).FlyTo(0, 25.98, 1000).FlyTo(15, 0, 1000).FlyTo(0, back, 200).Ground(0, back, 10);
				double[] legs = Legs(Optimize(new Flight(b.fixes)));
				// 1.5 km off, only a small triangle round a corner closes
				Assert.True(back < 1 ? legs[0] + legs[1] + legs[2] > 80 : legs[0] + legs[1] + legs[2] < 4);
			}

			// a flight that turns by 45 degrees only never closes a triangle
			FlightBuilder open = new FlightBuilder().Ground(0, 0, 10);
			open.FlyTo(20, 0, 1000).FlyTo(40, 20, 200).Ground(40, 20, 10);
			Assert.Equal(0, Optimize(new Flight(open.fixes)).Count);
		}

		[Fact]
		public void EachLegKeepsTwentyEightPercent()
		{
			// A, B, C make no FAI triangle: the legs to B have 25 % each
			FlightBuilder b = new FlightBuilder().Ground(0, 0, 10);
			// The legs to 0,5 are about 30.4 km each against a 60 km base, so each is about 25 %
			// of 120.8 km. To give every leg 28 %, the optimizer must settle on a triangle under
			// 100 km.
			b.FlyTo(-30, 0, 1000).FlyTo(0, 5, 1000).FlyTo(30, 0, 1000).FlyTo(0, 0, 200).Ground(0, 0, 10);
			Task task = Optimize(new Flight(b.fixes));

			double[] legs = Legs(task);
			double sum = legs[0] + legs[1] + legs[2];
			foreach (double leg in legs)
				Assert.True(leg >= 0.28 * sum - 0.01);
			Assert.True(sum < 100);
		}

		[Fact]
		public void NoFixAfterTheLastTurnpointMoreThan1000MetresBelowTheStart()
		{
			// from the start marker at 2500 m the glider sinks to 1400 m from B to C
			FlightBuilder b = new FlightBuilder().Ground(0, 0, 10);
			int start = b.FlyTo(-0.5, 0, 2500).last;
			int c = b.FlyTo(-15, 0, 2500).FlyTo(0, 25.98, 2500).FlyTo(15, 0, 1400).last;
			b.FlyTo(0, 0, 1400).Ground(0, 0, 10);
			Flight flight = new Flight(b.fixes);
			flight.Start = start;

			Task task = Optimize(flight);
			Assert.Equal(7, task.Count);
			// From the top at 2500 m to C at 1400 m, 120 fixes lose about 9.2 m each, so the 20 m
			// window holds about two fixes. TP 3 must lie before C, where the glider is at most
			// 1000 m below the 2500 m start.
			Assert.InRange(task[4].reachPoint.Elevation, 1500, 1520);
			Assert.True(Array.IndexOf(b.fixes.ToArray(), task[4].reachPoint) < c - 2);
		}
	}
}

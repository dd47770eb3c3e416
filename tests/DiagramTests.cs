/*
 * Tests the main window's flight diagram on synthetic flights. Press feeds key-down messages
 * straight into the diagram's window procedure. Draw and Pixels turn a rendering into a string so
 * two drawings can be compared. The window tests check the status fields, markers, zoom and
 * pixels, and the last test checks speed, climb and recording time from the fixes alone.
 */
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using SoaringDotNET.Data;
using SoaringDotNET.GUI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GliderTools.Tests
{
	public class DiagramTests
	{
		/// <summary>
		/// Fixes a minute apart, each one nautical mile north of the last and 120 m higher.
		/// </summary>
		internal static Flight NorthboundFlight(int count)
		{
			ArrayList fixes = new ArrayList();
			for (int i = 0; i < count; i++)
				fixes.Add(new FlightPoint(-18540000 - i * 6000, 450000, 36000 + i * 60, 500 + i * 120, 550 + i * 120, 10));
			return new Flight(fixes);
		}

		[Fact]
		public void CursorKeysAndMarkersWorkInTheMainWindow()
		{
			using (MainForm form = new MainForm())
			{
				form.Show();
				Flight flight = NorthboundFlight(5);
				form.diagram.Switch(flight);
				Press(form, Keys.Right);
				Application.DoEvents();

				// One Right press moves the cursor to fix 1. Its latitude -18546000 is 51:31 N and
				// 500 + 120 gives 620 m. One nautical mile in a minute is 111.1 km/h, and 120 m in
				// 60 s is 2.0 m/s.
				Assert.Equal("51:31:00 N 001:15:00 E", form.position.Text);
				Assert.Equal("10:01:00", form.time.Text);
				Assert.Equal("620 m", form.elevation.Text);
				Assert.Equal("111.1 km/h", form.speed.Text);
				Assert.Equal("2.0 m/s", form.vario.Text);

				ContextMenuStrip menu = form.diagram.ContextMenuStrip;
				menu.Items[6].PerformClick();
				Press(form, Keys.End);
				menu.Items[7].PerformClick();
				// Item 6 puts Start at the cursor's fix 1. After End moves the cursor to the last
				// fix, item 7 puts Stop at 4, where the speed shows 0.0.
				Assert.Equal(1, flight.Start);
				Assert.Equal(4, flight.Stop);
				Assert.Equal("0.0 km/h", form.speed.Text);

				Bitmap baro = Draw(form.diagram);
				menu.Items[2].PerformClick();
				Assert.NotEqual(Pixels(baro), Pixels(Draw(form.diagram)));

				Assert.Equal(800, form.diagram.Width);
				form.diagram.OnZoomIn();
				Assert.Equal(1200, form.diagram.Width);
				form.diagram.OnZoomOut();
				form.diagram.OnZoomOut();
				Assert.Equal(800, form.diagram.Width);
			}
		}

		[Fact]
		public void TheCurveRunsThroughEveryFix()
		{
			using (MainForm form = new MainForm())
			{
				form.Show();
				string[] drawn = new string[2];
				for (int k = 0; k < 2; k++)
				{
					// the second fix alone differs, the range stays the same
					Flight flight = NorthboundFlight(5);
					// Both flights reach 1000 m at fix 4, so the altitude range and scale stay the
					// same and only the curve through fix 1 can differ.
					flight[1].pAlt = k == 0 ? 620 : 1000;
					flight[4].pAlt = 1000;
					form.diagram.Switch(flight);
					drawn[k] = Pixels(Draw(form.diagram));
				}
				Assert.NotEqual(drawn[0], drawn[1]);
			}
		}

		[Fact]
		public void ACurveKeepsToItsOwnScaleAndItsSmoothedTailToItsLastFixes()
		{
			using (MainForm form = new MainForm())
			{
				form.Show();
				// the barogram alone: the GPS height does not change its scale
				string[] drawn = new string[2];
				for (int k = 0; k < 2; k++)
				{
					Flight flight = NorthboundFlight(5);
					for (int i = 0; i < flight.Count; i++)
						flight[i].gnssAlt += k * 5000;
					form.diagram.Switch(flight);
					drawn[k] = Pixels(Draw(form.diagram));
				}
				Assert.Equal(drawn[0], drawn[1]);

				// smoothed, the last segment averages the last fixes only, not the second one
				form.diagram.SmoothFactor = 1;
				for (int k = 0; k < 2; k++)
				{
					Flight flight = NorthboundFlight(5);
					flight[1].pAlt = k == 0 ? 620 : 900;
					form.diagram.Switch(flight);
					Bitmap bmp = Draw(form.diagram);
					// Only the rightmost fifth is compared, where the smoothed last segment lies.
					drawn[k] = Pixels(bmp, bmp.Width * 4 / 5);
				}
				Assert.Equal(drawn[0], drawn[1]);
			}
		}

		[Fact]
		public void SpeedVarioAndRecordingTimeComeFromTheFixes()
		{
			Flight flight = NorthboundFlight(3);
			Assert.Equal(111.12, flight[0].speedKMH(flight[1]), 2);
			Assert.Equal(2.0, flight[0].varioMPS(flight[1]), 6);
			Assert.Equal(0, flight[2].speedKMH(flight[2]));
			Assert.Equal(0, flight[2].varioMPS(flight[2]));
			Assert.Equal(120, flight.RecordingTime);

			// East-west a minute of longitude shrinks with the cosine of the latitude
			FlightPoint a = new FlightPoint(-21600000, 0, 0, 0, 0, 0);
			FlightPoint b = new FlightPoint(-21600000, 6000, 3600, 0, 0, 0);
			// 6000 units east at 60 N is one minute of longitude: 1.852 km × cos 60° = 0.926 km in
			// the hour between the two times.
			Assert.Equal(0.926, a.speedKMH(b), 3);
		}

		/// <summary>
		/// Sends a key down message to the diagram as the window system would.
		/// </summary>
		private static void Press(MainForm form, Keys key)
		{
			// 0x0100 is WM_KEYDOWN, with the key code passed as wParam.
			Message m = Message.Create(form.diagram.Handle, 0x0100, (System.IntPtr)(int)key, System.IntPtr.Zero);
			form.diagram.WindowTarget.OnMessage(ref m);
		}

		private static Bitmap Draw(Control form)
		{
			Bitmap bmp = new Bitmap(form.ClientSize.Width, form.ClientSize.Height);
			form.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
			return bmp;
		}

		private static string Pixels(Bitmap bmp, int fromX = 0)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			// Samples every second column and row from fromX, which is enough for equality checks.
			for (int x = fromX; x < bmp.Width; x += 2)
				for (int y = 0; y < bmp.Height; y += 2)
					sb.Append(bmp.GetPixel(x, y).ToArgb());
			return sb.ToString();
		}
	}
}

using System;
using System.Drawing;
using System.Windows.Forms;
using SoaringDotNET.Controls;
using SoaringDotNET.Data;

namespace SoaringDotNET.GUI
{
	/// <summary>
	/// The main window: the flight diagram in a scrolling area and the cursor's fix in the status
	/// bar.
	/// </summary>
	public class MainForm : Form
	{
		internal Diagram diagram;
		internal ToolStripStatusLabel position, time, elevation, speed, vario;

		public MainForm()
		{
			AppContents.application = this;

			Panel panel = new Panel();
			panel.Dock = DockStyle.Fill;
			panel.AutoScroll = true;
			diagram = new Diagram();
			panel.Controls.Add(diagram);
			// The diagram fills the height; its width follows the zoom but never falls below the
			// visible width.
			panel.Resize += delegate
			{
				diagram.Height = panel.ClientSize.Height;
				diagram.Width = Math.Max(diagram.Width, panel.ClientSize.Width);
				diagram.Invalidate();
			};

			StatusStrip status = new StatusStrip();
			position = new ToolStripStatusLabel();
			time = new ToolStripStatusLabel();
			elevation = new ToolStripStatusLabel();
			speed = new ToolStripStatusLabel();
			vario = new ToolStripStatusLabel();
			status.Items.AddRange(new ToolStripItem[] { position, time, elevation, speed, vario });

			Controls.Add(panel);
			Controls.Add(status);
			Text = "Flight diagram";
			ClientSize = new Size(800, 400);
		}

		/// <summary>
		/// Shows the fix under the diagram's cursor.
		/// </summary>
		public void UpdatePosInfo(int lat, int lon, int time, int elevation, double speed, double vario)
		{
			this.position.Text = WgsPoint.ToColonString(lat, true) + " " + WgsPoint.ToColonString(lon, false);
			this.time.Text = Time.ToTimeString(time);
			this.elevation.Text = String.Format("{0} m", elevation);
			this.speed.Text = String.Format("{0:0.0} km/h", speed);
			this.vario.Text = String.Format("{0:0.0} m/s", vario);
		}
	}
}

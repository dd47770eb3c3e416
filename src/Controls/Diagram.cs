/*
 * Draws the loaded flight's recorded series as line graphs over time, with a cursor marker and
 * start/stop markers, inside a WinForms user control. Switch stores the flight and precomputes
 * index-aligned value arrays through GetFlightData. RedrawDiagram renders axes, legend, series and
 * waypoints into an off-screen bitmap, copies it to the target Graphics, then rebuilds a texture
 * brush and pen from that bitmap. DrawMarker and DrawFlightMarkers paint straight onto the control
 * and erase by painting over with that brush and pen, so they depend on the bitmap and the
 * graphX/graphY/graphWidth geometry left by the latest redraw. Context-menu items toggle which
 * series are shown, and arrow and paging keys move the cursor fix.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using SoaringDotNET.Data;
using SoaringDotNET.GUI;
using System.Drawing.Drawing2D;

namespace SoaringDotNET.Controls
{
	/// <summary>
	/// The control owns its pens, font, bitmap and graphics; the context menu chooses series and
	/// places start/stop markers at the cursor fix.
	/// </summary>
	public class Diagram : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ContextMenuStrip contextMenu;
		private System.Windows.Forms.ToolStripMenuItem menuItemBaro;
		private System.Windows.Forms.ToolStripMenuItem menuItemGPS;
		private System.Windows.Forms.ToolStripMenuItem menuItemVario;
		private System.Windows.Forms.ToolStripMenuItem menuItemSpeed;
		private System.Windows.Forms.ToolStripMenuItem menuItemEngine;

		/// <summary>
		/// Each bit selects one series, and several may be set at once; RedrawDiagram counts the
		/// set bits to decide how the vertical axis is scaled.
		/// </summary>
		[Flags]
		private enum GraphTypes : int
		{
			Barogram  = 0x0001,
			GPSHeight = 0x0002,
			Vario     = 0x0004,
			Speed     = 0x0008,
			Engine    = 0x0010
		}
	
		private SoaringDotNET.GUI.Flight currentFlight = null;
		private Diagram.GraphTypes graphs;
		private System.Drawing.Graphics bmpGraphics;
		private System.Drawing.Pen markerPen;
		private System.Drawing.Font font;
		private Pen dashPen;
		/// <summary>
		/// Maps the keys "Baro", "GPS", "Vario", "Speed" and "Engine" to double arrays with one
		/// entry per fix, so entry j belongs to currentFlight[j].
		/// </summary>
		private Hashtable data;
		/// <summary>
		/// Plot geometry in pixels, set by RedrawDiagram; the marker methods reuse it to turn a fix
		/// time into an x position.
		/// </summary>
		private int graphHeight;
		private int graphWidth;
		private int graphX;
		private int graphY;
		private System.Drawing.Pen baroPen = System.Drawing.Pens.Blue;
		private System.Drawing.Pen gpsPen = System.Drawing.Pens.LightBlue;
		private System.Drawing.Pen varioPen = System.Drawing.Pens.Green;
		private System.Drawing.Pen speedPen = System.Drawing.Pens.Red;
		private System.Drawing.Pen enginePen = System.Drawing.Pens.Purple;
		private System.Drawing.Pen turnPointPen = System.Drawing.Pens.Goldenrod;
		private System.Windows.Forms.ToolStripMenuItem menuItemStartMarker;
		private System.Windows.Forms.ToolStripMenuItem menuItemStopMarker;
		/// <summary>
		/// Index of the fix under the cursor marker; -1 means there is no marker and DrawMarker
		/// does nothing.
		/// </summary>
		private int oldIdx;

		/// <summary>
		/// Copy of the last rendered diagram; graphicsBrush and graphicsPen paint with it, so
		/// drawing with them restores the background and erases a marker.
		/// </summary>
		private System.Drawing.Bitmap graphicsBmp = null;
		private System.Drawing.TextureBrush graphicsBrush = null;
		private System.Drawing.Pen graphicsPen = null;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolStripSeparator menuItem1;
		/// <summary>
		/// Half-width of the moving-average window applied to plotted values; 0 plots raw values.
		/// </summary>
		private int smoothFactor;


		public Diagram()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// initialize attributes
			graphs       = Diagram.GraphTypes.Barogram;
			font         = new Font("Arial",8);
			dashPen      = new Pen(Color.Black);
			dashPen.DashStyle = DashStyle.Dash;
			markerPen    = new Pen(Color.DarkMagenta);
			markerPen.DashStyle = DashStyle.Dash;
			oldIdx       = -1;
			smoothFactor =  0;
		}


		/// <summary>
		/// Renders in this order: legend, vertical scale, time axis, selected series, waypoint
		/// lines, then the on-screen markers. Called by OnPaint, Switch, the zoom methods, the menu
		/// toggles and SmoothFactor.
		/// </summary>
		public void RedrawDiagram(Graphics g)
		{
			string   text;
			string   graphName, unit;
			SizeF    textSize;
			float    posX;
			float    maxValue;
			double   length=0;
			double   min, max, range=0;
			double[] values;
			Hashtable minMax;
			int      x1, y1, x2, y2, i, interval;
			string[] graphNames = { "Barogram", "GPS Height", "Variometer", "Speed", "Engine noise" };
			string[] dataNames  = { "Baro", "GPS", "Vario", "Speed", "Engine" };
			Diagram.GraphTypes[] types = { Diagram.GraphTypes.Barogram, Diagram.GraphTypes.GPSHeight, Diagram.GraphTypes.Vario, Diagram.GraphTypes.Speed, Diagram.GraphTypes.Engine };
			Pen[] pens = { baroPen, gpsPen, varioPen, speedPen, enginePen };
			Pen  pen;

			// create a new graphics object and bitmap for double buffering, releasing the old ones
			if (this.bmpGraphics != null)
			{
				this.bmpGraphics.Dispose();
				this.graphicsBmp.Dispose();
			}
			using (Graphics screen = this.CreateGraphics())
				this.graphicsBmp = new Bitmap(Width, Height, screen);
			// The bitmap is created at the control's current size, so zooming (which changes
			// Width) yields a bitmap of matching width.
			this.bmpGraphics = Graphics.FromImage(graphicsBmp);
			this.bmpGraphics.Clear(BackColor);

			// collect width of captions and the space between two captions
			maxValue = 0;
			foreach(String n in graphNames) 
			{
				// Each legend entry needs 60 px for its 50 px colored sample line and gap, plus
				// the text width and 10 px spacing; the sum centers the whole legend row.
				maxValue  += 60;
				textSize   = bmpGraphics.MeasureString(n, font);
				maxValue  += textSize.Width + 10;
			}
			// start point of leftmost caption column
			posX = (Width - maxValue) / 2;

			// draw captions
			for(i=0; i<graphNames.Length; i++)
			{
				bmpGraphics.DrawLine(pens[i], posX, Height-14, posX+50, Height-14);
				posX += 60;
				bmpGraphics.DrawString(graphNames[i], font, Brushes.Black, posX, Height-20);
				textSize  = bmpGraphics.MeasureString(graphNames[i], font);
				posX     += textSize.Width+10;
			}

			// draw diagram
			if (currentFlight != null)
			{
				// search for given graph types
				i = 0;
				// i ends as the number of selected series, and that count picks the scaling branch
				// below.
				if ((graphs & Diagram.GraphTypes.Barogram) != 0) i++;
				if ((graphs & Diagram.GraphTypes.Engine) != 0) i++;
				if ((graphs & Diagram.GraphTypes.GPSHeight) != 0) i++;
				if ((graphs & Diagram.GraphTypes.Speed) != 0) i++;
				if ((graphs & Diagram.GraphTypes.Vario) != 0) i++;

				// calculate new width, height and start, if needed
				graphHeight = Height - 90;
				graphWidth  = Width - 20; 
				graphY      = Height - 70;

				//
				// different graph type, next scale
				//
				if (i == 1)
				{
					// only one wraph is given, so we can calc the scale exactly
					switch(graphs)
					{
						// With a single series the ordinate labels can show that series' real
						// values, so its min, max and label step are computed here.
						case Diagram.GraphTypes.Barogram:
							values = (double[])data["Baro"];
							minMax = GetMinMax(values);
							min    = ((double)minMax["Min"]);
							max    = ((double)minMax["Max"]);
							// the range is low, so we set a better interval
							range  = max - min;
							if (range < 2000)
								length = 100;
							else if (range < 3000)
								length = 200;
							else
								length = 500;
							graphName = "Height";
							unit      = "[m]";
							break;
						case Diagram.GraphTypes.Engine:
							values = (double[])data["Engine"];
							minMax = GetMinMax(values);
							min    = ((double)minMax["Min"]);
							max    = ((double)minMax["Max"]);
							range  = max - min;
							// the range is low, so we set a better interval
							if (range < 200)
								length = 10;
							else
								length = 20;
							graphName = "Noise";
							unit      = "[]";
							break;
						case Diagram.GraphTypes.GPSHeight:
							values = (double[])data["GPS"];
							minMax = GetMinMax(values);
							min    = ((double)minMax["Min"]);
							max    = ((double)minMax["Max"]);
							range  = max - min;
							// the range is low, so we set a better interval
							if (range < 2000)
								length = 100;
							else if (range < 3000)
								length = 200;
							else
								length = 500;
							graphName = "Height";
							unit      = "[m]";
							break;
						case Diagram.GraphTypes.Speed:
							values = (double[])data["Speed"];
							minMax = GetMinMax(values);
							// Speed keeps the raw max but forces Min to 0, so the speed axis
							// always starts at zero.
							max = (double)minMax["Max"];
							if (max < 200)
								length = 5;
							else
								length = 10;
							minMax["Min"] = 0.0;
							graphName = "Speed";
							unit      = "[km/h]";
							break;
						case Diagram.GraphTypes.Vario:
							values = (double[])data["Vario"];
							minMax = GetMinMax(values);
							min   = ((double)minMax["Min"]);
							max   = ((double)minMax["Max"]);
							range = max - min;
							// the range is low, so we set a better interval
							if (range < 3)
								length = 0.1;
							else if (range < 5)
								length = 0.2;
							else if (range < 7)
								length = 0.5;
							else
								length = 1;
							graphName = "Vario";
							unit      = "[m/s]";
							break;
						// No series matched, so min and max are both 0; range stays 0 and no
						// ordinate labels are drawn.
						default:
							minMax = new Hashtable();
							minMax["Min"] = 0.0;
							minMax["Max"] = 0.0;
							graphName = "";
							unit      = "";
							break;
					}

					// Rounds min down and max up to multiples of length. Example: min 345, max
					// 1234, length 100 gives 300 and 1300. A max that is already a multiple still
					// gains one step, e.g. 1300 becomes 1400. A negative min such as -0.35 with
					// length 0.1 moves down to about -0.4.
					min = (double)minMax["Min"];
					max = (double)minMax["Max"];
					if (min >= 0)
						min -= min % length;
					else
						min -= (min % length + length);
					max += length-max%length;

					// use the maximum numbers left of the graph to place the graph
					text     = String.Format("{0}",min);
					textSize = bmpGraphics.MeasureString(text, font);
					text     = String.Format("{0}",max);
					textSize.Width = Math.Max(textSize.Width, bmpGraphics.MeasureString(text, font).Width);
					graphX   = (int)Math.Ceiling(textSize.Width)+10;
					graphWidth  -= graphX;
				}
				//
				// recalc graph to display barogram height and gpsheight together if both are given
				//
				else if ((i == 2) && ((graphs & Diagram.GraphTypes.Barogram) != 0) && ((graphs & Diagram.GraphTypes.GPSHeight) != 0))
				{
					// compute min and max over barogram
					values   = (double[])data["Baro"];
					// Barogram and GPS height are scaled together from the combined min and max of
					// both arrays, so both curves and the labels share one height axis.
					minMax   = GetMinMax(values);
					min      = (double)minMax["Min"];
					max      = (double)minMax["Max"];

					// compute min and max over gps height
					values      = (double[])data["GPS"];
					minMax      = GetMinMax(values);
					min         = Math.Min((double)minMax["Min"], min);
					max         = Math.Max((double)minMax["Max"], max);
					range       = max-min;
					// the range is low, so we set a better interval
					if (range < 2000)
						length = 100;
					else if (range < 3000)
						length = 200;
					else
						length = 500;
					graphName = "Height";
					unit      = "[m]";

					if (min >= 0)
						min -= min % length;
					else
						min -= (min % length + length);
					max += length-max%length;

					// use the maximum numbers left of the graph to place the graph
					text     = String.Format("{0}",min);
					textSize = bmpGraphics.MeasureString(text, font);
					text     = String.Format("{0}",max);
					textSize.Width = Math.Max(textSize.Width, bmpGraphics.MeasureString(text, font).Width);
					graphX   = (int)Math.Ceiling(textSize.Width)+10;
					graphWidth  -= graphX;
				}
				else
				{
					// no or more than two graphs given, we can't scale the graph
					graphX = 20;
					max = min = 0.0;
					graphName = "";
					unit      = "";
				}
							
				// draw axis
				bmpGraphics.DrawLine(Pens.Black, graphX, graphY, graphX+graphWidth, graphY);
				bmpGraphics.DrawLine(Pens.Black, graphX, graphY, graphX, 20);
				// range is 0 whenever no common scale was built, and that skips the ordinate
				// labels and graph name.
				range = max - min;

				//if there is something to be drawn
				if (range > 0)
				{

					// draw ordinate captions
					for(double j=min; j<=max; j+=length)
					{
						text = String.Format("{0}",j);
				
						// Maps a value to y linearly from min at graphY up to max at graphY -
						// graphHeight. Example: min 300, max 1300, graphHeight 142, j 800 gives
						// graphY - 71.
						y1 = (int)(graphY - (j-min) * graphHeight / range);
						bmpGraphics.DrawLine(Pens.Black, graphX-5, y1, graphX, y1);
						bmpGraphics.DrawLine(dashPen, graphX, y1, graphX+graphWidth, y1);
						textSize = bmpGraphics.MeasureString(text, font);
						bmpGraphics.DrawString(text, font, Brushes.Black, graphX-7-textSize.Width, y1-textSize.Height/2);
					}
					// draw graph name
					textSize = bmpGraphics.MeasureString(graphName+" "+unit, font);
					bmpGraphics.DrawString(graphName+" "+unit, font, Brushes.Black, 5, 2);
				}

				// compute start and stop of flight              
				int start = currentFlight[0].fixTime;
				// The time axis spans from the first fix to the last. Pixel x is graphX + (t -
				// start) * graphWidth / RecordingTime, using integer arithmetic.
				int stop  = currentFlight[currentFlight.Count-1].fixTime;
				// RecordingTime is the divisor for every time-to-x mapping here and in the marker
				// methods.
				int time  = currentFlight.RecordingTime;
				
				// determine the interval between the caption on the axis
				if (time < 3600)
					interval = 300;    // 5 min
				else if (time < 7200)
					interval = 600;    // 10 min
				else if (time < 18000)
					interval = 1200;   // 20 min
				else if (time < 28800)
					interval = 1800;   // 30 min
				else
					interval = 3600;   // 1 h

				// draw time captions, the first one at a full interval after the start
				for(i=start + interval - start % interval; i<=stop; i+=interval)
				{
					// The first label falls on the next whole interval after the first fix.
					// Example: start 36125 s, interval 300 gives 36300; if start is already a
					// multiple, the first label is at start + interval.
					text     = Time.ToTimeString(i);
					textSize = bmpGraphics.MeasureString(text, font);
					// (i - start) * graphWidth is multiplied before the integer division; dividing
					// first would truncate most offsets to 0.
					x1 = graphX+(i-start)*graphWidth/time;
					bmpGraphics.DrawLine(Pens.Black, x1, graphY, x1, graphY+5);
					bmpGraphics.DrawLine(dashPen, x1, graphY, x1, 20);
					bmpGraphics.DrawString(text, font, Brushes.Black, x1-textSize.Width/2, graphY+10);
				}

				// draw abscissa caption
				text     = "Time [UTC]";
				textSize = bmpGraphics.MeasureString(text, font);
				bmpGraphics.DrawString(text, font, Brushes.Black, Width-textSize.Width, graphY+40);

				// draw graphs which are given in graphs
				for(i=0; i<types.Length; i++)
				{
					// Each selected series is scaled on its own min and max, so overlaid curves of
					// different kinds fill the plot height independently of the ordinate labels.
					if ((graphs & types[i]) != 0)
					{
						values = (double[])data[dataNames[i]];
						minMax = GetMinMax(values);
						min   = ((double)minMax["Min"]);
						max   = ((double)minMax["Max"]);

						// Min and max come from the raw values above, so smoothing changes the
						// curve but not its scale.
						if (smoothFactor > 0)
							values = MovingAverage((double[])data[dataNames[i]], smoothFactor);

						// find graphs together drawn and scale them together
						if (graphs == (Diagram.GraphTypes.Barogram | Diagram.GraphTypes.GPSHeight))
						{
							// only bergogram with gps height recalc range of graph
							minMax = GetMinMax(types[i]==GraphTypes.Barogram ? (double[])data["GPS"] : (double[])data["Baro"]);
							// When exactly barogram and GPS height are shown, each one's limits
							// are widened by the other's, matching the shared scale used for the
							// labels.
							max    =  Math.Max(((double)minMax["Max"]),max);
							min    =  Math.Min(((double)minMax["Min"]),min);
						}

						//compute range for scaling
						switch(types[i])
						{
							case Diagram.GraphTypes.Barogram:
							case Diagram.GraphTypes.GPSHeight:
								range  = max-min;
								// the range is low, so we set a better interval
								if (range < 2000)
									length = 100;
								else if (range < 3000)
									length = 200;
								else
									length = 500;
								break;
							case Diagram.GraphTypes.Engine:
								range  = max-min;
								// the range is low, so we set a better interval
								if (range < 200)
									length = 10;
								else
									length = 20;
								break;
							case Diagram.GraphTypes.Speed:
								// the range is low, so we set a better interval
								if (max < 200)
									length = 5;
								else
									length = 10;
								break;
							case Diagram.GraphTypes.Vario:
								range  = max-min;
								// the range is low, so we set a better interval
								if (range < 3)
									length = 0.1;
								else if (range < 5)
									length = 0.2;
								else if (range < 7)
									length = 0.5;
								else
									length = 1;
								break;
						}

						if (min >= 0)
							min -= min % length;
						else
							min -= (min % length + length);
						max += length-max%length;

						// length is reused here as the span between the rounded limits and becomes
						// the divisor of the y mapping below.
						length = max - min;

						// draw...
						pen = pens[i];
						if (values.Length>0)
						{
							// Point j is placed at the time of fix j, which relies on the value
							// arrays being index-aligned with the flight's fixes.
							x1 = graphX+(currentFlight[0].fixTime-start)*graphWidth/time;
							y1 = (int)(graphY - (values[0]-min) * graphHeight / length);
							for(int j=0; j<values.Length-1; j+=1)
							{
								x2 = graphX+(currentFlight[j+1].fixTime-start)*graphWidth/time;
								y2 = (int)(graphY - (values[j+1]-min) * graphHeight / length);
								bmpGraphics.DrawLine(pen, x1, y1, x2, y2);
								x1 = x2;
								y1 = y2;
							}
						}
					}
				}

				// draw waypoint captions
				foreach(WayPoint wayPoint in currentFlight.currentTask)
				{
					// A negative fixTime marks a waypoint with no reach point in the flight, so it
					// gets no vertical line.
					if (wayPoint.reachPoint.fixTime < 0) continue;
					x1 = graphX+(wayPoint.reachPoint.fixTime-start)*graphWidth/time;
					text = wayPoint.longName;
					textSize = bmpGraphics.MeasureString(text, font);
					bmpGraphics.DrawLine(turnPointPen, x1, graphY, x1, 20);
					bmpGraphics.DrawString(text, font, Brushes.Black, x1-textSize.Width/2, graphY+25);
				}
			}
			else
			{
				// reset marker
				oldIdx = -1;

				// no current flight, display alternative text
				textSize = bmpGraphics.MeasureString("Sorry, no current flight to display!", this.Font);
				bmpGraphics.DrawString("Sorry, no current flight to display!", this.Font, Brushes.Black, (this.Width-textSize.Width)/2, (this.Height-textSize.Height)/2);
			}
			
			// draw image
			g.DrawImage(this.graphicsBmp, 0, 0);

			// create a new background brush with the image, releasing the old brush and pen
			if (this.graphicsBrush != null)
			{
				this.graphicsPen.Dispose();
				this.graphicsBrush.Dispose();
			}
			// The brush is rebuilt after every render, so marker erasure always restores pixels
			// from the image now on screen.
			this.graphicsBrush = new TextureBrush(graphicsBmp);
			this.graphicsPen   = new Pen(this.graphicsBrush, 1f);

			// draw markers
			DrawMarker(false);
			DrawFlightMarkers(true);
			DrawFlightMarkers(false);
			
			// invoke garbage collector to remove unimportant graphics
			System.GC.Collect();
		}
		

		/// <summary>
		/// Assigning the flight already shown returns without redrawing. For a new non-null flight
		/// the series arrays are rebuilt and the cursor starts at fix 0; for null, RedrawDiagram
		/// resets the cursor to -1.
		/// </summary>
		public void Switch(SoaringDotNET.GUI.Flight f)
		{
			// task did not change
			if (this.currentFlight == f) 
				return;

			this.currentFlight = f;
			if (currentFlight != null)
				this.data = GetFlightData();
			oldIdx = 0;
			using (Graphics g = this.CreateGraphics())
				RedrawDiagram(g);
		}

		/// <summary>
		/// Grows the width by half, e.g. 400 to 600 px; the redraw builds a wider bitmap, so the
		/// time axis stretches.
		/// </summary>
		public void OnZoomIn()
		{	
			this.Width += this.Width / 2;
			using (Graphics g = this.CreateGraphics())
				RedrawDiagram(g);
		}

		/// <summary>
		/// Shrinks the width by a quarter but never below the parent's width, e.g. 600 to 450 px.
		/// </summary>
		public void OnZoomOut()
		{
			this.Width = Math.Max(this.Parent.Width, this.Width - this.Width / 4);
			using (Graphics g = this.CreateGraphics())
				RedrawDiagram(g);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			RedrawDiagram(e.Graphics);
		}

		/// <summary>
		/// Erases the cursor at the old fix, moves it, draws it at the new fix, and reports that
		/// fix with speed and vario toward the next fix to the application. Left/Right step one
		/// fix, PageDown/PageUp step ten, Home/End jump to the ends, and every move is clamped to
		/// the fix range.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown (e);

			int idx = oldIdx;
			if (currentFlight != null)
			{
				switch(e.KeyCode)
				{
					case Keys.Right:
						if (oldIdx < currentFlight.Count-1)
							idx = oldIdx + 1;
						break;
					case Keys.Left:
						if (oldIdx > 0)
							idx = oldIdx - 1;
						break;
					case Keys.Next:
						idx = Math.Min(oldIdx+10,currentFlight.Count-1);
						break;
					case Keys.Prior:
						idx = Math.Max(oldIdx-10,0);
						break;
					case Keys.Home:
						idx = 0;
						break;
					case Keys.End:
						idx = currentFlight.Count-1;
						break;
				}

				DrawMarker(true);
				oldIdx = idx;
				DrawMarker(false);
				FlightPoint fp1 = currentFlight[idx];
				// The last fix is paired with itself, so the reported speed and vario come from a
				// zero-length step.
				FlightPoint fp2 = currentFlight[idx<currentFlight.Count-1 ? idx+1 : idx];
				AppContents.application.UpdatePosInfo(fp1.Latitude, fp1.Longitude, fp1.fixTime, fp1.Elevation, fp1.speedKMH(fp2), fp1.varioMPS(fp2));
			}
		}

		/// <summary>
		/// Returning true for these keys makes WinForms deliver them to OnKeyDown instead of using
		/// them for focus navigation; Keys.Next and Keys.Prior are the same values as PageDown and
		/// PageUp.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			bool isInput = false;
			switch(keyData)
			{
				case Keys.PageUp:
				case Keys.PageDown:
				case Keys.Home:
				case Keys.End:
				case Keys.Left:
				case Keys.Right:
					isInput = true;
					break;
			}
			return isInput;
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter (e);
			// Taking focus on mouse entry lets the arrow and paging keys work without a click
			// first.
			this.Focus();
		}

		/// <summary>
		/// Builds the context menu: five series toggles, a separator, and the start and stop marker
		/// items; its Opened event syncs the check marks.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.menuItemBaro = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemGPS = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemVario = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemSpeed = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemEngine = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemStartMarker = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemStopMarker = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.contextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// contextMenu
			// 
			this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemBaro,
            this.menuItemGPS,
            this.menuItemVario,
            this.menuItemSpeed,
            this.menuItemEngine,
            this.menuItem1,
            this.menuItemStartMarker,
            this.menuItemStopMarker});
			this.contextMenu.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Table;
			this.contextMenu.Name = "contextMenu";
			this.contextMenu.ShowCheckMargin = true;
			this.contextMenu.ShowImageMargin = false;
			this.contextMenu.Size = new System.Drawing.Size(171, 186);
			this.contextMenu.Opened += new System.EventHandler(this.OnPopupContextMenu);
			// 
			// menuItemBaro
			// 
			this.menuItemBaro.Name = "menuItemBaro";
			this.menuItemBaro.Size = new System.Drawing.Size(170, 22);
			this.menuItemBaro.Text = "Barogram";
			this.menuItemBaro.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.menuItemBaro.Click += new System.EventHandler(this.OnBaroClicked);
			// 
			// menuItemGPS
			// 
			this.menuItemGPS.Name = "menuItemGPS";
			this.menuItemGPS.Size = new System.Drawing.Size(170, 22);
			this.menuItemGPS.Text = "GPS Height";
			this.menuItemGPS.Click += new System.EventHandler(this.OnGpsClicked);
			// 
			// menuItemVario
			// 
			this.menuItemVario.Name = "menuItemVario";
			this.menuItemVario.Size = new System.Drawing.Size(170, 22);
			this.menuItemVario.Text = "Variometer";
			this.menuItemVario.Click += new System.EventHandler(this.OnVarioClicked);
			// 
			// menuItemSpeed
			// 
			this.menuItemSpeed.Name = "menuItemSpeed";
			this.menuItemSpeed.Size = new System.Drawing.Size(170, 22);
			this.menuItemSpeed.Text = "Speed";
			this.menuItemSpeed.Click += new System.EventHandler(this.OnSpeedClicked);
			// 
			// menuItemEngine
			// 
			this.menuItemEngine.Name = "menuItemEngine";
			this.menuItemEngine.Size = new System.Drawing.Size(170, 22);
			this.menuItemEngine.Text = "Engine noise level";
			this.menuItemEngine.Click += new System.EventHandler(this.OnEngineClicked);
			// 
			// menuItemStartMarker
			// 
			this.menuItemStartMarker.Name = "menuItemStartMarker";
			this.menuItemStartMarker.Size = new System.Drawing.Size(170, 22);
			this.menuItemStartMarker.Text = "Set start marker";
			this.menuItemStartMarker.Click += new System.EventHandler(this.OnStartMarkerClicked);
			// 
			// menuItemStopMarker
			// 
			this.menuItemStopMarker.Name = "menuItemStopMarker";
			this.menuItemStopMarker.Size = new System.Drawing.Size(170, 22);
			this.menuItemStopMarker.Text = "Set stop marker";
			this.menuItemStopMarker.Click += new System.EventHandler(this.OnStopMarkerClicked);
			// 
			// menuItem1
			// 
			this.menuItem1.Name = "menuItem1";
			this.menuItem1.Size = new System.Drawing.Size(167, 6);
			// 
			// Diagram
			// 
			this.BackColor = System.Drawing.Color.White;
			this.ContextMenuStrip = this.contextMenu;
			this.Name = "Diagram";
			this.Size = new System.Drawing.Size(352, 232);
			this.contextMenu.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Check marks mirror the graphs flags each time the menu opens, and the marker items are
		/// usable only while a flight is loaded.
		/// </summary>
		private void OnPopupContextMenu(object sender, EventArgs e)
		{
			menuItemBaro.Checked   = ((this.graphs & Diagram.GraphTypes.Barogram) != 0);
			menuItemGPS.Checked    = ((this.graphs & Diagram.GraphTypes.GPSHeight) != 0);
			menuItemVario.Checked  = ((this.graphs & Diagram.GraphTypes.Vario) != 0);
			menuItemSpeed.Checked  = ((this.graphs & Diagram.GraphTypes.Speed) != 0);
			menuItemEngine.Checked = ((this.graphs & Diagram.GraphTypes.Engine) != 0);

			menuItemStartMarker.Enabled = this.currentFlight != null;
			menuItemStopMarker.Enabled  = this.currentFlight != null;
		}

		/// <summary>
		/// Flips the barogram bit and redraws; the other series handlers below follow the same
		/// pattern with their own bits.
		/// </summary>
		private void OnBaroClicked(object sender, EventArgs e)
		{
			if ((this.graphs & Diagram.GraphTypes.Barogram) != 0)
				this.graphs &= ~Diagram.GraphTypes.Barogram;
			else
				this.graphs |= Diagram.GraphTypes.Barogram;

			using (Graphics g = this.CreateGraphics())
				RedrawDiagram(g);
		}

		private void OnGpsClicked(object sender, EventArgs e)
		{
			if ((this.graphs & Diagram.GraphTypes.GPSHeight) != 0)
				this.graphs &= ~Diagram.GraphTypes.GPSHeight;
			else
				this.graphs |= Diagram.GraphTypes.GPSHeight;

			using (Graphics g = this.CreateGraphics())
				RedrawDiagram(g);
		}

		private void OnVarioClicked(object sender, EventArgs e)
		{
			if ((this.graphs & Diagram.GraphTypes.Vario) != 0)
				this.graphs &= ~Diagram.GraphTypes.Vario;
			else
				this.graphs |= Diagram.GraphTypes.Vario;

			using (Graphics g = this.CreateGraphics())
				RedrawDiagram(g);
		}

		private void OnSpeedClicked(object sender, EventArgs e)
		{
			if ((this.graphs & Diagram.GraphTypes.Speed) != 0)
				this.graphs &= ~Diagram.GraphTypes.Speed;
			else
				this.graphs |= Diagram.GraphTypes.Speed;

			using (Graphics g = this.CreateGraphics())
				RedrawDiagram(g);
		}

		private void OnEngineClicked(object sender, EventArgs e)
		{
			if ((this.graphs & Diagram.GraphTypes.Engine) != 0)
				this.graphs &= ~Diagram.GraphTypes.Engine;
			else
				this.graphs |= Diagram.GraphTypes.Engine;

	
			using (Graphics g = this.CreateGraphics())
				RedrawDiagram(g);
		}

		/// <summary>
		/// The old start marker must be erased before Start changes, because erasing paints over
		/// the position Start currently points to.
		/// </summary>
		private void OnStartMarkerClicked(object sender, EventArgs e)
		{
			DrawFlightMarkers(true);
			currentFlight.Start = this.oldIdx;
			DrawFlightMarkers(false);
		}

		private void OnStopMarkerClicked(object sender, EventArgs e)
		{
			DrawFlightMarkers(true);
			currentFlight.Stop = this.oldIdx;
			DrawFlightMarkers(false);
		}

		/// <summary>
		/// Builds one array per series with one entry per fix. Vario and speed are taken from each
		/// fix to the next, and the last fix uses itself as the next one.
		/// </summary>
		private Hashtable GetFlightData()
		{
			Hashtable dict = new Hashtable();
				
			double[] baroValues 	= null;
			double[] gpsValues 		= null;
			double[] varioValues 	= null;
			double[] speedValues	= null;
			double[] engineValues   = null;
			int cnt = currentFlight.Count;
			int end = cnt - 1;

			baroValues   = new double[cnt];
			dict.Add ("Baro", baroValues);
			gpsValues    = new double[cnt];
			dict.Add ("GPS", gpsValues);
			varioValues  = new double[cnt];
			dict.Add ("Vario", varioValues);
			speedValues  = new double[cnt];
			dict.Add ("Speed", speedValues);
			engineValues = new double[cnt];
			dict.Add ("Engine", engineValues);

			for(int i=0; i<cnt; i++)
			{
				FlightPoint fp1 = currentFlight[i];
				FlightPoint fp2 = currentFlight[i < end ? i+1 : i];
				baroValues[i]   = fp1.pAlt;
				gpsValues[i]    = fp1.gnssAlt;
				varioValues[i]  = fp1.varioMPS(fp2);
				speedValues[i]  = fp1.speedKMH(fp2);
				engineValues[i] = fp1.engineNoiseLevel;
			}

			return dict;
		}
		
		/// <summary>
		/// Returns "Min" and "Max" as boxed doubles; an empty array yields 0 for both.
		/// </summary>
		private Hashtable GetMinMax(double[] values)
		{
			Hashtable dict = new Hashtable();

			double min, max;

			if (values.Length > 0)
			{
				min = values[0];
				max = values[0];
			}
			else
				min = max = 0.0;

			for(int i=1; i<values.Length; i++)
			{
				min = Math.Min(min, values[i]);
				max = Math.Max(max, values[i]);
			}

			dict.Add("Min", min);
			dict.Add("Max", max);

			return dict;
		}

		/// <summary>
		/// Averages a centered window of 2*range+1 values and mirrors indices past either end.
		/// Example with 5 values and range 2: position 0 reads indices 2,1,0,1,2 and position 4
		/// reads 2,3,4,3,2. The sum is always divided by the full window size.
		/// </summary>
		private double[] MovingAverage(double[] values, int range)
		{
			int al  = values.Length;
			int dev = range+range+1;
			int idx;
			double x;
			double[] smoothValues = new double[al];

			for(int i=0; i<al; i++)
			{
				x = 0;
				for(int j=i+range; j>=i-range; j--)
				{
					idx  = Math.Abs(j);
					if (idx >= al)
						idx = Math.Abs(al+al-idx-2);
					x   += values[idx];
				}
				smoothValues[i] = x/dev;
			}
			return smoothValues;
		}
			
		private void DrawMarker(bool erase)
		{
			// oldIdx must be a valid fix index whenever it is not -1, because it indexes
			// currentFlight directly.
			if (oldIdx == -1) return;

			int x1 = graphX+(currentFlight[oldIdx].fixTime - currentFlight[0].fixTime)*graphWidth/currentFlight.RecordingTime;
			int x2 = currentFlight.Start != -1 ? graphX+(currentFlight[currentFlight.Start].fixTime - currentFlight[0].fixTime)*graphWidth/currentFlight.RecordingTime : -1;
			int x3 = currentFlight.Stop  != -1 ? graphX+(currentFlight[currentFlight.Stop].fixTime  - currentFlight[0].fixTime)*graphWidth/currentFlight.RecordingTime : -1;
			
			// The cursor is not drawn or erased where it coincides with the start or stop line, so
			// it does not overwrite or wipe those markers.
			if (x1 == x2 || x1 == x3) return;

			// Draws straight on the control, not into the bitmap, so the next full redraw replaces
			// it.
			Graphics g = this.CreateGraphics();
			g.DrawLine(erase ? graphicsPen : markerPen, x1, 20, x1, graphY);
			g.Dispose();
		}

		/// <summary>
		/// Each set marker gets a dashed vertical line and a small downward triangle between y 11
		/// and 17, green for start and salmon for stop. When both are set, a translucent band is
		/// drawn under the time axis between them. With erase true, the same shapes are painted
		/// with the bitmap texture to restore the background.
		/// </summary>
		private void DrawFlightMarkers(bool erase)
		{
			if (currentFlight != null)
			{
				Graphics g = this.CreateGraphics();

				int x1 = 0, x2 = 0;
				Point[] points = new Point[4];

				// start marker
				if (currentFlight.Start != -1)
				{
					x1 = graphX+(currentFlight[currentFlight.Start].fixTime - currentFlight[0].fixTime)*graphWidth/currentFlight.RecordingTime;
					g.DrawLine(erase ? graphicsPen : markerPen, x1, 20, x1, graphY);
					points[0].X = x1;   points[0].Y = 17;
					points[1].X = x1-4; points[1].Y = 11;
					points[2].X = x1+5; points[2].Y = 11;
					points[3].X = x1;   points[3].Y = 17;
					g.FillPolygon(erase ? graphicsBrush : Brushes.LightGreen, points);
				}

				// stop marker
				if (currentFlight.Stop != -1)
				{
					x2 = graphX+(currentFlight[currentFlight.Stop].fixTime - currentFlight[0].fixTime)*graphWidth/currentFlight.RecordingTime;
					g.DrawLine(erase ? graphicsPen : markerPen, x2, 20, x2, graphY);
					points[0].X = x2;   points[0].Y = 17;
					points[1].X = x2-4; points[1].Y = 11;
					points[2].X = x2+5; points[2].Y = 11;
					points[3].X = x2;   points[3].Y = 17;
					g.FillPolygon(erase ? graphicsBrush : Brushes.LightSalmon, points);
				}

				if (currentFlight.Start != -1 && currentFlight.Stop != -1)
				{
					SolidBrush brush = new SolidBrush(Color.FromArgb(30, Color.DarkMagenta));
					g.FillRectangle(erase ? graphicsBrush : brush, x1, graphY+2, x2-x1+1, 10);
					brush.Dispose();
				}
				g.Dispose();
			}
		}

		public int SmoothFactor
		{
			get { return smoothFactor; }
			set 
			{ 
				// Negative values are clamped to 0, which turns smoothing off, and every
				// assignment triggers a full redraw.
				if (value < 0) value = 0;
				smoothFactor = value;
				using (Graphics g = this.CreateGraphics())
					RedrawDiagram(g);
			}
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			// A negative wheel delta zooms in and any other delta zooms out.
			if (e.Delta < 0)
				OnZoomIn();
			else
				OnZoomOut();
		}
	}
}

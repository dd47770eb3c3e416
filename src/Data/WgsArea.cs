namespace SoaringDotNET.Data
{
	using System;
	using System.Drawing;

	/// <summary>Represents a WGS '84 Lat/Lon area record.</summary>
	public class WgsArea : IWgsArea {
		#region Constructor

		/// <summary>Creates an instance.</summary>
		public WgsArea() : this(0, 0, 0, 0) {
		}

		/// <summary>Creates an instance configured by instance.</summary>
		/// <param name="src">The source instance.</param>
		public WgsArea(WgsArea src) : this(src.TopLat, src.LeftLon, src.BottomLat, src.RightLon) {
		}

		private int
			bottomLat = 0,
			topLat = 0,
			leftLon = 0,
			rightLon = 0;

		private bool eastWest = false;

		/// <summary>Creates an instance configured by parameters.</summary>
		/// <param name="topLat">The top latitude.</param>
		/// <param name="leftLon">The left (west) longitude.</param>
		/// <param name="bottomLat">The bottom latitude.</param>
		/// <param name="rightLon">The right (east) longitude.</param>
		public WgsArea(int topLat, int leftLon, int bottomLat, int rightLon) {
			// The constructor stores values without the clamping and wrapping the property setters
			// apply, and it leaves eastWest false.
			this.topLat = topLat;
			this.leftLon = leftLon;
			this.bottomLat = bottomLat;
			this.rightLon = rightLon;
		}

		#endregion Constructor

		#region Methods

		/// <summary>Is a point inside this area?</summary>
		/// <param name="p">The point.</param>
		/// <returns>True/false, point is inside area.</returns>
		public bool PointInArea(Point p) {
			// When left > right the area crosses the 180 line, so the longitude test becomes "east
			// of left OR west of right". Equal left and right takes this branch and accepts every
			// longitude.
			return (leftLon < rightLon) ?
				(p.X >= leftLon && p.X <= rightLon && p.Y >= topLat && p.Y <= bottomLat) :
				((p.X >= leftLon || p.X <= rightLon) && p.Y >= topLat && p.Y <= bottomLat);
		}

		/// <summary>Is a point inside this area?</summary>
		/// <param name="p">The point.</param>
		/// <returns>True/false, point is inside area.</returns>
		public bool PointInArea(WgsPoint p) {
			return leftLon < rightLon ?
				(p.Longitude >= leftLon && p.Longitude <= rightLon && p.Latitude >= topLat && p.Latitude <= bottomLat) :
				((p.Longitude >= leftLon || p.Longitude <= rightLon) && p.Latitude >= topLat && p.Latitude <= bottomLat);
		}

		/// <summary>Do this area and input area intersect?</summary>
		/// <param name="a">As input.</param>
		/// <returns>True/false, the areas intersect (have any common point).</returns>
		public bool AreaIntersect(WgsArea a) {
			// A corner of the other area lying inside this one is enough. The branches below cover
			// overlaps with no corner inside, such as a cross shape.
			bool inArea = PointInArea(a.TopLeft) || PointInArea(a.TopRight) || PointInArea(a.BottomLeft) || PointInArea(a.BottomRight);
			if (!inArea) {
				if (leftLon <= rightLon) {
					// normal
					if (a.LeftLon <= a.RightLon) {
						// normal
						if (a.LeftLon <= leftLon && a.RightLon >= rightLon && a.TopLat <= topLat && a.BottomLat >= bottomLat)
							inArea = true;
						else if (a.TopLat <= topLat && a.BottomLat >= bottomLat) {
							if (a.LeftLon >= leftLon && a.LeftLon <= rightLon || a.RightLon >= leftLon && a.RightLon <= rightLon)
								inArea = true;
						}
						else if (a.LeftLon <= leftLon && a.RightLon >= rightLon) {
							if (a.TopLat >= topLat && a.TopLat <= bottomLat || a.BottomLat >= topLat && a.BottomLat <= bottomLat)
								inArea = true;
						}
					}
					else {
						// a west crossing of 180 line
						if ((a.LeftLon <= leftLon || a.RightLon >= rightLon) && a.TopLat <= topLat && a.BottomLat >= bottomLat)
							inArea = true;
						else if (a.TopLat <= topLat && a.BottomLat >= bottomLat) {
							if (a.LeftLon >= leftLon && a.LeftLon <= rightLon || a.RightLon >= leftLon && a.RightLon <= rightLon)
								inArea = true;
						}
						else if (a.LeftLon >= leftLon && a.RightLon >= rightLon || a.LeftLon <= leftLon && a.RightLon <= rightLon) {
							if (a.TopLat >= topLat && a.TopLat <= bottomLat || a.BottomLat >= topLat && a.BottomLat <= bottomLat)
								inArea = true;
						}
					}
				}
				else {
					// this area crossing the 180 line
					if (a.LeftLon <= a.RightLon) {
						// normal
						if (a.LeftLon <= rightLon && a.RightLon >= leftLon && a.TopLat <= topLat && a.BottomLat >= bottomLat)
							inArea = true;
						else if (a.TopLat <= topLat && a.BottomLat >= bottomLat) {
							if (a.LeftLon >= leftLon || a.LeftLon <= rightLon || a.RightLon >= leftLon || a.RightLon <= rightLon)
								inArea = true;
						}
						else if (a.LeftLon <= rightLon || a.RightLon >= leftLon) {
							if (a.TopLat >= topLat && a.TopLat <= bottomLat || a.BottomLat >= topLat && a.BottomLat <= bottomLat)
								inArea = true;
						}
					}
					else {
						// a west crossing of 180 line
						if (a.LeftLon <= leftLon && a.RightLon >= rightLon && a.TopLat <= topLat && a.BottomLat >= bottomLat)
							inArea = true;
						else if (a.TopLat <= topLat && a.BottomLat >= bottomLat)
							inArea = true;
						else if (a.TopLat >= topLat && a.TopLat <= bottomLat || a.BottomLat >= topLat && a.BottomLat <= bottomLat)
							inArea = true;
					}
				}
			}
			return inArea;
		}

		/// <summary>Unions this area with other area (internal).</summary>
		/// <param name="other">As input.</param>
		public void Union(WgsArea other) {
			// The larger bottom and smaller top give the union, because top is the smaller
			// latitude.
			BottomLat = Math.Max(bottomLat, other.bottomLat);
			TopLat = Math.Min(topLat, other.topLat);
			// Longitudes go through ExtentLon so that unions across the 180 line set eastWest.
			ExtentLon(other.LeftLon, other.RightLon);
		}

		/// <summary>Clear the record.</summary>
		public void Clear() {
			bottomLat = topLat = leftLon = rightLon = 0;
			// eastWest is reset so that the next ExtentLon can detect a crossing again.
			eastWest = false;
		}

		/// <summary>Extents width coordinates.</summary>
		/// <param name="p1">Left width.</param>
		/// <param name="p2">Right width.</param>
		public void ExtentLon(int p1, int p2) {
			ExtentLon(p1);
			ExtentLon(p2);
		}

		/// <summary>Extents width coordinate.</summary>
		/// <param name="p1">Any width.</param>
		public void ExtentLon(int p1) {
			// A jump of more than half a circle from the left edge is taken as crossing the 180
			// line. Example: left 64000000 and p1 -64000000 differ by 128000000, so right becomes
			// -64000000. The test only runs before the first crossing.
			if (!eastWest && Math.Abs(leftLon - p1) > 64800000) {
				// crossing the 180 line, extend this area accordingly
				if (p1 < 0)
					RightLon = p1;
				else
					LeftLon = p1;
				eastWest = true;
			}
			else {
				// After a crossing, positive inputs can only move the west edge and negative
				// inputs the east edge. This keeps left > right.
				if (eastWest) {
					// already crossed the 180 line, extend as usual but in opposite direction
					if (p1 >= 0)
						LeftLon = Math.Min(leftLon, p1);
					else
						RightLon = Math.Max(rightLon, p1);
				}
				else {
					// normal extension
					LeftLon = Math.Min(leftLon, p1);
					RightLon = Math.Max(rightLon, p1);
				}
			}
		}
		#endregion Methods

		#region Properties

		/// <summary>Gets/sets TopLeft point.</summary>
		public Point TopLeft {
			get {
				return new Point(leftLon, topLat);
			}
			set {
				LeftLon = value.X;
				TopLat = value.Y;
			}
		}

		/// <summary>Gets/sets TopRight point.</summary>
		public Point TopRight {
			get {
				return new Point(rightLon, topLat);
			}
			set {
				RightLon = value.X;
				TopLat = value.Y;
			}
		}

		/// <summary>Gets/sets BottomRight point.</summary>
		public Point BottomRight {
			get {
				return new Point(rightLon, bottomLat);
			}
			set {
				RightLon = value.X;
				BottomLat = value.Y;
			}
		}

		/// <summary>Gets/sets BottomLeft point.</summary>
		public Point BottomLeft {
			get {
				return new Point(leftLon, bottomLat);
			}
			set {
				LeftLon = value.X;
				BottomLat = value.Y;
			}
		}

		/// <summary>Gets/sets the top latitude.</summary>
		public int TopLat {
			get {
				return topLat;
			}
			set {
				// The top latitude is the smaller value (points inside need Y >= topLat), so only
				// the lower bound is clamped, at -32400000, which is -90 degrees given that
				// 64800000 is the 180 line.
				topLat = Math.Max(value, -32400000);
			}
		}

		/// <summary>Gets/sets the bottom latitude.</summary>
		public int BottomLat {
			get {
				return bottomLat;
			}
			set {
				// The bottom latitude is the larger value, so only the upper bound is clamped, at
				// 32400000.
				bottomLat = Math.Min(value, 32400000);
			}
		}

		/// <summary>Gets/sets the left (west) longitude.</summary>
		public int LeftLon {
			get {
				return leftLon;
			}
			set {
				leftLon = value;
				// Wraps into the range (-64800000, 64800000] by adding or subtracting a full
				// circle of 129600000. A single shift is enough only for inputs within one extra
				// circle.
				if (leftLon <= -64800000)
					leftLon += 129600000;
				else if (leftLon > 64800000)
					leftLon -= 129600000;
			}
		}

		/// <summary>Gets/sets the right (east) longitude.</summary>
		public int RightLon {
			get {
				return rightLon;
			}
			set {
				rightLon = value;
				if (rightLon <= -64800000)
					rightLon += 129600000;
				else if (rightLon > 64800000)
					rightLon -= 129600000;
			}
		}

		/// <summary>Gets the width.</summary>
		public int Width {
			get {
				// A span larger than half a circle is reported the short way round, as 129600000 -
				// w.
				if (rightLon >= leftLon) {
					int w = rightLon - leftLon;
					if (w > 64800000)
						w = 129600000 - w;
					return w;
				}
				else
					return 129600000 - Math.Abs(leftLon) - Math.Abs(rightLon);
			}
		}

		/// <summary>Gets the height.</summary>
		public int Height {
			get {
				return Math.Abs(bottomLat - topLat);
			}
		}

		/// <summary>Is this instance empty?</summary>
		public bool IsEmpty {
			get {
				// An area with all four edges at zero counts as empty, the same as a freshly
				// constructed or cleared one.
				return bottomLat == 0 && leftLon == 0 && topLat == 0 && rightLon == 0;
			}
		}

		/// <summary>Gets/sets the area.</summary>
		public WgsArea Area {
			get {
				return new WgsArea(topLat, leftLon, bottomLat, rightLon);
			}
			set {
				LeftLon = value.LeftLon;
				RightLon = value.RightLon;
				// The latitudes are copied straight to the fields, skipping the TopLat and
				// BottomLat clamps, while the longitudes are wrapped.
				topLat = value.TopLat;
				bottomLat = value.bottomLat;
			}
		}

		/// <summary>Gets center WGS84 point.</summary>
		public WgsPoint Center {
			get {
				int l;
				int lat = (bottomLat + topLat) / 2;
				if (leftLon <= rightLon)
					l = (leftLon + rightLon) / 2;
				else {
					// The centre is measured eastward from the left edge and then wrapped.
					// Example: 1600000/2 + 64000000 = 64800000, which stays on the 180 line.
					l = Width / 2 + leftLon;
					if (l <= -64800000)
						l += 129600000;
					else if (l > 64800000)
						l -= 129600000;
				}
				return new WgsPoint(lat, l);
			}
		}

		/// <summary>Gets east west mode.</summary>
		public bool EastWest {
			get {
				return eastWest;
			}
		}

		#endregion Properties
	}
}

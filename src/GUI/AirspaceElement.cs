using System.Collections;
using System.Drawing;
using SoaringDotNET.Data;

namespace SoaringDotNET.GUI
{
	/// <summary>
	/// An airspace as it is drawn: its pen and brush, and its segments to enumerate.
	/// </summary>
	public class AirspaceElement : IEnumerable
	{
		public Airspace airspace;
		public Pen pen = new Pen(Color.Black);
		public Brush brush = Brushes.Transparent;

		public AirspaceElement(Airspace airspace)
		{
			this.airspace = airspace;
		}

		public AirspaceClasses AirspaceClass
		{
			get { return airspace.airspaceClass; }
		}

		public IEnumerator GetEnumerator()
		{
			return airspace.points.GetEnumerator();
		}
	}
}

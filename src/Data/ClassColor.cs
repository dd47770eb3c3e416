using System.Drawing;

namespace SoaringDotNET.Data
{
	/// <summary>
	/// How the airspaces of one class are drawn.
	/// </summary>
	public class ClassColor
	{
		public Color DrawColor;
		public float Width;

		public ClassColor(Color drawColor, float width)
		{
			DrawColor = drawColor;
			Width = width;
		}
	}
}

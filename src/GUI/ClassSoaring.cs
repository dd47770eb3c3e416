/*
 * Styles an AirspaceElement from the classSoaringColor settings: pen colour and width copied from
 * them, and a solid fill of that colour at alpha 70 of 255.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using SoaringDotNET.Data;

namespace SoaringDotNET.GUI
{
    public class ClassSoaring : AirspaceElement
    {
        public ClassSoaring(Airspace space)
            : base(space)
        {
            this.pen.Color = AppContents.classSoaringColor.DrawColor;
            this.pen.Width = AppContents.classSoaringColor.Width;
            this.brush = new SolidBrush(Color.FromArgb(70, pen.Color));
        }
    }
}

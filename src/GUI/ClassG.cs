/*
 * Styles an AirspaceElement from the classGColor settings: pen colour and width copied from them,
 * and a solid fill of that colour at alpha 70 of 255.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using SoaringDotNET.Data;

namespace SoaringDotNET.GUI
{
    public class ClassG : AirspaceElement
    {
        public ClassG(Airspace space)
            : base(space)
        {
            this.pen.Color = AppContents.classGColor.DrawColor;
            this.pen.Width = AppContents.classGColor.Width;
            this.brush = new SolidBrush(Color.FromArgb(70, pen.Color));
        }

    }
}

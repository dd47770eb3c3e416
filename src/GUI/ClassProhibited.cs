/*
 * Styles an AirspaceElement from the classProhibitedColor settings: pen colour and width copied
 * from them, and a DottedGrid hatch in that colour over a transparent background, so only the grid
 * shows.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using SoaringDotNET.Data;

namespace SoaringDotNET.GUI
{
    public class ClassProhibited : AirspaceElement
    {
        public ClassProhibited(Airspace space)
            : base(space)
        {
            this.pen.Color = AppContents.classProhibitedColor.DrawColor;
            this.pen.Width = AppContents.classProhibitedColor.Width;
            this.brush = new HatchBrush(HatchStyle.DottedGrid, pen.Color, Color.Transparent);
        }

    }
}

/*
 * Gives class TCA airspace elements their drawing style: an outline in the configured TCA color
 * and width.
 */
using SoaringDotNET.Data;
using System.Drawing;
using System.Windows.Forms;

namespace SoaringDotNET.GUI
{
    public class ClassTCA : AirspaceElement
    {
        

        public ClassTCA(Airspace space):base(space)
        {
            this.pen.Color = AppContents.classTCAColor.DrawColor;
            this.pen.Width = AppContents.classTCAColor.Width;
            // A transparent fill means only the outline shows.
            this.brush = Brushes.Transparent;
        }
    }
}

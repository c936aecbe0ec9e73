/*
 * Supplies a professional tool-strip renderer whose colour table makes toolstrip borders,
 * drop-down backgrounds and the menu strip gradient end red, keeping all other colours from the
 * base table.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MivaVel
{
    class MenuCustomRenderer : ToolStripProfessionalRenderer
    {
        /// <summary>
        /// Handing the custom table to the base renderer is what makes it draw with the red
        /// overrides.
        /// </summary>
        public MenuCustomRenderer() : base(new MenuColourTable())
        {
        }
    }

    public class MenuColourTable : ProfessionalColorTable
    {
        public override Color ToolStripBorder
        {
            get
            {
                return Color.Red;
            }
        }
        public override Color ToolStripDropDownBackground
        {
            get
            {
                return Color.Red;
            }
        }

        public override Color MenuStripGradientEnd
        {
            get
            {
                return Color.Red;
            }
        }
    }
}

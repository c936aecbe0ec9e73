/*
 * Panel whose window is created with extended style bit 0x20 added and whose background is never
 * painted, so it draws nothing behind its contents.
 */
using System.Windows.Forms;

namespace MivaVel
{
    public class TransparentPanel : Panel
    {
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x20;
                return cp;
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }
    }
}

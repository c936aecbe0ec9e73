/*
 * Enables or disables a control. When disabling, it lays a TransparentPanel over the control,
 * creates that panel only once and keeps it in the control's Tag, and gives the panel the
 * control's tooltip text.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MivaVel
{
    class DisabledSupport
    {
        internal static void ControlEnable(Control ctrl, bool enabled, ToolTip tipctrl)
        {
            ctrl.Enabled = enabled;
            if (enabled)
            {
                if (ctrl.Tag != null)
                    ((Control)ctrl.Tag).Visible = false;
            }
            else
            {
                Panel overlay;
                if (ctrl.Tag == null)
                {
                    overlay = new TransparentPanel();
                    ctrl.Tag = overlay;
                    ctrl.Parent.Controls.Add(overlay);
                    overlay.AutoSize = false;
                    overlay.Name = ctrl.Name + "Overlay";
                    overlay.BackColor = Color.Red;
                }
                else
                {
                    overlay = (Panel)ctrl.Tag;
                }

                // Child index 0 brings the overlay in front of its siblings. Position and size are
                // copied on every call, so the overlay follows the control's current bounds.
                ctrl.Parent.Controls.SetChildIndex(overlay, 0);
                overlay.Location = ctrl.Location;
                overlay.Size = ctrl.Size;
                overlay.Visible = true;

                if (tipctrl != null)
                    tipctrl.SetToolTip(overlay, tipctrl.GetToolTip(ctrl));
            }
        }
    }
}

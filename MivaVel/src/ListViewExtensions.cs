/*
 * Turns double buffering on or off for a ListView by setting its non-public DoubleBuffered
 * property through reflection.
 */
using System.Reflection;
using System.Windows.Forms;

namespace MivaVel
{
    public static class ListViewExtensions
    {
        public static void SetDoubleBuffered(this ListView lv, bool value)
        {
            lv.GetType().GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(lv, value);
        }
    }
}

/*
 * Replaces '@name' texts on controls, tooltips, menu items and status items with the resource
 * string of that name, after turning backslash escapes in it into characters. Controls and menu
 * drop-downs are walked recursively. A name with no resource string leaves the text unchanged.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace MivaVel
{
    class ResourceSupport
    {
        static string GetStr(string strname)
        {
            return DecodeStr(Properties.Resources.ResourceManager.GetString(strname));
        }

        /// <summary>
        /// Escapes are decoded before formatting, so they may appear inside the format text.
        /// </summary>
        internal static string FormatStr(string str, params object[] args)
        {
            return String.Format(DecodeStr(str), args);
        }

        /// <summary>
        /// \n becomes Environment.NewLine, \r is dropped, \t and \0 become tab and NUL, and any
        /// other escaped character is kept as itself, so a doubled backslash yields one. For
        /// example, the text a\tb becomes a, tab, b. Null is returned unchanged.
        /// </summary>
        internal static string DecodeStr(string str)
        {
            if (str != null)
            {
                StringBuilder sbuild = new StringBuilder();
                int idx = 0;
                do
                {
                    int found = str.IndexOf('\\', idx);
                    if (found >= 0)
                    {
                        sbuild.Append(str.Substring(idx, found - idx));
                        char tst = str[found + 1];
                        if (tst == 'n')
                            sbuild.Append(Environment.NewLine);
                        else if (tst == 'r')
                            sbuild.Append(@"");
                        else if (tst == 't')
                            sbuild.Append('\t');
                        else if (tst == '0')
                            sbuild.Append('\0');
                        else
                            sbuild.Append(tst);
                        // Moves past the backslash and its character. When no backslash remains,
                        // found stays -1 and the loop ends after the tail is appended.
                        found += 2;
                    }
                    else
                    {
                        sbuild.Append(str.Substring(idx));
                    }
                    idx = found;
                } while (idx >= 0);

                str = sbuild.ToString();
            }

            return str;
        }

        internal static void AssignControlLabels(Control ctrl, ToolTip tipctrl)
        {
            string res;

            // Only text that begins with @ is looked up, and the rest of the text is used as the
            // resource name.
            if (ctrl.Text.StartsWith(@"@"))
            {
                res = GetStr(ctrl.Text.Substring(1));

                if (res != null)
                    ctrl.Text = res;
            }

            if (tipctrl != null)
            {
                res = tipctrl.GetToolTip(ctrl);

                if (res.StartsWith(@"@"))
                {
                    res = GetStr(res.Substring(1));

                    if (res != null)
                        tipctrl.SetToolTip(ctrl, res);
                }
            }

            foreach (Control child in ctrl.Controls)
                AssignControlLabels(child, tipctrl);
        }

        internal static void AssignMenuLabels(ToolStrip menu)
        {
            string res;
            // Separators and other items are relabelled too; only menu items have drop-downs.
            foreach (ToolStripItem item in menu.Items)
            {
                if (item.Text.StartsWith(@"@"))
                {
                    res = GetStr(item.Text.Substring(1));

                    if (res != null)
                        item.Text = res;
                }

                if (item is ToolStripMenuItem)
                    AssignMenuLabels(((ToolStripMenuItem)item).DropDown);
            }
        }

        /// <summary>
        /// Unlike menus, status items are not searched for nested items.
        /// </summary>
        internal static void AssignStatusLabels(StatusStrip status)
        {
            string res;
            foreach (ToolStripItem item in status.Items)
            {
                if (item.Text.StartsWith(@"@"))
                {
                    res = GetStr(item.Text.Substring(1));

                    if (res != null)
                        item.Text = res;
                }
            }
        }
    }
}

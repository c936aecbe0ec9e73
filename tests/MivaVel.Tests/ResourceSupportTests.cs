/*
 * Checks ResourceSupport's string helpers and menu labelling. DecodeStr turns backslash n, t and 0
 * into a platform newline, tab and NUL, and drops backslash r. It unescapes a doubled backslash
 * and a backslash-quote, and passes null through. FormatStr fills {0}-style slots.
 * AssignMenuLabels must reach a drop-down item placed after a separator and replace its @-prefixed
 * text.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace MivaVel.Tests
{
    public class ResourceSupportTests
    {
        [Fact]
        public void DecodeStrExpandsEscapes()
        {
            Assert.Equal("a" + Environment.NewLine + "b\tc\0d", ResourceSupport.DecodeStr(@"a\nb\tc\0d"));
            Assert.Equal("xy", ResourceSupport.DecodeStr(@"x\ry"));
            Assert.Equal(@"q\""z", ResourceSupport.DecodeStr(@"q\\\""z"));
            Assert.Equal("end" + Environment.NewLine, ResourceSupport.DecodeStr(@"end\n"));
            Assert.Equal("plain", ResourceSupport.DecodeStr("plain"));
            Assert.Null(ResourceSupport.DecodeStr(null));
            Assert.Equal("1 of 2", ResourceSupport.FormatStr(@"{0} of {1}", 1, 2));
        }

        [Fact]
        public void MenuLabelsPassSeparators()
        {
            var file = new ToolStripMenuItem("@Menu_File");
            var exit = new ToolStripMenuItem("@Menu_File_Exit");
            file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add(exit);
            var menu = new MenuStrip();
            menu.Items.Add(file);
            ResourceSupport.AssignMenuLabels(menu);
            Assert.False(exit.Text.StartsWith("@"));
        }
    }
}

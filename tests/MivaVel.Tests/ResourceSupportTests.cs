using System;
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
    }
}

using System.Drawing;
using Jalvolix;
using Xunit;

namespace Jalvolix.Tests
{
    public class ColourTextTests
    {
        [Fact]
        public void ParseReadsHexAndChannelForms()
        {
            var colours = ColourText.Parse("#FF0000 R:0,G:128,B:255");
            Assert.Equal(2, colours.Count);
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), colours[0].ToArgb());
            Assert.Equal(Color.FromArgb(0, 128, 255).ToArgb(), colours[1].ToArgb());
        }
    }
}

/*
 * Checks that SnapSettings.Validate forces every value into a drawable, usable range or back to
 * its default. Also checks that JSON missing some members still yields those defaults, and that
 * group drags get settings without wire snapping.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using Jalvolix;
using Xunit;

namespace Jalvolix.Tests
{
    public class SnapSettingsTests
    {
        /// <summary>
        /// Radius is capped at 10000, while a NaN or infinite radius falls back to the default 5000
        /// instead of being clamped.
        /// </summary>
        [Theory]
        [InlineData(12000f, 10000f)]
        [InlineData(float.NaN, 5000f)]
        [InlineData(float.PositiveInfinity, 5000f)]
        public void ValidateClampsTheRadiusOrFallsBack(float radius, float kept)
        {
            var settings = new SnapSettings { Radius = radius };
            settings.Validate();
            Assert.Equal(kept, settings.Radius);
        }

        [Fact]
        public void ValidateRefillsMissingMembersWithTheirDefaults()
        {
            // Null guide kinds are rebuilt with their defaults: strengths 15, 5 and 45, red wires,
            // and a group radius of 600.
            var settings = new SnapSettings { Edges = null, Centers = null, Wires = null, Groups = null };
            settings.Validate();
            Assert.Equal(new[] { 15f, 5f, 45f }, new[] { settings.Edges.Strength, settings.Centers.Strength, settings.Wires.Strength });
            Assert.Equal(System.Drawing.Color.Red.ToArgb(), settings.Wires.Argb);
            Assert.Equal(600f, settings.Groups.Radius);
        }

        [Fact]
        public void ValidateFallsBackPerGuideKindAndCapsStrength()
        {
            // Each non-finite strength falls back to its own kind's default, including the group
            // centres' 5. A finite 400 is capped at 150, and a NaN group radius returns to 600.
            var settings = new SnapSettings();
            settings.Edges.Strength = float.NaN;
            settings.Centers.Strength = float.NaN;
            settings.Wires.Strength = 400;
            settings.Groups.Centers.Strength = float.NegativeInfinity;
            settings.Groups.Radius = float.NaN;
            settings.Validate();
            Assert.Equal(new[] { 15f, 5f, 150f, 5f, 600f },
                new[] { settings.Edges.Strength, settings.Centers.Strength, settings.Wires.Strength, settings.Groups.Centers.Strength, settings.Groups.Radius });
        }

        [Fact]
        public void ValidateMakesGuidesDrawable()
        {
            var settings = new SnapSettings();
            // Width is capped at 6, and a NaN width returns to 2. Style 3 is out of range and
            // resets to 0. A zero alpha is made opaque, turning 0x00123456 into 0xFF123456, which
            // needs unchecked because it exceeds int.MaxValue.
            settings.Edges.Width = 20; settings.Edges.Style = 3; settings.Edges.Argb = 0x00123456;
            settings.Centers.Width = float.NaN;
            settings.Validate();
            Assert.Equal(new[] { 6f, 2f }, new[] { settings.Edges.Width, settings.Centers.Width });
            Assert.Equal(0, settings.Edges.Style);
            Assert.Equal(unchecked((int)0xFF123456), settings.Edges.Argb);
        }

        [Fact]
        public void ReadingFillsMembersTheDataLeftOut()
        {
            // DataContractJsonSerializer builds the object without running its constructor. Even
            // so, members absent from the JSON, including everything inside the empty Groups
            // object, still come back with their defaults.
            var json = Encoding.UTF8.GetBytes("{\"Radius\":700,\"Wires\":{\"Width\":3},\"Groups\":{}}");
            var settings = (SnapSettings)new DataContractJsonSerializer(typeof(SnapSettings)).ReadObject(new MemoryStream(json));
            Assert.Equal(700f, settings.Radius);
            Assert.Equal(new[] { 5f, 3f }, new[] { settings.Centers.Strength, settings.Wires.Width });
            Assert.True(settings.Wires.Enabled);
            Assert.Equal(new[] { 1, 1 }, new[] { settings.Centers.Style, settings.Groups.Centers.Style });
        }

        [Fact]
        public void GroupDragsNeverSnapToWires()
        {
            // ForDrag keeps the group radius and turns wires off. It shares the very same Centers
            // instance rather than a copy, so a change to one shows in the other.
            var groups = new GroupSnapSettings { Radius = 300 };
            var drag = groups.ForDrag();
            Assert.False(drag.Wires.Enabled);
            Assert.Equal(300f, drag.Radius);
            Assert.Same(groups.Centers, drag.Centers);
        }
    }
}

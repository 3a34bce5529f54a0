using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Xunit;

namespace Jalvolix.Tests
{
    public class PaletteTests
    {
        static IGH_Param Result(GH_Document document) =>
            document.Objects.OfType<IGH_Component>().First(c => c.Name == "Addition").Params.Output[0];

        /// <summary>The palette the canvas opened once the release was handled, the way the message loop runs it.</summary>
        static ShelfPalette Palette()
        {
            Application.DoEvents();
            return Application.OpenForms.OfType<ShelfPalette>().SingleOrDefault();
        }

        /// <summary>A wire from the Addition's output let go on empty canvas, below and right of it.</summary>
        static ShelfPalette Release(GH_Canvas canvas, IGH_Param source, float down)
        {
            var grip = source.Attributes.OutputGrip;
            var to = new PointF(grip.X + 40, grip.Y + down);
            Assert.Null(canvas.Document.FindAttribute(to, true));
            Mouse.Drag(canvas, grip, to);
            return Palette();
        }

        [Fact]
        public void AWireLetGoOnEmptyCanvasOpensThePaletteAndThePickArrivesWired()
        {
            var canvas = Host.Editor.Canvas;
            var document = Host.Fresh();
            var source = Result(document);
            var group = ShelfTests.Powers(document);
            group.Name = "Powers";
            ShelfRuntime.Section("Palette test").Items.Add(group);
            try
            {
                // A plain favourite: typed and taken with Enter.
                var palette = Release(canvas, source, 120);
                var grid = Modal.All<FavoritesGrid>(palette).Single();
                Assert.NotNull(grid.CellFor(ShelfRuntime.Shelf.Sections.First(s => s.Title == "Parameters and lists")));
                var search = Modal.All<SearchBox>(palette).Single();
                search.Text = "Number";
                Modal.Raise(search, "OnKeyDown", new KeyEventArgs(Keys.Return));
                Assert.Null(Palette());
                var number = document.Objects.OfType<Param_Number>().Last();
                Assert.Equal(new[] { source }, number.Sources);

                // A recipe: marked, and double-clicked it comes back with its own text.
                palette = Release(canvas, source, 220);
                grid = Modal.All<FavoritesGrid>(palette).Single();
                var preset = ShelfRuntime.Shelf.Sections.SelectMany(s => s.Items).First(i => i.Name == "Panel · 0-1");
                grid.SelectCell(preset);
                Assert.NotSame(GroupFavorites.IconOf(preset.ComponentId), ((Button)grid.CellFor(preset)).Image);
                Modal.DoubleClick(grid.CellFor(preset));
                var panel = document.Objects.OfType<GH_Panel>().Last();
                Assert.Equal("0-1", panel.UserText);
                Assert.Equal(new[] { source }, panel.Sources);

                // A group, taken with Enter: its one free input takes the wire; the rest stays wired inside it.
                palette = Release(canvas, source, 320);
                grid = Modal.All<FavoritesGrid>(palette).Single();
                grid.CellFor(group).Focus();
                Modal.Send(grid.CellFor(group), 0x100, (int)Keys.Return);
                var copy = document.Objects.OfType<Param_Number>().Last();
                Assert.NotSame(number, copy);
                Assert.Equal(new[] { source }, copy.Sources);
                Assert.Equal(2, document.Objects.OfType<GH_Group>().Count());
                Assert.Contains(copy.Recipients, r => r.Attributes.GetTopLevel.DocObject.Name == "Power of 10");
            }
            finally { ShelfRuntime.Shelf.Sections.RemoveAll(s => s.Title == "Palette test"); }
        }

        [Fact]
        public void OnAGripTheWireConnectsAndAPressReleaseWaitsForTheNextClick()
        {
            var canvas = Host.Editor.Canvas;
            var document = Host.Fresh();
            var number = document.Objects.OfType<Param_Number>().Single();
            var panel = document.Objects.OfType<GH_Panel>().Single();
            Mouse.Drag(canvas, number.Attributes.OutputGrip, panel.Attributes.InputGrip);
            Assert.Null(Palette());
            Assert.Equal(new IGH_Param[] { number }, panel.Sources);

            // Pressed and let go on the grip: the wire stays on the pointer until the next click.
            var grip = Result(document).Attributes.OutputGrip;
            Mouse.Down(canvas, grip);
            Mouse.Up(canvas, grip);
            Assert.True(((ShelfWireInteraction)canvas.ActiveInteraction).Held);
            Mouse.Down(canvas, new PointF(grip.X + 30, grip.Y + 160));
            var palette = Palette();
            Assert.NotNull(palette);
            Modal.Raise(palette, "OnKeyDown", new KeyEventArgs(Keys.Escape));
            Assert.Null(Palette());
            // A press elsewhere on the canvas is a click away.
            Assert.NotNull(Release(canvas, Result(document), 160));
            Mouse.Down(canvas, new PointF(grip.X + 200, grip.Y + 300));
            Mouse.Up(canvas, new PointF(grip.X + 200, grip.Y + 300));
            Assert.Null(Palette());
            Assert.Equal(1, document.UndoServer.UndoCount);

            // Switched off, the host's own wire is left alone.
            ShelfRuntime.Enabled = false;
            try
            {
                Mouse.Down(canvas, grip);
                Assert.IsType<Grasshopper.GUI.Canvas.Interaction.GH_WireInteraction>(canvas.ActiveInteraction);
                Mouse.Up(canvas, new PointF(grip.X + 30, grip.Y + 160));
                Assert.Null(Palette());
            }
            finally { ShelfRuntime.Enabled = true; }
        }
    }
}

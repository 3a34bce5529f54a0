using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Jalvolix
{
    /// <summary>
    /// Paints Grasshopper's menus and toolbars in a chrome palette. It is the stock professional
    /// renderer fed a colour table of the palette, so every menu and strip keeps its usual shape
    /// and only its colours change; text, arrows and check ticks are drawn in the palette's ink
    /// because the stock ones are black, unreadable on a dark window.
    /// </summary>
    internal sealed class DarkRenderer : ToolStripProfessionalRenderer
    {
        /// <summary>The night chrome: the palette of Jalvolix's own dark windows.</summary>
        internal DarkRenderer() : this(ChromePalette.From(Ui.DarkPaper))
        {
        }

        internal DarkRenderer(ChromePalette palette) : base(new Colours(palette))
        {
            Palette = palette;
            RoundedEdges = false;
        }

        internal ChromePalette Palette { get; }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            e.TextColor = e.Item.Enabled ? Palette.Text : Palette.Dim;
            base.OnRenderItemText(e);
        }

        protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
        {
            e.ArrowColor = e.Item == null || e.Item.Enabled ? Palette.Text : Palette.Dim;
            base.OnRenderArrow(e);
        }

        protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e)
        {
            // An item with its own image shows it framed as checked; only the stock black tick
            // is drawn again, in the ink.
            if (e.Item.Image != null)
            {
                base.OnRenderItemCheck(e);
                return;
            }
            Rectangle box = e.ImageRectangle;
            using (var plate = new SolidBrush(Palette.Raised)) e.Graphics.FillRectangle(plate, box);
            using (var rule = new Pen(Palette.Line)) e.Graphics.DrawRectangle(rule, box.X, box.Y, box.Width - 1, box.Height - 1);
            SmoothingMode was = e.Graphics.SmoothingMode;
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (var tick = new Pen(e.Item.Enabled ? Palette.Text : Palette.Dim, 1.6f))
                e.Graphics.DrawLines(tick, new[]
                {
                    new PointF(box.X + box.Width * 0.25f, box.Y + box.Height * 0.52f),
                    new PointF(box.X + box.Width * 0.42f, box.Y + box.Height * 0.7f),
                    new PointF(box.X + box.Width * 0.76f, box.Y + box.Height * 0.3f),
                });
            e.Graphics.SmoothingMode = was;
        }

        /// <summary>
        /// The professional colour table in three tones: the window for grounds, raised for what
        /// the pointer is on or what is checked, the line colour for rules and what is pressed.
        /// </summary>
        private sealed class Colours : ProfessionalColorTable
        {
            private readonly ChromePalette palette;

            internal Colours(ChromePalette palette)
            {
                this.palette = palette;
                UseSystemColors = false;
            }

            private Color Ground => palette.Window;
            private Color Raised => palette.Raised;
            private Color Rule => palette.Line;

            public override Color ToolStripDropDownBackground => Ground;
            public override Color ImageMarginGradientBegin => Ground;
            public override Color ImageMarginGradientMiddle => Ground;
            public override Color ImageMarginGradientEnd => Ground;
            public override Color MenuStripGradientBegin => Ground;
            public override Color MenuStripGradientEnd => Ground;
            public override Color ToolStripGradientBegin => Ground;
            public override Color ToolStripGradientMiddle => Ground;
            public override Color ToolStripGradientEnd => Ground;
            public override Color StatusStripGradientBegin => Ground;
            public override Color StatusStripGradientEnd => Ground;
            public override Color ToolStripContentPanelGradientBegin => Ground;
            public override Color ToolStripContentPanelGradientEnd => Ground;
            public override Color ToolStripPanelGradientBegin => Ground;
            public override Color ToolStripPanelGradientEnd => Ground;
            public override Color OverflowButtonGradientBegin => Ground;
            public override Color OverflowButtonGradientMiddle => Ground;
            public override Color OverflowButtonGradientEnd => Ground;
            public override Color SeparatorLight => Ground;
            public override Color GripLight => Ground;

            public override Color MenuItemSelected => Raised;
            public override Color MenuItemSelectedGradientBegin => Raised;
            public override Color MenuItemSelectedGradientEnd => Raised;
            public override Color ButtonSelectedHighlight => Raised;
            public override Color ButtonSelectedGradientBegin => Raised;
            public override Color ButtonSelectedGradientMiddle => Raised;
            public override Color ButtonSelectedGradientEnd => Raised;
            public override Color ButtonCheckedHighlight => Raised;
            public override Color ButtonCheckedGradientBegin => Raised;
            public override Color ButtonCheckedGradientMiddle => Raised;
            public override Color ButtonCheckedGradientEnd => Raised;
            public override Color CheckBackground => Raised;
            public override Color CheckSelectedBackground => Raised;

            public override Color MenuItemPressedGradientBegin => Rule;
            public override Color MenuItemPressedGradientMiddle => Rule;
            public override Color MenuItemPressedGradientEnd => Rule;
            public override Color ButtonPressedHighlight => Rule;
            public override Color ButtonPressedGradientBegin => Rule;
            public override Color ButtonPressedGradientMiddle => Rule;
            public override Color ButtonPressedGradientEnd => Rule;
            public override Color CheckPressedBackground => Rule;
            public override Color MenuBorder => Rule;
            public override Color MenuItemBorder => Rule;
            public override Color ToolStripBorder => Rule;
            public override Color SeparatorDark => Rule;
            public override Color GripDark => Rule;
            public override Color ButtonSelectedBorder => Rule;
            public override Color ButtonPressedBorder => Rule;
            public override Color ButtonSelectedHighlightBorder => Rule;
            public override Color ButtonPressedHighlightBorder => Rule;
            public override Color ButtonCheckedHighlightBorder => Rule;
        }
    }
}

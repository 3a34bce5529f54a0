using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Jalvolix
{
    /// <summary>
    /// The favorites one wire away: a small borderless window where a wire was let go, searched by
    /// typing, gone again on Escape or a click elsewhere. The pick lands where the wire ended.
    /// </summary>
    internal sealed class ShelfPalette : Form
    {
        private readonly GH_Canvas canvas;
        private readonly IGH_Param source;
        private readonly bool fromInput;
        private readonly PointF position;
        private readonly Point anchor;
        private readonly SearchBox search = new SearchBox { Dock = DockStyle.Top, Hint = "Search favorites", AccessibleName = "Search favorites" };
        private readonly FavoritesGrid grid = new FavoritesGrid { Dock = DockStyle.Fill };
        private readonly Func<ShelfItem, Image> cellImage;

        internal ShelfPalette(GH_Canvas canvas, IGH_Param source, bool fromInput, PointF position, Point anchor)
        {
            this.canvas = canvas;
            this.source = source;
            this.fromInput = fromInput;
            this.position = position;
            this.anchor = anchor;
            cellImage = CellImages(this);
            Ui.Look(this, null);
            Ui.EscapeCloses(this);
            Text = "Favorites";
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            // The paper shows as a one-pixel frame around the search and the grid.
            BackColor = Ui.Line;
            Padding = new Padding(1);
            // Kept whole on the screen, so a wire let go near an edge still shows every column.
            Size size = Ui.AtScale(this, new Size(520, 380));
            Rectangle screen = Screen.FromPoint(anchor).WorkingArea;
            Bounds = new Rectangle(Math.Max(screen.Left, Math.Min(anchor.X, screen.Right - size.Width)),
                Math.Max(screen.Top, Math.Min(anchor.Y, screen.Bottom - size.Height)), size.Width, size.Height);
            search.BackColor = Ui.Surface;
            search.ForeColor = Ui.Ink;
            grid.BackColor = Ui.Surface;
            Controls.Add(grid);
            Controls.Add(search);
            search.TextChanged += delegate { Rebuild(); };
            search.KeyDown += SearchKeys;
            grid.ItemActivated += delegate { Pick(grid.Selection as ShelfItem); };
            Deactivate += delegate { Close(); };
            // A press on the canvas is a click away too, also where the window system does not
            // move the activation off a borderless window.
            canvas.MouseDown += CanvasPressed;
            FormClosed += delegate { canvas.MouseDown -= CanvasPressed; };
            Shown += delegate { search.Focus(); };
            Rebuild();
        }

        private void CanvasPressed(object sender, MouseEventArgs e)
        {
            Close();
        }

        private void Rebuild()
        {
            grid.Rebuild(ShelfRuntime.Shelf, search.Text, grid.Selection, cellImage);
        }

        /// <summary>
        /// The cell images of one window's grid: a group shows its two-icon card, a recipe its
        /// component's icon with the recipe mark the capture dialog promises (an accent dot in the
        /// corner), any other favorite its component's own icon. The cards and marked icons are
        /// drawn for that window and freed with it; the component icons belong to Grasshopper.
        /// The Favorites tab draws the same.
        /// </summary>
        internal static Func<ShelfItem, Image> CellImages(Control owner)
        {
            List<Image> cards = new List<Image>();
            owner.Disposed += delegate { foreach (Image card in cards) card.Dispose(); };
            return item =>
            {
                Image icon = GroupFavorites.IconOf(item.ComponentId);
                if (item.IsRecipe && icon != null)
                {
                    Bitmap marked = new Bitmap(icon);
                    using (Graphics g = Graphics.FromImage(marked))
                    using (Brush accent = new SolidBrush(Ui.Accent))
                        g.FillEllipse(accent, marked.Width - 9, marked.Height - 9, 8, 8);
                    cards.Add(marked);
                    return marked;
                }
                if (!item.IsGroup) return icon;
                Bitmap card = new Bitmap(40, 24);
                using (Graphics g = Graphics.FromImage(card))
                    GroupIcons.Draw(g, new Rectangle(0, 0, 40, 24), icon, GroupFavorites.IconOf(item.SecondIconId));
                cards.Add(card);
                return card;
            };
        }

        /// <summary>Down goes into the grid; Enter takes the first favorite that matches what is typed.</summary>
        private void SearchKeys(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Down)
            {
                grid.CellFor(grid.Selection)?.Focus();
                e.Handled = e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.Return)
            {
                e.Handled = e.SuppressKeyPress = true;
                Pick(ShelfRuntime.Shelf.Sections.SelectMany(s => s.Items.Where(i => FavoritesGrid.Matches(i, s, search.Text))).FirstOrDefault());
            }
        }

        /// <summary>
        /// The palette goes first, so a question or a message about the pick never sits on a
        /// closing window.
        /// </summary>
        private void Pick(ShelfItem item)
        {
            if (item == null) return;
            Close();
            Ui.Safe(() => Place(canvas, item, position, source, fromInput, anchor));
        }

        /// <summary>
        /// A group whose wire could reach several ports asks which one, at the point the wire was let
        /// go, with the group's preferred port checked and selected; anything else goes in at once.
        /// </summary>
        internal static void Place(GH_Canvas canvas, ShelfItem item, PointF position, IGH_Param source, bool fromInput, Point anchor)
        {
            // A wire from an input is fed by the group's output, and the other way round.
            int preferred = fromInput ? item.OutputIndex : item.InputIndex;
            List<string> labels = item.IsGroup && source != null ? GroupFavorites.PortLabels(item, fromInput) : new List<string>();
            if (labels.Count < 2)
            {
                ShelfRuntime.Insert(canvas, item, position, source, fromInput, preferred);
                return;
            }
            ContextMenuStrip menu = new ContextMenuStrip { ShowCheckMargin = true, ShowImageMargin = false };
            menu.Items.Add(new ToolStripLabel(fromInput ? "Wire from which output?" : "Wire to which input?") { ForeColor = Ui.Muted });
            for (int i = 0; i < labels.Count; i++)
            {
                int port = i;
                menu.Items.Add(new ToolStripMenuItem(labels[i], null, delegate
                {
                    Ui.Safe(() => ShelfRuntime.Insert(canvas, item, position, source, fromInput, port));
                }) { Checked = i == preferred });
            }
            // Disposed once the click it closed for has run.
            menu.Closed += delegate { canvas.BeginInvoke(new Action(menu.Dispose)); };
            menu.Show(anchor);
            // An index past the list falls back to the first port, as the insertion does.
            menu.Items[1 + (preferred >= 0 && preferred < labels.Count ? preferred : 0)].Select();
        }
    }
}

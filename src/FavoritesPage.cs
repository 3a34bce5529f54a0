using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace Jalvolix
{
    /// <summary>
    /// The Favorites tab: the shelf the palette shows, to be searched, put in order, edited and
    /// added to. Every change is saved at once, so the next wire let go finds the shelf as it
    /// looks here.
    /// </summary>
    internal sealed class FavoritesPage : Panel
    {
        private readonly SearchBox search = new SearchBox { Dock = DockStyle.Top, Hint = "Search favorites", AccessibleName = "Search favorites" };
        private readonly FavoritesGrid grid = new FavoritesGrid { Dock = DockStyle.Fill };
        private readonly DragList sections = new DragList
        {
            Dock = DockStyle.Left, Width = 170, IntegralHeight = false, SelectionMode = SelectionMode.MultiExtended,
            BackColor = Ui.Surface, ForeColor = Ui.Ink, AccessibleName = "Sections, in order",
        };
        private readonly Func<ShelfItem, Image> cellImage;
        private readonly Action<string> say;
        /// <summary>True while the section list is refilled, so its selection does not move the grid's.</summary>
        private bool filling;

        internal FavoritesPage(Action<string> say)
        {
            this.say = say;
            cellImage = ShelfPalette.CellImages(this);
            BackColor = Ui.Paper;
            Padding = new Padding(10);
            search.BackColor = Ui.Surface;
            search.ForeColor = Ui.Ink;
            grid.BackColor = Ui.Surface;

            search.TextChanged += delegate { Rebuild(); };
            grid.ItemActivated += delegate { Ui.Safe(Insert); };
            grid.ItemsDropped += (moved, target, after) => Ui.Safe(() => Drop(moved, target, after));
            grid.CellKeyDown += delegate(object sender, KeyEventArgs e)
            {
                if (e.KeyCode != Keys.Delete) return;
                Ui.Safe(Delete);
                e.Handled = true;
            };
            // A section picked in the list goes to the top of the grid, its favorites under it.
            sections.SelectedIndexChanged += delegate
            {
                if (filling || !(sections.SelectedItem is ShelfSection section) || grid.CellFor(section) == null) return;
                grid.SelectCell(section);
                grid.AutoScrollPosition = new Point(0, grid.CellFor(section).Top);
            };
            new ListDrag(sections, (moved, at) => Ui.Safe(() => MoveSections(moved, at)));

            var bar = Ui.Bar(Ui.Button("Add selected…", AddSelected, true), Ui.Button("Edit…", Edit),
                Ui.Button("Delete", Delete), Ui.Button("Insert", Insert));
            bar.Dock = DockStyle.Bottom;
            bar.Padding = new Padding(0, 8, 0, 0);
            var middle = new Panel { Dock = DockStyle.Fill, Padding = new Padding(0, 6, 0, 0) };
            middle.Controls.Add(grid);
            middle.Controls.Add(new Panel { Dock = DockStyle.Left, Width = 8 });
            middle.Controls.Add(sections);
            Controls.Add(middle);
            Controls.Add(search);
            Controls.Add(bar);
            // A group saved from a canvas menu while the window was open shows when it is back.
            HandleCreated += delegate { if (FindForm() is Form form) form.Activated += delegate { Rebuild(); }; };
            Rebuild();
        }

        private static ShelfLibrary Shelf => ShelfRuntime.Shelf;

        /// <summary>Fills the grid and the section list from the shelf, keeping what was chosen.</summary>
        internal void Rebuild() => Rebuild(grid.Selection, null);

        private void Rebuild(object selection, IEnumerable<ShelfItem> together)
        {
            grid.Rebuild(Shelf, search.Text, selection, together, cellImage);
            var chosen = sections.SelectedItems.Cast<ShelfSection>().ToList();
            filling = true;
            sections.BeginUpdate();
            sections.Items.Clear();
            sections.Items.AddRange(Shelf.Sections.ToArray());
            foreach (var section in chosen.Where(Shelf.Sections.Contains)) sections.SetSelected(Shelf.Sections.IndexOf(section), true);
            sections.EndUpdate();
            filling = false;
        }

        /// <summary>Saves, then shows the favorites just added or moved, chosen together.</summary>
        private void Saved(List<ShelfItem> items, string said)
        {
            ShelfRuntime.SaveShelf();
            Rebuild(items.Count > 0 ? items.Last() : grid.Selection, items);
            if (items.Count > 0 && grid.CellFor(items.Last()) is Control cell) grid.AutoScrollPosition = new Point(0, cell.Top);
            say(said);
        }

        private static ShelfSection SectionOf(ShelfItem item) => Shelf.Sections.FirstOrDefault(s => s.Items.Contains(item));

        /// <summary>
        /// Dropped on a heading, the favorites go to the top of its section, where the marker
        /// showed; dropped on a favorite, before or after it. They keep their order.
        /// </summary>
        internal void Drop(List<ShelfItem> moved, object target, bool after)
        {
            foreach (var section in Shelf.Sections) section.Items.RemoveAll(moved.Contains);
            var into = target as ShelfSection ?? SectionOf((ShelfItem)target);
            int at = target is ShelfItem item ? into.Items.IndexOf(item) + (after ? 1 : 0) : 0;
            into.Items.InsertRange(at, moved);
            Saved(moved, "Moved " + moved.Count + " to «" + into.Title + "».");
        }

        private void MoveSections(List<int> moved, int at)
        {
            at = ListDrag.Carry(Shelf.Sections, moved, at);
            sections.ClearSelected();
            Saved(new List<ShelfItem>(), "Moved " + moved.Count + (moved.Count == 1 ? " section." : " sections."));
            filling = true;
            for (int i = at; i < at + moved.Count; i++) sections.SetSelected(i, true);
            filling = false;
        }

        /// <summary>
        /// The chosen favorites go; a chosen heading takes its section away, asking first when
        /// favorites would go with it.
        /// </summary>
        private void Delete()
        {
            var chosen = grid.SelectedItems;
            if (chosen.Count > 0)
            {
                foreach (var section in Shelf.Sections) section.Items.RemoveAll(chosen.Contains);
                Saved(new List<ShelfItem>(), "Deleted " + chosen.Count + ".");
                return;
            }
            if (!(grid.Selection is ShelfSection heading)) return;
            if (heading.Items.Count > 0 && Ui.Message(FindForm(), "Delete the section «" + heading.Title + "» and its "
                + heading.Items.Count + " favorites?", Brand.Name, MessageBoxButtons.YesNo) != DialogResult.Yes) return;
            Shelf.Sections.Remove(heading);
            Saved(new List<ShelfItem>(), "Deleted the section «" + heading.Title + "».");
        }

        /// <summary>A favorite group opens its dialog again; the cell is made anew, with the icons chosen.</summary>
        private void Edit()
        {
            if (!(grid.Selection is ShelfItem item)) return;
            if (!item.IsGroup)
            {
                say("Only a favorite group has more to edit; drag a favorite to move it.");
                return;
            }
            var home = SectionOf(item);
            string chosenSection = ShelfRuntime.AskGroup(FindForm(), "Jalvolix · Edit favorite group", item, home.Title);
            if (chosenSection == null) return;
            if (chosenSection != home.Title)
            {
                home.Items.Remove(item);
                ShelfRuntime.Section(chosenSection).Items.Add(item);
            }
            grid.Forget(item);
            Saved(new List<ShelfItem> { item }, "Changed «" + item.Name + "».");
        }

        /// <summary>
        /// The one component selected on the canvas becomes a favorite, filed where the grid's
        /// choice is; with settings of its own it can keep them as a recipe.
        /// </summary>
        private void AddSelected()
        {
            var chosen = Instances.ActiveCanvas?.Document?.SelectedObjects() ?? new List<IGH_DocumentObject>();
            if (chosen.Count != 1 || chosen[0] is GH_Group)
                throw new InvalidOperationException("Select one component on the canvas to keep as a favorite. Several, or a group, are saved as a favorite group from their menu.");
            var obj = chosen[0];
            bool configured = Recipes.HasSettings(obj);
            var here = grid.Selection as ShelfSection ?? SectionOf(grid.Selection as ShelfItem);
            using (var dialog = new CaptureDialog(obj.Name, Shelf.Sections.Select(s => s.Title).ToList(), here?.Title, configured))
            {
                if (dialog.ShowDialog(FindForm()) != DialogResult.OK) return;
                var item = configured && dialog.KeepRecipe
                    ? Recipes.Capture(obj)
                    : new ShelfItem { ComponentId = obj.ComponentGuid, Notes = obj.Category };
                item.Name = dialog.FavoriteName;
                ShelfRuntime.Section(dialog.SectionTitle).Items.Add(item);
                Saved(new List<ShelfItem> { item }, "Saved «" + item.Name + "» to «" + dialog.SectionTitle + "».");
            }
        }

        /// <summary>The chosen favorite at the middle of the view, placed as the palette places it.</summary>
        private void Insert()
        {
            if (!(grid.Selection is ShelfItem item)) return;
            GH_Canvas canvas = Instances.ActiveCanvas;
            if (canvas == null) throw new InvalidOperationException("Open a Grasshopper definition first.");
            RectangleF view = canvas.Viewport.VisibleRegion;
            ShelfPalette.Place(canvas, item, new PointF(view.Left + view.Width / 2, view.Top + view.Height / 2), null, false, Point.Empty);
            say("Inserted «" + item.Name + "».");
        }
    }
}

/*
 * Tests favourites on the shelf, the titled sections of saved components and groups that
 * ShelfRuntime keeps in memory and in a file. Favourites come from a canvas context menu or the
 * page's "Add selected…" button, through GroupDialog or CaptureDialog, whose answers are set up
 * before the click that opens them. Tests make sections titled "Test…", check both the live shelf
 * and the file read back, and drop them in finally so the shared shelf is left as it was.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Xunit;

namespace Jalvolix.Tests
{
    /// <summary>Favourites saved from the canvas and the Favorites tab over the shelf.</summary>
    public class FavoritesTests
    {
        /// <summary>
        /// First throws when nothing matches, so a missing control fails the test at its lookup.
        /// </summary>
        static T Find<T>(Control root, string accessibleName = null) where T : Control =>
            Modal.All<T>(root).First(c => accessibleName == null || c.AccessibleName == accessibleName);

        /// <summary>The Favorites tab as the toolbar's Library button opens it, searched for <paramref name="query"/>.</summary>
        static FavoritesPage Open(string query)
        {
            Host.Toolbar.Items.Cast<ToolStripItem>().Single(i => i.Text == "Library").PerformClick();
            var page = JalvolixWindow.Open(null).Favorites;
            Find<SearchBox>(page).Text = query;
            Application.DoEvents();
            return page;
        }

        /// <summary>The sections a test added go again, from the shelf and its file.</summary>
        static void Clear(string prefix)
        {
            // Removing by title prefix clears every section a test made, such as "Test grid A" and
            // "Test grid B", in one call. Saving and rebuilding bring the file and the page back
            // in step.
            ShelfRuntime.Shelf.Sections.RemoveAll(s => s.Title.StartsWith(prefix));
            ShelfRuntime.SaveShelf();
            JalvolixWindow.Open(null).Favorites.Rebuild();
        }

        /// <summary>
        /// Reads the file rather than the live shelf, so tests see what was saved; null when no
        /// section has that title.
        /// </summary>
        static ShelfSection Saved(string title) => ShelfRuntime.LoadShelf().Sections.SingleOrDefault(s => s.Title == title);

        /// <summary>Whether the value's cell shows, at least in part, in the grid's visible area.</summary>
        static bool InView(FavoritesGrid grid, object value)
        {
            var cell = grid.CellFor(value);
            // The cell's bounds go to screen and back into the grid's client space, whatever
            // control the cell sits in.
            return grid.ClientRectangle.IntersectsWith(grid.RectangleToClient(cell.RectangleToScreen(cell.ClientRectangle)));
        }

        /// <summary>
        /// The entry is found by item name, so its text can differ for a group and a selection;
        /// null when the menu has none.
        /// </summary>
        static ToolStripItem Entry(ContextMenuStrip menu) => menu.Items.Find("JalvolixFavoriteGroup", false).SingleOrDefault();

        [Fact]
        public void AGroupSavedFromItsMenuIsFiledInTheShelfFile()
        {
            var canvas = Host.Editor.Canvas;
            var document = Host.Fresh();
            var group = document.Objects.OfType<GH_Group>().Single();
            try
            {
                // The answer is registered first, since the click below opens the dialog and does
                // not return until it closes.
                Modal.Answer<GroupDialog>(dialog =>
                {
                    Find<TextBox>(dialog, "Group name").Text = "Powers of ten";
                    Find<ComboBox>(dialog, "Section").Text = "Test groups";
                    Find<ComboBox>(dialog, "Right icon").SelectedIndex = 0;
                    Modal.Click(dialog, "Save");
                });
                // A point just inside the group's top-left corner gets the group's own menu.
                var menu = Mouse.Menu(canvas, new PointF(group.Attributes.Bounds.Left + 10, group.Attributes.Bounds.Top + 4));
                Assert.Equal("Save group as a favorite…", Entry(menu).Text);
                Entry(menu).PerformClick();
                menu.Close();

                var item = Saved("Test groups").Items.Single();
                Assert.Equal("Powers of ten", item.Name);
                Assert.Equal(Guid.Empty, item.SecondIconId);
                // Group objects are filtered out, so only the two saved components are compared,
                // in name order.
                Assert.Equal(new[] { "Number", "Power of 10" }, GroupFavorites.Read(item.GroupXml).Objects
                    .Where(o => !(o is GH_Group)).Select(o => o.Name).OrderBy(n => n));

                // A lone component has no entry; two chosen together are saved as a selection.
                var addition = document.Objects.OfType<IGH_Component>().Single(c => c.Name == "Addition");
                var at = new PointF(addition.Attributes.Bounds.Left + 30, addition.Attributes.Bounds.Top + 10);
                Assert.Null(Entry(Mouse.Menu(canvas, at)));
                document.Objects.OfType<GH_Panel>().Single().Attributes.Selected = true;
                addition.Attributes.Selected = true;
                menu = Mouse.Menu(canvas, at);
                Assert.Equal("Save selection as a favorite group…", Entry(menu).Text);
                menu.Close();
            }
            finally { Clear("Test groups"); }
        }

        [Fact]
        public void ASelectedComponentIsKeptWithItsSettingsOnlyWhenItHasAny()
        {
            var document = Host.Fresh();
            var page = Open("");
            var number = document.Objects.OfType<Param_Number>().Single();
            var addition = document.Objects.OfType<IGH_Component>().Single(c => c.Name == "Addition");
            bool offered = false;
            // Selects only obj, saves it through the capture dialog, and records in offered
            // whether the dialog showed a check box.
            void Keep(IGH_DocumentObject obj)
            {
                document.DeselectAll();
                obj.Attributes.Selected = true;
                Modal.Answer<CaptureDialog>(dialog =>
                {
                    offered = Modal.All<CheckBox>(dialog).Any();
                    Find<ComboBox>(dialog, "Section").Text = "Test singles";
                    Modal.Click(dialog, "Save");
                });
                Modal.Click(page, "Add selected…");
            }
            try
            {
                Keep(number);
                // The number has stored values, so keeping a recipe is offered; the addition has
                // none to keep.
                Assert.True(offered);
                Keep(addition);
                Assert.False(offered);
                var items = Saved("Test singles").Items;
                Assert.Equal(new[] { "Number", "Addition" }, items.Select(i => i.Name));
                // The recipe carries the number's stored value, 2.
                Assert.Equal(2.0, GroupFavorites.Read(items[0].RecipeXml).Objects.OfType<Param_Number>().Single().PersistentData.Items
                    .Cast<Grasshopper.Kernel.Types.GH_Number>().Single().Value);
                Assert.False(items[1].IsRecipe);
                Assert.Equal(ShelfTests.Addition, items[1].ComponentId);
                // Items are taken again from the live section, because the grid's cells belong to
                // those objects, not to the copies read from the file.
                items = ShelfRuntime.Section("Test singles").Items;
                var grid = Find<FavoritesGrid>(page);
                Assert.True(InView(grid, items[1]));
                // Only the recipe's cell carries the mark over its component's icon.
                Assert.NotSame(GroupFavorites.IconOf(number.ComponentGuid), ((Button)grid.CellFor(items[0])).Image);
                Assert.Same(GroupFavorites.IconOf(ShelfTests.Addition), ((Button)grid.CellFor(items[1])).Image);
            }
            finally { Clear("Test singles"); }
        }

        [Fact]
        public void AFavoriteGroupIsEditedInItsDialogAndInsertedAtTheMiddleOfTheView()
        {
            var document = Host.Fresh();
            // Added to the live section only, the favourite shows when the page opens, without a
            // save.
            var item = ShelfTests.Powers(document);
            ShelfRuntime.Section("Test tab").Items.Add(item);
            try
            {
                var page = Open("");
                var grid = Find<FavoritesGrid>(page);
                grid.SelectCell(item);
                var before = grid.CellFor(item);
                Modal.Answer<GroupDialog>(dialog =>
                {
                    Find<TextBox>(dialog, "Group name").Text = "Renamed";
                    Modal.Click(dialog, "Save");
                });
                Modal.Click(page, "Edit…");
                // Editing rebuilds the grid: the favourite gets a new cell with the new name,
                // still in view.
                Assert.NotSame(before, grid.CellFor(item));
                Assert.Equal("Renamed", grid.CellFor(item).Text);
                Assert.True(InView(grid, item));
                Assert.Equal("Renamed", Saved("Test tab").Items.Single().Name);

                int count = document.ObjectCount;
                // A double-click inserts the group's three objects near the view's centre, and a
                // single undo takes them all out again.
                Modal.DoubleClick(grid.CellFor(item));
                Assert.Equal(count + 3, document.ObjectCount);
                var view = Host.Editor.Canvas.Viewport.VisibleRegion;
                var centre = new PointF(view.Left + view.Width / 2, view.Top + view.Height / 2);
                Assert.True(ShelfRuntime.Distance(centre, document.BoundingBox(true).Location) < 2);
                document.UndoServer.Undo();
                Assert.Equal(count, document.ObjectCount);
            }
            finally { Clear("Test tab"); }
        }

        /// <summary>Two sections of plain favourites, alone in the grid under the search.</summary>
        static FavoritesGrid Shelved(out ShelfItem[] items)
        {
            // a1 and a2 go in section A and b1 in B, each a plain Addition favourite known only by
            // name.
            items = new[] { "a1", "a2", "b1" }.Select(n => new ShelfItem { Name = n, ComponentId = ShelfTests.Addition }).ToArray();
            ShelfRuntime.Section("Test grid A").Items.AddRange(items.Take(2));
            ShelfRuntime.Section("Test grid B").Items.Add(items[2]);
            return Find<FavoritesGrid>(Open("Test grid"));
        }

        /// <summary>A left press on the control carried to another of its points and let go there, as the mouse does it under Mono.</summary>
        static void Press(Control control, Point from, Point to)
        {
            // Each step calls the control's own handler by name, so no real mouse input is needed.
            Modal.Raise(control, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0));
            Modal.Raise(control, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, to.X, to.Y, 0));
            // Mono takes the capture away before the button's release.
            Modal.Raise(control, "OnMouseCaptureChanged", EventArgs.Empty);
            Modal.Raise(control, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, to.X, to.Y, 0));
        }

        /// <summary>A press on one cell carried to the left or right half of another.</summary>
        static void Carry(FavoritesGrid grid, object from, object to, bool after)
        {
            Control cell = grid.CellFor(from), target = grid.CellFor(to);
            // The press starts at 4,4 in the source cell and ends at the target's vertical middle,
            // a quarter or three quarters across, given in the source cell's coordinates. For
            // example, a target 100 wide lying 200 right of the source ends at x = 200 + 75 = 275
            // when after is true.
            Press(cell, new Point(4, 4), new Point(target.Left - cell.Left + target.Width * (after ? 3 : 1) / 4, target.Top - cell.Top + target.Height / 2));
        }

        [Fact]
        public void AFavoriteDroppedBesideAnotherOrOnAHeadingMovesThereAndIsSaved()
        {
            try
            {
                var grid = Shelved(out var items);
                // a1 dropped on b1's right half goes after b1 in section B, and the file shows the
                // move.
                Carry(grid, items[0], items[2], true);
                Assert.Equal(new[] { "b1", "a1" }, Saved("Test grid B").Items.Select(i => i.Name));
                // a2 dropped on the left half of B's heading goes first in B, leaving A empty, and
                // a2 ends up chosen.
                Carry(grid, items[1], ShelfRuntime.Shelf.Sections.Single(s => s.Title == "Test grid B"), false);
                Assert.Equal(new[] { "a2", "b1", "a1" }, Saved("Test grid B").Items.Select(i => i.Name));
                Assert.Empty(Saved("Test grid A").Items);
                Assert.Equal(new[] { items[1] }, grid.SelectedItems);
            }
            finally { Clear("Test grid"); }
        }

        [Fact]
        public void FavoritesMovedTogetherStayChosenTogetherWhereTheSearchShowsThem()
        {
            try
            {
                var grid = Shelved(out var items);
                // The focus stays on the first of the two, and moves to the last after the drop.
                grid.CellFor(items[0]).Focus();
                // Toggle adds a2 to the focused a1, and carrying a1 takes both after b1 in their
                // old order.
                grid.Toggle(items[1]);
                Carry(grid, items[0], items[2], true);
                Assert.Equal(new[] { "b1", "a1", "a2" }, Saved("Test grid B").Items.Select(i => i.Name));
                Assert.Equal(new[] { items[0], items[1] }, grid.SelectedItems);

                // Rebuilt under the search "a2", the grid keeps chosen only the favourite it still
                // shows.
                grid.Rebuild(ShelfRuntime.Shelf, "a2", items[1], items, null);
                Assert.Equal(new[] { items[1] }, grid.SelectedItems);
            }
            finally { Clear("Test grid"); }
        }

        [Fact]
        public void ARangeSkipsHeadingsAndDeleteRemovesTheChosenFavoritesOrAnEmptySection()
        {
            try
            {
                var grid = Shelved(out var items);
                grid.SelectCell(items[1]);
                // The range from a2 to b1 crosses B's heading, yet only the two favourites are
                // chosen.
                grid.Extend(items[2]);
                Assert.Equal(new[] { items[1], items[2] }, grid.SelectedItems);
                // Delete on one chosen cell removes both chosen favourites, whichever sections
                // held them.
                Modal.Raise(grid.CellFor(items[2]), "OnKeyDown", new KeyEventArgs(Keys.Delete));
                Assert.Equal(new[] { "a1" }, Saved("Test grid A").Items.Select(i => i.Name));
                Assert.Empty(Saved("Test grid B").Items);

                // A heading cannot join a choice of favourites: it is chosen alone.
                grid.SelectCell(items[0]);
                grid.Toggle(ShelfRuntime.Shelf.Sections.Single(s => s.Title == "Test grid B"));
                Assert.Empty(grid.SelectedItems);
                // With B's empty heading chosen, the page's Delete removes the section itself from
                // the file.
                Modal.Click(JalvolixWindow.Open(null).Favorites, "Delete");
                Assert.Null(Saved("Test grid B"));
            }
            finally { Clear("Test grid"); }
        }

        [Fact]
        public void ASectionCarriedInTheListLandsAtTheSeamUnderThePointer()
        {
            // This test reorders the shelf's existing sections, so their order is kept for finally
            // to restore.
            var order = ShelfRuntime.Shelf.Sections.ToList();
            try
            {
                var list = Find<DragList>(Open(""));
                // Presses 2 units below the row's top and carries the press to a point in list
                // coordinates.
                void Carry(int row, Point to) => Press(list, new Point(10, list.GetItemRectangle(row).Top + 2), to);
                // The lower half of row 2 is the seam under it; above the list, the seam over the top row.
                Carry(0, new Point(10, list.GetItemRectangle(2).Bottom - 2));
                // Row 0 dropped on the seam under row 2 goes after that section, so the first four
                // become 1, 2, 0, 3.
                Assert.Equal(new[] { order[1], order[2], order[0], order[3] }, ShelfRuntime.Shelf.Sections.Take(4));
                // Row 3 carried above the list goes to the top, and reading the file back shows
                // the move was saved.
                Carry(3, new Point(10, -5));
                Assert.Equal(new[] { order[3].Title, order[1].Title, order[2].Title, order[0].Title },
                    ShelfRuntime.LoadShelf().Sections.Take(4).Select(s => s.Title));
            }
            finally
            {
                ShelfRuntime.Shelf.Sections.Clear();
                ShelfRuntime.Shelf.Sections.AddRange(order);
                // The order is restored in memory only; Clear then saves the shelf, which writes
                // the old order back to the file.
                Clear("Test grid");
            }
        }

        [Fact]
        public void TheGroupDialogSavesOnlyANamedGroupInASectionWithItsPortsInRange()
        {
            var parts = new List<GroupPart>
            {
                new GroupPart { ComponentId = Guid.NewGuid(), Name = "One", IsComponent = true },
                new GroupPart { ComponentId = Guid.NewGuid(), Name = "Two" },
            };
            // Given the same id for both icons, the dialog keeps it only as First. Ports passed as
            // 5 and 2 come back as 2, the last of three input names, and 0, as there are no output
            // names.
            using (var dialog = new GroupDialog("Test", " ", "", parts, parts[1].ComponentId, parts[1].ComponentId,
                new[] { "a", "b", "c" }, new string[0], 5, 2, new[] { "Mine" }, " "))
            {
                dialog.Show();
                Assert.Equal(parts[1].ComponentId, dialog.First);
                Assert.Equal(Guid.Empty, dialog.Second);
                Assert.Equal(2, dialog.InputIndex);
                Assert.Equal(0, dialog.OutputIndex);
                // Each Save without a name, then without a section, leaves DialogResult at None
                // and the dialog open.
                Modal.Click(dialog, "Save");
                Assert.Equal(DialogResult.None, dialog.DialogResult);
                Find<TextBox>(dialog, "Group name").Text = "Pair";
                Modal.Click(dialog, "Save");
                Assert.Equal(DialogResult.None, dialog.DialogResult);
                Find<ComboBox>(dialog, "Section").Text = "Mine";
                Modal.Click(dialog, "Save");
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }
        }

        [Fact]
        public void TheCaptureDialogNeedsANameAndASectionAndKeepsTheRecipeUnlessUnticked()
        {
            // With a blank name passed in, the section still starts at "Mine", the only one
            // offered.
            using (var dialog = new CaptureDialog("", new[] { "Mine" }, null, true))
            {
                dialog.Show();
                Assert.Equal("Mine", dialog.SectionTitle);
                Modal.Click(dialog, "Save");
                Assert.Equal(DialogResult.None, dialog.DialogResult);
                Find<TextBox>(dialog, "Favorite name").Text = "Kept";
                Find<ComboBox>(dialog, "Section").Text = "";
                Modal.Click(dialog, "Save");
                Assert.Equal(DialogResult.None, dialog.DialogResult);
                Find<ComboBox>(dialog, "Section").Text = "Other";
                // The recipe box starts ticked, and KeepRecipe follows it.
                Assert.True(dialog.KeepRecipe);
                Find<CheckBox>(dialog).Checked = false;
                Assert.False(dialog.KeepRecipe);
                Modal.Click(dialog, "Save");
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }
        }
    }
}

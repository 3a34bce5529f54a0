using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Rhino;

namespace Jalvolix
{
    internal static partial class ShelfRuntime
    {
        /// <summary>"Open on wire release": while on, a wire let go on empty canvas opens the palette.</summary>
        internal static bool Enabled;

        /// <summary>The favorites, shared by the palette and the Favorites tab.</summary>
        internal static ShelfLibrary Shelf { get; private set; }

        private static string ShelfPath => Path.Combine(Storage.DirectoryPath, "shelf.jalvolix.json");

        /// <summary>
        /// Loads the shelf, brings it up to the catalogue and cleans its archives; the editor's
        /// canvas is hooked later (WireStarted), so a wire dragged from a grip can end in the palette.
        /// </summary>
        private static void StartShelf()
        {
            Enabled = Settings.WireRelease;
            Shelf = LoadShelf();
            // Both run: a shelf can need the catalogue's additions and a cleaning at once.
            bool changed = BuiltInCatalog.Apply(Shelf);
            changed |= GroupFavorites.Anonymise(Shelf);
            if (changed)
            {
                try { SaveShelf(); }
                catch (Exception error) { RhinoApp.WriteLine("Jalvolix could not save its shelf: " + error.Message); }
            }
        }

        internal static ShelfLibrary LoadShelf()
        {
            try
            {
                if (!File.Exists(ShelfPath)) return new ShelfLibrary();
                return Storage.Read<ShelfLibrary>(ShelfPath) ?? throw new InvalidDataException("The shelf file is empty.");
            }
            catch (Exception error)
            {
                Storage.SetAside(ShelfPath, "Jalvolix could not read its shelf and started from the catalogue: " + error.Message);
                return new ShelfLibrary();
            }
        }

        internal static void SaveShelf()
        {
            Storage.Write(ShelfPath, Shelf);
        }

        /// <summary>The section of this exact title, added at the end when the shelf has none.</summary>
        internal static ShelfSection Section(string title)
        {
            ShelfSection section = Shelf.Sections.FirstOrDefault(s => s.Title == title);
            if (section == null) Shelf.Sections.Add(section = new ShelfSection { Title = title });
            return section;
        }

        /// <summary>
        /// The canvas has just started its own wire for a press on a grip; Jalvolix's wire takes its
        /// place before the mouse moves, and connects the same way unless it is let go on empty canvas.
        /// The host's wire does not say where it started, so the pressed grip is found again: an
        /// input when the press is nearer the parameter's input grip than its output grip.
        /// </summary>
        private static void WireStarted(object sender, MouseEventArgs e)
        {
            var canvas = (GH_Canvas)sender;
            // Exact type, so only the host's own wire is replaced, never one already Jalvolix's.
            if (!Enabled || !(canvas.ActiveInteraction is GH_WireInteraction wire) || wire.GetType() != typeof(GH_WireInteraction)) return;
            var press = new GH_CanvasMouseEvent(canvas.Viewport, e);
            var grip = canvas.Document.FindAttributeByGrip(press.CanvasLocation, false, true, true, ShelfWireInteraction.GripReach);
            if (!(grip?.DocObject is IGH_Param source)) return;
            bool fromInput = Distance(press.CanvasLocation, grip.InputGrip) < Distance(press.CanvasLocation, grip.OutputGrip);
            canvas.ActiveInteraction = new ShelfWireInteraction(canvas, press, source, fromInput, grip.GetTopLevel.Bounds);
        }

        /// <summary>The palette at the cursor, for a wire let go from <paramref name="source"/>.</summary>
        internal static void ShowPalette(GH_Canvas canvas, IGH_Param source, bool fromInput, PointF canvasPosition, Point screenAnchor)
        {
            new ShelfPalette(canvas, source, fromInput, canvasPosition, screenAnchor).Show(canvas.FindForm());
        }

        /// <summary>
        /// Puts a favorite on the canvas's document at <paramref name="position"/>, wired to
        /// <paramref name="source"/> when there is one; a group attaches by the port at
        /// <paramref name="port"/> of those that qualify.
        /// </summary>
        internal static IList<IGH_DocumentObject> Insert(GH_Canvas canvas, ShelfItem item, PointF position, IGH_Param source, bool fromInput, int port)
        {
            IList<IGH_DocumentObject> inserted = item.IsGroup
                ? GroupFavorites.Insert(canvas.Document, item, position, source, fromInput, port, false)
                : Recipes.Insert(canvas.Document, item, position, source, fromInput);
            canvas.Invalidate();
            return inserted;
        }

        /// <summary>
        /// The group and selection menus' entry: the objects become a favorite group, named and
        /// filed in the dialog, and the shelf is saved.
        /// </summary>
        internal static void SaveGroup(List<IGH_DocumentObject> chosen)
        {
            Ui.Safe(() =>
            {
                ShelfItem item = GroupFavorites.Capture(chosen.Select(o => o.OnPingDocument()).FirstOrDefault(d => d != null), chosen);
                // New groups join the last section of groups, so they gather in one place.
                string section = Shelf.Sections.LastOrDefault(s => s.HoldsGroups)?.Title ?? "Favorites";
                string chosenSection = AskGroup(Instances.DocumentEditor, "Jalvolix · Save favorite group", item, section);
                if (chosenSection == null) return;
                Section(chosenSection).Items.Add(item);
                SaveShelf();
            });
        }

        /// <summary>
        /// The group dialog over a favorite group, for saving it and for editing it later: on OK its
        /// answers are stored in the item and the chosen section's title comes back, else null.
        /// </summary>
        internal static string AskGroup(IWin32Window owner, string title, ShelfItem item, string section)
        {
            using (var dialog = new GroupDialog(title, item.Name, item.Notes,
                GroupFavorites.Parts(GroupFavorites.Read(item.GroupXml)), item.ComponentId, item.SecondIconId,
                GroupFavorites.PortLabels(item, false), GroupFavorites.PortLabels(item, true), item.InputIndex, item.OutputIndex,
                Shelf.Sections.Select(s => s.Title).ToList(), section))
            {
                if (dialog.ShowDialog(owner) != DialogResult.OK) return null;
                item.Name = dialog.GroupName;
                item.Notes = dialog.GroupNotes;
                item.ComponentId = dialog.First;
                item.SecondIconId = dialog.Second;
                item.InputIndex = dialog.InputIndex;
                item.OutputIndex = dialog.OutputIndex;
                return dialog.SectionTitle;
            }
        }
    }
}

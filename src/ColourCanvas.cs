/*
 * Moves colours between the plugin's library and objects on a Grasshopper canvas. The Apply
 * methods filter the targets, snapshot each one into a single undo record before changing
 * anything, then call Finish to re-solve if needed and repaint the active canvas. The Capture
 * methods read colours from groups, panels, swatches, gradient controls and the data held by
 * parameters and components, and turn them into library entries. The Insert methods build a new
 * object and hand it to Place, which centres it in view, selects it and records an add-object
 * undo. ToGrasshopper and FromGrasshopper convert between library stops and Grasshopper gradient
 * grips.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Gradient;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace Jalvolix
{
    internal static class ColourCanvas
    {
        /// <summary>
        /// Caps how many colours read from data are kept; Thin reduces longer lists to this count.
        /// </summary>
        internal const int MostColours = 64;

        internal static bool IsColourable(IGH_DocumentObject obj) =>
            obj is GH_Group || obj is GH_Panel || obj is GH_ColourSwatch;

        internal static bool TakesGradient(IGH_DocumentObject obj) =>
            obj is GH_GradientControl || obj is Param_Colour;

        /// <summary>
        /// An opaque colour keeps the target's current alpha, while a colour with any transparency
        /// replaces it outright. Applying opaque red to a group at alpha 80 gives red at alpha 80.
        /// </summary>
        internal static Color Dress(Color colour, Color current) =>
            colour.A == 255 ? Color.FromArgb(current.A, colour) : colour;

        internal static int ApplyColour(GH_Document doc, IEnumerable<IGH_DocumentObject> targets, Color colour)
        {
            // Distinct ensures an object listed twice is snapshotted and changed only once.
            var objects = targets.Where(IsColourable).Distinct().ToList();
            // Nothing is recorded or redrawn when there is no document or no object qualifies, and
            // 0 is returned.
            if (doc == null || objects.Count == 0) return 0;
            var undo = new GH_UndoRecord("Jalvolix · colour");
            // Every snapshot is taken before the first change, so undoing restores all the prior
            // colours together.
            foreach (var obj in objects) undo.AddAction(new GH_GenericObjectAction(obj));
            bool changed = false;
            foreach (var obj in objects)
            {
                // Only a swatch feeds the solution, so only it sets changed; groups and panels
                // just need the repaint that Finish does either way.
                if (obj is GH_Group) ((GH_Group)obj).Colour = Dress(colour, ((GH_Group)obj).Colour);
                else if (obj is GH_Panel) ((GH_Panel)obj).Properties.Colour = Dress(colour, ((GH_Panel)obj).Properties.Colour);
                else if (obj is GH_ColourSwatch) { ((GH_ColourSwatch)obj).SwatchColour = colour; ((GH_ColourSwatch)obj).ExpireSolution(false); changed = true; }
            }
            doc.UndoUtil.RecordEvent(undo);
            Finish(doc, changed);
            return objects.Count;
        }

        internal static int ApplyGradient(GH_Document doc, IEnumerable<IGH_DocumentObject> targets, GradientEntry gradient, int samples)
        {
            var objects = targets.Where(TakesGradient).Distinct().ToList();
            if (doc == null || objects.Count == 0) return 0;
            var undo = new GH_UndoRecord("Jalvolix · gradient");
            foreach (var obj in objects) undo.AddAction(new GH_GenericObjectAction(obj));
            foreach (var obj in objects)
            {
                var control = obj as GH_GradientControl;
                if (control != null)
                {
                    control.Gradient = ToGrasshopper(gradient);
                    control.ExpireSolution(false);
                    continue;
                }
                var param = obj as Param_Colour;
                if (param == null) continue;
                // Samples of zero or less put the gradient's own stop colours into the parameter;
                // see Colours.
                param.PersistentData.Clear();
                param.SetPersistentData(Colours(gradient, samples).Select(c => new GH_Colour(c)).ToList());
                param.ExpireSolution(false);
            }
            doc.UndoUtil.RecordEvent(undo);
            // A solve is always requested here, because both gradient controls and colour
            // parameters feed downstream components.
            Finish(doc, true);
            return objects.Count;
        }

        internal static List<Color> Colours(GradientEntry gradient, int samples)
        {
            // Non-positive lists the anchors themselves.
            if (samples <= 0) return gradient.Stops.Select(s => s.Colour).ToList();
            // Positive counts are handed to GradientMath.Resample.
            return GradientMath.Resample(gradient, samples);
        }

        internal static GH_Gradient ToGrasshopper(GradientEntry gradient)
        {
            // A fresh GH_Gradient may already hold grips; they are removed so that only the
            // entry's stops remain.
            var converted = new GH_Gradient();
            while (converted.GripCount > 0) converted.RemoveGrip(0);
            var stops = gradient.Stops;
            for (int i = 0; i < stops.Count; i++)
            {
                // Stops closer than 1e-9 to stop i form one run and become a single split grip,
                // with i's colour on the left and the run's last colour on the right. Stops at 0,
                // 0.5, 0.5 and 1 give grips at 0, 0.5 (split) and 1. With three coincident stops,
                // the middle colour is dropped.
                int j = i;
                while (j + 1 < stops.Count && Math.Abs(stops[j + 1].Position - stops[i].Position) < 1e-9) j++;
                if (j == i) converted.AddGrip(stops[i].Position, stops[i].Colour);
                else converted.AddGrip(stops[i].Position, stops[i].Colour, stops[j].Colour);
                // Jumping i to the end of the run skips the stops already merged into this grip.
                i = j;
            }
            converted.Linear = gradient.Linear;
            return converted;
        }

        internal static GradientEntry FromGrasshopper(GH_Gradient source, string name)
        {
            var gradient = new GradientEntry { Name = name, Source = "Captured", Linear = source.Linear };
            var grips = new List<GH_Grip>();
            // Grips are collected and then sorted by parameter, so the stops come out in ascending
            // position order.
            for (int i = 0; i < source.GripCount; i++) grips.Add(source.get_Grip(i));
            foreach (var grip in grips.OrderBy(g => g.Parameter))
            {
                // Parameters outside 0 to 1 are clamped to the nearer end.
                double position = Math.Max(0, Math.Min(1, grip.Parameter));
                gradient.Stops.Add(new GradientStop { Position = position, Argb = grip.ColourLeft.ToArgb() });
                // A split grip becomes two stops at the same position, which ToGrasshopper merges
                // back into one grip.
                if (grip.ColourRight.ToArgb() != grip.ColourLeft.ToArgb())
                    gradient.Stops.Add(new GradientStop { Position = position, Argb = grip.ColourRight.ToArgb() });
            }
            return gradient;
        }

        internal static List<Color> DataColours(IGH_DocumentObject obj, out string label)
        {
            // int.MaxValue leaves the read unbounded, though Thin still caps the result.
            return DataColours(obj, out label, int.MaxValue);
        }

        internal static List<Color> DataColours(IGH_DocumentObject obj, out string label, int limit)
        {
            // The label starts as the object's nickname; for a component it becomes "component ·
            // output" of the output that supplied the colours.
            label = obj.NickName;
            var param = obj as IGH_Param;
            if (param != null) return Thin(Read(param, limit));
            var component = obj as IGH_Component;
            if (component == null) return new List<Color>();
            // The first output that yields any colours is used, and later outputs are not read.
            foreach (IGH_Param output in component.Params.Output)
            {
                var colours = Thin(Read(output, limit));
                if (colours.Count == 0) continue;
                label = component.NickName + " · " + output.NickName;
                return colours;
            }
            return new List<Color>();
        }

        /// <summary>Holds two or more — the two anchors a gradient needs.</summary>
        internal static bool HoldsColours(IGH_DocumentObject obj)
        {
            string label;
            // A limit of 2 stops reading after two colours, so the check does not walk large data
            // trees.
            return DataColours(obj, out label, 2).Count >= 2;
        }

        private static List<Color> Thin(List<Color> colours)
        {
            // Lists of MostColours or fewer are returned as the same list, unchanged.
            if (colours.Count <= MostColours) return colours;
            var thinned = new List<Color>();
            // Picks MostColours evenly spaced items, always including the first and last. With 127
            // colours, item i is taken from index 2i.
            for (int i = 0; i < MostColours; i++) thinned.Add(colours[(int)Math.Round(i * (colours.Count - 1) / (MostColours - 1.0))]);
            return thinned;
        }

        private static List<Color> Read(IGH_Param param, int limit)
        {
            var colours = new List<Color>();
            // Null volatile data yields an empty list.
            if (param.VolatileData == null) return colours;
            // Every item in every branch is visited, and null items are skipped.
            foreach (IGH_Goo goo in param.VolatileData.AllData(true))
            {
                // The limit counts colours collected so far, so at most limit colours are
                // returned.
                if (colours.Count >= limit) break;
                var colour = goo as GH_Colour;
                if (colour != null) { colours.Add(colour.Value); continue; }
                // Goo other than GH_Colour counts if its script value is a Color. Any other item
                // empties the whole result, so mixed data gives no colours rather than a partial
                // list.
                object script = goo.ScriptVariable();
                if (script is Color) colours.Add((Color)script);
                else return new List<Color>();
            }
            return colours;
        }

        internal static List<ColourEntry> CaptureColours(IEnumerable<IGH_DocumentObject> objects)
        {
            var entries = new List<ColourEntry>();
            foreach (var obj in objects)
            {
                if (obj is GH_Group) entries.Add(Entry(obj.NickName, "Group", ((GH_Group)obj).Colour));
                else if (obj is GH_Panel) entries.Add(Entry(obj.NickName, "Panel", ((GH_Panel)obj).Properties.Colour));
                else if (obj is GH_ColourSwatch) entries.Add(Entry(obj.NickName, "Swatch", ((GH_ColourSwatch)obj).SwatchColour));
                else
                {
                    string label;
                    // Up to 4096 colours are read, then thinned to MostColours; each one becomes
                    // an entry named "label 1", "label 2" and so on.
                    var colours = DataColours(obj, out label, 4096);
                    for (int i = 0; i < colours.Count; i++)
                        entries.Add(Entry(label + " " + (i + 1), "Colour", colours[i]));
                }
            }
            return entries;
        }

        private static ColourEntry Entry(string name, string fallback, Color colour)
        {
            name = (name ?? "").Trim();
            // A blank name, or one equal to the generic type word, is replaced by that word plus
            // the hex code. A group still named "Group" is therefore named after its colour.
            if (name.Length == 0 || name == fallback) name = fallback + " " + ColourText.Hex(colour);
            return new ColourEntry { Name = name, Argb = colour.ToArgb() };
        }

        internal static List<GradientEntry> CaptureGradients(IEnumerable<IGH_DocumentObject> objects)
        {
            var gradients = new List<GradientEntry>();
            var all = objects.ToList();
            foreach (var gradient in all.OfType<GH_GradientControl>())
                gradients.Add(FromGrasshopper(gradient.Gradient, Named(gradient.NickName, "Gradient", "Captured gradient")));
            // Swatches without attributes are skipped. The rest are ordered left to right by
            // pivot, with ties broken top to bottom, and two or more of them form a single
            // gradient.
            var swatches = all.OfType<GH_ColourSwatch>()
                .Where(s => s.Attributes != null)
                .OrderBy(s => s.Attributes.Pivot.X).ThenBy(s => s.Attributes.Pivot.Y)
                .ToList();
            if (swatches.Count >= 2)
                gradients.Add(GradientMath.FromColours("Swatches", swatches.Select(s => s.SwatchColour).ToList(), "Captured"));
            // Each remaining object, such as a parameter or component, gives its own gradient when
            // its data holds at least two colours.
            foreach (var obj in all.Where(o => !(o is GH_GradientControl) && !(o is GH_ColourSwatch) && !(o is GH_Group) && !(o is GH_Panel)))
            {
                string label;
                var colours = DataColours(obj, out label, 4096);
                // Passing an empty generic name means only a blank label falls back to "Captured
                // colours".
                if (colours.Count >= 2) gradients.Add(GradientMath.FromColours(Named(label, "", "Captured colours"), colours, "Captured"));
            }
            return gradients;
        }

        private static string Named(string name, string generic, string fallback)
        {
            name = (name ?? "").Trim();
            return name.Length == 0 || name == generic ? fallback : name;
        }

        internal static IGH_DocumentObject InsertSwatch(GH_Canvas canvas, Color colour, string name)
        {
            var swatch = new GH_ColourSwatch();
            swatch.CreateAttributes();
            swatch.SwatchColour = colour;
            if (!string.IsNullOrEmpty(name)) swatch.NickName = name;
            return Place(canvas, swatch, "Jalvolix · insert swatch");
        }

        internal static IGH_DocumentObject InsertGradient(GH_Canvas canvas, GradientEntry gradient)
        {
            var control = new GH_GradientControl();
            control.CreateAttributes();
            control.Gradient = ToGrasshopper(gradient);
            return Place(canvas, control, "Jalvolix · insert gradient");
        }

        internal static IGH_DocumentObject InsertColourList(GH_Canvas canvas, GradientEntry gradient, int samples)
        {
            var param = new Param_Colour();
            param.CreateAttributes();
            param.NickName = gradient.Name;
            param.SetPersistentData(Colours(gradient, samples).Select(c => new GH_Colour(c)).ToList());
            return Place(canvas, param, "Jalvolix · insert colours");
        }

        private static IGH_DocumentObject Place(GH_Canvas canvas, IGH_DocumentObject obj, string undo)
        {
            // Placing requires an open definition, so the insert methods throw rather than return
            // null.
            if (canvas == null || canvas.Document == null)
                throw new InvalidOperationException("Open a Grasshopper definition first.");
            var document = canvas.Document;
            var region = canvas.Viewport.VisibleRegion;
            // The pivot is set to the centre of the visible region, and layout is redone so the
            // attributes reflect the new position.
            obj.Attributes.Pivot = new PointF(region.Left + region.Width / 2, region.Top + region.Height / 2);
            obj.Attributes.ExpireLayout();
            obj.Attributes.PerformLayout();
            document.DeselectAll();
            document.AddObject(obj, false, int.MaxValue);
            // Everything else was deselected beforehand, so the new object ends up as the only
            // selection.
            obj.Attributes.Selected = true;
            var record = new GH_UndoRecord(undo);
            record.AddAction(new GH_AddObjectAction(obj));
            document.UndoUtil.RecordEvent(record);
            var active = obj as IGH_ActiveObject;
            // Only active objects, which compute a solution, are expired; the document-wide solve
            // follows in Finish.
            if (active != null) active.ExpireSolution(false);
            Finish(document, true);
            return obj;
        }

        private static void Finish(GH_Document doc, bool solve)
        {
            if (solve) doc.NewSolution(false);
            var canvas = Instances.ActiveCanvas;
            // Only the active canvas is repainted, and only when it is showing this document.
            if (canvas != null && canvas.Document == doc) canvas.Invalidate();
        }
    }
}

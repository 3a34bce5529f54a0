using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace Jalvolix
{
    /// <summary>
    /// Jalvolix's Draw full names switch and the Tidy command. Both only move objects sideways, by a
    /// plan made from their boxes and wires, so wire directions and rows stay as the user drew them.
    /// The options and the start-up publish the spacing here.
    /// </summary>
    internal static class FullNames
    {
        /// <summary>The gap wanted between side-by-side wired objects, in canvas units.</summary>
        internal static float Spacing = 40;
        /// <summary>Off, the switch only renames, as Grasshopper's own does.</summary>
        internal static bool Respace = true;
        /// <summary>How far apart a wire's ends may be and still pull together, in canvas units.</summary>
        internal static float Reach = 600;

        /// <summary>
        /// The places before the last switch that moved objects, and the document as it left it:
        /// switching back puts the places back only while the document still reads the same.
        /// </summary>
        private static Dictionary<Guid, PointF> previous;
        private static string stateAfter;

        internal static bool On => CentralSettings.CanvasFullNames;

        /// <summary>
        /// Switches the host's names; with Respace the objects then make room for the wider (or
        /// close up after the narrower) boxes, as one undo step.
        /// </summary>
        internal static void Switch(GH_Canvas canvas)
        {
            var document = canvas?.Document;
            if (document == null)
            {
                CentralSettings.CanvasFullNames = !On;
                return;
            }
            var objects = Placed(document);
            var before = objects.Select(o => o.Attributes.Bounds).ToList();
            var groups = document.Objects.OfType<GH_Group>().Select(g => new NameLayout.Group
            {
                Bounds = g.Attributes.Bounds,
                Members = g.ObjectsRecursive().Select(m => objects.IndexOf(m)).Where(i => i >= 0).ToArray(),
            }).ToList();
            var places = objects.ToDictionary(o => o.InstanceGuid, o => o.Attributes.Pivot);
            var back = previous != null && stateAfter == State(document) ? previous : null;
            // The host only redraws on the switch, so the boxes are laid out again here, from the
            // name they show now, before their new sizes are read.
            CentralSettings.CanvasFullNames = !On;
            foreach (var obj in document.Objects)
            {
                obj.Attributes?.ExpireLayout();
                obj.Attributes?.PerformLayout();
            }
            previous = null;
            if (!Respace) return;
            var record = new GH_UndoRecord(On ? "Draw full names" : "Draw nicknames");
            if (back != null)
                foreach (var obj in objects) Move(record, obj, back[obj.InstanceGuid].X);
            else
            {
                var after = objects.Select(o => o.Attributes.Bounds).ToList();
                var shift = NameLayout.Plan(before, after, Wires(objects), Spacing, Reach, groups);
                for (int i = 0; i < objects.Count; i++) Move(record, objects[i], objects[i].Attributes.Pivot.X + shift[i]);
            }
            document.UndoUtil.RecordEvent(record);
            previous = places;
            stateAfter = State(document);
            canvas.Invalidate();
        }

        /// <summary>
        /// Closes the gaps between wired objects to the spacing without renaming: the selection, or
        /// everything when fewer than two objects are selected, as one undo step.
        /// </summary>
        internal static void Tidy(GH_Document document)
        {
            if (document == null) return;
            var chosen = document.SelectedObjects().Count < 2 ? null : CanvasOperations.ExpandSelection(document);
            var objects = Placed(document).Where(o => chosen == null || chosen.Contains(o.InstanceGuid)).ToList();
            var boxes = objects.Select(o => o.Attributes.Bounds).ToList();
            var shift = Respacing.Plan(boxes, boxes, Wires(objects), Spacing, Reach);
            var record = new GH_UndoRecord("Tidy the spacing");
            for (int i = 0; i < objects.Count; i++) Move(record, objects[i], objects[i].Attributes.Pivot.X + shift[i]);
            document.UndoUtil.RecordEvent(record);
        }

        /// <summary>Groups are left out: they have no place of their own and follow their members.</summary>
        private static List<IGH_DocumentObject> Placed(GH_Document document) =>
            document.Objects.Where(o => o.Attributes != null && !(o is GH_Group)).ToList();

        /// <summary>Each wire between two of the objects, as the pair of their indices, source first.</summary>
        private static List<int[]> Wires(List<IGH_DocumentObject> objects)
        {
            var index = new Dictionary<Guid, int>();
            for (int i = 0; i < objects.Count; i++) index[objects[i].InstanceGuid] = i;
            var wires = new List<int[]>();
            for (int i = 0; i < objects.Count; i++)
                foreach (var input in ExplainCanvas.Inputs(objects[i]))
                    foreach (var source in input.Sources)
                        if (source.Attributes != null && index.TryGetValue(source.Attributes.GetTopLevel.DocObject.InstanceGuid, out int from))
                            wires.Add(new[] { from, i });
            return wires;
        }

        /// <summary>A plan's float noise is no move worth an undo step.</summary>
        private static void Move(GH_UndoRecord record, IGH_DocumentObject obj, float x)
        {
            var pivot = obj.Attributes.Pivot;
            if (Math.Abs(x - pivot.X) < 0.01f) return;
            record.AddAction(new GH_PivotAction(obj));
            obj.Attributes.Pivot = new PointF(x, pivot.Y);
            obj.Attributes.ExpireLayout();
        }

        /// <summary>The names shown, the objects, their places and their wires, as one text to compare.</summary>
        private static string State(GH_Document document)
        {
            var text = new StringBuilder(On ? "full" : "nick");
            foreach (var obj in document.Objects)
            {
                text.Append('|').Append(obj.InstanceGuid);
                if (obj.Attributes != null)
                    text.Append('@').Append(obj.Attributes.Pivot.X.ToString("R", CultureInfo.InvariantCulture))
                        .Append(',').Append(obj.Attributes.Pivot.Y.ToString("R", CultureInfo.InvariantCulture));
                foreach (var input in ExplainCanvas.Inputs(obj))
                    foreach (var source in input.Sources) text.Append(' ').Append(source.InstanceGuid).Append('>').Append(input.InstanceGuid);
            }
            return text.ToString();
        }
    }
}

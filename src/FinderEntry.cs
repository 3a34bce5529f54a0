/*
 * Finds the components and parameters of a Grasshopper document that match a search and shows one
 * of them on the canvas. Read keeps objects whose name, nickname, category, subcategory or
 * instance id contain every query word. It attaches solver timing and, when a matching entry
 * exists in the measured map, copied size figures. It then sorts the rows by name, time or size.
 * Navigate selects only the chosen object and centres the canvas view on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Jalvolix
{
    public sealed class FinderEntry
    {
        public IGH_DocumentObject Object;
        public double Milliseconds;
        public bool HasTiming;
        public long Bytes;
        public int Items;
        public long Flow;
        /// <summary>
        /// Set only when Bytes, Items and Flow were copied from a measured entry; otherwise they
        /// stay zero.
        /// </summary>
        public bool Weighed;

        public string Name
        {
            get { return Object.Name; }
        }

        public string NickName
        {
            get { return Object.NickName; }
        }

        public static List<FinderEntry> Read(GH_Document doc, string query, bool slowest)
        {
            // true sorts slowest first (order 1), false sorts by name; no size data is attached.
            return Read(doc, query, slowest ? 1 : 0, null);
        }

        public static List<FinderEntry> Read(GH_Document doc, string query, int order,
            IDictionary<Guid, FinderEntry> measured)
        {
            if (doc == null) return new List<FinderEntry>();
            // An empty query yields no words, and All over no words is true, so every component
            // and parameter is kept.
            var words = (query ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var rows = doc.Objects
                .Where(o => o is IGH_Component || o is IGH_Param)
                .Where(o => words.All(word => (o.Name + " " + o.NickName + " " + o.Category + " " +
                    o.SubCategory + " " + o.InstanceGuid).IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0))
                .Select(o =>
                {
                    // Phase and processor time come from the active-object interface of the kept
                    // components and parameters.
                    var active = (IGH_ActiveObject)o;
                    var row = new FinderEntry
                    {
                        Object = o,
                        HasTiming = doc.Profiler == GH_ProfilerMode.ExecutionTime && active.Phase == GH_SolutionPhase.Computed,
                        Milliseconds = Math.Max(0d, active.ProcessorTime.TotalMilliseconds)
                    };
                    FinderEntry known;
                    // Besides the guid, the stored object must be this same instance, so an entry
                    // left over for another object with that guid is ignored.
                    if (measured != null && measured.TryGetValue(o.InstanceGuid, out known) && known.Object == o)
                    {
                        row.Bytes = known.Bytes;
                        row.Items = known.Items;
                        row.Flow = known.Flow;
                        row.Weighed = true;
                    }
                    return row;
                });
            // Order 2 sorts by the larger of Flow and Bytes, biggest first, so rows that were
            // never weighed come last. Order 1 sorts by time, and any other value sorts by name
            // then nickname.
            rows = order == 2
                ? rows.OrderByDescending(r => Math.Max(r.Flow, r.Bytes)).ThenBy(r => r.Name)
                : order == 1
                ? rows.OrderByDescending(r => r.Milliseconds).ThenBy(r => r.Name)
                : rows.OrderBy(r => r.Name).ThenBy(r => r.NickName);
            return rows.ToList();
        }

        public static bool Navigate(GH_Canvas canvas, GH_Document document, IGH_DocumentObject target)
        {
            // Fails when there is no canvas, the canvas shows another document, or the target is
            // not in this document.
            if (canvas == null || canvas.Document != document || !document.Objects.Contains(target))
                return false;
            // Deselects every object but the target.
            foreach (var item in document.Objects)
                item.Attributes.Selected = item == target;
            // Zoom is reset to 1 before Focus centres the view on the target's attributes.
            canvas.Viewport.Zoom = 1f;
            canvas.Viewport.Focus(target.Attributes);
            canvas.Invalidate();
            canvas.UpdateDocumentPreview();
            return true;
        }
    }
}

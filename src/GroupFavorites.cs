using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;
using Rhino;

namespace Jalvolix
{
    /// <summary>
    /// Saves groups of canvas objects as Grasshopper XML archives on shelf items and inserts them back
    /// onto the canvas, optionally wired to a source parameter.
    /// </summary>
    public static class GroupFavorites
    {
        private const string Chunk = "Clipboard";
        private const string MenuTag = "JalvolixFavoriteGroup";

        /// <summary>
        /// Empties the text of every Company item, whatever its length, and keeps both tags, so the
        /// archive still reads back.
        /// </summary>
        private static readonly Regex company = new Regex(
            @"(<item name=""Company"" type_name=""gh_string"" type_code=""10"">)[^<]*(</item>)", RegexOptions.CultureInvariant);
        /// <summary>
        /// Matches only the Name inside DefinitionProperties. The lookahead stops the lazy scan
        /// from crossing the chunk's closing items tag, so a Name item elsewhere is left alone.
        /// </summary>
        private static readonly Regex fileName = new Regex(
            @"(<chunk name=""DefinitionProperties"">(?:(?!</items>).)*?<item name=""Name"" type_name=""gh_string"" type_code=""10"">)[^<]*(</item>)",
            RegexOptions.Singleline | RegexOptions.CultureInvariant);

        /// <summary>Writes the objects into a single archive, anonymised; anything over 8 MB is refused.</summary>
        internal static string Serialize(GH_Document document, IList<IGH_DocumentObject> objects)
        {
            GH_Archive archive = new GH_Archive();
            GH_IWriter chunk = archive.CreateTopLevelNode(Chunk);
            if (!document.Write(chunk, objects)) throw new InvalidOperationException("Grasshopper could not save these objects.");
            string xml = Anonymous(archive.Serialize_Xml());
            if (string.IsNullOrEmpty(xml)) throw new InvalidOperationException("Grasshopper could not save these objects.");
            // 8388608 is 8 × 1024 × 1024 UTF-16 characters, not bytes. Read applies the same
            // limit, so a group saved here always passes its length check.
            if (xml.Length > 8388608) throw new InvalidOperationException(
                "These objects take more than 8 MB. Save a smaller group, or internalised data without the heavy parts.");
            return xml;
        }

        /// <summary>Empties the “Company” item and the definition's file name in an archive. Only the
        /// archive text changes; the open definition stays as it is.</summary>
        internal static string Anonymous(string xml)
        {
            if (string.IsNullOrEmpty(xml)) return xml;
            // The company is blanked everywhere but the file name only once. Running this twice
            // yields the same text, so Anonymise reports no change for a shelf that is already
            // clean.
            return fileName.Replace(company.Replace(xml, "$1$2"), "$1$2", 1);
        }

        /// <summary>Shelves already on disk carry whatever their author's machine wrote: cleans every group
        /// archive and reports whether anything changed.</summary>
        internal static bool Anonymise(ShelfLibrary library)
        {
            bool changed = false;
            foreach (ShelfItem item in library.Sections.SelectMany(s => s.Items))
            {
                if (!item.IsGroup) continue;
                string clean = Anonymous(item.GroupXml);
                if (clean != item.GroupXml) { item.GroupXml = clean; changed = true; }
            }
            return changed;
        }

        internal static GH_Document Read(string xml)
        {
            if (string.IsNullOrEmpty(xml)) throw new InvalidDataException("This favorite group is empty.");
            if (xml.Length > 8388608) throw new InvalidDataException("This favorite group exceeds 8 MB.");
            // Check the text first with DTDs prohibited and no resolver before Grasshopper's own reader sees it.
            XmlReaderSettings guard = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, MaxCharactersInDocument = 8388608 };
            // Reads the whole text once. A DTD or a text over the limit throws an XmlException
            // here, before GH_Archive parses anything.
            using (XmlReader check = XmlReader.Create(new StringReader(xml), guard))
                while (check.Read()) { }
            GH_Archive archive = new GH_Archive();
            if (!archive.Deserialize_Xml(xml)) throw new InvalidDataException("Grasshopper could not read this favorite group.");

            GH_Document fragment = new GH_Document();
            if (!archive.ExtractObject(fragment, Chunk)) throw new InvalidDataException("Grasshopper could not restore this favorite group.");
            // The serialized boxes keep the layout measured on its machine (often none at all); recalculate
            // once so the card preview and the canvas agree, whatever the other computer measures.
            foreach (IGH_DocumentObject o in fragment.Objects)
            {
                if (o.Attributes == null) o.CreateAttributes();
                // Layout is forced even for objects that already had attributes.
                o.Attributes.ExpireLayout();
                o.Attributes.PerformLayout();
            }
            return fragment;
        }

        /// <summary>A selected group brings its members along (children are the contents in GH's own model);
        /// a leftover group marker with nobody inside is never saved.</summary>
        internal static List<IGH_DocumentObject> Gather(GH_Document document, IEnumerable<IGH_DocumentObject> chosen)
        {
            HashSet<IGH_DocumentObject> picked = new HashSet<IGH_DocumentObject>();
            Queue<IGH_DocumentObject> pending = new Queue<IGH_DocumentObject>(chosen);
            while (pending.Count > 0)
            {
                IGH_DocumentObject o = pending.Dequeue();
                // Add fails for an object already seen, so nested or mutually containing groups
                // end the loop.
                if (o == null || !picked.Add(o)) continue;
                if (o is GH_Group g) foreach (Guid id in g.ObjectIDs)
                {
                    IGH_DocumentObject child = document.FindObject(id, true);
                    if (child != null) pending.Enqueue(child);
                }
            }
            // The result follows the canvas order, not the selection order, and holds only objects
            // in document.Objects.
            return document.Objects.Where(picked.Contains).ToList();
        }

        internal static ShelfItem Capture(GH_Document document, IEnumerable<IGH_DocumentObject> chosen)
        {
            if (document == null) throw new InvalidOperationException("Open a Grasshopper definition first.");
            List<IGH_DocumentObject> objects = Gather(document, chosen);
            // If only group markers are picked, the save is refused.
            if (objects.Count(o => !(o is GH_Group)) == 0)                    // a lone group marker links nothing
                throw new InvalidOperationException("Select the components to keep as a favorite group.");

            string xml = Serialize(document, objects);
            // Reading the text back also proves that the saved archive can be restored.
            GH_Document fragment = Read(xml);                   // the card is drawn from exactly what was saved
            List<Guid> icons = DefaultIcons(Parts(fragment));
            List<string> names = Ordered(fragment)
                .Where(o => !(o is GH_Group)).Select(o => o.Name).Distinct().ToList();
            ShelfItem item = new ShelfItem
            {
                Name = string.Join(" + ", names.Take(3)) + (names.Count > 3 ? " …" : ""),
                GroupXml = xml,
                ComponentId = icons[0],
                SecondIconId = icons.Count > 1 ? icons[1] : Guid.Empty,
                Notes = "Group of " + fragment.Objects.Count(o => !(o is GH_Group)) + " · " + string.Join(", ", names),
            };
            Limit(item);
            return item;
        }

        /// <summary>The limits of a captured favorite's name and notes, a group's or a single one's.</summary>
        internal static void Limit(ShelfItem item)
        {
            // This gives 117 characters plus the ellipsis, 118 in all.
            if (item.Name.Length > 120) item.Name = item.Name.Substring(0, 117) + "…";
            // This gives 1999 characters plus the ellipsis, exactly 2000.
            if (item.Notes.Length > 2000) item.Notes = item.Notes.Substring(0, 1999) + "…";
        }

        /// <summary>Reading order (left→right, top→bottom), used by both the card and the insertion.</summary>
        private static IEnumerable<IGH_DocumentObject> Ordered(GH_Document fragment) =>
            fragment.Objects.Where(o => o.Attributes != null).OrderBy(o => o.Attributes.Bounds.Left).ThenBy(o => o.Attributes.Bounds.Top);

        internal static List<GroupPart> Parts(GH_Document fragment)
        {
            List<GroupPart> parts = new List<GroupPart>();
            foreach (IGH_DocumentObject obj in Ordered(fragment))
            {
                // Duplicates are dropped by type, so the leftmost and topmost instance supplies
                // the name.
                if (obj is GH_Group || parts.Any(p => p.ComponentId == obj.ComponentGuid)) continue;
                IGH_ObjectProxy proxy = Grasshopper.Instances.ComponentServer.EmitObjectProxy(obj.ComponentGuid);
                parts.Add(new GroupPart
                {
                    ComponentId = obj.ComponentGuid,
                    Name = obj.Name,
                    Icon = proxy?.Icon ?? obj.Icon_24x24,
                    IsComponent = obj is IGH_Component,
                });
            }
            return parts;
        }

        internal static List<Guid> DefaultIcons(IList<GroupPart> parts) => GroupIcons.Default(parts);

        internal sealed class Port
        {
            internal IGH_Param Param;
            internal string Label;
        }

        /// <summary>A group's input/output is whatever its most up/downstream components expose without a
        /// wire of their own; when several qualify (a fan-out or a sink hub) they are listed all and the
        /// palette asks which one to use.</summary>
        internal static List<Port> Ports(GH_Document fragment, bool fromInput)
        {
            List<IGH_DocumentObject> entries = Ordered(fragment).Where(o => !(o is GH_Group)).ToList();
            // When the group feeds the anchor, the rightmost (most downstream) objects are listed
            // first.
            if (fromInput) entries.Reverse();
            List<Port> free = new List<Port>();
            List<Port> all = new List<Port>();
            foreach (IGH_DocumentObject obj in entries) foreach (IGH_Param p in Recipes.Ports(obj, fromInput))
            {
                Port port = new Port
                {
                    Param = p,
                    Label = (obj is IGH_Component ? obj.NickName + " · " : "") + p.Name,
                };
                all.Add(port);
                // With fromInput a port is free when it has no recipients; otherwise when it has
                // no sources.
                if (fromInput ? p.Recipients.Count == 0 : p.SourceCount == 0) free.Add(port);
            }
            // If every port is already wired internally, all of them are offered, so the group can
            // still attach.
            return free.Count > 0 ? free : all;
        }

        internal static List<string> PortLabels(ShelfItem item, bool fromInput) =>
            Ports(Read(item.GroupXml), fromInput).Select(p => p.Label).ToList();

        /// <summary>Returns the inserted objects (already selected, for follow-up edits such as recipes).
        /// Without a source the group lands at <paramref name="position"/>; with one, its attachment point
        /// lands there and the wire is made on the same undo record.</summary>
        internal static IList<IGH_DocumentObject> Insert(GH_Document document, ShelfItem item, PointF position, IGH_Param anchor, bool fromInput, int portIndex, bool atSaved)
        {
            if (document == null) throw new InvalidOperationException("Open a Grasshopper definition.");
            // A parameter owned by a component is checked through its top-level owner.
            if (anchor != null && !document.Objects.Contains(anchor.Attributes.GetTopLevel.DocObject))
                throw new InvalidOperationException("The source component is no longer in this definition.");
            GH_Document fragment = Read(item.GroupXml);
            if (fragment.ObjectCount == 0) throw new InvalidDataException("This favorite group is empty.");

            IGH_Param plug = null;
            if (anchor != null)
            {
                List<Port> plugs = Ports(fragment, fromInput);
                if (plugs.Count == 0) throw new InvalidOperationException("This favorite group has no " + (fromInput ? "output" : "input") + " to take the wire. Insert it without a wire.");
                // An index of -1 or one past the end falls back to the first port.
                plug = plugs[portIndex >= 0 && portIndex < plugs.Count ? portIndex : 0].Param;
            }

            PointF shift = PointF.Empty;                                       // position = attachment point
            if (!atSaved)                                                      // unless it keeps the layout it was saved with
            {
                if (plug != null)
                {
                    // With fromInput the plug feeds the anchor, so it attaches at its output grip.
                    // For example, grip (100,50) and position (400,300) give a shift of (300,250).
                    PointF grip = fromInput ? plug.Attributes.OutputGrip : plug.Attributes.InputGrip;
                    shift = new PointF(position.X - grip.X, position.Y - grip.Y);
                }
                else
                {
                    RectangleF box = fragment.BoundingBox(false);
                    shift = new PointF(position.X - box.Left, position.Y - box.Top);
                }
            }
            // Canvas offsets are whole units, so the shift is rounded. With atSaved the shift
            // stays zero and the saved layout is kept.
            fragment.TranslateObjects(new Size((int)Math.Round(shift.X), (int)Math.Round(shift.Y)), false);
            fragment.SelectAll();
            fragment.ExpireSolution();
            // Fresh ids let the same favorite be inserted repeatedly without clashing with what is
            // already on the canvas.
            fragment.MutateAllIds();                                            // never share ids with the canvas

            // This is taken from the fragment, so the undo record lists only the new objects and
            // none already on the canvas.
            List<IGH_DocumentObject> inserted = fragment.Objects.ToList();
            GH_UndoRecord record = new GH_UndoRecord("Jalvolix · " + item.Name);
            // Together with SelectAll on the fragment, this leaves exactly the inserted objects
            // selected.
            document.DeselectAll();
            document.MergeDocument(fragment, false, true);                      // copy, replace nothing
            foreach (IGH_DocumentObject o in inserted) record.AddAction(new GH_AddObjectAction(o));

            IGH_Param wired = null;
            if (plug != null)
            {
                wired = fromInput ? anchor : plug;                            // destination
                // The wire action is created before AddSource, so undo restores the sources as
                // they were before this wire.
                record.AddAction(new GH_WireAction(wired));
                wired.AddSource(fromInput ? plug : anchor);
            }
            // Objects and wire share one record, so a single undo removes both.
            document.UndoUtil.RecordEvent(record);
            wired?.ExpireSolution(false);
            document.NewSolution(false);
            return inserted;
        }

        /// <summary>“Save selection as a favorite group” on the component and group context menus. The
        /// shelf's own entry is recognised by its name, never by its label.</summary>
        internal static void Extend(IGH_DocumentObject obj, ToolStripDropDown menu)
        {
            // The entry is found by its Name, so repeated calls on the same menu never add it
            // twice.
            if (obj == null || menu == null || menu.Items.ContainsKey(MenuTag)) return;
            GH_Document document = obj.OnPingDocument();
            if (document == null) return;

            // If the clicked object is not selected, the current selection is ignored.
            List<IGH_DocumentObject> selected = obj.Attributes != null && obj.Attributes.Selected
                ? document.SelectedObjects()
                : new List<IGH_DocumentObject>();
            List<IGH_DocumentObject> chosen;
            string label;
            // A single selected component gets no entry; only a group can be saved on its own.
            if (selected.Count >= 2) { chosen = selected; label = "Save selection as a favorite group…"; }
            else if (obj is GH_Group) { chosen = new List<IGH_DocumentObject> { obj }; label = "Save group as a favorite…"; }
            else return;

            // The list is captured when the menu is built, so later selection changes do not alter
            // it.
            ToolStripMenuItem item = new ToolStripMenuItem(label, Brand.Library, (s, e) => ShelfRuntime.SaveGroup(chosen))
            {
                Name = MenuTag,
            };
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(item);
        }

        /// <summary>For the picker: the component's own icon.</summary>
        internal static Image IconOf(Guid component) => component == Guid.Empty
            ? null
            : Grasshopper.Instances.ComponentServer.EmitObjectProxy(component)?.Icon;
    }
}

// Stand-in for the host (Grasshopper / Rhino), written from Jalvolix's calls: not the real product.
// The document: its objects in drawing order, hit testing, selection, solutions, undo and archiving.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using GH_IO;
using GH_IO.Serialization;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace Grasshopper.Kernel
{
    public partial class GH_DocObjectEventArgs : EventArgs
    {
        public GH_DocObjectEventArgs(IEnumerable<IGH_DocumentObject> objects) { Objects = objects.ToList(); }

        public List<IGH_DocumentObject> Objects { get; }
    }

    public partial class GH_Document : GH_ISerializable
    {
        readonly List<IGH_DocumentObject> objects = new List<IGH_DocumentObject>();
        bool solving;

        public GH_Document()
        {
            UndoServer = new GH_UndoServer(this);
            UndoUtil = new GH_UndoUtil(this);
        }

        public IList<IGH_DocumentObject> Objects => objects.AsReadOnly();
        public int ObjectCount => objects.Count;
        public GH_UndoServer UndoServer { get; }
        public GH_UndoUtil UndoUtil { get; }
        public GH_ProfilerMode Profiler { get; set; }
        /// <summary>Where the document was saved; null until it is.</summary>
        public string FilePath { get; set; }
        public string DisplayName => string.IsNullOrEmpty(FilePath) ? "unnamed" : Path.GetFileNameWithoutExtension(FilePath);

        public event EventHandler<GH_DocObjectEventArgs> ObjectsAdded;
        public event EventHandler<GH_DocObjectEventArgs> ObjectsDeleted;
        public event EventHandler SolutionEnd;

        /// <summary>Adds an object at a place in the drawing order (clamped; int.MaxValue puts it on top).</summary>
        public bool AddObject(IGH_DocumentObject obj, bool recordUndo, int index)
        {
            if (obj == null || objects.Contains(obj)) return false;
            if (!(obj is GH_DocumentObject owned)) throw new ArgumentException("Only host objects can be added to a document.");
            if (owned.m_document != null && owned.m_document != this) owned.m_document.RemoveObject(obj, false);
            if (obj.Attributes == null) obj.CreateAttributes();
            owned.m_document = this;
            (obj as GH_ActiveObject)?.ExpireDownstream(new HashSet<IGH_ActiveObject>());
            objects.Insert(Math.Max(0, Math.Min(index, objects.Count)), obj);
            if (recordUndo)
            {
                var record = new GH_UndoRecord("Add " + obj.Name);
                record.AddAction(new GH_AddObjectAction(obj));
                UndoUtil.RecordEvent(record);
            }
            ObjectsAdded?.Invoke(this, new GH_DocObjectEventArgs(new[] { obj }));
            return true;
        }

        public bool RemoveObject(IGH_DocumentObject obj, bool recordUndo) =>
            RemoveObjects(new List<IGH_DocumentObject> { obj }, recordUndo) > 0;

        /// <summary>Removes objects and the wires that touch them.</summary>
        public int RemoveObjects(IEnumerable<IGH_DocumentObject> list, bool recordUndo)
        {
            var removing = list.Where(o => o != null && objects.Contains(o)).Distinct().ToList();
            if (removing.Count == 0) return 0;
            var record = recordUndo ? new GH_UndoRecord("Delete") : null;
            foreach (var obj in removing) record?.AddAction(new GH_RemoveObjectAction(obj));
            var expired = new HashSet<IGH_ActiveObject>();
            foreach (var obj in removing.OfType<GH_ActiveObject>()) obj.ExpireDownstream(expired);
            foreach (var obj in removing)
            {
                foreach (var param in ParamsOf(obj))
                {
                    foreach (var recipient in param.Recipients.ToList()) recipient.RemoveSource(param);
                    param.RemoveAllSources();
                }
                objects.Remove(obj);
                ((GH_DocumentObject)obj).m_document = null;
            }
            if (record != null) UndoUtil.RecordEvent(record);
            ObjectsDeleted?.Invoke(this, new GH_DocObjectEventArgs(removing));
            return removing.Count;
        }

        /// <summary>The parameters of an object: itself when it is one, a component's inputs and outputs.</summary>
        internal static IEnumerable<IGH_Param> ParamsOf(IGH_DocumentObject obj)
        {
            if (obj is IGH_Param p) return new[] { p };
            if (obj is IGH_Component c) return c.Params.Input.Concat(c.Params.Output);
            return Enumerable.Empty<IGH_Param>();
        }

        internal IEnumerable<IGH_Param> AllParams() => objects.SelectMany(ParamsOf);

        public IGH_DocumentObject FindObject(Guid id, bool topLevelOnly)
        {
            var found = objects.FirstOrDefault(o => o.InstanceGuid == id);
            if (found != null || topLevelOnly) return found;
            return AllParams().FirstOrDefault(p => p.InstanceGuid == id);
        }

        /// <summary>The object under a canvas point: objects on top first, groups last.</summary>
        public IGH_Attributes FindAttribute(PointF point, bool topLevelOnly)
        {
            foreach (var obj in DrawOrder().Reverse())
            {
                var attributes = obj.Attributes;
                if (attributes == null || !attributes.Bounds.Contains(point)) continue;
                if (!topLevelOnly)
                    foreach (var param in ParamsOf(obj))
                        if (!ReferenceEquals(param, obj) && param.Attributes != null && param.Attributes.Bounds.Contains(point))
                            return param.Attributes;
                return attributes;
            }
            return null;
        }

        /// <summary>The parameter whose grip is nearest the point, within the radius.</summary>
        public IGH_Attributes FindAttributeByGrip(PointF point, bool selectedOnly, bool inputs, bool outputs, int radius)
        {
            IGH_Attributes best = null;
            double nearest = radius;
            foreach (var param in AllParams())
            {
                var a = param.Attributes;
                if (a == null || selectedOnly && !a.Selected) continue;
                if (inputs && a.HasInputGrip) Consider(a, a.InputGrip);
                if (outputs && a.HasOutputGrip) Consider(a, a.OutputGrip);
            }
            return best;

            void Consider(IGH_Attributes a, PointF grip)
            {
                double distance = Math.Sqrt((grip.X - point.X) * (grip.X - point.X) + (grip.Y - point.Y) * (grip.Y - point.Y));
                if (distance <= nearest) { nearest = distance; best = a; }
            }
        }

        /// <summary>Groups behind everything else, each part in document order.</summary>
        internal IEnumerable<IGH_DocumentObject> DrawOrder() =>
            objects.Where(o => o is GH_Group).Concat(objects.Where(o => !(o is GH_Group)));

        public List<IGH_DocumentObject> SelectedObjects() =>
            objects.Where(o => o.Attributes != null && o.Attributes.Selected).ToList();

        public void SelectAll()
        {
            foreach (var o in objects) if (o.Attributes != null) o.Attributes.Selected = true;
        }

        public void DeselectAll()
        {
            foreach (var o in objects) if (o.Attributes != null) o.Attributes.Selected = false;
        }

        /// <summary>Moves objects (all, or the selected ones) by whole canvas units. Groups follow their members.</summary>
        public void TranslateObjects(Size offset, bool selectedOnly)
        {
            foreach (var o in objects)
            {
                if (o.Attributes == null || o is GH_Group || selectedOnly && !o.Attributes.Selected) continue;
                o.Attributes.Pivot = new PointF(o.Attributes.Pivot.X + offset.Width, o.Attributes.Pivot.Y + offset.Height);
            }
        }

        /// <summary>The union of the bounds of all (or the selected) objects; empty when there are none.</summary>
        public RectangleF BoundingBox(bool selectedOnly)
        {
            var boxes = objects.Where(o => o.Attributes != null && (!selectedOnly || o.Attributes.Selected))
                .Select(o => o.Attributes.Bounds).ToList();
            return boxes.Count == 0 ? RectangleF.Empty : boxes.Aggregate(RectangleF.Union);
        }

        /// <summary>Gives every object and parameter a fresh id, keeping group memberships.</summary>
        public void MutateAllIds()
        {
            var map = new Dictionary<Guid, Guid>();
            foreach (var obj in objects.Concat(AllParams().Where(p => !objects.Contains(p))).Cast<GH_DocumentObject>())
            {
                var old = obj.InstanceGuid;
                obj.NewInstanceGuid();
                map[old] = obj.InstanceGuid;
            }
            foreach (var group in objects.OfType<GH_Group>()) group.Remap(map);
        }

        /// <summary>
        /// Moves another document's objects into this one. replace: an object here with the same id
        /// gives way; otherwise the incoming object takes a fresh id. keepSelection: the incoming
        /// objects keep their selection, otherwise they arrive unselected.
        /// </summary>
        public void MergeDocument(GH_Document other, bool replace, bool keepSelection)
        {
            if (other == null || other == this) return;
            var incoming = other.objects.ToList();
            other.objects.Clear();
            var map = new Dictionary<Guid, Guid>();
            foreach (GH_DocumentObject obj in incoming)
            {
                obj.m_document = null;
                var clash = FindObject(obj.InstanceGuid, true);
                if (clash != null)
                {
                    if (replace) RemoveObject(clash, false);
                    else
                    {
                        var old = obj.InstanceGuid;
                        obj.NewInstanceGuid();
                        map[old] = obj.InstanceGuid;
                    }
                }
                if (!keepSelection && obj.Attributes != null) obj.Attributes.Selected = false;
            }
            foreach (var group in incoming.OfType<GH_Group>()) group.Remap(map);
            foreach (GH_DocumentObject obj in incoming)
            {
                obj.m_document = this;
                objects.Add(obj);
            }
            ObjectsAdded?.Invoke(this, new GH_DocObjectEventArgs(incoming));
        }

        /// <summary>Marks every object as needing a new solution.</summary>
        public void ExpireSolution()
        {
            var seen = new HashSet<IGH_ActiveObject>();
            foreach (var o in objects.OfType<GH_ActiveObject>()) o.ExpireDownstream(seen);
        }

        /// <summary>Solves every expired object, upstream first, timing each.</summary>
        public void NewSolution(bool expireAllObjects)
        {
            if (solving) return;
            solving = true;
            try
            {
                if (expireAllObjects) ExpireSolution();
                var order = new List<GH_ActiveObject>();
                var seen = new HashSet<GH_ActiveObject>();
                foreach (var o in objects.OfType<GH_ActiveObject>()) Visit(o, seen, order);
                foreach (var o in order.Where(o => o.Phase == GH_SolutionPhase.Blank))
                {
                    var clock = Stopwatch.StartNew();
                    o.Phase = GH_SolutionPhase.Computing;
                    try
                    {
                        if (o.Locked) o.ClearData();
                        else o.Compute();
                        o.Phase = GH_SolutionPhase.Computed;
                    }
                    catch (Exception error)
                    {
                        o.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error.Message);
                        o.Phase = GH_SolutionPhase.Failed;
                    }
                    o.ProcessorTime = clock.Elapsed;
                }
            }
            finally { solving = false; }
            SolutionEnd?.Invoke(this, EventArgs.Empty);
        }

        static void Visit(GH_ActiveObject obj, HashSet<GH_ActiveObject> seen, List<GH_ActiveObject> order)
        {
            if (!seen.Add(obj)) return;
            foreach (var input in obj.Inputs())
                foreach (var source in input.Sources)
                {
                    var upstream = (source as GH_DocumentObject)?.m_owner as GH_ActiveObject ?? source as GH_ActiveObject;
                    if (upstream != null && upstream != obj) Visit(upstream, seen, order);
                }
            order.Add(obj);
        }

        /// <summary>Wires parameters to the sources they named in an archive.</summary>
        internal void ResolveSources()
        {
            foreach (var param in AllParams().OfType<GH_ParamRecipients>().ToList())
            {
                if (param.PendingSources == null) continue;
                var wanted = param.PendingSources;
                param.PendingSources = null;
                var target = (IGH_Param)param;
                target.RemoveAllSources();
                foreach (var id in wanted)
                    if (FindObject(id, false) is IGH_Param source) target.AddSource(source);
            }
        }

        public bool Write(GH_IWriter writer) => Write(writer, objects);

        /// <summary>Writes the given objects (with the definition's properties) into the chunk.</summary>
        public bool Write(GH_IWriter writer, IList<IGH_DocumentObject> list)
        {
            var properties = writer.CreateChunk("DefinitionProperties");
            properties.SetString("Name", DisplayName);
            properties.CreateChunk("Author").SetString("Company", Environment.UserDomainName);
            var definition = writer.CreateChunk("DefinitionObjects");
            definition.SetInt32("ObjectCount", list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                var chunk = definition.CreateChunk("Object", i);
                chunk.SetGuid("ComponentGuid", list[i].ComponentGuid);
                chunk.SetString("Name", list[i].Name);
                chunk.SetString("TypeName", list[i].GetType().FullName);
                if (!list[i].Write(chunk.CreateChunk("Container"))) return false;
            }
            return true;
        }

        /// <summary>Reads the objects of an archive chunk into this document and wires them.</summary>
        public bool Read(GH_IReader reader)
        {
            var definition = reader.FindChunk("DefinitionObjects");
            if (definition == null) return false;
            int count = definition.GetInt32("ObjectCount");
            var read = new List<IGH_DocumentObject>();
            for (int i = 0; i < count; i++)
            {
                var chunk = definition.FindChunk("Object", i);
                if (chunk == null) return false;
                var proxy = Instances.ComponentServer.EmitObjectProxy(chunk.GetGuid("ComponentGuid"));
                var type = proxy?.Type ?? GH_TypeLookup.Find(chunk.GetString("TypeName"));
                IGH_DocumentObject obj;
                // A placeholder saved again is read as one again, so what it keeps survives every round.
                if (type == null || type == typeof(Components.GH_PlaceholderComponent))
                {
                    obj = new Components.GH_PlaceholderComponent(chunk.GetGuid("ComponentGuid"), chunk.GetString("Name"), chunk.FindChunk("Container"));
                    obj.CreateAttributes();
                    var attributes = chunk.FindChunk("Container")?.FindChunk("Attributes");
                    if (attributes != null) obj.Attributes.Read(attributes);
                }
                else
                {
                    obj = (IGH_DocumentObject)Activator.CreateInstance(type);
                    obj.CreateAttributes();
                    obj.Read(chunk.FindChunk("Container"));
                }
                ((GH_DocumentObject)obj).m_document = this;
                objects.Add(obj);
                read.Add(obj);
            }
            ResolveSources();
            ObjectsAdded?.Invoke(this, new GH_DocObjectEventArgs(read));
            return true;
        }
    }
}

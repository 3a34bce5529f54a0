// Stand-in for the host (Grasshopper / Rhino), written from Jalvolix's calls: not the real product.
// Undo: records of actions that undo and redo changes to a document.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GH_IO.Serialization;

namespace Grasshopper.Kernel.Undo
{
    public partial interface IGH_UndoAction
    {
        void Undo(GH_Document document);
        void Redo(GH_Document document);
    }

    /// <summary>One step the user can undo: its actions are undone last-first and redone first-first.</summary>
    public partial class GH_UndoRecord
    {
        readonly List<IGH_UndoAction> actions = new List<IGH_UndoAction>();

        public GH_UndoRecord(string name) { Name = name; }

        public string Name { get; }
        public int ActionCount => actions.Count;
        public void AddAction(IGH_UndoAction action) => actions.Add(action ?? throw new ArgumentNullException(nameof(action)));

        public void Undo(GH_Document document)
        {
            for (int i = actions.Count - 1; i >= 0; i--) actions[i].Undo(document);
            document.NewSolution(false);
        }

        public void Redo(GH_Document document)
        {
            foreach (var action in actions) action.Redo(document);
            document.NewSolution(false);
        }
    }

    /// <summary>A document's undo and redo stacks.</summary>
    public partial class GH_UndoServer
    {
        readonly GH_Document document;
        readonly Stack<GH_UndoRecord> undo = new Stack<GH_UndoRecord>();
        readonly Stack<GH_UndoRecord> redo = new Stack<GH_UndoRecord>();

        internal GH_UndoServer(GH_Document document) { this.document = document; }

        public int UndoCount => undo.Count;
        public int RedoCount => redo.Count;
        public IEnumerable<string> UndoNames => undo.Select(r => r.Name);
        public IEnumerable<string> RedoNames => redo.Select(r => r.Name);
        public event EventHandler Changed;

        /// <summary>A new step clears what could be redone.</summary>
        public void PushUndoRecord(GH_UndoRecord record)
        {
            if (record == null || record.ActionCount == 0) return;
            undo.Push(record);
            redo.Clear();
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public bool Undo()
        {
            if (undo.Count == 0) return false;
            var record = undo.Pop();
            record.Undo(document);
            redo.Push(record);
            Changed?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public bool Redo()
        {
            if (redo.Count == 0) return false;
            var record = redo.Pop();
            record.Redo(document);
            undo.Push(record);
            Changed?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }

    /// <summary>Records finished steps on the document's undo server.</summary>
    public partial class GH_UndoUtil
    {
        readonly GH_Document document;

        internal GH_UndoUtil(GH_Document document) { this.document = document; }

        public void RecordEvent(GH_UndoRecord record) => document.UndoServer.PushUndoRecord(record);
    }
}

namespace Grasshopper.Kernel.Undo.Actions
{
    /// <summary>The wires touching an object: its parameters' sources and recipients.</summary>
    internal sealed class GH_WireSnapshot
    {
        readonly List<KeyValuePair<IGH_Param, IGH_Param>> wires = new List<KeyValuePair<IGH_Param, IGH_Param>>();

        internal GH_WireSnapshot(IGH_DocumentObject obj)
        {
            foreach (var param in GH_Document.ParamsOf(obj))
            {
                foreach (var source in param.Sources) wires.Add(new KeyValuePair<IGH_Param, IGH_Param>(source, param));
                foreach (var recipient in param.Recipients) wires.Add(new KeyValuePair<IGH_Param, IGH_Param>(param, recipient));
            }
        }

        /// <summary>Wires back whatever still has both ends in the document.</summary>
        internal void Restore(GH_Document document)
        {
            foreach (var wire in wires)
                if (InDocument(document, wire.Key) && InDocument(document, wire.Value))
                {
                    wire.Value.AddSource(wire.Key);
                    wire.Value.ExpireSolution(false);
                }
        }

        static bool InDocument(GH_Document document, IGH_Param param) => param.OnPingDocument() == document;
    }

    /// <summary>Undoes the adding of an object: takes it out again, and puts it back on redo.</summary>
    public partial class GH_AddObjectAction : IGH_UndoAction
    {
        readonly IGH_DocumentObject obj;
        int index = int.MaxValue;
        GH_WireSnapshot wires;

        public GH_AddObjectAction(IGH_DocumentObject obj) { this.obj = obj ?? throw new ArgumentNullException(nameof(obj)); }

        /// <summary>Notes the object's place in the drawing order and its wires, so putting it back restores both.</summary>
        internal void Remember(GH_Document document)
        {
            index = document.Objects.IndexOf(obj);
            wires = new GH_WireSnapshot(obj);
        }

        public void Undo(GH_Document document)
        {
            Remember(document);
            document.RemoveObject(obj, false);
        }

        public void Redo(GH_Document document)
        {
            document.AddObject(obj, false, index < 0 ? int.MaxValue : index);
            wires?.Restore(document);
        }
    }

    /// <summary>Undoes the removal of an object: the adding of it run backwards, created before it is removed so it puts it back with its wires.</summary>
    public partial class GH_RemoveObjectAction : IGH_UndoAction
    {
        readonly GH_AddObjectAction added;

        public GH_RemoveObjectAction(IGH_DocumentObject obj)
        {
            added = new GH_AddObjectAction(obj);
            var document = obj.OnPingDocument();
            if (document != null) added.Remember(document);
        }

        public void Undo(GH_Document document) => added.Redo(document);
        public void Redo(GH_Document document) => added.Undo(document);
    }

    /// <summary>Undoes a change to a parameter's wires: created before the change, it swaps the sources back.</summary>
    public partial class GH_WireAction : IGH_UndoAction
    {
        readonly IGH_Param param;
        List<IGH_Param> sources;

        public GH_WireAction(IGH_Param param)
        {
            this.param = param ?? throw new ArgumentNullException(nameof(param));
            sources = param.Sources.ToList();
        }

        public void Undo(GH_Document document) => Swap();
        public void Redo(GH_Document document) => Swap();

        void Swap()
        {
            var current = param.Sources.ToList();
            param.RemoveAllSources();
            foreach (var source in sources) param.AddSource(source);
            sources = current;
            param.ExpireSolution(false);
        }
    }

    /// <summary>Undoes any change to an object's own state: created before the change, it swaps the written state back.</summary>
    public partial class GH_GenericObjectAction : IGH_UndoAction
    {
        readonly IGH_DocumentObject obj;
        GH_LooseChunk state;

        public GH_GenericObjectAction(IGH_DocumentObject obj)
        {
            this.obj = obj ?? throw new ArgumentNullException(nameof(obj));
            state = Capture();
        }

        GH_LooseChunk Capture()
        {
            var chunk = new GH_LooseChunk("Object");
            obj.Write(chunk);
            return chunk;
        }

        public void Undo(GH_Document document) => Swap(document);
        public void Redo(GH_Document document) => Swap(document);

        void Swap(GH_Document document)
        {
            var current = Capture();
            obj.Read(state);
            state = current;
            document.ResolveSources();
            obj.ExpireCaches();
            obj.Attributes?.ExpireLayout();
            obj.Attributes?.PerformLayout();
            (obj as IGH_ActiveObject)?.ExpireSolution(false);
        }
    }

    /// <summary>Undoes a move: created before it, it swaps the object's pivot back.</summary>
    public partial class GH_PivotAction : IGH_UndoAction
    {
        readonly IGH_DocumentObject obj;
        PointF pivot;

        public GH_PivotAction(IGH_DocumentObject obj)
        {
            this.obj = obj ?? throw new ArgumentNullException(nameof(obj));
            pivot = obj.Attributes.Pivot;
        }

        public void Undo(GH_Document document) => Swap();
        public void Redo(GH_Document document) => Swap();

        void Swap()
        {
            var current = obj.Attributes.Pivot;
            obj.Attributes.Pivot = pivot;
            pivot = current;
        }
    }
}

// Stand-in for the host (Grasshopper / Rhino), written from Jalvolix's calls: not the real product.
// Parameters (wired through Sources and Recipients) and components that a program can subclass.
using System;
using System.Collections.Generic;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public partial interface IGH_Param : IGH_ActiveObject
    {
        IList<IGH_Param> Sources { get; }
        IList<IGH_Param> Recipients { get; }
        int SourceCount { get; }
        void AddSource(IGH_Param source);
        void RemoveSource(IGH_Param source);
        void RemoveAllSources();
        IGH_Structure VolatileData { get; }
        int VolatileDataCount { get; }
        string TypeName { get; }
        bool Reverse { get; set; }
        bool Simplify { get; set; }
        GH_DataMapping DataMapping { get; set; }
    }

    public partial interface IGH_Component : IGH_ActiveObject
    {
        GH_ComponentParamServer Params { get; }
    }

    /// <summary>A parameter: data of one kind, collected from its sources or, for a component's outputs, set by it.</summary>
    public abstract partial class GH_Param<T> : GH_ActiveObject, IGH_Param where T : class, IGH_Goo
    {
        readonly List<IGH_Param> sources = new List<IGH_Param>();
        readonly List<IGH_Param> recipients = new List<IGH_Param>();
        readonly GH_Structure<T> data = new GH_Structure<T>();
        /// <summary>Source ids read from an archive, wired once the whole document is read.</summary>
        internal List<Guid> pendingSources;

        protected GH_Param(string name, string nickName, string description, string category, string subCategory)
            : base(name, nickName, description, category, subCategory) { }

        public IList<IGH_Param> Sources => sources.AsReadOnly();
        public IList<IGH_Param> Recipients => recipients.AsReadOnly();
        public int SourceCount => sources.Count;
        public IGH_Structure VolatileData => data;
        public int VolatileDataCount => data.DataCount;
        public virtual string TypeName => typeof(T).Name.StartsWith("GH_") ? typeof(T).Name.Substring(3) : typeof(T).Name;
        public bool Reverse { get; set; }
        public bool Simplify { get; set; }
        public GH_DataMapping DataMapping { get; set; }

        public void AddSource(IGH_Param source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (ReferenceEquals(source, this)) throw new InvalidOperationException("A parameter cannot be its own source.");
            if (sources.Contains(source)) return;
            sources.Add(source);
            if (source is GH_ParamRecipients linked) linked.AddRecipient(this);
        }

        public void RemoveSource(IGH_Param source)
        {
            if (!sources.Remove(source)) return;
            if (source is GH_ParamRecipients linked) linked.RemoveRecipient(this);
        }

        public void RemoveAllSources()
        {
            foreach (var source in sources.ToList()) RemoveSource(source);
        }

        public override void CreateAttributes()
        {
            Attributes = new GH_FloatingParamAttributes(this);
            Attributes.PerformLayout();
        }

        public override void ClearData() => data.Clear();

        /// <summary>Data of the parameter's own, used when nothing is wired in.</summary>
        protected virtual IEnumerable<T> OwnData() => Enumerable.Empty<T>();

        /// <summary>Turns what a source carries into this parameter's kind, or null.</summary>
        protected virtual T Cast(object value) => GH_Convert.ToGoo(value, typeof(T)) as T;

        internal void AddVolatile(object value)
        {
            var goo = value == null ? null : Cast(value);
            if (value != null && goo == null)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data of type " + value.GetType().Name + " could not be converted into " + TypeName + ".");
            data.Append(goo);
        }

        internal void CollectData()
        {
            // Each source is read flat through AllData, so its items all land in one list and
            // their branch paths are lost. Grasshopper keeps the tree structure of each source
            // while collecting.
            data.Clear();
            if (sources.Count == 0) data.AppendRange(OwnData());
            else
                foreach (var source in sources)
                    foreach (var goo in source.VolatileData.AllData(false))
                    {
                        var cast = goo == null ? null : Cast(goo);
                        if (goo != null && cast == null)
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "A " + goo.TypeName + " could not be read as " + TypeName + ".");
                        data.Append(cast);
                    }
            // Reverse is the only one of the three data flags applied here. DataMapping and
            // Simplify are stored and saved but never used, whereas Grasshopper flattens or grafts
            // the collected data according to DataMapping and strips shared path indices when
            // Simplify is set.
            if (Reverse)
            {
                var reversed = data.Items.Reverse().ToList();
                data.Clear();
                data.AppendRange(reversed);
            }
        }

        internal override IEnumerable<IGH_Param> Outputs() { yield return this; }
        internal override IEnumerable<IGH_Param> Inputs() { yield return this; }

        internal override void Compute()
        {
            ClearRuntimeMessages();
            CollectData();
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetInt32("SourceCount", sources.Count);
            for (int i = 0; i < sources.Count; i++) writer.SetGuid("Source", i, sources[i].InstanceGuid);
            writer.SetBoolean("Reverse", Reverse);
            writer.SetBoolean("Simplify", Simplify);
            writer.SetInt32("Mapping", (int)DataMapping);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            int count = reader.ItemExists("SourceCount") ? reader.GetInt32("SourceCount") : 0;
            pendingSources = Enumerable.Range(0, count).Select(i => reader.GetGuid("Source", i)).ToList();
            if (reader.ItemExists("Reverse")) Reverse = reader.GetBoolean("Reverse");
            if (reader.ItemExists("Simplify")) Simplify = reader.GetBoolean("Simplify");
            if (reader.ItemExists("Mapping")) DataMapping = (GH_DataMapping)reader.GetInt32("Mapping");
            return true;
        }
    }

    /// <summary>A parameter that keeps data of its own (set by the user), used while nothing is wired in.</summary>
    public abstract partial class GH_PersistentParam<T> : GH_Param<T> where T : class, IGH_Goo
    {
        protected GH_PersistentParam(string name, string nickName, string description, string category, string subCategory)
            : base(name, nickName, description, category, subCategory) { }

        public GH_Structure<T> PersistentData { get; } = new GH_Structure<T>();
        public int PersistentDataCount => PersistentData.DataCount;

        public void SetPersistentData(IEnumerable<T> values)
        {
            PersistentData.Clear();
            PersistentData.AppendRange(values);
        }

        protected override IEnumerable<T> OwnData() => PersistentData.Items.Select(i => i == null ? null : (T)i.Duplicate());

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            PersistentData.Write(writer.CreateChunk("PersistentData"));
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            var chunk = reader.FindChunk("PersistentData");
            if (chunk != null) PersistentData.Read(chunk);
            return true;
        }
    }

    /// <summary>The recipient side of a wire, kept by the source so wires can be walked both ways.</summary>
    internal interface GH_ParamRecipients
    {
        void AddRecipient(IGH_Param recipient);
        void RemoveRecipient(IGH_Param recipient);
        void AddData(object value);
        void Collect();
        List<Guid> PendingSources { get; set; }
    }

    public abstract partial class GH_Param<T> : GH_ParamRecipients
    {
        void GH_ParamRecipients.AddRecipient(IGH_Param recipient)
        {
            if (!recipients.Contains(recipient)) recipients.Add(recipient);
        }

        void GH_ParamRecipients.RemoveRecipient(IGH_Param recipient) => recipients.Remove(recipient);
        void GH_ParamRecipients.AddData(object value) => AddVolatile(value);
        void GH_ParamRecipients.Collect() => CollectData();

        List<Guid> GH_ParamRecipients.PendingSources
        {
            get => pendingSources;
            set => pendingSources = value;
        }
    }

    /// <summary>A component's inputs and outputs.</summary>
    public partial class GH_ComponentParamServer
    {
        readonly GH_Component owner;

        internal GH_ComponentParamServer(GH_Component owner) { this.owner = owner; }

        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();

        /// <summary>Gives every parameter the component as owner and attributes linked to the component's.</summary>
        public void RepairParamAssociations()
        {
            foreach (var param in Input.Concat(Output))
            {
                if (param is GH_DocumentObject linked) linked.m_owner = owner;
                if (owner.Attributes == null) continue;
                if (param.Attributes == null) param.Attributes = new GH_LinkedParamAttributes(param, owner.Attributes);
                else param.Attributes.Parent = owner.Attributes;
            }
            owner.Attributes?.ExpireLayout();
        }
    }

    public enum GH_ParamAccess { item, list, tree }

    /// <summary>Adds parameters to a component while it registers them.</summary>
    public abstract partial class GH_ParamManager
    {
        readonly List<IGH_Param> list;
        readonly GH_Component owner;

        internal GH_ParamManager(GH_Component owner, List<IGH_Param> list) { this.owner = owner; this.list = list; }

        public int AddParameter(IGH_Param param, string name, string nickName, string description)
        {
            if (param is GH_DocumentObject o)
            {
                o.Name = name; o.NickName = nickName; o.Description = description; o.m_owner = owner;
            }
            list.Add(param);
            return list.Count - 1;
        }

        /// <summary>A number parameter, with its one default value when given; the stand-in solves item by item whatever the access.</summary>
        public int AddNumberParameter(string name, string nickName, string description, GH_ParamAccess access, params double[] defaults)
        {
            var param = new Param_Number();
            param.SetPersistentData(defaults.Select(d => new GH_Number(d)));
            return AddParameter(param, name, nickName, description);
        }

        public int AddColourParameter(string name, string nickName, string description) =>
            AddParameter(new Param_Colour(), name, nickName, description);
    }

    public partial class GH_InputParamManager : GH_ParamManager
    {
        internal GH_InputParamManager(GH_Component owner) : base(owner, owner.Params.Input) { }
    }

    public partial class GH_OutputParamManager : GH_ParamManager
    {
        internal GH_OutputParamManager(GH_Component owner) : base(owner, owner.Params.Output) { }
    }

    /// <summary>One iteration's view of a component's inputs and outputs.</summary>
    public partial interface IGH_DataAccess
    {
        /// <summary>
        /// Grasshopper's IGH_DataAccess also has list and tree methods such as GetDataList,
        /// GetDataTree, SetDataList and SetDataTree. This stub offers item access only.
        /// </summary>
        bool GetData<T>(int index, ref T destination);
        bool SetData(int index, object data);
    }

    internal sealed class GH_DataAccess : IGH_DataAccess
    {
        readonly GH_Component component;

        internal GH_DataAccess(GH_Component component, int iteration) { this.component = component; Iteration = iteration; }

        public int Iteration { get; }

        /// <summary>
        /// Item i of the input, or its last item when the input is shorter (the longest list rules).
        /// Inputs already hold their own kind of goo (they cast what they collect), so the value is the goo or what it carries.
        /// </summary>
        public bool GetData<T>(int index, ref T destination)
        {
            var data = component.Params.Input[index].VolatileData.AllData(false).ToList();
            if (data.Count == 0) return false;
            var goo = data[Math.Min(Iteration, data.Count - 1)];
            if (goo == null) return false;
            if (goo is T same) { destination = same; return true; }
            if (!(goo.ScriptVariable() is T value)) return false;
            destination = value;
            return true;
        }

        public bool SetData(int index, object data)
        {
            if (!(component.Params.Output[index] is GH_ParamRecipients output)) return false;
            output.AddData(data);
            return true;
        }
    }

    /// <summary>A component: registers its parameters, then solves once per item of its longest input.</summary>
    public abstract partial class GH_Component : GH_ActiveObject, IGH_Component, IGH_PreviewObject
    {
        protected GH_Component(string name, string nickName, string description, string category, string subCategory)
            : base(name, nickName, description, category, subCategory)
        {
            Params = new GH_ComponentParamServer(this);
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public GH_ComponentParamServer Params { get; }
        public bool Hidden { get; set; }
        /// <summary>
        /// This is fixed at false here. Grasshopper's component works it out from its parameters
        /// and reports true when any of them can preview geometry.
        /// </summary>
        public virtual bool IsPreviewCapable => false;

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        public override void CreateAttributes()
        {
            Attributes = new GH_ComponentAttributes(this);
            Params.RepairParamAssociations();
            Attributes.PerformLayout();
        }

        public override void ClearData()
        {
            foreach (var p in Params.Input.Concat(Params.Output)) p.ClearData();
        }

        internal override IEnumerable<IGH_Param> Outputs() => Params.Output;
        internal override IEnumerable<IGH_Param> Inputs() => Params.Input;

        internal override void Compute()
        {
            ClearRuntimeMessages();
            foreach (var input in Params.Input)
            {
                ((GH_ActiveObject)input).ClearRuntimeMessages();
                ((GH_ParamRecipients)input).Collect();
            }
            foreach (var output in Params.Output) output.ClearData();
            var empty = Params.Input.FirstOrDefault(p => p.VolatileDataCount == 0);
            if (empty != null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter " + empty.NickName + " has no data.");
                return;
            }
            // The count runs over the whole flattened input rather than per branch. With inputs of
            // 3 and 5 items, for example, SolveInstance runs 5 times, and the shorter input
            // repeats its last item. Grasshopper instead runs longest-list matching within each
            // set of matching branches.
            int iterations = Params.Input.Count == 0 ? 1 : Params.Input.Max(p => p.VolatileDataCount);
            for (int i = 0; i < iterations; i++) SolveInstance(new GH_DataAccess(this, i));
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetBoolean("Hidden", Hidden);
            for (int i = 0; i < Params.Input.Count; i++) Params.Input[i].Write(writer.CreateChunk("Input", i));
            for (int i = 0; i < Params.Output.Count; i++) Params.Output[i].Write(writer.CreateChunk("Output", i));
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            if (reader.ItemExists("Hidden")) Hidden = reader.GetBoolean("Hidden");
            for (int i = 0; i < Params.Input.Count; i++) { var c = reader.FindChunk("Input", i); if (c != null) Params.Input[i].Read(c); }
            for (int i = 0; i < Params.Output.Count; i++) { var c = reader.FindChunk("Output", i); if (c != null) Params.Output[i].Read(c); }
            Params.RepairParamAssociations();
            Attributes?.PerformLayout();
            return true;
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public partial class Param_Number : GH_PersistentParam<GH_Number>
    {
        public Param_Number() : base("Number", "Num", "Holds numbers", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("3e8ca6be-fda8-4aaf-b5c0-3c54c8bb7312");
    }

    public partial class Param_Colour : GH_PersistentParam<GH_Colour>
    {
        public Param_Colour() : base("Colour", "Col", "Holds colours", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("b3f1a4c2-6d0e-4b8a-9e57-2c1d8f04a613");
    }
}

// Stand-in for the host (Grasshopper / Rhino), written from Jalvolix's calls: not the real product.
// The placeholder an archive's unknown object becomes: it keeps what was archived and writes it back.
using System;
using System.Linq;
using GH_IO.Serialization;

namespace Grasshopper.Kernel.Components
{
    /// <summary>Stands on the canvas for an object whose type this host does not have.</summary>
    public partial class GH_PlaceholderComponent : GH_Component
    {
        readonly Guid missing;
        GH_LooseChunk archived;

        public GH_PlaceholderComponent(Guid componentGuid, string name, GH_IReader archived)
            : base(name, name, "An object this host does not have", "Params", "Util")
        {
            missing = componentGuid;
            if (archived is GH_Chunk chunk)
            {
                this.archived = new GH_LooseChunk("Container");
                Copy(chunk, this.archived);
                if (chunk.ItemExists("InstanceGuid")) NewInstanceGuid(chunk.GetGuid("InstanceGuid"));
                if (chunk.ItemExists("NickName")) NickName = chunk.GetString("NickName");
            }
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object is missing: " + name);
        }

        public override Guid ComponentGuid => missing;

        protected override void RegisterInputParams(GH_InputParamManager pManager) { }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }

        protected override void SolveInstance(IGH_DataAccess DA) =>
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object is missing and cannot run.");

        /// <summary>Writes back what was archived, at its current place: the archived attributes give way to the current ones.</summary>
        public override bool Write(GH_IWriter writer)
        {
            if (archived == null) return base.Write(writer);
            if (writer is GH_Chunk target)
            {
                Copy(archived, target);
                target.Chunks.RemoveAll(c => c.Name == "Attributes");
                Attributes?.Write(target.CreateChunk("Attributes"));
            }
            return true;
        }

        static void Copy(GH_Chunk from, GH_Chunk to)
        {
            foreach (var item in from.Items)
                if (!to.Items.Any(i => i.Name == item.Name && i.Index == item.Index)) to.Items.Add(item);
            foreach (GH_Chunk chunk in from.Chunks)
            {
                var copy = (GH_Chunk)to.CreateChunk(chunk.Name, chunk.Index);
                Copy(chunk, copy);
            }
        }
    }
}

// Stand-in for the host (Grasshopper / Rhino), written from Jalvolix's calls: not the real product.
// The kernel: plug-in description, document objects, active objects and the fonts they are drawn with.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using GH_IO;
using GH_IO.Serialization;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace Grasshopper.Kernel
{
    public enum GH_LoadingInstruction { Proceed, Abort }
    public enum GH_ProfilerMode { None, ExecutionTime }
    /// <summary>
    /// Grasshopper's solution phases also include Collecting and Collected, between Blank and
    /// Computing; this stub has only the four shown.
    /// </summary>
    public enum GH_SolutionPhase { Blank, Computing, Computed, Failed }
    public enum GH_DataMapping { None, Flatten, Graft }
    /// <summary>
    /// Grasshopper also has a Remark level below Warning, which this stub lacks. Here
    /// RuntimeMessageLevel can only report Blank, Warning or Error, whichever is the highest added.
    /// </summary>
    public enum GH_RuntimeMessageLevel { Blank, Warning, Error }

    /// <summary>What a plug-in assembly says about itself.</summary>
    public abstract partial class GH_AssemblyInfo
    {
        public virtual string Name => GetType().Assembly.GetName().Name;
        public virtual string Description => "";
        public abstract Guid Id { get; }
        public virtual string AuthorName => "";
        public virtual string AuthorContact => "";
        public virtual string Version => GetType().Assembly.GetName().Version.ToString();
        public virtual Bitmap Icon => null;
        /// <summary>True only for the host's own library.</summary>
        public virtual bool IsCoreLibrary => false;
        public Assembly Assembly => GetType().Assembly;
    }

    /// <summary>Run by the host when it loads a plug-in assembly, before its objects are registered.</summary>
    public abstract partial class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }

    public partial interface IGH_InstanceDescription
    {
        string Name { get; }
        string NickName { get; set; }
        string Description { get; set; }
        string Category { get; }
        string SubCategory { get; }
    }

    public partial class GH_InstanceDescription : IGH_InstanceDescription
    {
        public GH_InstanceDescription(string name, string nickName, string description, string category, string subCategory)
        {
            Name = name; NickName = nickName; Description = description; Category = category; SubCategory = subCategory;
        }

        public string Name { get; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; }
        public string SubCategory { get; }
    }

    public partial interface IGH_DocumentObject : IGH_InstanceDescription, GH_ISerializable
    {
        Guid InstanceGuid { get; }
        Guid ComponentGuid { get; }
        IGH_Attributes Attributes { get; set; }
        Bitmap Icon_24x24 { get; }
        void CreateAttributes();
        GH_Document OnPingDocument();
        void ExpireCaches();
        bool AppendMenuItems(ToolStripDropDown menu);
    }

    public partial interface IGH_ActiveObject : IGH_DocumentObject
    {
        GH_SolutionPhase Phase { get; }
        TimeSpan ProcessorTime { get; }
        bool Locked { get; set; }
        GH_RuntimeMessageLevel RuntimeMessageLevel { get; }
        void ExpireSolution(bool recompute);
        void ClearData();
    }

    public partial interface IGH_PreviewObject
    {
        bool Hidden { get; set; }
        bool IsPreviewCapable { get; }
    }

    /// <summary>The base of everything placed on the canvas.</summary>
    public abstract partial class GH_DocumentObject : IGH_DocumentObject
    {
        Bitmap icon;
        internal GH_Document m_document;
        /// <summary>The object that owns this one (a component for its parameters), or null at the top level.</summary>
        internal GH_DocumentObject m_owner;

        protected GH_DocumentObject(string name, string nickName, string description, string category, string subCategory)
        {
            Name = name; NickName = nickName; Description = description; Category = category; SubCategory = subCategory;
        }

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public Guid InstanceGuid { get; private set; } = Guid.NewGuid();
        public abstract Guid ComponentGuid { get; }
        public IGH_Attributes Attributes { get; set; }

        public void NewInstanceGuid() => InstanceGuid = Guid.NewGuid();
        public void NewInstanceGuid(Guid id) => InstanceGuid = id;

        public abstract void CreateAttributes();

        public GH_Document OnPingDocument() => m_owner != null ? m_owner.OnPingDocument() : m_document;

        /// <summary>A generated icon: the initials of the name on a tint taken from the category.</summary>
        public virtual Bitmap Icon_24x24 => icon ?? (icon = GH_IconMaker.Initials(Name, Category));

        public virtual void ExpireCaches()
        {
            icon = null;
        }

        /// <summary>Fills the object's context menu: its name and a delete entry.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool AppendMenuItems(ToolStripDropDown menu)
        {
            // Grasshopper builds a much fuller context menu for its objects, with entries such as
            // preview, bake and help. This stub adds only a disabled entry with the nickname and a
            // Delete entry.
            menu.Items.Add(new ToolStripMenuItem(NickName) { Enabled = false });
            menu.Items.Add(new ToolStripMenuItem("Delete", null, delegate
            {
                var document = OnPingDocument();
                if (document == null) return;
                document.RemoveObjects(new List<IGH_DocumentObject> { this }, true);
                document.NewSolution(false);
                Instances.ActiveCanvas?.Invalidate();
            }));
            return true;
        }

        public virtual bool Write(GH_IWriter writer)
        {
            writer.SetGuid("InstanceGuid", InstanceGuid);
            writer.SetString("Name", Name);
            writer.SetString("NickName", NickName);
            writer.SetString("Description", Description);
            if (Attributes != null) Attributes.Write(writer.CreateChunk("Attributes"));
            return true;
        }

        public virtual bool Read(GH_IReader reader)
        {
            InstanceGuid = reader.GetGuid("InstanceGuid");
            NickName = reader.GetString("NickName");
            Description = reader.GetString("Description");
            var attributes = reader.FindChunk("Attributes");
            if (attributes != null)
            {
                if (Attributes == null) CreateAttributes();
                Attributes.Read(attributes);
            }
            return true;
        }

        public override string ToString() => NickName + " (" + Name + ")";
    }

    /// <summary>An object that takes part in solutions: it holds data, has a phase and reports problems.</summary>
    public abstract partial class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
    {
        readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();

        protected GH_ActiveObject(string name, string nickName, string description, string category, string subCategory)
            : base(name, nickName, description, category, subCategory) { }

        public GH_SolutionPhase Phase { get; internal set; }
        public TimeSpan ProcessorTime { get; internal set; }
        public bool Locked { get; set; }

        public GH_RuntimeMessageLevel RuntimeMessageLevel =>
            messages.Count == 0 ? GH_RuntimeMessageLevel.Blank : messages.Max(m => m.Key);

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) =>
            messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));

        public void ClearRuntimeMessages() => messages.Clear();

        /// <summary>Marks this object (a component for its parameters) and everything downstream as needing a new solution.</summary>
        public void ExpireSolution(bool recompute)
        {
            if (m_owner is GH_ActiveObject owner)
            {
                owner.ExpireSolution(recompute);
                return;
            }
            ExpireDownstream(new HashSet<IGH_ActiveObject>());
            if (recompute) OnPingDocument()?.NewSolution(false);
        }

        internal void ExpireDownstream(HashSet<IGH_ActiveObject> seen)
        {
            if (!seen.Add(this)) return;
            Phase = GH_SolutionPhase.Blank;
            ClearData();
            foreach (var output in Outputs())
                foreach (var recipient in output.Recipients)
                {
                    var top = (recipient as GH_DocumentObject)?.m_owner as GH_ActiveObject ?? recipient as GH_ActiveObject;
                    top?.ExpireDownstream(seen);
                }
        }

        public abstract void ClearData();

        /// <summary>The parameters whose data flows out of this object.</summary>
        internal abstract IEnumerable<IGH_Param> Outputs();

        /// <summary>The parameters that take data in from wires.</summary>
        internal abstract IEnumerable<IGH_Param> Inputs();

        /// <summary>Collects and computes this object's data for the current solution.</summary>
        internal abstract void Compute();

        /// <summary>Adds the Enabled switch after the shared entries.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            base.AppendMenuItems(menu);
            menu.Items.Add(new ToolStripMenuItem("Enabled", null, delegate
            {
                var document = OnPingDocument();
                var record = new GH_UndoRecord(Locked ? "Enable" : "Disable");
                record.AddAction(new GH_GenericObjectAction(this));
                Locked = !Locked;
                document?.UndoUtil.RecordEvent(record);
                ExpireSolution(true);
                Instances.ActiveCanvas?.Invalidate();
            }) { Checked = !Locked });
            return true;
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetBoolean("Locked", Locked);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            if (reader.ItemExists("Locked")) Locked = reader.GetBoolean("Locked");
            return true;
        }
    }

    /// <summary>Fonts the canvas draws with, and text measuring outside any paint.</summary>
    public static partial class GH_FontServer
    {
        static readonly Graphics measure = Graphics.FromImage(new Bitmap(1, 1));

        public static string FamilyStandard => FontFamily.GenericSansSerif.Name;
        public static Font Standard { get; } = NewFont(FamilyStandard, 8, FontStyle.Regular);
        public static Font StandardBold { get; } = NewFont(FamilyStandard, 8, FontStyle.Bold);

        public static Font NewFont(string family, float size, FontStyle style) => new Font(family, size, style, GraphicsUnit.Point);

        public static SizeF MeasureString(string text, Font font)
        {
            lock (measure) return measure.MeasureString(text ?? "", font);
        }

        /// <summary>The size of the text wrapped to the given width.</summary>
        public static SizeF MeasureString(string text, Font font, int width)
        {
            lock (measure) return measure.MeasureString(text ?? "", font, width);
        }
    }

    /// <summary>Makes the generated icons of objects that bring none of their own.</summary>
    internal static class GH_IconMaker
    {
        /// <summary>
        /// Grasshopper has no such maker: an object without an icon of its own shows a generic
        /// placeholder. This stub draws up to two initials of the name on a circle tinted by a hash
        /// of the category.
        /// </summary>
        internal static Bitmap Initials(string name, string category)
        {
            var words = (name ?? "?").Split(new[] { ' ', '_', '-' }, StringSplitOptions.RemoveEmptyEntries);
            string letters = words.Length == 0 ? "?" : string.Concat(words.Take(2).Select(w => char.ToUpperInvariant(w[0])));
            int hash = 17;
            foreach (char c in category ?? "") hash = hash * 31 + c;
            var tint = Color.FromArgb(255, 60 + Math.Abs(hash % 140), 60 + Math.Abs(hash / 7 % 140), 60 + Math.Abs(hash / 49 % 140));
            var bitmap = new Bitmap(24, 24);
            using (var g = Graphics.FromImage(bitmap))
            using (var fill = new SolidBrush(tint))
            using (var font = new Font(GH_FontServer.FamilyStandard, letters.Length > 1 ? 7f : 9f, FontStyle.Bold))
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.FillEllipse(fill, 1, 1, 22, 22);
                g.DrawString(letters, font, Brushes.White, new RectangleF(0, 0, 24, 24), format);
            }
            return bitmap;
        }
    }
}

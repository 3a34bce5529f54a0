// Stand-in for the host (Grasshopper / Rhino), written from Jalvolix's calls: not the real product.
// The component server: what object types the host knows, and the shared instances of the session.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;

namespace Grasshopper
{
    public delegate void CanvasCreatedEventHandler(GH_Canvas canvas);

    /// <summary>The session's editor, its canvas and the component server.</summary>
    public static partial class Instances
    {
        static GH_ComponentServer server;

        public static GH_DocumentEditor DocumentEditor { get; internal set; }
        public static GH_Canvas ActiveCanvas { get; internal set; }
        public static GH_ComponentServer ComponentServer => server ?? (server = new GH_ComponentServer());

        /// <summary>Raised once the editor has made its main canvas; plug-ins loaded before it join the editor here.</summary>
        public static event CanvasCreatedEventHandler CanvasCreated;

        internal static void OnCanvasCreated(GH_Canvas canvas) => CanvasCreated?.Invoke(canvas);
    }
}

namespace Grasshopper.Kernel
{
    /// <summary>What the host knows about one kind of object, and how to make one.</summary>
    public partial interface IGH_ObjectProxy
    {
        Guid Guid { get; }
        IGH_InstanceDescription Desc { get; }
        Bitmap Icon { get; }
        Type Type { get; }
        IGH_DocumentObject CreateInstance();
    }

    public partial class GH_ObjectProxy : IGH_ObjectProxy
    {
        /// <summary>Describes a type from one instance of it.</summary>
        public GH_ObjectProxy(IGH_DocumentObject prototype)
        {
            Type = prototype.GetType();
            Guid = prototype.ComponentGuid;
            Desc = new GH_InstanceDescription(prototype.Name, prototype.NickName, prototype.Description, prototype.Category, prototype.SubCategory);
            Icon = prototype.Icon_24x24;
        }

        public Guid Guid { get; }
        public IGH_InstanceDescription Desc { get; }
        public Bitmap Icon { get; }
        public Type Type { get; }
        public IGH_DocumentObject CreateInstance() => (IGH_DocumentObject)Activator.CreateInstance(Type);
    }

    /// <summary>The host's own library.</summary>
    internal sealed class GH_CoreLibraryInfo : GH_AssemblyInfo
    {
        public override string Name => "Grasshopper";
        public override string Description => "The stand-in host's own objects";
        public override Guid Id => new Guid("5d3c1f0e-8a27-4b6c-9e41-0f2d7a6b3c58");
        public override bool IsCoreLibrary => true;
    }

    public partial class GH_ComponentServer
    {
        readonly List<IGH_ObjectProxy> proxies = new List<IGH_ObjectProxy>();
        readonly List<GH_AssemblyInfo> libraries = new List<GH_AssemblyInfo> { new GH_CoreLibraryInfo() };

        internal GH_ComponentServer()
        {
            foreach (var type in new[]
            {
                typeof(Param_Number), typeof(Param_Colour), typeof(GH_Panel), typeof(GH_Group),
                typeof(GH_Scribble), typeof(GH_NumberSlider), typeof(GH_MultiDimensionalSlider), typeof(GH_BooleanToggle),
                typeof(GH_ButtonObject), typeof(GH_ValueList), typeof(GH_ColourSwatch), typeof(GH_GradientControl),
                typeof(GH_Markup), typeof(GH_Cluster),
            }) AddObjectType(type);
        }

        public IList<IGH_ObjectProxy> ObjectProxies => proxies.AsReadOnly();
        /// <summary>Raised when object types are added, so toolbars can show them.</summary>
        public event EventHandler ProxiesChanged;

        public IGH_ObjectProxy EmitObjectProxy(Guid id) => proxies.FirstOrDefault(p => p.Guid == id);

        public IGH_DocumentObject EmitObject(Guid id) => EmitObjectProxy(id)?.CreateInstance();

        /// <summary>Registers an object type (it needs a constructor without arguments); a later type with the same id replaces the earlier.</summary>
        public IGH_ObjectProxy AddObjectType(Type type)
        {
            if (type == null || type.IsAbstract || !typeof(IGH_DocumentObject).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null)
                throw new ArgumentException("Only concrete document objects with a constructor without arguments can be registered: " + type);
            var proxy = new GH_ObjectProxy((IGH_DocumentObject)Activator.CreateInstance(type));
            proxies.RemoveAll(p => p.Guid == proxy.Guid);
            proxies.Add(proxy);
            ProxiesChanged?.Invoke(this, EventArgs.Empty);
            return proxy;
        }

        public IGH_ObjectProxy Register<T>() where T : IGH_DocumentObject, new() => AddObjectType(typeof(T));

        /// <summary>
        /// Loads a plug-in the way the host does: its priorities run first (Abort stops the load),
        /// then its assembly info and its public object types are registered.
        /// </summary>
        public GH_LoadingInstruction LoadAssembly(Assembly assembly)
        {
            var types = assembly.GetTypes().Where(t => !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null).ToList();
            foreach (var type in types.Where(t => typeof(GH_AssemblyPriority).IsAssignableFrom(t)))
                if (((GH_AssemblyPriority)Activator.CreateInstance(type)).PriorityLoad() == GH_LoadingInstruction.Abort)
                    return GH_LoadingInstruction.Abort;
            foreach (var type in types.Where(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)))
                libraries.Add((GH_AssemblyInfo)Activator.CreateInstance(type));
            foreach (var type in types.Where(t => t.IsPublic && typeof(IGH_DocumentObject).IsAssignableFrom(t)))
                AddObjectType(type);
            return GH_LoadingInstruction.Proceed;
        }

        /// <summary>The library an object's type comes from, or null when its assembly describes none.</summary>
        public GH_AssemblyInfo FindAssemblyByObject(IGH_DocumentObject obj) =>
            obj == null ? null : libraries.FirstOrDefault(l => l.Assembly == obj.GetType().Assembly);
    }
}

// The start: a small program that does Grasshopper's part at start-up (the editor window, a
// document with a few wired objects, loading the plug-in) on the stand-in host in stubs/.
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;

namespace Jalvolix.Example
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Load();
            Application.Run(Open());
        }

        /// <summary>
        /// The editor on a document of wired objects, as Grasshopper shows a saved file; its canvas
        /// tells the plug-ins loaded before it that it is there.
        /// </summary>
        public static GH_DocumentEditor Open()
        {
            var editor = new GH_DocumentEditor();
            editor.Canvas.Document = Document();
            return editor;
        }

        /// <summary>
        /// Loads the components, then the plug-in from its file and runs its priority, as Grasshopper
        /// does before it makes its editor.
        /// </summary>
        public static GH_LoadingInstruction Load()
        {
            Instances.ComponentServer.Register<PowerOfTen>();
            Instances.ComponentServer.Register<Addition>();
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Jalvolix.dll");
            return Instances.ComponentServer.LoadAssembly(Assembly.LoadFrom(file));
        }

        public static GH_Document Document()
        {
            var document = new GH_Document();
            var number = Add(document, new Param_Number(), 40, 60);
            number.SetPersistentData(new[] { new Grasshopper.Kernel.Types.GH_Number(2) });
            var power = Add(document, new PowerOfTen(), 200, 40);
            var addition = Add(document, new Addition(), 420, 90);
            var panel = Add(document, new GH_Panel(), 640, 90);
            power.Params.Input[0].AddSource(number);
            addition.Params.Input[0].AddSource(power.Params.Output[0]);
            addition.Params.Input[1].AddSource(number);
            panel.AddSource(addition.Params.Output[0]);
            var group = new GH_Group { NickName = "Powers", Colour = Color.FromArgb(150, 170, 210, 255) };
            group.AddObject(number.InstanceGuid);
            group.AddObject(power.InstanceGuid);
            document.AddObject(group, false, 0);
            document.NewSolution(false);
            return document;
        }

        static T Add<T>(GH_Document document, T obj, float x, float y) where T : IGH_DocumentObject
        {
            obj.CreateAttributes();
            obj.Attributes.Pivot = new PointF(x, y);
            document.AddObject(obj, false, document.ObjectCount);
            return obj;
        }
    }

    /// <summary>Ten to the power of a number; its id is the catalogue's "Power of 10".</summary>
    public sealed class PowerOfTen : GH_Component
    {
        public PowerOfTen() : base("Power of 10", "10ⁿ", "Raises 10 to a number", "Maths", "Operators") { }
        public override Guid ComponentGuid => new Guid("2ebb82ef-1f90-4ac9-9a71-1fe0f4ef7044");
        protected override void RegisterInputParams(GH_InputParamManager pManager) => pManager.AddNumberParameter("Value", "V", "The exponent", GH_ParamAccess.item, 1);
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddNumberParameter("Result", "R", "10 to the power of the value", GH_ParamAccess.item);
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double value = 0;
            if (DA.GetData(0, ref value)) DA.SetData(0, Math.Pow(10, value));
        }
    }

    /// <summary>The sum of two numbers; its id is the catalogue's "Addition".</summary>
    public sealed class Addition : GH_Component
    {
        public Addition() : base("Addition", "A+B", "Adds two numbers", "Maths", "Operators") { }
        public override Guid ComponentGuid => new Guid("a0d62394-a118-422d-abb3-6af115c75b25");
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("A", "A", "First number", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("B", "B", "Second number", GH_ParamAccess.item, 0);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddNumberParameter("Result", "R", "A plus B", GH_ParamAccess.item);
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double a = 0, b = 0;
            if (DA.GetData(0, ref a) && DA.GetData(1, ref b)) DA.SetData(0, a + b);
        }
    }
}

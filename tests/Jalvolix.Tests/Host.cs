using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Jalvolix.Example;

namespace Jalvolix.Tests
{
    /// <summary>
    /// The example's editor with the plug-in loaded through the example's own path, once per run,
    /// on a data folder of the run's own.
    /// </summary>
    internal static class Host
    {
        internal static readonly string Data = Path.Combine(Path.GetTempPath(), "jalvolix-tests-" + Guid.NewGuid().ToString("N"));
        private static GH_DocumentEditor editor;
        internal static GH_LoadingInstruction Loaded { get; private set; }

        internal static GH_DocumentEditor Editor
        {
            get
            {
                if (editor != null) return editor;
                Environment.SetEnvironmentVariable("JALVOLIX_DATA", Data);
                Loaded = Program.Load();
                editor = Program.Open();
                editor.Show();
                Application.DoEvents();
                return editor;
            }
        }

        /// <summary>The example's document, fresh, on the editor's canvas.</summary>
        internal static GH_Document Fresh()
        {
            var document = Program.Document();
            Editor.Canvas.Document = document;
            Application.DoEvents();
            return document;
        }

        internal static ToolStrip Toolbar => Editor.Controls.OfType<ToolStrip>().First(t => t.Name == "Jalvolix");
    }
}

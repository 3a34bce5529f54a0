using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace Jalvolix
{
    internal static partial class ShelfRuntime
    {
        private static System.Windows.Forms.ToolStripButton cutButton;

        /// <summary>The gestures on the editor's canvas, for as long as the editor is open.</summary>
        internal static CanvasGestures Gestures { get; private set; }

        /// <summary>
        /// Publishes the saved snapping before any gesture reads it, so a restart does not run on the
        /// defaults until the options are opened; then patches the resize border.
        /// </summary>
        private static void PublishSnapping()
        {
            CanvasGestures.Snapping = Settings.Snapping;
            CanvasGestures.SnapEnabled = Settings.SnapAlign;
            CanvasGestures.CutEnabled = Settings.CutWires;
            // Install reports its own Failure on Rhino's command line.
            ResizeSnap.Install();
        }

        /// <summary>Hooks the editor's canvas, for as long as the editor is open.</summary>
        private static void JoinCanvas(GH_DocumentEditor editor, GH_Canvas canvas)
        {
            var gestures = Gestures = new CanvasGestures(canvas);
            if (editor == null) return;
            // Grasshopper unloads its plug-ins with the editor: nothing is left hooked or patched.
            editor.FormClosed += delegate
            {
                gestures.Dispose();
                Gestures = null;
                ResizeSnap.Uninstall();
            };
        }

        /// <summary>The toolbar's Cut button: Ctrl + left drag cuts wires, or is left to Grasshopper.</summary>
        private static void ToggleCut()
        {
            Settings.CutWires = !Settings.CutWires;
            CanvasGestures.CutEnabled = Settings.CutWires;
            SaveToolboxSettings();
            RefreshToolbar();
        }
    }
}

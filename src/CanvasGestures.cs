using System;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace Jalvolix
{
    /// <summary>
    /// Jalvolix's input gestures, layered over Grasshopper's canvas:
    ///
    ///   Ctrl+drag   cut the wires the stroke crosses
    ///
    ///   Plain drag  snap what you release to the centre and edges of what is around it
    /// </summary>
    internal sealed class CanvasGestures : IDisposable
    {
        private readonly GH_Canvas canvas;
        private GH_Document watchedDocument;
        /// <summary>
        /// At most one deferred repaint is queued at a time.
        /// </summary>
        private bool repaintQueued;
        private bool disposed;

        /// <summary>When off, Ctrl+drag is left to Grasshopper.</summary>
        internal static bool CutEnabled = true;

        /// <summary>Alignment snapping toggle.</summary>
        internal static bool SnapEnabled
        {
            get => SnapState.Enabled;
            set => SnapState.Enabled = value;
        }

        internal static SnapSettings Snapping
        {
            get => SnapState.Settings;
            set => SnapState.Settings = value;
        }

        internal CanvasGestures(GH_Canvas canvas)
        {
            this.canvas = canvas;
            canvas.MouseDown += Down;
            canvas.MouseUp += Up;
            canvas.KeyUp += KeyUp;
            canvas.MouseCaptureChanged += CaptureChanged;
            canvas.DocumentChanged += DocumentChanged;
            // The current document's objects are repaired at once, not only on later changes.
            WatchDocument(canvas.Document);
        }

        void DocumentChanged(GH_Canvas sender, GH_CanvasDocumentChangedEventArgs e)
        {
            WatchDocument(e.NewDocument);
        }

        void WatchDocument(GH_Document document)
        {
            // Unhooked first so the previous document no longer reaches this instance.
            if (watchedDocument != null)
                watchedDocument.ObjectsAdded -= ObjectsAdded;

            watchedDocument = document;
            // A null document leaves nothing watched; Dispose relies on this to unhook.
            if (document is null) return;

            // Objects already present never arrive through ObjectsAdded, so they are repaired
            // here.
            foreach (var item in document.Objects)
                CanvasAttributes.Repair(item);

            document.ObjectsAdded += ObjectsAdded;
            canvas.Invalidate();
        }

        void ObjectsAdded(object sender, GH_DocObjectEventArgs e)
        {
            bool repaired = false;
            // The non-short-circuiting |= repairs every object even after one has reported a
            // change.
            foreach (var item in e.Objects)
                repaired |= CanvasAttributes.Repair(item);

            if (repaired) canvas.Invalidate();
        }

        /// <summary>
        /// Repaint now, and once more after control has returned to the Windows event
        /// loop.
        /// </summary>
        void RepaintAfterInput()
        {
            if (disposed || canvas.IsDisposed) return;
            canvas.Invalidate();

            // BeginInvoke needs a window handle; without one only the immediate repaint happens.
            if (repaintQueued || !canvas.IsHandleCreated) return;
            repaintQueued = true;
            try
            {
                canvas.BeginInvoke(new Action(() =>
                {
                    // Cleared before repainting so input arriving later can queue again.
                    repaintQueued = false;
                    if (!disposed && !canvas.IsDisposed) canvas.Invalidate();
                }));
            }
            catch (InvalidOperationException)
            {
                // BeginInvoke can throw if the handle goes away after the check; clearing the flag
                // keeps later repaints possible.
                repaintQueued = false;
            }
        }

        void Up(object sender, MouseEventArgs e) => RepaintAfterInput();
        void KeyUp(object sender, KeyEventArgs e) => RepaintAfterInput();

        void CaptureChanged(object sender, EventArgs e)
        {
            // The canvas lost capture during an alignment drag: once the message pump
            // has returned, end the interaction if it is still the active one.
            var drag = canvas.ActiveInteraction as AlignInteraction;
            if (drag is null || canvas.Capture || !canvas.IsHandleCreated) return;

            try
            {
                canvas.BeginInvoke(new Action(() =>
                {
                    // Re-checked after the deferral: capture may have returned, or another
                    // interaction replaced this drag, which must then be left alone.
                    if (disposed || canvas.IsDisposed || canvas.Capture ||
                        !ReferenceEquals(canvas.ActiveInteraction, drag)) return;

                    drag.EndInterrupted();
                    canvas.ActiveInteraction = null;
                    RepaintAfterInput();
                }));
            }
            catch (InvalidOperationException) { }
        }

        void Down(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || canvas.Document is null) return;
            // Double clicks are left to Grasshopper.
            if (e.Clicks > 1) return;

            try
            {
                // The cut takes precedence; true means it claimed the press.
                if (StartCut(new GH_CanvasMouseEvent(canvas.Viewport, e), Control.ModifierKeys)) return;
                StartAlign(e);
            }
            catch (Exception problem)
            {
                // Only Jalvolix's own interactions are cleared; Grasshopper's are left in place.
                if (canvas.ActiveInteraction is CutInteraction || canvas.ActiveInteraction is AlignInteraction)
                    canvas.ActiveInteraction = null;
                Rhino.RhinoApp.WriteLine($"Jalvolix could not start that canvas gesture: {problem.Message}");
            }
        }

        /// <summary>Ctrl alone on empty canvas or a group: a stroke that cuts the wires it crosses.</summary>
        internal bool StartCut(GH_CanvasMouseEvent e, Keys modifiers)
        {
            // Exactly Ctrl: Ctrl with Shift or Alt is not a cut.
            if (!CutEnabled || modifiers != Keys.Control || canvas.Document is null) return false;
            // A press during a running cut is claimed without starting a second one.
            if (canvas.ActiveInteraction is CutInteraction) return true;

            var hit = canvas.Document.FindAttribute(e.CanvasLocation, true);
            // Empty canvas or a group starts a cut; any other object is left to Grasshopper.
            if (hit != null && !(hit.DocObject is GH_Group)) return false;

            canvas.Focus();
            canvas.ActiveInteraction = new CutInteraction(canvas, e);
            return true;
        }

        /// <summary>Its opposite: components and group windows lining up.</summary>
        void StartAlign(MouseEventArgs e)
        {
            // Ctrl and Alt drags are left to Grasshopper's own gestures.
            var modifiers = Control.ModifierKeys &
                (Keys.Shift | Keys.Control | Keys.Alt);
            if ((modifiers & (Keys.Control | Keys.Alt)) != 0) return;

            // Nothing happens without snapping, so the selection walk below is skipped
            // for a plain gesture.
            if (!SnapEnabled && !Snapping.Groups.Enabled && modifiers == Keys.None) return;
            // Exact type comparison, so only Grasshopper's own plain drag is replaced, never a
            // derived one.
            if (canvas.ActiveInteraction?.GetType() != typeof(GH_DragInteraction)) return;

            var grasshopperMoved = CanvasOperations.ExpandSelection(canvas.Document);
            if (grasshopperMoved.Count == 0) return;

            var press = new GH_CanvasMouseEvent(canvas.Viewport, e);

            var hit = canvas.Document.FindAttribute(press.CanvasLocation, true);
            // The press must land on something being moved, judged by its top-level object.
            if (hit is null || !grasshopperMoved.Contains(hit.GetTopLevel.DocObject.InstanceGuid)) return;
            // Groups follow their own toggle and components the main one; holding Shift goes on
            // regardless of either.
            if (!(hit.GetTopLevel.DocObject is GH_Group ? Snapping.Groups.Enabled : SnapEnabled) && modifiers == Keys.None) return;

            // Replace Grasshopper's drag with the aligning one.
            canvas.ActiveInteraction = null;
            canvas.ActiveInteraction = new AlignInteraction(canvas, press, grasshopperMoved);
        }

        /// <summary>Unhook from the canvas and its document.</summary>
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            canvas.DocumentChanged -= DocumentChanged;
            // Runs after DocumentChanged is unhooked, so the canvas cannot re-watch a document
            // once this has unsubscribed.
            WatchDocument(null);

            if (canvas.ActiveInteraction is CutInteraction || canvas.ActiveInteraction is AlignInteraction)
                canvas.ActiveInteraction = null;
            canvas.MouseDown -= Down;
            canvas.MouseUp -= Up;
            canvas.KeyUp -= KeyUp;
            canvas.MouseCaptureChanged -= CaptureChanged;
        }
    }
}

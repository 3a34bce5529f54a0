/*
 * Extends Grasshopper's wire drag so that a press released within a few pixels of where it started
 * leaves the wire held and following the cursor until a later left click finishes it. Completion
 * runs through Settle, which falls back to the standard connect behaviour when a modifier key is
 * down, a port is in reach, or the pointer is over another object or the owner rectangle. On empty
 * canvas it opens the ShelfRuntime palette instead. A quick second click near a port of the
 * source's own object ends the gesture without connecting and sets Handed.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Components;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;

namespace Jalvolix {
    internal sealed class ShelfWireInteraction : GH_WireInteraction {
        internal const int GripReach = 10, JoinReach = 20, ClickSlop = 6;
        /// <summary>
        /// Reach in screen pixels. NearPort divides it by zoom, so 20 at zoom 2 searches 10 canvas
        /// units and at zoom 0.5 searches 40.
        /// </summary>
        internal static float PortReach = JoinReach;
        readonly IGH_Param source; readonly bool fromInput;
        readonly RectangleF owner; readonly Point origin;
        readonly GH_Document document;
        /// <summary>
        /// Taken when the interaction is built, so DoubleClick measures elapsed time from the first
        /// press.
        /// </summary>
        readonly int pressedAt = Environment.TickCount;
        /// <summary>
        /// Settle sets done so that it runs at most once, even if mouse down and mouse up both
        /// reach it.
        /// </summary>
        bool held, settled, done;

        internal ShelfWireInteraction(GH_Canvas canvas, GH_CanvasMouseEvent e, IGH_Param source, bool fromInput, RectangleF owner) : base(canvas, e, source) {
            this.source = source; this.fromInput = fromInput; this.owner = owner;
            origin = e.ControlLocation; document = canvas.Document;
        }

        internal bool Held { get { return held; } }
        internal bool Handed { get; private set; }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) {
            // A right click abandons the drag whether or not the wire is held.
            if (e.Button == MouseButtons.Right) return GH_ObjectResponse.Release;
            if (held && e.Button == MouseButtons.Left) {
                if (DoubleClick(sender, e)) { done = true; held = false; Handed = true; return GH_ObjectResponse.Release; }
                return Settle(sender, e);
            }
            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) {
            if (!ReferenceEquals(sender.Document, document)) return GH_ObjectResponse.Release;
            if (e.Button != MouseButtons.Left) return base.RespondToMouseUp(sender, e);
            if (!settled) {
                settled = true;
                // Only the first left release can enter held mode. A release of 6 pixels or more
                // completes the drag straight away.
                if (ShelfRuntime.Distance(origin, e.ControlLocation) < ClickSlop) { held = true; return GH_ObjectResponse.Ignore; }
            }
            return Settle(sender, e);
        }

        bool DoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e) {
            bool tight = e.Clicks > 1 || (Environment.TickCount - pressedAt <= SystemInformation.DoubleClickTime &&
                Math.Abs(e.ControlLocation.X - origin.X) <= SystemInformation.DoubleClickSize.Width &&
                Math.Abs(e.ControlLocation.Y - origin.Y) <= SystemInformation.DoubleClickSize.Height);
            // Counts as a double click if the OS reports several clicks, or if the click comes
            // within the system double-click time and box of the original press. It must also land
            // near some port.
            if (!tight || !NearPort(document, e.CanvasLocation, sender.Viewport.Zoom)) return false;
            var hit = document.FindAttributeByGrip(e.CanvasLocation, false, !fromInput, fromInput, GripReach);
            var home = source.Attributes == null ? null : source.Attributes.GetTopLevel;
            // Grips are searched on the side opposite the source. Missing attributes or a grip on
            // the source's own object count as a double click.
            return hit == null || home == null || hit.GetTopLevel == null || ReferenceEquals(hit.GetTopLevel.DocObject, home.DocObject);
        }

        internal static bool NearPort(GH_Document document, PointF here, float zoom) {
            if (document == null || PortReach <= 0) return false;
            // Math.Max keeps a zero or tiny zoom from dividing by zero.
            int reach = (int)Math.Ceiling(PortReach / Math.Max(0.01f, zoom));
            return document.FindAttributeByGrip(here, false, true, true, reach) != null;
        }

        GH_ObjectResponse Settle(GH_Canvas sender, GH_CanvasMouseEvent e) {
            if (done) return GH_ObjectResponse.Release;
            done = true; held = false;
            if (!ReferenceEquals(sender.Document, document)) return GH_ObjectResponse.Release;
            // Pushes the final pointer position into the base wire before it decides whether to
            // connect.
            base.RespondToMouseMove(sender, e);
            if (Control.ModifierKeys != Keys.None) return base.RespondToMouseUp(sender, e);
            if (document.FindAttributeByGrip(e.CanvasLocation, false, !fromInput, fromInput, JoinReach) != null)
                return base.RespondToMouseUp(sender, e);
            // Groups are skipped so a drop inside a group's area still counts as empty canvas.
            bool blocked = document.FindAttribute(e.CanvasLocation, true) is IGH_Attributes hit && !(hit.DocObject is Grasshopper.Kernel.Special.GH_Group);
            if (blocked || owner.Contains(e.CanvasLocation)) return base.RespondToMouseUp(sender, e);
            var anchor = sender.PointToScreen(e.ControlLocation);
            var position = e.CanvasLocation;
            // The palette opens after this event returns, and only if the canvas is not disposed
            // and still shows the same document.
            sender.BeginInvoke(new Action(() => {
                if (!sender.IsDisposed && ReferenceEquals(sender.Document, document))
                    ShelfRuntime.ShowPalette(sender, source, fromInput, position, anchor);
            }));
            return GH_ObjectResponse.Release;
        }
    }
}

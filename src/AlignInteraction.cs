using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace Jalvolix
{
    /// <summary>
    /// Grasshopper's plain drag, replaced: the same objects follow the mouse, but the object that
    /// was grabbed lines up with what is around it, and the guide it lined up with is drawn.
    /// </summary>
    internal sealed class AlignInteraction : GH_AbstractInteraction
    {
        private readonly List<IGH_DocumentObject> moving = new List<IGH_DocumentObject>();
        private readonly List<PointF> starts = new List<PointF>();
        /// <summary>Taken before anything moves, so the one undo record puts every object back.</summary>
        private readonly List<GH_PivotAction> undo = new List<GH_PivotAction>();
        /// <summary>A group grab lines its outline up with other groups only.</summary>
        private readonly bool group;
        private readonly RectangleF grabbed;
        private readonly RectangleF[] targets;
        /// <summary>
        /// The far ends of the grabbed object's wires, each paired with the height of its own grip
        /// at the start, so a snap can make a wire run straight.
        /// </summary>
        private readonly List<PointF> ports = new List<PointF>();
        private readonly List<float> anchors = new List<float>();
        private SnapSettings used;
        private float? guideX, guideY;
        private int kindX, kindY;
        /// <summary>Set once the move is kept or put back, so Destroy does neither a second time.</summary>
        private bool done;

        internal AlignInteraction(GH_Canvas canvas, GH_CanvasMouseEvent e, HashSet<Guid> moved) : base(canvas, e)
        {
            var document = canvas.Document;
            var top = document.FindAttribute(e.CanvasLocation, true).GetTopLevel.DocObject;
            group = top is GH_Group;
            grabbed = top.Attributes.Bounds;

            // Groups have no place of their own: they follow their members.
            foreach (var obj in document.Objects)
                if (moved.Contains(obj.InstanceGuid) && !(obj is GH_Group) && obj.Attributes != null)
                {
                    moving.Add(obj);
                    starts.Add(obj.Attributes.Pivot);
                    undo.Add(new GH_PivotAction(obj));
                }

            // A group whose members move changes its outline with the drag, so it is no target.
            targets = group
                ? document.Objects.OfType<GH_Group>()
                    .Where(g => g.Attributes != null && !moved.Contains(g.InstanceGuid) && !g.ObjectsRecursive().Any(o => moved.Contains(o.InstanceGuid)))
                    .Select(g => g.Attributes.Bounds).ToArray()
                : document.Objects
                    .Where(o => o.Attributes != null && !(o is GH_Group) && !moved.Contains(o.InstanceGuid))
                    .Select(o => o.Attributes.Bounds).ToArray();

            if (!group)
            {
                // A component's wires arrive on its inputs and leave from its outputs; a floating
                // parameter is both ends at once. Those are the ports a wire can reach.
                // Wires to objects that move along keep their shape, so they pull nowhere.
                foreach (var input in Recipes.Ports(top, false))
                    foreach (var source in input.Sources.Where(s => !moved.Contains(s.Attributes.GetTopLevel.DocObject.InstanceGuid)))
                    {
                        ports.Add(source.Attributes.OutputGrip);
                        anchors.Add(input.Attributes.InputGrip.Y);
                    }
                foreach (var output in Recipes.Ports(top, true))
                    foreach (var recipient in output.Recipients.Where(r => !moved.Contains(r.Attributes.GetTopLevel.DocObject.InstanceGuid)))
                    {
                        ports.Add(recipient.Attributes.InputGrip);
                        anchors.Add(output.Attributes.OutputGrip.Y);
                    }
            }
            canvas.CanvasPostPaintObjects += Paint;
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            var offset = new PointF(e.CanvasX - CanvasPointDown.X, e.CanvasY - CanvasPointDown.Y);
            guideX = guideY = null;
            var snapping = CanvasGestures.Snapping;
            used = group ? snapping.Groups.ForDrag() : snapping;
            // Shift snaps even while the toggle is off; the toggle is read anew on every move, so
            // an Options change shows at once.
            if ((group ? snapping.Groups.Enabled : CanvasGestures.SnapEnabled) || (Control.ModifierKeys & Keys.Shift) != 0)
            {
                var box = grabbed;
                box.Offset(offset);
                var snap = AlignmentGeometry.Snap(box, targets, ports, anchors.Select(a => a + offset.Y).ToList(), used,
                                                  sender.Viewport.Zoom, out guideX, out guideY, out kindX, out kindY);
                offset = new PointF(offset.X + snap.X, offset.Y + snap.Y);
            }
            Place(offset);
            sender.Invalidate();
            return GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            Keep();
            return GH_ObjectResponse.Release;
        }

        /// <summary>Escape puts everything back where it was.</summary>
        public override GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Escape) return GH_ObjectResponse.Ignore;
            PutBack();
            return GH_ObjectResponse.Release;
        }

        /// <summary>
        /// The drag lost the mouse before its release: what was moved stays where the user last
        /// saw it, with its undo, rather than jumping back.
        /// </summary>
        internal void EndInterrupted() => Keep();

        /// <summary>Ended by anything other than a release or an interruption: the move is put back.</summary>
        public override void Destroy()
        {
            PutBack();
            m_canvas.CanvasPostPaintObjects -= Paint;
            base.Destroy();
        }

        void Place(PointF offset)
        {
            for (int i = 0; i < moving.Count; i++)
            {
                moving[i].Attributes.Pivot = new PointF(starts[i].X + offset.X, starts[i].Y + offset.Y);
                moving[i].Attributes.ExpireLayout();
            }
        }

        void Keep()
        {
            if (done) return;
            done = true;
            guideX = guideY = null;
            // A drag that ended where it began changed nothing worth an undo step.
            if (Enumerable.Range(0, moving.Count).All(i => moving[i].Attributes.Pivot == starts[i])) return;
            var record = new GH_UndoRecord(moving.Count == 1 ? "Move " + moving[0].NickName : "Move " + moving.Count + " objects");
            foreach (var action in undo) record.AddAction(action);
            m_canvas.Document?.UndoUtil.RecordEvent(record);
        }

        void PutBack()
        {
            if (done) return;
            done = true;
            guideX = guideY = null;
            Place(PointF.Empty);
            m_canvas.Invalidate();
        }

        void Paint(GH_Canvas sender)
        {
            if (used == null) return;
            if (guideX != null) ResizeSnap.Guides(sender, Guide(kindX), guideX, null);
            if (guideY != null) ResizeSnap.Guides(sender, Guide(kindY), null, guideY);
        }

        SnapGuideSettings Guide(int kind) =>
            kind == AlignmentGeometry.Port ? used.Wires : kind == AlignmentGeometry.Centre ? used.Centers : used.Edges;
    }
}

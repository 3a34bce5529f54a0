using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace Jalvolix
{
    /// <summary>
    /// The Ctrl+drag knife: every wire the stroke crosses is taken away as the stroke passes
    /// it, so the user sees what is cut while still drawing; the whole stroke is one undo.
    /// </summary>
    internal sealed class CutInteraction : GH_AbstractInteraction
    {
        private readonly List<PointF> stroke = new List<PointF>();
        private readonly GH_UndoRecord record = new GH_UndoRecord("Cut wires");
        /// <summary>Each parameter's wires are recorded once, before the first of them is cut.</summary>
        private readonly HashSet<IGH_Param> recorded = new HashSet<IGH_Param>();
        /// <summary>Set once the cut is kept or put back, so Destroy does neither a second time.</summary>
        private bool done;

        internal CutInteraction(GH_Canvas canvas, GH_CanvasMouseEvent e) : base(canvas, e)
        {
            stroke.Add(e.CanvasLocation);
            canvas.CanvasPostPaintObjects += Paint;
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            var from = stroke[stroke.Count - 1];
            stroke.Add(e.CanvasLocation);
            Cut(sender, from, e.CanvasLocation);
            sender.Invalidate();
            return GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            done = true;
            if (record.ActionCount > 0)
            {
                sender.Document.UndoUtil.RecordEvent(record);
                sender.Document.NewSolution(false);
            }
            return GH_ObjectResponse.Release;
        }

        /// <summary>Escape puts back every wire the stroke has cut so far.</summary>
        public override GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Escape) return GH_ObjectResponse.Ignore;
            PutBack();
            return GH_ObjectResponse.Release;
        }

        /// <summary>
        /// Ended without a release (the canvas changed document or dropped the gesture): the wires
        /// come back, since a cut nobody can undo must not stay.
        /// </summary>
        public override void Destroy()
        {
            PutBack();
            m_canvas.CanvasPostPaintObjects -= Paint;
            base.Destroy();
        }

        void PutBack()
        {
            if (done) return;
            done = true;
            if (record.ActionCount > 0 && m_canvas.Document != null) record.Undo(m_canvas.Document);
            m_canvas.Invalidate();
        }

        /// <summary>Cuts the wires the stroke's newest segment crosses, within two screen pixels.</summary>
        void Cut(GH_Canvas sender, PointF a, PointF b)
        {
            float tolerance = 2f / Math.Max(0.05f, sender.Viewport.Zoom);
            // Wires end on inputs: a component's inputs and floating parameters.
            var targets = sender.Document.Objects.SelectMany(ExplainCanvas.Inputs).ToList();
            foreach (var target in targets)
                foreach (var source in target.Sources.ToList())
                {
                    if (!Crossed(a, b, source.Attributes.OutputGrip, target.Attributes.InputGrip, tolerance)) continue;
                    if (recorded.Add(target)) record.AddAction(new GH_WireAction(target));
                    target.RemoveSource(source);
                    target.ExpireSolution(false);
                }
        }

        /// <summary>Whether the segment crosses the wire along the curve the canvas draws it on.</summary>
        static bool Crossed(PointF a, PointF b, PointF from, PointF to, float tolerance)
        {
            using (var path = GH_Painter.ConnectionPath(to, from, GH_WireDirection.left, GH_WireDirection.right))
            {
                path.Flatten();
                var points = path.PathPoints;
                for (int i = 1; i < points.Length; i++)
                    if (AlignmentGeometry.Crosses(a, b, points[i - 1], points[i], tolerance)) return true;
            }
            return false;
        }

        void Paint(GH_Canvas sender)
        {
            if (stroke.Count < 2) return;
            using (var pen = new Pen(Brand.Coral, 2f / Math.Max(0.05f, sender.Viewport.Zoom)) { DashStyle = DashStyle.Dash })
                sender.Graphics.DrawLines(pen, stroke.ToArray());
        }
    }
}

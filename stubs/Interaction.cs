// Stand-in for the host (Grasshopper / Rhino), written from Jalvolix's calls: not the real product.
// Interactions: what a press on the canvas starts (wiring, dragging, resizing, window selection).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace Grasshopper.GUI.Canvas
{
    public enum GH_BorderTopology { None, Left, Right, Top, Bottom, TopLeft, TopRight, BottomLeft, BottomRight }

    /// <summary>A border that resizes, named by the sides it touches: grabbed once (Setup), then solved for each mouse position.</summary>
    public partial class GH_ResizeBorder
    {
        RectangleF m_shape;
        PointF m_pivot, m_grab;
        SizeF m_limit_min, m_limit_max;

        public GH_ResizeBorder(GH_BorderTopology topology, SizeF minimum, SizeF maximum)
        {
            Topology = topology; MinimumSize = minimum; MaximumSize = maximum;
        }

        public GH_BorderTopology Topology { get; }
        public SizeF MinimumSize { get; }
        public SizeF MaximumSize { get; }

        bool MovesLeft => Topology == GH_BorderTopology.Left || Topology == GH_BorderTopology.TopLeft || Topology == GH_BorderTopology.BottomLeft;
        bool MovesRight => Topology == GH_BorderTopology.Right || Topology == GH_BorderTopology.TopRight || Topology == GH_BorderTopology.BottomRight;
        bool MovesTop => Topology == GH_BorderTopology.Top || Topology == GH_BorderTopology.TopLeft || Topology == GH_BorderTopology.TopRight;
        bool MovesBottom => Topology == GH_BorderTopology.Bottom || Topology == GH_BorderTopology.BottomLeft || Topology == GH_BorderTopology.BottomRight;

        /// <summary>The border of the box under the point, within a few screen pixels of its edges; null elsewhere.</summary>
        public static GH_ResizeBorder At(RectangleF box, PointF point, float zoom, SizeF minimum, SizeF maximum)
        {
            if (!box.Contains(point)) return null;
            float margin = 6 / Math.Max(GH_Viewport.MinimumZoom, zoom);
            bool left = point.X - box.Left < margin, right = box.Right - point.X < margin;
            bool top = point.Y - box.Top < margin, bottom = box.Bottom - point.Y < margin;
            GH_BorderTopology topology =
                top && left ? GH_BorderTopology.TopLeft : top && right ? GH_BorderTopology.TopRight
                : bottom && left ? GH_BorderTopology.BottomLeft : bottom && right ? GH_BorderTopology.BottomRight
                : left ? GH_BorderTopology.Left : right ? GH_BorderTopology.Right
                : top ? GH_BorderTopology.Top : bottom ? GH_BorderTopology.Bottom : GH_BorderTopology.None;
            return topology == GH_BorderTopology.None ? null : new GH_ResizeBorder(topology, minimum, maximum);
        }

        /// <summary>Remembers the shape, its pivot, where it was grabbed and the size limits.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(RectangleF shape, PointF pivot, PointF grab, SizeF minimum, SizeF maximum)
        {
            m_shape = shape; m_pivot = pivot; m_grab = grab;
            m_limit_min = minimum; m_limit_max = maximum;
        }

        /// <summary>The shape with the grabbed sides moved by the mouse, within the limits; the pivot moves with the top-left corner.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Solve(PointF mouse, out RectangleF shape, out PointF pivot)
        {
            float dx = mouse.X - m_grab.X, dy = mouse.Y - m_grab.Y;
            float l = m_shape.Left, t = m_shape.Top, r = m_shape.Right, b = m_shape.Bottom;
            if (MovesLeft) l = r - Clamp(r - (l + dx), m_limit_min.Width, m_limit_max.Width);
            if (MovesRight) r = l + Clamp(r + dx - l, m_limit_min.Width, m_limit_max.Width);
            if (MovesTop) t = b - Clamp(b - (t + dy), m_limit_min.Height, m_limit_max.Height);
            if (MovesBottom) b = t + Clamp(b + dy - t, m_limit_min.Height, m_limit_max.Height);
            shape = RectangleF.FromLTRB(l, t, r, b);
            pivot = new PointF(m_pivot.X + l - m_shape.Left, m_pivot.Y + t - m_shape.Top);
        }

        static float Clamp(float value, float low, float high) => Math.Max(low, Math.Min(high, value));
    }
}

namespace Grasshopper.GUI.Canvas.Interaction
{
    public partial interface IGH_MouseInteraction
    {
        GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e);
        /// <summary>Called once when the canvas lets the interaction go.</summary>
        void Destroy();
    }

    /// <summary>The base of interactions: by default a release ends it and Escape cancels it.</summary>
    public abstract partial class GH_AbstractInteraction : IGH_MouseInteraction
    {
        protected readonly GH_Canvas m_canvas;

        protected GH_AbstractInteraction(GH_Canvas canvas, GH_CanvasMouseEvent mouseEvent)
        {
            m_canvas = canvas;
            CanvasPointDown = mouseEvent.CanvasLocation;
        }

        /// <summary>Where the press that started the interaction was, in canvas units.</summary>
        public PointF CanvasPointDown { get; }

        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Release;
        public virtual GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e) =>
            e.KeyCode == Keys.Escape ? GH_ObjectResponse.Release : GH_ObjectResponse.Ignore;

        public virtual void Destroy() { }
    }

    /// <summary>Drags a wire from a parameter's grip; on release over a matching grip it connects.</summary>
    public partial class GH_WireInteraction : GH_AbstractInteraction
    {
        readonly IGH_Param source;
        readonly bool fromInput;
        PointF point;

        public GH_WireInteraction(GH_Canvas canvas, GH_CanvasMouseEvent e, IGH_Param source) : base(canvas, e)
        {
            this.source = source ?? throw new ArgumentNullException(nameof(source));
            var a = source.Attributes;
            fromInput = a.HasInputGrip && (!a.HasOutputGrip || Distance(a.InputGrip, e.CanvasLocation) < Distance(a.OutputGrip, e.CanvasLocation));
            point = e.CanvasLocation;
            canvas.CanvasPostPaintObjects += Paint;
        }

        static double Distance(PointF a, PointF b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            point = e.CanvasLocation;
            sender.Invalidate();
            return GH_ObjectResponse.Handled;
        }

        /// <summary>Connects to the grip under the mouse: alone, or added with Shift, or taken away with Ctrl. One undo.</summary>
        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            point = e.CanvasLocation;
            var document = sender.Document;
            if (document == null) return GH_ObjectResponse.Release;
            int reach = (int)Math.Ceiling(10 / Math.Max(GH_Viewport.MinimumZoom, sender.Viewport.Zoom));
            var target = document.FindAttributeByGrip(point, false, !fromInput, fromInput, reach)?.DocObject as IGH_Param;
            if (target == null || target.Attributes.GetTopLevel == source.Attributes.GetTopLevel) return GH_ObjectResponse.Release;
            IGH_Param destination = fromInput ? source : target, upstream = fromInput ? target : source;
            var record = new GH_UndoRecord("Wire");
            record.AddAction(new GH_WireAction(destination));
            var keys = Control.ModifierKeys;
            if ((keys & Keys.Control) != 0) destination.RemoveSource(upstream);
            else
            {
                if ((keys & Keys.Shift) == 0) destination.RemoveAllSources();
                destination.AddSource(upstream);
            }
            document.UndoUtil.RecordEvent(record);
            destination.ExpireSolution(true);
            return GH_ObjectResponse.Release;
        }

        public override void Destroy()
        {
            m_canvas.CanvasPostPaintObjects -= Paint;
            base.Destroy();
        }

        void Paint(GH_Canvas sender)
        {
            var a = source.Attributes;
            if (a == null) return;
            using (var path = fromInput ? GH_Painter.ConnectionPath(a.InputGrip, point, GH_WireDirection.left, GH_WireDirection.right)
                : GH_Painter.ConnectionPath(point, a.OutputGrip, GH_WireDirection.left, GH_WireDirection.right))
            using (var pen = new Pen(GH_Skin.wire_default, 2) { DashStyle = DashStyle.Dash })
                sender.Graphics.DrawPath(pen, path);
        }
    }

    /// <summary>Moves the selection (with the members of selected groups) with the mouse. One undo.</summary>
    public partial class GH_DragInteraction : GH_AbstractInteraction
    {
        readonly List<IGH_DocumentObject> moving;
        readonly List<PointF> starts;
        readonly List<GH_PivotAction> undo;
        bool moved;

        public GH_DragInteraction(GH_Canvas canvas, GH_CanvasMouseEvent e) : base(canvas, e)
        {
            var document = canvas.Document;
            var chosen = document.SelectedObjects();
            moving = chosen.Where(o => !(o is GH_Group))
                .Concat(chosen.OfType<GH_Group>().SelectMany(g => g.ObjectsRecursive()).Where(o => !(o is GH_Group)))
                .Where(o => o.Attributes != null).Distinct().ToList();
            starts = moving.Select(o => o.Attributes.Pivot).ToList();
            undo = moving.Select(o => new GH_PivotAction(o)).ToList();
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            float dx = e.CanvasX - CanvasPointDown.X, dy = e.CanvasY - CanvasPointDown.Y;
            moved |= dx != 0 || dy != 0;
            for (int i = 0; i < moving.Count; i++) moving[i].Attributes.Pivot = new PointF(starts[i].X + dx, starts[i].Y + dy);
            sender.Invalidate();
            return GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (moved && moving.Count > 0)
            {
                var record = new GH_UndoRecord(moving.Count == 1 ? "Move " + moving[0].NickName : "Move " + moving.Count + " objects");
                foreach (var action in undo) record.AddAction(action);
                sender.Document?.UndoUtil.RecordEvent(record);
            }
            return GH_ObjectResponse.Release;
        }

        /// <summary>Escape puts everything back where it was.</summary>
        public override GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Escape) return GH_ObjectResponse.Ignore;
            for (int i = 0; i < moving.Count; i++) moving[i].Attributes.Pivot = starts[i];
            moved = false;
            return GH_ObjectResponse.Release;
        }
    }

    /// <summary>Resizes an object by the border it was grabbed at. One undo.</summary>
    public partial class GH_ResizeObjectInteraction : GH_AbstractInteraction
    {
        readonly IGH_Attributes target;
        readonly GH_ResizeBorder border;
        readonly GH_GenericObjectAction undo;
        readonly RectangleF start;

        public GH_ResizeObjectInteraction(GH_Canvas canvas, GH_CanvasMouseEvent e, IGH_Attributes target, GH_ResizeBorder border) : base(canvas, e)
        {
            this.target = target;
            this.border = border;
            start = target.Bounds;
            undo = new GH_GenericObjectAction(target.DocObject);
            border.Setup(target.Bounds, target.Pivot, e.CanvasLocation, border.MinimumSize, border.MaximumSize);
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            border.Solve(e.CanvasLocation, out RectangleF shape, out PointF pivot);
            target.Bounds = shape;
            target.Pivot = pivot;
            sender.Invalidate();
            return GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (target.Bounds != start)
            {
                var record = new GH_UndoRecord("Resize " + target.DocObject.NickName);
                record.AddAction(undo);
                sender.Document?.UndoUtil.RecordEvent(record);
            }
            return GH_ObjectResponse.Release;
        }
    }

    /// <summary>Selects the objects that lie wholly inside the dragged window.</summary>
    public partial class GH_WindowSelectInteraction : GH_AbstractInteraction
    {
        PointF corner;

        public GH_WindowSelectInteraction(GH_Canvas canvas, GH_CanvasMouseEvent e) : base(canvas, e)
        {
            corner = e.CanvasLocation;
            canvas.CanvasPostPaintObjects += Paint;
        }

        RectangleF Window => RectangleF.FromLTRB(Math.Min(CanvasPointDown.X, corner.X), Math.Min(CanvasPointDown.Y, corner.Y),
            Math.Max(CanvasPointDown.X, corner.X), Math.Max(CanvasPointDown.Y, corner.Y));

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            corner = e.CanvasLocation;
            sender.Invalidate();
            return GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            corner = e.CanvasLocation;
            var window = Window;
            if (sender.Document != null && window.Width > 0 && window.Height > 0)
                foreach (var obj in sender.Document.Objects)
                    if (obj.Attributes != null && window.Contains(obj.Attributes.Bounds)) obj.Attributes.Selected = true;
            return GH_ObjectResponse.Release;
        }

        public override void Destroy()
        {
            m_canvas.CanvasPostPaintObjects -= Paint;
            base.Destroy();
        }

        void Paint(GH_Canvas sender)
        {
            var window = Window;
            using (var pen = new Pen(Color.Black, 1 / sender.Viewport.Zoom) { DashStyle = DashStyle.Dash })
                sender.Graphics.DrawRectangle(pen, window.X, window.Y, window.Width, window.Height);
        }
    }
}

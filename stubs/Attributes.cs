// Stand-in for the host (Grasshopper / Rhino), written from Jalvolix's calls: not the real product.
// Attributes: where an object sits on the canvas, its bounds, grips and how it is drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.Kernel
{
    public partial interface IGH_Attributes
    {
        IGH_DocumentObject DocObject { get; }
        IGH_Attributes Parent { get; set; }
        IGH_Attributes GetTopLevel { get; }
        RectangleF Bounds { get; set; }
        PointF Pivot { get; set; }
        bool Selected { get; set; }
        bool HasInputGrip { get; }
        bool HasOutputGrip { get; }
        PointF InputGrip { get; }
        PointF OutputGrip { get; }
        void ExpireLayout();
        void PerformLayout();
        /// <summary>Draws the object in canvas units.</summary>
        void Render(GH_Canvas canvas, Graphics graphics);
        /// <summary>The resize border under the point, for objects that can be resized; null elsewhere.</summary>
        GH_ResizeBorder ResizeBorderAt(PointF point, float zoom);
        bool Write(GH_IWriter writer);
        bool Read(GH_IReader reader);
    }

    /// <summary>The shared part of all attributes: owner, parent, pivot, bounds and selection.</summary>
    public abstract partial class GH_Attributes<T> : IGH_Attributes where T : class, IGH_DocumentObject
    {
        protected RectangleF m_bounds;
        protected PointF m_pivot;
        bool selected;
        bool expired = true;

        protected GH_Attributes(T owner) { Owner = owner; }

        public T Owner { get; }
        public IGH_DocumentObject DocObject => Owner;
        public IGH_Attributes Parent { get; set; }
        public IGH_Attributes GetTopLevel => Parent == null ? this : Parent.GetTopLevel;
        public bool IsTopLevel => Parent == null;

        public virtual RectangleF Bounds
        {
            get => m_bounds;
            set => m_bounds = value;
        }

        /// <summary>The top-left anchor; moving it lays the object out again at once.</summary>
        public virtual PointF Pivot
        {
            get => m_pivot;
            set
            {
                m_pivot = value;
                PerformLayout();
            }
        }

        /// <summary>Child attributes share their top-level object's selection.</summary>
        public bool Selected
        {
            get => Parent != null ? Parent.Selected : selected;
            set
            {
                if (Parent != null) Parent.Selected = value;
                else selected = value;
            }
        }

        public virtual bool HasInputGrip => false;
        public virtual bool HasOutputGrip => false;
        public virtual PointF InputGrip => new PointF(Bounds.Left, Bounds.Top + Bounds.Height / 2);
        public virtual PointF OutputGrip => new PointF(Bounds.Right, Bounds.Top + Bounds.Height / 2);
        internal bool LayoutExpired => expired;

        public void ExpireLayout() => expired = true;

        public void PerformLayout()
        {
            Layout();
            expired = false;
        }

        /// <summary>Works out the bounds (and those of any children) from the pivot and content.</summary>
        protected abstract void Layout();

        public abstract void Render(GH_Canvas canvas, Graphics graphics);

        public virtual GH_ResizeBorder ResizeBorderAt(PointF point, float zoom) => null;

        public virtual bool Write(GH_IWriter writer)
        {
            writer.SetDrawingPointF("Pivot", Pivot);
            writer.SetDrawingRectangleF("Bounds", Bounds);
            writer.SetBoolean("Selected", IsTopLevel && Selected);
            return true;
        }

        public virtual bool Read(GH_IReader reader)
        {
            m_bounds = reader.GetDrawingRectangleF("Bounds");
            Pivot = reader.GetDrawingPointF("Pivot");
            if (IsTopLevel) Selected = reader.GetBoolean("Selected");
            return true;
        }

        /// <summary>The grip circles, drawn where wires attach.</summary>
        protected void RenderGrips(Graphics graphics, GH_PaletteStyle style)
        {
            using (var fill = new SolidBrush(Color.White))
            using (var edge = new Pen(style.Edge, 1))
            {
                if (HasInputGrip) Circle(graphics, fill, edge, InputGrip);
                if (HasOutputGrip) Circle(graphics, fill, edge, OutputGrip);
            }
        }

        static void Circle(Graphics g, Brush fill, Pen edge, PointF at)
        {
            g.FillEllipse(fill, at.X - 3, at.Y - 3, 6, 6);
            g.DrawEllipse(edge, at.X - 3, at.Y - 3, 6, 6);
        }

        protected static void Text(Graphics graphics, string text, Font font, Color colour, RectangleF box, StringAlignment horizontal)
        {
            using (var brush = new SolidBrush(colour))
            using (var format = new StringFormat { Alignment = horizontal, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter })
                graphics.DrawString(text ?? "", font, brush, box, format);
        }
    }
}

namespace Grasshopper.Kernel.Attributes
{
    /// <summary>A component: inputs on the left, its icon and name in the middle, outputs on the right.</summary>
    public partial class GH_ComponentAttributes : GH_Attributes<IGH_Component>
    {
        protected const float Row = 20, Pad = 4;

        public GH_ComponentAttributes(IGH_Component owner) : base(owner) { }

        /// <summary>The middle part between the input and output columns.</summary>
        public RectangleF ContentBox { get; private set; }

        protected virtual float BodyWidth =>
            Math.Max(24, GH_FontServer.MeasureString(GH_Canvas.Shown(Owner), GH_FontServer.StandardBold).Width) + 2 * Pad;

        protected override void Layout()
        {
            var font = GH_FontServer.Standard;
            var inputs = Owner.Params.Input;
            var outputs = Owner.Params.Output;
            float Column(List<IGH_Param> list) =>
                list.Count == 0 ? 0 : Math.Max(14, list.Max(p => GH_FontServer.MeasureString(GH_Canvas.Shown(p), font).Width) + 2 * Pad);
            float inWidth = Column(inputs), outWidth = Column(outputs), body = BodyWidth;
            int rows = Math.Max(1, Math.Max(inputs.Count, outputs.Count));
            float height = Math.Max(rows * Row, 24 + 14 + 2 * Pad);
            m_bounds = new RectangleF(Pivot.X, Pivot.Y, inWidth + body + outWidth, height);
            ContentBox = new RectangleF(Pivot.X + inWidth, Pivot.Y, body, height);
            for (int i = 0; i < inputs.Count; i++)
                if (inputs[i].Attributes != null)
                    inputs[i].Attributes.Bounds = new RectangleF(Pivot.X, Pivot.Y + i * height / inputs.Count, inWidth, height / inputs.Count);
            for (int i = 0; i < outputs.Count; i++)
                if (outputs[i].Attributes != null)
                    outputs[i].Attributes.Bounds = new RectangleF(ContentBox.Right, Pivot.Y + i * height / outputs.Count, outWidth, height / outputs.Count);
        }

        public override void Render(GH_Canvas canvas, Graphics graphics)
        {
            if (LayoutExpired) PerformLayout();
            var style = GH_Skin.StyleFor(Owner, Selected, false);
            GH_CapsuleRenderEngine.RenderCapsule(graphics, Bounds, style);
            using (var line = new Pen(Color.FromArgb(80, style.Edge)))
            {
                if (Owner.Params.Input.Count > 0) graphics.DrawLine(line, ContentBox.Left, Bounds.Top + 2, ContentBox.Left, Bounds.Bottom - 2);
                if (Owner.Params.Output.Count > 0) graphics.DrawLine(line, ContentBox.Right, Bounds.Top + 2, ContentBox.Right, Bounds.Bottom - 2);
            }
            foreach (var p in Owner.Params.Input.Concat(Owner.Params.Output))
                if (p.Attributes != null)
                {
                    Text(graphics, GH_Canvas.Shown(p), GH_FontServer.Standard, style.Text, p.Attributes.Bounds, StringAlignment.Center);
                    p.Attributes.Render(canvas, graphics);
                }
            RenderContent(graphics, ContentBox, style);
        }

        /// <summary>The middle part: the icon above the nickname.</summary>
        protected virtual void RenderContent(Graphics graphics, RectangleF box, GH_PaletteStyle style)
        {
            var icon = new RectangleF(box.Left, box.Top + Pad, box.Width, 24);
            GH_CapsuleRenderEngine.RenderIcon(graphics, Owner.Icon_24x24, icon, 24, 24);
            Text(graphics, GH_Canvas.Shown(Owner), GH_FontServer.StandardBold, style.Text,
                new RectangleF(box.Left, icon.Bottom, box.Width, box.Bottom - icon.Bottom), StringAlignment.Center);
        }
    }

    /// <summary>A parameter owned by a component: laid out by the component, drawn as its grip.</summary>
    public partial class GH_LinkedParamAttributes : GH_Attributes<IGH_Param>
    {
        public GH_LinkedParamAttributes(IGH_Param owner, IGH_Attributes parent) : base(owner) { Parent = parent; }

        bool IsInput => Parent?.DocObject is IGH_Component c && c.Params.Input.Contains(Owner);
        public override bool HasInputGrip => IsInput;
        public override bool HasOutputGrip => !IsInput;
        public override PointF Pivot
        {
            get => Bounds.Location;
            set => Parent?.PerformLayout();
        }

        /// <summary>The component lays its parameters out; asking a parameter asks its component.</summary>
        protected override void Layout() => Parent?.PerformLayout();

        public override void Render(GH_Canvas canvas, Graphics graphics) =>
            RenderGrips(graphics, GH_Skin.StyleFor(Parent?.DocObject ?? Owner, Selected, false));
    }

    /// <summary>A parameter on its own: a box with its label and a grip on either side.</summary>
    public partial class GH_FloatingParamAttributes : GH_Attributes<IGH_Param>
    {
        protected const float Pad = 6;

        public GH_FloatingParamAttributes(IGH_Param owner) : base(owner) { }

        public override bool HasInputGrip => true;
        public override bool HasOutputGrip => true;

        /// <summary>The text written in the box.</summary>
        protected virtual string Label => GH_Canvas.Shown(Owner);

        protected virtual SizeF ContentSize
        {
            get
            {
                var size = GH_FontServer.MeasureString(Label, GH_FontServer.Standard);
                return new SizeF(Math.Max(50, size.Width + 2 * Pad), 20);
            }
        }

        protected override void Layout() => m_bounds = new RectangleF(Pivot, ContentSize);

        public override void Render(GH_Canvas canvas, Graphics graphics)
        {
            if (LayoutExpired) PerformLayout();
            var style = GH_Skin.StyleFor(Owner, Selected, true);
            GH_CapsuleRenderEngine.RenderCapsule(graphics, Bounds, style);
            RenderContent(graphics, Bounds, style);
            RenderGrips(graphics, style);
        }

        protected virtual void RenderContent(Graphics graphics, RectangleF box, GH_PaletteStyle style) =>
            Text(graphics, Label, GH_FontServer.Standard, style.Text, box, StringAlignment.Center);
    }
}

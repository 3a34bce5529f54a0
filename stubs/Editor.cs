// Stand-in for the host (Grasshopper / Rhino), written from Jalvolix's calls: not the real product.
// The editor window: main menu, the component ribbon and the canvas.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Ribbon;
using Grasshopper.Kernel;

namespace Grasshopper.GUI
{
    /// <summary>A label with an icon, as the host's popups list objects.</summary>
    public partial class GH_Label : Label
    {
        public GH_Label()
        {
            AutoSize = false;
            Height = 28;
            ImageAlign = ContentAlignment.MiddleLeft;
            TextAlign = ContentAlignment.MiddleLeft;
            Padding = new Padding(28, 0, 4, 0);
        }
    }

    /// <summary>The editor: a window holding the menu, the ribbon and the canvas.</summary>
    public partial class GH_DocumentEditor : Form
    {
        public GH_DocumentEditor()
        {
            Text = "Grasshopper (stand-in)";
            ClientSize = new Size(1100, 720);
            Canvas = new GH_Canvas { Dock = DockStyle.Fill };
            Ribbon = new GH_Ribbon(Canvas) { Dock = DockStyle.Top };
            MainMenuStrip = new MenuStrip { Dock = DockStyle.Top };
            BuildMenu();
            Controls.Add(Canvas);
            Controls.Add(Ribbon);
            Controls.Add(MainMenuStrip);
            Instances.DocumentEditor = this;
            Instances.ActiveCanvas = Canvas;
            FormClosed += (sender, e) =>
            {
                if (Instances.DocumentEditor == this) Instances.DocumentEditor = null;
                if (Instances.ActiveCanvas == Canvas) Instances.ActiveCanvas = null;
            };
            Instances.OnCanvasCreated(Canvas);
        }

        public GH_Canvas Canvas { get; }
        public GH_Ribbon Ribbon { get; }

        /// <summary>
        /// Only File, Edit and View menus are built here, each with a few commands; Grasshopper's
        /// own editor menu also has Display, Solution and Help menus, and its File menu has open
        /// and save commands, none of which exist in this stub.
        /// </summary>
        void BuildMenu()
        {
            var file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add(new ToolStripMenuItem("&New document", null, delegate { Canvas.Document = new GH_Document(); }, Keys.Control | Keys.N));
            file.DropDownItems.Add(new ToolStripMenuItem("&Close document", null, delegate { Canvas.Document = null; }));
            file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add(new ToolStripMenuItem("E&xit", null, delegate { Close(); }));

            var edit = new ToolStripMenuItem("&Edit");
            var undo = new ToolStripMenuItem("&Undo", null, delegate { Canvas.Document?.UndoServer.Undo(); Canvas.Invalidate(); }, Keys.Control | Keys.Z);
            var redo = new ToolStripMenuItem("&Redo", null, delegate { Canvas.Document?.UndoServer.Redo(); Canvas.Invalidate(); }, Keys.Control | Keys.Y);
            edit.DropDownOpening += delegate
            {
                var server = Canvas.Document?.UndoServer;
                undo.Enabled = server != null && server.UndoCount > 0;
                redo.Enabled = server != null && server.RedoCount > 0;
                undo.Text = undo.Enabled ? "&Undo " + server.UndoNames.First() : "&Undo";
                redo.Text = redo.Enabled ? "&Redo " + server.RedoNames.First() : "&Redo";
            };
            edit.DropDownItems.Add(undo);
            edit.DropDownItems.Add(redo);
            edit.DropDownItems.Add(new ToolStripSeparator());
            edit.DropDownItems.Add(new ToolStripMenuItem("Select &all", null, delegate { Canvas.Document?.SelectAll(); Canvas.Invalidate(); }));
            edit.DropDownItems.Add(new ToolStripMenuItem("&Delete selection", null, delegate
            {
                var document = Canvas.Document;
                if (document == null) return;
                document.RemoveObjects(document.SelectedObjects(), true);
                document.NewSolution(false);
            }));

            var view = new ToolStripMenuItem("&View");
            view.DropDownItems.Add(new ToolStripMenuItem("&Zoom to everything", null, delegate
            {
                var document = Canvas.Document;
                if (document == null) return;
                Canvas.Viewport.Focus(document.Objects.Select(o => o.Attributes));
                Canvas.Invalidate();
            }));
            MainMenuStrip.Items.AddRange(new ToolStripItem[] { file, edit, view });
        }
    }
}

namespace Grasshopper.GUI.Ribbon
{
    /// <summary>One object type on the ribbon: its icon, placed on the canvas when clicked.</summary>
    public partial class GH_RibbonItem
    {
        public GH_RibbonItem(IGH_ObjectProxy proxy) { Proxy = proxy; }

        public IGH_ObjectProxy Proxy { get; }
        public bool Visible { get; set; } = true;
        public Rectangle ContentRegion { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RenderItem(Graphics graphics)
        {
            if (!Visible || Proxy.Icon == null) return;
            graphics.DrawImage(Proxy.Icon, ContentRegion);
        }
    }

    /// <summary>A ribbon tab: one category of objects.</summary>
    public partial class GH_RibbonTab
    {
        public GH_RibbonTab(string name) { Name = name; }

        public string Name { get; }
        public List<GH_RibbonItem> Items { get; } = new List<GH_RibbonItem>();
        public Rectangle Region { get; set; }
        public Image Icon => Items.FirstOrDefault()?.Proxy.Icon;

        /// <summary>The tab's handle: its icon and name in the given text colour.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DrawTabGrip(Graphics graphics, Color text, Rectangle box)
        {
            var iconBox = new RectangleF(box.Left + 2, box.Top + 1, 26, box.Height - 2);
            GH_GraphicsUtil.RenderIcon(graphics, iconBox, Icon);
            using (var ink = new SolidBrush(text))
            using (var format = new StringFormat { LineAlignment = StringAlignment.Center })
                graphics.DrawString(Name, SystemFonts.MenuFont, ink, new RectangleF(iconBox.Right + 2, box.Top, box.Right - iconBox.Right - 2, box.Height), format);
        }
    }

    /// <summary>The ribbon: a tab per category of the component server, and the active tab's objects.</summary>
    public partial class GH_Ribbon : Control
    {
        const int TabHeight = 28, ItemSize = 24, ItemGap = 6;
        readonly GH_Canvas canvas;
        readonly List<GH_RibbonTab> tabs = new List<GH_RibbonTab>();
        GH_RibbonTab active;
        bool stale = true;
        Rectangle more;

        public GH_Ribbon(GH_Canvas canvas)
        {
            this.canvas = canvas;
            Height = TabHeight + ItemSize + 2 * ItemGap;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            Instances.ComponentServer.ProxiesChanged += (sender, e) => { stale = true; Invalidate(); };
        }

        public IList<GH_RibbonTab> Tabs
        {
            get
            {
                if (stale) Rebuild();
                return tabs.AsReadOnly();
            }
        }

        public GH_RibbonTab ActiveTab => Tabs.Contains(active) ? active : tabs.FirstOrDefault();

        void Rebuild()
        {
            stale = false;
            string current = active?.Name;
            tabs.Clear();
            // In this stub the tabs are simply sorted by category name, so their order is
            // alphabetical; Grasshopper's ribbon does not order its tabs alphabetically (Params
            // comes first, then Maths, Sets and so on).
            foreach (var category in Instances.ComponentServer.ObjectProxies.GroupBy(p => p.Desc.Category ?? "").OrderBy(g => g.Key))
            {
                var tab = new GH_RibbonTab(category.Key);
                tab.Items.AddRange(category.OrderBy(p => p.Desc.SubCategory).ThenBy(p => p.Desc.Name).Select(p => new GH_RibbonItem(p)));
                tabs.Add(tab);
            }
            active = tabs.FirstOrDefault(t => t.Name == current) ?? tabs.FirstOrDefault();
            int x = 4;
            using (var g = CreateGraphics())
                foreach (var tab in tabs)
                {
                    int width = 34 + (int)Math.Ceiling(g.MeasureString(tab.Name, SystemFonts.MenuFont).Width);
                    tab.Region = new Rectangle(x, 0, width, TabHeight);
                    x += width + 2;
                }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            var shown = ActiveTab;
            g.Clear(BackColor);
            foreach (var tab in Tabs)
            {
                if (tab == shown)
                    using (var lit = new SolidBrush(ControlPaint.Light(BackColor, 0.6f))) g.FillRectangle(lit, tab.Region);
                tab.DrawTabGrip(g, tab == shown ? SystemColors.WindowText : SystemColors.GrayText, tab.Region);
            }
            if (shown == null) return;
            int x = ItemGap;
            // In this stub all of a tab's items are drawn in one row, and any that would pass the
            // right edge are hidden behind the single ▾ button; Grasshopper's ribbon instead
            // splits each tab into panels by subcategory, and each panel has its own dropdown.
            foreach (var item in shown.Items)
            {
                item.ContentRegion = new Rectangle(x, TabHeight + ItemGap, ItemSize, ItemSize);
                item.Visible = item.ContentRegion.Right < Width - 30;
                item.RenderItem(g);
                x += ItemSize + ItemGap;
            }
            more = new Rectangle(Width - 26, TabHeight + ItemGap, 20, ItemSize);
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            using (var ink = new SolidBrush(ForeColor))
                g.DrawString("▾", Font, ink, more, format);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            var tab = Tabs.FirstOrDefault(t => t.Region.Contains(e.Location));
            if (tab != null)
            {
                active = tab;
                Invalidate();
                return;
            }
            var shown = ActiveTab;
            if (shown == null) return;
            if (more.Contains(e.Location))
            {
                var dropdown = new GH_RibbonDropdown(shown, canvas) { Location = PointToScreen(new Point(more.Left - 200, more.Bottom)) };
                dropdown.Show(FindForm());
                return;
            }
            var item = shown.Items.FirstOrDefault(i => i.Visible && i.ContentRegion.Contains(e.Location));
            if (item != null) PlaceAtCentre(canvas, item.Proxy);
        }

        /// <summary>Puts a new object of the proxy's type in the middle of the canvas's view.</summary>
        internal static void PlaceAtCentre(GH_Canvas canvas, IGH_ObjectProxy proxy)
        {
            var view = canvas.Viewport.VisibleRegion;
            canvas.PlaceObject(proxy.Guid, new PointF(view.Left + view.Width / 2, view.Top + view.Height / 2));
        }
    }

    /// <summary>A popup listing every object of a ribbon tab, with its name.</summary>
    public partial class GH_RibbonDropdown : Form
    {
        readonly GH_RibbonTab tab;
        readonly GH_Canvas canvas;
        readonly FlowLayoutPanel list = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoScroll = true, WrapContents = false };

        public GH_RibbonDropdown(GH_RibbonTab tab, GH_Canvas canvas)
        {
            this.tab = tab;
            this.canvas = canvas;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Text = tab.Name;
            Controls.Add(list);
            Load += GH_RibbonPanelDropdown_Load;
            Deactivate += (sender, e) => Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void GH_RibbonPanelDropdown_Load(object sender, EventArgs e)
        {
            foreach (var item in tab.Items)
            {
                var proxy = item.Proxy;
                var label = new GH_Label { Text = proxy.Desc.Name, Image = proxy.Icon, Width = 220 };
                label.Click += delegate
                {
                    GH_Ribbon.PlaceAtCentre(canvas, proxy);
                    Close();
                };
                list.Controls.Add(label);
            }
            ClientSize = new Size(240, Math.Min(400, tab.Items.Count * 30 + 8));
        }
    }
}

namespace Grasshopper.GUI.Canvas
{
    /// <summary>The search popup a double click on empty canvas opens: pick an object type to place there.</summary>
    public partial class GH_PopupSearchDialog : Form
    {
        readonly GH_Canvas canvas;
        readonly PointF place;
        readonly TextBox search = new TextBox { Dock = DockStyle.Top };
        readonly ListBox found = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };

        public GH_PopupSearchDialog(GH_Canvas canvas, PointF canvasPoint)
        {
            this.canvas = canvas;
            place = canvasPoint;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(240, 200);
            Controls.Add(found);
            Controls.Add(search);
            Load += GH_PopupSearchDialog_Load;
            Deactivate += (sender, e) => Close();
            search.TextChanged += (sender, e) => Fill();
            search.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Enter) Pick();
                else if (e.KeyCode == Keys.Escape) Close();
                else if (e.KeyCode == Keys.Down && found.SelectedIndex < found.Items.Count - 1) found.SelectedIndex++;
                else if (e.KeyCode == Keys.Up && found.SelectedIndex > 0) found.SelectedIndex--;
            };
            found.DoubleClick += (sender, e) => Pick();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void GH_PopupSearchDialog_Load(object sender, EventArgs e)
        {
            Location = canvas.PointToScreen(Point.Round(canvas.Viewport.CanvasToControl(place)));
            Fill();
            search.Focus();
        }

        void Fill()
        {
            string typed = search.Text.Trim();
            found.BeginUpdate();
            found.Items.Clear();
            foreach (var proxy in Instances.ComponentServer.ObjectProxies
                .Where(p => typed.Length == 0 || (p.Desc.Name + " " + p.Desc.NickName).IndexOf(typed, StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(p => p.Desc.Name))
                found.Items.Add(new Entry(proxy));
            if (found.Items.Count > 0) found.SelectedIndex = 0;
            found.EndUpdate();
        }

        void Pick()
        {
            if (found.SelectedItem is Entry entry) canvas.PlaceObject(entry.Proxy.Guid, place);
            Close();
        }

        sealed class Entry
        {
            internal Entry(IGH_ObjectProxy proxy) { Proxy = proxy; }
            internal IGH_ObjectProxy Proxy { get; }
            public override string ToString() => Proxy.Desc.Name + " (" + Proxy.Desc.NickName + ")";
        }
    }
}

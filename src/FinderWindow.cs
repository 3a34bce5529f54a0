using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Jalvolix
{
    /// <summary>
    /// The finder: a small window over the editor that lists the document's components and
    /// parameters by a search, by name, time or data weight, and shows the chosen one on the
    /// canvas. It reads the canvas's document at every refresh, so it follows the editor when
    /// another document is opened.
    /// </summary>
    internal sealed class FinderWindow : Form
    {
        private static FinderWindow open;
        private readonly GH_Canvas canvas;
        private readonly SearchBox search = new SearchBox { Hint = "Name, nickname or category…", Dock = DockStyle.Fill, Margin = new Padding(0, 0, 8, 0) };
        private readonly ComboBox order = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 128, Margin = new Padding(0), AccessibleName = "Order" };
        private readonly ListView list = new ListView
        {
            View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false,
            HeaderStyle = ColumnHeaderStyle.Nonclickable, Dock = DockStyle.Fill, AccessibleName = "Objects"
        };
        private readonly Label status = new Label
        {
            Dock = DockStyle.Bottom, Height = 26, TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true,
            UseMnemonic = false, Padding = new Padding(10, 0, 10, 0)
        };

        /// <summary>The document the rows were read from, so a row is only shown on that one.</summary>
        private GH_Document shown;

        /// <summary>
        /// The sizes measured when "heaviest" was last chosen: typing reuses them instead of writing
        /// every object again, and FinderEntry drops any whose object has since been replaced.
        /// </summary>
        private Dictionary<Guid, FinderEntry> measured;

        private FinderWindow(GH_Canvas canvas)
        {
            this.canvas = canvas;
            Ui.Style(this, "Jalvolix · Find", Ui.AtScale(this, new Size(440, 400)));
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            // Over the top-right corner of the canvas, narrow enough to leave its middle free, where
            // navigating centres the object found.
            if (canvas != null && canvas.IsHandleCreated)
            {
                StartPosition = FormStartPosition.Manual;
                Location = canvas.PointToScreen(new Point(Math.Max(0, canvas.ClientSize.Width - Width - 12), 12));
            }

            // The order's index is the order FinderEntry.Read takes: name 0, time 1, weight 2.
            order.Items.AddRange(new object[] { "By name", "Slowest first", "Heaviest first" });
            order.SelectedIndex = 0;
            list.Columns.Add("Name", 145);
            list.Columns.Add("Nickname", 100);
            list.Columns.Add("Time", 70, HorizontalAlignment.Right);
            list.Columns.Add("Size", 70, HorizontalAlignment.Right);
            Ui.Headings(list);

            var top = new TableLayoutPanel
            {
                Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2, RowCount = 1, Padding = new Padding(10, 10, 10, 6)
            };
            top.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            top.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            top.Controls.Add(search, 0, 0);
            top.Controls.Add(order, 1, 0);
            var middle = new Panel { Dock = DockStyle.Fill, Padding = new Padding(10, 0, 10, 0) };
            middle.Controls.Add(list);
            // Docked controls are laid out in reverse order of adding, so the list fills what the
            // search row and the status line leave.
            Controls.Add(middle);
            Controls.Add(top);
            Controls.Add(status);

            search.TextChanged += (_, __) => Ui.Safe(Fill);
            order.SelectedIndexChanged += (_, __) => Ui.Safe(Reorder);
            list.DoubleClick += (_, __) => Ui.Safe(Go);
            list.KeyDown += GoOnEnter;
            // Enter in the search box goes to the selected row, the top one after typing.
            search.KeyDown += GoOnEnter;
            Fill();
        }

        /// <summary>The window is shown once and reused; opening it again reads the document anew.</summary>
        internal static FinderWindow Open(GH_Canvas canvas)
        {
            if (open == null || open.IsDisposed)
            {
                open = new FinderWindow(canvas);
                open.Show(Instances.DocumentEditor);
            }
            else open.Fill();
            open.Activate();
            open.search.Focus();
            return open;
        }

        /// <summary>
        /// Weight is measured when it is chosen, never while typing, since it writes out every
        /// object. Time needs the document's profiler, which is off unless the user turned it on,
        /// so choosing it offers to switch it on and solve again.
        /// </summary>
        private void Reorder()
        {
            GH_Document document = canvas?.Document;
            if (order.SelectedIndex == 2) measured = DataWeight.Measure(document);
            else if (order.SelectedIndex == 1 && document != null && document.Profiler != GH_ProfilerMode.ExecutionTime
                && Ui.Message(this, "This document keeps no solution times. Switch its profiler on and solve it again?",
                    Brand.Name, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                document.Profiler = GH_ProfilerMode.ExecutionTime;
                document.NewSolution(true);
            }
            Fill();
        }

        private void Fill()
        {
            shown = canvas?.Document;
            List<FinderEntry> rows = FinderEntry.Read(shown, search.Text, order.SelectedIndex, measured);
            list.BeginUpdate();
            list.Items.Clear();
            foreach (FinderEntry row in rows)
            {
                // The size shown is the one "heaviest" orders by: the larger of what the object
                // carries and what it writes.
                list.Items.Add(new ListViewItem(new[]
                {
                    row.Name, row.NickName,
                    row.HasTiming ? row.Milliseconds.ToString("0.00", CultureInfo.InvariantCulture) + " ms" : "",
                    row.Weighed ? DataWeight.Describe(Math.Max(row.Flow, row.Bytes)) : ""
                }) { Tag = row });
            }
            if (list.Items.Count > 0) list.Items[0].Selected = true;
            list.EndUpdate();
            status.Text = shown == null ? "No document is open."
                : rows.Count + (rows.Count == 1 ? " object" : " objects") + ". Double-click or Enter shows one.";
        }

        private void GoOnEnter(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter || e.Modifiers != Keys.None) return;
            e.Handled = e.SuppressKeyPress = true;
            Ui.Safe(Go);
        }

        private void Go()
        {
            if (list.SelectedItems.Count == 0) return;
            var row = (FinderEntry)list.SelectedItems[0].Tag;
            if (!FinderEntry.Navigate(canvas, shown, row.Object))
            {
                // The object was deleted or the canvas shows another document: the list is read
                // again from what the canvas shows now.
                Fill();
                status.Text = row.Name + " is no longer on the canvas; the list was read again.";
            }
        }
    }
}

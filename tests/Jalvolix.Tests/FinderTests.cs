/*
 * Tests the Find window opened from the toolbar, and the FinderEntry and DataWeight helpers behind
 * it. The window lists document objects filtered by a search box and ordered by the mode in its
 * combo box, by name, time or weight. Enter on the list selects and frames the chosen object. The
 * helpers are checked directly for ordering, reuse of earlier measurements and culture-independent
 * size text.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Jalvolix.Example;
using Xunit;

namespace Jalvolix.Tests
{
    public class FinderTests
    {
        [Fact]
        public void FindButtonFindsOrdersByWeightAndNavigates()
        {
            var document = Host.Fresh();
            var number = document.Objects.OfType<Param_Number>().Single();
            // Two thousand values make the number the heaviest object, so it leads the weight
            // order with a size in KB.
            number.SetPersistentData(Enumerable.Range(0, 2000).Select(i => new GH_Number(i)));
            var window = Open();
            try
            {
                var search = Modal.All<SearchBox>(window).First();
                var list = Modal.All<ListView>(window).First();
                search.Text = "maths";
                Assert.Equal(new[] { "Addition", "Power of 10" }, Names(list));
                search.Text = "panel";
                Assert.Equal(new[] { "Panel" }, Names(list));

                search.Text = "";
                Modal.All<ComboBox>(window).First().SelectedIndex = 2;
                Assert.Equal("Number", Names(list)[0]);
                Assert.EndsWith("KB", list.Items[0].SubItems[3].Text);

                document.SelectAll();
                // The list's protected OnKeyDown is called through reflection as if Enter were
                // pressed, and everything is selected first so the narrowed selection shows.
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(list, new object[] { new KeyEventArgs(Keys.Enter) });
                Assert.Equal(new IGH_DocumentObject[] { number }, document.SelectedObjects());
                Assert.True(Host.Editor.Canvas.Viewport.VisibleRegion.Contains(number.Attributes.Bounds));
            }
            finally { window.Close(); }
        }

        [Fact]
        public void SlowestOffersTheProfilerAndOrdersByTime()
        {
            var document = Host.Fresh();
            var window = Open();
            // The time order offers to turn on the profiler through a modal dialog, and the timer
            // answers Yes to every modal form.
            var answer = new System.Windows.Forms.Timer { Interval = 50 };
            answer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    if (form.Modal) form.DialogResult = DialogResult.Yes;
            };
            try
            {
                answer.Start();
                Modal.All<ComboBox>(window).First().SelectedIndex = 1;
                Assert.Equal(GH_ProfilerMode.ExecutionTime, document.Profiler);
                var rows = Modal.All<ListView>(window).First().Items.Cast<ListViewItem>().ToList();
                Assert.All(rows, r => Assert.EndsWith(" ms", r.SubItems[2].Text));
                var times = rows.Select(r => ((FinderEntry)r.Tag).Milliseconds).ToList();
                Assert.Equal(times.OrderByDescending(t => t), times);
            }
            finally
            {
                answer.Dispose();
                window.Close();
            }
        }

        [Fact]
        public void ReadOrdersByNameOrWeightAndReusesOnlyMeasurementsOfTheSameObject()
        {
            var document = Program.Document();
            // Measure keys its figures by instance id; the panel shows data flowing into it.
            var measured = DataWeight.Measure(document);
            Assert.True(measured[document.Objects.OfType<Grasshopper.Kernel.Special.GH_Panel>().Single().InstanceGuid].Flow > 0);
            Assert.Equal(new[] { "Addition", "Number", "Panel", "Power of 10" },
                FinderEntry.Read(document, null, 0, null).Select(r => r.Name));
            Assert.Equal(new[] { "Addition" }, FinderEntry.Read(document, "maths ADD", 0, null).Select(r => r.Name));

            // An object replaced under the same id is not the one measured: it shows no size and sinks.
            var old = document.Objects.OfType<Addition>().Single();
            var replacement = new Addition();
            // The replacement takes the old id, so only the object itself differs from what was
            // measured.
            replacement.NewInstanceGuid(old.InstanceGuid);
            document.RemoveObject(old, false);
            document.AddObject(replacement, false, 0);
            // Order 2 sorts by the larger of flow and bytes, and the unmeasured replacement sinks
            // to last with no size.
            var rows = FinderEntry.Read(document, "", 2, measured);
            Assert.Same(replacement, rows.Last().Object);
            Assert.False(rows.Last().Weighed);
            Assert.All(rows.Take(3), r => Assert.Equal(measured[r.Object.InstanceGuid].Bytes, r.Bytes));
            Assert.Equal(rows.Take(3).OrderByDescending(r => Math.Max(r.Flow, r.Bytes)), rows.Take(3));
        }

        [Fact]
        public void DescribeAndMegabytesReadInvariantly()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // German culture writes a decimal comma, yet the expected strings use points.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("512 B", DataWeight.Describe(512));
                Assert.Equal("1.5 KB", DataWeight.Describe(1536));
                // 1048524 / 1024 = 1023.949…, which keeps one decimal as 1023.9 KB. One byte more
                // gives 1023.950…, which would round to 1024.0, so it shows as 1.00 MB instead.
                Assert.Equal("1023.9 KB", DataWeight.Describe(1048524));
                Assert.Equal("1.00 MB", DataWeight.Describe(1048525));
                Assert.Equal("3.00 MB", DataWeight.Describe(3145728));
                Assert.Equal("0.500", DataWeight.Megabytes(524288));
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        static FinderWindow Open()
        {
            Host.Toolbar.Items.Cast<ToolStripItem>().Single(i => i.Text == "Find").PerformClick();
            Application.DoEvents();
            return Application.OpenForms.OfType<FinderWindow>().Single();
        }

        static string[] Names(ListView list) => list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
    }
}

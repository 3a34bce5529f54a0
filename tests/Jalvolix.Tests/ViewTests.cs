/*
 * Drives the pane that the toolbar's View button toggles beside the canvas. There, typed command
 * names are ranked in a suggestion popup, run through RhinoApp and followed by clickable option
 * labels. Pane makes sure the pane is shown, and Click presses the button and pumps messages. Key
 * and Invoke reach the controls' protected OnKeyDown, OnClick and OnMouseDown through reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Rhino;
using Xunit;

namespace Jalvolix.Tests
{
    public class ViewTests
    {
        [Fact]
        public void ViewButtonShowsThePaneWhereTypedCommandsRankRunAndShowTheirOptions()
        {
            // Pane leaves the pane visible, so the first Click hides it and the second shows it
            // again, docked at the canvas's top right corner.
            var pane = Pane();
            Click();
            Assert.False(pane.Visible);
            Click();
            Assert.True(pane.Visible);
            Assert.Equal(Host.Editor.Canvas.Bounds.Top, pane.Top);
            Assert.Equal(Host.Editor.Canvas.Bounds.Right, pane.Left);

            var box = Modal.All<TextBox>(pane).First();
            box.Focus();
            // Names starting with "li" lead, and names that only contain it follow; sorting each
            // block leaves their order inside it unchecked.
            box.Text = "li";
            var popup = Application.OpenForms.OfType<SuggestionPopup>().Single();
            Assert.True(popup.Visible);
            Assert.Equal(new[] { "Line", "Lines" }, popup.Items.TakeWhile(m => m.Leads).Select(m => m.Name).OrderBy(n => n));
            Assert.Equal(new[] { "Ellipse", "Polyline", "Split" }, popup.Items.Skip(2).Select(m => m.Name).OrderBy(n => n));

            // Down selects a row. Enter runs that command, hides the popup and shows the command's
            // prompt and options as labels.
            Key(box, Keys.Down);
            string chosen = popup.Items[popup.Selected].Name;
            Key(box, Keys.Enter);
            Assert.Equal(chosen, RhinoApp.CommandHistory.Last());
            Assert.False(popup.Visible);
            var labels = Modal.All<FlowLayoutPanel>(pane).First().Controls.Cast<Label>().ToList();
            Assert.Equal("Start of", labels[0].Text.Substring(0, 8));
            Assert.Contains("Normal", labels.Select(l => l.Text));

            // Clicking an option label sends it as input, after which the labels fall back to the
            // bare prompt.
            Invoke(labels.First(l => l.Text == "BothSides"), "OnClick", EventArgs.Empty);
            Assert.Equal("BothSides", RhinoApp.CommandHistory.Last());
            Assert.Equal(new[] { "Command:" }, Modal.All<FlowLayoutPanel>(pane).First().Controls.Cast<Label>().Select(l => l.Text));
        }

        [Fact]
        public void SpaceSubmitsOutsideQuotesAndAliasesAreRememberedByTheirCommand()
        {
            var box = Modal.All<TextBox>(Pane()).First();
            // Space inside an open quote stays part of the text, so no command is sent.
            box.Text = "\"a";
            int asked = RhinoApp.CommandHistory.Count;
            Key(box, Keys.Space);
            Assert.Equal(asked, RhinoApp.CommandHistory.Count);

            foreach (var typed in new[] { "Lines", "PL" })
            {
                box.Text = typed;
                Key(box, typed == "PL" ? Keys.Enter : Keys.Space);
                Assert.Equal(typed, RhinoApp.CommandHistory.Last());
                // Answers the running command with its Normal option before the next name is
                // typed.
                RhinoApp.SendKeystrokes("Normal", true);
            }
            box.Text = "li";
            var popup = Application.OpenForms.OfType<SuggestionPopup>().Single();
            // Commands already used now rank first. The PL alias counts for Polyline, lifting it
            // above Split and Ellipse.
            Assert.Equal(new[] { "Lines", "Line", "Polyline", "Split", "Ellipse" }, popup.Items.Select(m => m.Name));
            box.Text = "";
        }

        [Fact]
        public void PopupStepsWrappingAndReportsTheClickedRow()
        {
            var box = Modal.All<TextBox>(Pane()).First();
            using (var popup = new SuggestionPopup())
            {
                var list = CommandSuggestions.Rank(new[] { "Line", "Lines", "LineType" }, "lin", null, 10);
                popup.Present(box, list, 5, null);
                // Nothing is selected at first. Stepping back from nothing lands on the last row,
                // and stepping past the end wraps to the first. From row 0, a step of -4 wraps to
                // row 2 of three.
                Assert.Equal(-1, popup.Selected);
                popup.Step(-1);
                Assert.Equal(2, popup.Selected);
                popup.Step(1);
                Assert.Equal(0, popup.Selected);
                popup.Step(-4);
                Assert.Equal(2, popup.Selected);

                int chosen = -1;
                popup.Chosen += i => chosen = i;
                // Rows are at least 18 pixels high and start one pixel down, so y = 1 + row + row
                // / 2 is the middle of the second row, index 1.
                int row = Math.Max(18, popup.Font.Height + 7);
                Invoke(popup, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 1 + row + row / 2, 0));
                Assert.Equal(1, chosen);
                // Presenting an empty list hides the popup.
                popup.Present(box, list.Take(0).ToList(), 0, null);
                Assert.False(popup.Visible);
            }
        }

        static RhinoViewportPane Pane()
        {
            var pane = Host.Editor.Controls.OfType<RhinoViewportPane>().FirstOrDefault();
            if (pane == null || !pane.Visible) Click();
            // Pumping messages lets the click finish showing and laying out the pane before it is
            // looked up again.
            Application.DoEvents();
            return Host.Editor.Controls.OfType<RhinoViewportPane>().Single();
        }

        static void Click()
        {
            Host.Toolbar.Items.Cast<ToolStripItem>().Single(i => i.Text == "View").PerformClick();
            Application.DoEvents();
        }

        static void Key(TextBox box, Keys key) => Invoke(box, "OnKeyDown", new KeyEventArgs(key));

        /// <summary>
        /// OnKeyDown, OnClick and OnMouseDown are protected on Control, so they are found by
        /// reflection. The call still runs the control's own override.
        /// </summary>
        static void Invoke(Control control, string method, EventArgs e) =>
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
    }
}

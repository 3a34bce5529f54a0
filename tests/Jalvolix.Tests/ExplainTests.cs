/*
 * Drives the Explain definition dialog from the toolbar on the shared host. The first test reads
 * the notes in English and Spanish, applies them as groups, scribbles and one panel, removes and
 * restores them with undo, then saves the Spanish notes as Markdown. The second applies a
 * selection's explanation twice and checks the canvas ends with the same kinds of objects, not a
 * second set.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel.Special;
using Xunit;

namespace Jalvolix.Tests
{
    public class ExplainTests
    {
        [Fact]
        public void ExplainButtonWritesNotesAppliesRemovesAndSaves()
        {
            var document = Host.Fresh();
            // The dialog does not block the click, so DoEvents lets it appear before it is looked
            // up among the open forms.
            Host.Toolbar.Items.Cast<ToolStripItem>().Single(i => i.Text == "Explain definition").PerformClick();
            Application.DoEvents();
            var dialog = Application.OpenForms.OfType<ExplainDialog>().Single();
            try
            {
                Application.DoEvents();
                var notes = Modal.All<TextBox>(dialog).Single(t => t.AccessibleName == "Notes");
                var parts = Modal.All<ListView>(dialog).Single();
                // Index 0 of the language box gives English and 1 Spanish, and the notes and parts
                // list follow the choice at once.
                Modal.All<ComboBox>(dialog).Single().SelectedIndex = 0;
                Assert.Contains("1 · Apply «Power of 10» and add", notes.Text);
                Assert.Contains("Applies «Power of 10» to 2 and adds them and 2.", notes.Text);
                Assert.Equal("1 · Apply «Power of 10» and add", parts.Items[0].Text);
                Modal.All<ComboBox>(dialog).Single().SelectedIndex = 1;
                Assert.Contains("PARTES", notes.Text);
                Assert.Contains("1 · Aplicar «Power of 10» y sumar", notes.Text);

                // Everything except "Only the selection" is ticked, so the whole definition is
                // explained with grouping on.
                foreach (var option in Modal.All<CheckBox>(dialog)) option.Checked = option.Text != "Only the selection";
                Modal.Click(dialog, "Apply to canvas");
                var ours = document.Objects.Where(ExplainCanvas.Ours).ToList();
                // Each listed part yields one group and one scribble, and the single panel holds
                // the notes verbatim.
                Assert.Equal(parts.Items.Count, ours.OfType<GH_Group>().Count());
                Assert.Equal(parts.Items.Count, ours.OfType<GH_Scribble>().Count());
                Assert.Equal(notes.Text, ours.OfType<GH_Panel>().Single().UserText);

                Modal.Click(dialog, "Remove explanation");
                Assert.DoesNotContain(document.Objects, ExplainCanvas.Ours);
                // One undo brings every removed object back.
                document.UndoServer.Undo();
                Assert.Equal(ours.Count, document.Objects.Count(ExplainCanvas.Ours));

                // A fresh file name keeps this run from reading notes an earlier run left.
                string file = Path.Combine(Host.Data, "notes-" + Guid.NewGuid().ToString("N") + ".md");
                // The file dialog is answered from inside its own modal loop: the name typed, then Save.
                using (var answer = new Timer { Interval = 50 })
                {
                    answer.Tick += delegate
                    {
                        // The first visible modal form is taken as the save dialog, and until it
                        // shows, the tick does nothing and the timer keeps going.
                        var save = Application.OpenForms.Cast<Form>().ToList().FirstOrDefault(f => f.Modal && f.Visible);
                        if (save == null) return;
                        answer.Stop();
                        Modal.All<ComboBox>(save).First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                        ((Button)save.AcceptButton).PerformClick();
                    };
                    answer.Start();
                    Modal.Click(dialog, "Save notes…");
                }
                string saved = File.ReadAllText(file);
                // The file follows the language last chosen, Spanish, with headings at levels 1, 2
                // and 3.
                Assert.StartsWith("# QUÉ HACE ESTA DEFINICIÓN", saved);
                Assert.Contains("## PARTES", saved);
                Assert.Contains("### 1 · Aplicar «Power of 10» y sumar", saved);
            }
            finally { dialog.Close(); }
        }

        [Fact]
        public void ExplainingASelectionAgainReplacesItsScribblesAndNotes()
        {
            var document = Host.Fresh();
            foreach (var obj in document.Objects) obj.Attributes.Selected = true;
            Host.Toolbar.Items.Cast<ToolStripItem>().Single(i => i.Text == "Explain definition").PerformClick();
            Application.DoEvents();
            var dialog = Application.OpenForms.OfType<ExplainDialog>().Single();
            try
            {
                // This time grouping is off and only the selection is explained.
                foreach (var option in Modal.All<CheckBox>(dialog)) option.Checked = option.Text != "Group each part";
                Modal.Click(dialog, "Apply to canvas");
                var first = document.Objects.Where(ExplainCanvas.Ours).Select(o => o.GetType().Name).OrderBy(n => n).ToList();
                Assert.Contains("GH_Panel", first);
                Modal.Click(dialog, "Apply to canvas");
                // Equal sorted type lists show the second apply replaced the first set rather than
                // adding to it.
                Assert.Equal(first, document.Objects.Where(ExplainCanvas.Ours).Select(o => o.GetType().Name).OrderBy(n => n));
            }
            finally { dialog.Close(); }
        }
    }
}

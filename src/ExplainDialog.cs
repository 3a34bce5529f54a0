/*
 * Analyses the Grasshopper document on the given canvas and shows its parts beside the generated
 * notes, letting the person apply, copy, save or remove the explanation. The constructor lays out
 * the window and loads the choices from settings; the first analysis runs on Shown, and changing
 * the language or the selection option runs it again. Analyse stores the document, the reading and
 * the explanation in fields, which Find, Apply, SaveNotes and the double-click handler then use.
 * Closing the window, and each successful apply, write the choices back to settings and call the
 * save delegate.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Jalvolix
{
	/// <summary>The explain dialog holds the analysis while it is on screen.</summary>
	internal sealed class ExplainDialog : Form
	{
		readonly GH_Canvas canvas;
		readonly ToolboxSettings settings;
		/// <summary>
		/// Called after Remember writes the choices to settings; it may be null, and then nothing
		/// more happens.
		/// </summary>
		readonly Action save;

		/// <summary>
		/// The document the current reading was taken from; Analyse compares it with the canvas's
		/// document to decide whether the canvas must be read again.
		/// </summary>
		GH_Document document;
		/// <summary>
		/// The last reading of the canvas, reused when only the language changes.
		/// </summary>
		ExplainCanvas.Reading reading;
		/// <summary>
		/// The last analysis; it stays null until Analyse first succeeds, which Copy, Find and
		/// SaveNotes check before using it.
		/// </summary>
		Explanation explanation;

		readonly ComboBox language = new ComboBox {
			DropDownStyle = ComboBoxStyle.DropDownList, Width = 110,
			Margin = new Padding(4, 7, 16, 0), AccessibleName = "Language of the notes" };
		readonly CheckBox groups = Option("Group each part");
		readonly CheckBox scribbles = Option("Scribble over each part");
		readonly CheckBox panel = Option("Notes panel");
		readonly CheckBox keep = Option("Leave existing groups as they are");
		readonly CheckBox selection = Option("Only the selection");
		readonly ListView parts = new ListView {
			View = View.Details, FullRowSelect = true, HideSelection = true, MultiSelect = false,
			HeaderStyle = ColumnHeaderStyle.Nonclickable, Dock = DockStyle.Fill, AccessibleName = "Parts" };
		readonly TextBox notes = new TextBox {
			Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical,
			Dock = DockStyle.Fill, WordWrap = true, HideSelection = false, AccessibleName = "Notes" };
		readonly Label status = new Label {
			Dock = DockStyle.Fill, AutoEllipsis = true, TextAlign = ContentAlignment.MiddleLeft,
			Padding = new Padding(12, 0, 0, 0), UseMnemonic = false };

		internal ExplainDialog(GH_Canvas canvas, ToolboxSettings settings, Action save)
		{
			this.canvas = canvas;
			this.settings = settings;
			this.save = save;

			notes.BackColor = Ui.Surface;
			notes.ForeColor = Ui.Ink;
			Ui.Style(this, "Jalvolix · Explain definition", Ui.AtScale(this, new Size(860, 560)));

			language.Items.Add("English");
			language.Items.Add("Español");
			// Spanish is chosen when the stored language is "es", or when none is stored and the
			// UI culture's two-letter code is "es". Any other stored value, such as "en", gives
			// English even under a Spanish UI.
			bool spanish = settings.ExplainLanguage == "es"
				|| (string.IsNullOrEmpty(settings.ExplainLanguage)
					&& CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "es");
			language.SelectedIndex = spanish ? 1 : 0;
			groups.Checked = settings.ExplainGroups;
			scribbles.Checked = settings.ExplainScribbles;
			panel.Checked = settings.ExplainPanel;
			keep.Checked = settings.ExplainKeepGroups;
			// The selection option can be ticked only when something is selected at the moment the
			// dialog opens.
			selection.Enabled = canvas != null && canvas.Document != null
				&& canvas.Document.SelectedObjects().Count > 0;

			FlowLayoutPanel top = new FlowLayoutPanel {
				Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(12, 10, 12, 4), WrapContents = true };
			top.Controls.Add(new Label { Text = "Notes in", AutoSize = true, Margin = new Padding(0, 10, 4, 0) });
			top.Controls.Add(language);
			top.Controls.AddRange(new Control[] { groups, scribbles, panel, keep, selection });

			parts.Columns.Add("Part", 280);
			parts.Columns.Add("Objects", 64, HorizontalAlignment.Right);
			Ui.Headings(parts);
			// Keeps the count column wide enough for its heading (at least 64) and gives the rest
			// to the title column, never under 120. For a list 400 wide with a 64-wide count
			// column, the title column gets 400 − 64 − 2 = 334.
			parts.Resize += (_, __) => {
				parts.Columns[1].Width = Math.Max(64, TextRenderer.MeasureText(parts.Columns[1].Text, Ui.Heading).Width + 18);
				parts.Columns[0].Width = Math.Max(120, parts.ClientSize.Width - parts.Columns[1].Width - 2);
			};

			SplitContainer split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Vertical };
			split.Panel1.Padding = new Padding(12, 4, 4, 4);
			split.Panel2.Padding = new Padding(4, 4, 12, 4);
			split.Panel1.Controls.Add(parts);
			split.Panel2.Controls.Add(notes);

			Label hint = new Label {
				Text = "Click a part to find it in the notes; double-click to show it on the canvas.",
				Dock = DockStyle.Top, AutoSize = true, ForeColor = Ui.Muted, Padding = new Padding(12, 0, 12, 4) };

			Button apply = Ui.Button("Apply to canvas", () => Apply(), true);
			Button copy = Ui.Button("Copy notes", () => {
				// The notes use "\n" internally, so line breaks are converted to the platform's
				// form before copying.
				if (explanation != null) { Clipboard.SetText(explanation.Notes.Replace("\n", Environment.NewLine)); status.Text = "Notes copied."; }
			}, false);
			Button saveNotes = Ui.Button("Save notes…", () => SaveNotes(), false);
			Button remove = Ui.Button("Remove explanation", () => {
				// Remove returns how many objects it took off the canvas; zero means no earlier
				// explanation was there.
				int removed = ExplainCanvas.Remove(canvas);
				status.Text = removed == 0 ? "There is no explanation on the canvas."
					: "Removed " + removed + " objects of the earlier explanation. Ctrl+Z brings them back.";
			}, false);
			Button close = Ui.Button("Close", () => Close(), false);
			FlowLayoutPanel bar = Ui.Bar(new Control[] { apply, copy, saveNotes, remove, close });
			bar.Dock = DockStyle.Fill;
			bar.WrapContents = false;

			TableLayoutPanel footer = new TableLayoutPanel {
				Dock = DockStyle.Bottom, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
				ColumnCount = 2, RowCount = 1, Padding = new Padding(0, 4, 8, 8) };
			footer.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			footer.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			footer.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			footer.Controls.Add(status, 0, 0);
			footer.Controls.Add(bar, 1, 0);

			Controls.Add(split);
			Controls.Add(hint);
			Controls.Add(top);
			Controls.Add(footer);
			// Enter in the dialog runs Apply.
			AcceptButton = apply;

			// A language change keeps the current reading and only rewrites the notes, while a
			// selection change must read the canvas again because the set of objects changes.
			language.SelectedIndexChanged += (_, __) => Ui.Safe(() => Analyse(false));
			selection.CheckedChanged += (_, __) => Ui.Safe(() => Analyse(true));
			parts.SelectedIndexChanged += (_, __) => Find();
			parts.DoubleClick += (_, __) => Ui.Safe(() => {
				ExplainPart part = Selected();
				if (part != null) ExplainCanvas.Show(canvas, reading, part);
			});
			FormClosed += (_, __) => Remember();
			// The splitter limits are set on Load, once the split has its real width. At 800 wide
			// the splitter sits at 320; at 500 it would be 200 and is raised to the 220 minimum.
			Load += (_, __) => {
				split.Panel1MinSize = 220;
				split.Panel2MinSize = 260;
				split.SplitterDistance = Math.Max(220, split.Width * 2 / 5);
			};
			// The first analysis waits until the window is on screen.
			Shown += (_, __) => Ui.Safe(() => Analyse(true));
		}

		static CheckBox Option(string text)
		{
			return new CheckBox { Text = text, AutoSize = true, Margin = new Padding(0, 8, 14, 0) };
		}

		/// <summary>
		/// Index 1 is the second item added, "Español"; any other index counts as English.
		/// </summary>
		Language Chosen { get { return language.SelectedIndex == 1 ? Language.Spanish : Language.English; } }

		/// <summary>
		/// Throws when no document is open. The canvas is read again when read is true, when there
		/// is no reading yet, or when the canvas now shows another document. The explanation itself
		/// is always rebuilt with the chosen language, and the list, notes and status are refilled.
		/// Each row's Tag holds its ExplainPart, which Selected reads back.
		/// </summary>
		void Analyse(bool read)
		{
			if (canvas == null || canvas.Document == null) throw new InvalidOperationException("Open a Grasshopper definition first.");
			if (read || reading == null || document != canvas.Document)
			{
				document = canvas.Document;
				reading = ExplainCanvas.Read(document, selection.Checked);
			}
			explanation = Explainer.Analyse(reading.Graph, Chosen, reading.Selection);

			parts.BeginUpdate();
			parts.Items.Clear();
			foreach (ExplainPart part in explanation.Parts)
				parts.Items.Add(new ListViewItem(
					new string[] { part.Number + " · " + part.Title, part.Members.Count.ToString() })
					{ Tag = part, ToolTipText = part.Summary });
			parts.EndUpdate();
			parts.ShowItemToolTips = true;

			notes.Text = explanation.Notes.Replace("\n", Environment.NewLine);
			// Places the caret at the start with nothing selected.
			notes.Select(0, 0);

			int shown = reading.Explained.Count();
			status.Text = explanation.Parts.Count == 0
				? "Nothing to explain here."
				: (reading.Selection ? "The selection: " : "The definition: ")
					+ shown + " objects in " + explanation.Parts.Count
					+ (explanation.Parts.Count == 1 ? " part." : " parts.");
		}

		ExplainPart Selected()
		{
			return parts.SelectedItems.Count == 0 ? null : parts.SelectedItems[0].Tag as ExplainPart;
		}

		/// <summary>
		/// Looks for the part's heading as the notes write it, "number · title" on a line of its
		/// own, and selects only the heading text without the surrounding line breaks. With "\r\n"
		/// and the heading found at index 100, the selection starts at 102 and is the heading's
		/// length. When the heading is not found, nothing changes.
		/// </summary>
		void Find()
		{
			ExplainPart part = Selected();
			if (part == null || explanation == null) return;
			string line = Environment.NewLine + part.Number + " · " + part.Title + Environment.NewLine;
			int at = notes.Text.IndexOf(line, StringComparison.Ordinal);
			if (at < 0) return;
			notes.Select(at + Environment.NewLine.Length, line.Length - 2 * Environment.NewLine.Length);
			notes.ScrollToCaret();
		}

		/// <summary>
		/// Requires at least one of groups, scribbles or the notes panel; keeping existing groups
		/// alone adds nothing.
		/// </summary>
		void Apply()
		{
			if (!groups.Checked && !scribbles.Checked && !panel.Checked)
			{
				status.Text = "Choose at least groups, scribbles or the notes panel.";
				return;
			}
			// Reads the canvas again so that what is applied matches the definition as it is now,
			// not as it was when the dialog opened.
			Analyse(true);
			if (explanation.Parts.Count == 0)
			{
				status.Text = "Nothing to explain here.";
				return;
			}
			ExplainOptions options = new ExplainOptions {
				Language = Chosen, Groups = groups.Checked, Scribbles = scribbles.Checked,
				Panel = panel.Checked, KeepGroups = keep.Checked, Selection = selection.Checked };
			int added = ExplainCanvas.Apply(canvas, reading, explanation, options);
			// The choices are stored only after a successful apply, and again when the window
			// closes.
			Remember();
			status.Text = "Added " + added + " objects for " + explanation.Parts.Count
				+ (explanation.Parts.Count == 1 ? " part" : " parts") + ". Ctrl+Z takes them off.";
		}

		/// <summary>
		/// Does nothing before the first analysis. A name ending in ".md" turns the notes into
		/// Markdown, and any other name gets the plain notes. The file is written as UTF-8 without
		/// a byte order mark, with platform line breaks.
		/// </summary>
		void SaveNotes()
		{
			if (explanation == null) return;
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.Filter = "Text (*.txt)|*.txt|Markdown (*.md)|*.md";
				dialog.FileName = FileTitle(document) + (Chosen == Language.Spanish ? " - notas" : " - notes");
				dialog.AddExtension = true;
				dialog.DefaultExt = "txt";
				dialog.OverwritePrompt = true;
				if (dialog.ShowDialog(this) != DialogResult.OK) return;
				string contents = dialog.FileName.EndsWith(".md", StringComparison.OrdinalIgnoreCase)
					? Markdown(explanation) : explanation.Notes;
				File.WriteAllText(dialog.FileName, contents.Replace("\n", Environment.NewLine), new UTF8Encoding(false));
				status.Text = "Saved " + Path.GetFileName(dialog.FileName) + ".";
			}
		}

		/// <summary>
		/// Uses the document's file name without its extension, or "Definition" when there is no
		/// document, no path, or the path cannot be read.
		/// </summary>
		static string FileTitle(GH_Document doc)
		{
			try
			{
				if (doc != null && !string.IsNullOrEmpty(doc.FilePath))
					return Path.GetFileNameWithoutExtension(doc.FilePath);
			}
			catch (Exception) { }
			return "Definition";
		}

		/// <summary>
		/// The first line of the notes becomes a level-one heading and "PARTS" or "PARTES" a
		/// level-two heading. A line equal to some part's "number · title" becomes a level-three
		/// heading, and every other line is copied as it is.
		/// </summary>
		static string Markdown(Explanation explanation)
		{
			StringBuilder text = new StringBuilder();
			string[] lines = explanation.Notes.Split('\n');
			text.Append("# ").Append(lines[0]).Append('\n');
			for (int i = 1; i < lines.Length; i++)
			{
				string line = lines[i];
				bool heading = explanation.Parts.Any(p => line == p.Number + " · " + p.Title);
				if (line == "PARTS" || line == "PARTES") text.Append("## ").Append(line).Append('\n');
				else if (heading) text.Append("### ").Append(line).Append('\n');
				else text.Append(line).Append('\n');
			}
			return text.ToString();
		}

		/// <summary>
		/// The selection option is not stored. The language is always stored as "es" or "en", so
		/// later dialogs no longer follow the UI culture.
		/// </summary>
		void Remember()
		{
			settings.ExplainLanguage = Chosen == Language.Spanish ? "es" : "en";
			settings.ExplainGroups = groups.Checked;
			settings.ExplainScribbles = scribbles.Checked;
			settings.ExplainPanel = panel.Checked;
			settings.ExplainKeepGroups = keep.Checked;
			if (save != null) save();
		}
	}
}

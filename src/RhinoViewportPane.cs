using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Rhino;
using Rhino.ApplicationSettings;
using Rhino.Commands;
using Rhino.UI.Controls;

namespace Jalvolix
{
    /// <summary>
    /// The pane docked in the editor that holds Rhino's viewport and the command surface. Rhino
    /// draws the viewport itself, so the dark chrome leaves this pane and all it holds alone.
    /// </summary>
    internal class RhinoViewportPane : UserControl
    {
        private const int Listed = 12;

        /// <summary>
        /// Bare command names, latest first, shared by every pane of the session, so hiding the pane
        /// or reopening the editor keeps the ranking the user built up.
        /// </summary>
        private static readonly List<string> recent = new List<string>();

        private readonly GH_DocumentEditor editor;
        private readonly ViewportControl viewport = new ViewportControl { Dock = DockStyle.Fill };
        private readonly FlowLayoutPanel prompt = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = true };
        private readonly TextBox box = new TextBox { Dock = DockStyle.Bottom };
        private readonly SuggestionPopup popup = new SuggestionPopup();
        private readonly ViewTyping typing;
        private string[] names = new string[0];
        private HashSet<string> aliases = new HashSet<string>();

        private RhinoViewportPane(GH_DocumentEditor editor)
        {
            this.editor = editor;
            Dock = DockStyle.Right;
            Width = 440;
            var surface = new Panel { Dock = DockStyle.Bottom, Height = 68, Padding = new Padding(4) };
            surface.Controls.Add(prompt);
            surface.Controls.Add(box);
            Controls.Add(viewport);
            Controls.Add(surface);
            box.TextChanged += (s, e) => Ui.Safe(Suggest);
            box.KeyDown += (s, e) => Ui.Safe(() => Key(e));
            box.Leave += (s, e) => popup.Conceal();
            popup.Chosen += i => Ui.Safe(() => Run(popup.Items[i].Name));
            editor.Move += Follow;
            SizeChanged += Follow;
            try
            {
                typing = new ViewTyping(this, Wants, Forward);
            }
            catch (Exception error) when (error is EntryPointNotFoundException || error is DllNotFoundException)
            {
                // Without the Win32 hook (as under Mono) keys over the view stay with it; the box
                // still takes what is typed into it.
            }
            Read();
        }

        /// <summary>
        /// The toolbar's View button; the pane lives in the editor, so it goes when the editor does.
        /// Returns whether the pane now shows.
        /// </summary>
        internal static bool Toggle(GH_DocumentEditor editor)
        {
            var pane = editor.Controls.OfType<RhinoViewportPane>().FirstOrDefault();
            if (pane != null)
                return pane.Visible = !pane.Visible;
            var added = new RhinoViewportPane(editor);
            editor.Controls.Add(added);
            // Docking runs from the back of the z-order: just in front of the canvas, the pane
            // docks after the menu, toolbar and ribbon, beside the canvas that fills the rest.
            editor.Controls.SetChildIndex(added, editor.Controls.GetChildIndex(Instances.ActiveCanvas) + 1);
            return true;
        }

        /// <summary>Commands can be loaded while the pane is hidden, so the names are read each time it shows.</summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (!Visible)
            {
                popup.Conceal();
                return;
            }
            Read();
        }

        private void Read()
        {
            var alias = CommandAliasList.GetNames();
            aliases = new HashSet<string>(alias, StringComparer.OrdinalIgnoreCase);
            names = CommandSuggestions.Build(Command.GetCommandNames(false, true), Command.GetCommandNames(true, true), alias);
            ShowPrompt();
        }

        private bool Wants(IntPtr focus)
        {
            return Visible && focus != IntPtr.Zero
                && ((viewport.IsHandleCreated && focus == viewport.Handle)
                    || (Instances.ActiveCanvas.IsHandleCreated && focus == Instances.ActiveCanvas.Handle));
        }

        /// <summary>Keys typed over the view carry on in the box, as if it had had focus all along.</summary>
        private void Forward(string typed)
        {
            box.Focus();
            box.AppendText(typed);
        }

        private void Suggest()
        {
            int caret = box.SelectionStart, selected = box.SelectionLength;
            popup.Present(box, CommandSuggestions.Rank(names, box.Text, recent, Listed), -1,
                m => aliases.Contains(m.Name) ? CommandAliasList.GetMacro(m.Name) : null);
            // Where showing the popup still takes focus (Mono ignores ShowWithoutActivation), the
            // typing carries on in the box where it was.
            if (popup.Visible && !box.Focused)
            {
                editor.Activate();
                box.Focus();
                box.Select(caret, selected);
            }
        }

        private void Follow(object sender, EventArgs e)
        {
            popup.Follow(box);
        }

        private void Key(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Up:
                case Keys.Down:
                    if (!popup.Visible) return;
                    popup.Step(e.KeyCode == Keys.Down ? 1 : -1);
                    break;
                case Keys.Space:
                    // Inside quotes a space is part of the text.
                    if (!CommandSuggestions.SpaceSubmits(box.Text)) return;
                    Submit();
                    break;
                case Keys.Enter:
                    Submit();
                    break;
                case Keys.Escape:
                    popup.Conceal();
                    break;
                default:
                    return;
            }
            e.Handled = e.SuppressKeyPress = true;
        }

        /// <summary>A row picked with the arrows runs instead of the typed text.</summary>
        private void Submit()
        {
            string text = popup.Visible && popup.Selected >= 0 ? popup.Items[popup.Selected].Name : box.Text.Trim();
            if (text.Length > 0) Run(text);
        }

        private void Run(string text)
        {
            popup.Conceal();
            box.Clear();
            RhinoApp.RunScript(text, true);
            // Only command names are remembered, not the answers given to a prompt.
            if (names.Contains(text, StringComparer.OrdinalIgnoreCase))
            {
                // Recency is looked up by the bare name, so "_-Line", "Line" and the alias "L" share it.
                string bare = CommandSuggestions.MacroName(aliases.Contains(text) ? CommandAliasList.GetMacro(text) : text);
                recent.RemoveAll(r => string.Equals(r, bare, StringComparison.OrdinalIgnoreCase));
                recent.Insert(0, bare);
            }
            ShowPrompt();
        }

        /// <summary>The prompt's options are labels to click, so a command can be answered without typing.</summary>
        private void ShowPrompt()
        {
            string now = RhinoApp.CommandPrompt;
            prompt.SuspendLayout();
            foreach (var old in prompt.Controls.Cast<Control>().ToList()) old.Dispose();
            prompt.Controls.Add(new Label { AutoSize = true, Text = CommandOptions.Question(now), UseMnemonic = false });
            foreach (var option in CommandOptions.Parse(now))
            {
                var label = new Label
                {
                    AutoSize = true,
                    Text = option,
                    UseMnemonic = false,
                    ForeColor = Color.FromArgb(0, 90, 200),
                    Cursor = Cursors.Hand,
                };
                label.Click += (s, e) => Ui.Safe(() => Send(option));
                prompt.Controls.Add(label);
            }
            prompt.ResumeLayout();
        }

        private void Send(string option)
        {
            RhinoApp.SendKeystrokes(CommandOptions.Keystrokes(option), true);
            ShowPrompt();
            box.Focus();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                editor.Move -= Follow;
                typing?.Dispose();
                popup.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

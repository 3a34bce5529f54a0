using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Jalvolix
{
    /// <summary>
    /// Recolours Grasshopper's own windows in a chrome palette and puts them back. The colours a
    /// control had before its first dressing are kept until Restore, so dressing again in
    /// another palette (a custom window colour, then dark) never takes a dressed colour for the
    /// host's own.
    /// </summary>
    internal static class DarkChrome
    {
        /// <summary>What one control looked like before it was first dressed.</summary>
        private sealed class Original
        {
            internal Color Back;
            internal Color Fore;
            // Whether the colour was the control's own or the same as its parent's: a shared one
            // is reset on Restore, so it follows the parent again as an inherited one would.
            internal bool OwnBack;
            internal bool OwnFore;
            internal bool VisualBack;
            internal ToolStripRenderMode Mode;
            internal ToolStripRenderer Renderer;

            internal static Original Of(Control control)
            {
                Control parent = control.Parent;
                var was = new Original
                {
                    Back = control.BackColor,
                    Fore = control.ForeColor,
                    OwnBack = parent == null || control.BackColor != parent.BackColor,
                    OwnFore = parent == null || control.ForeColor != parent.ForeColor,
                    VisualBack = control is ButtonBase button && button.UseVisualStyleBackColor,
                };
                if (control is ToolStrip strip)
                {
                    was.Mode = strip.RenderMode;
                    // Only a renderer of the strip's own is kept; the others come back with the mode.
                    if (strip.RenderMode == ToolStripRenderMode.Custom) was.Renderer = strip.Renderer;
                }
                return was;
            }
        }

        private static readonly Dictionary<Control, Original> originals = new Dictionary<Control, Original>();

        /// <summary>
        /// Dresses root and everything in it, except the controls leave picks, with what is
        /// inside them: the canvas and the viewport draw themselves.
        /// </summary>
        internal static void Apply(Control root, Func<Control, bool> leave, DarkRenderer renderer)
        {
            // Everything is remembered before anything is dressed: whether a control only
            // inherits its parent's colour can be told only while the parent has its own.
            Remember(root, leave);
            Dress(root, leave, renderer);
        }

        private static void Remember(Control control, Func<Control, bool> leave)
        {
            if (!originals.ContainsKey(control)) originals.Add(control, Original.Of(control));
            if (leave != null && leave(control)) return;
            foreach (Control child in control.Controls)
                Remember(child, leave);
        }

        private static void Dress(Control control, Func<Control, bool> leave, DarkRenderer renderer)
        {
            Original was = originals[control];
            if (leave != null && leave(control))
            {
                // A left control is held at its own colours, or it and all it holds would
                // inherit the dressed ones from around it.
                if (was.Back.A == 255) control.BackColor = was.Back;
                control.ForeColor = was.Fore;
                return;
            }
            ChromePalette palette = renderer.Palette;
            // A see-through control shows its parent, which is dressed already.
            if (was.Back.A == 255)
                control.BackColor = Field(control) ? palette.Raised : palette.Window;
            control.ForeColor = palette.Text;
            if (control is ToolStrip strip && !ReferenceEquals(strip.Renderer, renderer))
                strip.Renderer = renderer;
            foreach (Control child in control.Controls)
                Dress(child, leave, renderer);
        }

        /// <summary>Every dressed control that is still there as it was, and nothing remembered.</summary>
        internal static void Restore()
        {
            foreach (KeyValuePair<Control, Original> pair in originals)
            {
                Control control = pair.Key;
                Original was = pair.Value;
                if (control.IsDisposed) continue;
                if (was.Back.A == 255)
                {
                    if (was.OwnBack) control.BackColor = was.Back;
                    else control.ResetBackColor();
                }
                if (was.OwnFore) control.ForeColor = was.Fore;
                else control.ResetForeColor();
                // A button's back colour switches its visual style off, so that goes back after.
                if (control is ButtonBase button) button.UseVisualStyleBackColor = was.VisualBack;
                if (control is ToolStrip strip)
                {
                    if (was.Renderer != null) strip.Renderer = was.Renderer;
                    else strip.RenderMode = was.Mode;
                }
            }
            originals.Clear();
        }

        /// <summary>
        /// Drops what is remembered of a closed window, so it is neither kept alive nor restored.
        /// </summary>
        internal static void Forget(Form form)
        {
            foreach (Control control in originals.Keys
                         .Where(c => c == form || c.IsDisposed || form.Contains(c)).ToList())
                originals.Remove(control);
        }

        /// <summary>Controls typed or picked in, which sit raised on the window.</summary>
        private static bool Field(Control control) =>
            control is TextBoxBase || control is ListControl || control is ListView
            || control is TreeView || control is UpDownBase;
    }
}

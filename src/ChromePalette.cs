using System.Drawing;

namespace Jalvolix
{
    /// <summary>
    /// The colours Grasshopper's chrome (menus, toolbars, windows) is painted in, all derived
    /// from one window colour, so a custom theme naming only that colour still gets readable
    /// text, hover plates and rules that belong with it.
    /// </summary>
    internal sealed class ChromePalette
    {
        /// <summary>The window colour, opaque: most controls refuse a see-through back colour.</summary>
        internal Color Window { get; }

        /// <summary>A plate that stands out from the window: a hovered or chosen item, a field.</summary>
        internal Color Raised { get; }

        /// <summary>Borders, separators and pressed plates.</summary>
        internal Color Line { get; }

        /// <summary>Text, light on a dark window and dark on a light one.</summary>
        internal Color Text { get; }

        /// <summary>Disabled text: halfway between the text and the window.</summary>
        internal Color Dim { get; }

        private ChromePalette(Color window)
        {
            Window = Color.FromArgb(255, window);
            // Ui decides what counts as dark, so the chrome flips its text exactly where the
            // rest of Jalvolix's windows do.
            bool dark = Ui.IsDark(Window);
            Text = dark ? Brand.LightInk : Brand.Ink;
            // A plate is raised towards the light on a dark window and sunk a little on a light
            // one, so it is seen against the window either way.
            Raised = GradientMath.Blend(Window, dark ? Color.White : Color.Black, dark ? 0.12 : 0.08);
            Line = GradientMath.Blend(Window, Text, 0.28);
            Dim = GradientMath.Blend(Window, Text, 0.5);
        }

        internal static ChromePalette From(Color window) => new ChromePalette(window);
    }
}

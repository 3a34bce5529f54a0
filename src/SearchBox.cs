using System.Drawing;
using System.Windows.Forms;

namespace Jalvolix
{
    /// <summary>
    /// A text box that says what to type while it is empty. The hint is drawn over the box
    /// rather than set as text, so it is never read back as a search term.
    /// </summary>
    internal sealed class SearchBox : TextBox
    {
        const int WmPaint = 0x000F;
        string hint = "";

        internal string Hint
        {
            get { return hint; }
            set { hint = value ?? ""; Invalidate(); }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // The box paints itself natively, so the hint goes on top once it has.
            if (m.Msg == WmPaint && TextLength == 0 && hint.Length > 0)
                using (Graphics g = CreateGraphics())
                    TextRenderer.DrawText(g, hint, Font, ClientRectangle, Ui.Muted, BackColor,
                        TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine
                        | TextFormatFlags.EndEllipsis | TextFormatFlags.TextBoxControl);
        }

        /// <summary>Typing the first letter or deleting the last one shows or hides the hint.</summary>
        protected override void OnTextChanged(System.EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jalvolix
{
    /// <summary>
    /// A label that wraps its text at the width it is given and grows taller when the wrapped
    /// text needs more lines than the height it was set to, so a narrow window never cuts a hint
    /// off.
    /// </summary>
    internal sealed class WrapLabel : Label
    {
        /// <summary>The height the caller set, below which the label never shrinks.</summary>
        int floor;

        internal WrapLabel()
        {
            AutoSize = false;
            floor = Height;
        }

        int Needed(int width)
        {
            Size room = new Size(Math.Max(1, width - Padding.Horizontal), int.MaxValue);
            return TextRenderer.MeasureText(Text, Font, room, TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl).Height
                + Padding.Vertical;
        }

        /// <summary>
        /// Every resize, the layout's included, goes through here, so the height always fits the
        /// text at the new width.
        /// </summary>
        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            if ((specified & BoundsSpecified.Height) != 0) floor = height;
            base.SetBoundsCore(x, y, width, Math.Max(floor, Needed(width)), specified);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Fit();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            Fit();
        }

        void Fit()
        {
            SetBoundsCore(Left, Top, Width, Height, BoundsSpecified.None);
        }
    }
}

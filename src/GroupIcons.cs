using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Jalvolix
{
    /// <summary>
    /// The two-icon card that stands for a favorite group, in the palette and in its dialog.
    /// </summary>
    internal static class GroupIcons
    {
        /// <summary>
        /// Components tell more about what a group does than the parameters that feed it, so they
        /// come first. The list is never empty: a group's item always needs a first id, even when
        /// no part is known (Guid.Empty then shows no icon).
        /// </summary>
        internal static List<Guid> Default(IList<GroupPart> parts)
        {
            List<Guid> ids = parts.OrderBy(p => p.IsComponent ? 0 : 1).Select(p => p.ComponentId).Take(2).ToList();
            if (ids.Count == 0) ids.Add(Guid.Empty);
            return ids;
        }

        /// <summary>
        /// Draws a group frame filling the bounds with the icons side by side inside it; a single
        /// icon is centred, so a group with one part does not look lopsided.
        /// </summary>
        internal static void Draw(Graphics graphics, Rectangle bounds, Image first, Image second)
        {
            using (Brush fill = new SolidBrush(Color.FromArgb(60, 150, 150, 150)))
            using (Pen frame = new Pen(Color.FromArgb(140, 90, 90, 90)))
            {
                graphics.FillRectangle(fill, bounds);
                graphics.DrawRectangle(frame, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
            }
            List<Image> icons = new[] { first, second }.Where(i => i != null).ToList();
            if (icons.Count == 0) return;
            int pad = Math.Max(2, bounds.Height / 8);
            // The icons stay square and no taller than the frame allows.
            int size = Math.Max(1, Math.Min(bounds.Height - 2 * pad, (bounds.Width - (icons.Count + 1) * pad) / icons.Count));
            int left = bounds.X + (bounds.Width - icons.Count * size - (icons.Count - 1) * pad) / 2;
            int top = bounds.Y + (bounds.Height - size) / 2;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            for (int i = 0; i < icons.Count; i++)
                graphics.DrawImage(icons[i], left + i * (size + pad), top, size, size);
        }
    }
}

/*
 * Draws and caches the small preview bitmaps used for library colours and gradients. Swatches are
 * cached by ARGB value and strips by their GradientEntry key. Forget empties both caches so the
 * next request redraws the images. Both kinds of image are painted over a checkerboard so that
 * transparency shows. Gradients are drawn one pixel column at a time, each sampled through
 * GradientMath.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Jalvolix
{
    internal static class ColourImages
    {
        private static readonly Dictionary<int, Bitmap> swatches = new Dictionary<int, Bitmap>();
        private static readonly Dictionary<GradientEntry, Bitmap> strips = new Dictionary<GradientEntry, Bitmap>();

        internal static void Forget()
        {
            swatches.Clear();
            strips.Clear();
        }

        internal static Bitmap Swatch(Color colour)
        {
            Bitmap image;
            if (swatches.TryGetValue(colour.ToArgb(), out image)) return image;
            image = new Bitmap(16, 16);
            using (var g = Graphics.FromImage(image))
            {
                Checker(g, new Rectangle(1, 1, 14, 14));
                using (var brush = new SolidBrush(colour)) g.FillRectangle(brush, 1, 1, 14, 14);
                // GDI+ outlines extend one pixel past the given width, so a 13-pixel border frames
                // the 14-pixel fill exactly.
                using (var pen = new Pen(Color.FromArgb(140, Brand.Ink))) g.DrawRectangle(pen, 1, 1, 13, 13);
            }
            return swatches[colour.ToArgb()] = image;
        }

        internal static Bitmap Strip(GradientEntry gradient)
        {
            Bitmap image;
            if (strips.TryGetValue(gradient, out image)) return image;
            image = new Bitmap(72, 14);
            using (var g = Graphics.FromImage(image)) Draw(g, gradient, new Rectangle(1, 1, 70, 12));
            return strips[gradient] = image;
        }

        internal static void Draw(Graphics g, GradientEntry gradient, Rectangle area)
        {
            if (area.Width <= 0 || area.Height <= 0) return;
            Checker(g, area);
            for (int x = 0; x < area.Width; x++)
            {
                // t runs from 0 at the left column to 1 at the right; a one-pixel width uses 0 to
                // avoid dividing by zero.
                double t = area.Width == 1 ? 0 : (double)x / (area.Width - 1);
                using (var brush = new SolidBrush(GradientMath.Sample(gradient, t)))
                    g.FillRectangle(brush, area.X + x, area.Y, 1, area.Height);
            }
            using (var pen = new Pen(Color.FromArgb(140, Brand.Ink)))
                g.DrawRectangle(pen, area.X, area.Y, area.Width - 1, area.Height - 1);
        }

        internal static void Checker(Graphics g, Rectangle area)
        {
            using (var light = new SolidBrush(Color.White))
            using (var dark = new SolidBrush(Color.FromArgb(214, 210, 204)))
            {
                g.FillRectangle(light, area);
                // The board is made of 4-pixel squares, with alternate rows shifted by 4. From the
                // area's corner, row 0 has dark squares at x 0, 8, 16 and row 4 at x 4, 12.
                // Squares at the right and bottom edges are clipped by Math.Min.
                for (int y = area.Top; y < area.Bottom; y += 4)
                    for (int x = area.Left + ((y - area.Top) / 4 % 2) * 4; x < area.Right; x += 8)
                        g.FillRectangle(dark, x, y, Math.Min(4, area.Right - x), Math.Min(4, area.Bottom - y));
            }
        }
    }
}

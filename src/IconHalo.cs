using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Jalvolix
{
    /// <summary>
    /// A soft light glow around an icon's glyph, so the dark glyphs Grasshopper's icons are drawn
    /// in still read on a dark ground. Icons are painted on every repaint, so each haloed image
    /// is made once per source image and kept only as long as that image lives.
    /// </summary>
    internal static class IconHalo
    {
        private static readonly ConditionalWeakTable<Image, Bitmap> halos = new ConditionalWeakTable<Image, Bitmap>();
        private static readonly ConditionalWeakTable<Image, Bitmap> composites = new ConditionalWeakTable<Image, Bitmap>();

        /// <summary>The strongest the glow gets, out of 255, where the glyph itself is.</summary>
        private const float Peak = 190f;

        /// <summary>The glow alone, the icon's size, for drawing under an icon the host paints itself.</summary>
        internal static Bitmap Halo(Image icon)
        {
            if (icon == null) return null;
            return halos.GetValue(icon, Make);
        }

        /// <summary>The icon drawn over its glow, to stand in for the icon.</summary>
        internal static Bitmap Composite(Image icon)
        {
            if (icon == null) return null;
            return composites.GetValue(icon, source =>
            {
                var plate = new Bitmap(Halo(source));
                using (Graphics g = Graphics.FromImage(plate))
                    g.DrawImage(source, 0, 0, plate.Width, plate.Height);
                return plate;
            });
        }

        private static Bitmap Make(Image icon)
        {
            int width = icon.Width, height = icon.Height;
            // The glow reaches a twelfth of the icon, at least a pixel: 2 px on a 24 px icon.
            int reach = Math.Max(1, Math.Min(width, height) / 12);
            var area = new Rectangle(0, 0, width, height);
            var pixels = new int[width * height];
            using (var copy = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(copy)) g.DrawImage(icon, area);
                BitmapData read = copy.LockBits(area, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    for (int y = 0; y < height; y++)
                        Marshal.Copy(read.Scan0 + y * read.Stride, pixels, y * width, width);
                }
                finally { copy.UnlockBits(read); }
            }

            var alpha = new float[pixels.Length];
            for (int i = 0; i < pixels.Length; i++) alpha[i] = (pixels[i] >> 24 & 0xFF) / 255f;
            // Spread across, then down: each pixel takes the strongest glyph within reach,
            // fading with the distance, so the glow hugs the glyph's outline.
            alpha = Spread(Spread(alpha, width, height, reach, 1, width), width, height, reach, width, 1);

            Color glow = Brand.LightInk;
            int tint = glow.R << 16 | glow.G << 8 | glow.B;
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = (int)Math.Round(alpha[i] * Peak) << 24 | tint;

            var halo = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            BitmapData write = halo.LockBits(area, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < height; y++)
                    Marshal.Copy(pixels, y * width, write.Scan0 + y * write.Stride, width);
            }
            finally { halo.UnlockBits(write); }
            return halo;
        }

        /// <summary>
        /// One pass of the spread along a line: step is the index distance between neighbours
        /// on it (1 across, the width down), next the distance between lines.
        /// </summary>
        private static float[] Spread(float[] alpha, int width, int height, int reach, int step, int next)
        {
            int lines = step == 1 ? height : width;
            int length = step == 1 ? width : height;
            var spread = new float[alpha.Length];
            for (int line = 0; line < lines; line++)
                for (int at = 0; at < length; at++)
                {
                    float best = 0f;
                    for (int k = Math.Max(-reach, -at); k <= reach && at + k < length; k++)
                    {
                        float a = alpha[line * next + (at + k) * step] * (1f - Math.Abs(k) / (reach + 1f));
                        if (a > best) best = a;
                    }
                    spread[line * next + at * step] = best;
                }
            return spread;
        }
    }
}

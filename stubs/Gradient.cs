// Stand-in for the host (Grasshopper / Rhino), written from Jalvolix's calls: not the real product.
// Gradients: grips along 0..1, each with a colour on its left and on its right.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GH_IO.Serialization;

namespace Grasshopper.GUI.Gradient
{
    public partial class GH_Grip
    {
        public GH_Grip(double parameter, Color left, Color right)
        {
            Parameter = parameter; ColourLeft = left; ColourRight = right;
        }

        public double Parameter { get; set; }
        public Color ColourLeft { get; set; }
        public Color ColourRight { get; set; }
    }

    public partial class GH_Gradient
    {
        readonly List<GH_Grip> grips = new List<GH_Grip>();

        /// <summary>A new gradient runs from black to white.</summary>
        public GH_Gradient()
        {
            AddGrip(0, Color.Black);
            AddGrip(1, Color.White);
        }

        /// <summary>False blends smoothly between grips, true in straight lines.</summary>
        public bool Linear { get; set; }
        public int GripCount => grips.Count;

        /// <summary>The grips in the order of their parameters.</summary>
        public GH_Grip get_Grip(int index) => grips[index];

        public void AddGrip(double parameter, Color colour) => AddGrip(parameter, colour, colour);

        public void AddGrip(double parameter, Color left, Color right)
        {
            grips.Add(new GH_Grip(parameter, left, right));
            Sort();
        }

        public void RemoveGrip(int index) => grips.RemoveAt(index);

        void Sort()
        {
            var sorted = grips.OrderBy(g => g.Parameter).ToList();
            grips.Clear();
            grips.AddRange(sorted);
        }

        public Color ColourAt(double t)
        {
            if (grips.Count == 0) return Color.Empty;
            if (t <= grips[0].Parameter) return grips[0].ColourLeft;
            var last = grips[grips.Count - 1];
            if (t >= last.Parameter) return last.ColourRight;
            int i = grips.FindLastIndex(g => g.Parameter <= t);
            GH_Grip a = grips[i], b = grips[i + 1];
            double span = b.Parameter - a.Parameter;
            double f = span <= 0 ? 0 : (t - a.Parameter) / span;
            if (!Linear) f = f * f * (3 - 2 * f);
            Color x = a.ColourRight, y = b.ColourLeft;
            int Mix(int p, int q) => (int)Math.Round(p + (q - p) * f);
            return Color.FromArgb(Mix(x.A, y.A), Mix(x.R, y.R), Mix(x.G, y.G), Mix(x.B, y.B));
        }

        public bool Write(GH_IWriter writer)
        {
            writer.SetBoolean("Linear", Linear);
            writer.SetInt32("GripCount", grips.Count);
            for (int i = 0; i < grips.Count; i++)
            {
                writer.SetDouble("Parameter", i, grips[i].Parameter);
                writer.SetDrawingColor("ColourLeft", i, grips[i].ColourLeft);
                writer.SetDrawingColor("ColourRight", i, grips[i].ColourRight);
            }
            return true;
        }

        public bool Read(GH_IReader reader)
        {
            Linear = reader.GetBoolean("Linear");
            grips.Clear();
            int count = reader.GetInt32("GripCount");
            for (int i = 0; i < count; i++)
                grips.Add(new GH_Grip(reader.GetDouble("Parameter", i), reader.GetDrawingColor("ColourLeft", i), reader.GetDrawingColor("ColourRight", i)));
            Sort();
            return true;
        }

        /// <summary>Paints the gradient across a box, left to right.</summary>
        public void Render(Graphics graphics, RectangleF box)
        {
            int steps = Math.Max(2, (int)Math.Min(200, box.Width));
            float width = box.Width / steps;
            for (int i = 0; i < steps; i++)
                using (var brush = new SolidBrush(ColourAt((i + 0.5) / steps)))
                    graphics.FillRectangle(brush, box.Left + i * width, box.Top, width + 0.5f, box.Height);
        }
    }
}

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Jalvolix
{
  /// <summary>
  /// The Jalvolix mark and the plug-in's icons, drawn into bitmaps by code so no image
  /// assets have to ship. One place, so the ribbon, the menu, a command and the window
  /// always draw the same shape.
  ///
  /// Each icon can be drawn for a light or a dark material: UseTokens points the drawing
  /// colours at the matching set before a shape is painted.
  /// </summary>
  internal static class Brand
  {
    internal const string Name = "Jalvolix";

    internal const string DonateUrl = "";

    /// <summary>
    /// This is the size of both caches. Kind 8 has no case in Make and no property, so it throws if
    /// it is asked for.
    /// </summary>
    private const int Kinds = 14;

    internal static readonly Color Ink = Color.FromArgb(0x2B, 0x2B, 0x2B);
    internal static readonly Color Coral = Color.FromArgb(0xD9, 0x44, 0x2B);
    internal static readonly Color Orange = Color.FromArgb(0xE9, 0x76, 0x2F);
    internal static readonly Color Yellow = Color.FromArgb(0xF2, 0xB3, 0x3D);
    // Dark-mode counterparts: lines read as a light stroke and the accent pops brighter,
    // so a mode flip never does "dark ink on a dark ground".
    internal static readonly Color LightInk = Color.FromArgb(0xEE, 0xE8, 0xE0);
    internal static readonly Color DarkAccent = Color.FromArgb(0xF2, 0xB3, 0x3D);
    private static Color inkNow;
    private static Color accentNow;
    private static Color accentLightNow;
    private static Color accentDarkNow;
    private static Color amberNow;
    private static Color orangeNow;
    private static Color redNow;

    [DllImport("user32.dll")]
    private static extern bool DestroyIcon(IntPtr handle);

    // One drawn instance per icon and mode, shared: these return singletons (several
    // window buttons borrow the same image), so callers must not dispose them -
    // WindowIcon below copies instead.
    private static readonly Bitmap[] drawn = new Bitmap[Kinds];
    private static readonly Bitmap[] dark = new Bitmap[Kinds];
    private static Bitmap Drawn(int kind)
    {
      // Lazy and unlocked. Two threads could both draw an icon the first time, and one of the
      // results is then dropped.
      return drawn[kind] ?? (drawn[kind] = Make(kind));
    }

    internal static Bitmap Main { get { return Drawn(0); } }
    internal static Bitmap View { get { return Drawn(1); } }
    internal static Bitmap Library { get { return Drawn(2); } }
    internal static Bitmap Wires { get { return Drawn(3); } }
    internal static Bitmap Labels { get { return Drawn(4); } }
    internal static Bitmap Find { get { return Drawn(5); } }
    internal static Bitmap Options { get { return Drawn(6); } }
    internal static Bitmap Colours { get { return Drawn(7); } }
    internal static Bitmap Sun { get { return Drawn(9); } }
    internal static Bitmap Moon { get { return Drawn(10); } }
    internal static Bitmap Explain { get { return Drawn(11); } }
    internal static Bitmap FullNames { get { return Drawn(12); } }
    internal static Bitmap Cut { get { return Drawn(13); } }

    // The same icon recast for a dark material - ink down, accent up - so toggling
    // dark/light swaps the whole set. Drawn once into a twin array.
    internal static Bitmap Variant(Bitmap picture, bool darkMode)
    {
      if (picture == null || !darkMode)
      {
        return picture;
      }
      int kind = Array.IndexOf(drawn, picture);
      // Only bitmaps that came out of the light cache are recognised, and the lookup is by
      // reference. Any other bitmap comes back unchanged even in dark mode.
      return kind < 0 ? picture : dark[kind] ?? (dark[kind] = Make(kind, darkInk: true));
    }

    // The form/inspector icon must be an .ico the shell can own - not a new Icon(bitmap,
    // 64, 64), which Windows would stretch from 24px into chunky pixelation.
    internal static Icon WindowIcon(Bitmap bitmap)
    {
      // GetHicon creates an unmanaged icon that Icon.FromHandle never frees. The clone keeps its
      // own copy, so the handle is destroyed in every case, including when Clone throws.
      IntPtr handle = bitmap.GetHicon();
      try
      {
        // The clone lets the handle go; the form disposes the clone, not the shared icon.
        using (Icon borrowed = Icon.FromHandle(handle))
        {
          return (Icon)borrowed.Clone();
        }
      }
      finally
      {
        DestroyIcon(handle);
      }
    }

    // Point the drawing colours at the light or the dark set.
    private static void UseTokens(bool darkMode)
    {
      inkNow = darkMode ? LightInk : Ink;
      accentNow = darkMode ? DarkAccent : Coral;
      accentLightNow = darkMode ? Color.FromArgb(0xF8, 0xD2, 0x7A) : Color.FromArgb(0xEC, 0x7A, 0x62);
      accentDarkNow = darkMode ? Color.FromArgb(0xD4, 0x93, 0x2B) : Color.FromArgb(0xB0, 0x33, 0x1E);
      // Amber stays the same in both modes, and only the other colours shift.
      amberNow = Yellow;
      orangeNow = darkMode ? Color.FromArgb(0xEC, 0x82, 0x40) : Orange;
      redNow = darkMode ? Color.FromArgb(0xE4, 0x55, 0x3B) : Coral;
    }

    // darkInk recasts the icon for a dark material: ink down, accent up.
    internal static Bitmap Make(int kind, int size = 24, bool darkInk = false)
    {
      Bitmap bitmap = new Bitmap(size, size);
      // The colours are static state and every shape reads them. They must be set before any
      // drawing, and Make must not run on two threads at once.
      UseTokens(darkInk);
      using (Graphics g = Graphics.FromImage(bitmap))
      {
        // The shapes are authored in a 24-unit box, so any size scales from that box. For example,
        // size 48 doubles every coordinate and every pen width.
        g.ScaleTransform(size / 24f, size / 24f);
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.PixelOffsetMode = PixelOffsetMode.HighQuality;
        switch (kind)
        {
          case 0:
            Snail(g);
            break;
          case 1:
            Viewport(g);
            break;
          case 2:
            Shelf(g);
            break;
          case 3:
            Wire(g);
            break;
          case 4:
            Title(g);
            break;
          case 5:
            Magnifier(g);
            break;
          case 6:
            Snap(g);
            break;
          case 7:
            Gradient(g);
            break;
          case 9:
            Day(g);
            break;
          case 10:
            Night(g);
            break;
          case 11:
            Notes(g);
            break;
          case 12:
            Widen(g);
            break;
          case 13:
            Scissors(g);
            break;
          default:
            // The bitmap would otherwise leak its GDI handle when the kind is bad.
            bitmap.Dispose();
            throw new ArgumentOutOfRangeException("kind", "No Jalvolix icon of kind " + kind + ".");
        }
      }
      return bitmap;
    }

    // ---- icons -----------------------------------------------------------

    private static void Snail(Graphics g)
    {
      // The snail body fills amber; the ink outline is drawn over that fill.
      Paint(g, Circle(10f, 10.5f, 6.5f), amberNow, inkNow, 1.67f);
      // The spiral of the shell, stroked only.
      Paint(g, Svg("M11.03 10.89L11.04 10.92L11.05 10.95L11.05 10.99L11.05 11.02L11.05 11.06L11.04 11.1L11.03 11.14L11.02 11.18L11 11.21L10.97 11.25L10.95 11.29L10.91 11.32L10.88 11.36L10.84 11.39L10.8 11.42L10.75 11.44L10.7 11.46L10.64 11.48L10.59 11.49L10.53 11.5L10.47 11.51L10.41 11.51L10.34 11.5L10.28 11.49L10.21 11.48L10.14 11.46L10.08 11.43L10.01 11.4L9.95 11.36L9.88 11.32L9.82 11.27L9.76 11.21L9.71 11.15L9.66 11.09L9.61 11.02L9.57 10.94L9.53 10.86L9.49 10.78L9.47 10.69L9.44 10.6L9.43 10.51L9.42 10.41L9.42 10.31L9.42 10.21L9.43 10.11L9.45 10.01L9.48 9.9L9.51 9.8L9.55 9.7L9.6 9.6L9.66 9.5L9.73 9.41L9.8 9.32L9.88 9.23L9.97 9.15L10.06 9.07L10.16 9L10.27 8.93L10.38 8.87L10.5 8.82L10.62 8.78L10.75 8.74L10.88 8.71L11.01 8.69L11.15 8.68L11.29 8.68L11.43 8.69L11.58 8.71L11.72 8.73L11.86 8.77L12 8.82L12.14 8.88L12.28 8.95L12.41 9.03L12.54 9.11L12.66 9.21L12.78 9.32L12.89 9.43L13 9.56L13.1 9.69L13.19 9.83L13.27 9.98L13.34 10.14L13.4 10.3L13.45 10.47L13.49 10.64L13.52 10.81L13.54 10.99L13.54 11.17L13.53 11.36L13.52 11.54L13.48 11.72L13.44 11.91L13.38 12.09L13.31 12.27L13.23 12.44L13.13 12.62L13.03 12.78L12.91 12.94L12.78 13.1L12.64 13.24L12.48 13.38L12.32 13.51L12.15 13.62L11.97 13.73L11.78 13.83L11.58 13.91L11.38 13.98L11.17 14.04L10.95 14.08L10.73 14.11L10.51 14.13L10.28 14.13L10.06 14.11L9.83 14.08L9.6 14.04L9.38 13.98L9.16 13.9L8.94 13.81L8.73 13.7L8.52 13.58L8.32 13.44L8.13 13.3L7.95 13.13L7.77 12.96L7.61 12.77L7.46 12.57L7.32 12.36L7.2 12.13L7.09 11.9L6.99 11.66L6.91 11.42L6.85 11.16L6.8 10.9L6.77 10.64L6.76 10.37L6.76 10.1L6.78 9.83L6.82 9.56L6.88 9.3L6.96 9.03L7.05 8.77L7.17 8.51L7.3 8.26L7.44 8.02L7.61 7.79L7.79 7.56L7.98 7.35L8.19 7.15L8.42 6.96L8.66 6.79L8.91 6.63L9.17 6.49L9.44 6.36L9.72 6.26L10.01 6.17L10.31 6.1L10.61 6.04L10.92 6.01L11.23 6"),
            null, redNow, 1.27f);
      // The ground line under the shell, drawn over the fill so it is not covered.
      Paint(g, Svg("M3 18.33H17a2.5 2.5 0 0 0 2.5-2.5V14.2L21.4 10.6"), null,
            inkNow, 1.67f);
    }

    private static void Viewport(Graphics g)
    {
      // A viewport: an ink frame (a rounded-square ring) around an accent scene.
      Paint(g, Svg("M6.67 3.17h10.66a4.5 4.5 0 0 1 4.5 4.5v8.66a4.5 4.5 0 0 1 -4.5 4.5h-10.66a4.5 4.5 0 0 1 -4.5 -4.5v-8.66a4.5 4.5 0 0 1 4.5 -4.5zM7.03 7.5h9.94a3.2 3.2 0 0 1 3.2 3.2v5.27a3.2 3.2 0 0 1 -3.2 3.2h-9.94a3.2 3.2 0 0 1 -3.2 -3.2v-5.27a3.2 3.2 0 0 1 3.2 -3.2z", evenOdd: true), inkNow, null, 0f);
      // The scene: a small box with a light top and two shaded sides, outlined in ink.
      Paint(g, Svg("M12 9.75l3.25 1.75L12 13.25l-3.25-1.75z", false), accentLightNow, null, 0f);
      Paint(g, Svg("M8.75 11.5L12 13.25v4l-3.25-1.75z", false), accentNow, null, 0f);
      Paint(g, Svg("M15.25 11.5L12 13.25v4l3.25-1.75z", false), accentDarkNow, null, 0f);
      Paint(g, Svg("M12 9.75l3.25 1.75v4L12 17.25l-3.25-1.75v-4z", false), null, inkNow, 1.27f);
    }

    private static void Shelf(Graphics g)
    {
      // Four panels, the fourth filled.
      Paint(g, Box(3.5f, 3.5f, 7f, 7f, 2.5f), null, inkNow, 1.67f);
      Paint(g, Box(3.5f, 13.5f, 7f, 7f, 2.5f), null, inkNow, 1.67f);
      Paint(g, Box(13.5f, 13.5f, 7f, 7f, 2.5f), null, inkNow, 1.67f);
      Paint(g, Box(13.5f, 3.5f, 7f, 7f, 2.5f), accentNow, inkNow, 1.27f);
    }

    private static void Wire(Graphics g)
    {
      // A signal path: two filled accent ends joined by one stroked S.
      Paint(g, Circle(4.5f, 5.5f, 3f), accentNow, inkNow, 1.27f);
      Paint(g, Circle(19.5f, 18.5f, 3f), accentNow, inkNow, 1.27f);
      Paint(g, Svg("M9 5.5a3 3 0 0 1 3 3v7a3 3 0 0 0 3 3"), null, inkNow, 1.67f);
    }

    private static void Title(Graphics g)
    {
      // A text mark, an accent stroke over a wider ink one, above a plain rounded tag.
      Paint(g, Svg("M6.5 4.5h11M12 4.5v5.5"), null, inkNow, 4.54f);
      Paint(g, Svg("M6.5 4.5h11M12 4.5v5.5"), null, accentNow, 2f);
      Paint(g, Box(3f, 13.5f, 18f, 6.5f, 3.25f), null, inkNow, 1.67f);
    }

    private static void Magnifier(Graphics g)
    {
      // The universal find: a lens and its handle.
      Paint(g, Circle(10.5f, 10.5f, 6.5f), null, inkNow, 1.67f);
      Paint(g, Svg("M15.1 15.1l5.15 5.15"), null, inkNow, 1.67f);
      // Bars inside the lens, not literal rows - a glyph inside a magnifier at 16px is mush.
      Paint(g, Svg("M9 13v-2.5M12 13V8"), null, accentNow, 2f);
    }

    private static void Snap(Graphics g)
    {
      Paint(g, Svg("M4 3.5v17"), null, inkNow, 1.67f);
      Paint(g, Box(8f, 4.5f, 13f, 6f, 3f), accentNow, inkNow, 1.27f);
      Paint(g, Box(8.5f, 14f, 8f, 5f, 2.5f), null, inkNow, 1.67f);
    }

    private static void Gradient(Graphics g)
    {
      Ramp(g, Box(3f, 4f, 18f, 10.5f, 3f));
      Paint(g, Box(3f, 4f, 18f, 10.5f, 3f), null, inkNow, 1.67f);
      Paint(g, Circle(7f, 19.5f, 1.75f), amberNow, inkNow, 1.27f);
      Paint(g, Circle(12f, 19.5f, 1.75f), orangeNow, inkNow, 1.27f);
      Paint(g, Circle(17f, 19.5f, 1.75f), redNow, inkNow, 1.27f);
    }

    private static void Day(Graphics g)
    {
      // Day: a solid accent disc with an ink ring, haloed by 8 rays.
      Paint(g, Circle(12f, 12f, 4f), accentNow, inkNow, 1.67f);
      Paint(g, Svg("M12 2.75v1.5M12 19.75v1.5M2.75 12h1.5M19.75 12h1.5M5.46 5.46l1.06 1.06M17.48 17.48l1.06 1.06M5.46 18.54l1.06-1.06M17.48 6.52l1.06-1.06"),
            null, inkNow, 1.67f);
    }

    private static void Night(Graphics g)
    {
      // A filled accent crescent - the sun's sibling.
      Paint(g, Svg("M8.32 5.16A8 8 0 1 0 18.84 15.68A7.5 7.5 0 0 1 8.32 5.16z", evenOdd: false), accentNow, inkNow, 1.67f);
    }

    private static void Notes(Graphics g)
    {
      Paint(g, Svg("M7 4h10a4 4 0 0 1 4 4v5a4 4 0 0 1-4 4h-5l-4.5 3.5V17H7a4 4 0 0 1-4-4V8a4 4 0 0 1 4-4z"), null, inkNow, 1.67f);
      Paint(g, Svg("M7.5 9h9M7.5 12.5h5"), null, accentNow, 2f);
    }

    private static void Widen(Graphics g)
    {
      // Two labels, each between a pair of outward arrowheads.
      Paint(g, Box(7f, 3.5f, 10f, 5.5f, 2.75f), null, inkNow, 1.67f);
      Paint(g, Svg("M10.25 6.25h3.5"), null, accentNow, 2f);
      Paint(g, Svg("M1.5 4.25l2 2-2 2M22.5 4.25l-2 2 2 2"), null, inkNow, 1.67f);
      Paint(g, Box(8f, 13f, 8f, 7f, 3.5f), null, inkNow, 1.67f);
      Paint(g, Svg("M10.75 16.5h2.5"), null, accentNow, 2f);
      Paint(g, Svg("M4.5 14L2 16.5 4.5 19M19.5 14L22 16.5 19.5 19"), null, inkNow, 1.67f);
    }

    private static void Scissors(Graphics g)
    {
      // Two ink blades crossing, their loops closed as filled accent rings.
      Paint(g, Svg("M9.33 13.54L16.5 3.5M14.67 13.54L7.5 3.5"), null, inkNow, 1.67f);
      Paint(g, Circle(6.5f, 17.5f, 3f), accentNow, inkNow, 1.27f);
      Paint(g, Circle(17.5f, 17.5f, 3f), accentNow, inkNow, 1.27f);
    }

    // ---- shapes ----------------------------------------------------------

    private static void Paint(Graphics g, GraphicsPath shape, Color? fill, Color? line, float width)
    {
      // Paint owns the path and disposes it, so every shape must be built fresh for each call and
      // never reused. This is why Gradient builds its Box twice.
      using (shape)
      {
        if (fill != null)
        {
          using (var brush = new SolidBrush(fill.Value))
          {
            g.FillPath(brush, shape);
          }
        }
        if (line != null)
        {
          // Round caps and joins keep short strokes and sharp corners from looking clipped at
          // 16-24 px.
          var pen = new Pen(line.Value, width) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round };
          using (pen)
          {
            g.DrawPath(pen, shape);
          }
        }
      }
    }

    private static void Ramp(Graphics g, GraphicsPath shape)
    {
      using (shape)
      {
        // The gradient spans the shape's own horizontal extent, going amber to orange to red from
        // left to right.
        RectangleF box = shape.GetBounds();
        // Widened by 0.01 at each end so the gradient fully covers the shape's edges.
        using (var brush = new LinearGradientBrush(new PointF(box.Left - 0.01f, 0), new PointF(box.Right + 0.01f, 0), amberNow, redNow) { InterpolationColors = new ColorBlend { Colors = new[] { amberNow, orangeNow, redNow }, Positions = new[] { 0f, 0.5f, 1f } } })
        {
          g.FillPath(brush, shape);
        }
      }
    }

    private static GraphicsPath Circle(float cx, float cy, float r)
    {
      var path = new GraphicsPath();
      path.AddEllipse(cx - r, cy - r, 2f * r, 2f * r);
      return path;
    }

    private static GraphicsPath Box(float x, float y, float w, float h, float r)
    {
      var path = new GraphicsPath();
      // A zero or negative radius gives a sharp-cornered rectangle. A radius more than half the
      // width or height makes the arcs overlap.
      if (r <= 0)
      {
        path.AddRectangle(new RectangleF(x, y, w, h));
        return path;
      }
      float d = 2f * r;
      path.AddArc(x, y, d, d, 180, 90);
      path.AddArc(x + w - d, y, d, d, 270, 90);
      path.AddArc(x + w - d, y + h - d, d, d, 0, 90);
      path.AddArc(x, y + h - d, d, d, 90, 90);
      path.CloseFigure();
      return path;
    }

    /// <summary>
    /// Numbers may have no separator between them ("-4.5-4.5", ".5.5"), so tokens are matched
    /// rather than split. Any other letter is skipped by this pattern, so it never reaches the
    /// unsupported-command throw.
    /// </summary>
    private static readonly Regex token = new Regex(@"[MmLlHhVvAaZz]|[-+]?(?:\d*\.\d+|\d+\.?)(?:[eE][-+]?\d+)?", RegexOptions.CultureInvariant);

    // The SVG subset these marks use - M/L/H/V/A/Z in either case - replayed into a GraphicsPath.
    private static GraphicsPath Svg(string d, bool evenOdd = false)
    {
      // Alternate lets an inner subpath punch a hole, as in the viewport ring. Winding fills any
      // overlapping subpaths solid.
      var path = new GraphicsPath(evenOdd ? FillMode.Alternate : FillMode.Winding);
      MatchCollection tokens = token.Matches(d);
      int cursor = 0;
      char command = 'M';
      float x = 0, y = 0, startX = 0, startY = 0;
      // Every number is parsed with the invariant culture, so a comma decimal separator in the
      // user's locale cannot misread "4.5". An input that runs out of numbers mid-command throws
      // here.
      Func<float> number = () => float.Parse(tokens[cursor++].Value, CultureInfo.InvariantCulture);
      while (cursor < tokens.Count)
      {
        // A letter starts a new command. A bare number repeats the previous command, as SVG
        // allows.
        if (char.IsLetter(tokens[cursor].Value[0]))
        {
          command = tokens[cursor++].Value[0];
          // Closing a figure returns the pen to where the figure started, so a relative command
          // after z measures from that point.
          if (command == 'Z' || command == 'z')
          {
            path.CloseFigure();
            x = startX;
            y = startY;
            continue;
          }
        }
        bool relative = char.IsLower(command);
        float nextX = x, nextY = y;
        switch (char.ToUpperInvariant(command))
        {
          case 'M':
            nextX = number();
            nextY = number();
            if (relative)
            {
              nextX += x;
              nextY += y;
            }
            path.StartFigure();
            startX = nextX;
            startY = nextY;
            // After a moveto, any further pairs are treated as linetos, relative if the moveto
            // was.
            command = relative ? 'l' : 'L';
            break;
          case 'L':
            nextX = number();
            nextY = number();
            if (relative)
            {
              nextX += x;
              nextY += y;
            }
            path.AddLine(x, y, nextX, nextY);
            break;
          case 'H':
            nextX = number();
            if (relative)
            {
              nextX += x;
            }
            path.AddLine(x, y, nextX, y);
            break;
          case 'V':
            nextY = number();
            if (relative)
            {
              nextY += y;
            }
            path.AddLine(x, y, x, nextY);
            break;
          case 'A':
            float radius = number();
            number();
            number();
            bool large = number() != 0;
            bool sweep = number() != 0;
            nextX = number();
            nextY = number();
            if (relative)
            {
              nextX += x;
              nextY += y;
            }
            Arc(path, x, y, radius, large, sweep, nextX, nextY);
            break;
          default:
            throw new FormatException("Unsupported SVG path command " + command + ".");
        }
        x = nextX;
        y = nextY;
      }
      return path;
    }

    // SVG arcs are parameterised by their endpoints; GDI+ draws one from the bounding box of its defining ellipse.
    private static void Arc(GraphicsPath path, float x1, float y1, float radius, bool large, bool sweep, float x2, float y2)
    {
      // Half the chord from end to start, which the centre formula below is built on; a zero chord
      // means both ends coincide and the arc draws nothing.
      double dx = (x1 - x2) / 2.0, dy = (y1 - y2) / 2.0;
      double length2 = dx * dx + dy * dy;
      if (length2 == 0)
      {
        return;
      }
      // The x and y radii and the rotation are read and dropped, so every arc here is circular. A
      // radius shorter than half the chord is raised to exactly half, which turns the arc into a
      // half circle, as SVG does.
      double scaled = Math.Max(radius, Math.Sqrt(length2));
      // Distance from the chord midpoint to the centre, measured in half-chord units. Example: a
      // chord of length 4 with radius 2.5 gives length2 = 4 and k = sqrt((6.25 - 4) / 4) = 0.75.
      double k = Math.Sqrt(Math.Max(0, (scaled * scaled - length2) / length2));
      // With equal large-arc and sweep flags the centre sits on the other side of the chord.
      if (large == sweep)
      {
        k = -k;
      }
      double centreX = k * dy + (x1 + x2) / 2.0;
      double centreY = -k * dx + (y1 + y2) / 2.0;
      double start = Math.Atan2(y1 - centreY, x1 - centreX);
      double sweepAngle = Math.Atan2(y2 - centreY, x2 - centreX) - start;
      // Atan2 returns an angle between -pi and pi, so the difference can wrap the wrong way.
      // Adding or removing a full turn makes a positive sweep run clockwise on the y-down bitmap
      // and a negative one run counter-clockwise.
      if (sweep && sweepAngle < 0)
      {
        sweepAngle += 2 * Math.PI;
      }
      if (!sweep && sweepAngle > 0)
      {
        sweepAngle -= 2 * Math.PI;
      }
      // GDI+ takes the bounding square of the circle and angles in degrees, where SVG works in
      // radians.
      path.AddArc((float)(centreX - scaled), (float)(centreY - scaled), (float)(2 * scaled), (float)(2 * scaled), (float)(start * 180 / Math.PI), (float)(sweepAngle * 180 / Math.PI));
    }
  }
}

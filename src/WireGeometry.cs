using System;
using System.Drawing;
using System.Reflection;

namespace Jalvolix
{
    /// <summary>
    /// The wire geometry the canvas code shares, and the one place that names Harmony, so the
    /// patching classes reach it by reflection and compile without a reference of their own.
    /// </summary>
    internal static class WireGeometry
    {
        /// <summary>The Lib.Harmony assembly the plug-in ships with.</summary>
        internal static Assembly HarmonyAssembly()
        {
            return typeof(HarmonyLib.Harmony).Assembly;
        }

        /// <summary>
        /// The point of segment ab nearest to p. The projection is clamped to the segment, so a
        /// point beyond either end gets that end rather than a point on the line's extension.
        /// </summary>
        internal static PointF Closest(PointF a, PointF b, PointF p)
        {
            float dx = b.X - a.X, dy = b.Y - a.Y;
            float length = dx * dx + dy * dy;
            // A segment of no length has only one point to offer.
            if (length <= 0f) return a;
            float t = ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / length;
            t = Math.Max(0f, Math.Min(1f, t));
            return new PointF(a.X + t * dx, a.Y + t * dy);
        }
    }
}

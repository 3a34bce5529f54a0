using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;

namespace Jalvolix.Tests
{
    /// <summary>
    /// Mouse input as Windows Forms delivers it to the canvas, at canvas points, so gestures run
    /// through the canvas's own routing.
    /// </summary>
    internal static class Mouse
    {
        internal static void Down(GH_Canvas canvas, PointF at, MouseButtons button = MouseButtons.Left, int clicks = 1) =>
            Raise(canvas, "OnMouseDown", at, button, clicks);

        internal static void Move(GH_Canvas canvas, PointF at, MouseButtons button = MouseButtons.Left) =>
            Raise(canvas, "OnMouseMove", at, button, 0);

        internal static void Up(GH_Canvas canvas, PointF at, MouseButtons button = MouseButtons.Left) =>
            Raise(canvas, "OnMouseUp", at, button, 1);

        /// <summary>Press, move in steps, release: one drag from a canvas point to another.</summary>
        internal static void Drag(GH_Canvas canvas, PointF from, PointF to, MouseButtons button = MouseButtons.Left)
        {
            Down(canvas, from, button);
            for (int i = 1; i <= 4; i++)
                Move(canvas, new PointF(from.X + (to.X - from.X) * i / 4, from.Y + (to.Y - from.Y) * i / 4), button);
            Up(canvas, to, button);
        }

        /// <summary>A right click at the canvas point; the canvas keeps the menu it shows.</summary>
        internal static ContextMenuStrip Menu(GH_Canvas canvas, PointF at)
        {
            Down(canvas, at, MouseButtons.Right);
            Up(canvas, at, MouseButtons.Right);
            return (ContextMenuStrip)typeof(GH_Canvas).GetField("menu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(canvas);
        }

        private static void Raise(GH_Canvas canvas, string name, PointF at, MouseButtons button, int clicks)
        {
            var point = Point.Round(canvas.Viewport.CanvasToControl(at));
            typeof(Control).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(canvas, new object[] { new MouseEventArgs(button, clicks, point.X, point.Y, 0) });
        }
    }
}

/*
 * Makes dragging a Grasshopper resize handle snap the moving edges to nearby edges of other canvas
 * objects, and draws a guide line where they meet. Install loads Harmony by reflection and adds
 * postfixes to the border's Setup and Solve. Setup records a session per border with its targets,
 * canvas and zoom. Solve looks that session up, runs Snap and rewrites the rectangle and pivot in
 * place. The guide positions live in static fields written by Solved and read by Paint, which is
 * attached to the post-paint event of one canvas at a time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace Jalvolix {
    public static class ResizeSnap {
        /// <summary>
        /// Holds the message of the last failed Install, or null after a successful one.
        /// </summary>
        internal static string Failure { get; private set; }
        /// <summary>
        /// The Harmony instance, kept as object because its type is only reached through
        /// reflection; non-null makes Install return at once.
        /// </summary>
        static object harmony;
        /// <summary>
        /// Either limit field may be missing, and Solved then uses no lower bound or an unbounded
        /// upper one.
        /// </summary>
        static FieldInfo minimum;
        static FieldInfo maximum;
        /// <summary>
        /// Guide positions in canvas units; null draws no line on that axis.
        /// </summary>
        static float? guideX, guideY;
        /// <summary>
        /// The canvas whose CanvasPostPaintObjects currently has Paint attached, or null.
        /// </summary>
        static GH_Canvas painted;
        // Each grab is remembered by its border.
        static readonly ConditionalWeakTable<object, Session> sessions = new ConditionalWeakTable<object, Session>();
        sealed class Session { internal RectangleF[] Targets; internal GH_Canvas Canvas; internal Func<float> Zoom; }

        internal static void Install() {
            if (harmony != null) return;
            try {
                var border = typeof(GH_ResizeBorder);
                // Both exact signatures must exist, or the throw below records Failure and nothing
                // is patched.
                var setup = border.GetMethod("Setup", new[] { typeof(RectangleF), typeof(PointF), typeof(PointF), typeof(SizeF), typeof(SizeF) });
                var solve = border.GetMethod("Solve", new[] { typeof(PointF), typeof(RectangleF).MakeByRefType(), typeof(PointF).MakeByRefType() });
                if (setup == null || solve == null) throw new NotSupportedException("This Grasshopper version resizes objects differently.");
                minimum = border.GetField("m_limit_min", BindingFlags.NonPublic | BindingFlags.Instance);
                maximum = border.GetField("m_limit_max", BindingFlags.NonPublic | BindingFlags.Instance);

                var assembly = WireGeometry.HarmonyAssembly();
                var type = assembly.GetType("HarmonyLib.Harmony", true);
                var instance = Activator.CreateInstance(type, new object[] { "org.jalvolix.resizesnap" });
                // HarmonyLib's Patch takes the original, a prefix, a postfix, a transpiler and a
                // finalizer; only the postfix slot is filled.
                var patch = type.GetMethods().Single(m => m.Name == "Patch" && m.GetParameters().Length == 5);
                var method = assembly.GetType("HarmonyLib.HarmonyMethod", true);
                patch.Invoke(instance, new object[] { setup, null, Activator.CreateInstance(method, new object[] { typeof(ResizeSnap).GetMethod("SetupPostfix") }), null, null });
                patch.Invoke(instance, new object[] { solve, null, Activator.CreateInstance(method, new object[] { typeof(ResizeSnap).GetMethod("SolvePostfix") }), null, null });
                harmony = instance;
                Failure = null;
            }
            catch (Exception exception) {
                // Exceptions raised inside a reflected Invoke arrive wrapped, so the inner one
                // carries the real message.
                var error = exception is TargetInvocationException && exception.InnerException != null ? exception.InnerException : exception;
                Failure = error.Message;
                Rhino.RhinoApp.WriteLine("Jalvolix could not make resizing snap: " + Failure);
            }
        }

        internal static void Uninstall() {
            if (harmony == null) return;
            // Unpatching errors are swallowed so that the fields below are reset anyway.
            try { harmony.GetType().GetMethod("UnpatchAll", new[] { typeof(string) }).Invoke(harmony, new object[] { "org.jalvolix.resizesnap" }); } catch { }
            harmony = null;
            Clear();
        }

        /// <summary>
        /// Harmony binds __instance to the border and __0 to Setup's first argument, the rectangle
        /// at the start of the grab; errors are swallowed so they never reach Grasshopper's resize.
        /// </summary>
        public static void SetupPostfix(object __instance, RectangleF __0) {
            try { Grabbed(__instance, __0); } catch { }
        }

        /// <summary>
        /// __1 and __2 are Solve's second and third arguments, passed by ref, so changing them
        /// changes Grasshopper's result.
        /// </summary>
        public static void SolvePostfix(object __instance, ref RectangleF __1, ref PointF __2) {
            try { Solved(__instance, ref __1, ref __2); } catch { guideX = guideY = null; }
        }

        static void Grabbed(object border, RectangleF start) {
            // Removing first means a grab with no canvas has no session, and Solved then leaves it
            // alone.
            sessions.Remove(border);
            var canvas = Instances.ActiveCanvas;
            if (canvas == null || canvas.Document == null) return;
            // The grabbed object is left out because its bounds equal the start rectangle; any
            // other object with exactly those bounds is left out too.
            var targets = canvas.Document.Objects.Where(o => o.Attributes != null && !(o is GH_Group) && o.Attributes.Bounds != start).Select(o => o.Attributes.Bounds).ToArray();
            // Zoom is passed as a function so that each Solve reads the current value.
            Begin(border, targets, canvas, () => canvas.Viewport.Zoom);
        }

        // One grab is measured against its own targets, and it keeps that set
        // while the grab lasts.
        internal static void Begin(object border, RectangleF[] targets, GH_Canvas canvas, Func<float> zoom) {
            // ConditionalWeakTable.Add throws on an existing key, hence the removal.
            sessions.Remove(border);
            sessions.Add(border, new Session { Targets = targets, Canvas = canvas, Zoom = zoom });
        }

        static void Solved(object border, ref RectangleF shape, ref PointF pivot) {
            Session session;
            if (!sessions.TryGetValue(border, out session)) return;
            guideX = guideY = null;
            var settings = SnapState.Settings;
            // Holding Alt turns snapping off for that step; Watch still runs so Paint can end the
            // drag.
            if (!SnapState.Enabled || settings == null || !settings.Edges.Enabled || (Control.ModifierKeys & Keys.Alt) != 0) { Watch(session.Canvas); return; }
            var canvas = session.Canvas;
            if (canvas != null && canvas.IsDisposed) { Watch(canvas); return; }
            var zoom = session.Zoom();

            var low = minimum == null ? SizeF.Empty : (SizeF)minimum.GetValue(border);
            var high = maximum == null ? new SizeF(float.MaxValue, float.MaxValue) : (SizeF)maximum.GetValue(border);
            // Snap writes straight into the static guide fields that Paint reads.
            var snapped = Snap(shape, ((GH_ResizeBorder)border).Topology, session.Targets, settings, zoom, low, high, out guideX, out guideY);
            if (snapped == shape) { Watch(canvas); return; }
            // The pivot keeps its relative place inside the snapped shape.
            float pivotX = shape.Width > 0 ? snapped.Left + (pivot.X - shape.Left) * snapped.Width / shape.Width : pivot.X + snapped.Left - shape.Left;
            // Shape left 0, width 100, pivot x 100, snapped width 120 gives pivot x 120; with zero
            // width the pivot only moves with the left edge.
            float pivotY = shape.Height > 0 ? snapped.Top + (pivot.Y - shape.Top) * snapped.Height / shape.Height : pivot.Y + snapped.Top - shape.Top;
            shape = snapped;
            pivot = new PointF(pivotX, pivotY);
            Watch(canvas);
        }

        // Snaps the edges a resize is moving, and only those, to the nearby ones
        // of the other objects. Which ones depends on the handle, because GH's
        // topology decides which sides the drag moves and which it pins: the
        // opposite side stays where it is.
        public static RectangleF Snap(RectangleF shape, GH_BorderTopology topology, RectangleF[] targets, SnapSettings settings, float zoom, SizeF minimum, SizeF maximum, out float? guideX, out float? guideY) {
            guideY = guideX = null;
            // Strength and radius are screen distances turned into canvas units: strength 8 at
            // zoom 2 gives 4. The clamp keeps the divisions finite.
            zoom = Math.Max(0.05f, zoom);
            // A corner handle sets two of these flags and a side handle one.
            bool left = topology == GH_BorderTopology.BottomLeft || topology == GH_BorderTopology.Left || topology == GH_BorderTopology.TopLeft;
            bool right = topology == GH_BorderTopology.BottomRight || topology == GH_BorderTopology.Right || topology == GH_BorderTopology.TopRight;
            bool top = topology == GH_BorderTopology.TopRight || topology == GH_BorderTopology.Top || topology == GH_BorderTopology.TopLeft;
            bool bottom = topology == GH_BorderTopology.BottomLeft || topology == GH_BorderTopology.Bottom || topology == GH_BorderTopology.BottomRight;

            float strength = settings.Edges.Strength / zoom;
            float reach = settings.Radius / zoom;
            float anchorX = left ? shape.Left : shape.Right;
            float anchorY = top ? shape.Top : shape.Bottom;
            // Only edges strictly closer than the strength can win, and on a tie the first one
            // found stays.
            float bestX = strength, bestY = strength;
            float? snappedX = null, snappedY = null;
            foreach (var target in targets) {
                // Targets whose gap to the shape exceeds the radius are skipped.
                if (!Nearby(shape, target, reach)) continue;
                // Both edges of a target are candidates, so a side can line up with a target's
                // side or abut it.
                if (left || right) { Closest(anchorX, target.Left, ref bestX, ref snappedX); Closest(anchorX, target.Right, ref bestX, ref snappedX); }
                if (top || bottom) { Closest(anchorY, target.Top, ref bestY, ref snappedY); Closest(anchorY, target.Bottom, ref bestY, ref snappedY); }
            }

            float l = shape.Left, t = shape.Top, r = shape.Right, btm = shape.Bottom;
            if (snappedX.HasValue) {
                float a = left ? snappedX.Value : l, b = right ? snappedX.Value : r;
                // The snap on an axis is dropped if the new size leaves the limits: moving the
                // left edge of 0 to 100 onto 95 with minimum width 10 gives 5 and is rejected.
                if (b - a >= minimum.Width - 0.01f && b - a <= maximum.Width + 0.01f) { l = a; r = b; guideX = snappedX; }
            }
            if (snappedY.HasValue) {
                float a = top ? snappedY.Value : t, b = bottom ? snappedY.Value : btm;
                if (b - a >= minimum.Height - 0.01f && b - a <= maximum.Height + 0.01f) { t = a; btm = b; guideY = snappedY; }
            }
            // The unchanged shape comes back when neither axis snapped, which Solved tests with
            // ==.
            return guideX == null && guideY == null ? shape : RectangleF.FromLTRB(l, t, r, btm);
        }

        static void Closest(float value, float candidate, ref float best, ref float? found) {
            float distance = Math.Abs(candidate - value);
            // Written as a negation so that a NaN distance never wins.
            if (!(distance < best)) return;
            best = distance;
            found = candidate;
        }

        static bool Nearby(RectangleF a, RectangleF b, float radius) {
            // Per-axis gap between the rectangles, zero where they overlap on that axis; gaps of 3
            // and 4 pass a radius of 5.
            float x = Math.Max(0f, Math.Max(a.Left - b.Right, b.Left - a.Right));
            float y = Math.Max(0f, Math.Max(a.Top - b.Bottom, b.Top - a.Bottom));
            return x * x + y * y <= radius * radius;
        }

        // The guide can only be drawn after GH has painted the border and its
        // labels, that is in the canvas's own post paint, not where this runs.
        static void Watch(GH_Canvas canvas) {
            // Already attached to this canvas, so subscribing again would paint twice.
            if (canvas == null || painted == canvas) return;
            // Detaches from any previous canvas first.
            Clear();
            painted = canvas;
            canvas.CanvasPostPaintObjects += Paint;
        }

        static void Clear() {
            guideX = guideY = null;
            if (painted == null) return;
            painted.CanvasPostPaintObjects -= Paint;
            painted = null;
        }

        static void Paint(GH_Canvas sender) {
            // The left button being up marks the end of the drag, so Paint detaches itself.
            if ((Control.MouseButtons & MouseButtons.Left) == 0) {
                bool had = guideX != null || guideY != null;
                Clear();
                if (had && sender.IsHandleCreated) {
                    // Once the mouse is up, paint once more so the guide goes away.
                    try { sender.BeginInvoke((Action)sender.Invalidate); } catch (InvalidOperationException) { }
                }
                return;
            }
            if (guideX == null && guideY == null) return;
            Guides(sender, SnapState.Settings.Edges, guideX, guideY);
        }

        /// <summary>
        /// Lines in a guide's own colour, width and dash, drawn the same for a resize and for the
        /// alignment drag; a null position draws no line on that axis.
        /// </summary>
        internal static void Guides(GH_Canvas sender, SnapGuideSettings guide, float? guideX, float? guideY) {
            // Dividing by zoom keeps the line's screen width constant, and each line spans the
            // visible region.
            float zoom = Math.Max(0.05f, sender.Viewport.Zoom);
            var visible = sender.Viewport.VisibleRegion;
            // Style 1 is dashed, 2 dotted, anything else solid.
            using (var pen = new Pen(System.Drawing.Color.FromArgb(guide.Argb), guide.Width / zoom) { DashStyle = guide.Style == 1 ? DashStyle.Dash : guide.Style == 2 ? DashStyle.Dot : DashStyle.Solid }) {
                if (guideX != null) sender.Graphics.DrawLine(pen, guideX.Value, visible.Top, guideX.Value, visible.Bottom);
                if (guideY != null) sender.Graphics.DrawLine(pen, visible.Left, guideY.Value, visible.Right, guideY.Value);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Jalvolix
{
    /// <summary>
    /// The pure decision of the alignment drag: which guides a moving rectangle snaps to.
    /// </summary>
    public static class AlignmentGeometry
    {
        /// <summary>
        /// Kind reported on an axis that found no guide within reach; both Snap paths start each
        /// axis at this.
        /// </summary>
        public const int None = 0;
        /// <summary>Guide is another component's edge, so corners meet cleanly.</summary>
        public const int Edge = 1;
        /// <summary>Guide is another component's centre line.</summary>
        public const int Centre = 2;
        /// <summary>Guide is the height of one of the moving component's own input or output ports.</summary>
        public const int Port = 3;

        /// <summary>
        /// How many times the alignment tolerance a port reaches before it stops
        /// attracting.
        /// </summary>
        public const float PortReach = 4f;

        /// <summary>
        /// Fold one distance into the running best snap on an axis.
        ///
        /// The distance is divided by the candidate's reach, so candidates with
        /// different reaches compete on how close they are relative to that reach.
        /// </summary>
        /// <param name="guide">receives the guide position on a snap; untouched on no snap,
        /// which is how the drag knows not to draw a line it did not earn</param>
        /// <param name="best">smallest normalised distance seen so far on this axis</param>
        /// <param name="reach">the threshold, in the same units as value and reference;
        /// non-positive disables a candidate entirely</param>
        private static void Consider(float value, float reference, int kind, float reach,
                                     ref float best, ref float delta, ref float? guide, ref int bestKind)
        {
            // A non-positive reach turns the candidate off before the division below, so a zero
            // strength never divides by zero.
            if (reach <= 0f) return;

            float raw = Math.Abs(reference - value);
            float distance = raw / reach;
            // Strict less-than means a tie keeps the earlier candidate, and a NaN distance never
            // wins. Since best starts at 1, only a raw distance strictly under reach can snap:
            // with reach 8, raw 6 gives 0.75, raw 8 gives 1 and is refused.
            if (!(distance < best)) return;

            best  = distance;
            // Signed so that adding delta to the moving position puts value exactly on reference:
            // value 98, reference 100 gives +2.
            delta = reference - value;
            guide = reference;
            bestKind = kind;
        }

        /// <summary>
        /// The offset that brings the moving rectangle's edges and centres onto the nearest
        /// target's edges and centres, within tolerance.
        /// </summary>
        public static PointF Snap(RectangleF moving, IEnumerable<RectangleF> targets, float tolerance,
                                  out float? guideX, out float? guideY)
        {
            // Anchors at the vertical centre and passes no ports, so only edge and centre guides
            // apply.
            return Snap(moving, targets, null, tolerance, moving.Top + moving.Height / 2f,
                        out guideX, out guideY, out _, out _);
        }

        /// <summary>
        /// The offset that brings the moving rectangle's edges and centres onto the nearest
        /// target's edges and centres, within tolerance, plus the offset that brings its
        /// ports onto the given port positions.
        ///
        /// anchorY is the height the port positions are measured against.
        /// </summary>
        public static PointF Snap(RectangleF moving, IEnumerable<RectangleF> targets,
                                  IEnumerable<PointF> ports, float tolerance, float anchorY,
                                  out float? guideX, out float? guideY, out int kindX, out int kindY)
        {
            guideX = guideY = null;
            kindX = kindY = None;

            float dx = 0f, dy = 0f;
            // 1 is the normalised reach itself, so a fresh axis accepts anything strictly inside
            // tolerance.
            float bestX = 1f, bestY = 1f;

            float movingX0 = moving.Left;
            float movingXM = moving.Left + moving.Width / 2f;
            float movingX1 = moving.Right;
            float movingY0 = moving.Top;
            float movingYM = moving.Top + moving.Height / 2f;
            float movingY1 = moving.Bottom;

            foreach (RectangleF r in targets)
            {
                float x0 = r.Left, xM = r.Left + r.Width / 2f, x1 = r.Right;

                // Order matters on ties: with strict comparison the first pairing and the first
                // target listed keep the guide.
                Consider(movingX0, x0, Edge,   tolerance, ref bestX, ref dx, ref guideX, ref kindX);
                Consider(movingX0, xM, Edge,   tolerance, ref bestX, ref dx, ref guideX, ref kindX);
                Consider(movingX0, x1, Edge,   tolerance, ref bestX, ref dx, ref guideX, ref kindX);
                Consider(movingXM, x0, Edge,   tolerance, ref bestX, ref dx, ref guideX, ref kindX);
                Consider(movingXM, xM, Centre, tolerance, ref bestX, ref dx, ref guideX, ref kindX);
                Consider(movingXM, x1, Edge,   tolerance, ref bestX, ref dx, ref guideX, ref kindX);
                Consider(movingX1, x0, Edge,   tolerance, ref bestX, ref dx, ref guideX, ref kindX);
                Consider(movingX1, xM, Edge,   tolerance, ref bestX, ref dx, ref guideX, ref kindX);
                Consider(movingX1, x1, Edge,   tolerance, ref bestX, ref dx, ref guideX, ref kindX);

                float y0 = r.Top, yM = r.Top + r.Height / 2f, y1 = r.Bottom;

                Consider(movingY0, y0, Edge,   tolerance, ref bestY, ref dy, ref guideY, ref kindY);
                Consider(movingY0, yM, Edge,   tolerance, ref bestY, ref dy, ref guideY, ref kindY);
                Consider(movingY0, y1, Edge,   tolerance, ref bestY, ref dy, ref guideY, ref kindY);
                Consider(movingYM, y0, Edge,   tolerance, ref bestY, ref dy, ref guideY, ref kindY);
                Consider(movingYM, yM, Centre, tolerance, ref bestY, ref dy, ref guideY, ref kindY);
                Consider(movingYM, y1, Edge,   tolerance, ref bestY, ref dy, ref guideY, ref kindY);
                Consider(movingY1, y0, Edge,   tolerance, ref bestY, ref dy, ref guideY, ref kindY);
                Consider(movingY1, yM, Edge,   tolerance, ref bestY, ref dy, ref guideY, ref kindY);
                Consider(movingY1, y1, Edge,   tolerance, ref bestY, ref dy, ref guideY, ref kindY);
            }

            if (ports != null)
            {
                // Ports reach further than edges and centres: the middle column against a
                // port's X, anchorY against a port's Y.
                float portBestX = 1f, portBestY = 1f;
                // Ports keep their own running best so they compete only with each other; the
                // result then replaces the edge and centre result rather than racing it.
                float portDx = 0f, portDy = 0f;
                float? portGuideX = null, portGuideY = null; int portKindX = None, portKindY = None;

                foreach (PointF p in ports)
                {
                    // The wider reach still normalises to 0..1: with tolerance 5, reach is 20, and
                    // a port 12 away scores 0.6.
                    Consider(movingXM, p.X, Port, tolerance * PortReach, ref portBestX, ref portDx, ref portGuideX, ref portKindX);
                    Consider(anchorY,  p.Y, Port, tolerance * PortReach, ref portBestY, ref portDy, ref portGuideY, ref portKindY);
                }

                // Port guides win over child-object guides on the same axis: the point of the
                // request is that ports line up, not just that something nearby does.
                if (portGuideX != null) { dx = portDx; guideX = portGuideX; kindX = portKindX; }
                // Applied even when an edge or centre on this axis was closer in absolute terms.
                if (portGuideY != null) { dy = portDy; guideY = portGuideY; kindY = portKindY; }
            }

            return new PointF(dx, dy);
        }

        /// <summary>
        /// Whether segment ab and segment cd cross, or pass within tolerance of one
        /// another.
        /// </summary>
        public static bool Crosses(PointF a, PointF b, PointF c, PointF d, float tolerance)
        {
            // Parametric segment test; the denominator is the cross product of the two directions,
            // near zero when they are parallel or degenerate.
            float r = (b.X - a.X), s = (b.Y - a.Y);
            float t = (d.X - c.X), u = (d.Y - c.Y);
            float denominator = r * u - s * t;

            if (Math.Abs(denominator) > 1e-6f)
            {
                // along is the position on ab and other the position on cd; both within 0..1 means
                // the crossing lies on both segments.
                float along = ((c.X - a.X) * u - (c.Y - a.Y) * t) / denominator;
                float other = ((c.X - a.X) * s - (c.Y - a.Y) * r) / denominator;
                if (along >= 0f && along <= 1f && other >= 0f && other <= 1f) return true;
            }

            // Reached for parallel segments and for misses: each endpoint is measured against
            // WireGeometry.Closest on the other segment.
            return ShelfRuntime.Distance(a, WireGeometry.Closest(c, d, a)) <= tolerance
                || ShelfRuntime.Distance(b, WireGeometry.Closest(c, d, b)) <= tolerance
                || ShelfRuntime.Distance(c, WireGeometry.Closest(a, b, c)) <= tolerance
                || ShelfRuntime.Distance(d, WireGeometry.Closest(a, b, d)) <= tolerance;
        }

        /// <summary>
        /// The shared decision for every kind of alignment: the moving component's
        /// centres and edges against the same things on the others, and its ports
        /// measured against one common anchor height.
        ///
        /// Separate toggles in the settings so each kind can be turned off.
        /// </summary>
        public static PointF Snap(RectangleF moving, IEnumerable<RectangleF> targets,
                                  IEnumerable<PointF> ports, SnapSettings settings, float zoom,
                                  float anchorY, out float? guideX, out float? guideY, out int kindX, out int kindY)
        {
            // Materialised once so the sequence is enumerated a single time and its Count can size
            // the anchor list.
            var ownPorts = ports == null ? null : ports.ToList();
            // Every port shares the one anchor height.
            return Snap(moving, targets, ownPorts, ownPorts == null ? null : Enumerable.Repeat(anchorY, ownPorts.Count).ToList(), settings, zoom,
                        out guideX, out guideY, out kindX, out kindY);
        }

        /// <summary>Resolved candidates: each port paired with the anchor height it is measured against.</summary>
        public static PointF Snap(RectangleF moving, IEnumerable<RectangleF> targets,
                                  IList<PointF> ports, IList<float> anchors, SnapSettings settings,
                                  float zoom, out float? guideX, out float? guideY, out int kindX, out int kindY)
        {
            // Keeps the divisions below finite and positive; at the floor, a 20 pixel setting
            // spans 400 document units.
            zoom = Math.Max(0.05f, zoom);
            guideX = guideY = null;
            kindX = kindY = None;

            float dx = 0f, dy = 0f;
            float bestX = 1f, bestY = 1f;

            float movingXM = moving.Left + moving.Width / 2f;
            float movingYM = moving.Top + moving.Height / 2f;

            // Settings are in screen pixels; dividing by zoom gives document units.
            float radius = settings.Radius / zoom;

            // Targets beyond radius are dropped before any candidate is weighed, however strong a
            // setting is.
            foreach (RectangleF r in targets)
                if (!Nearby(moving, r, radius)) continue;
                else
                {
                    // Centres go first, so on an equal normalised distance the centre guide is
                    // kept over an edge.
                    if (settings.Centers.Enabled)
                    {
                        Consider(movingXM, r.Left + r.Width / 2f, Centre,
                                 settings.Centers.Strength / zoom, ref bestX, ref dx, ref guideX, ref kindX);
                        Consider(movingYM, r.Top + r.Height / 2f, Centre,
                                 settings.Centers.Strength / zoom, ref bestY, ref dy, ref guideY, ref kindY);
                    }

                    if (settings.Edges.Enabled)
                    {
                        // Only like edges and opposite edges pair here; centre-to-edge pairings
                        // belong to the tolerance overload alone.
                        float reach = settings.Edges.Strength / zoom;

                        Consider(moving.Left, r.Left, Edge, reach, ref bestX, ref dx, ref guideX, ref kindX);
                        Consider(moving.Left, r.Right, Edge, reach, ref bestX, ref dx, ref guideX, ref kindX);
                        Consider(moving.Right, r.Left, Edge, reach, ref bestX, ref dx, ref guideX, ref kindX);
                        Consider(moving.Right, r.Right, Edge, reach, ref bestX, ref dx, ref guideX, ref kindX);

                        Consider(moving.Top, r.Top, Edge, reach, ref bestY, ref dy, ref guideY, ref kindY);
                        Consider(moving.Top, r.Bottom, Edge, reach, ref bestY, ref dy, ref guideY, ref kindY);
                        Consider(moving.Bottom, r.Top, Edge, reach, ref bestY, ref dy, ref guideY, ref kindY);
                        Consider(moving.Bottom, r.Bottom, Edge, reach, ref bestY, ref dy, ref guideY, ref kindY);
                    }
                }

            // Ports need both lists and the toggle; missing either leaves the edge and centre
            // result untouched.
            if (settings.Wires.Enabled && ports != null && anchors != null)
            {
                // Each nearby port's height against its anchor; a port snap takes over the
                // vertical axis.
                float portBest = 1f, portDy = 0f;
                float? portGuide = null;
                int portKind = None;

                // Pairs up to the shorter list; unmatched ports or anchors are ignored.
                for (int i = 0; i < ports.Count && i < anchors.Count; i++)
                    if (Nearby(moving, new RectangleF(ports[i], SizeF.Empty), radius))
                        Consider(anchors[i], ports[i].Y, Port,
                                 settings.Wires.Strength / zoom, ref portBest, ref portDy, ref portGuide, ref portKind);

                // A port snap replaces any vertical edge or centre snap, closer or not.
                if (portGuide != null) { dy = portDy; guideY = portGuide; kindY = Port; }
            }

            return new PointF(dx, dy);
        }

        /// <summary>Whether two rectangles are within radius of one another, gap included.</summary>
        static bool Nearby(RectangleF a, RectangleF b, float radius)
        {
            // Horizontal separation, zero when the rectangles overlap in X: a right edge at 100
            // and a left edge at 103 give 3.
            float gapX = Math.Max(0f, Math.Max(a.Left - b.Right, b.Left - a.Right));
            float gapY = Math.Max(0f, Math.Max(a.Top - b.Bottom, b.Top - a.Bottom));
            // Squared to skip the root and inclusive: gaps of 3 and 4 are 5 apart, which a radius
            // of 5 accepts.
            return gapX * gapX + gapY * gapY <= radius * radius;
        }
    }
}

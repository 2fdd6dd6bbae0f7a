using System;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace IslandGolf.Models
{
    // The cup: a super-ellipse blob with its own direction and squash. EdgeToward bisects
    // outward along the ray using Contains; the inward point is the centre.
    public partial class Pin : ObservableObject, IMove, IIsland
    {
        public int Seed { get; private set; }

        [ObservableProperty] private double _w;
        [ObservableProperty] private double _h;
        [ObservableProperty] private double _x;
        [ObservableProperty] private double _y;
        [ObservableProperty] private double _a;

        // The blob outline in local space, used for hit testing.
        public Geometry Outline { get; private set; } = Geometry.Empty;
        // One blob in render space. The outline is seeded: same seed, same blob, every run.
        public static Pin Create(Point cup, double radius, int seed) => new Pin
        {
            W = radius * 2, H = radius * 2,
            X = cup.X - radius, Y = cup.Y - radius,
            Seed = seed,
            Outline = BuildOutline(radius, new Random(seed)),
        };

        // Center, X and Y are absolute render-space coordinates.
        public Point GetCenterPoint() => new Point(X + W * 0.5, Y + H * 0.5);
        const double RingInset = 3;

        // The blob: 10 points on the inset circle, each pushed outward by its own factor, squashed
        // along one axis and spun by a random angle. One roll picks the rarities: two opposite lobes
        // dip (1 in 5) or a single lobe dips (up to 45%). Closed smoothing with cubic segments.
        const int Lobes = 10;   // bezier segments = lobe count

        static Geometry BuildOutline(double radius, Random random)
        {
            // Inset by RingInset so the rim stays inside the W by H box. k stays below 1 and flat
            // at most 1, so no point lies more than radius - 3 from the centre.
            var r = radius - RingInset;
            // flat lies in [0.68, 1.0); only the rotated minor axis is squashed.
            var flat = 0.68 + random.NextDouble() * 0.32;     // squash: 0.68 gives 2:3 ovals, 1.0 a circle
            var angle = random.NextDouble() * Math.PI * 2;
            // picks below 0.2 dips two opposite lobes, 0.2 to 0.45 dips one, and anything higher
            // dips none.
            var picks = random.NextDouble();                  // one roll, two rarities
            // Always drawn, even with no dip, so every seed consumes the same sequence. Adding,
            // removing or reordering any draw changes every blob for existing seeds.
            var dipped = random.Next(Lobes);

            var center = new Point(radius, radius);
            var pts = new Point[Lobes];
            for (var i = 0; i < Lobes; i++)
            {
                var t = Math.PI * 2 * i / Lobes;
                // >= 0.88 always, before any dip
                var k = 0.88 + random.NextDouble() * 0.12;
                // The opposite lobe is half the ring away, e.g. dipped 7 pairs with (7 + 5) % 10 =
                // 2.
                if (picks < 0.2 && (i == dipped || i == (dipped + Lobes / 2) % Lobes)) k *= 0.72;
                else if (picks < 0.45 && i == dipped) k *= 0.7;
                var u = new Vector(Math.Cos(t) * r * k, Math.Sin(t) * r * k * flat);
                // Rotates u by angle about the box centre (radius, radius), in local space.
                pts[i] = center + new Vector(u.X * Math.Cos(angle) - u.Y * Math.Sin(angle), u.X * Math.Sin(angle) + u.Y * Math.Cos(angle));
            }

            // Catmull-Rom as a closed bezier spline: tangent at P1 = (P2 - P0)/6.
            var figure = new PathFigure { StartPoint = pts[0], IsClosed = true, IsFilled = true };
            for (var i = 0; i < Lobes; i++)
            {
                // Indices wrap so the spline closes smoothly: i = 0 uses pts[9] as p0, and i = 9
                // uses pts[0] and pts[1] as p2 and p3.
                var p0 = pts[(i - 1 + Lobes) % Lobes]; var p1 = pts[i]; var p2 = pts[(i + 1) % Lobes]; var p3 = pts[(i + 2) % Lobes];
                figure.Segments.Add(new BezierSegment(p1 + (p2 - p0) / 6, p2 - (p3 - p1) / 6, p2, true));
            }
            var geometry = new PathGeometry { Figures = { figure } };
            // Frozen, so the shared Outline cannot be changed after creation.
            geometry.Freeze();
            return geometry;
        }

        /// <summary>
        /// The circle test is a cheap reject before FillContains. The point is moved into local
        /// space by subtracting X and Y.
        /// </summary>
        public bool Contains(Point p) => (p - GetCenterPoint()).LengthSquared <= (W * W + H * H) * 0.25
            && Outline.FillContains(new Point(p.X - X, p.Y - Y));   // the blob's reach, not the box's corners

        // Distance from centre along a world-space angle to the rim: bisect along the ray.
        public double EdgeToward(double angle)
        {
            var center = GetCenterPoint(); var dir = new Vector(Math.Cos(angle), Math.Sin(angle));
            // The rim never lies past W/2 from the centre, so the answer lies in this range.
            // Twelve halvings give W/2 / 4096, about 0.005 for radius 20.
            double lo = 0, hi = W * 0.5;
            for (var i = 0; i < 12; i++) { var mid = (lo + hi) / 2; if (Contains(center + dir * mid)) lo = mid; else hi = mid; }
            // lo is the last distance found inside, so it is 0 if no probe hits.
            return lo;
        }
    }
}

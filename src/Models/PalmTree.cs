using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Point = System.Windows.Point;

namespace IslandGolf.Models;

public partial class PalmTree : ObservableObject, IMove
{
    [ObservableProperty]
    private double _w, _h, _x, _y, _a;

    /// <summary>
    /// Palm foliage: every frond one curling sweep with a narrow parasol of
    /// leaflets blown back along it. Frozen, and the same shape every time
    /// for the same seed.
    /// </summary>
    public Geometry Fronds { get; }

    /// <summary>A shorter ring of fronds, turned half a gap against the rest.</summary>
    public Geometry UpperFronds { get; }

    /// <summary>
    /// Every frond's mid-rib as a line, to be drawn in
    /// <see cref="RibThickness"/>-wide strokes.
    /// </summary>
    public Geometry Ribs { get; }

    /// <summary>
    /// How wide the ridge lines ought to be drawn, so frond crossings read as a
    /// thickened mid-rib rather than a hole in the canopy. Scales with the crown.
    /// </summary>
    public double RibThickness => Math.Max(0.6, CanopyRadius * 0.03);

    /// <summary>Coconuts under the crown, round and ripe without reading as flowers.</summary>
    public Geometry Coconuts { get; }

    public double CanopyRadius => W * 0.5;

    /// <summary>The trunk's own radius, so foliage can meet it at the centre instead of leaving a gap around it.</summary>
    public double TrunkRadius { get; }

    /// <summary>What it was grown from, so a slightly different canopy is reproducible on demand.</summary>
    public int Seed { get; }

    public PalmTree(Point center, double canopyRadius, double trunkRadius, int seed)
    {
        Seed = seed;
        // All randomness comes from this one Random, so the order of the draws below must stay
        // fixed for a seed to rebuild the same tree.
        var random = new Random(seed);
        // All geometry is drawn in a local square of side 2 * canopyRadius whose centre is
        // (canopyRadius, canopyRadius); X and Y place that square's top-left corner.
        W = H = canopyRadius * 2;
        X = center.X - canopyRadius;
        Y = center.Y - canopyRadius;
        A = random.NextDouble() * 360;
        TrunkRadius = trunkRadius;

        var ribs = new PathGeometry();
        // Curl is ±0.12 to ±0.20, and both rings share it so every frond sweeps the same way.
        double curl = (random.Next(2) == 0 ? 1 : -1) * (0.12 + random.NextDouble() * 0.08);
        // Next(7, 10) gives 7 to 9 fronds, so the upper ring gets 5 to 7.
        int frondCount = random.Next(7, 10);

        Fronds = BuildFronds(canopyRadius, frondCount, 0, 0.85, 1.0, curl, ribs, random);

        // A shorter ring of fronds, turned half a gap, fills in between the
        // longer ones.
        UpperFronds = BuildFronds(canopyRadius, frondCount - 2, 0.5, 0.55, 0.72, curl, ribs, random);

        // Freeze only after both BuildFronds calls have added their ribs.
        ribs.Freeze();
        Ribs = ribs;

        var coconuts = new GeometryGroup();
        // The 1.5 floor keeps small palms' nuts visible; canopyRadius 40 gives 3.4.
        double nutRadius = Math.Max(1.5, canopyRadius * 0.085);
        for (int i = 0; i < 3; i++)
        {
            // The nuts are a third of a turn apart plus up to one radian of jitter, with centres
            // 0.9 radii out, so they overlap.
            double a = Math.PI * 2 * i / 3 + random.NextDouble();
            coconuts.Children.Add(new EllipseGeometry(
                new Point(canopyRadius, canopyRadius) +
                    new Vector(Math.Cos(a), Math.Sin(a)) * nutRadius * 0.9, nutRadius, nutRadius));
        }
        coconuts.Freeze();
        Coconuts = coconuts;
    }

    public Point GetCenterPoint() => new(X + W * 0.5, Y + H * 0.5);

    /// <summary>
    /// Lays a ring of fronds out as continuous curling ribbons that reach from
    /// near the centre out to the tip, each with a narrow parasol of leaflets
    /// folded back along it, swelling towards the middle and tapering back out
    /// to the tip. Each frond's mid-rib is added to <paramref name="ribs"/>.
    /// <paramref name="offset"/> turns the ring by a fraction of a gap, so two
    /// rings of them interleave.
    /// </summary>
    static Geometry BuildFronds(double radius, int count, double offset, double shortest, double longest,
        double curl, PathGeometry ribs, Random random)
    {
        var fronds = new PathGeometry { FillRule = FillRule.Nonzero };
        var centre = new Point(radius, radius);

        for (int i = 0; i < count; i++)
        {
            // The jitter moves each frond by at most ±0.175 of a gap.
            double a = Math.PI * 2 * (i + offset + (random.NextDouble() - 0.5) * 0.35) / count;
            double length = radius * (shortest + random.NextDouble() * (longest - shortest));
            double maxHalf = length * (0.26 + random.NextDouble() * 0.06);
            var outward = new Vector(Math.Cos(a), Math.Sin(a));
            var sideways = new Vector(-outward.Y, outward.X);

            // Each sweep arcs to one side and dies in a single fine point.
            var bend = centre + outward * length * 0.55 + sideways * (length * curl * (0.8 + random.NextDouble() * 0.4));
            var tip = centre + outward * length + sideways * (length * curl * 0.6);

            // Uses the same control points as the rib segment, so leaflets sit on the drawn rib.
            Point At(double t) => new(
                (1 - t) * (1 - t) * centre.X + 2 * (1 - t) * t * bend.X + t * t * tip.X,
                (1 - t) * (1 - t) * centre.Y + 2 * (1 - t) * t * bend.Y + t * t * tip.Y);

            // The unit direction the sweep is heading in at t.
            Vector TangentAt(double t)
            {
                var v = 2 * (1 - t) * (bend - centre) + 2 * t * (tip - bend);
                v.Normalize();
                return v;
            }

            var rib = new PathFigure { StartPoint = centre };
            rib.Segments.Add(new QuadraticBezierSegment(bend, tip, true));
            ribs.Figures.Add(rib);

            // Because t * 1.08 reaches 1 near t = 0.93, the width falls to the 1.5 floor at the
            // last sections.
            double Half(double t) => maxHalf * Math.Pow(Math.Sin(Math.PI * Math.Min(1, t * 1.08)), 0.6) + 1.5;
            // This gives 6 to 14 sections; length 35 gives 10.
            int sections = Math.Clamp((int)(length / 3.5), 6, 14);
            double step = length * 0.88 / sections;
            for (int j = 0; j < sections; j++)
            {
                // t runs from 0.1 to 0.98; the clamp's minimum of 6 keeps sections - 1 non-zero.
                double t = 0.1 + 0.88 * j / (sections - 1);
                var at = At(t);
                var along = TangentAt(t);
                var across = new Vector(-along.Y, along.X);
                double where = Half(t);
                double baseWhere = step * 0.55;

                foreach (int side in new[] { 1, -1 })
                {
                    // Leaflets run back towards the trunk with only a little
                    // pull out to either side, clasping the stalk rather than
                    // fanning out from it awkwardly.
                    var hand = across * side * 0.85 + along * 0.75;
                    hand.Normalize();

                    var outer = at + hand * where;
                    var trunkSide = at - along * baseWhere;
                    var tipSide = at + along * baseWhere;
                    // Swapping makes every leaflet wind the same way, so nonzero filling keeps
                    // overlaps solid instead of cancelling them into holes.
                    if (Cross(outer - trunkSide, tipSide - trunkSide) < 0)
                        (tipSide, trunkSide) = (trunkSide, tipSide);

                    var leaflet = new PathFigure { StartPoint = trunkSide, IsClosed = true, IsFilled = true };
                    leaflet.Segments.Add(new LineSegment(outer, true));
                    leaflet.Segments.Add(new LineSegment(tipSide, true));
                    fronds.Figures.Add(leaflet);
                }
            }
        }
        fronds.Freeze();
        return fronds;
    }

    /// <summary>The z-component of the two vectors' cross product, to tell their order around.</summary>
    static double Cross(Vector u, Vector v) => u.X * v.Y - u.Y * v.X;
}

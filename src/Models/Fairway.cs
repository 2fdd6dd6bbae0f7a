using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace IslandGolf.Models;

// sand tan ellipse, the playfield
public partial class Fairway : ObservableObject, IMove, IIsland
{
    private const int Lobes = 8;
    private const double RingInset = 3;

    [ObservableProperty] private double _w;
    [ObservableProperty] private double _h;
    [ObservableProperty] private double _x;
    [ObservableProperty] private double _y;
    [ObservableProperty] private double _a;

    private readonly double[] _radii;

    public Fairway(int seed)
    {
        // the lobe pattern is this island's fingerprint, its bays and headlands,
        // drawn off the seed so a hole replayed from its seed gets the same shape
        Seed = seed;
        var random = new Random(seed);
        // each lobe keeps 78 to 100 percent of its radius, so the shape stays inside the inset
        // ellipse
        _radii = Enumerable.Range(0, Lobes).Select(_ => 0.78 + random.NextDouble() * 0.22).ToArray();
    }

    // the seed the lobe pattern is built from
    public int Seed { get; }

    [ObservableProperty] private Geometry _outline = Geometry.Empty;

    public Point GetCenterPoint() => new(X + W * 0.5, Y + H * 0.5);

    public bool Contains(Point p)
    {
        // only the outline needs an exact hit shape, so the bounding ellipse
        // keeps the cheap reject and the path stops being built on every hit
        if ((p - GetCenterPoint()).LengthSquared > (W * W + H * H) * 0.25) return false;
        return Outline.FillContains(ToLocal(p));
    }

    // the sand wants its own outline, a derived rock ring keeps the same lobes so it
    // never misses the sand under the ball
    protected virtual double Inset => RingInset;

    /// <summary>
    /// only size rebuilds the path, moving or turning goes through ToLocal instead
    /// </summary>
    partial void OnWChanged(double value) => Outline = BuildOutline();

    partial void OnHChanged(double value) => Outline = BuildOutline();

    private Geometry BuildOutline()
    {
        if (W <= 0 || H <= 0) return Geometry.Empty;
        double rx = W * 0.5 - Inset, ry = H * 0.5 - Inset;
        var points = new Point[Lobes];
        for (int i = 0; i < Lobes; i++)
        {
            double t = 2 * Math.PI * i / Lobes;
            points[i] = new Point(W * 0.5 + Math.Cos(t) * rx * _radii[i], H * 0.5 + Math.Sin(t) * ry * _radii[i]);
        }
        var f = new PathFigure { StartPoint = points[0], IsClosed = true, IsFilled = true };
        for (int i = 0; i < Lobes; i++)
        {
            var p0 = points[(i - 1 + Lobes) % Lobes];
            var p1 = points[i];
            var p2 = points[(i + 1) % Lobes];
            var p3 = points[(i + 2) % Lobes];
            // catmull-rom to bezier, sixth-of-chord handles make the curve pass smoothly through
            // every lobe point, and the wrapped indices close it on points[0]
            f.Segments.Add(new BezierSegment(p1 + (p2 - p0) / 6, p2 - (p3 - p1) / 6, p2, true));
        }
        var g = new PathGeometry(new[] { f });
        g.Freeze();
        return g;
    }

    private Point ToLocal(Point world)
    {
        var m = Matrix.Identity;
        m.RotateAt(A, W * 0.5, H * 0.5);
        m.Translate(X, Y);
        // the matrix maps local to world, inverted it takes the hit point back into outline space
        m.Invert();
        return m.Transform(world);
    }
}

using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace IslandGolf.Models;

/// <summary>
/// A boulder obstacle: an irregular seeded outline with a smaller, brighter facet shifted toward
/// the top-left.
/// </summary>
public partial class Boulder : ObservableObject, IMove
{
    [ObservableProperty]
    private double _w;

    [ObservableProperty]
    private double _h;

    [ObservableProperty]
    private double _x;

    [ObservableProperty]
    private double _y;

    [ObservableProperty]
    private double _a;

    public Geometry Outline { get; }
    public Geometry Facet { get; }

    /// <summary>
    /// Only W is read; the constructor sets H equal to W, but H can be changed separately
    /// afterwards.
    /// </summary>
    public double Radius => W * 0.5;

    /// <summary>The seed its shape was drawn from.</summary>
    public int Seed { get; }

    public Boulder(Point center, double radius, int seed)
    {
        Seed = seed;

        // Seeded, so the same seed always draws the same shape.
        var random = new Random(seed);

        // X/Y are the top-left of the bounding box, so center and radius become a box.
        W = H = radius * 2;
        X = center.X - radius;
        Y = center.Y - radius;
        A = 0;

        // The upper bound is exclusive, so an outline has 6 to 9 vertices.
        int points = random.Next(6, 10);

        // Vertical squash applied to the outline.
        double squash = 0.75 + random.NextDouble() * 0.2;

        var vertices = new Point[points];
        for (int i = 0; i < points; i++)
        {
            // Each angle moves at most a quarter step either way, so neighbouring vertices never
            // swap order and the polygon never crosses itself.
            double angle = 2 * Math.PI * (i + (random.NextDouble() - 0.5) * 0.5) / points;
            // Reach is 68% to 100% of the radius, and squash stays at or below 0.95, so the
            // outline always fits inside the W by H box.
            double reach = radius * (0.68 + random.NextDouble() * 0.32);

            vertices[i] = new Point(radius, radius)
                + new Vector(Math.Cos(angle) * reach, Math.Sin(angle) * reach * squash);
        }

        // Vertices are in local coordinates with the origin at the box's top-left.
        Outline = Polygon(vertices);

        // The same outline shrunk to 58% and shifted toward the top-left.
        var shift = new Vector(-radius * 0.14, -radius * 0.16);
        // Example with radius 10: the vertex (20,10) becomes (10,10) + (-1.4,-1.6) + (10,0)*0.58 =
        // (15.8,8.4).
        Facet = Polygon(vertices.Select(
            p => new Point(radius, radius) + shift + (p - new Point(radius, radius)) * 0.58).ToArray());
    }

    public Point GetCenterPoint() => new(X + W * 0.5, Y + H * 0.5);

    /// <summary>Whether the point falls inside the boulder's outline.</summary>
    public bool Contains(Point p)
    {
        // Builds the local-to-world transform (rotate about the local centre, then move to X,Y)
        // and inverts it. This maps the world point into the outline's own coordinates.
        var inverse = Matrix.Identity;
        inverse.RotateAt(A, W * 0.5, H * 0.5);
        inverse.Translate(X, Y);
        inverse.Invert();

        return Outline.FillContains(inverse.Transform(p));
    }

    private static Geometry Polygon(Point[] points)
    {
        // Needs at least one point, since points[0] throws on an empty array.
        var figure = new PathFigure { StartPoint = points[0], IsClosed = true, IsFilled = true };
        figure.Segments.Add(new PolyLineSegment(points.Skip(1), true));

        var geometry = new PathGeometry(new[] { figure });
        // A frozen geometry is immutable and can be shared across threads.
        geometry.Freeze();
        return geometry;
    }
}

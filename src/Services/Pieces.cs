/*
 * Immutable value records for rectangle, piece and disc geometry, with Box copying position and
 * size to and from System.Windows.Rect.
 */
using System.Windows;

namespace IslandGolf.Services;

public sealed record Box(double X, double Y, double W, double H)
{
    public static Box Of(Rect r) => new Box(r.X, r.Y, r.Width, r.Height);
    public Rect ToRect() => new Rect(X, Y, W, H);
}

public sealed record Piece(double X, double Y, double W, double H, double A, int Seed);

public sealed record Disc(double X, double Y, double Radius, int Seed, double Trunk = 0);

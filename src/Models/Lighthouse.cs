using System.Windows;

namespace IslandGolf.Models;

public class Lighthouse
{
    /// <summary>Clear, empty ground around it, kept off the path and the foliage.</summary>
    public const double Room = 60;

    public double X { get; init; }
    public double Y { get; init; }

    /// <summary>
    /// Scale defaults to 1, so an object initializer may leave it out.
    /// </summary>
    public double Scale { get; init; } = 1;

    /// <summary>The shadow falls down-right and the tower reaches a little over it.</summary>
    public static readonly Vector ShadowReach = new(95, 95);
}

using System.Windows;

namespace IslandGolf.Models;

/// <summary>
/// Points exactly on the rim count as inside, because the test uses &lt;=.
/// </summary>
internal static class IslandMath
{
    /// <summary>True when <paramref name="p"/> is inside the disc of the given radius.</summary>
    public static bool CircleContains(Point center, double radius, Point p)
        => (p - center).Length <= radius;
}

using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;

namespace IslandGolf.Models;

// A tee: a rectangle with a size, a spot and an angle in degrees.
public partial class Tee : ObservableObject, IMove, IIsland
{
    [ObservableProperty] double _w, _h, _x, _y, _a;

    /// <summary>
    /// X and Y are the top-left corner, so the tee turns about this center.
    /// </summary>
    public Point GetCenterPoint() => new(X + W * .5, Y + H * .5);

    // Whether a point lands on the tee itself — the rectangle in its own angle.
    public bool Contains(Point p)
    {
        var center = GetCenterPoint();
        // Turning the point by -A puts it in the tee's own axes. A 40×10 tee at 90° contains a
        // point 15 below its center, since u = 15 ≤ 20 and v = 0 ≤ 5.
        var rad = -A * Math.PI / 180;
        var dx = p.X - center.X; var dy = p.Y - center.Y;
        var u = dx * Math.Cos(rad) - dy * Math.Sin(rad);
        var v = dx * Math.Sin(rad) + dy * Math.Cos(rad);
        return Math.Abs(u) <= W * .5 && Math.Abs(v) <= H * .5;
    }
}

// A hole's wind: the direction it blows toward in degrees, clockwise from +x, and its speed.
public readonly record struct Wind(double Direction, double Speed)
{
    public const double MaxSpeed = 22;
    /// <summary>
    /// Each hole's direction stays within ±25° of the day's.
    /// </summary>
    const double Veer = 25;
    /// <summary>
    /// Weights sum to 1. The ranges overlap by one, and Condition labels by Min + 1, so Light
    /// starts at 4, Breezy at 9 and Windy at 15.
    /// </summary>
    public static readonly (string Name, double Min, double Max, double Weight)[] Conditions = { ("Calm", 0, 4, .2), ("Light", 3, 9, .35), ("Breezy", 8, 15, .3), ("Windy", 14, 22, .15) };

    // Builds a course's wind: a condition is picked by weight, a base direction for the day, and each
    // hole veers around it, its speed kept within the condition's range.
    public static IReadOnlyList<Wind> ForCourse(int holes, Random random)
    {
        var pick = random.NextDouble() * Conditions.Sum(c => c.Weight);
        // A pick of 0.6 leaves 0.4, then 0.05, then -0.25, so the day is Breezy. The last
        // condition catches any rounding left over.
        var day = Conditions.First(c => (pick -= c.Weight) <= 0 || c == Conditions[^1]);
        var direction = random.NextDouble() * 360;
        // Adding 360 before % keeps the direction in [0, 360); speeds are whole numbers. With zero
        // holes the list is empty.
        return Enumerable.Range(0, holes).Select(_ => new Wind(((direction + (random.NextDouble() * 2 - 1) * Veer) + 360) % 360, Math.Round(day.Min + random.NextDouble() * (day.Max - day.Min)))).ToList();
    }

    // How hard: the condition this speed puts it in — at or over the next one's floor, or the first's at calm.
    public string Condition { get { var speed = Speed; return Conditions.Skip(1).LastOrDefault(c => speed >= c.Min + 1, Conditions[0]).Name; } }

    // Where the wind is blowing FROM, compass-wise.
    public string From { get => new[] { "N", "NNE", "NE", "ENE", "E", "ESE", "SE", "SSE", "S", "SSW", "SW", "WSW", "W", "WNW", "NW", "NNW" }[(int)Math.Round((Direction + 180 + 90 + 360) % 360 / 22.5) % 16]; }

    // Toward: the unit vector the wind's blowing toward.
    public Vector Toward => new(Math.Cos(Direction * Math.PI / 180), Math.Sin(Direction * Math.PI / 180));
}

using System.Windows.Media;

namespace IslandGolf.Models;

// walk on wooden dock with a ladder down one side, the ball rolls off the far
// end straight into the water
//
// per-instance x y angle so a level can set its own pier
public class Dock
{
    // unit length deck is this long, the beam comes out at 43.2
    public const double Scale = 1.8;
    /// <summary>
    /// deck length scales the same way, 62 units come out at 111.6
    /// </summary>
    public const double Reach = Scale * 62;
    public const double Beam = Scale * 24;
    public double X { get; init; }
    public double Y { get; init; }
    public double A { get; init; }
    public Brush Stripe { get; init; } = Brushes.SteelBlue;
}

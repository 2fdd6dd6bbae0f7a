/*
 * Settable W, H, X, Y and A values alongside a center point.
 */
using System.Windows;

namespace IslandGolf.Models;

public interface IMove
{
    double W { get; set; }
    double H { get; set; }
    double X { get; set; }
    double Y { get; set; }
    double A { get; set; }
    Point GetCenterPoint();
}

/*
 * A sized shape with a center, able to test point containment.
 */
using System.Windows;

namespace IslandGolf.Models;

public interface IIsland
{
    bool Contains(Point p);
    Point GetCenterPoint();
    double W { get; }
    double H { get; }
}

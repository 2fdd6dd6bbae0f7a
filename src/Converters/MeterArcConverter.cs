using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using IslandGolf.Models;

namespace IslandGolf;

/// <summary>Meter bars as partial arcs. Parameter is "radius,floor": the value is the percent
/// that's FILLED — an arc from the floor up to that value, rather than from the dial's bottom edge.
/// A value at or below the floor renders empty.</summary>
public class MeterArcConverter : IValueConverter
{
    public const double Size = 140;
    private const double StartAngle = 135;
    private const double Sweep = 270;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The parameter must be a string "radius" or "radius,floor", and a missing floor counts as
        // 0. Invariant parsing keeps "." as the decimal separator whatever the UI culture.
        var parts = ((string)parameter).Split(',');
        double r = double.Parse(parts[0], CultureInfo.InvariantCulture);
        double floor = parts.Length > 1 ? double.Parse(parts[1], CultureInfo.InvariantCulture) : 0;
        double filled = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
        // Nothing to draw when the value does not exceed the floor, so no zero-length or backwards
        // arc is built.
        if (filled <= floor) return Geometry.Empty;
        var start = PointAt(floor, r);
        var end = PointAt(filled, r);
        // Start and end points alone can't tell ArcSegment which way round to go, so spans over
        // 180 degrees of the 270-degree sweep must take the long arc.
        bool largeArc = (Math.Clamp(filled, 0, SwingMeter.Max) - floor) / SwingMeter.Max * Sweep > 180;
        var figure = new PathFigure { StartPoint = start };
        figure.Segments.Add(new ArcSegment(end, new System.Windows.Size(r, r), 0, largeArc, SweepDirection.Clockwise, true));
        var geometry = new PathGeometry(new[] { figure });
        // Frozen, so the geometry can't change after it is handed to the binding.
        geometry.Freeze();
        return geometry;
    }

    /// <summary>Dial coordinates of a percentage (125 is the dial's top end).</summary>
    public static Point PointAt(double percent, double radius)
    {
        // Angles run clockwise from +x because screen y points down. 135 is lower-left, and
        // 135+270 = 405 is lower-right. Half of Max gives 270, the top of the dial.
        double rad = (StartAngle + Sweep * Math.Clamp(percent, 0, SwingMeter.Max) / SwingMeter.Max) * Math.PI / 180;
        // The dial is centred at Size/2 = 70 in a 140-unit box.
        return new(Size / 2 + Math.Cos(rad) * radius, Size / 2 + Math.Sin(rad) * radius);
    }

    /// <summary>
    /// One-way converter: bars are display only.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

    /// <summary>The needle's turn in degrees for a percentage: 0 at 100 percent, along the bars' 270-degree sweep.</summary>
    public static double TurnFromPerfect(double percent) => (percent - SwingMeter.Perfect) / SwingMeter.Max * Sweep;
}

/// <summary>The needle's turn at a given percentage of perfection: 0 when perfect, negative below,
/// positive above — the same 270-degree sweep as the bars.</summary>
public class MeterTurnConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => MeterArcConverter.TurnFromPerfect(System.Convert.ToDouble(value, CultureInfo.InvariantCulture));

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}

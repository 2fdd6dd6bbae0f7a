/*
 * Shared helpers for the game window's drawing and animation code: they build round-capped stroked
 * paths (optionally mirrored), turn seconds into TimeSpan and KeyTime values, copy a Path's stroke
 * settings into a Pen, draw random values for birds and apply a queued camera move. The nested
 * types are small holders for aurora curtains, fog patches, walkers, legs, ship kinds and roaming
 * settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace IslandGolf;

public partial class GameWindow : Window
{
    private static Path LimbPath(Geometry shape, double thickness,
                                      bool mirrored, Point joint, ref SolidColorBrush skin)
        {
            // A scale of 1,1 changes nothing whatever its centre; the centre's X is negated when
            // mirrored.
            ScaleTransform flip = new ScaleTransform(
                1, 1, mirrored ? -joint.X : joint.X, joint.Y);

            Path path = new Path
            {
                Data = shape,
                Stroke = skin,
                StrokeThickness = thickness,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                StrokeLineJoin = PenLineJoin.Round,
                RenderTransform = mirrored
                    ? new TransformGroup
                      {
                          Children =
                          {
                              new ScaleTransform(-1, 1),
                              flip
                          }
                      }
                    : flip
            };
            return path;
        }

    internal static KeyTime KeyAt(double seconds) =>
            KeyTime.FromTimeSpan(Seconds(seconds));

    /// <summary>
    /// Uniform value from low up to, but not including, high; e.g. low 2, high 6 and NextDouble
    /// 0.25 give 2 + 0.25 × 4 = 3.
    /// </summary>
    private double BirdBetween(double low, double high) =>
            low + _birdRandom.NextDouble() * (high - low);

    internal static TimeSpan Seconds(double seconds) =>
                    TimeSpan.FromSeconds(seconds);

    internal static Pen? PenFor(Path path)
    {
        // Without a brush or with zero or negative thickness there is nothing to stroke, so
        // callers get null.
        if (path.Stroke is null || path.StrokeThickness <= 0)
            return null;
        var pen = new Pen(path.Stroke, path.StrokeThickness)
        {
            StartLineCap = path.StrokeStartLineCap,
            EndLineCap = path.StrokeEndLineCap,
            LineJoin = path.StrokeLineJoin,
            DashCap = path.StrokeDashCap
        };
        DoubleCollection? dashes = path.StrokeDashArray;
        // A non-empty dash array keeps the path's dash offset; a null or empty one falls back to a
        // solid line.
        pen.DashStyle = dashes is not null && dashes.Count > 0
            ? new DashStyle(dashes, path.StrokeDashOffset)
            : DashStyles.Solid;
        return pen;
    }

    private void ApplyWantedCamera()
    {
        // The pending request is used once; it is cleared even when the window is closed, so it
        // never fires later.
        if (_cameraWanted is { } now && !_closed)
            MoveCamera(now);
        _cameraWanted = null;
    }

    private sealed class AuroraCurtain(Image first, Image second,
        double brightest, double delay, double phase, double shimmer,
        double pulse)
    {
        public Image First { get; } = first;
        public Image Second { get; } = second;
        public double Brightest { get; } = brightest;
        public double Delay { get; } = delay;
        public double Phase { get; } = phase;
        public double Shimmer { get; } = shimmer;
        public double Pulse { get; } = pulse;
    }

    private sealed class Walker
        {
            /// <summary>
            /// Mutable fields, so a walker's position and heading can be updated in place.
            /// </summary>
            public Point At;
            public double Heading;
        }

    private sealed class FogPatch(Image image, Point home, double thickest,
        double delay, double phase)
    {
        public Image Image { get; } = image;
        public Point Home { get; } = home;
        public double Thickest { get; } = thickest;
        public double Delay { get; } = delay;
        public double Phase { get; } = phase;
    }

    private record struct Leg(double T0, double T1, Point P0, Point P1,
        int Level);

    private sealed record ShipKind(double Size, double Ahead, double Behind,
        double Beam, double Speed, Vector Shadow, Vector Stern);

    private record Roaming(double Wander, double Speed, double Turn,
        double Shortest, double Longest, double Rest, double Restless,
        double Turning);
}

/*
 * Builds a frozen top-down image of one hole. `Draw` records every piece into a single drawing
 * under one rotation about the route's start. Each piece except the route, cup and flag is scaled
 * by `Enlarge` about the centre of its nearest island. It then estimates the bounds with the same
 * enlargement and rotation, pads them and stretches them to `Aspect`, and lays water beneath.
 * `DrawTurned` places a piece by its position and angle, and `Frozen` makes the shared brushes and
 * pens immutable.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace IslandGolf.Models;

/// <summary>
/// Top-down picture of a hole: fairway, bunkers, rocks, palms and trees around
/// a wobbly putting green, wrapped in blue water and twice as tall as it is
/// wide, turned so the route runs from its start straight up to the pin.
/// </summary>
public static class HoleDiagram
{
    /// <summary>
    /// Width divided by height of the finished image, so 0.5 means twice as tall as wide.
    /// </summary>
    public const double Aspect = 0.5;
    /// <summary>
    /// Shared by `Blown` and `AreaOf`, which keeps the drawn pieces and the computed bounds in
    /// step; it also serves as the shadow's dash gap.
    /// </summary>
    const double Enlarge = 1.6;

    static readonly Brush Water = Frozen(new SolidColorBrush(Color.FromRgb(214, 236, 245)));
    static readonly Brush Fairway = Frozen(new SolidColorBrush(Color.FromRgb(139, 195, 74)));
    static readonly Brush Green = Frozen(new SolidColorBrush(Color.FromRgb(181, 221, 122)));
    static readonly Brush Sand = Frozen(new SolidColorBrush(Color.FromRgb(241, 224, 174)));
    static readonly Brush Rock = Frozen(new SolidColorBrush(Color.FromRgb(154, 152, 146)));
    static readonly Brush Palm = Frozen(new SolidColorBrush(Color.FromRgb(46, 110, 50)));
    static readonly Brush Flag = Frozen(new SolidColorBrush(Color.FromRgb(229, 57, 53)));

    static readonly Pen Edge = Frozen(new Pen(
        new SolidColorBrush(Color.FromRgb(85, 139, 47)), 6) { LineJoin = PenLineJoin.Round });
    static readonly Pen SandEdge = Frozen(new Pen(
        new SolidColorBrush(Color.FromRgb(201, 176, 110)), 4) { LineJoin = PenLineJoin.Round });
    static readonly Pen RockEdge = Frozen(new Pen(
        new SolidColorBrush(Color.FromRgb(94, 92, 87)), 3) { LineJoin = PenLineJoin.Round });
    static readonly Pen Route = Frozen(new Pen(Brushes.White, 9)
        { DashStyle = new DashStyle([0.1, 2.2], 0), DashCap = PenLineCap.Round });
    static readonly Pen RouteShadow = Frozen(new Pen(
        new SolidColorBrush(Color.FromArgb(80, 0, 0, 0)), 13)
        { DashStyle = new DashStyle([0.1, Enlarge], 0), DashCap = PenLineCap.Round });
    static readonly Pen Pole = Frozen(new Pen(
        new SolidColorBrush(Color.FromRgb(51, 51, 51)), 6) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round });

    /// <summary>A frozen drawing ready to bracket the tiles' 2:1 ratio exactly.</summary>
    public static ImageSource Draw(Hole hole)
    {
        // Every piece is drawn enlarged about the centre of the island it sits
        // nearest to, so the islands spread apart while their own pieces stay
        // together on them.
        List<IMove> islands = [hole.TeeLoc, hole.PinLoc, .. hole.Fairways];
        // Distance to an island's centre minus half its larger side, so a big island claims points
        // further out. For example, a point 100 from a 120-wide island scores 40 and beats one 60
        // from a 20-wide island, which scores 50. The list always holds tee and pin, so `MinBy`
        // never sees it empty.
        IMove NearestIsland(Point p)
            => islands.MinBy(i => (p - i.GetCenterPoint()).Length - Math.Max(i.W, i.H) / 2);
        void Blown(DrawingContext dc, Point at, Action draw)
        {
            var centre = NearestIsland(at).GetCenterPoint();
            dc.PushTransform(new ScaleTransform(Enlarge, Enlarge, centre.X, centre.Y));
            draw();
            dc.Pop();
        }
        // Mirrors `Blown` without drawing. With the island centre at (0,0), an item at (10,0) and
        // reach 5, the item moves to (16,0) with reach 8, giving the rect (8,-8,16,16).
        Rect AreaOf(IMove item, double reach)
        {
            var centre = NearestIsland(item.GetCenterPoint()).GetCenterPoint();
            var magnified = centre + (item.GetCenterPoint() - centre) * Enlarge;
            reach *= Enlarge;
            return new Rect(magnified.X - reach, magnified.Y - reach, reach * 2, reach * 2);
        }

        // Turned about the start of the route so that the line from there to
        // the pin points straight up.
        var start = hole.Route[0];
        var pin = hole.PinLoc.GetCenterPoint();
        // With y pointing down, a pin straight above the start gives Atan2 = -90° and a heading of
        // 0. A pin to the right gives 0° and a heading of -90, turning it upward.
        double heading = -90 - Math.Atan2(pin.Y - start.Y, pin.X - start.X) * 180 / Math.PI;
        var drawing = new DrawingGroup();
        using (var dc = drawing.Open())
        {
            // Wraps every piece below and is popped last, at the very end of the block.
            dc.PushTransform(new RotateTransform(heading, start.X, start.Y));
            foreach (var fairway in hole.Fairways)
                Blown(dc, fairway.GetCenterPoint(), () =>
                    DrawTurned(dc, fairway.Outline, fairway, Fairway, Edge));
            Blown(dc, hole.TeeLoc.GetCenterPoint(), () =>
                DrawTurned(dc, new RectangleGeometry(new Rect(0, 0, hole.TeeLoc.W, hole.TeeLoc.H), 12, 12),
                    hole.TeeLoc, Fairway, Edge));
            Blown(dc, pin, () =>
            {
                // The green and the boulders are only moved into place, never turned by their own
                // angle.
                dc.PushTransform(new TranslateTransform(hole.PinLoc.X, hole.PinLoc.Y));
                dc.DrawGeometry(Green, Edge, hole.PinLoc.Outline);
                dc.Pop();
            });
            foreach (var bunker in hole.Bunkers)
                Blown(dc, bunker.GetCenterPoint(), () =>
                    DrawTurned(dc, bunker.Outline, bunker, Sand, SandEdge));
            foreach (var boulder in hole.Boulders)
                Blown(dc, boulder.GetCenterPoint(), () =>
                {
                    dc.PushTransform(new TranslateTransform(boulder.X, boulder.Y));
                    dc.DrawGeometry(Rock, RockEdge, boulder.Outline);
                    dc.Pop();
                });
            var line = new StreamGeometry();
            using (var ls = line.Open())
            {
                ls.BeginFigure(start, false, false);
                // The route uses real coordinates and is not enlarged; `Route` must hold at least
                // its start point.
                ls.PolyLineTo(hole.Route.Skip(1).ToList(), true, true);
            }
            // The wider translucent shadow goes down first so the white dashes sit on top of it.
            dc.DrawGeometry(null, RouteShadow, line);
            dc.DrawGeometry(null, Route, line);
            foreach (var palm in hole.Palms)
                Blown(dc, palm.GetCenterPoint(), () =>
                    dc.DrawEllipse(Palm, null, palm.GetCenterPoint(),
                        palm.CanopyRadius * 0.75, palm.CanopyRadius * 0.75));
            dc.DrawEllipse(Brushes.Black, null, pin, 9, 9);
            // Undoes the heading about the pin, so the 60-point pole stands upright in the final
            // image.
            dc.PushTransform(new RotateTransform(-heading, pin.X, pin.Y));
            dc.DrawLine(Pole, pin, pin + new Vector(0, -60));
            var pennant = new StreamGeometry();
            using (var ps = pennant.Open())
            {
                ps.BeginFigure(pin + new Vector(2, -60), true, true);
                ps.LineTo(pin + new Vector(38, -50), true, false);
                ps.LineTo(pin + new Vector(2, -40), true, false);
            }
            dc.DrawGeometry(Flag, null, pennant);
            dc.Pop();
            dc.Pop();
        }

        var turned = new RotateTransform(heading, start.X, start.Y);
        // Palms and boulders use their radius. Other pieces use half their diagonal, which covers
        // them at any angle. The route and flag are not counted.
        var reaches = new List<Rect> { AreaOf(hole.TeeLoc, HalfDiagonal(hole.TeeLoc)), AreaOf(hole.PinLoc, HalfDiagonal(hole.PinLoc)) };
        reaches.AddRange(hole.Fairways.Select(f => AreaOf(f, HalfDiagonal(f))));
        reaches.AddRange(hole.Bunkers.Select(b => AreaOf(b, HalfDiagonal(b))));
        reaches.AddRange(hole.Palms.Select(p => AreaOf(p, p.CanopyRadius)));
        reaches.AddRange(hole.Boulders.Select(b => AreaOf(b, b.Radius)));
        // `TransformBounds` gives the axis-aligned box of each rotated rect; the union then covers
        // them all.
        var surroundings = reaches.Select(turned.TransformBounds).Aggregate(Rect.Union);

        // ~40 points of margin, then stretched out to exactly twice as tall as
        // it is wide, filling whichever way is still short.
        surroundings.Inflate(40, 40);
        // 200×300 has a ratio of 0.67, so the height grows by 50 each side to 200×400. 100×300 has
        // a ratio of 0.33, so the width grows by 25 each side to 150×300.
        if (surroundings.Width / surroundings.Height < Aspect)
            surroundings.Inflate((surroundings.Height * Aspect - surroundings.Width) / 2, 0);
        else
            surroundings.Inflate(0, (surroundings.Width / Aspect - surroundings.Height) / 2);
        var scene = new DrawingGroup();
        // Added first so the water lies under every piece.
        scene.Children.Add(new GeometryDrawing(Water, null, new RectangleGeometry(surroundings)));
        scene.Children.Add(drawing);
        // Crop to exactly the framed canvas, so nothing can eke out past the
        // line it was stretched to.
        scene.ClipGeometry = new RectangleGeometry(surroundings);
        var image = new DrawingImage(scene);
        image.Freeze();
        return image;
    }

    /// <summary>
    /// The shape is given in the item's local space from (0,0). It is moved to the item's top-left
    /// corner, then turned by `A` about the item's own centre. The pops undo both transforms in
    /// reverse order.
    /// </summary>
    static void DrawTurned(DrawingContext dc, Geometry shape, IMove item, Brush fill, Pen edge)
    {
        dc.PushTransform(new TranslateTransform(item.X, item.Y));
        dc.PushTransform(new RotateTransform(item.A, item.W / 2, item.H / 2));
        dc.DrawGeometry(fill, edge, shape);
        dc.Pop();
        dc.Pop();
    }

    /// <summary>
    /// The radius of the circle around a W×H box, for example 50 for 60×80.
    /// </summary>
    internal static double HalfDiagonal(IMove item) => Math.Sqrt(item.W * item.W + item.H * item.H) / 2;

    /// <summary>
    /// Freezing lets the static brushes and pens be shared by every drawing and across threads.
    /// </summary>
    static T Frozen<T>(T freezable) where T : Freezable
    {
        freezable.Freeze();
        return freezable;
    }
}

/*
 * Paints a haunted graveyard course as frozen WPF drawings: two seeded, tiled ground brushes, a
 * church shadow clipped to the field, and a walled boundary. Every raised object is drawn top-down
 * with a slanted shadow that moves each point at height z by ShadowWay times ShadowLength times z.
 * The Shadow matrix applies this to whole side profiles, and Cast applies it to single points.
 * Yard seeds one Random and passes it on to Grave and DeadTree, so the order of draws fixes every
 * later position. ChurchShadow and the boundary pillars fill convex hulls of projected corners.
 */
namespace IslandGolf;

using System.Windows;
using System.Windows.Media;

public static class HauntedSurface
{
    /// <summary>
    /// Ground offset per unit of height before scaling; ShadowLength scales it, so one unit of
    /// height moves a point by (-1.368, 1.178).
    /// </summary>
    internal static readonly Vector ShadowWay = new(-0.72, 0.62);
    internal const double ShadowLength = 1.9;

    /// <summary>
    /// The four-byte Frozen overload takes alpha first, so this shade is partly transparent.
    /// </summary>
    private static readonly Brush Shade = Frozen(160, 4, 4, 8);
    private static readonly Brush Stone = Frozen(Color.FromRgb(176, 178, 188));
    private static readonly Brush StoneDark = Frozen(Color.FromRgb(106, 108, 118));
    private static readonly Brush Soil = Frozen(144, 44, 40, 36);

    /// <summary>
    /// Side profiles have their base at y = 0 and their height as negative y, which is the form
    /// Shadow expects.
    /// </summary>
    private static readonly Geometry Headstone = Geometry.Parse("M-7,0 V-13 A7,7 0 0 1 7,-13 V0 Z");
    private static readonly Geometry CrossStone = Geometry.Parse("M-1.6,0 V-21 H-6.5 V-24.5 H-1.6 V-30 H1.6 V-24.5 H6.5 V-21 H1.6 V0 Z");
    private static readonly Geometry Obelisk = Geometry.Parse("M-3.5,0 L-2.4,-32 L0,-37 L2.4,-32 L3.5,0 Z");

    public static Brush Grain { get; } = MoonSurface.Grain(
        256,
        [(4, 0.4), (8, 0.45), (32, 0.35)],
        30,
        23,
        new Point(31, 17));

    /// <summary>Den lilla kyrkogården.</summary>
    public static Brush SmallYard { get; } = Yard(1100, 780, new Point(0, 0), 41, false);

    /// <summary>Den stora kyrkogården med ett mausoleum.</summary>
    public static Brush BigYard { get; } = Yard(1900, 1340, new Point(517, 331), 97, true);

    /// <summary>
    /// A frozen brush can no longer change and may be shared by many drawings and threads, which
    /// these static fields depend on.
    /// </summary>
    private static Brush Frozen(Color color)
    {
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        return brush;
    }

    private static Brush Frozen(byte a, byte r, byte g, byte b) => Frozen(Color.FromArgb(a, r, g, b));

    /// <summary>
    /// The matrix keeps x and turns each point's -y (its height) into an offset along ShadowWay *
    /// ShadowLength, then moves the result to at. For example, a headstone top at y = -20 lands at
    /// at + (-27.36, 23.56). With no pen the shadow is filled with Shade; with a pen it is only
    /// stroked.
    /// </summary>
    private static void Shadow(DrawingGroup group, Point at, Geometry side, Pen? pen = null)
    {
        var transform = new MatrixTransform(new Matrix(1, 0, -ShadowWay.X * ShadowLength, -ShadowWay.Y * ShadowLength, at.X, at.Y));
        var clone = side.Clone();
        clone.Transform = transform;
        group.Children.Add(new GeometryDrawing(pen is null ? Shade : null, pen, clone));
    }

    /// <summary>
    /// Draws a soil mound, a stone and its shadow inside one group that is rotated as a whole, so
    /// the parts stay aligned. Every random value comes from the caller's Random in a fixed order.
    /// </summary>
    private static void Grave(DrawingGroup group, Point at, Random random)
    {
        double Between(double low, double high) => low + random.NextDouble() * (high - low);

        // The tilt is between -7 and 7 degrees, around the stone's base point, so the stone does
        // not drift.
        var mound = new DrawingGroup { Transform = new RotateTransform(Between(-7, 7), at.X, at.Y) };
        mound.Children.Add(new GeometryDrawing(Soil, new Pen(Frozen(80, 58, 68, 50), 1.2),
            new RectangleGeometry(new Rect(at.X - 5, at.Y + 4, 10, 18), 4, 4)));

        // One grave in three gets three small ellipses scattered on the mound.
        if (random.Next(3) == 0)
        {
            for (var roll = 0; roll < 3; roll++)
            {
                mound.Children.Add(new GeometryDrawing(Frozen(176, 122, 30, 36), null,
                    new EllipseGeometry(new Point(at.X + Between(-3, 3), at.Y + Between(6, 10)), 1.3, 1.3)));
            }
        }

        // A single roll picks the stone: below 0.62 a headstone, below 0.92 a cross, and otherwise
        // an obelisk. That gives about 62, 30 and 8 percent. The body is the thin footprint seen
        // from above, while the shadow uses the full side profile.
        var kind = random.NextDouble();
        (Geometry shape, Rect body) = kind < 0.62
            ? (Headstone, new Rect(at.X - 7, at.Y - 2.2, 14, 4.4))
            : kind < 0.92
                ? (CrossStone, new Rect(at.X - 6.5, at.Y - 1.2, 13, 2.4))
                : (Obelisk, new Rect(at.X - 3.5, at.Y - 3.5, 7, 7));

        // The shadow is added before the stone so the footprint is painted over it.
        Shadow(mound, at, shape);
        mound.Children.Add(new GeometryDrawing(Stone, new Pen(StoneDark, 0.7),
            new RectangleGeometry(body, 1, 1)));
        // This compares references to the static geometry, so only the CrossStone instance gets
        // the extra centre square.
        if (shape == CrossStone)
        {
            mound.Children.Add(new GeometryDrawing(Stone, new Pen(StoneDark, 0.7),
                new RectangleGeometry(new Rect(at.X - 1.6, at.Y - 1.6, 3.2, 3.2))));
        }
        if (random.Next(3) == 0)
        {
            mound.Children.Add(new GeometryDrawing(Frozen(144, 90, 112, 72), null,
                new EllipseGeometry(new Point(body.X + Between(2, body.Width - 2), body.Y + body.Height / 2), 1.6, 1.1)));
        }
        group.Children.Add(mound);
    }

    /// <summary>
    /// Builds two geometries from the same seven branch rolls. The shaft is a side view in local
    /// coordinates and is used only for the shadow. The twigs are a top view around at and are
    /// drawn as the visible crown.
    /// </summary>
    private static void DeadTree(DrawingGroup group, Point at, Random random)
    {
        double Between(double low, double high) => low + random.NextDouble() * (high - low);

        var height = Between(50, 80);
        var shaft = new StreamGeometry();
        var twigs = new StreamGeometry();
        using (var trunk = shaft.Open())
        using (var crowns = twigs.Open())
        {
            // The trunk leans by up to 3 units and reaches 60 percent of the height. Branches
            // start between 35 and 75 percent of the height.
            trunk.BeginFigure(new Point(0, 0), false, false);
            trunk.LineTo(new Point(Between(-3, 3), -height * 0.6), true, true);
            for (var branch = 0; branch < 7; branch++)
            {
                var height2 = -height * Between(0.35, 0.75);
                var side = Between(-1, 1);
                var reach = Between(0.3, 0.55) * height;
                var split = new Point(side * reach, height2 - reach * Between(0.5, 1.0));
                trunk.BeginFigure(new Point(0, height2), false, false);
                trunk.LineTo(split, true, true);
                trunk.BeginFigure(split, false, false);
                trunk.LineTo(new Point(split.X + Between(-8, 8), split.Y - Between(4, 10)), true, true);
                var angle = Between(0, Math.PI * 2);
                var length = Between(12, 26);
                // The crown lines start at the world point at and radiate between 12 and 26 units,
                // each with a short twig bent by up to 0.8 radians.
                var crown = at + new Vector(Math.Cos(angle), Math.Sin(angle)) * length;
                crowns.BeginFigure(at, false, false);
                crowns.LineTo(crown, true, true);
                crowns.BeginFigure(crown, false, false);
                crowns.LineTo(crown + new Vector(Math.Cos(angle + Between(-0.8, 0.8)), Math.Sin(angle + Between(-0.8, 0.8))) * Between(5, 10), true, true);
            }
        }
        // Both stream contexts are closed by the using blocks before freezing, which a
        // StreamGeometry needs before it can be used.
        shaft.Freeze();
        twigs.Freeze();

        // Passing a pen makes Shadow stroke the open branch lines, because open figures have no
        // area to fill.
        Shadow(group, at, shaft, new Pen(Shade, 2.2) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round });
        group.Children.Add(new GeometryDrawing(null,
            new Pen(Frozen(Color.FromRgb(58, 48, 42)), 1.6) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round },
            twigs));
        // The dark disc is added last so the trunk base covers where the crown lines meet.
        group.Children.Add(new GeometryDrawing(Frozen(Color.FromRgb(46, 38, 32)), null,
            new EllipseGeometry(at, 3.5, 3.5)));
    }

    /// <summary>
    /// Lays posts every 7 units from from along way. For example, length 70 gives posts at t = 0,
    /// 7, up to 70, which is 11 posts. Shadows are drawn first, then the rail line, then the post
    /// squares on top.
    /// </summary>
    private static void Fence(DrawingGroup group, Point from, Vector way, double length)
    {
        var iron = Frozen(Color.FromRgb(34, 34, 38));
        var spikes = new GeometryGroup();
        var slats = new GeometryGroup();

        for (var t = 0d; t <= length; t += 7)
        {
            var at = from + way * t;
            spikes.Children.Add(new RectangleGeometry(new Rect(at.X - 1, at.Y - 1, 2, 2)));
        }

        // For mostly horizontal runs the pickets and the two rails at heights 4 and 13 are built
        // along local x, which matches the world direction, and are shadowed as one filled group.
        if (Math.Abs(way.X) > 0.5)
        {
            for (var t = 0d; t <= length; t += 7)
            {
                slats.Children.Add(Geometry.Parse(FormattableString.Invariant($"M{t - 0.6},0 V-15 L{t},-17.5 L{t + 0.6},-15 V0 Z")));
            }
            slats.Children.Add(new RectangleGeometry(new Rect(0, -4, length, 1)));
            slats.Children.Add(new RectangleGeometry(new Rect(0, -13, length, 1)));
            slats.Freeze();
            Shadow(group, from, slats);
        }
        else
        {
            // Otherwise each post casts its own stroked 15-unit shadow, because a run along y
            // cannot be laid out on the profile's x axis.
            var slat = new LineGeometry(new Point(0, 0), new Point(0, -15));
            for (var t = 0d; t <= length; t += 7)
            {
                Shadow(group, from + way * t, slat, new Pen(Shade, 1.2));
            }
        }

        group.Children.Add(new GeometryDrawing(null, new Pen(iron, 1), new LineGeometry(from, from + way * length)));
        group.Children.Add(new GeometryDrawing(iron, null, spikes));
    }

    /// <summary>
    /// Draws the shadow of a gabled profile, 60 wide, with walls 30 high and a peak at 48. It is
    /// anchored at the footprint's front edge (at.Y + 22). Then come the 60 by 44 footprint, its
    /// lighter upper half, a line at at.Y, and two step rectangles in front.
    /// </summary>
    private static void Mausoleum(DrawingGroup group, Point at)
    {
        Shadow(group, new Point(at.X, at.Y + 22), Geometry.Parse("M-30,0 V-30 L0,-48 L30,-30 V0 Z"));
        group.Children.Add(new GeometryDrawing(Frozen(Color.FromRgb(122, 124, 132)), new Pen(StoneDark, 1),
            new RectangleGeometry(new Rect(at.X - 30, at.Y - 22, 60, 44))));
        group.Children.Add(new GeometryDrawing(Frozen(Color.FromRgb(154, 156, 164)), null,
            new RectangleGeometry(new Rect(at.X - 30, at.Y - 22, 60, 22))));
        group.Children.Add(new GeometryDrawing(null, new Pen(StoneDark, 1.2),
            new LineGeometry(new Point(at.X - 30, at.Y), new Point(at.X + 30, at.Y))));
        group.Children.Add(new GeometryDrawing(StoneDark, null,
            new RectangleGeometry(new Rect(at.X - 12, at.Y + 22, 24, 4))));
        group.Children.Add(new GeometryDrawing(Frozen(Color.FromRgb(106, 108, 116)), null,
            new RectangleGeometry(new Rect(at.X - 9, at.Y + 26, 18, 3))));
    }

    /// <summary>
    /// Draws a heap beside the hole, the dark hole, and a headstone shadow with a thin stone. It
    /// uses no Random, so only the call to Somewhere advances the sequence.
    /// </summary>
    private static void OpenGrave(DrawingGroup group, Point at)
    {
        group.Children.Add(new GeometryDrawing(Frozen(Color.FromRgb(58, 48, 40)), null,
            new EllipseGeometry(new Point(at.X + 14, at.Y + 10), 8, 13)));
        group.Children.Add(new GeometryDrawing(Frozen(Color.FromRgb(8, 6, 6)), new Pen(Soil, 1.5),
            new RectangleGeometry(new Rect(at.X - 5, at.Y - 1, 11, 23), 1, 1)));
        Shadow(group, at, Headstone);
        group.Children.Add(new GeometryDrawing(Stone, new Pen(StoneDark, 0.7),
            new RectangleGeometry(new Rect(at.X - 6, at.Y - 3.6, 12, 3.6), 1, 1)));
    }

    /// <summary>
    /// A fixed seed makes each yard come out the same on every run. Items are added back to front:
    /// grass, leaves, grave plots, scattered graves, open graves, trees, fences, the mausoleum, and
    /// mist on top. Adding or reordering a random draw shifts everything drawn after it.
    /// </summary>
    private static Brush Yard(int width, int height, Point offset, int seed, bool mausoleum)
    {
        var random = new Random(seed);
        double Between(double low, double high) => low + random.NextDouble() * (high - low);
        // This keeps items off the left edge by an extra 70 and off the bottom by an extra 60. For
        // the small yard with margin 60, x lies in [130, 1040] and y in [60, 660].
        Point Somewhere(double margin) => new(Between(margin + 70, width - margin), Between(margin, height - margin - 60));

        var drawing = new DrawingGroup();
        // The transparent rectangle makes the drawing's bounds span the whole tile, even where no
        // content reaches the edges.
        drawing.Children.Add(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new Rect(0, 0, width, height))));

        // Döda gräs som böjer sig åt olika håll.
        for (var blade = 0; blade < width * height / 900; blade++)
        {
            // The counts scale with area using integer division. For the 1100 by 780 yard that is
            // 858000 / 900 = 953 blades, and each blade leans up to 1.2 radians from upright.
            var start = new Point(Between(0, width), Between(0, height));
            var angle = Between(-1.2, 1.2);
            var length = Between(3, 7);
            drawing.Children.Add(new GeometryDrawing(null, new Pen(Frozen(80, 86, 90, 58), 0.9),
                new LineGeometry(start, new Point(start.X + Math.Sin(angle) * length, start.Y - Math.Cos(angle) * length))));
        }

        var litter = new[]
        {
            Frozen(144, 138, 74, 28),
            Frozen(144, 106, 58, 24),
            Frozen(128, 160, 96, 42),
            Frozen(128, 90, 74, 42),
        };
        // The small yard gets 858000 / 2400 = 357 leaves, each tinted from the litter array and
        // rotated at random.
        for (var leaf = 0; leaf < width * height / 2400; leaf++)
        {
            var at = new Point(Between(0, width), Between(0, height));
            var shape = new EllipseGeometry(at, Between(1.4, 2.6), Between(0.8, 1.4))
            {
                Transform = new RotateTransform(Between(0, 180), at.X, at.Y),
            };
            drawing.Children.Add(new GeometryDrawing(litter[random.Next(litter.Length)], null, shape));
        }

        // The small yard gets 858000 / 400000 + 1 = 3 plots. The + 1 guarantees at least one plot
        // in any yard.
        for (var plot = width * height / 400000 + 1; plot > 0; plot--)
        {
            var first = Somewhere(60);
            // Next excludes its upper bound, so a plot has 2 or 3 rows and 3 to 6 columns.
            var rows = random.Next(2, 4);
            var columns = random.Next(3, 7);
            for (var row = 0; row < rows; row++)
            {
                for (var column = 0; column < columns; column++)
                {
                    if (random.NextDouble() < 0.85)
                    {
                        // The spacing is rolled again for each cell, so rows and columns come out
                        // uneven. About 15 percent of cells stay empty.
                        Grave(drawing, new Point(first.X + column * Between(20, 26), first.Y + row * Between(38, 46)), random);
                    }
                }
            }
        }
        for (var scattered = width * height / 90000; scattered > 0; scattered--)
        {
            Grave(drawing, Somewhere(40), random);
        }

        for (var open = width * height / 400000 + 1; open > 0; open--)
        {
            OpenGrave(drawing, Somewhere(50));
        }

        // The small yard gets 858000 / 200000 + 2 = 6 trees.
        for (var tree = width * height / 200000 + 2; tree > 0; tree--)
        {
            DeadTree(drawing, Somewhere(80), random);
        }

        for (var run = width * height / 450000 + 1; run > 0; run--)
        {
            // Fences run only along +x or +y and are 70 to 180 units long.
            var horizontal = random.Next(2) == 0;
            Fence(drawing, Somewhere(90), horizontal ? new Vector(1, 0) : new Vector(0, 1), Between(70, 180));
        }

        if (mausoleum)
        {
            // The margin of 120 keeps the 60 by 44 footprint and its steps inside the tile.
            Mausoleum(drawing, Somewhere(120));
        }

        // Dimma.
        for (var puff = width * height / 250000 + 2; puff > 0; puff--)
        {
            var center = Somewhere(100);
            // Each puff fades from alpha 34 at the centre to fully transparent at the rim, so
            // overlapping puffs blend softly.
            var mist = new RadialGradientBrush(Color.FromArgb(34, 200, 212, 220), Color.FromArgb(0, 200, 212, 220));
            mist.Freeze();
            drawing.Children.Add(new GeometryDrawing(mist, null,
                new EllipseGeometry(center, Between(80, 160), Between(40, 80))));
        }

        drawing.Freeze();
        // The finished brush is passed to MoonSurface.Tiled along with the offset and the tile
        // size; the Viewbox pins the drawing to exactly width by height units.
        return MoonSurface.Tiled(new DrawingBrush(drawing)
        {
            Viewbox = new Rect(0, 0, width, height),
            ViewboxUnits = BrushMappingMode.Absolute,
        }, offset, width, height);
    }

    /// <summary>
    /// Projects a point raised to height z onto the ground. For example, Cast((0, 0), 10) gives
    /// (-13.68, 11.78).
    /// </summary>
    private static Point Cast(Point at, double z) => at + ShadowWay * ShadowLength * z;

    /// <summary>Kyrkans skugga, klippt till fältet.</summary>
    public static Drawing ChurchShadow(Rect field)
    {
        // The half-width shrinks linearly to zero at height 1460. It is 58 at 920, about 37.6 at
        // 1110 and about 24.7 at 1230.
        double Half(double z) => 58 * (1460 - z) / 540;

        // The model is sized for a field 1440 units tall, and scale stretches it to the actual
        // field.
        var scale = field.Height / 1440;
        var along = ShadowWay / ShadowWay.Length;
        var across = new Vector(-along.Y, along.X);
        // The base sits above and to the right of the field, so only the far end of the shadow
        // falls inside the field.
        var foot = new Point(field.Right + 130 * scale, field.Top - 130 * scale);
        // Hull builds every piece with the same winding, so under Nonzero overlapping pieces add
        // up to a union instead of cancelling.
        var shadow = new GeometryGroup { FillRule = FillRule.Nonzero };

        // Each corner is (across, along, height). Across is widened by 1.4, everything is scaled,
        // and the height is scaled by a further 0.68 before Cast. The hull of the projected
        // corners is the shadow of that convex solid.
        void Piece(IEnumerable<(double, double, double)> corners) => shadow.Children.Add(
            Hull(corners.Select(c => Cast(foot + (across * c.Item1 * 1.4 + along * c.Item2) * scale, c.Item3 * scale * 0.68))));

        Piece(Block(-110, 110, -760, -70, 0, 300));
        // This prism has a ridge at 470 that runs along the body between -560 and -70.
        Piece(
        [
            (-110, -560, 300), (110, -560, 300), (0, -560, 470),
            (-110, -70, 300), (110, -70, 300), (0, -70, 470),
        ]);
        Piece(
        [
            (-110, -640, 300), (20, -640, 300), (-30, -640, 380),
            (-110, -560, 300), (40, -560, 300), (0, -560, 440),
        ]);
        Piece(Block(-70, 70, -70, 70, 0, 560));
        foreach (var side in new[] { -1.0, 1.0 })
        {
            Piece(Block(side * 70, side * 98, -70, -42, 0, 330));
            Piece(Block(side * 70, side * 86, -70, -42, 0, 430));
            Piece(Block(side * 70, side * 98, 42, 70, 0, 330));
            Piece(Block(side * 70, side * 86, 42, 70, 0, 430));
        }
        foreach (var side in new[] { -1.0, 1.0 })
        {
            foreach (var side2 in new[] { -1.0, 1.0 })
            {
                Piece(Block(side * 70, side * 52, side2 * 70, side2 * 52, 560, 880));
            }
        }
        Piece(Block(-70, 70, -70, 70, 560, 580));
        Piece(Block(-52, 52, -5, 5, 790, 804));
        // Two rings of 12 points and an apex at 790 give a tapering round solid.
        Piece(Disc(0, 0, 21, 680).Concat(Disc(0, 0, 10, 760)).Append((0, 0, 790)));
        Piece(Block(-2.5, 2.5, -2.5, 2.5, 660, 682));

        Piece(Block(-80, 80, -80, 80, 880, 920));
        foreach (var island in new[] { -1.0, 1.0 })
        {
            foreach (var line in new[] { -1.0, 1.0 })
            {
                // Of the four posts, the one at (+66, -66) stops at 960 with a top half-width of 7
                // and a lean of 4. The other three narrow to a point at 1040.
                var loose = island > 0 && line < 0;
                Piece(Taper(island * 66, line * 66, 12, 920, loose ? 7 : 0, loose ? 960 : 1040, loose ? 4 : 0));
            }
        }
        Piece(Taper(0, 0, 58, 920, Half(1110), 1110));

        foreach (var island in new[] { -1.0, 1.0 })
        {
            Piece(Taper(island * (Half(1110) - 4), 0, 4, 1110, 4, 1230, island * -3));
        }
        Piece(Taper(3, -2, Half(1230), 1230, 0, 1460, 16, -10));
        var tip = (X: 19d, Y: -12d);
        Piece(Block(tip.X - 4, tip.X + 4, tip.Y - 4, tip.Y + 4, 1450, 1570));
        Piece(
        [
            (tip.X - 32, tip.Y - 4, 1528), (tip.X - 32, tip.Y + 4, 1528),
            (tip.X - 32, tip.Y - 4, 1539), (tip.X - 32, tip.Y + 4, 1539),
            (tip.X + 32, tip.Y - 4, 1508), (tip.X + 32, tip.Y + 4, 1508),
            (tip.X + 32, tip.Y - 4, 1519), (tip.X + 32, tip.Y + 4, 1519),
        ]);

        shadow.Freeze();
        // The clip keeps the shadow within the field rectangle.
        var drawing = new DrawingGroup { ClipGeometry = new RectangleGeometry(field) };
        drawing.Children.Add(new GeometryDrawing(Frozen(120, 2, 2, 6), null, shadow));
        drawing.Freeze();
        return drawing;
    }

    /// <summary>Muren runt fältet, med pelare, staket och grindar.</summary>
    public static Drawing Boundary(Rect field)
    {
        var group = new DrawingGroup();
        // Positions are divided by 1.6 because the whole group is scaled by 1.6 at the end. For
        // example, field.Left = 0 gives wall.left = 22.5, which is drawn at 36.
        var wall = new
        {
            left = (field.Left + 36) / 1.6,
            right = (field.Right - 18) / 1.6,
            top = (field.Top + 18) / 1.6,
            bottom = (field.Bottom - 36) / 1.6,
        };

        var ivy = Frozen(Color.FromRgb(106, 106, 118));
        var leafPen = new Pen(ivy, 2.4) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
        // The dashes are relative to the 5-unit pen width, so each dash is 1.75 long with a 5.5
        // gap.
        var barPen = new Pen(ivy, 5) { DashStyle = new DashStyle([0.35, 1.1], 0) };
        var shadePen = new Pen(Shade, 1.2);

        // The shaft is shadowed from 0 to 38 with a half-width of 8, and the wider cap from 38 to
        // 42 with 9.5. Then come the 19 by 19 top face and a 10 by 10 inset.
        void Pillar(Point at)
        {
            var shade = Hull(new[] { -8d, 8d }.SelectMany(x => new[] { -8d, 8d }.SelectMany(y =>
                new[] { Cast(at + new Vector(x, y), 0), Cast(at + new Vector(x, y), 38) })));
            var body = Hull(new[] { -9.5, 9.5 }.SelectMany(x => new[] { -9.5, 9.5 }.SelectMany(y =>
                new[] { Cast(at + new Vector(x, y), 38), Cast(at + new Vector(x, y), 42) })));
            group.Children.Add(new GeometryDrawing(Shade, null, new GeometryGroup { FillRule = FillRule.Nonzero, Children = { shade, body } }));
            group.Children.Add(new GeometryDrawing(Frozen(Color.FromRgb(142, 144, 152)), new Pen(StoneDark, 0.8),
                new RectangleGeometry(new Rect(at.X - 9.5, at.Y - 9.5, 19, 19))));
            group.Children.Add(new GeometryDrawing(Frozen(128, 106, 108, 118), null,
                new RectangleGeometry(new Rect(at.X - 5, at.Y - 5, 10, 10))));
        }

        // Draws the stroked shadow of an arch across the opening, then two leaves that have swung
        // inward. Each leaf gets a bar-and-rail shadow and a top view drawn with two pens.
        void Gate(Point middle, Vector way, Vector inward, double half)
        {
            var pairs = new StreamGeometry();
            using (var context = pairs.Open())
            {
                context.BeginFigure(Cast(middle - way * half, 0), false, false);
                for (var step = 0; step <= 16; step++)
                {
                    var t = step / 16d;
                    // The 17 points rise from 40 at the posts to 58 at t = 0.5, where sin(πt)
                    // reaches 1.
                    context.LineTo(Cast(middle + way * half * (2 * t - 1), 40 + 18 * Math.Sin(t * Math.PI)), true, true);
                }
                context.LineTo(Cast(middle + way * half, 0), true, true);
            }
            pairs.Freeze();
            group.Children.Add(new GeometryDrawing(null, new Pen(Shade, 1.8), pairs));

            foreach (var (successor, angle) in new[] { (middle - way * half, 62d), (middle + way * half, 18d) })
            {
                // The unit vector on points from the hinge toward the middle. Rotating it by theta
                // toward inward opens the leaf 62 or 18 degrees, and 0.96 keeps it slightly
                // shorter than the half-opening.
                var on = (middle - successor) / half;
                var theta = angle * Math.PI / 180;
                var end = successor + (on * Math.Cos(theta) + inward * Math.Sin(theta)) * half * 0.96;
                var ledge = new StreamGeometry();
                using (var context = ledge.Open())
                {
                    // The 1.001 bound makes sure u = 1 is reached despite rounding, giving 9 bars
                    // from the hinge to the tip.
                    for (var u = 0d; u <= 1.001; u += 0.125)
                    {
                        var along = successor + (end - successor) * u;
                        context.BeginFigure(Cast(along, 0), false, false);
                        context.LineTo(Cast(along, 32), true, true);
                    }
                    context.BeginFigure(Cast(successor, 30), false, false);
                    context.LineTo(Cast(end, 30), true, true);
                    context.BeginFigure(Cast(successor, 8), false, false);
                    context.LineTo(Cast(end, 8), true, true);
                }
                ledge.Freeze();
                group.Children.Add(new GeometryDrawing(null, shadePen, ledge));
                group.Children.Add(new GeometryDrawing(null, leafPen, new LineGeometry(successor, end)));
                group.Children.Add(new GeometryDrawing(null, barPen, new LineGeometry(successor, end)));
            }
        }

        // Pillars go at both ends, at roughly 260-unit spacing, and on both sides of the gate.
        // Fences fill the gaps between pillars except the gate opening. For length 1000 with the
        // gate at 620 and half 16, the stops are 0, 250, 500, 594, 646, 750 and 1000.
        void Side(Point from, Vector way, double length, Vector inward, double gateAt, double half)
        {
            var stops = new List<double> { 0d };
            // Max keeps count at least 1. With count 1 no inner pillars are placed and only the
            // ends and the gate flanks remain.
            var count = Math.Max(1, (int)Math.Round(length / 260));
            for (var pillar = 1; pillar < count; pillar++)
            {
                var at = length * pillar / count;
                // Inner pillars closer than half + 40 to the gate centre are dropped so they do
                // not crowd the flanks.
                if (Math.Abs(at - gateAt) > half + 40) { stops.Add(at); }
            }
            stops.Add(gateAt - half - 10);
            stops.Add(gateAt + half + 10);
            stops.Add(length);
            stops.Sort();

            for (var gap = 0; gap + 1 < stops.Count; gap++)
            {
                // The gap that starts at the left gate flank is the gate opening, so it gets no
                // fence.
                if (stops[gap] == gateAt - half - 10) { continue; }
                // Each fence stops 10 units short of the pillar at both ends, so the gap shrinks
                // by 20. Gaps of 20 or less get no fence.
                var run = stops[gap + 1] - stops[gap] - 20;
                if (run > 0) { Fence(group, from + way * (stops[gap] + 10), way, run); }
            }
            Gate(from + way * gateAt, way, inward, half);

            foreach (var at in stops)
            {
                Pillar(from + way * at);
            }
        }

        var horizontal = wall.right - wall.left;
        var vertical = wall.bottom - wall.top;
        // Top and bottom run along +x and the left and right sides along +y. Inward points into
        // the field so the gate leaves open toward it. The bottom gate is the widest, with half
        // 28.
        Side(new Point(wall.left, wall.top), new Vector(1, 0), horizontal, new Vector(0, 1), horizontal * 0.62, 16);
        Side(new Point(wall.left, wall.bottom), new Vector(1, 0), horizontal, new Vector(0, -1), horizontal * 0.50, 28);
        Side(new Point(wall.left, wall.top), new Vector(0, 1), vertical, new Vector(1, 0), vertical * 0.45, 16);
        Side(new Point(wall.right, wall.top), new Vector(0, 1), vertical, new Vector(-1, 0), vertical * 0.55, 16);

        // The scale is set after all children are added and before freezing; it enlarges
        // positions, pen widths and sizes together.
        group.Transform = new ScaleTransform(1.6, 1.6);
        group.Freeze();
        return group;
    }

    /// <summary>
    /// Yields 12 points at 30-degree steps on a circle of radius r around (a, b), all at height z.
    /// </summary>
    internal static IEnumerable<(double, double, double)> Disc(double a, double b, double r, double z) => Enumerable
        .Range(0, 12)
        .Select(k => (a + r * Math.Cos(k * Math.PI / 6), b + r * Math.Sin(k * Math.PI / 6), z));

    /// <summary>
    /// Computes a convex hull with the monotone chain method: points are sorted by x then y, and a
    /// lower and an upper chain are built in opposite passes. It needs at least two distinct
    /// points, because with one point the list ends up empty and hull[0] throws.
    /// </summary>
    private static Geometry Hull(IEnumerable<Point> points)
    {
        var sorted = points.Distinct().OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
        static double Turn(Point i, Point k, Point l) => (k.X - i.X) * (l.Y - i.Y) - (k.Y - i.Y) * (l.X - i.X);

        var hull = new List<Point>();
        for (var half = 0; half < 2; half++)
        {
            var start = hull.Count;
            foreach (var p in half == 0 ? sorted : sorted.AsEnumerable().Reverse())
            {
                // A Turn of zero or less means the last point does not make a strict turn, so
                // collinear and inward points are removed.
                while (hull.Count >= start + 2 && Turn(hull[^2], hull[^1], p) <= 0)
                {
                    hull.RemoveAt(hull.Count - 1);
                }
                hull.Add(p);
            }
            // The last point of each chain is the first point of the next chain, so it is removed
            // to avoid a duplicate.
            hull.RemoveAt(hull.Count - 1);
        }

        var figure = new PathFigure { StartPoint = hull[0], IsClosed = true, IsFilled = true };
        figure.Segments.Add(new PolyLineSegment(hull.Skip(1), true));
        var geometry = new PathGeometry();
        geometry.Figures.Add(figure);
        return geometry;
    }

    /// <summary>
    /// Yields the eight corners of an axis-aligned box in (a, b, height) form.
    /// </summary>
    private static IEnumerable<(double, double, double)> Block(double a0, double a1, double b0, double b1, double z0, double z1)
    {
        foreach (var a in new[] { a0, a1 })
        {
            foreach (var b in new[] { b0, b1 })
            {
                foreach (var z in new[] { z0, z1 })
                {
                    yield return (a, b, z);
                }
            }
        }
    }

    /// <summary>
    /// Yields four corners of a square with half-size low at z0, each paired with a corner of a
    /// square with half-size high at z1. The upper square is shifted by leanA and leanB.
    /// </summary>
    private static IEnumerable<(double, double, double)> Taper(double a, double b, double low, double z0, double high, double z1, double leanA = 0, double leanB = 0)
    {
        foreach (var sa in new[] { -1.0, 1.0 })
        {
            foreach (var sb in new[] { -1.0, 1.0 })
            {
                yield return (a + sa * low, b + sb * low, z0);
                yield return (a + leanA + sa * high, b + leanB + sb * high, z1);
            }
        }
    }

}

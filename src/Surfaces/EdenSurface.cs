/*
 * Builds frozen, procedurally drawn WPF brushes of a meadow. Meadow seeds one Random and layers
 * grass strokes, pebble rings with sparkles, flower beds drawn by Flower, blossoming bushes and
 * fruit trees drawn by Canopy, and soft light patches into one DrawingGroup. It then wraps that
 * group in a DrawingBrush and hands it to MoonSurface.Tiled. Every random value comes from that
 * single seeded Random, passed down into Canopy, so a seed always gives the same picture, and
 * adding or reordering any call shifts everything drawn after it. The public brushes are built
 * once, when the class is first used.
 */
namespace IslandGolf;

public static class EdenSurface
{
    /// <summary>
    /// Freezing makes the brush immutable, so one instance can be shared by many drawings and used
    /// from any thread.
    /// </summary>
    static System.Windows.Media.Brush Frozen(System.Windows.Media.Color color)
    {
        System.Windows.Media.Brush brush = new System.Windows.Media.SolidColorBrush(color);
        brush.Freeze();
        return brush;
    }

    static System.Windows.Media.Brush Frozen(byte a, byte r, byte g, byte b)
        => Frozen(System.Windows.Media.Color.FromArgb(a, r, g, b));

    /// <summary>
    /// Folds the circles into one outline by combining them one at a time, starting from an empty
    /// geometry, so an empty sequence yields a frozen empty geometry. Merging the circles means a
    /// translucent fill such as the shadow is painted once over overlaps instead of stacking
    /// darker.
    /// </summary>
    internal static System.Windows.Media.Geometry Union(
        System.Collections.Generic.IEnumerable<(System.Windows.Point at, double r)> rounds)
    {
        System.Windows.Media.Geometry geometry = System.Windows.Media.Geometry.Empty;
        foreach ((System.Windows.Point at, double r) in rounds)
        {
            geometry = System.Windows.Media.Geometry.Combine(
                geometry,
                new System.Windows.Media.EllipseGeometry(at, r, r),
                System.Windows.Media.GeometryCombineMode.Union,
                null);
        }
        geometry.Freeze();
        return geometry;
    }

    /// <summary>
    /// Adds five petals, each 72 degrees apart starting at the angle turn, and then a centre disc
    /// on top. For size 4, each petal has radius 1.68 and sits 2.2 from the centre, and the centre
    /// disc has radius 1.2.
    /// </summary>
    internal static void Flower(System.Windows.Media.DrawingGroup group,
                       System.Windows.Point at,
                       double size,
                       System.Windows.Media.Brush petals,
                       System.Windows.Media.Brush centre,
                       double turn)
    {
        System.Windows.Media.GeometryGroup wheel = new();
        for (int k = 0; k < 5; k++)
        {
            double a = turn + k * 2 * System.Math.PI / 5;
            wheel.Children.Add(new System.Windows.Media.EllipseGeometry(
                at + new System.Windows.Vector(System.Math.Cos(a), System.Math.Sin(a)) * size * 0.55,
                size * 0.42,
                size * 0.42));
        }
        group.Children.Add(new System.Windows.Media.GeometryDrawing(petals, null, wheel));
        group.Children.Add(new System.Windows.Media.GeometryDrawing(
            centre,
            null,
            new System.Windows.Media.EllipseGeometry(at, size * 0.3, size * 0.3)));
    }

    /// <summary>
    /// Draws a rounded crown from seven random circles, in three layers: a shadow offset by
    /// ShadowWay times reach, the body with a radial gradient and a faint outline in the dark
    /// colour, and a pale glint on each circle. Each circle's centre lies within 0.45 radius of at,
    /// and each circle's own radius is 0.5 to 0.7 radius.
    /// </summary>
    static void Canopy(System.Windows.Media.DrawingGroup group,
                       System.Windows.Point at,
                       double radius,
                       double reach,
                       System.Windows.Media.Color dark,
                       System.Windows.Media.Color light,
                       System.Random random)
    {
        double Between(double low, double high) => low + random.NextDouble() * (high - low);

        System.Collections.Generic.List<(System.Windows.Point at, double r)> rounds = new();
        for (int i = 0; i < 7; i++)
        {
            double a = Between(0, 2 * System.Math.PI);
            double far = Between(0, radius * 0.45);
            rounds.Add((at + new System.Windows.Vector(System.Math.Cos(a), System.Math.Sin(a)) * far,
                        radius * Between(0.5, 0.7)));
        }
        System.Windows.Media.Geometry body = Union(rounds);

        // Union returns a frozen geometry, which cannot take a Transform, so the shadow works on
        // an unfrozen clone.
        System.Windows.Media.Geometry falls = body.Clone();
        falls.Transform = new System.Windows.Media.TranslateTransform(
            ShadowWay.X * reach, ShadowWay.Y * reach);
        // The shadow is added before the body so it renders underneath it.
        group.Children.Add(new System.Windows.Media.GeometryDrawing(Shade, null, falls));

        // The brush coordinates are relative to the body's bounding box, so the light side sits
        // toward the upper left and the dark colour fills the lower right.
        System.Windows.Media.RadialGradientBrush roundness = new(light, dark)
        {
            GradientOrigin = new System.Windows.Point(0.3, 0.3),
            Center = new System.Windows.Point(0.4, 0.4),
            RadiusX = 0.7,
            RadiusY = 0.7
        };
        roundness.Freeze();
        group.Children.Add(new System.Windows.Media.GeometryDrawing(
            roundness,
            new System.Windows.Media.Pen(
                Frozen(System.Windows.Media.Color.FromArgb(96, dark.R, dark.G, dark.B)), 1),
            body));

        System.Windows.Media.Brush glitter = Frozen(
            System.Windows.Media.Color.FromArgb(56, 240, 255, 192));
        // Each glint is shifted up and left by 0.3 of its circle's radius, matching the gradient's
        // light side.
        foreach ((System.Windows.Point spot, double r) in rounds)
        {
            group.Children.Add(new System.Windows.Media.GeometryDrawing(
                glitter,
                null,
                new System.Windows.Media.EllipseGeometry(spot - new System.Windows.Vector(r * 0.3, r * 0.3),
                                                         r * 0.4,
                                                         r * 0.4)));
        }
    }

    static System.Windows.Media.Brush Meadow(int width,
                                             int height,
                                             System.Windows.Point offset,
                                             int seed,
                                             int trees)
    {
        // A fixed seed makes each meadow come out identical on every run.
        System.Random random = new(seed);
        double Between(double low, double high) => low + random.NextDouble() * (high - low);
        // Keeps a point the margin away from the left and top edges and an extra 40 away from the
        // right and bottom. For width 1000 and margin 80, X falls in [80, 880).
        System.Windows.Point Somewhere(double margin)
            => new(Between(margin, width - margin - 40), Between(margin, height - margin - 40));

        System.Windows.Media.DrawingGroup world = new();
        // The invisible rectangle stretches the group's bounds to the full width and height, so
        // the absolute Viewbox below maps the whole tile even where the content stops short of an
        // edge.
        world.Children.Add(new System.Windows.Media.GeometryDrawing(
            System.Windows.Media.Brushes.Transparent,
            null,
            new System.Windows.Media.RectangleGeometry(new System.Windows.Rect(0, 0, width, height))));

        System.Windows.Media.Brush[] grass =
        {
            Frozen(96, 30, 74, 20),
            Frozen(80, 106, 168, 58),
            Frozen(72, 140, 196, 76)
        };
        // There is one blade per 500 square units: 1440 blades for 1000 by 720 and 4250 for 1700
        // by 1250.
        for (int i = 0; i < (width * height) / 500; i++)
        {
            System.Windows.Point at = new(Between(0, width), Between(0, height));
            double slant = Between(-0.6, 0.6);
            double length = Between(3, 7);
            // The blade leans by slant radians and runs upward, because Y grows downward and the
            // code subtracts cos(slant) times the length from it.
            world.Children.Add(new System.Windows.Media.GeometryDrawing(
                null,
                new System.Windows.Media.Pen(grass[random.Next(grass.Length)], 0.9),
                new System.Windows.Media.LineGeometry(
                    at, new System.Windows.Point(at.X + System.Math.Sin(slant) * length,
                                                 at.Y - System.Math.Cos(slant) * length))));
        }

        System.Windows.Media.Brush pebbles = Frozen(144, 76, 154, 52);
        // Integer division sets the pond count: 12 for the small meadow and 35 for the big one.
        for (int i = (width * height) / 60000; i > 0; i--)
        {
            System.Windows.Point lake = Somewhere(20);
            for (int ring = 0; ring < 18; ring++)
            {
                System.Windows.Point at = lake + new System.Windows.Vector(Between(-26, 26), Between(-18, 18));
                for (int dot = 0; dot < 3; dot++)
                {
                    // Adding the ring index to the angle turns each three-dot cluster differently.
                    double a = dot * 2 * System.Math.PI / 3 + ring;
                    world.Children.Add(new System.Windows.Media.GeometryDrawing(
                        pebbles,
                        null,
                        new System.Windows.Media.EllipseGeometry(
                            at + new System.Windows.Vector(System.Math.Cos(a), System.Math.Sin(a)) * 1.6,
                            1.5,
                            1.5)));
                }
            }
            // Next(1, 4) gives one to three sparkles per pond.
            for (int spark = random.Next(1, 4); spark > 0; spark--)
            {
                world.Children.Add(new System.Windows.Media.GeometryDrawing(
                    Frozen(224, 244, 240, 232),
                    null,
                    new System.Windows.Media.EllipseGeometry(
                        lake + new System.Windows.Vector(Between(-20, 20), Between(-14, 14)),
                        2.4,
                        2.4)));
            }
        }

        (System.Windows.Media.Brush petals, System.Windows.Media.Brush centre, double weight)[] blooms =
        {
            (Frozen(System.Windows.Media.Color.FromRgb(248, 248, 242)), Frozen(System.Windows.Media.Color.FromRgb(242, 200, 42)), 4.4),
            (Frozen(System.Windows.Media.Color.FromRgb(255, 220, 48)), Frozen(System.Windows.Media.Color.FromRgb(232, 168, 16)), 3.6),
            (Frozen(System.Windows.Media.Color.FromRgb(124, 180, 244)), Frozen(System.Windows.Media.Color.FromRgb(248, 240, 144)), 2.8),
            (Frozen(System.Windows.Media.Color.FromRgb(232, 42, 34)), Frozen(System.Windows.Media.Color.FromRgb(36, 16, 16)), 5.2),
            (Frozen(System.Windows.Media.Color.FromRgb(244, 156, 196)), Frozen(System.Windows.Media.Color.FromRgb(255, 230, 240)), 3.8),
            (Frozen(System.Windows.Media.Color.FromRgb(180, 140, 232)), Frozen(System.Windows.Media.Color.FromRgb(248, 224, 96)), 3.4)
        };
        // Each bed picks one bloom kind, whose weight is the flower size. There are 13 beds in the
        // small meadow and 38 in the big one.
        for (int i = (width * height) / 55000; i > 0; i--)
        {
            (System.Windows.Media.Brush petals,
             System.Windows.Media.Brush centre,
             double weight) = blooms[random.Next(blooms.Length)];
            System.Windows.Point bed = Somewhere(30);
            double spread = Between(18, 46);
            // Each bed gets 8 to 21 flowers, spread over an ellipse that is 0.7 times as tall as
            // it is wide.
            for (int many = random.Next(8, 22); many > 0; many--)
            {
                System.Windows.Point at = bed + new System.Windows.Vector(Between(-1, 1), Between(-0.7, 0.7)) * spread;
                Flower(world, at, weight * Between(0.8, 1.15), petals, centre, Between(0, System.Math.PI));
            }
        }

        System.Windows.Media.Brush[] leaves =
        {
            Frozen(System.Windows.Media.Color.FromRgb(255, 244, 248)),
            Frozen(System.Windows.Media.Color.FromRgb(255, 168, 200)),
            Frozen(System.Windows.Media.Color.FromRgb(255, 224, 96)),
            Frozen(System.Windows.Media.Color.FromRgb(232, 96, 128))
        };
        // There are 10 bushes in the small meadow and 30 in the big one. Each gets a shorter
        // shadow (0.6 of its size) than a tree does (1.1).
        for (int i = (width * height) / 70000; i > 0; i--)
        {
            System.Windows.Point puff = Somewhere(40);
            double size = Between(10, 18);
            Canopy(world, puff, size, size * 0.6,
                   System.Windows.Media.Color.FromRgb(30, 82, 24),
                   System.Windows.Media.Color.FromRgb(90, 154, 54),
                   random);
            System.Windows.Media.Brush cluster = leaves[random.Next(leaves.Length)];
            // Nine blossoms of one colour are scattered within 0.7 of the bush size on each axis.
            for (int got = 0; got < 9; got++)
            {
                world.Children.Add(new System.Windows.Media.GeometryDrawing(
                    cluster,
                    null,
                    new System.Windows.Media.EllipseGeometry(
                        puff + new System.Windows.Vector(Between(-size, size), Between(-size, size)) * 0.7,
                        1.8,
                        1.8)));
            }
        }

        System.Windows.Media.Brush[] fruit =
        {
            Frozen(System.Windows.Media.Color.FromRgb(255, 154, 26)),
            Frozen(System.Windows.Media.Color.FromRgb(216, 30, 58)),
            Frozen(System.Windows.Media.Color.FromRgb(122, 58, 106)),
            Frozen(System.Windows.Media.Color.FromRgb(248, 224, 64))
        };
        // Trees are placed at least 80 from the edges. Their count comes straight from the caller:
        // 1 for SmallMeadow and 3 for BigMeadow.
        for (int i = 0; i < trees; i++)
        {
            System.Windows.Point had = Somewhere(80);
            double size = Between(30, 46);
            Canopy(world, had, size, size * 1.1,
                   System.Windows.Media.Color.FromRgb(24, 72, 20),
                   System.Windows.Media.Color.FromRgb(88, 158, 50),
                   random);
            System.Windows.Media.Brush fruits = fruit[random.Next(fruit.Length)];
            for (int got = 0; got < 14; got++)
            {
                System.Windows.Point apple = had + new System.Windows.Vector(Between(-1, 1), Between(-1, 1)) * size * 0.65;
                world.Children.Add(new System.Windows.Media.GeometryDrawing(
                    fruits,
                    new System.Windows.Media.Pen(Frozen(96, 32, 16, 8), 0.5),
                    new System.Windows.Media.EllipseGeometry(apple, 2.6, 2.6)));
                // The small white dot, offset up and left, gives each fruit a highlight on the
                // same side as the canopy's light.
                world.Children.Add(new System.Windows.Media.GeometryDrawing(
                    Frozen(128, 255, 255, 255),
                    null,
                    new System.Windows.Media.EllipseGeometry(apple - new System.Windows.Vector(0.9, 0.9), 0.8, 0.8)));
            }
        }

        // There are 5 light patches in the small meadow (720000 / 200000 + 2) and 12 in the big
        // one. The gradient fades to full transparency at its rim.
        for (int light = (width * height) / 200000 + 2; light > 0; light--)
        {
            System.Windows.Media.RadialGradientBrush glow = new(
                System.Windows.Media.Color.FromArgb(28, 255, 244, 160),
                System.Windows.Media.Color.FromArgb(0, 255, 244, 160));
            glow.Freeze();
            world.Children.Add(new System.Windows.Media.GeometryDrawing(
                glow,
                null,
                new System.Windows.Media.EllipseGeometry(Somewhere(120), Between(80, 150), Between(60, 110))));
        }

        // Freezing the whole group lets the finished brush be shared across every surface that
        // uses it.
        world.Freeze();
        // With absolute Viewbox units, the brush shows exactly the region from 0,0 to width by
        // height of the drawing.
        System.Windows.Media.DrawingBrush bat = new(world)
        {
            Viewbox = new System.Windows.Rect(0, 0, width, height),
            ViewboxUnits = System.Windows.Media.BrushMappingMode.Absolute
        };
        return MoonSurface.Tiled(bat, offset, width, height);
    }

    /// <summary>
    /// Shadows fall toward the lower right, since Y grows downward.
    /// </summary>
    internal static readonly System.Windows.Vector ShadowWay = new(0.55, 0.7);
    /// <summary>
    /// Static initializers run in the order they are written. These two fields must stay above the
    /// meadow properties, because building the meadows reads them. If they came later, Shade would
    /// still be null and ShadowWay a zero vector while the meadows were built.
    /// </summary>
    static readonly System.Windows.Media.Brush Shade = Frozen(80, 6, 26, 4);

    /// <summary>
    /// The size, octave pairs, numbers and point are passed straight to MoonSurface.Grain.
    /// </summary>
    public static System.Windows.Media.Brush Grain { get; } = MoonSurface.Grain(
        256,
        new[] { (4, 0.35), (16, 0.45), (64, 0.4) },
        26,
        61,
        new System.Windows.Point(13, 29));

    /// <summary>
    /// The small meadow is 1000 by 720 with seed 71, no offset and one tree.
    /// </summary>
    public static System.Windows.Media.Brush SmallMeadow { get; } = Meadow(1000, 720, new System.Windows.Point(0, 0), 71, 1);

    /// <summary>
    /// The big meadow is 1700 by 1250 with seed 113, three trees and an offset of 431, 277 passed
    /// to Tiled.
    /// </summary>
    public static System.Windows.Media.Brush BigMeadow { get; } = Meadow(1700, 1250, new System.Windows.Point(431, 277), 113, 3);
}

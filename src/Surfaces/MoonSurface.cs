using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IslandGolf;

/// <summary>
/// Procedural lunar surface brushes: two tiled grain textures and two crater tiles of different
/// sizes and origins, plus a lookup of the craters that fall inside an area.
/// </summary>
public static class MoonSurface
{
    // Crater centres and radii, in tile pixels.
    private static readonly (double X, double Y, double R)[] SmallSpots =
    {
        (190, 250, 34), (585, 115, 14), (930, 290, 23), (340, 630, 19), (790, 620, 41), (1075, 710, 12), (610, 400, 9),
    };
    private static readonly (double X, double Y, double R)[] BigSpots =
    {
        (420, 520, 96), (1560, 1130, 72), (1840, 300, 54),
    };

    /// <summary>
    /// Each rectangle must equal the Viewport (offset and size) its crater brush is tiled with, or
    /// CratersIn would report craters where none are drawn.
    /// </summary>
    private static readonly (Rect, (double X, double Y, double R)[])[] Tiles =
    {
        (new Rect(0, 0, 1180, 820), SmallSpots),
        (new Rect(613, 389, 2270, 1530), BigSpots),
    };

    /// <summary>Every crater belonging to the tiles overlapping <paramref name="area"/>.</summary>
    public static IEnumerable<(Point Center, double R)> CratersIn(Rect area)
    {
        foreach (var (tile, spots) in Tiles)
        {
            // Snaps back to the tile origin at or left of area.Left. Floor rather than truncation
            // handles areas before the origin: Left 0 with X 613 and width 2270 gives -0.27, so x0
            // = 613 - 2270 = -1657.
            double x0 = tile.X + Math.Floor((area.Left - tile.X) / tile.Width) * tile.Width;
            for (double x = x0; x < area.Right; x += tile.Width)
                for (double y = tile.Y + Math.Floor((area.Top - tile.Y) / tile.Height) * tile.Height; y < area.Bottom; y += tile.Height)
                    foreach (var (X, Y, R) in spots)
                    {
                        var c = new Point(x + X, y + Y);
                        // Only centres inside the area count; a crater whose disc overlaps but
                        // whose centre lies outside is not returned.
                        if (area.Contains(c)) yield return (c, R);
                    }
        }
    }

    /// <summary>Fine stipple that repeats every 192 pixels.</summary>
    public static Brush FineGrain { get; } =
        Grain(192, octaves: [(2, 0.35), (4, 0.45), (8, 0.30)], maxAlpha: 26, seed: 7, offset: new(0, 0));

    public static Brush CoarseGrain { get; } =
        Grain(512, octaves: [(8, 0.30), (16, 0.45), (32, 0.40)], maxAlpha: 22, seed: 11, offset: new(71, 43));

    /// <summary>Tiling value noise: each octave smoothly interpolates a random lattice that wraps at the tile's edge, so the tile repeats seamlessly. Positive heights lighten, negative ones darken, with opacity up to <paramref name="maxAlpha"/>.</summary>
    internal static Brush Grain(int size, (int Scale, double Amp)[] octaves, byte maxAlpha, int seed, Point offset)
    {
        // Fixed seed, so the texture is identical on every run.
        var random = new Random(seed);

        // Surface height field.
        var height = new double[size * size];
        foreach (var (scale, amp) in octaves)
        {
            // Each scale must divide size evenly, as 192/8 = 24 and 512/32 = 16 cells, so every
            // pixel falls in a lattice cell.
            int cells = size / scale;
            var lattice = new double[cells * cells];
            for (int i = 0; i < lattice.Length; i++)
                lattice[i] = random.NextDouble() * 2 - 1;

            for (int y = 0; y < size; y++)
            {
                int y0 = y / scale;
                // Wrapping the neighbour back to cell 0 makes the last column and row blend into
                // the first, so the tile repeats without a seam.
                int y1 = (y0 + 1) % cells;
                // Smoothstep has zero slope at lattice points, so cell borders show no creases.
                double ty = Smooth((double)(y % scale) / scale);
                for (int x = 0; x < size; x++)
                {
                    int x0 = x / scale;
                    int x1 = (x0 + 1) % cells;
                    double tx = Smooth((double)(x % scale) / scale);
                    double top = Lerp(lattice[y0 * cells + x0], lattice[y0 * cells + x1], tx);
                    double bottom = Lerp(lattice[y1 * cells + x0], lattice[y1 * cells + x1], tx);
                    height[y * size + x] += amp * Lerp(top, bottom, ty);
                }
            }
        }

        // Dividing by the largest magnitude scales heights into [-1, 1].
        double peak = height.Max(v => Math.Abs(v));
        var bitmap = new byte[size * size * 4];
        for (int i = 0; i < height.Length; i++)
        {
            double h = height[i] / peak;
            // Colour is only pure white or black; strength is carried entirely by alpha.
            byte c = h > 0 ? (byte)255 : (byte)0;
            bitmap[i * 4] = bitmap[i * 4 + 1] = bitmap[i * 4 + 2] = c;
            // With h = -0.5 and maxAlpha 26, the pixel is black at alpha 13.
            bitmap[i * 4 + 3] = (byte)(Math.Abs(h) * maxAlpha);
        }

        // The stride is 4 bytes per Bgra32 pixel times size pixels per row.
        var bitmapSource = BitmapSource.Create(size, size, 96, 96, PixelFormats.Bgra32, null, bitmap, size * 4);
        bitmapSource.Freeze();
        return Tiled(new ImageBrush(bitmapSource), offset, size, size);
    }

    private static double Smooth(double t) => t * t * (3 - 2 * t);

    private static double Lerp(double a, double b, double t) => a + (b - a) * t;

    /// <summary>Craters and pits as one seamless tile. Crater positions are tuned for tile_width=1180.</summary>
    public static Brush SmallCraters { get; } = Craters(1180, 820, new(0, 0), SmallSpots,
        [(80, 90), (420, 300), (720, 240), (1110, 120), (480, 760), (980, 470), (230, 470), (1010, 560)]);

    /// <summary>A few large craters on the big 2270x1530 tile, without pits.</summary>
    public static Brush BigCraters { get; } = Craters(2270, 1530, new(613, 389), BigSpots, []);

    private static Brush Craters(int width, int height, Point offset, (double X, double Y, double R)[] craters, (double X, double Y)[] pits)
    {
        // Seeded by width, so each tile size gets its own repeatable wobble.
        var random = new Random(width);
        var group = new DrawingGroup();
        // This transparent rectangle fixes the drawing bounds to the whole tile. Otherwise
        // Stretch.Fill would scale the crater bounds up to the viewport and break positions.
        group.Children.Add(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new Rect(0, 0, width, height))));
        // Craters draw the random numbers before pits do, so reordering changes every shape.
        foreach (var (x, y, r) in craters)
            Crater(group, new(x, y), r, random);
        foreach (var (x, y) in pits)
            Pit(group, new(x, y), 2 + random.NextDouble() * 2.5);

        group.Freeze();
        return Tiled(new DrawingBrush(group), offset, width, height);
    }

    /// <summary>Bright halo, darkened floor, radial lit caldera fill, lit and shadowed rim, shadow arc.</summary>
    private static void Crater(DrawingGroup group, Point c, double r, Random random)
    {
        // Four layers of cosine waves. The largest waves stay at k = 2 or 3 to avoid jagged points.
        var waves = new[] { (2, 0.04 + random.NextDouble() * 0.05, random.NextDouble() * Math.PI), (3, 0.02 + random.NextDouble() * 0.04, random.NextDouble() * Math.PI * 2.0), (5, 0.01 + random.NextDouble() * 0.025, random.NextDouble() * Math.PI * 2.0), (8, random.NextDouble() * 0.015, random.NextDouble() * Math.PI * 2.0) };
        // All layers share one wave set, so the outlines are concentric scaled copies.
        Geometry Outline(double scale) => Wobbly(c, r * scale, waves);

        // Bright halo around the crater.
        group.Children.Add(new GeometryDrawing(Radial(0.5, 0.5, (0.40, 24, 255), (1.00, 0, 255)), null, Outline(2.2)));

        var rim = Outline(1);
        group.Children.Add(new GeometryDrawing(new SolidColorBrush(Color.FromArgb(22, 0, 0, 0)), null, rim));

        group.Children.Add(new GeometryDrawing(Radial(0.68, 0.68, (0.45, 0, 16), (0.75, 56, 16), (1.05, 120, 16)), null, rim));
        group.Children.Add(new GeometryDrawing(Radial(0.36, 0.36, (0.60, 0, 255), (0.85, 48, 255), (1.10, 112, 255)), null, rim));

        // Ring: lit upper-left edge, shadowed lower-right.
        var highlight = Outline(1.07);
        // The pens narrow while opacity rises, so light peaks on the rim line. The diagonal turns
        // from white to black between 0.45 and 0.55 across the box.
        group.Children.Add(new GeometryDrawing(null, new Pen(Diagonal((0, 28, 255), (0.45, 6, 255), (0.55, 4, 0), (1, 20, 0)), r * 0.30), highlight));
        group.Children.Add(new GeometryDrawing(null, new Pen(Diagonal((0, 36, 255), (0.45, 8, 255), (0.55, 6, 0), (1, 28, 0)), r * 0.17), highlight));
        // At least 1 wide: r = 9 would give 0.63.
        group.Children.Add(new GeometryDrawing(null, new Pen(Diagonal((0, 72, 255), (0.45, 16, 255), (0.55, 10, 0), (1, 48, 0)), Math.Max(1, r * 0.07)), highlight));

        // Shadow arc beyond the SE rim.
        if (r > 40)
        {
            // Random numbers are drawn only for craters over 40, so changing the threshold alters
            // the wobble of later craters.
            var arc = Wobbly(c + new Vector(r * 0.06, r * 0.06), r * 0.09, [(2, 0.15, random.NextDouble() * Math.PI), (3, 0.10, random.NextDouble() * Math.PI * 2.0)]);
            group.Children.Add(new GeometryDrawing(Diagonal((0, 80, 0), (0.45, 24, 0), (0.55, 48, 255), (1, 96, 255)), null, arc));
        }
    }

    /// <summary>
    /// A closed, smooth outline: a circle whose radius is modulated by the given cosine waves,
    /// sampled at 36 points and traced with Bezier segments.
    /// </summary>
    public static Geometry Wobbly(Point c, double r, (int K, double Amp, double Phase)[] waves)
    {
        const int n = 36;
        var points = new Point[n];
        for (int i = 0; i < n; i++)
        {
            double theta = i * 2 * Math.PI / n;
            // The wave amplitudes sum to at most 0.2 for crater waves (0.09+0.06+0.035+0.015), so
            // the radius stays within 0.8r to 1.2r.
            double rk = r * (1 + waves.Sum(w => w.Amp * Math.Cos(w.K * theta + w.Phase)));
            points[i] = c + new Vector(Math.Cos(theta), Math.Sin(theta)) * rk;
        }

        var path = new StreamGeometry();
        using (var ctx = path.Open())
        {
            ctx.BeginFigure(points[0], true, true);
            for (int i = 0; i < n; i++)
            {
                // Catmull-Rom through the previous, current, next and following points; closed, so
                // the joint stays C1 across the wrap.
                var p0 = points[(i - 1 + n) % n];
                var p1 = points[i];
                var p2 = points[(i + 1) % n];
                var p3 = points[(i + 2) % n];
                // The loop makes n segments; the last one ends back at points[0].
                ctx.BezierTo(p1 + (p2 - p0) / 6, p2 - (p3 - p1) / 6, p2, true, true);
            }
        }

        path.Freeze();
        return path;
    }

    /// <summary>Faint light spot with a small dark pit beside it.</summary>
    private static void Pit(DrawingGroup group, Point c, double r)
    {
        // The light spot sits 0.2r down-right and is drawn first, so the dark pit overlays it.
        group.Children.Add(new GeometryDrawing(new SolidColorBrush(Color.FromArgb(48, 255, 255, 255)), null, new EllipseGeometry(c + new Vector(r * 0.2, r * 0.2), r, r)));
        group.Children.Add(new GeometryDrawing(new SolidColorBrush(Color.FromArgb(72, 16, 16, 20)), null, new EllipseGeometry(c, r, r)));
    }

    /// <summary>A radial gradient centred at (x, y) in relative units, (0.5,0.5) being the middle; stops are (offset, alpha, gray).</summary>
    private static RadialGradientBrush Radial(double x, double y, params (double, byte, byte)[] stops)
    {
        // Setting GradientOrigin too keeps the focal point at the moved centre instead of at the
        // default middle.
        var b = new RadialGradientBrush { Center = new(x, y), GradientOrigin = new(x, y) };
        foreach (var (pos, alpha, gray) in stops)
            b.GradientStops.Add(new(Color.FromArgb(alpha, gray, gray, gray), pos));
        return b;
    }

    private static LinearGradientBrush Diagonal(params (double, byte, byte)[] stops)
    {
        // In relative units: the upper-left to lower-right corners of the filled shape's bounds.
        var b = new LinearGradientBrush { StartPoint = new(0, 0), EndPoint = new(1, 1) };
        foreach (var (pos, alpha, gray) in stops)
            b.GradientStops.Add(new(Color.FromArgb(alpha, gray, gray, gray), pos));
        return b;
    }

    /// <summary>
    /// Turns <paramref name="brush"/> into a frozen, absolutely sized repeating tile whose
    /// viewport starts at <paramref name="offset"/>.
    /// </summary>
    /// <param name="width">and <paramref name="height"/>: the tile size in pixels.</param>
    internal static Brush Tiled(TileBrush brush, Point offset, double width, double height)
    {
        brush.TileMode = TileMode.Tile;
        // Fill stretches the content to the viewport; for the bitmaps the viewport equals the
        // pixel size.
        brush.Stretch = Stretch.Fill;
        // The offset shifts where the repeat grid starts in absolute coordinates.
        brush.Viewport = new(offset.X, offset.Y, width, height);
        brush.ViewportUnits = BrushMappingMode.Absolute;
        brush.Freeze();
        return brush;
    }
}

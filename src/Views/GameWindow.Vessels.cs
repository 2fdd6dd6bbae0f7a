/*
 * Builds the vector artwork for three vessels (a freighter, a tugboat pushing a barge, and a
 * hot-air balloon) as WPF Canvas trees. Ships go through MakeShip, which makes a hidden, tagged
 * root holding a shadow canvas and a hull canvas, each scaled by the ship kind and carrying a
 * RotateTransform slot. The drawing code then adds shapes to both canvases, and Flatten bakes runs
 * of plain paths into three-times-resolution bitmaps through Picture. The balloon is assembled by
 * hand without MakeShip or Flatten, so its paths stay separate elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace IslandGolf;

public partial class GameWindow : Window
{
    /// <summary>
    /// The returned tuple is (root, shadow, part), with shadow drawn beneath part. In both
    /// transform groups the RotateTransform is the second child and starts at angle zero.
    /// </summary>
    private static (Canvas, Canvas, Canvas) MakeShip(string tag, ShipKind kind, double shade)
    {
        Canvas root = new() { Opacity = 0, Tag = tag };
        // The shadow's translation comes after its rotation, so turning the ship never rotates the
        // shadow offset and the shadow always falls toward the same screen direction.
        Canvas shadow = new()
        {
            Opacity = shade,
            RenderTransform = new TransformGroup { Children = { new ScaleTransform(kind.Size, kind.Size), new RotateTransform(), new TranslateTransform(kind.Shadow.X, kind.Shadow.Y) } },
        };
        Canvas part = new() { RenderTransform = new TransformGroup
        {
            Children = { new ScaleTransform(kind.Size, kind.Size), new RotateTransform() },
        }};
        root.Children.Add(shadow); root.Children.Add(part);
        return (root, shadow, part);
    }

    // Replace runs of plain, untransformed paths with one bitmap image each.
    // keepLast: that many trailing children are left untouched.
    private static void Flatten(Canvas part, int keepLast = 0)
    {
        // The children are copied to a list first because the collection is cleared and refilled
        // at the end.
        List<UIElement> children = part.Children.Cast<UIElement>().ToList();
        // With 10 children and keepLast 2, indices 8 and 9 are copied through unchanged: they are
        // neither merged nor recursed into.
        int limit = children.Count - keepLast;
        List<Path> run = new();
        List<UIElement> flattened = new();
        void EndRun()
        {
            if (run.Count == 0) return;
            flattened.Add(Picture(run));
            run.Clear();
        }
        for (int i = 0; i < children.Count; i++)
        {
            // A path joins the current run only if it has no transform or an identity transform
            // and its opacity is exactly 1. Any other child ends the run, so [Path, Path, Canvas,
            // Path] becomes [Image, Canvas, Image].
            if (i < limit && children[i] is Path path && path.RenderTransform is null or { Value.IsIdentity: true } && path.Opacity == 1)
            {
                run.Add(path);
                continue;
            }
            EndRun();
            // Nested canvases keep their own object, name and transform, and only their contents
            // are flattened.
            if (i < limit && children[i] is Canvas sub) Flatten(sub);
            flattened.Add(children[i]);
        }
        EndRun();
        // The rebuilt children keep their original order, so the drawing order stays the same.
        part.Children.Clear();
        foreach (var e in flattened) part.Children.Add(e);
    }

    private static Image Picture(List<Path> paths)
    {
        Rect bounds = Rect.Empty;
        // Render bounds include each path's pen, so strokes are not clipped. Rect is a struct, so
        // Union grows the local bounds in place.
        foreach (var p in paths) bounds.Union(p.Data.GetRenderBounds(PenFor(p)));
        // One extra unit on each side leaves room for antialiased edge pixels.
        bounds.Inflate(1, 1);
        DrawingVisual visual = new();
        using (var dc = visual.RenderOpen())
        {
            // The scale is pushed first, so geometry is shifted to the bounds origin and then
            // tripled. The corner of the bounds lands on pixel (0,0).
            dc.PushTransform(new ScaleTransform(3, 3));
            dc.PushTransform(new TranslateTransform(-bounds.X, -bounds.Y));
            foreach (var p in paths) dc.DrawGeometry(p.Fill, PenFor(p), p.Data);
        }
        // At 96 DPI one pixel equals one device-independent unit. Bounds 42.3 wide give
        // ceil(126.9) = 127 pixels.
        RenderTargetBitmap bitmap = new((int)Math.Ceiling(bounds.Width * 3), (int)Math.Ceiling(bounds.Height * 3), 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(visual);
        bitmap.Freeze();
        // The image is shown at the bounds size, so the triple-density bitmap is drawn downscaled
        // and stays sharp when the ship's ScaleTransform enlarges it.
        Image image = new() { Source = bitmap, Width = bounds.Width, Height = bounds.Height, IsHitTestVisible = false };
        // Placing the image at the bounds origin puts the pixels exactly where the paths were
        // drawn.
        Canvas.SetLeft(image, bounds.X); Canvas.SetTop(image, bounds.Y);
        return image;
    }

   private static Canvas MakeFreighter()
    {
        var (root, shadow, part) = MakeShip("Freighter", Freighter, 0.24);
        Geometry hull = Geometry.Parse("M140,0 C136,-11 120,-22.5 98,-23 L-128,-23 C-136,-23 -140,-17 -140,-10 L-140,10 C-140,17 -136,23 -128,23 L98,23 C120,22.5 136,11 140,0 Z");
        Geometry superstructure = new RectangleGeometry(new Rect(-128, -21, 24, 42), 2, 2);
        // The shadow receives only black silhouettes. Its overall darkness comes from the 0.24
        // canvas opacity set by MakeShip.
        Add(shadow, hull, Brushes.Black);
        Add(shadow, superstructure, Brushes.Black);
        Add(shadow, new RectangleGeometry(new Rect(-106, -26, 4, 52)), Brushes.Black); // gangway
        Add(part, hull, Solid(138, 58, 46), Solid(26, 34, 48), 2.4);
        Add(part, Geometry.Parse("M136,0 C132,-9 120,-19 104,-20 L104,20 C120,19 132,9 136,0 Z"), Solid(154, 162, 168));
        Add(part, new EllipseGeometry(new Point(122, 0), 2.2, 2.2), Solid(240, 240, 236), Solid(64, 64, 68), .5);
        Add(part, new EllipseGeometry(new Point(114, -6), 2, 2), Solid(64, 68, 72)); // hawsehole
        Add(part, new EllipseGeometry(new Point(114, 6), 2, 2), Solid(64, 68, 72));
        // containers: random stacks of colored blocks between deck and superstructure
        Random random = new();
        // There is one geometry group per container color, so each color needs a single Add call
        // however many blocks it gets.
        var rows = ContainerColors.Select(_ => new GeometryGroup()).ToArray();
        // x runs from -100 to 86 in steps of 15.5, giving 13 columns. Each block is 14.4 wide,
        // which leaves a 1.1 gap between columns.
        for (double x = -100; x < 96; x += 15.5)
        {
            // About one column in six loses 1 to 3 blocks. The missing blocks are the tiers with
            // the smallest y, since tier l sits at y = -19.8 + 6.6·l.
            int missing = random.Next(6) == 0 ? random.Next(1, 4) : 0;
            for (int l = 0; l < 6; l++) if (l >= missing) rows[random.Next(rows.Length)].Children.Add(new RectangleGeometry(new Rect(x, -19.8 + l * 6.6, 14.4, 6)));
        }
        for (int i = 0; i < rows.Length; i++)
        {
            Color c = ContainerColors[i];
            // The outline darkens each channel to 60%, so a channel value of 200 becomes 120.
            Add(part, rows[i], new SolidColorBrush(c), new SolidColorBrush(Color.FromRgb((byte)(c.R * .6), (byte)(c.G * .6), (byte)(c.B * .6))), .5);
        }
        Add(part, superstructure, Solid(244, 244, 240), Solid(160, 168, 176), .6);
        Add(part, new RectangleGeometry(new Rect(-106, -26, 4, 52), 1, 1), Solid(244, 244, 240), Solid(160, 168, 176), .6); // gangway
        Add(part, Geometry.Parse("M-103.4,-24 V24"), null, Solid(34, 58, 90), 1.4); // railing
        Add(part, new RectangleGeometry(new Rect(-124, -6, 9, 12), 1.5, 1.5), Solid(36, 92, 168), Solid(20, 48, 96), .5); // bridge window
        Add(part, new RectangleGeometry(new Rect(-122.6, -4, 6.2, 8), 1, 1), Solid(28, 28, 32));
        // Flattening runs after the random layout, so each freighter's container pattern is fixed
        // into its bitmaps.
        Flatten(part); Flatten(shadow);
        return root;
    }

    private static Canvas MakeTugboat()
    {
        const double BargeShade = 0.26;
        var (root, shadow, part) = MakeShip("Tugboat", Tug, BargeShade);
        Geometry hull = Geometry.Parse("M25,0 C24,-6.5 18,-10.5 10,-10.5 L-20,-10.5 C-24,-10.5 -25.5,-7 -25.5,-4 L-25.5,4 C-25.5,7 -24,10.5 -20,10.5 L10,10.5 C18,10.5 24,6.5 25,0 Z");
        // The barge spans x -160 to -68, entirely behind the hull, which starts at -25.5.
        Geometry barge = new RectangleGeometry(new Rect(-160, -17, 92, 34), 5, 5);
        Geometry cabin = new RectangleGeometry(new Rect(-2, -7, 15, 14), 2, 2);
        // the barge it pushes lies aft
        Canvas shadowBarge = new() { Name = "Barge" };
        Add(shadowBarge, barge, Brushes.Black);
        shadow.Children.Add(shadowBarge);
        Add(shadow, hull, Brushes.Black);
        Add(shadow, cabin, Brushes.Black);
        Canvas bargeCanvas = new() { Name = "Barge" };
        // This stroked curve with no fill spans the gap from near the hull's stern at x -20 to the
        // barge's forward edge at -68.
        Add(bargeCanvas, Geometry.Parse("M-20,0 C-36,1.5 -52,1.5 -68,0"), null, Solid(216, 200, 160), 1);
        Add(bargeCanvas, barge, Solid(106, 78, 58), Solid(48, 36, 28), 1.6);
        Add(bargeCanvas, new RectangleGeometry(new Rect(-156, -13, 84, 26), 3, 3), Solid(84, 64, 50));
        // rounded heads
        RadialGradientBrush woodheadBrush = new(Color.FromRgb(0xc4, 0xb8, 0xa4), Color.FromRgb(0x8a, 0x80, 0x72));
        Add(bargeCanvas, new EllipseGeometry(new Point(-136, 0), 18, 11), woodheadBrush);
        Add(bargeCanvas, new EllipseGeometry(new Point(-96, 0), 20, 11.5), woodheadBrush);
        Add(bargeCanvas, Geometry.Parse("M-150,-4 l3,1 M-128,5 l3,-1 M-104,-5 l2,2 M-88,3 l3,0 M-140,6 l2,-1"), null, Solid(0x70, 0x68, 0x5c), 1);
        part.Children.Add(bargeCanvas);
        Add(part, hull, Solid(0xc8, 0x30, 0x2a), Solid(24, 24, 26), 2.6);
        // These are near-zero-length segments with a 3.4 stroke, so each one renders as a small
        // mark rather than a line.
        Add(part, Geometry.Parse("M22,-5.5 h.1 M24.6,-1.8 h.1 M24.6,1.8 h.1 M22,5.5 h.1"), null, Solid(24, 24, 26), 3.4);
        Add(part, Geometry.Parse("M20,0 C19,-5 15,-7.5 10,-7.5 L-19,-7.5 C-21.5,-7.5 -22,-5 -22,-3 L-22,3 C-22,5 -21.5,7.5 -19,7.5 L10,7.5 C15,7.5 19,5 20,0 Z"), Solid(142, 152, 160));
        Add(part, new RectangleGeometry(new Rect(-2, -7, 15, 14), 2, 2), Solid(246, 246, 242), Solid(128, 136, 144), .5);
        Add(part, new RectangleGeometry(new Rect(-.5, -5.5, 12, 11), 1.4, 1.4), null, Solid(34, 58, 90), 1.2);
        Add(part, new EllipseGeometry(new Point(8, 0), 1.6, 1.6), Solid(255, 232, 128), Solid(96, 96, 96), .4);
        Add(part, Geometry.Parse("M3,-4 V4"), null, Solid(80, 80, 84), .8);
        Add(part, new EllipseGeometry(new Point(-7, 0), 3.8, 3.4), Solid(232, 192, 32), Solid(24, 24, 26), .6);
        Add(part, new EllipseGeometry(new Point(-7, 0), 2.2, 2), Solid(24, 24, 26));
        Add(part, new EllipseGeometry(new Point(-18, 0), 2, 2), Solid(58, 58, 62), Solid(24, 24, 26), .4); // mast top
        Flatten(shadow); Flatten(part);
        return root;
    }

    private static Canvas MakeBalloon()
    {
        Canvas root = new() { Opacity = 0, Tag = "Balloon" };
        RadialGradientBrush shadowBrush = new(); // #2f4a6e
        shadowBrush.GradientStops.Add(new(Color.FromArgb(52, 47, 74, 110), 0));
        shadowBrush.GradientStops.Add(new(Color.FromArgb(40, 47, 74, 110), .6));
        shadowBrush.GradientStops.Add(new(Color.FromArgb(0, 47, 74, 110), 1));
        // The shadow has only scale and translation and no RotateTransform, unlike the ship
        // shadows.
        Canvas shadow = new() { RenderTransform = new TransformGroup { Children = { new ScaleTransform(BalloonSize, BalloonSize), new TranslateTransform(BalloonShadow.X, BalloonShadow.Y) } } };
        // Shifting the 62 by 56 ellipse by (-31,-32) centers it on (0,-4). The small ellipse below
        // is centered on (0,30.5).
        shadow.Children.Add(new Ellipse { Width = 62, Height = 56, Fill = shadowBrush, RenderTransform = new TranslateTransform(-31, -32) });
        shadow.Children.Add(new Ellipse { Width = 12, Height = 9, Fill = shadowBrush, RenderTransform = new TranslateTransform(-6, 26) });
        root.Children.Add(shadow);

        // The rotation pivots at (0,50) in the already-scaled space. The trailing
        // TranslateTransform starts empty.
        Canvas payload = new() { RenderTransform = new TransformGroup { Children = { new ScaleTransform(BalloonSize, BalloonSize), new RotateTransform(0, 0, 50), new TranslateTransform() } } };
        // This path carries only the envelope geometry, with no fill or stroke set here. The
        // gradient path added next is layered over it.
        payload.Children.Add(new Path { Data = BalloonEnvelope });
        // The gradient runs from a translucent white highlight near the upper left to a dark edge,
        // shading whatever lies beneath.
        Path envelope = new()
        {
            Data = BalloonEnvelope,
            Fill = new RadialGradientBrush
            {
                GradientOrigin = new Point(.3, .25), Center = new Point(.4, .35), RadiusX = .75, RadiusY = .8,
                GradientStops = { new(Color.FromArgb(112, 255, 255, 255), 0), new(Color.FromArgb(0, 255, 255, 255), .45), new(Color.FromArgb(16, 0, 0, 0), .7), new(Color.FromArgb(96, 0, 0, 0), 1) },
            },
            Stroke = new SolidColorBrush(Color.FromArgb(112, 48, 32, 24)), StrokeThickness = .8,
        };
        payload.Children.Add(envelope);
        // These faint strokes run from the crown at y -40 down to y 30.
        payload.Children.Add(new Path { Data = Geometry.Parse("M0,-40 V30 M-12,-38 C-22,-24 -20,10 -6,30 M12,-38 C22,-24 20,10 6,30 M-22,-32 C-32,-14 -26,10 -9,30 M22,-32 C32,-14 26,10 9,30"), Stroke = new SolidColorBrush(Color.FromArgb(48, 0, 0, 0)), StrokeThickness = .6 });
        // The pieces below are stacked by y: a trapezoid from 30 to 35, ropes from 35 to 46, a
        // basket from 46 to 56, and weave lines over the basket.
        payload.Children.Add(new Path { Data = Geometry.Parse("M-10,30 L10,30 L7.5,35 L-7.5,35 Z"), Fill = new SolidColorBrush(Color.FromRgb(0x4a, 0x36, 0x2a)) });
        payload.Children.Add(new Path { Data = Geometry.Parse("M-7,35 L-5.5,46 M7,35 L5.5,46 M-2.5,35 L-2,46 M2.5,35 L2,46"), Stroke = new SolidColorBrush(Color.FromRgb(0x5a, 0x4a, 0x3c)), StrokeThickness = .6 });
        payload.Children.Add(new Path { Data = Geometry.Parse("M-6.5,46 H6.5 L6,55 Q6,56 5,56 H-5 Q-6,56 -6,55 Z"), Fill = new SolidColorBrush(Color.FromRgb(0x9a, 0x6a, 0x3a)), Stroke = new SolidColorBrush(Color.FromRgb(0x5a, 0x3a, 0x1e)), StrokeThickness = .6 });
        payload.Children.Add(new Path { Data = Geometry.Parse("M-6.2,49 H6.2 M-6,52 H6 M-3,46 V56 M0,46 V56 M3,46 V56"), Stroke = new SolidColorBrush(Color.FromArgb(96, 0x5a, 0x3a, 0x1e)), StrokeThickness = .4 });
        // This teardrop between y 30 and 44 starts at opacity zero, so it is invisible until its
        // opacity is raised.
        payload.Children.Add(new Path { Data = Geometry.Parse("M0,44 C-3,40 -3,36 0,30 C3,36 3,40 0,44 Z"), Opacity = 0, Fill = new LinearGradientBrush(Color.FromRgb(0xff, 0xf4, 0xb0), Color.FromRgb(0xff, 0x70, 0x10), 90) });
        root.Children.Add(payload);
        return root;
    }
}

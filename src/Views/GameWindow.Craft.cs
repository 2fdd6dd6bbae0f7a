/*
 * Builds vector drawings of three craft and a layered impact effect, and flies a craft across the
 * camera view. MakeCraft takes one of the Add* drawing routines and runs it twice: once into a
 * shadow copy with every brush swapped for CraftShade, and once into a lit copy. FlyOver animates
 * that pair along a random curved route. When the craft's fade-out completes, FlyOver runs again
 * after a 30–90 s delay, so the cycle continues until its flag turns false or the craft leaves
 * BirdLayer. MakeImpact only assembles hidden layers of the effect; nothing in it animates them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using IslandGolf.ViewModels;
using IslandGolf.Models;
using IslandGolf.Services;

namespace IslandGolf;

public partial class GameWindow : Window
{
    // A craft is two copies of the same drawing: a flat, faint shadow offset
    // below it, and the lit craft on top. Both face along the flight path.
    private static Canvas MakeCraft(string tag, Action<Canvas, Func<Brush, Brush>> draw, double size)
    {
        // The outer canvas starts fully transparent and is only revealed by the opacity animation
        // in FlyOver. The tag is what FlyOver reads to tell the bush plane and the station apart
        // from the other craft.
        Canvas craft = new() { Opacity = 0, Tag = tag };
        // Transform order matters: scale, then rotate, then translate. Because the offset comes
        // after the rotation, the shadow always sits CraftShadow away in screen terms, whatever
        // the heading. FlyOver reaches the rotation at index 1 of this group.
        Canvas shadow = new()
        {
            Opacity = CraftShadowOpacity,
            RenderTransform = new TransformGroup
            {
                Children =
                {
                    new ScaleTransform(size, size),
                    new RotateTransform(),
                    new TranslateTransform(CraftShadow.X, CraftShadow.Y)
                }
            }
        };
        // Every brush the drawing routine requests is replaced by CraftShade, so the shadow comes
        // out as a single-coloured silhouette. This only works because each Add* routine passes
        // all of its brushes through the shade function.
        draw(shadow, _ => CraftShade);
        Canvas lit = new()
        {
            RenderTransform = new TransformGroup
            {
                Children =
                {
                    new ScaleTransform(size, size),
                    new RotateTransform()
                }
            }
        };
        draw(lit, brush => brush);
        craft.Children.Add(shadow);
        craft.Children.Add(lit);
        return craft;
    }

    private static Brush Solid(byte r, byte g, byte b) => new SolidColorBrush(Color.FromRgb(r, g, b));

    /// <summary>
    /// Either fill or stroke may be null. With the default thickness of 0 the outline adds no
    /// width. Round caps keep short seam lines from ending squarely.
    /// </summary>
    private static void Add(Canvas canvas, Geometry geometry, Brush? fill, Brush? stroke = null, double thickness = 0)
    {
        canvas.Children.Add(new System.Windows.Shapes.Path
        {
            Data = geometry,
            Fill = fill,
            Stroke = stroke,
            StrokeThickness = thickness,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round
        });
    }

    /// <summary>
    /// Needs MakeCraft's layout: each child of the craft must be a Canvas whose TransformGroup
    /// holds a RotateTransform at index 1, or the cast below throws.
    /// </summary>
    private void FlyOver(Canvas craft, TimeSpan delay)
    {
        bool bush = craft.Tag is string tag && tag == "BushPlane";
        // The bush plane depends on _birdsFlying and every other craft on _moonAlive. Once the
        // flag is false, or the craft has been removed from BirdLayer, the self-rescheduling loop
        // ends at this point.
        if (!(bush ? _birdsFlying : _moonAlive) || craft.Parent != BirdLayer)
        {
            return;
        }

        // With no camera view, the whole screen stands in as the area to cross.
        Rect view = _gameVm!.CameraView
            ?? new Rect(0, 0, _gameVm.ScreenWidth, _gameVm.ScreenHeight);
        bool station = craft.Tag is string t && t == "Station";
        double heading = BirdBetween(0, 2 * Math.PI);
        Vector forward = new(Math.Cos(heading), Math.Sin(heading));
        // This is the forward vector turned by a quarter turn, giving the direction the curve bows
        // toward.
        Vector side = new(-forward.Y, forward.X);

        // The course passes through the middle of the view and runs
        // far past both of its ends so the craft slides out of sight rather than
        // popping in and out.
        Point start = new(view.Left + view.Width * BirdBetween(0.25, 0.75),
                          view.Top + view.Height * BirdBetween(0.25, 0.75));
        // Half the view's diagonal plus a 120 px margin. For a 1600×900 view: sqrt(1600² + 900²) /
        // 2 ≈ 918, so reach ≈ 1038.
        double reach = Math.Sqrt(view.Width * view.Width + view.Height * view.Height) / 2
            + 120;
        Point entry = start - forward * reach;
        Point exit = start + forward * reach;
        // The station drifts straight; the other craft bow to one side.
        double bulge = station ? 0 : reach * BirdBetween(-0.35, 0.35);
        // A quadratic Bézier's midpoint lies halfway between the chord and the control point. With
        // reach 1038 and a factor of 0.35, bulge is about 363 and the apex sits about 182 px to
        // the side of start.
        PathGeometry route = new();
        route.Figures.Add(new PathFigure(
            entry,
            new[] { new QuadraticBezierSegment(start + side * bulge, exit, true) },
            false));
        // Freezing makes the geometry read-only, so the same route can be shared by the position
        // and angle animations below.
        route.Freeze();

        // Station passes take 18–26 s and bush plane passes 12–16 s; any other tag falls through
        // to 7–10 s.
        TimeSpan duration = TimeSpan.FromSeconds(
            station ? BirdBetween(18, 26)
                : bush ? BirdBetween(12, 16)
                : BirdBetween(7, 10));
        if (bush)
        {
            // The engine sound is timed 4 s before mid-flight, clamped so it never comes before
            // the flight starts. For example, a 14 s pass sounds 3 s after the delay, and a 6 s
            // pass would sound at the delay itself.
            BackdropSound("Arctic", SoundEffects.Kind.BushPlane,
                delay + TimeSpan.FromSeconds(Math.Max(0, duration.TotalSeconds / 2 - 4)),
                0.5);
        }
        else
        {
            // Station and shuttle passes share the same cue, timed 40% into the flight: 3.2 s
            // after the delay for an 8 s pass.
            BackdropSound("Moon", SoundEffects.Kind.Quindar,
                delay + TimeSpan.FromSeconds(duration.TotalSeconds * 0.4), 0.25);
        }
        // Left and Top follow the path's X and Y separately. Because the drawings are centred on
        // their origin, the craft's centre traces the route.
        craft.BeginAnimation(Canvas.LeftProperty, new DoubleAnimationUsingPath
        {
            PathGeometry = route,
            Source = PathAnimationSource.X,
            Duration = duration,
            BeginTime = delay
        });
        craft.BeginAnimation(Canvas.TopProperty, new DoubleAnimationUsingPath
        {
            PathGeometry = route,
            Source = PathAnimationSource.Y,
            Duration = duration,
            BeginTime = delay
        });

        // Every piece of the craft faces where it is going — its cast shadow too.
        foreach (Canvas piece in craft.Children)
        {
            // The Angle source gives the route's tangent in degrees. Each drawing's nose points
            // along +X, so at angle 0 it faces the direction of travel.
            RotateTransform pointed = (RotateTransform)((TransformGroup)piece.RenderTransform).Children[1];
            pointed.BeginAnimation(RotateTransform.AngleProperty, new DoubleAnimationUsingPath
            {
                PathGeometry = route,
                Source = PathAnimationSource.Angle,
                Duration = duration,
                BeginTime = delay
            });
        }

        // Visible for the whole flight, then gone until its next pass.
        DoubleAnimationUsingKeyFrames life = new() { BeginTime = delay };
        // Before BeginTime the animation is not yet in effect, so the base opacity of 0 keeps the
        // craft hidden through the delay. The craft then holds at 1 for the whole flight and fades
        // out over the last 0.1 s.
        life.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        life.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(duration)));
        life.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(
            duration + TimeSpan.FromSeconds(0.1))));
        // Starting the new pass replaces these animations on the same craft, and FlyOver's opening
        // check decides whether to continue.
        life.Completed += (_, _) => FlyOver(craft, TimeSpan.FromSeconds(BirdBetween(30, 90)));
        craft.BeginAnimation(OpacityProperty, life);
    }

    // The Station: white modules on a central truss, with gold solar panels
    // either side of it.
    private static void AddStation(Canvas canvas, Func<Brush, Brush> shade)
    {
        // Every brush passes through shade, the gradient included, so the shadow copy becomes a
        // flat silhouette.
        Brush module = shade(Solid(0xEE, 0xEE, 0xEA)), seam = shade(Solid(0x8A, 0x8A, 0x86));
        LinearGradientBrush panel = new(Color.FromRgb(0x9A, 0x74, 0x30),
                                        Color.FromRgb(0xC8, 0x9C, 0x48), 0);
        Brush cell = shade(Solid(0x5A, 0x40, 0x14));
        Add(canvas, Geometry.Parse("M-34,-3.5 H24 A3.5,3.5 0 0 1 24,3.5 H-34 A3.5,3.5 0 0 1 -34,-3.5 Z " +
                                   "M-4,-13 H2 V13 H-4 Z M-24,-9 H-18 V9 H-24 Z"),
            module, seam, 0.6);
        Add(canvas, Geometry.Parse("M10,-24 H26 V-18 H10 Z M10,18 H26 V24 H10 Z"), module, seam, 0.5);
        Add(canvas, Geometry.Parse("M6,-66 H10 V66 H6 Z"), shade(Solid(0xB8, 0xB8, 0xB4)), seam, 0.5);
        // There are four panel rows, two on each side of the modules, all within the truss, which
        // spans y −66..66. For each row a left panel is drawn from x −22..5 and a right panel from
        // x 11..38, either side of the truss at x 6..10.
        foreach (int panelY in new[] { -58, -40, 40, 58 })
        {
            double y = panelY;
            // Invariant formatting keeps the numbers in a form Geometry.Parse accepts whatever the
            // culture. For y = −58 the string begins "M-22,-63 H5 V-53".
            Geometry panels = Geometry.Parse(FormattableString.Invariant(
                $"M-22,{y - 5} H5 V{y + 5} H-22 Z M11,{y - 5} H38 V{y + 5} H11 Z"));
            Add(canvas, panels, shade(panel), cell, 0.5);
            // A lengthwise centre line plus two cross lines on each panel split it into cells.
            Add(canvas, Geometry.Parse(FormattableString.Invariant(
                $"M-22,{y} H5 M11,{y} H38 M-13,{y - 5} V{y + 5} M-4,{y - 5} V{y + 5} ") +
                FormattableString.Invariant($"M20,{y - 5} V{y + 5} M29,{y - 5} V{y + 5}")), null, cell, 0.4);
        }
    }

    // The Space Shuttle: white orbiter with dark wing edges, a dark keel line,
    // the engine block, the two pods at the rear and the cargo doors.
    private static void AddShuttle(Canvas canvas, Func<Brush, Brush> shade)
    {
        Brush hull = shade(Solid(0xF2, 0xF2, 0xEE));
        Brush strake = shade(Solid(0x22, 0x22, 0x28));
        Brush seam = shade(Solid(0x9A, 0x9A, 0x96));
        // The nose points toward +X, reaching x = 40 on the fuselage drawn below, and the delta
        // wing spreads to y = ±31 at the rear.
        Add(canvas, Geometry.Parse("M16,-7 L2,-11 L-20,-31 L-28,-31 L-28,31 L-20,31 L2,11 L16,7 Z"),
            hull, seam, 0.6);
        Add(canvas, Geometry.Parse(
            "M16,-7 L2,-11 L-20,-31 M16,7 L2,11 L-20,31"),
            null, strake, 2.2);
        Add(canvas, Geometry.Parse("M-28,-30 V30"), null, strake, 1.6);
        Add(canvas, Geometry.Parse("M40,0 C40,-4.5 34,-7 26,-7 L-30,-7 L-30,7 L26,7 C34,7 40,4.5 40,0 Z"),
            hull, seam, 0.6);
        Add(canvas, Geometry.Parse("M20,0 H-22 M20,-5.5 H-22 V5.5 H20 Z"), null, seam, 0.5);
        Add(canvas, Geometry.Parse(
            "M28,-4 L33,-3 L33,3 L28,4 Z M38.6,-1.6 C39.6,-.6 39.6,.6 38.6,1.6 L40,0 Z"),
            strake, null);
        // The two pods at the rear flanks.
        Add(canvas, Geometry.Parse(
            "M-14,-6 C-18,-9.5 -28,-9.5 -31,-7 L-31,-4 Z M-14,6 C-18,9.5 -28,9.5 -31,7 L-31,4 Z"),
            hull, seam, 0.5);
        Add(canvas, Geometry.Parse("M-12,0 H-33"), null, shade(Solid(0xD0, 0xD0, 0xCC)), 2.4);
        // Cargo doors: three dark panels.
        Add(canvas, Geometry.Parse("M-30,-4.5 h-4 v2.6 h4 Z M-30,1.9 h-4 v2.6 h4 Z M-30,-1.3 h-5 v2.6 h5 Z"),
            strake, null);
    }

    // The bush plane: red fuselage and tail, a yellow wing with red tips and a
    // propeller disc at the nose.
    private static void AddBushPlane(Canvas canvas, Func<Brush, Brush> shade)
    {
        Brush red = shade(Solid(0xC4, 0x24, 0x1C)), redEdge = shade(Solid(0x6A, 0x12, 0x0E));
        Brush yellow = shade(Solid(0xF2, 0xB8, 0x18));
        // Two thin strips at y ≈ ±6.2..8, drawn first so the fuselage covers their inner edges.
        Add(canvas, Geometry.Parse("M-10,-8 H12 C15,-8 16,-7 16,-6.2 H-10 Z M-10,6.2 H16 C16,7 15,8 12,8 H-10 Z"),
            shade(Solid(0xE0, 0xE4, 0xE8)), shade(Solid(0x60, 0x66, 0x6C)), 0.5);
        Add(canvas, Geometry.Parse("M-21,-12 L-27,-12 L-28.5,12 L-22.5,12 Z"), red, redEdge, 0.5);
        Add(canvas, Geometry.Parse(
            "M19,0 C19,-4.6 15,-6.4 9,-6.4 L-18,-3.6 L-29,-1.3 L-29,1.3 L-18,3.6 L9,6.4 C15,6.4 19,4.6 19,0 Z"),
            red, redEdge, 0.6);
        Add(canvas, Geometry.Parse("M14,-4.4 L-26,-.8 M14,4.4 L-26,.8"), null,
            shade(Solid(0xF4, 0xF4, 0xF0)), 0.9);
        Add(canvas, Geometry.Parse("M-14,-1.6 L-27,-.5 L-27,.5 L-14,1.6 Z"), null, redEdge, 0.5);
        Add(canvas, Geometry.Parse("M12,-5.4 L16.4,-4.2 L16.4,4.2 L12,5.4 Z M-6,-4.2 h4 v8.4 h-4 Z"),
            shade(Solid(0x2A, 0x3A, 0x50)), null);
        // The wing runs from y −33 to 33 with rounded ends. The red tips drawn next cover its
        // outer 5 units on each side.
        Add(canvas, Geometry.Parse("M-1,-33 H9 Q10,-33 10,-31 V31 Q10,33 9,33 H-1 Q-2,33 -2,31 V-31 Q-2,-33 -1,-33 Z"),
            yellow, shade(Solid(0x8A, 0x60, 0x08)), 0.6);
        Add(canvas, Geometry.Parse("M-2,-33 H10 V-28 H-2 Z M-2,28 H10 V33 H-2 Z"),
            red, null);
        Add(canvas, Geometry.Parse("M18.6,-4.4 C21.6,-3.4 21.6,3.4 18.6,4.4 Z"),
            shade(Solid(0x30, 0x30, 0x34)), null);
        // A faint propeller disc in front of the nose.
        Add(canvas, new EllipseGeometry(new Point(21.2, 0), 1.4, 13),
            shade(new SolidColorBrush(Color.FromArgb(0x48, 0x90, 0x90, 0x98))), null);
    }

    // A circle of the given size centred on the canvas origin, hidden until animated.
    private static Ellipse Centred(double size, Brush? fill, Brush? stroke = null, double thickness = 0)
    {
        // The scale's centre is set to the middle of the circle, so scaling it grows and shrinks
        // around its centre instead of its corner.
        Ellipse dot = new()
        {
            Width = size,
            Height = size,
            Fill = fill,
            Stroke = stroke,
            StrokeThickness = thickness,
            Opacity = 0,
            RenderTransform = new ScaleTransform(1, 1, size / 2, size / 2)
        };
        // Negative half-size offsets put the centre on the parent's origin. For size 90, left and
        // top are −45.
        Canvas.SetLeft(dot, -size / 2);
        Canvas.SetTop(dot, -size / 2);
        return dot;
    }

    private static Canvas MakeImpact()
    {
        // The layers stack in the order added, each later one drawn on top: the mark, a 90 px
        // haze, a 60 px ring, a 70 px flash, the streak, and then 14 particles.
        Canvas impact = new() { RenderTransform = new ScaleTransform() };

        // The mark starts hidden as a whole. Its parts are set to opacity 1 below, so they all
        // appear together once the mark itself is shown.
        Canvas mark = new() { Opacity = 0 };
        RadialGradientBrush haze = new()
        {
            MappingMode = BrushMappingMode.Absolute,
            Center = new Point(0, 0),
            GradientOrigin = new Point(0, 0),
            RadiusX = 52,
            RadiusY = 52
        };
        haze.GradientStops.Add(new GradientStop(Color.FromArgb(0x90, 0xF6, 0xF6, 0xF2), 0.15));
        haze.GradientStops.Add(new GradientStop(Color.FromArgb(0x00, 0xF6, 0xF6, 0xF2), 1));
        mark.Children.Add(new System.Windows.Shapes.Path { Fill = haze });
        Ellipse dust = Centred(46, new RadialGradientBrush(Color.FromArgb(0x60, 0xF4, 0xF4, 0xF0),
                                                           Color.FromArgb(0x00, 0xF4, 0xF4, 0xF0)));
        dust.Opacity = 1;
        mark.Children.Add(dust);
        double holeSize = 17;
        // The gradient centre is shifted to (0.64, 0.64) in the circle's box, so the hollow
        // darkens toward one rim. The light-to-dark rim stroke at 45° adds to that effect.
        RadialGradientBrush hollow = new()
        {
            Center = new Point(0.64, 0.64),
            GradientOrigin = new Point(0.64, 0.64)
        };
        hollow.GradientStops.Add(new GradientStop(Color.FromArgb(0x20, 0x10, 0x10, 0x14), 0));
        hollow.GradientStops.Add(new GradientStop(Color.FromArgb(0x60, 0x10, 0x10, 0x14), 0.7));
        hollow.GradientStops.Add(new GradientStop(Color.FromArgb(0xA8, 0x10, 0x10, 0x14), 1));
        Ellipse hole = Centred(holeSize, hollow,
            new LinearGradientBrush(Color.FromArgb(0xC0, 0xFF, 0xFF, 0xFF),
                                    Color.FromArgb(0x60, 0x30, 0x30, 0x34), 45), 1.6);
        hole.Opacity = 1;
        mark.Children.Add(hole);
        impact.Children.Add(mark);

        // Unlike the mark's parts, these circles keep Centred's opacity of 0 and stay invisible
        // until animated.
        impact.Children.Add(Centred(90, new RadialGradientBrush(Color.FromArgb(0xA0, 0xD8, 0xD8, 0xD2),
                                                               Color.FromArgb(0x00, 0xC8, 0xC8, 0xC2))));
        impact.Children.Add(Centred(60, null,
            new SolidColorBrush(Color.FromArgb(0xB0, 0xE8, 0xE8, 0xE2)), 4));

        RadialGradientBrush flash = new();
        flash.GradientStops.Add(new GradientStop(Color.FromRgb(0xFF, 0xFF, 0xF4), 0));
        flash.GradientStops.Add(new GradientStop(Color.FromArgb(0xC0, 0xFF, 0xE0, 0x90), 0.35));
        flash.GradientStops.Add(new GradientStop(Color.FromArgb(0x00, 0xFF, 0xB0, 0x50), 1));
        impact.Children.Add(Centred(70, flash));

        // The scale, rotate and translate transforms start as identity, and the streak starts
        // hidden.
        Canvas streak = new()
        {
            Opacity = 0,
            RenderTransform = new TransformGroup
            {
                Children =
                {
                    new ScaleTransform(),
                    new RotateTransform(),
                    new TranslateTransform()
                }
            }
        };
        // The gradient runs from transparent at the tail (x −110) to white at the head (x 0), and
        // the head sits on the origin where the glow and ball are centred.
        LinearGradientBrush tail = new()
        {
            StartPoint = new Point(0, 0.5),
            EndPoint = new Point(1, 0.5)
        };
        tail.GradientStops.Add(new GradientStop(Color.FromArgb(0x00, 0xFF, 0xC0, 0x70), 0));
        tail.GradientStops.Add(new GradientStop(Color.FromArgb(0xC0, 0xFF, 0xD8, 0xA0), 0.8));
        tail.GradientStops.Add(new GradientStop(Colors.White, 1));
        streak.Children.Add(new System.Windows.Shapes.Path
        {
            Data = Geometry.Parse("M-110,0 L0,-3 L0,3 Z"),
            Fill = tail
        });
        Ellipse glow = Centred(18, new RadialGradientBrush(Color.FromArgb(0xD0, 0xFF, 0xE8, 0xB0),
                                                           Color.FromArgb(0x00, 0xFF, 0xA0, 0x40)));
        glow.Opacity = 1;
        streak.Children.Add(glow);
        Ellipse ball = Centred(5.5, Solid(0x5A, 0x50, 0x48), Brushes.White, 1);
        ball.Opacity = 1;
        streak.Children.Add(ball);
        impact.Children.Add(streak);

        // These particles are not centred: each 3×3 dot has its corner at the origin and starts
        // hidden. Its TranslateTransform is its only means of moving.
        for (int i = 0; i < 14; i++)
        {
            impact.Children.Add(new Ellipse
            {
                Width = 3,
                Height = 3,
                Opacity = 0,
                Fill = Solid(0x6A, 0x6A, 0x66),
                RenderTransform = new TranslateTransform()
            });
        }
        return impact;
    }
}

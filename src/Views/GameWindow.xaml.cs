/*
 * Draws and animates the space backdrop and sets the window up. Stars spiral into a hole, a comet
 * crosses the view, and asteroids drift across it, all on SpaceLayer. Each motion starts its own
 * position, rotation and opacity animations. When the opacity fade completes, it calls itself
 * again with a fresh random delay. The loop ends only when `_spaceAlive` is false or the element
 * is no longer a child of SpaceLayer. The constructor wires the window to the GameViewModel and,
 * once the window has loaded, starts every backdrop, sound and camera update.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using IslandGolf.Models;
using IslandGolf.Services;
using IslandGolf.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Point = System.Windows.Point;
using Color = System.Windows.Media.Color;
using Brushes = System.Windows.Media.Brushes;

namespace IslandGolf;

public partial class GameWindow : Window
{
    // A star spirals into the hole along a tightening curve, speeding up and
    // stretching as it goes, then fades; once it is done another falls in.
    private void FallIn(Ellipse star, Canvas hole, TimeSpan delay)
    {
        // This guard is the only way out of the cycle that the fade's Completed handler restarts.
        // It stops when space is switched off or the hole has been taken off SpaceLayer.
        if (!_spaceAlive || hole.Parent != SpaceLayer) return;

        // Builds a logarithmic spiral in 91 points. The radius moves in a straight line from
        // radiusNear to 22, and the angle turns by 2.2 times ln(radiusNear / radius). For example,
        // if radiusNear is 110, the last point has turned 2.2 × ln 5 ≈ 3.54 radians, a little over
        // half a turn. Because the angle grows with the log, the turning gets tighter as the
        // radius shrinks.
        PathFigure curve = new();
        double bend = BirdBetween(0, 2 * Math.PI);
        double radiusNear = DiskSize * BirdBetween(0.6, 0.8), radiusFar = 22;
        const int steps = 90;
        for (int step = 0; step <= steps; step++)
        {
            double radius = radiusNear + (radiusFar - radiusNear) * step / steps;
            double angle = bend - 2.2 * Math.Log(radiusNear / radius);
            Point point = new(Math.Cos(angle) * radius, Math.Sin(angle) * radius);
            if (step == 0) curve.StartPoint = point;
            else curve.Segments.Add(new LineSegment(point, true));
        }
        PathGeometry path = new() { Figures = { curve } };
        // Freezing makes the geometry read-only, so the three path animations below can share it.
        path.Freeze();
        TimeSpan sweep = TimeSpan.FromSeconds(BirdBetween(4, 7));
        // The star's RenderTransform must be a TransformGroup with a ScaleTransform at index 1 and
        // a RotateTransform at index 2. Otherwise these casts throw.
        TransformCollection transforms = ((TransformGroup)star.RenderTransform).Children;
        // All four animations get the same duration, delay and acceleration, so position, heading
        // and the 1-to-7 horizontal stretch stay in step along the spiral.
        foreach (var (target, property, animation) in new[]
        {
            ((IAnimatable)star, Canvas.LeftProperty, (AnimationTimeline)new DoubleAnimationUsingPath
                {PathGeometry = path, Source = PathAnimationSource.X}),
            ((IAnimatable)star, Canvas.TopProperty, (AnimationTimeline)new DoubleAnimationUsingPath
                {PathGeometry = path, Source = PathAnimationSource.Y}),
            ((IAnimatable)(RotateTransform)transforms[2], RotateTransform.AngleProperty,
                (AnimationTimeline)new DoubleAnimationUsingPath
                {PathGeometry = path, Source = PathAnimationSource.Angle}),
            ((IAnimatable)(ScaleTransform)transforms[1], ScaleTransform.ScaleXProperty,
                (AnimationTimeline)new DoubleAnimation(1, 7, TimeSpan.Zero))
        })
        {
            // This replaces the zero duration given to the stretch animation above.
            animation.Duration = sweep;
            animation.BeginTime = delay;
            // The star speeds up for the first 70% of the sweep and then moves at a steady speed
            // to the end.
            animation.AccelerationRatio = 0.7;
            Timeline.SetDesiredFrameRate(animation, 30);
            target.BeginAnimation(property, animation);
        }
        // The key times count from the end of the delay. For a 5 second sweep, opacity goes from 0
        // to 0.7 at 1.5 s, reaches 1 at 4.5 s, and drops to 0 at 5 s.
        DoubleAnimationUsingKeyFrames fade = new() { BeginTime = delay };
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(0,
            KeyTime.FromTimeSpan(TimeSpan.Zero)));
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(0.7,
            KeyTime.FromTimeSpan(sweep * 0.3)));  // bright out of the gate
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(1,
            KeyTime.FromTimeSpan(sweep * 0.9)));
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(sweep)));
        // Runs the fall again after 1 to 6 seconds. The new BeginAnimation calls replace the
        // finished animations on the same properties.
        fade.Completed += (_, _) => FallIn(star, hole, TimeSpan.FromSeconds(BirdBetween(1d, 6d)));
        star.BeginAnimation(OpacityProperty, fade);
    }

    // A drawn comet: the head is the origin and the glowing tail stretches out
    // behind it along -x.
    private static Canvas MakeComet()
    {
        // The comet starts invisible, and CrossComet fades it in. CrossComet casts RenderTransform
        // to RotateTransform, so this must stay a plain RotateTransform.
        Canvas comet = new() { Opacity = 0,
            RenderTransform = new RotateTransform() };
        // Absolute mapping centres the glow on the head at the origin. Each tail copy therefore
        // fades with its distance from the head, not with its own bounds.
        RadialGradientBrush headGlow = new()
        {
            MappingMode = BrushMappingMode.Absolute, Center = new(0, 0),
            GradientOrigin = new(0, 0), RadiusX = 250, RadiusY = 250,
            GradientStops =
            {
                new(Color.FromArgb(0xE0, 0xFA, 0xF4, 0xE6), 0),
                new(Color.FromArgb(0x60, 0xF0, 0xE8, 0xD8), 0.4),
                new(Color.FromArgb(0x00, 0xE8, 0xE0, 0xD0), 0.95)
            }
        };
        Geometry tailShape = Geometry.Parse(
            "M0,-5 C-60,-12 -160,-6 -250,18 C-230,30 -200,38 -170,42 C-110,22 -50,10 0,5 Z");
        // Five copies of the tail are squeezed toward the x axis, each at 0.45 opacity. Near the
        // axis all five overlap, giving about 1 − 0.55⁵ ≈ 0.95 combined opacity, which thins
        // toward the outer edges.
        foreach (double breadth in new double[] { 1, 0.8, 0.6, 0.4, 0.2 })
            comet.Children.Add(new Path { Data = tailShape, Fill = headGlow, Opacity = 0.45,
                RenderTransform = new ScaleTransform(1, breadth) });
        // A thin trail under the glow: a translucent light blue fading out along
        // its length — the brightness under the glow, not a cyan ion stream.
        LinearGradientBrush tailGlow = new() { StartPoint = new(1, 0.5),
            EndPoint = new(0, 0.5),
            GradientStops = { new(Color.FromArgb(0xC0, 0x9C, 0xD8, 0xFF), 0),
                new(Color.FromArgb(0x50, 0x6C, 0xB0, 0xFF), 0.5),
                new(Color.FromArgb(0x00, 0x50, 0x90, 0xFF), 1) } };
        // This trail is 320 pixels long, longer than the 250 pixel glow. Its gradient runs from
        // the right edge (the head) to the left end of its bounds.
        comet.Children.Add(new Path { Fill = tailGlow,
            Data = Geometry.Parse("M0,-2.2 L-320,-7 L-320,-3 L0,2.2 Z") });
        // The halo's 17 pixel radius and its −17 offsets centre it on the head. The 2.5 pixel core
        // below is centred the same way.
        Ellipse halo = new() { Width = 17 * 2, Height = 17 * 2,
            Fill = new RadialGradientBrush
            {
                GradientStops =    // light blue center, gossamer at the edge
                {
                    new(Color.FromArgb(0xF0, 0xF0, 0xFA, 0xFF), 0),
                    new(Color.FromArgb(0x70, 0xA8, 0xE0, 0xFF), 0.35),
                    new(Color.FromArgb(0x00, 0x80, 0xC8, 0xFF), 1)
                }
            } };
        Canvas.SetLeft(halo, -17);
        Canvas.SetTop(halo, -17);
        comet.Children.Add(halo);
        Ellipse core = new() { Width = 2.5 * 2, Height = 2.5 * 2,
            Fill = Brushes.White };
        Canvas.SetLeft(core, -2.5);
        Canvas.SetTop(core, -2.5);
        comet.Children.Add(core);
        return comet;
    }

    // Sends the comet across the view on a gently bent course through the
    // middle, out past both edges, pointing along its path; the crossing takes
    // 30 to 45 seconds and now and then shimmers on the way.
    private void CrossComet(Canvas comet, TimeSpan delay)
    {
        if (!_spaceAlive || comet.Parent != SpaceLayer) return;

        // When the camera reports no view, the full screen size is used.
        Rect view = _gameVm.CameraView ?? new(0, 0, _gameVm.ScreenWidth, _gameVm.ScreenHeight);
        double course = BirdBetween(0, 2 * Math.PI);
        Vector along = new(Math.Cos(course), Math.Sin(course));
        Vector across = new(-along.Y, along.X);
        // The crossing point is picked inside the middle half of the view on each axis.
        Point center = new(view.Left + view.Width * BirdBetween(0.25, 0.75),
            view.Top + view.Height * BirdBetween(0.25, 0.75));
        // Half the view's diagonal plus 340 keeps the head and its 320 pixel trail outside the
        // view at both ends. For a 1920×1080 view this gives about 1101 + 340 = 1441 on each side
        // of the centre.
        double half = Math.Sqrt(view.Width * view.Width + view.Height * view.Height) / 2 + 340;
        // The control point is pushed sideways by up to a quarter of half, which bends the course
        // gently. The Angle source points the +x axis along the course, so the tail trails behind.
        PathGeometry path = new(new[] { new PathFigure(center - along * half,
            new PathSegment[] { new QuadraticBezierSegment(
                    center + across * half * BirdBetween(-0.25, 0.25),
                    center + along * half, true) }, false) });
        path.Freeze();
        TimeSpan sweep = TimeSpan.FromSeconds(BirdBetween(30, 45));
        DoubleAnimationUsingPath x = new() { PathGeometry = path,
            Source = PathAnimationSource.X, Duration = sweep, BeginTime = delay };
        DoubleAnimationUsingPath y = new() { PathGeometry = path,
            Source = PathAnimationSource.Y, Duration = sweep, BeginTime = delay };
        DoubleAnimationUsingPath angle = new() { PathGeometry = path,
            Source = PathAnimationSource.Angle, Duration = sweep, BeginTime = delay };
        foreach (Timeline animation in new Timeline[] { x, y, angle })
            Timeline.SetDesiredFrameRate(animation, 30);
        comet.BeginAnimation(Canvas.LeftProperty, x);
        comet.BeginAnimation(Canvas.TopProperty, y);
        ((RotateTransform)comet.RenderTransform).BeginAnimation(RotateTransform.AngleProperty, angle);
        // The comet holds 0.9 opacity for the whole crossing, then vanishes in 0.1 s once it is
        // already out of view.
        DoubleAnimationUsingKeyFrames fade = new() { BeginTime = delay };
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(0.9, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(0.9, KeyTime.FromTimeSpan(sweep)));
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(0,
            KeyTime.FromTimeSpan(sweep + TimeSpan.FromSeconds(0.1))));
        // On about half of the crossings, a shimmer is scheduled between 35% and 60% of the way
        // through, counted from the start of the animation's delay.
        if (_birdRandom.Next(2) == 0)
            BackdropSound("Space", SoundEffects.Kind.Shimmer,
                delay + sweep * BirdBetween(0.35, 0.6), 0.25);
        // The next crossing waits 50 to 110 seconds after the fade ends.
        fade.Completed += (_, _) => CrossComet(comet, TimeSpan.FromSeconds(BirdBetween(50d, 110d)));
        comet.BeginAnimation(OpacityProperty, fade);
    }

    // An asteroid: a wobbly lumpy rock, 7 to 26 pixels in radius and shaded
    // its own tone, with craters pressed into it.
    private Canvas MakeAsteroid()
    {
        // Draws uniformly from low up to, but not including, high using `_birdRandom`.
        double Between(double low, double high) => low + _birdRandom.NextDouble() * (high - low);
        double radius = Between(7, 26);
        Canvas rock = new() { Opacity = 0, RenderTransform = new RotateTransform() };
        Geometry body = MoonSurface.Wobbly(new Point(0, 0), radius,
            [(2, Between(0.08, 0.2), Between(0, Math.PI)),
            (3, Between(0.05, 0.12), Between(0, 6.3)),
            (5, Between(0.02, 0.06), Between(0, 6.3)),
            (7, Between(0.0, 0.03), Between(0, 6.3))]);
        // The cast truncates the value, so shade is 0 to 23. This puts the red of the highlight
        // between 140 and 163, and the green between 132 and 143.
        byte shade = (byte)Between(0, 24);  // each rock its own value
        rock.Children.Add(new Path
        {
            Data = body,
            Fill = new RadialGradientBrush(
                    Color.FromRgb((byte)(140 + shade), (byte)(132 + shade / 2), (byte)120),
                    Color.FromRgb(42, 38, 36))
                { GradientOrigin = new(0.3, 0.3), Center = new(0.4, 0.4),
                    RadiusX = 0.7, RadiusY = 0.7 },
            Stroke = new SolidColorBrush(Color.FromArgb(0x60, 0x18, 0x16, 0x14)),
            StrokeThickness = 0.6
        });
        // The crater count is the radius divided by 6, truncated. A 7 pixel rock gets 1 crater and
        // a 25 pixel rock gets 4. Since the radius is at least 7, every rock gets at least one.
        for (int pock = (int)(radius / 6); pock > 0; pock--)
        {
            // Crater centres stay within half the radius of the middle, so the craters land on the
            // body.
            Point center = new(Between(-radius, radius) * 0.5,
                Between(-radius, radius) * 0.5);
            // The upper bound grows with the rock. For a 7 pixel radius it is 1.54, just above the
            // lower bound of 1.2.
            double size = Between(1.2, radius * 0.22);
            // The ellipse sits at the canvas origin, so shifting it by its own radius centres it
            // on the chosen point.
            rock.Children.Add(new Ellipse { Width = size * 2, Height = size * 2,
                Fill = new RadialGradientBrush(
                        Color.FromArgb(0x70, 0x20, 0x1C, 0x1A),
                        Color.FromArgb(0x20, 0x20, 0x1C, 0x1A))
                    { GradientOrigin = new(0.35, 0.35) },
                RenderTransform = new TranslateTransform(center.X - size, center.Y - size) });
        }
        return rock;
    }

    // Drifts the rock straight across the view through a point near the middle
    // in 45 to 90 seconds, turning once every 20 to 60 seconds either way.
    private void DriftAsteroid(Canvas rock, TimeSpan delay)
    {
        // Same exit rule as the comet: the drift stops looping once space is off or the rock has
        // left SpaceLayer.
        if (!_spaceAlive || rock.Parent != SpaceLayer) return;

        Rect view = _gameVm.CameraView ?? new(0, 0, _gameVm.ScreenWidth, _gameVm.ScreenHeight);
        double course = BirdBetween(0, 2 * Math.PI);
        Vector along = new(Math.Cos(course), Math.Sin(course));
        Point center = new(view.Left + view.Width * BirdBetween(0.15, 0.85),
            view.Top + view.Height * BirdBetween(0.15, 0.85));
        // The 40 pixel margin exceeds the largest rock radius of 26, so each run starts and ends
        // out of view.
        double half = Math.Sqrt(view.Width * view.Width + view.Height * view.Height) / 2 + 40;
        Point from = center - along * half, to = center + along * half;
        TimeSpan pacing = TimeSpan.FromSeconds(BirdBetween(45, 90));
        DoubleAnimation x = new(from.X, to.X, pacing) { BeginTime = delay };
        DoubleAnimation y = new(from.Y, to.Y, pacing) { BeginTime = delay };
        double heading = BirdBetween(0, 360);
        // The total turn is 360° times the run length divided by one turn's period, in a random
        // direction. For a 60 s run with a 30 s period, that is ±720°.
        DoubleAnimation spin = new(heading,
            heading + (_birdRandom.Next(2) == 0 ? 1 : -1) * 360 * pacing.TotalSeconds / BirdBetween(20, 60),
            pacing) { BeginTime = delay };
        // The rock updates at 20 frames a second, while the comet and the stars update at 30.
        foreach (AnimationTimeline animation in new AnimationTimeline[] { x, y, spin })
            Timeline.SetDesiredFrameRate(animation, 20);
        rock.BeginAnimation(Canvas.LeftProperty, x);
        rock.BeginAnimation(Canvas.TopProperty, y);
        ((RotateTransform)rock.RenderTransform).BeginAnimation(RotateTransform.AngleProperty, spin);
        // Dissolve at the end of the run, like the comet.
        DoubleAnimationUsingKeyFrames fade = new() { BeginTime = delay };
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(0.9, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(0.9, KeyTime.FromTimeSpan(pacing)));
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(0,
            KeyTime.FromTimeSpan(pacing + TimeSpan.FromSeconds(0.1))));
        // The same rock crosses again on a new random course after 3 to 20 seconds.
        fade.Completed += (_, _) => DriftAsteroid(rock, TimeSpan.FromSeconds(BirdBetween(3d, 20d)));
        rock.BeginAnimation(OpacityProperty, fade);
    }

    private readonly List<Canvas> _owlTrees = new();

    private readonly List<Canvas> _ships = new();

    readonly List<AuroraCurtain> _curtains = new();
    readonly Stopwatch _auroraTicks = new();

    private readonly List<UIElement> _edenFliers = new();
    readonly List<FogPatch> _fogPatches = new();
    Vector _fogWay = new(1, 0);
    readonly Stopwatch _fogTicks = new();
    readonly Random _birdRandom = new();
    string _birdsFor = "";
    string _lavaFor = "";
    string _whalesFor = "";
    readonly List<(Ellipse, ScaleTransform, TranslateTransform)> _trail = new();
    (double Wheel, double X, double Y) _cameraTo = (1, 0, 0);

    public GameWindow()
    {
        // This must run first, because the later steps touch named elements such as
        // CourseScoreCard.
        InitializeComponent();
        PreviewKeyDown += GameWindow_PreviewKeyDown;
        SizeChanged += (_, _) => PlaceOwlTrees();
        AddTrail();
        SoundEffects.Preload();
        // GetRequiredService throws if GameViewModel is not registered with the app's service
        // provider.
        _gameVm = App.Current.Services.GetRequiredService<GameViewModel>();
        DataContext = _gameVm;
        // WPF only accepts AllowsTransparency before the window is shown, which is why it is set
        // here in the constructor.
        AllowsTransparency = IsTransparencyFor(_gameVm.Settings.Background);
        if (!AllowsTransparency)
            Background = Brushes.Black;
        PlaceOnScreens();
        _gameVm.PropertyChanged += GameVm_PropertyChanged;
        _gameVm.RoundChanged += GameVm_RoundChanged;
        _gameVm.RoundEnded += GameVm_RoundEnded;
        _gameVm.Settings.PropertyChanged += Settings_PropertyChanged;
        // The Loaded handlers run in the order they were added. The game-over check comes first,
        // and the backdrop and camera start-up comes last.
        Loaded += (_, _) =>
        {
            if (_gameVm.IsRoundOver) ShowGameOver();
        };
        Loaded += (_, _) => PlayIfComputer();
        CourseScoreCard.DataContext = App.Current.Services.GetRequiredService<ClubhouseViewModel>();
        Loaded += (_, _) =>
        {
            UpdateBackdropPill();
            UpdateScoreCard();
            CacheDrawnBackdrops();
        };
        // The camera glides into place over 0.8 seconds. Each backdrop, the windsock, music and
        // ambience are then brought in line with the current settings.
        Loaded += (_, _) =>
        {
            MoveCamera(CameraMove.Glide, TimeSpan.FromSeconds(0.8));
            UpdateBirds();
            UpdateWhales();
            UpdateLava();
            UpdateMoon();
            UpdateSpace();
            UpdateEden();
            UpdateArcade();
            UpdateHaunted();
            UpdateAurora();
            UpdateOwls();
            UpdateWindsock();
            UpdateMusic();
            UpdateAmbience();
        };
    }
}

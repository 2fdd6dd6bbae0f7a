/*
 * Builds the retro arcade backdrop and the airboat sprite, and holds the constants and state
 * fields for the window's other animated backgrounds. UpdateArcade watches the background setting.
 * When it changes to "Retro", it fills the arcade layer with empty holder canvases, and each
 * holder's first routine starts after a random delay. After chains those routines off an opacity
 * animation that changes nothing, and each step checks that the arcade is still up. MazeRun, Along
 * and Follow turn a random right-angled path into keyframe animations of position and facing.
 * Steps and Pixels supply the stepwise timing and the pixel-art shapes for the sprites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using IslandGolf.Models;
using IslandGolf.Services;
using IslandGolf.ViewModels;

namespace IslandGolf;

public partial class GameWindow : Window
{
    /// <summary>
    /// Scale applied to the airboat drawing in MakeAirboat, where it enlarges both the shadow copy
    /// and the lit copy.
    /// </summary>
    private const double AirboatSize = 1.45;
    private const double AirboatSpeed = 150;
    /// <summary>
    /// Whether the arcade holders are currently on screen; UpdateArcade compares the setting
    /// against it, and After refuses to run a step once it is false.
    /// </summary>
    private bool _arcadeAlive;
    private const double ChompSpeed = 75;
    private const double GhostGap = 30;
    private const double SnakeCell = 10;
    private const double SnakeStep = 0.11;
    private const int SnakeStart = 6;
    private const int SnakeLongest = 16;
    private const int InvaderColumns = 5;
    private const int InvaderRows = 2;
    private const int MarchSteps = 24;
    private const double InvaderGap = 32;
    private const double MarchStep = 8;
    private const double MarchDrop = 12;
    private const double MarchBeat = 0.5;
    private const int AuroraCurtains = 3;
    private const double AuroraFrameRate = 4;
    private const double FirstDarkSpell = 20;
    private const double DarkSpell = 120;
    private const double AuroraGathers = 18;
    private const double AuroraStays = 150;
    private const double AuroraStep = 0.03;
    private bool _auroraOn;
    private int _auroraShowing;
    private double _auroraClock;
    private double? _auroraFadesAt;
    private DispatcherTimer? _auroraTimer;
    private const int CurtainWidth = 640;
    private const int CurtainHeight = 170;
    private int _computerTurn;
    private (double, double)? _computerSwing;
    private const double CoyoteSize = 1.25;
    private const double CoyoteSpeed = 55;
    private const double CruiseSize = 1.15;
    private const double BikeSize = 2;
    private const double BikeSpeed = 170;
    private const double RailSize = 1.7;
    private const double RailSpeed = 135;
    /// <summary>
    /// The Windows message sent when the window's DPI changes, kept as its numeric value.
    /// </summary>
    private const int WM_DPICHANGED = 0x02E0;
    private nint _hwnd;
    private bool _edenAlive;
    private const int ButterflyCount = 7;
    private const int DovePairs = 2;
    private const int DeerCount = 2;
    private const int RabbitCount = 3;
    private const double DeerSpeed = 24;
    private const double PeacockSpeed = 14;
    private const double TreeRoom = 140;
    private const int FogPatches = 5;
    private const double FogFrameRate = 8;
    private const double FirstClearSpell = 20;
    private const double ClearSpell = 180;
    private const double FogGathers = 12;
    private const double FogStays = 150;
    private int _fogShowing;
    private double _fogClock;
    private double? _fogThinsAt;
    private DispatcherTimer? _fogTimer;
    private const double GirderWidth = 180;
    private const double GirderHeight = 150;
    private const double BarrelSpeed = 60;
    private const double WalkSpeed = 34;
    private const double ClimbSpeed = 20;
    private const double DropTime = 0.3;
    private const double BarrelSize = 1.6;
    private const double JumpmanSize = 1.8;
    private const double ApeSize = 2;
    private bool _hauntedAlive;
    private const int GhostCount = 3;
    private const int HandCount = 3;
    private const int LanternCount = 5;
    private const int FogCount = 5;
    private int _hauntedShowing;
    private const int DiggerCount = 2;
    private const double FigureScale = 2.1;
    private const double DiggerScale = 2.6;
    /// <summary>
    /// Vector path data in WPF's path mini-language, drawn at the origin with the figure's feet at
    /// y 0 and extending upward into negative y.
    /// </summary>
    private const string ManSide = "M-3,0 L-3.5,-15 L3.5,-15 L3,0 Z M-2.6,-18 A2.6,2.6 0 1 1 2.6,-18 A2.6,2.6 0 1 1 -2.6,-18 Z M-5,-20 H5 V-21 H-5 Z M-2.5,-21 H2.5 V-25 H-2.5 Z";
    private const string HoundSide = "M-8,0 L-7,-6 L5,-6 L8,-10 L12,-8.5 L8,-5 L7,0 L6,0 L5,-4 L-5,-4 L-6,0 Z";
    private const double WolfScale = 2.3;
    private const string WolfRunning = "M-24,-12 C-30,-14 -34,-10 -39,-13 C-35,-17 -28,-18 -22,-17 C-12,-21 4,-21 14,-19 L17,-22 L19,-28 L22,-21 L24,-27 L25,-20 C28,-19 32,-17 37,-16 L37,-14 C32,-12 28,-12 24,-12 C20,-10 18,-8 16,-8 L24,-3 L27,0 L22,0 L12,-6 C6,-8 -4,-8 -10,-9 L-16,-4 L-27,0 L-29,-2 L-20,-6 L-22,-10 Z";
    private const string WolfHowling = "M-9,0 L-5,-14 L-9,-24 L-6,-34 C-10,-36 -16,-34 -22,-38 L-25,-42 L-20,-40 L-23,-45 L-18,-41 C-14,-42 -10,-42 -6,-43 C-6,-48 -4,-52 0,-54 L-1,-61 L2,-56 L6,-62 L6,-55 C8,-58 10,-62 11,-67 L14,-65 C12,-60 10,-56 8,-52 C10,-48 10,-45 8,-43 C12,-42 16,-42 20,-45 L23,-50 L23,-44 L28,-47 L24,-40 C18,-36 12,-36 8,-34 L10,-24 L6,-14 L10,0 L5,0 L2,-12 L0,-18 L-2,-12 L-4,0 Z";
    private bool _moonAlive;
    private const double CraftShadowOpacity = 0.19;
    private const int GrayCount = 2;
    private const double GrayShown = 0.6;
    private const double GrayHidden = 0.03;
    private const double RoverSize = 1.3;
    private const double RoverSpeed = 12;
    private const double RoverTurnRate = 40;
    private const double TrackLife = 40;
    private bool _owlsOut;
    private int _owlsShowing;
    private DateTime _lastHoot;
    private Canvas? _lastShip;
    private const int BalloonCount = 2;
    private const double BalloonSize = 1.25;
    private const int RainCloudCount = 4;
    private const int WhiteCloudCount = 14;
    private int _skyWind;
    private const double BiplaneSpeed = 230;
    private const double AirlinerSpeed = 70;
    private const double BaronLag = 1.4;
    private const double BiplaneSize = 1.1;
    private const double AirlinerSize = 0.9;
    private const double RocketAcceleration = 0.7;
    private const double StagingAt = 0.72;
    private bool _spaceAlive;
    private const double DiskSize = 240;
    private const double HorizonSize = 44;
    private const double BlackHoleOpacity = 0.3;
    private const double BlackHoleDrift = 9;
    private const int SpeckCount = 4;
    private const int AsteroidCount = 4;
    private GameViewModel _gameVm;
    private Point _centerPoint;
    private Vector _startVector;
    private const int BirdCount = 3;
    private bool _birdsFlying;
    private const int BubbleCount = 12;
    private const int SwampBubbleCount = 9;
    private const int EmberCount = 10;
    private bool _lavaAlive;
    private const double DragonSize = 2.2;
    private const int WhaleCount = 2;
    private const int PodCount = 2;
    private const double WhaleSize = 1.3;
    private const double WhaleRoom = 117.5;
    private bool _whalesSwimming;
    private const int Leaps = 4;
    private const double LeapAhead = 40;
    private const int SatelliteCount = 2;
    private const int BatCount = 3;
    private const int FireflyCount = 12;
    private bool _cachePending;
    private (double, double) _cachedFor;
    private string? _musicPlaying;
    private string? _musicFor;
    private string? _ambienceFor;
    private int _ambienceShowing;
    private CameraMove? _cameraWanted;
    private TimeSpan? _lastFrame;
    private Point? _consoleGrab;
    private bool _consoleDragging;
    private const double ConsoleDragStart = 4;
    private TimeSpan? _wentInAt;
    private bool _closed;
    private int _shotRound;
    private DateTime _fileMenuClosedAt;
    private DispatcherTimer? _barNoteShowing;
    private Point? _cardPressedAt;
    private Point _cardStartedAt;
    private bool _cardDragging;
    private bool _cardDropping;
    private Vector _aimGrab;
    private const double GolferHoldSeconds = 0.6;
    private const double GolferAimStart = 4;
    private DispatcherTimer? _golferHold;
    private Point _golferPressedAt;
    private bool _golferAiming;

    /// <summary>
    /// The airboat: a gray hull with a tank to each side, an engine frame amidships, a red seat
    /// with a box behind it and a fan cage at the stern, over a black shadow. It starts hidden.
    /// </summary>
    private static Canvas MakeAirboat()
    {
        // One scale for both copies keeps the shadow exactly the craft's outline.
        const double scale = AirboatSize;

        // The craft is painted twice with the same shapes: shade maps each colour to plain black
        // for the shadow, or passes it through unchanged for the visible copy.
        void Draw(Canvas canvas, Func<Brush, Brush> shade)
        {
            // A new geometry is parsed on each call, so the shadow and the lit copy never share
            // the outline object.
            Geometry Raft() => Geometry.Parse("M24,0 C24,-6 20,-9 14,-9 L-22,-9 L-22,9 L14,9 C20,9 24,6 24,0 Z");
            // Both tanks sit at x 6.5 and differ only in y, so the two calls below mirror them
            // across the hull's centre line.
            void Tank(double y) => Add(canvas, new EllipseGeometry(new Point(6.5, y), 3.2, 3.2), shade(Solid(216, 192, 128)), shade(Solid(138, 116, 64)), 0.4);

            Add(canvas, Raft(), shade(Solid(184, 188, 192)), shade(Solid(106, 110, 114)), 0.7);
            Add(canvas, Geometry.Parse("M20,0 C20,-4 17,-6.6 13,-6.6 L-20,-6.6 L-20,6.6 L13,6.6 C17,6.6 20,4 20,0 Z"), shade(Solid(140, 144, 148)));
            Add(canvas, new RectangleGeometry(new Rect(3, -6.4, 7, 12.8), 1, 1), shade(Solid(46, 74, 46)));

            Tank(-3.4);
            Tank(3.4);
            // Smaller discs of a lighter tone are laid over the tanks drawn just above, giving
            // each a cap.
            Add(canvas, new EllipseGeometry(new Point(6.5, -3.4), 1.6, 1.6), shade(Solid(192, 164, 96)));
            Add(canvas, new EllipseGeometry(new Point(6.5, 3.4), 1.6, 1.6), shade(Solid(192, 164, 96)));

            // The engine frame amidships.
            Add(canvas, Geometry.Parse("M-9,-5 H-2 V5 H-9 Z M-9,-5 L-11,-7 M-9,5 L-11,7 M-2,-5 L0,-7 M-2,5 L0,7"),
                shade(Solid(80, 84, 88)), shade(Solid(112, 116, 120)), 0.8);
            // A null fill with a stroke draws these lines only, with no filled area.
            Add(canvas, Geometry.Parse("M-2,-3.4 L3,-4.6 M-2,3.4 L3,4.6"), null, shade(Solid(58, 80, 112)), 1.6);

            // The red seat, its back, and a box behind it.
            Add(canvas, new EllipseGeometry(new Point(-5, 0), 3.1, 3), shade(Solid(176, 32, 32)), shade(Solid(96, 16, 16)), 0.4);
            Add(canvas, Geometry.Parse("M-2.2,-2 C-.8,-1 -.8,1 -2.2,2 Z"), shade(Solid(128, 20, 20)));
            Add(canvas, new RectangleGeometry(new Rect(-16, -4.5, 6, 9), 1, 1), shade(Solid(58, 58, 62)), shade(Solid(32, 32, 34)), 0.5);

            // The rudders and the fan cage at the stern.
            Add(canvas, Geometry.Parse("M-13,-4.5 L-14,-7.5 M-13,4.5 L-14,7.5"), null, shade(Solid(154, 154, 150)), 1.2);
            Add(canvas, Geometry.Parse("M-22,-6 H-26 M-22,0 H-26 M-22,6 H-26"), null, shade(Solid(122, 126, 130)), 1.2);
            Add(canvas, new RectangleGeometry(new Rect(-20.2, -12, 3, 24), 0.8, 0.8), null, shade(Solid(90, 94, 98)), 0.8);
            Add(canvas, Geometry.Parse("M-20.2,-8 H-17.2 M-20.2,-4 H-17.2 M-20.2,0 H-17.2 M-20.2,4 H-17.2 M-20.2,8 H-17.2"),
                null, shade(Solid(90, 94, 98)), 0.4);
            Add(canvas, new RectangleGeometry(new Rect(-19.4, -11.4, 1.4, 22.8), 0.7, 0.7),
                shade(new SolidColorBrush(Color.FromArgb(144, 200, 204, 208))));
        }

        // The outer canvas starts fully transparent and carries the Tag "Airboat"; it holds the
        // shadow and the lit copy.
        Canvas craft = new() { Opacity = 0, Tag = "Airboat" };
        // In a TransformGroup the children apply in order, scale, rotate, then translate, so the
        // shadow's offset of 1.5 times BikeShadow stays in a fixed screen direction however the
        // craft is turned.
        Canvas under = new()
        {
            Opacity = 0.25,
            RenderTransform = new TransformGroup { Children = { new ScaleTransform(scale, scale), new RotateTransform(), new TranslateTransform(BikeShadow.X * 1.5, BikeShadow.Y * 1.5) } }
        };
        // The lit copy has no translate, so it sits on the craft's own origin with the shadow
        // offset beside it.
        Canvas glow = new() { RenderTransform = new TransformGroup { Children = { new ScaleTransform(scale, scale), new RotateTransform() } } };
        Draw(under, _ => Brushes.Black);
        Draw(glow, lit => lit);

        // The blur of the spinning fan flickers, the only motion in the craft.
        DoubleAnimation pulse = new(1, 0.35, TimeSpan.FromSeconds(0.05)) { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever };
        // Capping the frame rate at 30 keeps this endless flicker from driving the full render
        // rate.
        Timeline.SetDesiredFrameRate(pulse, 30);
        glow.Children[^1].BeginAnimation(UIElement.OpacityProperty, pulse);

        craft.Children.Add(under);
        craft.Children.Add(glow);
        return craft;
    }

    /// <summary>A brush frozen so every craft's copies share it.</summary>
    private static SolidColorBrush Frozen(Color color)
    {
        // Freezing makes the brush unmodifiable, so one instance can be handed to many shapes.
        SolidColorBrush brush = new(color);
        brush.Freeze();
        return brush;
    }

    private void UpdateArcade()
    {
        // The arcade exists only for the "Retro" background; any other value tears it down.
        bool onArcade = _gameVm.Settings.Background == "Retro";
        // Returns early when nothing has changed, so repeated calls never restart or duplicate the
        // holders.
        if (onArcade == _arcadeAlive)
        {
            return;
        }

        _arcadeAlive = onArcade;
        // Clearing drops the previous holders; their pending After steps then find a different
        // parent or a false flag and stop.
        ArcadeLayer.Children.Clear();
        if (!onArcade)
        {
            return;
        }

        Canvas machine = new();
        ArcadeLayer.Children.Add(machine);
        // Each holder gets its own randomized first delay: here 3 to 7 s, then a fixed 1 s, 20 to
        // 40 s, 12 to 27 s and 6 to 16 s below, so the routines don't all start together.
        Chase(machine, TimeSpan.FromSeconds(3 + _birdRandom.NextDouble() * 4));

        Canvas worm = new();
        ArcadeLayer.Children.Add(worm);
        Slink(worm, null, TimeSpan.FromSeconds(1));

        Canvas rover = new();
        ArcadeLayer.Children.Add(rover);
        ShootRock(rover, TimeSpan.FromSeconds(20 + _birdRandom.NextDouble() * 20));

        Canvas bandits = new();
        // This holder goes on BirdLayer rather than ArcadeLayer, which is why After accepts either
        // parent.
        BirdLayer.Children.Add(bandits);
        Invade(bandits, TimeSpan.FromSeconds(12 + _birdRandom.NextDouble() * 15));

        Canvas crawler = new();
        ArcadeLayer.Children.Add(crawler);
        After(crawler, TimeSpan.FromSeconds(6 + _birdRandom.NextDouble() * 10), () => PlayGirders(crawler));
    }

    /// <summary>
    /// Runs <paramref name="then"/> after a pause, as long as the arcade is still up and the
    /// holder still on its layer. The holder's opacity is animated from and to the same value,
    /// so it can ride a timer without changing how it looks.
    /// </summary>
    private void After(Canvas host, TimeSpan delay, Action then, bool shown = false)
    {
        // From and To are equal, at 1 when shown and 0 otherwise, so the animation only marks time
        // for delay and the holder keeps that opacity.
        DoubleAnimation sleep = new(shown ? 1 : 0, shown ? 1 : 0, delay);
        sleep.Completed += delegate
        {
            // The check runs when the timer completes, not when it is set, so a backdrop switched
            // off during the wait, or a holder taken off both layers, never acts.
            if (_arcadeAlive && (ReferenceEquals(host.Parent, ArcadeLayer) || ReferenceEquals(host.Parent, BirdLayer)))
            {
                then();
            }
        };
        host.BeginAnimation(OpacityProperty, sleep);
    }

    /// <summary>One value held for its share of the time, then the next: how the sprites tick.</summary>
    private static DoubleAnimationUsingKeyFrames Steps(IEnumerable<double> values, TimeSpan step, TimeSpan start)
    {
        DoubleAnimationUsingKeyFrames steps = new() { BeginTime = start };
        int n = 0;
        foreach (double value in values)
        {
            // Key n falls at step times n, and discrete frames jump with no blending. With values
            // [1, 0, 1] and a 0.2 s step, the keys land at 0, 0.2 and 0.4 s.
            steps.KeyFrames.Add(new DiscreteDoubleKeyFrame(value, KeyTime.FromTimeSpan(step * n++)));
        }

        return steps;
    }

    /// <summary>A sprite as a geometry: each symbol one pixel square, centered.</summary>
    private static Geometry Pixels(double size, params string[] rows)
    {
        GeometryGroup group = new();
        // The left and top offsets centre the sprite on the origin using its widest row and row
        // count. With size 2 and the rows "#.#" and "###", left is -3 and top is -2.
        double left = -rows.Max(r => r.Length) * size / 2;
        double top = -rows.Length * size / 2;
        for (int row = 0; row < rows.Length; row++)
        {
            for (int column = 0; column < rows[row].Length; column++)
            {
                // Only '#' produces a square; every other symbol leaves a gap.
                if (rows[row][column] == '#')
                {
                    group.Children.Add(new RectangleGeometry(new Rect(
                        left + column * size, top + row * size, size + 0.15, size + 0.15)));
                }
            }
        }

        group.Freeze();
        return group;
    }

    /// <summary>
    /// A run through the maze: from open ground it turns only at right angles, never doubling
    /// back, each leg a multiple of 16 long and clear of the course. Up to six starts are tried;
    /// null when none gives at least two legs.
    /// </summary>
    private List<Point>? MazeRun(double room, int legs, double shortest, double longest)
    {
        // Picks a value uniformly from low up to high.
        double Between(double low, double high) => low + _birdRandom.NextDouble() * (high - low);
        for (int attempt = 0; attempt < 6; attempt++)
        {
            // Asks OpenGround for a start with twice the clearance; when it finds none, the
            // attempt is skipped.
            if (OpenGround(room * 2) is not { } open)
            {
                continue;
            }

            List<Point> run = [open];
            Vector way = new(0, 0);
            for (int leg = 0; leg < legs; leg++)
            {
                // On the first leg all four directions qualify. After that the dot product with
                // the last heading is 0 for a perpendicular direction and ±1 for straight on or
                // back, so the 0.5 cut keeps only the two right-angle turns. The list is then
                // shuffled.
                List<Vector> turns = new List<Vector> { new(1, 0), new(-1, 0), new(0, 1), new(0, -1) }
                    .Where(to => way.Length == 0 || Math.Abs(to * way) < 0.5)
                    .OrderBy(_ => _birdRandom.Next())
                    .ToList();
                bool turned = false;
                foreach (Vector to in turns)
                {
                    // Each candidate direction draws its own length, snapped to the nearest
                    // multiple of 16. A draw of 70 gives 70/16 = 4.375, which rounds to 4, so the
                    // leg is 64.
                    double length = Math.Round(Between(shortest, longest) / 16) * 16;
                    Point next = run[^1] + to * length;
                    if (_gameVm.IsClearWay(run[^1], next, room))
                    {
                        run.Add(next);
                        way = to;
                        turned = true;
                        break;
                    }
                }

                // When every allowed direction is blocked, the run stops short with the legs it
                // already has.
                if (!turned)
                {
                    break;
                }
            }

            // Three points means at least two legs; shorter runs are thrown away and the next
            // attempt begins.
            if (run.Count >= 3)
            {
                return run;
            }
        }

        return null;
    }

    /// <summary>The pen's spot and heading a distance along its run.</summary>
    private static (Point Spot, Vector Heading) Along(List<Point> run, double s)
    {
        // Subtracts each leg's length from s until the remaining distance falls inside a leg. For
        // the run (0,0), (32,0), (32,48) with s of 40, the first leg uses 32, leaving 8 along a
        // downward heading, which gives (32,8).
        for (int i = 1; i < run.Count; i++)
        {
            Vector leg = run[i] - run[i - 1];
            // The last leg takes whatever distance remains, and the clamp pins any s beyond the
            // run's total to the end point and any negative s to the start.
            if (s <= leg.Length || i == run.Count - 1)
            {
                Vector heading = leg / leg.Length;
                return (run[i - 1] + heading * Math.Clamp(s, 0, leg.Length), heading);
            }

            s -= leg.Length;
        }

        // Reached only when the run has fewer than two points: the first point, facing right.
        return (run[0], new Vector(1, 0));
    }

    /// <summary>
    /// Walks a sprite along a run: its position and, when a turn is given, the way it faces are
    /// keyed ten times a second; going backwards along the run turns it around.
    /// </summary>
    private static void Follow(UIElement sprite, List<Point> run, Func<double, double> distance, TimeSpan time, TimeSpan start, RotateTransform? turn = null)
    {
        DoubleAnimationUsingKeyFrames left = new() { BeginTime = start };
        DoubleAnimationUsingKeyFrames top = new() { BeginTime = start };
        DoubleAnimationUsingKeyFrames heading = new() { BeginTime = start };
        double was = distance(0);
        // Samples every 0.1 s. The extra 0.05 keeps the sample at exactly time from being lost to
        // floating-point drift in the running sum.
        for (double t = 0; t <= time.TotalSeconds + 0.05; t += 0.1)
        {
            double s = distance(t);
            (Point spot, Vector facing) = Along(run, s);
            // A distance that shrank since the last sample means the sprite is moving back along
            // the run, so its facing is reversed.
            if (s < was)
            {
                facing = -facing;
            }

            was = s;
            KeyTime key = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(t));
            // Position keys interpolate linearly between samples, while the heading keys below are
            // discrete, so the sprite glides along each leg but snaps round at corners.
            left.KeyFrames.Add(new LinearDoubleKeyFrame(spot.X, key));
            top.KeyFrames.Add(new LinearDoubleKeyFrame(spot.Y, key));
            // Atan2 gives radians, which are converted to degrees for RotateTransform; a facing of
            // (0,1) gives 90.
            heading.KeyFrames.Add(new DiscreteDoubleKeyFrame(Math.Atan2(facing.Y, facing.X) * 180 / Math.PI, key));
        }

        // Only the two position timelines get the 30 fps cap; the heading changes only at its
        // discrete keys.
        foreach (Timeline lane in (Timeline[])[left, top])
        {
            Timeline.SetDesiredFrameRate(lane, 30);
        }

        sprite.BeginAnimation(Canvas.LeftProperty, left);
        sprite.BeginAnimation(Canvas.TopProperty, top);
        // Without a turn transform the sprite moves but never rotates.
        turn?.BeginAnimation(RotateTransform.AngleProperty, heading);
    }

    private static Canvas MakeChomper()
    {
        // The RotateTransform on the canvas is the kind Follow's turn parameter keys, so the
        // sprite can face its direction of travel.
        Canvas canvas = new() { RenderTransform = new RotateTransform() };
        SolidColorBrush yellow = Frozen(Color.FromRgb(255, 230, 26));
        canvas.Children.Add(new Path
        {
            Data = Geometry.Parse("M0,0 L8.2,-5.7 A10,10 0 1 0 8.2,5.7 Z"),
            Fill = yellow
        });
        // A full circle of the same radius and brush, shifted by -10 on each axis so it is centred
        // on the origin like the wedge, is drawn over it.
        canvas.Children.Add(new Ellipse
        {
            Width = 20,
            Height = 20,
            Fill = yellow,
            RenderTransform = new TranslateTransform(-10, -10)
        });
        return canvas;
    }
}

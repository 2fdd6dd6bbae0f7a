/*
 * Plays out a ball falling into a hazard on a Storyboard the caller supplies. It schedules the
 * hazard's sound cue, fades the ball and its shadow, and throws splash shapes from the hazard
 * point. AddHazardEffect works out the moment the ball goes in and picks the colours and pieces
 * for each hazard. Each piece goes through AddSplashRing, which places a shape on SplashLayer and
 * adds its keyframed position, size and opacity to the same storyboard. Scatter, Contrast and
 * DesktopColorAt supply offsets and colours. Every piece depends on _gameVm.HazardPoint being set
 * when these methods run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Color = System.Windows.Media.Color;
using Brush = System.Windows.Media.Brush;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Path = System.Windows.Shapes.Path;
using System.Windows.Shapes;

namespace IslandGolf;

public partial class GameWindow
{
    /// <summary>
    /// Adds what shows a ball going into a hazard: a cue for the hazard's sound
    /// at the moment the ball goes in, the ball fading from sight, and a splash
    /// in the colours of what it hit.
    /// </summary>
    private void AddHazardEffect(Storyboard storyboard, IReadOnlyList<Point> path,
        TimeSpan? puttTime)
    {
        // Cleared first so that each early return below leaves no stale entry time from an earlier
        // shot; it is set again only once a sound kind has been found.
        _wentInAt = null;
        // With no hazard point there is nothing to show: no cue, no fade and no splash.
        if (_gameVm.HazardPoint is not { } at) return;

        // Read once and used by every switch below. The sound switch and the colour switch must
        // cover the same hazards, or a hazard gets a sound but a mismatched splash.
        var hazard = _gameVm.Hazard;
        var sound = hazard switch
        {
            ViewModels.LandedOn.Water => Services.SoundEffects.Kind.Splash,
            ViewModels.LandedOn.Lava => Services.SoundEffects.Kind.Sizzle,
            ViewModels.LandedOn.Dust => Services.SoundEffects.Kind.Thud,
            ViewModels.LandedOn.MoonDust => Services.SoundEffects.Kind.MoonThump,
            ViewModels.LandedOn.Void => Services.SoundEffects.Kind.Warp,
            ViewModels.LandedOn.Swamp => Services.SoundEffects.Kind.Swamp,
            ViewModels.LandedOn.Ice => Services.SoundEffects.Kind.Ice,
            ViewModels.LandedOn.Garden => Services.SoundEffects.Kind.Harp,
            ViewModels.LandedOn.Clouds => Services.SoundEffects.Kind.Whistle,
            ViewModels.LandedOn.Pixels => Services.SoundEffects.Kind.Arcade,
            ViewModels.LandedOn.Mist => Services.SoundEffects.Kind.Ghost,
            ViewModels.LandedOn.Desktop => Services.SoundEffects.Kind.Bleep,
            _ => (Services.SoundEffects.Kind?)null,
        };
        // Any hazard without a sound kind returns here, so it gets no fade and no splash. Only the
        // twelve listed kinds go on, and of these Desktop is the only one missing from the colour
        // switch below, so it alone reaches that switch's default arm.
        if (sound is not { } kind) return;

        // depth is taken as the share of the path behind the point where the ball went in. For a
        // putt of 2 s with depth 0.75, sqrt(1 - 0.75) = 0.5, so the ball goes in after 2 × 0.5 = 1
        // s. Depth 0 gives 0 and depth 1 gives the whole putt time. Math.Max keeps a depth above 1
        // from taking the square root of a negative number.
        var depth = ShareAlong(path, at);

        // A putted ball slows as it rolls, so the share of the path behind it
        // grows ever more slowly; otherwise it rolls on after its flight at an
        // even pace.
        TimeSpan wentInAt = puttTime is { } begin
            ? begin * (1.0 - Math.Sqrt(Math.Max(0.0, 1.0 - depth)))
            : Rise + Fall + RollTime * depth;
        // Stored on the window so that other code in this class can read when the ball went in. It
        // stays null whenever the method returned early.
        _wentInAt = wentInAt;
        // The cue fires at the entry moment inside the storyboard's timeline, so pausing or
        // stopping the storyboard also holds back the sound. The handler is read when the cue
        // fires, and a null handler is skipped.
        AddCue(storyboard, wentInAt, () => ViewModels.GameViewModel.OnSound?.Invoke(kind));

        // The screen is sampled only for Desktop, the one hazard whose splash takes the colour
        // beneath it. All other hazards carry Transparent here, and their fixed colours below
        // ignore it.
        var splashColor = hazard == ViewModels.LandedOn.Desktop
            ? DesktopColorAt(at)
            : Colors.Transparent;

        // The ball fades out as it goes in; into the clouds it takes longer,
        // shrinking away as it goes.
        TimeSpan outOfSight = TimeSpan.FromSeconds(hazard == ViewModels.LandedOn.Clouds ? 1
            : hazard == ViewModels.LandedOn.Void ? RocketAcceleration
            : 0.12);
        // The ball and its shadow fade together over outOfSight: 1 s into clouds,
        // RocketAcceleration seconds into the void, and 0.12 s otherwise. The fade waits for
        // wentInAt before it starts.
        foreach (var ballMark in new UIElement[] { BallEllipse, BallShadow })
            Animate(storyboard, ballMark, UIElement.OpacityProperty,
                new DoubleAnimation(0, outOfSight) { BeginTime = wentInAt });

        // Only clouds also shrink the ball, to 0.15 of its size, over the same span as the fade.
        if (hazard == ViewModels.LandedOn.Clouds)
        {
            // EaseIn starts the shrink slowly and speeds it up toward the end of the fade.
            var shrink = new QuadraticEase { EasingMode = EasingMode.EaseIn };
            // The property path reaches the first child of the ball's RenderTransform. BallEllipse
            // must therefore carry a TransformGroup whose child at index 0 is a ScaleTransform, or
            // the storyboard cannot resolve the target.
            foreach (var axis in new[] { "ScaleX", "ScaleY" })
                Animate(storyboard, BallEllipse,
                    $"(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.{axis})",
                    new DoubleAnimation(0.15, outOfSight) { BeginTime = wentInAt,
                        EasingFunction = shrink });
        }

        // The spray where the ball went under, in the colour of what it hit:
        // a filled ring and a thin rim around it.
        var (hit, ring, waveScale) = hazard switch
        {
            ViewModels.LandedOn.Water =>
                (Colors.White, Color.FromArgb(0x90, 0x7F, 0xD8, 0xF0), DiggerScale),
            ViewModels.LandedOn.Lava =>
                (Color.FromRgb(0xFF, 0xC2, 0x4A), Color.FromArgb(0xB0, 0xFF, 0x5A, 0), 1.5),
            ViewModels.LandedOn.Dust =>
                (Color.FromRgb(0xC9, 0xA0, 0x6A), Color.FromArgb(0x90, 0xE8, 0xC8, 0x8A), DragonSize),
            ViewModels.LandedOn.MoonDust =>
                (Color.FromRgb(0xC8, 0xC8, 0xD0), Color.FromArgb(0x80, 0xD8, 0xD8, 0xE0), 2.4),
            ViewModels.LandedOn.Void =>
                (Color.FromRgb(0xB8, 0x94, 0xFF), Color.FromArgb(0x50, 0x5F, 0xE8, 0xFF), 2.0),
            ViewModels.LandedOn.Swamp =>
                (Color.FromRgb(0x8A, 0x9A, 0x5A), Color.FromArgb(0x70, 0x4A, 0x50, 0x28), DragonSize),
            ViewModels.LandedOn.Ice =>
                (Colors.White, Color.FromArgb(0x90, 0xD8, 0xF2, 0xFF), 2.4),
            ViewModels.LandedOn.Garden =>
                (Color.FromArgb(0xA0, 0xFF, 0xF4, 0xB0), Color.FromArgb(0x50, 0xFF, 0xE8, 0x8A), 2.4),
            ViewModels.LandedOn.Clouds =>
                (Color.FromArgb(0xC0, 0xFF, 0xFF, 0xFF), Color.FromArgb(0x60, 0xFF, 0xFF, 0xFF), 2.4),
            ViewModels.LandedOn.Pixels =>
                (Color.FromRgb(0xFF, 0xE6, 0x1A), Color.FromArgb(0x50, 0x2B, 0x3B, 0xF0), 2.4),
            ViewModels.LandedOn.Mist =>
                (Color.FromArgb(0x90, 0xD8, 0xF0, 0xE4), Color.FromArgb(0x50, 0xB8, 0xD8, 0xCC), DiggerScale),
            _ =>
                (Contrast(splashColor), Color.FromArgb(0xC0, splashColor.R, splashColor.G, splashColor.B), 2.4),
        };
        // A new brush is made for each call, so no two pieces share one.
        Brush Solid(Color color) => new SolidColorBrush(color);
        // The filled ring starts 8 across and grows by waveScale / 0.2. With waveScale 2.4 that is
        // a factor of 12, ending 96 across over RocketAcceleration seconds. A fadeFrom of 0 makes
        // it fade for its whole life.
        AddSplashRing(storyboard, wentInAt, new Ellipse { Fill = Solid(ring) }, 8,
            default, 0, 0, RocketAcceleration, waveScale / 0.2, 1.0, 0);
        // The rim has the same size, timing and growth as the ring above, so it stays exactly on
        // the ring's edge.
        AddSplashRing(storyboard, wentInAt, new Ellipse { Stroke = Solid(hit), StrokeThickness = 0.6 }, 8,
            default, 0, 0, RocketAcceleration, waveScale / 0.2, 1.0, 0);

        // Each hazard adds its own pieces on top of the shared ring and rim. A hazard with no case
        // here gets only those two.
        switch (hazard)
        {
            // Every piece below is timed from wentInAt, so the spray starts the moment the ball
            // goes under.
            case ViewModels.LandedOn.Water:
            {
                // Flecks of spray scattered out around the spot -- in the night
                // pool they are the plankton's own glowing colours.
                bool night = _gameVm.Settings.Background == "Night";
                // One fleck per pass, SnakeLongest in all. Every third fleck (i % 3 == 0) takes
                // the paler of the two colours.
                for (int i = 0; i < SnakeLongest; i++)
                {
                    // The size across, drawn from BirdBetween(2.5, 5.5) and handed to
                    // AddSplashRing below.
                    double left = BirdBetween(2.5, 5.5);
                    // The night choice depends on the exact string "Night" in the background
                    // setting. Any other value, including one spelled differently, gives the
                    // daytime flecks.
                    Shape fleck = night
                        ? new Ellipse { Fill = Solid(i % 3 == 0
                            ? Color.FromRgb(0xE8, 0xFF, 0xFC)
                            : Color.FromRgb(0x8F, 0xF5, 0xFF)), Effect = PlanktonGlow }
                        : new Ellipse { Fill = Solid(i % 3 == 0 ? Colors.White : Color.FromRgb(0xCF, 0xEF, 0xFF)) };
                    // Each fleck travels along a Scatter offset and arcs up by its lift. With a
                    // drop of 0 it ends level with where it started, and it fades out over the
                    // last fifth of its time.
                    AddSplashRing(storyboard, wentInAt, fleck, left,
                        Scatter(PeacockSpeed, 40), BirdBetween(PeacockSpeed, 36), 0,
                        BirdBetween(0.65, 0.95), 1.0, 1.0, 0.8);
                }
                // The plume of water thrown up where it went under.
                AddSplashRing(storyboard, wentInAt,
                    new Ellipse { Fill = Solid(Color.FromArgb(0xD0, 0xFF, 0xFF, 0xFF)) }, 12,
                    default, SnakeCell, 0, 0.45, JumpmanSize, 1.0, RocketAcceleration);
                // A ring of foam as the surface closes over it.
                AddSplashRing(storyboard, wentInAt + TimeSpan.FromSeconds(0.3),
                    new Ellipse { Stroke = Solid(Color.FromArgb(0xB0, 0xFF, 0xFF, 0xFF)), StrokeThickness = 1.5 }, PeacockSpeed,
                    default, 0, 0, 1.3, 5, 0.8, 0);
                // The foam ring starts 0.3 s after entry and grows five times over 1.3 s. It
                // starts fading at once, from 0.8 opacity.
                break;
            }
            // The droplets rise and end higher than they started, because their drop is negative.
            case ViewModels.LandedOn.Lava:
            {
                // Molten droplets leaping out around the ball.
                for (int i = 0; i < 11; i++)
                {
                    // i % 3 picks one of three colourings, so the 11 drops repeat the sequence of
                    // three. The zero-depth shadow adds a glow around each drop rather than an
                    // offset shadow.
                    var drop = new Ellipse
                    {
                        Fill = Solid(Color.FromRgb(0xFF, (byte)(i % 3 == 0 ? 0xE0 : i % 3 == 1 ? 0xB3 : 0x6F), i % 3 == 0 ? (byte)0x82 : (byte)0)),
                        Effect = new DropShadowEffect
                        {
                            Color = Color.FromRgb(0xFF, 0x50, 0x00),
                            ShadowDepth = 0, BlurRadius = 6, Opacity = 1,
                        },
                    };
                    // One value serves as both the arc's lift and, scaled by -BarrelSize, the
                    // drop. Drops thrown higher therefore also come to rest higher.
                    double angle = BirdBetween(22, 50);
                    // The drop's size, offset, lift, drop, duration, opacity and fade point, in
                    // the order AddSplashRing takes them. The fade starts at 0.6 of the duration.
                    AddSplashRing(storyboard, wentInAt, drop, BirdBetween(2.5, 4.5),
                        Scatter(6, 20), angle, -angle * BarrelSize,
                        BirdBetween(1, BarrelSize), 0.5, 1.0, 0.6);
                }
                // A glowing plume under the ball.
                AddSplashRing(storyboard, wentInAt,
                    new Ellipse { Fill = Solid(Color.FromRgb(0xFF, 0x8F, 0x00)) }, SnakeCell,
                    default, 6, 0, 0.35, BarrelSize, 1.0, 0.6);
                // Three rings of rock sinking away after it.
                for (int i = 0; i < 3; i++)
                    AddSplashRing(storyboard, wentInAt + TimeSpan.FromSeconds(0.15 * i),
                        new Ellipse { Fill = Solid(Color.FromArgb(0x70, 0x40, 0x3A, 0x38)) },
                        12, Scatter(2, 8), GhostGap, -60,
                        BarrelSize, DiggerScale, 0.8, 0.4);
                // The rock rings start at 0, 0.15 and 0.3 s after entry. Each is pulled 60 upward
                // while growing DiggerScale times.
                break;
            }
            // Each mote gets its own start delay of up to 0.12 s, so the cloud builds up instead
            // of appearing all at once.
            case ViewModels.LandedOn.Dust:
            {
                // Motes of dust drifting up and out behind the ball.
                for (int i = 0; i < EmberCount; i++)
                {
                    // The gradient runs from a semi-opaque centre to a fully transparent edge of
                    // the same colour, so each mote has a soft rim.
                    var mote = new Ellipse
                    {
                        Fill = new RadialGradientBrush(
                            Color.FromArgb(0xC0, 0xE0, 0xC0, 0x86),
                            Color.FromArgb(0x00, 0xE0, 0xC0, 0x86)),
                    };
                    // The lift of the mote's arc, between 4 and SnakeCell.
                    double spread = BirdBetween(4, SnakeCell);
                    // The negative drop leaves each mote above where it started. Its fade starts
                    // at 0.2 of its time, so it thins out almost from the start.
                    AddSplashRing(storyboard, wentInAt + TimeSpan.FromSeconds(BirdBetween(0, 0.12)), mote,
                        BirdBetween(16, 26), Scatter(SnakeCell, InvaderGap), spread, -BirdBetween(6, 16),
                        BirdBetween(BarrelSize, WolfScale), BirdBetween(DragonSize, 3), AirlinerSize, 0.2);
                }
                // Clods of earth thrown out around the spot.
                for (int i = 0; i < 8; i++)
                    AddSplashRing(storyboard, wentInAt,
                        new Ellipse { Fill = Solid(Color.FromRgb(0x9C, 0x74, 0x48)) },
                        BirdBetween(2, 3.5), Scatter(16, WalkSpeed),
                        BirdBetween(8, AuroraGathers), 0, BirdBetween(0.4, 0.6), 1.0, 1.0, 0.8);
                // The clods fly out with a level drop of 0 and fade over their last fifth.
                break;
            }
            // Delays of up to 0.2 s, against 0.12 s for dust, let the moon spray hang longer.
            case ViewModels.LandedOn.MoonDust:
            {
                // The regolith is finer than desert sand, so the spray hangs a
                // beat longer and the clods fly a little wider.
                for (int i = 0; i < 11; i++)
                {
                    // The same soft-edged gradient as the dust motes, in greyer tones.
                    var mote = new Ellipse
                    {
                        Fill = new RadialGradientBrush(
                            Color.FromArgb(0xB0, 0xD4, 0xD4, 0xDC),
                            Color.FromArgb(0x00, 0xD4, 0xD4, 0xDC)),
                    };
                    // The lift of the mote's arc, drawn between 8 and AuroraGathers.
                    double spread = BirdBetween(8, AuroraGathers);
                    // The negative drop leaves each mote above where it started. Its fade starts
                    // at a quarter of its time.
                    AddSplashRing(storyboard, wentInAt + TimeSpan.FromSeconds(BirdBetween(0, 0.2)), mote,
                        BirdBetween(16, 26), Scatter(12, 38), spread, -BirdBetween(4, SnakeCell),
                        BirdBetween(2.4, 3.2), BirdBetween(DiggerScale, 3.4), AirlinerSize, 0.25);
                }
                // Nine grey clods fly out along Scatter(20, 46), with a drop of 0 so each ends
                // level with where it started.
                for (int i = 0; i < 9; i++)
                    AddSplashRing(storyboard, wentInAt,
                        new Ellipse { Fill = Solid(Color.FromRgb(0x8A, 0x8A, 0x92)) },
                        BirdBetween(2, 3.5), Scatter(20, 46),
                        BirdBetween(22, 42), 0, BirdBetween(1.3, JumpmanSize), 1.0, 1.0, 0.85);
                // The clods fade over the last 15% of their time.
                break;
            }
            // Pixels and square rings use Rectangle, so the Pixels splash is square where the
            // others are round.
            case ViewModels.LandedOn.Pixels:
            {
                // A burst of glowing pixels in a ring, every other one a beat
                // later and a little further out, and a square ring after them.
                var palette = new[]
                {
                    Color.FromRgb(0xFF, 0xE6, 0x1A),
                    Color.FromRgb(0x4A, 0x5A, 0xFF),
                    Color.FromRgb(0xFF, 0xB8, 0xDE),
                };
                // The 20 pixels are spaced 18° apart. Even ones go 40 out, are 4 across and start
                // at entry. Odd ones go MarchSteps out, are 3 across and start 0.08 s later.
                for (int i = 0; i < 20; i++)
                {
                    // For example, i = 5 gives 2π·5/20 = π/2, so that pixel goes straight down the
                    // screen, since canvas Y grows downward.
                    double angle = 2 * Math.PI * i / 20;
                    // The distance from the hazard point, 40 for even pixels and MarchSteps for
                    // odd ones.
                    double reach = i % 2 == 0 ? 40 : MarchSteps;
                    // palette[i % 3] cycles through the three colours, and PlanktonGlow is the
                    // same effect the night-time water flecks use.
                    var pixel = new Rectangle { Fill = Solid(palette[i % 3]), Effect = PlanktonGlow };
                    // With scale 1.0 the pixels keep their size, and with lift 0 they travel in
                    // straight lines.
                    AddSplashRing(storyboard, wentInAt + TimeSpan.FromSeconds(i % 2 == 0 ? 0 : 0.08), pixel,
                        i % 2 == 0 ? 4 : 3, new Vector(Math.Cos(angle), Math.Sin(angle)) * reach,
                        0, 0, RocketAcceleration, 1.0, 1.0, 0.5);
                }
                // The square ring starts SnakeCell across and grows five times in 0.6 s, starting
                // to fade at 0.2 of that.
                AddSplashRing(storyboard, wentInAt,
                    new Rectangle { Stroke = Solid(Color.FromRgb(0x4A, 0x5A, 0xFF)), StrokeThickness = 1.5 },
                    SnakeCell, default, 0, 0, 0.6, 5, 1.0, 0.2);
                // Ends the Pixels case, which adds its pixels and its square ring and nothing
                // else.
                break;
            }
            // Each wisp and speck has its own delay, up to 0.4 s for wisps and 0.1–0.5 s for
            // specks, so the mist keeps rising for a while after entry.
            case ViewModels.LandedOn.Mist:
            {
                // Wisps of mist rising from the spot, and glowing specks after them.
                for (int i = 0; i < 8; i++)
                {
                    // A soft-edged puff whose centre and edge have slightly different tints.
                    var wisp = new Ellipse
                    {
                        Fill = new RadialGradientBrush(
                            Color.FromArgb(0xB0, 0xD8, 0xF0, 0xE4),
                            Color.FromArgb(0x00, 0xC8, 0xE8, 0xDC)),
                    };
                    // The negative drop lifts each wisp. Its opacity comes from AirlinerSize, and
                    // it fades from 0.3 of its time.
                    AddSplashRing(storyboard, wentInAt + TimeSpan.FromSeconds(BirdBetween(0, 0.4)), wisp,
                        BirdBetween(SnakeCell, AuroraGathers), Scatter(4, AuroraGathers),
                        BirdBetween(PeacockSpeed, GhostGap), -BirdBetween(4, SnakeCell),
                        BirdBetween(BaronLag, DragonSize), BirdBetween(JumpmanSize, DiggerScale), AirlinerSize, 0.3);
                }
                // EmberCount glowing specks, alternating between two colours by whether i is even.
                for (int i = 0; i < EmberCount; i++)
                    AddSplashRing(storyboard, wentInAt + TimeSpan.FromSeconds(BirdBetween(0.1, 0.5)),
                        new Ellipse
                        {
                            Fill = Solid(i % 2 == 0 ? Color.FromRgb(0xA8, 0xFF, 0xC8) : Color.FromRgb(0xE8, 0xFF, 0xF0)),
                            Effect = PlanktonGlow,
                        }, BirdBetween(2, 3.5), Scatter(8, 26), BirdBetween(20, HorizonSize), 0,
                        BirdBetween(1, BarrelSize), 1.0, 1.0, 0.5);
                // The specks arc up and come back level, fading over the second half of their
                // time.
                break;
            }
            // The puffs billow with small arcs and a slight upward drop. They fade from 0.3 of
            // their time.
            case ViewModels.LandedOn.Clouds:
            {
                // Puffs of cloud billowing out where the ball went through.
                for (int i = 0; i < 9; i++)
                {
                    // The puff fades from a near-opaque centre to a clear edge.
                    var puff = new Ellipse
                    {
                        Fill = new RadialGradientBrush(
                            Color.FromArgb(0xD0, 0xFF, 0xFF, 0xFF),
                            Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF)),
                    };
                    // The puff's delay of up to 0.2 s, its size, offset, lift and negative drop,
                    // in the order AddSplashRing takes them.
                    AddSplashRing(storyboard, wentInAt + TimeSpan.FromSeconds(BirdBetween(0, 0.2)), puff,
                        BirdBetween(PeacockSpeed, DeerSpeed), Scatter(SnakeCell, GhostGap), BirdBetween(2, 6), -BirdBetween(2, 6),
                        BirdBetween(BaronLag, 2), BirdBetween(2, 2.8), AirlinerSize, 0.3);
                }
                // Ends the Clouds case, which adds only its puffs.
                break;
            }
            // Petals and pollen have short delays. The leaves all start at entry.
            case ViewModels.LandedOn.Garden:
            {
                // Petals and leaves tossed up from the bed, and glowing pollen
                // drifting after them.
                for (int i = 0; i < WhiteCloudCount; i++)
                {
                    // i % 4 cycles through four petal colours.
                    var petal = (i % 4) switch
                    {
                        0 => Color.FromRgb(0xFF, 0xB8, 0xD0),
                        1 => Colors.White,
                        2 => Color.FromRgb(0xFF, 0xE0, 0x6A),
                        _ => Color.FromRgb(0xF4, 0x80, 0xA8),
                    };
                    // The LayoutTransform squashes each circle to 0.55 of its height and then
                    // turns it, so each petal is an oval at its own angle. Because it is a
                    // LayoutTransform, the squash is applied inside the Width and Height that
                    // AddSplashRing animates.
                    AddSplashRing(storyboard, wentInAt + TimeSpan.FromSeconds(BirdBetween(0, 0.15)),
                        new Ellipse
                        {
                            Fill = Solid(petal),
                            LayoutTransform = new TransformGroup
                            {
                                Children = { new ScaleTransform(1, 0.55), new RotateTransform(BirdBetween(0, 180)) },
                            },
                        }, BirdBetween(3, 5), Scatter(SnakeCell, WalkSpeed), BirdBetween(PeacockSpeed, GhostGap), -BirdBetween(2, 6),
                        BirdBetween(1, BarrelSize), 1.0, 1.0, 0.6);
                }
                // Five leaves, narrower than the petals at a 0.45 squash, alternate between two
                // greens. They fade from RocketAcceleration of their time.
                for (int i = 0; i < 5; i++)
                    AddSplashRing(storyboard, wentInAt,
                        new Ellipse
                        {
                            Fill = Solid(i % 2 == 0 ? Color.FromRgb(0x4A, 0xA0, 0x38) : Color.FromRgb(0x6C, 0xC0, 0x48)),
                            LayoutTransform = new TransformGroup
                            {
                                Children = { new ScaleTransform(1, 0.45), new RotateTransform(BirdBetween(0, 180)) },
                            },
                        }, BirdBetween(4, 6), Scatter(8, 26), BirdBetween(8, AuroraGathers), 0,
                        BirdBetween(0.8, 1.2), 1.0, 1.0, RocketAcceleration);
                // Eight pollen grains glow with PlanktonGlow and start 0.1–0.5 s after entry.
                for (int i = 0; i < 8; i++)
                    AddSplashRing(storyboard, wentInAt + TimeSpan.FromSeconds(BirdBetween(0.1, 0.5)),
                        new Ellipse { Fill = Solid(Color.FromRgb(0xFF, 0xF4, 0xB8)), Effect = PlanktonGlow },
                        BirdBetween(JumpmanSize, 3), Scatter(6, DeerSpeed), BirdBetween(20, 40), 0,
                        BirdBetween(1, 1.5), 1.0, 1.0, 0.5);
                // Ends the Garden case: petals, leaves and pollen.
                break;
            }
            // Chips, shards and the crack ring; the crack ring uses the same timing as the water's
            // foam ring.
            case ViewModels.LandedOn.Ice:
            {
                // Chips of ice and spinning shards, and a ring where the surface
                // cracks.
                for (int i = 0; i < 12; i++)
                    AddSplashRing(storyboard, wentInAt,
                        new Ellipse { Fill = Solid(i % 2 == 0 ? Colors.White : Color.FromRgb(0xD8, 0xF2, 0xFF)) },
                        BirdBetween(2.5, 4.5), Scatter(12, WalkSpeed), BirdBetween(12, GhostGap), 0,
                        BirdBetween(0.6, 0.85), 1.0, 1.0, 0.8);
                // The kite-shaped outline is parsed once and shared by all nine shards.
                // Stretch.Fill scales it to whatever size AddSplashRing sets.
                var shard = Geometry.Parse("M5,0 L7,4 L5,10 L3,4 Z");
                // Each shard's LayoutTransform turns it to its own angle before it flies out.
                for (int i = 0; i < 9; i++)
                    AddSplashRing(storyboard, wentInAt,
                        new Path
                        {
                            Data = shard,
                            Stretch = Stretch.Fill,
                            Fill = Solid(Color.FromArgb(0xE6, 0xEE, 0xFA, 0xFF)),
                            Stroke = Solid(Color.FromRgb(0x8C, 0xC4, 0xDE)),
                            StrokeThickness = 0.6,
                            LayoutTransform = new RotateTransform(BirdBetween(0, 360)),
                        }, BirdBetween(5, 9), Scatter(16, 40), BirdBetween(SnakeCell, 22), 0,
                        BirdBetween(RocketAcceleration, 1), 1.0, 1.0, 0.75);
                // The crack ring opens 0.3 s after entry.
                AddSplashRing(storyboard, wentInAt + TimeSpan.FromSeconds(0.3),
                    new Ellipse { Stroke = Solid(Color.FromArgb(0xB0, 0xFF, 0xFF, 0xFF)), StrokeThickness = 1.5 },
                    PeacockSpeed, default, 0, 0, 1.3, 5, 0.8, 0);
                // Ends the Ice case: chips, shards and the crack ring.
                break;
            }
            // The mud globs and weed bits start at entry. The dark ring follows 0.25 s later.
            case ViewModels.LandedOn.Swamp:
            {
                // Globs of mud and bits of weed, and a dark ring where the
                // swamp closes over the ball.
                for (int i = 0; i < WhiteCloudCount; i++)
                {
                    // i % 3 cycles through three mud colours.
                    var mud = (i % 3) switch
                    {
                        0 => Color.FromRgb(0x9A, 0x96, 0x5A),
                        1 => Color.FromRgb(0x7A, 0x8A, 0x48),
                        _ => Color.FromRgb(0xB4, 0xAE, 0x72),
                    };
                    // The globs arc and land level with where they started, fading from 0.8 of
                    // their time.
                    AddSplashRing(storyboard, wentInAt, new Ellipse { Fill = Solid(mud) },
                        BirdBetween(2.5, 5), Scatter(12, WalkSpeed), BirdBetween(SnakeCell, 26), 0,
                        BirdBetween(0.6, AirlinerSize), 1.0, 1.0, 0.8);
                }
                // The six weed bits get smaller lifts, between 6 and PeacockSpeed.
                for (int i = 0; i < 6; i++)
                    AddSplashRing(storyboard, wentInAt,
                        new Ellipse { Fill = Solid(Color.FromRgb(0x7F, 0xB0, 0x3A)) },
                        BirdBetween(2, 3), Scatter(8, 26), BirdBetween(6, PeacockSpeed), 0,
                        BirdBetween(RocketAcceleration, 1), 1.0, 1.0, 0.85);
                // The dark ring grows five times over JumpmanSize seconds, starting from 0.8
                // opacity.
                AddSplashRing(storyboard, wentInAt + TimeSpan.FromSeconds(0.25),
                    new Ellipse { Stroke = Solid(Color.FromArgb(0x90, 0x22, 0x28, 0x14)), StrokeThickness = 2 },
                    PeacockSpeed, default, 0, 0, JumpmanSize, 5, 0.8, 0);
                // Ends the Swamp case.
                break;
            }
            // The stars use neither lift nor drop, so they fly in straight lines.
            case ViewModels.LandedOn.Void:
            {
                // Glowing stars flung out from the spot.
                var star = Geometry.Parse("M5,0 L6,4 L10,5 L6,6 L5,10 L4,6 L0,5 L4,4 Z");
                // With a scale of 0.3–0.6 the stars shrink as they fly out, and they fade from 0.4
                // of their time.
                for (int i = 0; i < WhiteCloudCount; i++)
                    AddSplashRing(storyboard, wentInAt + TimeSpan.FromSeconds(BirdBetween(0, 0.25)),
                        new Path
                        {
                            Data = star,
                            Stretch = Stretch.Fill,
                            Fill = Solid(i % 2 == 0 ? Colors.White : Color.FromRgb(0x9F, 0xF0, 0xFF)),
                            Effect = PlanktonGlow,
                        }, BirdBetween(5, SnakeCell), Scatter(SnakeCell, 42), 0, 0,
                        BirdBetween(RocketAcceleration, 1.2), BirdBetween(0.3, 0.6), 1.0, 0.4);
                // One clean ring pinched shut where the entry was.
                AddSplashRing(storyboard, wentInAt,
                    new Ellipse { Stroke = Solid(Color.FromRgb(0xB8, 0x94, 0xFF)), StrokeThickness = 2 },
                    46, default, 0, 0, RocketAcceleration, 0.05, AirlinerSize, 0.3);
                // The ring starts 46 across and shrinks to 0.05 of that, about 2.3, which is the
                // pinch. Its opacity comes from AirlinerSize.
                break;
            }
            // Only Desktop reaches the default arm of the colour switch, so its shared ring and
            // rim also use splashColor and its contrast.
            case ViewModels.LandedOn.Desktop:
            {
                // Squares in the colour of the desktop under the spot, scattered
                // out, and two square rings opening after them.
                var accent = Contrast(splashColor);
                // The one brush is shared by all 18 square outlines and the inner square ring.
                var border = Solid(accent);
                // Eighteen squares fly out in the sampled colour, each with a contrasting border,
                // and fade over their last fifth.
                for (int i = 0; i < 18; i++)
                    AddSplashRing(storyboard, wentInAt,
                        new Rectangle { Fill = Solid(splashColor), Stroke = border, StrokeThickness = 0.8 },
                        BirdBetween(3, 6), Scatter(PeacockSpeed, HorizonSize),
                        BirdBetween(12, WalkSpeed), 0, BirdBetween(0.6, 1), 1.0, 1.0, 0.8);
                // Two square rings open together 0.25 s after entry. This outer one, in the
                // sampled colour, starts PeacockSpeed across; the inner one starts 17 across.
                AddSplashRing(storyboard, wentInAt + TimeSpan.FromSeconds(0.25),
                    new Rectangle { Stroke = Solid(splashColor), StrokeThickness = 2 },
                    PeacockSpeed, default, 0, 0, AirlinerSize, 4.5, AirlinerSize, 0);
                // The inner square ring, drawn with the contrasting border brush.
                AddSplashRing(storyboard, wentInAt + TimeSpan.FromSeconds(0.25),
                    new Rectangle { Stroke = border, StrokeThickness = 0.8 },
                    17, default, 0, 0, AirlinerSize, 4.5, AirlinerSize, 0);
                // Ends the Desktop case and the hazard switch.
                break;
            }
        }
    }

    /// <summary>
    /// One piece of a hazard's splash, on the splash layer at the hazard point: the shape, size
    /// across, is thrown out by offset over an arc lift high and comes down drop lower than it
    /// began, growing to scale times its size over the seconds; it shows at opacity and fades
    /// out from fadeFrom of that time on.
    /// </summary>
    private void AddSplashRing(Storyboard storyboard, TimeSpan at, Shape shape, double size, Vector offset,
        double lift, double drop, double seconds, double scale, double opacity, double fadeFrom)
    {
        // Checked again here because the piece is placed at the hazard point. Without one, the
        // shape is never added to SplashLayer.
        if (_gameVm.HazardPoint is not { } spot) return;
        // Width and Height start at size and are then driven by the keyframes below.
        shape.Width = size;
        shape.Height = size;
        // Starting at 0 keeps the piece invisible until its fade animation begins at `at`. Before
        // an animation's BeginTime, WPF shows the base value.
        shape.Opacity = 0;
        // Splash pieces never catch mouse input over the board.
        shape.IsHitTestVisible = false;
        // The top-left corner is set so that the shape's centre sits on the hazard point.
        System.Windows.Controls.Canvas.SetLeft(shape, spot.X - size / 2);
        System.Windows.Controls.Canvas.SetTop(shape, spot.Y - size / 2);
        // Each call adds one more child to SplashLayer.
        SplashLayer.Children.Add(shape);

        // Out fast and slowing, along the arc, the size growing the same way.
        var time = TimeSpan.FromSeconds(seconds);
        // Eleven keyframes, at shares 0, 0.1 … 1, trace the curve. Linear steps between them
        // approximate the easing.
        var left = new DoubleAnimationUsingKeyFrames { BeginTime = at };
        var top = new DoubleAnimationUsingKeyFrames { BeginTime = at };
        var width = new DoubleAnimationUsingKeyFrames { BeginTime = at };
        for (int step = 0; step <= 10; step++)
        {
            double share = step / 10.0;
            // An ease-out curve: at share 0.5, gone = 1 - 0.25 = 0.75, so three quarters of the
            // travel and growth are done by half time.
            double gone = 1 - (1 - share) * (1 - share);
            // For example, size 8 and scale 12 at share 0.5 give 8 × (1 + 11 × 0.75) = 74 across.
            double across = size * (1 + (scale - 1) * gone);
            var key = KeyTime.FromTimeSpan(time * share);
            // Subtracting half the current width keeps the shape centred on its moving point as it
            // grows.
            left.KeyFrames.Add(new LinearDoubleKeyFrame(spot.X + offset.X * gone - across / 2, key));
            // The lift term 4·share·(1-share) is 0 at both ends and 1 at share 0.5, so the arc
            // peaks there at lift. The drop grows linearly to its full value at the end, so a
            // negative drop leaves the piece higher.
            top.KeyFrames.Add(new LinearDoubleKeyFrame(
                spot.Y + offset.Y * gone - lift * 4 * share * (1 - share) + drop * share - across / 2, key));
            width.KeyFrames.Add(new LinearDoubleKeyFrame(across, key));
        }
        Animate(storyboard, shape, System.Windows.Controls.Canvas.LeftProperty, left);
        Animate(storyboard, shape, System.Windows.Controls.Canvas.TopProperty, top);
        Animate(storyboard, shape, FrameworkElement.WidthProperty, width);
        // Height gets its own copy of the width keyframes, so the two stay equal and circles and
        // squares keep their shape as they grow.
        Animate(storyboard, shape, FrameworkElement.HeightProperty, width.Clone());

        var fade = new DoubleAnimationUsingKeyFrames { BeginTime = at };
        // Jumps straight to opacity the moment the piece starts, then holds it.
        fade.KeyFrames.Add(new DiscreteDoubleKeyFrame(opacity, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        // The hold lasts until fadeFrom of the duration. With fadeFrom 0, this key lands at zero
        // and the fade runs for the whole time.
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(opacity, KeyTime.FromTimeSpan(time * fadeFrom)));
        // For example, 1 s with fadeFrom 0.8 shows the piece fully for 0.8 s, then fades it out
        // over the last 0.2 s.
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(time)));
        Animate(storyboard, shape, UIElement.OpacityProperty, fade);
    }

    /// <summary>A random way out, between nearest and farthest long.</summary>
    private Vector Scatter(double nearest, double farthest)
    {
        // The direction comes from an angle drawn over the full circle, 0 to 2π.
        double angle = BirdBetween(0, 2 * Math.PI);
        // A unit vector times a length between nearest and farthest, so the offset's length never
        // leaves that range.
        return new Vector(Math.Cos(angle), Math.Sin(angle)) * BirdBetween(nearest, farthest);
    }

    /// <summary>Black or white, whichever stands out against the colour.</summary>
    private static Color Contrast(Color color) =>
        color.R * 0.299 + color.G * 0.587 + color.B * 0.114 > 140 ? Colors.Black : Colors.White;

    /// <summary>
    /// The colour of the desktop under a point of the course, seen through the see-through
    /// board: a copy of the screen leaves out layered windows such as the board itself.
    /// </summary>
    private Color DesktopColorAt(Point at)
    {
        // Turns the course point on SplashLayer into screen pixels, taking the window's position
        // and DPI into account.
        Point screen = SplashLayer.PointToScreen(at);
        // A one-pixel bitmap to copy into, disposed at the end of the method.
        using var pixel = new System.Drawing.Bitmap(1, 1);
        using (var copy = System.Drawing.Graphics.FromImage(pixel))
        {
            // The casts cut off the fractional part of the screen position. A single pixel is
            // copied to the bitmap's top-left corner.
            copy.CopyFromScreen((int)screen.X, (int)screen.Y, 0, 0, new System.Drawing.Size(1, 1));
        }
        // The sampled pixel's alpha is dropped, and the colour is returned fully opaque.
        System.Drawing.Color seen = pixel.GetPixel(0, 0);
        return Color.FromRgb(seen.R, seen.G, seen.B);
    }
}

/*
 * Draws the retro and nature backdrops of the game window and drives the computer player's swing.
 * A Pac-Man chase and a Space Invaders wave are each built in a single pass as timed WPF
 * animations; each schedules its own next run once it ends. The night aurora instead keeps mutable
 * state: a generation counter that cancels stale waits, a curtain list, a stopwatch clock and a
 * quarter-second timer that recomputes every curtain's opacity. The computer's turn uses a turn
 * counter to drop stale awaits, then steers the shared swing meter through its phases toward a
 * precomputed target.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using IslandGolf.Models;
using IslandGolf.Services;

namespace IslandGolf;

public partial class GameWindow : Window
{
    /// <summary>
    /// Builds a ghost sprite centred near the origin, 18 wide. The white eyes sit at x = ±3.6 and
    /// each pupil is shifted 1 to the right of its eye's centre. A hidden blue frightened face,
    /// with the same body outline, is added as the last child; the chase looks it up by that
    /// position with Children[^1], so nothing may be added after it.
    /// </summary>
    private static Canvas MakeGhost(Color color)
    {
        var ghost = new Canvas();
        var body = Geometry.Parse("M-9,9 L-9,-1 A9,9 0 0 1 9,-1 L9,9 L6,6 L3,9 L0,6 L-3,9 L-6,6 Z");
        ghost.Children.Add(new Path { Data = body, Fill = Frozen(color) });
        foreach (var side in new[] { -1, 1 })
        {
            // The 5.5 by 7 eye is shifted by half its width (2.75), so side * 3.6 is its centre;
            // the 3-wide pupil is shifted by -0.5, which puts its centre at side * 3.6 + 1.
            ghost.Children.Add(new Ellipse
            {
                Width = 5.5, Height = 7, Fill = Brushes.White,
                RenderTransform = new TranslateTransform(side * 3.6 - 2.75, -5.5),
            });
            ghost.Children.Add(new Ellipse
            {
                Width = 3, Height = 3, Fill = Frozen(Color.FromRgb(32, 48, 208)),
                RenderTransform = new TranslateTransform(side * 3.6 - 0.5, -3.5),
            });
        }
        // Starts fully transparent so that only an opacity animation on this child turns the ghost
        // blue.
        var blue = new Canvas { Opacity = 0 };
        blue.Children.Add(new Path { Data = body, Fill = Frozen(Color.FromRgb(36, 36, 255)) });
        blue.Children.Add(new Path
        {
            Data = Geometry.Parse("M-3.5,-3 h2 v2 h-2 Z M1.5,-3 h2 v2 h-2 Z"),
            Fill = Frozen(Color.FromRgb(255, 200, 160)),
        });
        blue.Children.Add(new Path
        {
            Data = Geometry.Parse("M-6,4 L-4,2.5 L-2,4 L0,2.5 L2,4 L4,2.5 L6,4"),
            Stroke = Frozen(Color.FromRgb(255, 200, 160)), StrokeThickness = 1,
        });
        ghost.Children.Add(blue);
        return ghost;
    }

    // Pac-Man: the chomper runs a maze run eating its line of pellets with the four ghosts
    // after it, one behind the other; at the power pellet they turn blue and flee back the way
    // they came, and it turns and eats them one by one. The run comes again after a while.
    private void Chase(Canvas chase, TimeSpan delay)
    {
        // Everything left over from the last run is cleared when the wait ends, not when it is
        // scheduled.
        After(chase, delay, () =>
        {
            chase.Children.Clear();
            // Removes the animation left over from the last run so that the local Opacity of 1 set
            // next takes effect again.
            chase.BeginAnimation(OpacityProperty, null);
            chase.Opacity = 1;
            // When no maze run comes back, nothing is drawn and another try is made ten seconds
            // later.
            if (MazeRun(12, 6, 48, 160) is not { } run)
            {
                Chase(chase, TimeSpan.FromSeconds(10));
                return;
            }

            double length = 0;
            for (int i = 1; i < run.Count; i++)
                length += (run[i] - run[i - 1]).Length;
            // Time for the chomper to cover the whole run at ChompSpeed, which is when it reaches
            // the power pellet and turns.
            double turned = length / ChompSpeed;
            double fleeing = ChompSpeed / 2;
            // After the turn the chomper is at length - C·dt and a ghost is at length - behind -
            // (C/2)·dt, so they meet when dt = 2·behind/C. For example, with behind = 30 and C =
            // 60, that is 1 second after the turn. The distance is capped at length, which keeps
            // the catch no later than the chomper's return to the start.
            double Caught(int ghost) => turned + Math.Min(GhostGap * (ghost + 1) * 2, length) / ChompSpeed;
            // The last ghost has the largest gap and is caught last; the run lasts one second
            // beyond that.
            double over = Caught(GhostColors.Length - 1) + 1;

            // A pellet every 16 along the run, the last one the power pellet, each gone once
            // the chomper reaches it.
            for (double s = 16; s <= length + 0.5; s += 16)
            {
                // A pellet is the power pellet when the next one, 16 further on, would fall past
                // the end. With length 100, pellets sit at 16 through 96, and only the one at 96
                // is 8 wide. The 0.5 of slack lets a pellet land exactly on the end despite
                // rounding in the summed length.
                double size = s + 16 > length + 0.5 ? 8 : 3;
                Ellipse pellet = new()
                {
                    Width = size,
                    Height = size,
                    Fill = PelletBrush,
                    RenderTransform = new TranslateTransform(-size / 2, -size / 2)
                };
                Point at = Along(run, s).Spot;
                Canvas.SetLeft(pellet, at.X);
                Canvas.SetTop(pellet, at.Y);
                chase.Children.Add(pellet);
                // Each pellet is shown from the start and hidden at s / ChompSpeed, the time the
                // chomper reaches that distance.
                pellet.BeginAnimation(OpacityProperty, Steps([1.0, 0.0], TimeSpan.FromSeconds(s / ChompSpeed), TimeSpan.Zero));
            }

            // The ghosts leave the start one after another and keep their distance behind it;
            // frightened, they run back at half its speed until it catches each.
            for (int ghost = 0; ghost < GhostColors.Length; ghost++)
            {
                double behind = GhostGap * (ghost + 1);
                Canvas sprite = MakeGhost(GhostColors[ghost]);
                chase.Children.Add(sprite);
                // Before the turn, each ghost trails the chomper's distance by its own gap.
                // Afterwards it starts back from length - behind at half the chomper's speed.
                Follow(sprite, run, t => t <= turned
                        ? ChompSpeed * t - behind
                        : length - behind - fleeing * (t - turned),
                    TimeSpan.FromSeconds(over), TimeSpan.Zero);
                // The last child is the blue face from MakeGhost, shown from the moment the
                // chomper turns.
                sprite.Children[^1].BeginAnimation(OpacityProperty, Steps([0.0, 1.0], TimeSpan.FromSeconds(turned), TimeSpan.Zero));
                // The whole ghost is hidden at the moment Caught gives for it, and the munch sound
                // is set for the same moment.
                sprite.BeginAnimation(OpacityProperty, Steps([1.0, 0.0], TimeSpan.FromSeconds(Caught(ghost)), TimeSpan.Zero));
                BackdropSound("Retro", SoundEffects.Kind.Munch, TimeSpan.FromSeconds(Caught(ghost)), 0.2);
            }

            // The chomper runs the maze to the power pellet, then turns back after the ghosts.
            Canvas chomper = MakeChomper();
            chase.Children.Add(chomper);
            // The chomper's distance rises to length by the turn, then falls back at full speed.
            // The rotate transform is handed to Follow along with the sprite.
            Follow(chomper, run, t => t <= turned ? ChompSpeed * t : length - ChompSpeed * (t - turned),
                TimeSpan.FromSeconds(over), TimeSpan.Zero, (RotateTransform)chomper.RenderTransform);
            // The values 0, 1, 1 at 0.12-second steps keep the second child hidden one step in
            // three, repeating without end.
            DoubleAnimationUsingKeyFrames chomp = Steps([0.0, 1.0, 1.0], TimeSpan.FromSeconds(0.12), TimeSpan.Zero);
            chomp.RepeatBehavior = RepeatBehavior.Forever;
            chomper.Children[1].BeginAnimation(OpacityProperty, chomp);

            // Once the run is over, the layer is cleared and the next chase waits a random 30 to
            // 60 seconds.
            After(chase, TimeSpan.FromSeconds(over), () =>
            {
                chase.Children.Clear();
                Chase(chase, TimeSpan.FromSeconds(BirdBetween(30, 60)));
            }, true);
        });
    }

    /// <summary>
    /// Turns a beat count into the march offset. Each lap of 7 beats goes 0 to 6 steps across, odd
    /// laps go back, and every lap drops one MarchDrop. Beat 9 gives lap 1, split 2, so x =
    /// 4·MarchStep and y = MarchDrop. Beats 6 and 7 share x = 6 steps, so the row drops at the edge
    /// instead of moving sideways.
    /// </summary>
    private static Vector MarchAt(int beat)
    {
        int lap = beat / 7, split = beat % 7;
        return new((lap % 2 == 0 ? split : 6 - split) * MarchStep,
                   lap * MarchDrop);
    }

    // Space invaders: two rows march side to side and down the view on the beat while the
    // cannon slides under four of them in turn and shoots them down; the rest march on, the
    // invasion flashes out, and comes again after a while.
    private void Invade(Canvas invasion, TimeSpan delay)
    {
        After(invasion, delay, () =>
        {
            // Uses the camera view when there is one, else the whole screen.
            Rect view = _gameVm.CameraView ?? new Rect(0, 0, _gameVm.ScreenWidth, _gameVm.ScreenHeight);
            invasion.Children.Clear();
            invasion.BeginAnimation(OpacityProperty, null);
            invasion.Opacity = 1;
            const double width = 208;
            const double height = 180;
            // Places the 208 by 180 formation at a random spot with 30 of margin inside the view.
            // Math.Max keeps each upper bound at least the lower one when the view is too small to
            // fit it.
            Point start = new(BirdBetween(view.Left + 30, Math.Max(view.Left + 30, view.Right - width - 30)), BirdBetween(view.Top + 30, Math.Max(view.Top + 30, view.Bottom - height - 30)));
            Canvas.SetLeft(invasion, start.X);
            Canvas.SetTop(invasion, start.Y);
            TimeSpan beat = TimeSpan.FromSeconds(MarchBeat);
            // One offset per beat, shared by every invader, so the whole formation moves in step.
            List<Vector> march = Enumerable.Range(0, MarchSteps).Select(MarchAt).ToList();
            TimeSpan through = beat * MarchSteps;
            Color[] hues = [Color.FromRgb(255, 79, 216), Color.FromRgb(124, 255, 90)];

            for (int wave = 0; wave < 6; wave++)
            {
                // Six march sounds, one every four beats, starting at zero.
                BackdropSound("Retro", SoundEffects.Kind.March, (beat * 4 * wave), 0.25);
            }

            // Shuffling every cell index by random keys and taking four picks four distinct
            // invaders to shoot down.
            List<int> doomed = Enumerable.Range(0, InvaderColumns * InvaderRows).OrderBy(_ => _birdRandom.Next()).Take(4).ToList();
            // Shot times are roughly 2, 4.6, 7.2 and 9.8 seconds, each with up to 0.6 s of random
            // lateness.
            List<double> shotAt = doomed.Select((_, i) => 2 + (i * 2.6) + BirdBetween(0, 0.6)).ToList();

            for (int row = 0; row < InvaderRows; row++)
            {
                for (int column = 0; column < InvaderColumns; column++)
                {
                    Point home = new(column * InvaderGap + 14, row * 28 + 12);
                    Canvas invader = new();
                    SolidColorBrush hue = Frozen(hues[row % hues.Length]);
                    Path one = new() { Data = InvaderFrames[0], Fill = hue };
                    Path two = new() { Data = InvaderFrames[1], Fill = hue };
                    _ = invader.Children.Add(one);
                    _ = invader.Children.Add(two);
                    _ = invasion.Children.Add(invader);
                    // Position and the two-frame flip both step once per beat, so frame one shows
                    // on even beats and frame two on odd beats.
                    invader.BeginAnimation(Canvas.LeftProperty, Steps(march.Select(step => home.X + step.X), beat, TimeSpan.Zero));
                    invader.BeginAnimation(Canvas.TopProperty, Steps(march.Select(step => home.Y + step.Y), beat, TimeSpan.Zero));
                    one.BeginAnimation(OpacityProperty, Steps(Enumerable.Range(0, MarchSteps).Select(s => s % 2 == 0 ? 1.0 : 0.0), beat, TimeSpan.Zero));
                    two.BeginAnimation(OpacityProperty, Steps(Enumerable.Range(0, MarchSteps).Select(s => s % 2 == 0 ? 0.0 : 1.0), beat, TimeSpan.Zero));

                    // Converts this invader's row and column back into its cell index; slot is -1
                    // unless it is one of the doomed four.
                    int slot = doomed.IndexOf((row * InvaderColumns) + column);

                    if (slot >= 0)
                    {
                        double t = shotAt[slot];
                        // Finds the beat about 0.3 s after firing to place the target. The beat
                        // number is capped at 23 before MarchAt.
                        int beats = (int)((t + 0.3) / MarchBeat);
                        Vector here = MarchAt(Math.Min(beats, 23));
                        // The flight time is the distance from y = 150 up to the invader at 420
                        // per second. An invader at a total y of 24 gives (150 - 24) / 420 = 0.3
                        // s, and it vanishes at t + 0.3.
                        double flight = (150 - (home.Y + here.Y)) / 420;
                        TimeSpan death = TimeSpan.FromSeconds(t + flight);
                        invader.BeginAnimation(OpacityProperty, Steps([1.0, 0.0], death, TimeSpan.Zero));
                        BackdropSound("Retro", SoundEffects.Kind.Laser, TimeSpan.FromSeconds(t), 0.14);
                        BackdropSound("Retro", SoundEffects.Kind.Zapped, death, 0.18);
                        Point at = home + here;

                        Path burst = new()
                        {
                            Data = BurstShape,
                            Fill = Frozen(Color.FromRgb(255, 240, 64)),
                            Opacity = 0
                        };

                        Canvas.SetLeft(burst, at.X);
                        Canvas.SetTop(burst, at.Y);
                        _ = invasion.Children.Add(burst);
                        // The yellow burst shows for 0.3 s at the place the invader was hit,
                        // starting at its death.
                        burst.BeginAnimation(OpacityProperty, Steps([1.0, 0.0], TimeSpan.FromSeconds(0.3), death));

                        Rectangle bolt = new()
                        {
                            Width = 2.2,
                            Height = 9,
                            Fill = Brushes.White,
                            Opacity = 0
                        };

                        Canvas.SetLeft(bolt, at.X - 1.1);
                        _ = invasion.Children.Add(bolt);

                        // The bolt climbs from 138 to the target's y over the flight time and is
                        // hidden when it arrives.
                        bolt.BeginAnimation(Canvas.TopProperty, new DoubleAnimation
                        {
                            From = 138,
                            To = at.Y,
                            Duration = TimeSpan.FromSeconds(flight),
                            BeginTime = TimeSpan.FromSeconds(t)
                        });

                        bolt.BeginAnimation(OpacityProperty, Steps([1.0, 0.0], TimeSpan.FromSeconds(flight), TimeSpan.FromSeconds(t)));
                    }
                }
            }

            // The cannon starts mid-row and slides under each doomed invader as it fires.
            Path cannon = new() { Data = CannonShape, Fill = Frozen(Color.FromRgb(79, 255, 106)) };
            Canvas.SetTop(cannon, 150);
            _ = invasion.Children.Add(cannon);
            DoubleAnimationUsingKeyFrames slide = new();
            // The cannon's x starts at the centre of the 208-wide formation.
            double cannonX = width / 2;
            slide.KeyFrames.Add(new LinearDoubleKeyFrame(cannonX, KeyTime.FromTimeSpan(TimeSpan.Zero)));

            for (int slot = 0; slot < doomed.Count; slot++)
            {
                int column = doomed[slot] % InvaderColumns;
                int beats = (int)((shotAt[slot] + 0.3) / MarchBeat);
                double under = column * InvaderGap + 14 + MarchAt(Math.Min(beats, 23)).X;
                // The cannon holds its last x until 0.9 s before each shot, then slides linearly
                // to sit under the target as it fires. A shot at 2.3 s holds until 1.4 s; an early
                // shot clamps the hold start to zero.
                slide.KeyFrames.Add(new LinearDoubleKeyFrame(cannonX, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(Math.Max(0, shotAt[slot] - 0.9)))));
                slide.KeyFrames.Add(new LinearDoubleKeyFrame(under, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(shotAt[slot]))));
                cannonX = under;
            }

            // The slide is capped at 30 frames per second.
            Timeline.SetDesiredFrameRate(slide, 30);
            cannon.BeginAnimation(Canvas.LeftProperty, slide);
            DoubleAnimationUsingKeyFrames flash = new();

            // Discrete opacity keys at 0.4, 0.3, 0.2 and 0.1 s before the march ends give off, on,
            // off, on, a short blink before the final 0.
            foreach ((double gap, int state) in new[] { (0d, 0), (0.1, 1), (0.2, 0), (0.3, 1) })
            {
                flash.KeyFrames.Add(new DiscreteDoubleKeyFrame(state, KeyTime.FromTimeSpan(through - TimeSpan.FromSeconds(0.4 - gap))));
            }

            flash.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(through)));
            // The next invasion is scheduled only when the flash completes, 30 to 60 seconds
            // later.
            flash.Completed += (_, _) => Invade(invasion, TimeSpan.FromSeconds(BirdBetween(30, 60)));
            invasion.BeginAnimation(OpacityProperty, flash);
        });
    }

    /// <summary>
    /// Acts only when the Night background setting differs from the current state. It always stops
    /// first, which bumps the generation counter; the value read after that is the one the new wait
    /// must still match when it fires. The first dark spell is FirstDarkSpell times a random factor
    /// from 1 up to 2.
    /// </summary>
    private void UpdateAurora()
    {
        var wanted = _gameVm.Settings.Background == "Night";
        if (wanted == _auroraOn) return;
        StopAurora();
        _auroraOn = wanted;
        var showing = _auroraShowing;
        if (wanted) AuroraAfter(FirstDarkSpell * (1 + _birdRandom.NextDouble()), showing, () => LightAurora(showing));
    }

    /// <summary>
    /// Raising _auroraShowing makes every wait already queued through AuroraAfter return without
    /// acting.
    /// </summary>
    private void StopAurora()
    {
        _auroraOn = false;
        _auroraShowing++;
        ClearAurora();
    }

    /// <summary>
    /// Stops the opacity ticker and drops every curtain image along with its state.
    /// </summary>
    private void ClearAurora()
    {
        _auroraTimer?.Stop();
        _auroraTimer = null;
        AuroraLayer.Children.Clear();
        _curtains.Clear();
    }

    // A wait you can stop, which a held timer cannot be: stopping the aurora
    // means giving up the handle, and once it is gone everything still
    // queued from that dusk must do nothing at all.
    private void AuroraAfter(double seconds, int showing, Action action)
    {
        // A one-shot timer. Waits below 0.01 s are raised to 0.01, and the timer stops itself on
        // its first tick.
        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(Math.Max(0.01, seconds)) };
        timer.Tick += (_, _) =>
        {
            timer.Stop();
            // A wait from an earlier showing, one started before StopAurora bumped the counter,
            // ends here.
            if (showing != _auroraShowing) return;
            action();
        };
        timer.Start();
    }

    private void LightAurora(int showing)
    {
        double Between(double low, double high) => low + _birdRandom.NextDouble() * (high - low);

        var view = _gameVm.CameraView
                   ?? new Rect(0, 0, _gameVm.ScreenWidth, _gameVm.ScreenHeight);
        for (int i = 0; i < AuroraCurtains; i++)
        {
            // Each curtain gets its own slice of width view.Width / AuroraCurtains and lands
            // between 25% and 75% across it. Vertically it falls between 18% and 55% down the
            // view.
            var spot = new Point(
                view.Left + view.Width * (i + Between(0.25, 0.75)) / AuroraCurtains,
                view.Top + view.Height * Between(0.18, 0.55));
            // The curtain is anchored at its horizontal middle and 75% of its height, then
            // stretched and tilted up to 22 degrees either way about that point.
            var transform = new TransformGroup
            {
                Children =
                {
                    new TranslateTransform(-CurtainWidth / 2.0, -CurtainHeight * 0.75),
                    new ScaleTransform(
                        Between(1.1, 1.6),
                        Between(1, 1.4)),
                    new RotateTransform(Between(-22, 22)),
                },
            };
            // Frozen because both halves share this one transform.
            transform.Freeze();
            var pieces = new Image[2];
            for (int half = 0; half < 2; half++)
            {
                // Each half calls DrawCurtain on its own, so the two differ. They share one spot
                // and transform, and both start transparent.
                pieces[half] = new Image
                {
                    Source = DrawCurtain(), Width = CurtainWidth, Height = CurtainHeight,
                    Opacity = 0, IsHitTestVisible = false, RenderTransform = transform,
                };
                Canvas.SetLeft(pieces[half], spot.X);
                Canvas.SetTop(pieces[half], spot.Y);
                AuroraLayer.Children.Add(pieces[half]);
            }
            // The curtain takes random values for peak brightness, a start delay that grows with
            // its index, a phase, and two periods from the ranges given.
            _curtains.Add(new AuroraCurtain(pieces[0], pieces[1],
                Between(0.6, 0.9), i * Between(3, 6),
                Between(0, 2 * Math.PI),
                Between(7, 11), Between(13, 20)));
        }
        // Resets the fade marker and restarts the stopwatch so each showing's clock starts at
        // zero. Curtain delays are measured from that zero.
        _auroraClock = 0;
        _auroraFadesAt = null;
        _auroraTicks.Restart();
        _auroraTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(0.25) };
        _auroraTimer.Tick += (_, _) => TickAurora();
        _auroraTimer.Start();
        // The fade begins after AuroraStays times a random 1 to 1.6, provided this showing is
        // still current.
        AuroraAfter(AuroraStays * Between(1, 1.6), showing, () => FadeAurora(showing));
    }

    // Four times a second: each curtain gathers over AuroraGathers seconds from its own delay,
    // its two halves shimmering against each other while the whole pulses; once it fades it thins
    // out over the same time, and when it is gone the sky stays dark for a spell before the next.
    private void TickAurora()
    {
        _auroraClock = _auroraTicks.Elapsed.TotalSeconds;
        // Stays at 1 until FadeAurora sets a start time; from then it falls as Smooth of the
        // elapsed fraction of AuroraGathers grows.
        double fading = _auroraFadesAt is { } from ? 1 - Smooth((_auroraClock - from) / AuroraGathers) : 1;
        foreach (var curtain in _curtains)
        {
            double shown = Smooth((_auroraClock - curtain.Delay) / AuroraGathers) * fading;
            // The pulse keeps glow between 80% and 100% of Brightest times shown.
            double glow = curtain.Brightest * shown
                          * (0.8 + 0.2 * Math.Sin(2 * Math.PI * _auroraClock / curtain.Pulse + curtain.Phase));
            // The shimmer runs from 0 to 1, and the halves get shimmer and 1 - shimmer of the
            // glow, so together they always add up to the full glow.
            double shimmer = 0.5 + 0.5 * Math.Sin(2 * Math.PI * _auroraClock / curtain.Shimmer + curtain.Phase);
            SetOpacity(curtain.First, glow * shimmer);
            SetOpacity(curtain.Second, glow * (1 - shimmer));
        }
        // Once the fade reaches zero, the curtains are cleared and the next showing waits
        // DarkSpell times a random 1 up to 2.
        if (fading > 0) return;
        var showing = _auroraShowing;
        ClearAurora();
        AuroraAfter(DarkSpell * (1 + _birdRandom.NextDouble()), showing, () => LightAurora(showing));
    }

    // The aurora begins to thin from this tick on.
    private void FadeAurora(int showing) => _auroraFadesAt = _auroraClock;

    /// <summary>
    /// Paints one random curtain as vertical streaks into a frozen 96-dpi bitmap. The four random
    /// phases fix its wave, slant, creases and ragged edge.
    /// </summary>
    private BitmapSource DrawCurtain()
    {
        double Between(double low, double high) => low + _birdRandom.NextDouble() * (high - low);

        double phase = Between(0, 6.3), slant = Between(0, 6.3);
        double crease = Between(0, 6.3), ragged = Between(0, 6.3);
        var drawn = new DrawingVisual();
        using (var context = drawn.RenderOpen())
        {
            const double width = CurtainWidth, height = CurtainHeight;
            const double stride = 2.2;
            // Streaks start every 2.2 across but are 3.2 wide, so neighbours overlap and no gaps
            // show; 4 is left clear at each edge.
            for (double x = 4; x < width - 4; x += stride)
            {
                double share = x / width;
                // Each streak's base follows two sine waves around 74% of the height, moving up to
                // 20 either way.
                double y = height * 0.74
                           + 14 * Math.Sin(2 * Math.PI * share * 1.2 + phase)
                           + 6 * Math.Sin(2 * Math.PI * share * 3.4 + slant);
                // The envelope is 0 at both edges and 1 in the middle, so the curtain fades out at
                // its sides.
                double envelope = Math.Pow(Math.Sin(Math.PI * share), 0.9);
                // Brightness is clamped to 0.05 to 1 before the envelope scales it.
                double bright = envelope * Math.Clamp(
                    0.45 + 0.3 * Math.Sin(2 * Math.PI * share * 2.3 + crease)
                         + 0.25 * Math.Sin(2 * Math.PI * share * 7.1 + ragged)
                         + Between(-0.15, 0.15), 0.05, 1.0);
                // Alpha is clamped to 0–255 after scaling by strength and the streak's brightness.
                byte AlphaAt(double strength) => (byte)Math.Clamp(255 * strength * bright, 0, 255);
                // The streak climbs about 60 to 115 above its base, plus or minus 12, and is cut
                // to as little as 60% near the edges.
                double reach = (60 + 55 * (0.5 + 0.5 * Math.Sin(2 * Math.PI * share * 1.7 + slant))
                                + Between(-12, 12)) * (0.6 + 0.4 * envelope);
                double span = reach + 14;
                var streak = new LinearGradientBrush
                {
                    MappingMode = BrushMappingMode.Absolute,
                    StartPoint = new Point(x, y + 14),
                    EndPoint = new Point(x, y - reach),
                };
                streak.GradientStops.Add(new GradientStop(Color.FromArgb(0, 108, 255, 168), 0));
                // The gradient runs from 14 below the base up to the top, over span = reach + 14.
                // With reach 80, span is 94; the base lies at 14 / 94 ≈ 0.15 and the brightest
                // green stop at 19.6 / 94 ≈ 0.21, just above it.
                streak.GradientStops.Add(new GradientStop(
                    Color.FromArgb(AlphaAt(.55), 108, 255, 168), 14 * 1.4 / span));
                streak.GradientStops.Add(new GradientStop(Color.FromArgb(AlphaAt(.32), 60, 232, 200), .45));
                streak.GradientStops.Add(new GradientStop(Color.FromArgb(AlphaAt(.16), 154, 112, 255), .78));
                streak.GradientStops.Add(new GradientStop(Color.FromArgb(0, 154, 112, 255), 1));
                streak.Freeze();
                context.DrawRectangle(streak, null, new Rect(x - 3.2 / 2, y - reach, 3.2, span));
            }
        }
        // Drawn at CurtainWidth by CurtainHeight pixels and frozen.
        var rendered = new RenderTargetBitmap(CurtainWidth, CurtainHeight, 96, 96, PixelFormats.Pbgra32);
        rendered.Render(drawn);
        rendered.Freeze();
        return rendered;
    }

    /// <summary>
    /// Each call takes a new turn number. The check before and after the wait lets a newer call, or
    /// a turn that is no longer due, make this one return. The wait is 2.6 s before a hole's first
    /// stroke and 1.4 s otherwise.
    /// </summary>
    private async void PlayIfComputer()
    {
        int turn = ++_computerTurn;
        if (!IsComputerShotDue(turn)) return;
        await Task.Delay(_gameVm.Strokes == 0 ? 2600 : 1400);
        if (!IsComputerShotDue(turn)) return;
        // When PickUp is true, the ball is hidden and the hole is finished. If that succeeds, the
        // next computer shot is tried straight away.
        if (_gameVm.PickUp())
        {
            BallEllipse.Visibility = Visibility.Collapsed;
            if (!await FinishHole()) return;
            PlayIfComputer();
            return;
        }
        // Otherwise the swing target is stored, the meter is started and the frame time is reset
        // before the per-frame handler is hooked up.
        _computerSwing = _gameVm.ComputerSwing();
        _gameVm.Meter.Start();
        _lastFrame = null;
        CompositionTarget.Rendering += SwingMeter_Rendering;
    }

    /// <summary>
    /// Moves the live meter to the stored target. A putt is released once its power reaches the
    /// target. A full swing is released once its backswing reaches the target, then hit once its
    /// power does. The meter value is set to the exact target before each action. Only a putt's
    /// release or a hit returns that call's result; everything else returns false.
    /// </summary>
    private bool SwingForComputer()
    {
        if (_computerSwing is not var (backswing, power)) return false;
        var meter = _gameVm.Meter;
        switch (meter.Phase)
        {
            case SwingPhase.Backswing:
                if (meter.Putting && meter.Power >= power)
                {
                    meter.Power = power;
                    return meter.Release();
                }
                if (!meter.Putting && meter.Backswing >= backswing)
                {
                    meter.Backswing = backswing;
                    meter.Release();
                }
                break;
            case SwingPhase.Downswing:
                if (meter.Power >= power)
                {
                    meter.Power = power;
                    return meter.Hit();
                }
                break;
        }
        return false;
    }

    /// <summary>
    /// Reads the computer-turn flag from the game view model.
    /// </summary>
    private bool ComputersShot => _gameVm.IsComputerTurn;

    /// <summary>
    /// Builds the coyote pack as a hidden layer tagged "Coyotes": a 25%-opacity shadow canvas
    /// offset by BikeShadow, under a figure canvas. Both are scaled by CoyoteSize and carry a
    /// rotate transform that starts at zero.
    /// </summary>
    private static Canvas MakeCoyotes()
    {
        var layer = new Canvas { Opacity = 0, Tag = "Coyotes" };
        var shadows = new Canvas
        {
            Opacity = .25,
            RenderTransform = new TransformGroup
            {
                Children =
                {
                    new ScaleTransform(CoyoteSize, CoyoteSize),
                    new RotateTransform(),
                    new TranslateTransform(BikeShadow.X, BikeShadow.Y),
                },
            },
        };
        var figures = new Canvas
        {
            RenderTransform = new TransformGroup
            {
                Children = { new ScaleTransform(CoyoteSize, CoyoteSize), new RotateTransform() },
            },
        };
        var coat = Brushes.Black;
        var fur = Solid(190, 162, 124);
        var chest = Solid(124, 110, 96);
        var cheek = Solid(106, 88, 68);
        var whiteEye = Solid(218, 200, 168);
        var orange = Solid(176, 118, 68);
        var brown = Solid(90, 68, 48);
        var pupil = Solid(26, 20, 14);
        foreach (var place in PackPlaces)
        {
            var shadow = new Canvas
            {
                RenderTransform = new TranslateTransform(place.X, place.Y),
            };
            // Each shadow is a black silhouette of body, tail, head and ears, placed at the same
            // pack position as its figure.
            Add(shadow, CoyoteBody, coat);
            Add(shadow, CoyoteTail, coat);
            Add(shadow, CoyoteHead, coat);
            Add(shadow, CoyoteEars, coat);
            shadows.Children.Add(shadow);

            var figure = new Canvas
            {
                RenderTransform = new TranslateTransform(place.X, place.Y),
            };
            // Two leg poses mirror each other across the body's axis. The first is visible and the
            // second hidden, so switching their opacities swaps the stride.
            foreach (var (front, back) in new[]
            {
                ("M9,-4.6 L15.5,-8.6 M9,4.6 L3.5,8.6 M-11,4.2 L-5,8.4 M-11,-4.2 L-17,-8.2",
                 "M15.5,-8.6 h.1 M3.5,8.6 h.1 M-5,8.4 h.1 M-17,-8.2 h.1"),
                ("M9,4.6 L15.5,8.6 M9,-4.6 L3.5,-8.6 M-11,-4.2 L-5,-8.4 M-11,4.2 L-17,8.2",
                 "M15.5,8.6 h.1 M3.5,-8.6 h.1 M-5,-8.4 h.1 M-17,8.2 h.1"),
            })
            {
                // Only the first pose added starts visible, because the figure has no children yet
                // at that point.
                var pose = new Canvas { Opacity = figure.Children.Count == 0 ? 1 : 0 };
                Add(pose, Geometry.Parse(front), null, orange, 2.3);
                Add(pose, Geometry.Parse(back), null, brown, 2.8);
                figure.Children.Add(pose);
            }

            // Legs go in first, then tail, body and head, so each later part draws over the
            // earlier ones.
            var tail = new Canvas();
            Add(tail, CoyoteTail, fur, cheek, 0.5);
            Add(tail, Geometry.Parse(
                    "M-17,0 C-22,-1.4 -28,-1.6 -33,-.6 L-33,.6 C-28,1.6 -22,1.4 -17,0 Z"), chest);
            Add(tail, Geometry.Parse(
                    "M-33,-2.2 C-35.6,-1.7 -37.6,-.8 -38.2,0 C-37.6,.8 -35.6,1.7 -33,2.2 C-33.8,.8 -33.8,-.8 -33,-2.2 Z"),
                pupil);
            figure.Children.Add(tail);

            var body = new Canvas();
            Add(body, CoyoteBody, fur, cheek, 0.6);
            Add(body, Geometry.Parse(
                    "M12.5,0 C9,-2.8 2,-3.4 -3,-3 C-8,-3.4 -13,-3 -15.6,0 C-13,3 -8,3.4 -3,3 C2,3.4 9,2.8 12.5,0 Z"),
                chest);
            Add(body, Geometry.Parse(
                    "M8,-1.2 l1.4,.3 M3,1.4 l1.6,-.2 M-2,-1.6 l1.4,.4 M-7,1.2 l1.6,.2 M-11,-1 l1.2,.4 M5,-.2 l1.2,0 M-5,.1 l1.4,0"),
                null, new SolidColorBrush(Color.FromArgb(112, 218, 200, 168)), 0.4);
            figure.Children.Add(body);

            // The head's scale and rotation both pivot on (13, 0), so turning or stretching the
            // head leaves that point fixed.
            var headPose = new Canvas
            {
                RenderTransform = new TransformGroup
                {
                    Children = { new ScaleTransform(1, 1, 13, 0), new RotateTransform(0, 13, 0) },
                },
            };
            Add(headPose, CoyoteHead, fur, cheek, 0.6);
            Add(headPose, Geometry.Parse("M13.6,-1.8 C16,-2.2 18.4,-1.4 20,0 C18.4,1.4 16,2.2 13.6,1.8 C13.2,.6 13.2,-.6 13.6,-1.8 Z"),
                Solid(154, 134, 108));
            Add(headPose, Geometry.Parse(
                    "M24,-1.6 C26,-1 27.6,-.6 28.4,0 C27.6,.6 26,1 24,1.6 Z"), whiteEye);
            Add(headPose, CoyoteEars, orange, cheek, 0.5);
            Add(headPose, Geometry.Parse("M17.2,-4 L16.4,-7 L19,-4.4 Z M17.2,4 L16.4,7 L19,4.4 Z"),
                whiteEye);
            Add(headPose, Geometry.Parse("M21.6,-2.3 h.1 M21.6,2.3 h.1"), null, pupil, 1.3);
            Add(headPose, new EllipseGeometry(new Point(28.8, 0), 1.3, 1.15), pupil);
            figure.Children.Add(headPose);

            figures.Children.Add(figure);
        }
        layer.Children.Add(shadows);
        layer.Children.Add(figures);
        return layer;
    }
}

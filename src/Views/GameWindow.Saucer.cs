/*
 * Runs two looping backdrop animations on the game canvas: a whale that surfaces in open water,
 * drifts, spouts twice and dives, and a saucer that flies in from an edge, hovers twice with a
 * glowing beam and flies out. Neither uses a timer; each loop is re-armed from an animation's
 * Completed handler, which calls SurfaceWhale again for the whale and hands the saucer to FlyBird.
 * Every timeline is built in seconds from zero, and the caller's delay is applied as BeginTime on
 * each animation so all the parts stay in step. FlySaucer finds the beam and the lights by child
 * index, so it depends on the order in which MakeSaucer adds them. SurfaceWhale likewise expects
 * the whale's body canvas to hold back, spout and splash as its first three children.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using IslandGolf.Services;
using IslandGolf.ViewModels;
using ColorConverter = System.Windows.Media.ColorConverter;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MessageBox = System.Windows.MessageBox;
using Path = System.Windows.Shapes.Path;
using Point = System.Windows.Point;

namespace IslandGolf;

public partial class GameWindow : Window
{
    /// <summary>Surfaces a whale at a random open-water spot in view, drifts it along a random
    /// heading and blows its spout twice. With no open water found it waits five seconds.</summary>
    private void SurfaceWhale(Canvas whale, TimeSpan delay)
    {
        static TimeSpan At(double seconds) => TimeSpan.FromSeconds(seconds);

        // Ends the loop: once swimming is off or the whale is no longer in WhaleLayer, no
        // animation starts, so no Completed handler fires to schedule another surfacing.
        if (!_whalesSwimming || whale.Parent != WhaleLayer)
        {
            return;
        }

        // With no camera view, the search covers the whole screen, from (0,0) to ScreenWidth by
        // ScreenHeight.
        var view = _gameVm.CameraView ?? new Rect(0, 0, _gameVm.ScreenWidth, _gameVm.ScreenHeight);
        Point? spot = null;
        // Tries at most 40 candidates and stops at the first one IsOpenWater accepts with
        // WhaleRoom clearance; candidates are kept WhaleRoom inside every view edge.
        for (int attempt = 0; attempt < 40 && !spot.HasValue; attempt++)
        {
            var candidate = new Point(
                BirdBetween(view.Left + WhaleRoom, view.Right - WhaleRoom),
                BirdBetween(view.Top + WhaleRoom, view.Bottom - WhaleRoom));
            if (_gameVm.IsOpenWater(candidate, WhaleRoom))
            {
                spot = candidate;
            }
        }

        // The casts require body children 0, 1 and 2 to be the back, a Path spout and an Ellipse
        // splash; any other layout throws InvalidCastException.
        var body = (Canvas)whale.Children[0];
        var back = body.Children[0];
        var spout = (Path)body.Children[1];
        var splash = (Ellipse)body.Children[2];

        if (spot is not Point start)
        {
            // An opacity animation from 0 to 0 changes nothing on screen and only acts as a
            // five-second timer; its Completed retries with zero delay, so a failed search waits
            // delay plus 5 s before trying again.
            var wait = new DoubleAnimation(0, 0, TimeSpan.FromSeconds(5)) { BeginTime = delay };
            wait.Completed += (_, _) => OnWhaleWaitElapsed(whale);
            back.BeginAnimation(UIElement.OpacityProperty, wait);
            return;
        }

        var heading = BirdBetween(0, 360);
        // Turns the heading into a 50-pixel drift with 0 degrees pointing up, which is why the
        // cosine is negated (screen Y grows downward); e.g. heading 90 gives (50, 0), straight
        // right. The same angle rotates the whale so it faces its drift.
        var drift = new Vector(Math.Sin(heading * Math.PI / 180), -Math.Cos(heading * Math.PI / 180)) * 50;
        var transforms = (TransformGroup)whale.RenderTransform;
        var scale = (ScaleTransform)transforms.Children[0];
        ((RotateTransform)transforms.Children[1]).Angle = heading;
        // One surfacing lasts 14 s after delay, and the drift runs across all of it.
        var total = At(14);

        // On about half the surfacings the song starts one second into the fade-in.
        if (_birdRandom.Next(2) == 0)
        {
            BackdropSound("Arctic", SoundEffects.Kind.WhaleSong, delay + At(1), 0.45);
        }

        var ease = new SineEase { EasingMode = EasingMode.EaseInOut };

        whale.BeginAnimation(Canvas.LeftProperty, new DoubleAnimation(start.X, start.X + drift.X, total) { BeginTime = delay });
        whale.BeginAnimation(Canvas.TopProperty, new DoubleAnimation(start.Y, start.Y + drift.Y, total) { BeginTime = delay });

        // Scale starts at 0.9, eases to 1 by 3 s, holds until 10 s, then eases to 0.92 by 12.5 s
        // and stays there as the whale sinks.
        var grow = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        grow.KeyFrames.Add(new LinearDoubleKeyFrame(0.9, KeyTime.FromTimeSpan(At(0))));
        grow.KeyFrames.Add(new EasingDoubleKeyFrame(1, KeyTime.FromTimeSpan(At(3)), ease));
        grow.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(At(10))));
        grow.KeyFrames.Add(new EasingDoubleKeyFrame(0.92, KeyTime.FromTimeSpan(At(12.5)), ease));
        scale.BeginAnimation(ScaleTransform.ScaleXProperty, grow);
        scale.BeginAnimation(ScaleTransform.ScaleYProperty, grow.Clone());

        // The back fades in over two eased steps, reaching 0.35 at 1.5 s and 0.92 at 3 s. It holds
        // until 10 s and is gone by 12 s.
        var backFade = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        backFade.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(At(0))));
        backFade.KeyFrames.Add(new EasingDoubleKeyFrame(0.35, KeyTime.FromTimeSpan(At(1.5)), ease));
        backFade.KeyFrames.Add(new EasingDoubleKeyFrame(0.92, KeyTime.FromTimeSpan(At(3)), ease));
        backFade.KeyFrames.Add(new LinearDoubleKeyFrame(0.92, KeyTime.FromTimeSpan(At(10))));
        backFade.KeyFrames.Add(new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(At(12)), ease));
        // Without this frame the animation would end at 12 s, and the next surfacing would be
        // scheduled before the 14 s drift finished.
        backFade.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(total)));
        // On the success path this is the only place the whale's loop is re-armed.
        backFade.Completed += (_, _) => OnWhaleDived(whale);
        back.BeginAnimation(UIElement.OpacityProperty, backFade);

        // The spout fades in like the back but stays visible until 12.5 s and is gone by 13.6 s,
        // after the back has disappeared.
        var spoutFade = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        spoutFade.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(At(0))));
        spoutFade.KeyFrames.Add(new EasingDoubleKeyFrame(0.35, KeyTime.FromTimeSpan(At(1.5)), ease));
        spoutFade.KeyFrames.Add(new EasingDoubleKeyFrame(0.92, KeyTime.FromTimeSpan(At(3)), ease));
        spoutFade.KeyFrames.Add(new LinearDoubleKeyFrame(0.92, KeyTime.FromTimeSpan(At(12.5))));
        spoutFade.KeyFrames.Add(new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(At(13.6)), ease));
        spout.BeginAnimation(UIElement.OpacityProperty, spoutFade);

        // The spout keeps scale 1 until 11 s, then swells to 1.45 by 12.6 s while it fades out.
        var spoutGrow = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        spoutGrow.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(At(0))));
        spoutGrow.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(At(11))));
        spoutGrow.KeyFrames.Add(new EasingDoubleKeyFrame(1.45, KeyTime.FromTimeSpan(At(12.6)), ease));
        var spoutScale = (ScaleTransform)spout.RenderTransform;
        spoutScale.BeginAnimation(ScaleTransform.ScaleXProperty, spoutGrow);
        spoutScale.BeginAnimation(ScaleTransform.ScaleYProperty, spoutGrow.Clone());

        // Both splash timelines start at 0, so the splash stays invisible until the first puff.
        var splashGrow = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        var splashFade = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        splashGrow.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(At(0))));
        splashFade.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(At(0))));
        // Two puffs, at 3.6 s and 7.8 s. Each jumps to scale 0.2 and grows to 1.8 over 1.6 s,
        // while its opacity flashes to 0.85 within 0.2 s and eases back to 0. The first puff ends
        // at 5.2 s, so the two never overlap.
        foreach (var puff in new[] { 3.6, 7.8 })
        {
            // Between puffs the scale slides linearly from 1.8 back to 0.2, which stays unseen
            // because opacity is 0 then.
            splashGrow.KeyFrames.Add(new LinearDoubleKeyFrame(0.2, KeyTime.FromTimeSpan(At(puff))));
            splashGrow.KeyFrames.Add(new EasingDoubleKeyFrame(1.8, KeyTime.FromTimeSpan(At(puff + 1.6)),
                new QuadraticEase { EasingMode = EasingMode.EaseOut }));
            splashFade.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(At(puff))));
            splashFade.KeyFrames.Add(new LinearDoubleKeyFrame(0.85, KeyTime.FromTimeSpan(At(puff + 0.2))));
            splashFade.KeyFrames.Add(new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(At(puff + 1.6)),
                new QuadraticEase { EasingMode = EasingMode.EaseIn }));
        }
        // Needs ScaleTransform render transforms on both the splash and the spout.
        var splashScale = (ScaleTransform)splash.RenderTransform;
        splashScale.BeginAnimation(ScaleTransform.ScaleXProperty, splashGrow);
        splashScale.BeginAnimation(ScaleTransform.ScaleYProperty, splashGrow.Clone());
        splash.BeginAnimation(UIElement.OpacityProperty, splashFade);
    }

    /// <summary>No open water was found: looks again at once.</summary>
    private void OnWhaleWaitElapsed(Canvas whale) => SurfaceWhale(whale, TimeSpan.Zero);

    /// <summary>The whale has dived: it surfaces again somewhere else a few seconds later.</summary>
    private void OnWhaleDived(Canvas whale) => SurfaceWhale(whale, TimeSpan.FromSeconds(BirdBetween(3d, 8d)));

    /// <summary>Builds a hidden saucer: beam glow, hull, dome, a ring of nine lights and a core.</summary>
    private static Canvas MakeSaucer()
    {
        // Starts fully transparent until FlySaucer's fade sets it to 1. The 1.4 scale works about
        // the canvas origin, and each child is centred on that point by translating it by minus
        // half its size.
        var saucer = new Canvas
        {
            Opacity = 0,
            Tag = "Saucer",
            RenderTransform = new ScaleTransform(1.4, 1.4),
        };

        // Child 0: the beam glow, hidden until HoverSaucer's frames raise its opacity.
        var glow = new Ellipse
        {
            Width = 84,
            Height = 84,
            Opacity = 0,
            Fill = new RadialGradientBrush(
                System.Windows.Media.Color.FromArgb(144, 112, 255, 160),
                System.Windows.Media.Color.FromArgb(0, 64, 255, 128)),
            RenderTransform = new TranslateTransform(-42, -42),
        };

        // Moving the gradient origin up and left puts the highlight toward the top-left of the
        // hull.
        var hullBrush = new RadialGradientBrush { GradientOrigin = new Point(0.35, 0.3) };
        hullBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(228, 232, 240), 0));
        hullBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(154, 164, 176), 0.55));
        hullBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(74, 82, 92), 1));
        var hull = new Ellipse
        {
            Width = 48,
            Height = 48,
            Fill = hullBrush,
            Stroke = new SolidColorBrush(System.Windows.Media.Color.FromRgb(42, 48, 56)),
            StrokeThickness = 1,
            RenderTransform = new TranslateTransform(-24, -24),
        };

        var dome = new Ellipse
        {
            Width = 32,
            Height = 32,
            Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(90, 98, 110)),
            Stroke = new SolidColorBrush(System.Windows.Media.Color.FromRgb(48, 54, 64)),
            StrokeThickness = 0.8,
            RenderTransform = new TranslateTransform(-16, -16),
        };

        // Child 3: carries a RotateTransform that FlySaucer spins.
        var lights = new Canvas { RenderTransform = new RotateTransform() };
        var lightColors = new[]
        {
            System.Windows.Media.Color.FromRgb(255, 90, 90),
            System.Windows.Media.Color.FromRgb(255, 224, 112),
            System.Windows.Media.Color.FromRgb(112, 255, 154),
        };
        // Nine 4-pixel lights sit 40 degrees apart on a 20-pixel radius, coloured red, yellow and
        // green in turn. For example, k = 3 is at 120 degrees, offset (-10 - 2, 17.3 - 2) = (-12,
        // 15.3), and red; the -2 centres each dot.
        for (int k = 0; k < 9; k++)
        {
            double angle = k * 2 * Math.PI / 9;
            lights.Children.Add(new Ellipse
            {
                Width = 4,
                Height = 4,
                Fill = new SolidColorBrush(lightColors[k % 3]),
                RenderTransform = new TranslateTransform(Math.Cos(angle) * 20 - 2, Math.Sin(angle) * 20 - 2),
            });
        }

        var coreBrush = new RadialGradientBrush { GradientOrigin = new Point(0.35, 0.3) };
        coreBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(224, 255, 255), 0));
        coreBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(80, 216, 240), 0.5));
        coreBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(24, 112, 154), 1));
        var core = new Ellipse
        {
            Width = 18,
            Height = 18,
            Fill = coreBrush,
            Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(160, 192, 248, 255)),
            StrokeThickness = 0.8,
            RenderTransform = new TranslateTransform(-9, -9),
        };

        // The order of Add sets both z-order, with the core on top, and the indices FlySaucer
        // uses: glow is 0 and lights are 3.
        saucer.Children.Add(glow);
        saucer.Children.Add(hull);
        saucer.Children.Add(dome);
        saucer.Children.Add(lights);
        saucer.Children.Add(core);
        return saucer;
    }

    /// <summary>Flies the saucer in from an edge, hovers it at two points in view and sends it
    /// back out, spinning its lights the whole way.</summary>
    private void FlySaucer(Canvas saucer, TimeSpan delay, Rect view)
    {
        static TimeSpan At(double seconds) => TimeSpan.FromSeconds(seconds);

        // The two hover points are drawn independently. Entry sits just beyond the edge nearest
        // the first point, and exit just beyond the edge nearest the second.
        var firstHover = RandomSaucerPoint(view);
        var secondHover = RandomSaucerPoint(view);
        var entry = SaucerEdgePoint(view, firstHover);
        var exit = SaucerEdgePoint(view, secondHover);

        var left = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        var top = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        var beam = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        beam.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(At(0))));

        // The entry frame at t = 0 has no easing, and the saucer then eases out into the first
        // hover by 0.7 s.
        AddSaucerWaypoint(left, top, entry, 0, null);
        AddSaucerWaypoint(left, top, firstHover, 0.7, new QuadraticEase { EasingMode = EasingMode.EaseOut });
        // The first hover lasts between 2 and 3.5 s, followed by a 0.35 s move to the second hover
        // and, after that hover, 0.7 s to the exit. With holds of 3 and 2 s, the times are 3.7,
        // 4.05, 6.05 and 6.75 s.
        double time = HoverSaucer(left, top, beam, firstHover, 0.7, BirdBetween(2, 3.5));
        time += 0.35;
        AddSaucerWaypoint(left, top, secondHover, time, new SineEase { EasingMode = EasingMode.EaseInOut });
        time = HoverSaucer(left, top, beam, secondHover, time, BirdBetween(1.5, 3));
        time += 0.7;
        AddSaucerWaypoint(left, top, exit, time, new QuadraticEase { EasingMode = EasingMode.EaseIn });

        var fade = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(At(0))));
        // Opacity stays 1 until the saucer reaches the exit point, then drops to 0 within 0.05 s;
        // that fade's Completed passes the saucer on.
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(At(time))));
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(At(time + 0.05))));
        fade.Completed += (_, _) => OnSaucerGone(saucer);

        saucer.BeginAnimation(Canvas.LeftProperty, left);
        saucer.BeginAnimation(Canvas.TopProperty, top);
        saucer.Children[0].BeginAnimation(UIElement.OpacityProperty, beam);
        saucer.BeginAnimation(UIElement.OpacityProperty, fade);

        // A 1.2 s turn repeats for the whole flight time, so the lights stop as the saucer reaches
        // the exit. A 6.75 s flight gives about 5.6 turns.
        var spin = new DoubleAnimation(0, 360, At(1.2))
        {
            BeginTime = delay,
            RepeatBehavior = new RepeatBehavior(At(time)),
        };
        ((RotateTransform)saucer.Children[3].RenderTransform).BeginAnimation(RotateTransform.AngleProperty, spin);

        // The hum and the beam sound are each chosen on a separate 50% draw. The beam sound comes
        // 0.9 s in, just after the first hover begins at 0.7 s.
        if (_birdRandom.Next(2) == 0)
        {
            BackdropSound("Space", SoundEffects.Kind.SaucerHum, delay, 0.3);
        }
        if (_birdRandom.Next(2) == 0)
        {
            BackdropSound("Space", SoundEffects.Kind.Beam, delay + At(0.9), 0.25);
        }
    }

    /// <summary>A spot to hover over, well inside the view.</summary>
    private Point RandomSaucerPoint(Rect view) => new(
        BirdBetween(view.Left + view.Width * 0.15, view.Right - view.Width * 0.15),
        BirdBetween(view.Top + view.Height * 0.15, view.Bottom - view.Height * 0.15));

    /// <summary>Just outside the edge of the view nearest to the given spot, level with it.</summary>
    private static Point SaucerEdgePoint(Rect view, Point toward)
    {
        // 60 pixels clears the glow's scaled half-width of 84 × 1.4 / 2 = 58.8, so the saucer
        // enters and leaves fully out of view.
        const double beyond = 60;
        double left = toward.X - view.Left, right = view.Right - toward.X;
        double up = toward.Y - view.Top, down = view.Bottom - toward.Y;
        // Ties resolve in the order left, right, up, down. For a view 0–800 by 0–600 and the spot
        // (100, 300), left = 100 is nearest, so the result is (-60, 300).
        double nearest = Math.Min(Math.Min(left, right), Math.Min(up, down));
        return nearest == left ? new Point(view.Left - beyond, toward.Y)
            : nearest == right ? new Point(view.Right + beyond, toward.Y)
            : nearest == up ? new Point(toward.X, view.Top - beyond)
            : new Point(toward.X, view.Bottom + beyond);
    }

    /// <summary>The saucer is at <paramref name="at"/> at <paramref name="t"/> seconds, getting there with the given easing.</summary>
    private static void AddSaucerWaypoint(DoubleAnimationUsingKeyFrames left, DoubleAnimationUsingKeyFrames top,
        Point at, double t, IEasingFunction? ease)
    {
        // Frames must be added in rising time order. With a null ease the segment into this point
        // is linear.
        left.KeyFrames.Add(new EasingDoubleKeyFrame(at.X, KeyAt(t), ease));
        top.KeyFrames.Add(new EasingDoubleKeyFrame(at.Y, KeyAt(t), ease));
    }

    /// <summary>Holds the saucer still at <paramref name="at"/> for <paramref name="hold"/> seconds from
    /// <paramref name="from"/>, its beam glowing meanwhile; returns when the hover ends.</summary>
    private static double HoverSaucer(DoubleAnimationUsingKeyFrames left, DoubleAnimationUsingKeyFrames top,
        DoubleAnimationUsingKeyFrames beam, Point at, double from, double hold)
    {
        double end = from + hold;
        // Repeating the current point at the end time, with no easing, holds the saucer still for
        // the whole hover.
        AddSaucerWaypoint(left, top, at, end, null);
        // The beam ramps up over the first 0.3 s and down over the last 0.3 s, so a hold shorter
        // than 0.6 s would put these frames out of order; the callers use holds of at least 1.5 s.
        beam.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyAt(from)));
        beam.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyAt(from + 0.3)));
        beam.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyAt(end - 0.3)));
        beam.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyAt(end)));
        // Returns the end time so the caller can chain the next segment from it.
        return end;
    }

    /// <summary>The saucer has left the view: it comes back on another visit later.</summary>
    private void OnSaucerGone(Canvas saucer) => FlyBird(saucer, TimeSpan.FromSeconds(BirdBetween(10, 30)));
}

/*
 * Builds an animated space backdrop while the Background setting is "Space", and flies a two-stage
 * rocket across the sky view. UpdateSpace creates a black hole, streaks, asteroids and a comet on
 * SpaceLayer, or tears them down, using _spaceAlive as the shared on/off flag. Drift then re-arms
 * itself on each completed leg until that flag clears or the hole leaves SpaceLayer. Launch chains
 * path, flame, staging and fade animations from one delay; its final fade calls AfterFlyPast,
 * which resets the booster and hands the rocket back to FlyBird.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using IslandGolf.Services;

namespace IslandGolf;

public partial class GameWindow
{
    // ── Space backdrop ───────────────────────────────────────────────────

    // The black hole drifts along slow random waypoints under built-in
    // easing at 20 fps, so the animation system schedules those frames
    // rather than running the compositor at full rate.
    private void UpdateSpace()
    {
        var on = _gameVm.Settings.Background == "Space";
        // Work happens only when the on/off state flips, so repeated calls with an unchanged
        // setting never restart running animations.
        if (on == _spaceAlive)
        {
            return;
        }
        _spaceAlive = on;
        // SpaceLayer.Children[0] is the hole canvas, and its Children[1] is the disk (the cloud is
        // added first). The disk's forever-repeating mask spin is removed explicitly rather than
        // left on the detached transform.
        if (!on && SpaceLayer.Children.Count > 0)
            ((Ellipse)((Canvas)SpaceLayer.Children[0]).Children[1]).OpacityMask.RelativeTransform.BeginAnimation(RotateTransform.AngleProperty, null);
        SpaceLayer.Children.Clear();
        if (!on)
        {
            return;
        }
        var hole = MakeBlackHole();
        // The hole canvas has no size and every layer is centred on its origin, so Left/Top place
        // the hole's centre.
        hole.Opacity = BlackHoleOpacity;
        var spot = SomewhereInSpace();
        Canvas.SetLeft(hole, spot.X);
        Canvas.SetTop(hole, spot.Y);
        SpaceLayer.Children.Add(hole);
        for (var i = 0; i < SpeckCount; i++)
        {
            var streak = MakeStreak();
            hole.Children.Add(streak);
            // Streak delays are staggered by index plus up to 2 s of jitter; streak 2 starts
            // between 5 and 7 s.
            FallIn(streak, hole, TimeSpan.FromSeconds((i * 2.5) + (_birdRandom.NextDouble() * 2)));
        }
        Drift(hole, spot);
        for (var i = 0; i < AsteroidCount; i++)
        {
            var rock = MakeAsteroid();
            SpaceLayer.Children.Add(rock);
            // Asteroid i starts after i*8 s plus up to 10 s, so asteroid 1 enters between 8 and 18
            // s.
            DriftAsteroid(rock, TimeSpan.FromSeconds((i * 8) + (_birdRandom.NextDouble() * 10)));
        }
        var comet = MakeComet();
        SpaceLayer.Children.Add(comet);
        // The comet's first pass waits between 8 and 20 s.
        CrossComet(comet, TimeSpan.FromSeconds(8 + (_birdRandom.NextDouble() * 12)));
    }

    private Point SomewhereInSpace()
    {
        // Insetting by half the disk keeps the whole disk on screen; if the screen is narrower
        // than the disk, Math.Max pins the centre at Inset.
        const double Inset = DiskSize / 2;
        return new Point(
            Inset + (_birdRandom.NextDouble() * Math.Max(0, _gameVm.ScreenWidth - (Inset * 2))),
            Inset + (_birdRandom.NextDouble() * Math.Max(0, _gameVm.ScreenHeight - (Inset * 2))));
    }

    private void Drift(Canvas hole, Point from)
    {
        // This is the stop condition for the self-rescheduling chain; after Clear the old hole's
        // Parent is no longer SpaceLayer.
        if (!_spaceAlive || hole.Parent != SpaceLayer)
        {
            return;
        }
        var to = SomewhereInSpace();
        // Duration is distance over BlackHoleDrift with a 20 s floor; a 100-unit hop at a rate of
        // 10 per second gives 10 s and is raised to 20 s.
        var duration = TimeSpan.FromSeconds(Math.Max(20, (to - from).Length / BlackHoleDrift));
        EasingFunctionBase ease = new SineEase { EasingMode = EasingMode.EaseInOut };
        var x = new DoubleAnimation(from.X, to.X, duration) { EasingFunction = ease };
        var y = new DoubleAnimation(from.Y, to.Y, duration) { EasingFunction = ease };
        Timeline.SetDesiredFrameRate(x, 20);
        Timeline.SetDesiredFrameRate(y, 20);
        // Only x chains the next leg, since y has the same duration. The new leg starts at this
        // leg's end point, so the motion never jumps.
        x.Completed += (_, _) => Drift(hole, to);
        hole.BeginAnimation(Canvas.LeftProperty, x);
        hole.BeginAnimation(Canvas.TopProperty, y);
    }

    /// <summary>Spiral-arm opacity mask for the disk; the caller spins its transform.</summary>
    private static Brush SwirlMask()
    {
        var art = new DrawingGroup();
        // A faint unit-disk fill keeps the gaps between arms partly visible instead of fully
        // masked out.
        art.Children.Add(new GeometryDrawing(new SolidColorBrush(Color.FromArgb(85, 0, 0, 0)), null, new EllipseGeometry(new Point(0, 0), 1, 1)));
        // The arms start at the horizon's edge, expressed as a fraction of the disk radius.
        const double R0 = HorizonSize / DiskSize;
        for (var arm = 0; arm < 5; arm++)
        {
            for (var band = 0; band < 3; band++)
            {
                var figure = new PathFigure();
                // Five arms sit 72° apart, each drawn as three bands offset by -0.09, 0 and +0.09
                // radians.
                var start = (arm * 2 * Math.PI / 5) + ((band - 1) * 0.09);
                for (var step = 0; step <= 60; step++)
                {
                    var radius = R0 + ((1 - R0) * step / 60);
                    // This is a logarithmic spiral: radius runs from R0 to 1 in 60 steps, and the
                    // angle adds 2.2*ln(r/R0). At r = R0 the point lies at the start angle.
                    var angle = start + (2.2 * Math.Log(radius / R0));
                    var point = new Point(Math.Cos(angle) * radius, Math.Sin(angle) * radius);
                    if (step == 0)
                    {
                        figure.StartPoint = point;
                    }
                    else
                    {
                        figure.Segments.Add(new LineSegment(point, true));
                    }
                }
                // The middle band is opaque and 0.07 wide in unit space; the side bands are
                // fainter and 0.04 wide.
                var pen = new Pen(new SolidColorBrush(Color.FromArgb(band == 1 ? (byte)255 : (byte)144, 0, 0, 0)), band == 1 ? 0.07 : 0.04)
                {
                    StartLineCap = PenLineCap.Round,
                    EndLineCap = PenLineCap.Round
                };
                art.Children.Add(new GeometryDrawing(null, pen, new PathGeometry { Figures = { figure } }));
            }
        }
        // Only the drawing is frozen. The brush stays mutable because the caller animates its
        // RelativeTransform.
        art.Freeze();
        // The -1..1 viewbox maps the unit circle onto the disk's bounds, and the rotation pivots
        // at the relative centre (0.5, 0.5).
        return new DrawingBrush(art)
        {
            Stretch = Stretch.Fill,
            Viewbox = new Rect(-1, -1, 2, 2),
            ViewboxUnits = BrushMappingMode.Absolute,
            RelativeTransform = new RotateTransform(0, 0.5, 0.5)
        };
    }

    private static Canvas MakeBlackHole()
    {
        var hole = new Canvas();
        // Centre sizes each layer and shifts it by half its size. The add order gives cloud 0,
        // disk 1, veil 2 and horizon 3, and UpdateSpace depends on index 1.
        void Centre(FrameworkElement element, double size)
        {
            element.Width = element.Height = size;
            Canvas.SetLeft(element, -size / 2);
            Canvas.SetTop(element, -size / 2);
            hole.Children.Add(element);
        }

        // The glow is a dim red, fading into space.
        var cloud = new Ellipse { Fill = new RadialGradientBrush { GradientStops = { new GradientStop(Color.FromArgb(72, 192, 48, 64), 0.3), new GradientStop(Color.FromArgb(24, 128, 32, 80), 0.65), new GradientStop(Color.FromArgb(0, 96, 16, 80), 1) } } };
        Centre(cloud, 408);

        var mask = SwirlMask();
        // Pale inner lip, gold disk, cooling to red toward the outer edge,
        // cut into arms by the spinning mask.
        var disk = new Ellipse { Fill = new RadialGradientBrush { GradientStops = { new GradientStop(Color.FromRgb(255, 250, 232), HorizonSize / DiskSize * 0.95), new GradientStop(Color.FromRgb(255, 216, 128), 0.45), new GradientStop(Color.FromRgb(255, 128, 48), 0.62), new GradientStop(Color.FromArgb(192, 200, 48, 48), 0.82), new GradientStop(Color.FromArgb(0, 128, 16, 64), 1) } }, OpacityMask = mask };
        Centre(disk, DiskSize);

        var veil = new Ellipse { Fill = new RadialGradientBrush { GradientStops = { new GradientStop(Color.FromArgb(224, 0, 0, 0), 0.55), new GradientStop(Color.FromArgb(144, 0, 0, 0), 0.75), new GradientStop(Color.FromArgb(0, 0, 0, 0), 1) } } };
        Centre(veil, 74.8);

        var horizon = new Ellipse { Fill = Brushes.Black, Stroke = new SolidColorBrush(Color.FromArgb(240, 255, 244, 224)), StrokeThickness = 1.6 };
        Centre(horizon, HorizonSize);

        // Animating from 360 to 0 turns the mask counter-clockwise once a minute, capped at 24
        // fps.
        var spin = new DoubleAnimation(360, 0, TimeSpan.FromSeconds(60)) { RepeatBehavior = RepeatBehavior.Forever };
        Timeline.SetDesiredFrameRate(spin, 24);
        mask.RelativeTransform.BeginAnimation(RotateTransform.AngleProperty, spin);
        return hole;
    }

    // A faint streak of matter, hidden until it falls in.
    private static Ellipse MakeStreak() => new()
    {
        Width = 6,
        Height = 2.4,
        Opacity = 0,
        Fill = new RadialGradientBrush(Color.FromRgb(255, 255, 244), Color.FromArgb(0, 255, 232, 192)),
        RenderTransform = new TransformGroup { Children = { new TranslateTransform(-3, -1.2), new ScaleTransform(1, 1), new RotateTransform() } }
    };

    // ── Liner across the sky ─────────────────────────────────────────────

    private void Launch(Canvas rocket, TimeSpan delay, Rect view)
    {
        // The start point sits 70 below the view, between 20% and 80% across. The end is 160 above
        // the top, shifted 12–30% of the width to a random side.
        var start = new Point(view.Left + (view.Width * BirdBetween(0.2, 0.8)), view.Bottom + 70);
        var end = new Point(start.X + (view.Width * BirdBetween(0.12, 0.3) * (_birdRandom.Next(2) == 0 ? -1 : 1)), view.Top - 160);
        var bow = new PathGeometry();
        // With the control point straight above the start, 30% down the view, the climb begins
        // vertical and bends toward the end.
        bow.Figures.Add(new PathFigure(start, [new QuadraticBezierSegment(new Point(start.X, view.Top + (view.Height * 0.3)), end, true)], false));
        bow.Freeze();
        var crossing = TimeSpan.FromSeconds(BirdBetween(13, 17));

        // The rocket follows the arc, turning with it and speeding up as it
        // climbs.
        var alongArc = new List<(IAnimatable Target, DependencyProperty Property, AnimationTimeline Timeline)>
        {
            (rocket, Canvas.LeftProperty, new DoubleAnimationUsingPath { PathGeometry = bow, Source = PathAnimationSource.X }),
            (rocket, Canvas.TopProperty, new DoubleAnimationUsingPath { PathGeometry = bow, Source = PathAnimationSource.Y }),
            ((RotateTransform)((TransformGroup)rocket.RenderTransform).Children[1], RotateTransform.AngleProperty, new DoubleAnimationUsingPath { PathGeometry = bow, Source = PathAnimationSource.Angle })
        };
        foreach (var (target, property, timeline) in alongArc)
        {
            timeline.Duration = crossing;
            timeline.BeginTime = delay;
            timeline.AccelerationRatio = RocketAcceleration;
            target.BeginAnimation(property, timeline);
        }

        // The flame flickers and stays lit from lift-off until burnout.
        var motor = TimeSpan.FromSeconds(crossing.TotalSeconds * StagingAt);
        var burnout = delay + motor;
        var booster = (Canvas)rocket.Children[0];
        var airliner = (Canvas)rocket.Children[1];
        var burn = new DoubleAnimationUsingKeyFrames { BeginTime = delay, RepeatBehavior = new RepeatBehavior(crossing) };
        for (var i = 0; i <= 8; i++)
        {
            // Nine discrete frames 0.06 s apart cover 0.48 s, and the last resets the scale to 1.
            // The flicker repeats for the crossing's length.
            burn.KeyFrames.Add(new DiscreteDoubleKeyFrame(i == 8 ? 1 : BirdBetween(0.8, 1.25), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(i * 0.06))));
        }
        ((ScaleTransform)booster.Children[0].RenderTransform).BeginAnimation(ScaleTransform.ScaleYProperty, burn);
        var lit = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        lit.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        // Keyframe times are relative to BeginTime, so burnout - delay turns the flame off exactly
        // at burnout.
        lit.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(burnout - delay)));
        booster.Children[0].BeginAnimation(UIElement.OpacityProperty, lit);

        // At burnout the booster drops away, falling faster as it goes, and
        // fades out while the airliner's own lights come on.
        const double RestingOffset = 260;
        // The booster falls 260 units over 3 s, and the ease-in makes it speed up.
        var parting = new DoubleAnimation(0, RestingOffset, TimeSpan.FromSeconds(3)) { BeginTime = burnout, EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseIn } };
        ((TranslateTransform)booster.RenderTransform).BeginAnimation(TranslateTransform.YProperty, parting);
        var spent = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        spent.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        // Booster opacity holds at 1 until 0.5 s after burnout, then fades linearly to 0 over 2 s.
        spent.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(burnout - delay + TimeSpan.FromSeconds(0.5))));
        spent.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(burnout - delay + TimeSpan.FromSeconds(2.5))));
        booster.BeginAnimation(UIElement.OpacityProperty, spent);
        var cruise = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        cruise.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        // The airliner's Children[0] stays hidden until 0.6 s after burnout.
        cruise.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(burnout - delay + TimeSpan.FromSeconds(0.6))));
        airliner.Children[0].BeginAnimation(UIElement.OpacityProperty, cruise);

        Smoke(bow, crossing, delay, view, 22, 3.4, 40, StagingAt, Climbed);
        BackdropSound("Sky", SoundEffects.Kind.Launch, delay, 0.6);
        var gone = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        gone.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        // The rocket disappears only when the crossing ends, and that Completed event drives
        // AfterFlyPast.
        gone.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(crossing)));
        gone.Completed += (_, _) => AfterFlyPast(rocket);
        rocket.BeginAnimation(UIElement.OpacityProperty, gone);
    }

    // Out of sight: the booster is put back under the rocket and the next
    // launch waits a few minutes.
    private void AfterFlyPast(Canvas rocket)
    {
        var booster = (Canvas)rocket.Children[0];
        ((TranslateTransform)booster.RenderTransform).BeginAnimation(TranslateTransform.YProperty, null);
        booster.BeginAnimation(OpacityProperty, null);
        // The rocket goes back to FlyBird with a delay of 120–240 s.
        FlyBird(rocket, TimeSpan.FromSeconds(BirdBetween(120, 240)));
    }
}

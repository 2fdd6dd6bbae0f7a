/*
 * Builds the storyboard timelines for a shot on the playfield. AddPutt moves the ball along one
 * eased polyline through the start, peak, landing, optional roll-via and rest points from _gameVm.
 * AddTrack instead animates each canvas axis in three phases: rising over Rise, falling over Fall,
 * then rolling. AddHeight scales and lifts the ball over the same Rise and Fall spans to suggest
 * height. AddLandingEffect adds a ring and puff, coloured by surface, at the landing point. Both
 * Animate overloads attach each timeline to its target and storyboard.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using IslandGolf.Services;
using IslandGolf.ViewModels;
using Point = System.Windows.Point;

namespace IslandGolf;

public partial class GameWindow : Window
{
    private System.TimeSpan AddPutt(Storyboard storyboard, UIElement element)
    {
        // PathOver drops a null RollVia and any point that repeats the previous one, so every leg
        // is longer than 0.01 and the path keeps at least the start point.
        var path = PathOver([new Point(_gameVm.CurrentX, _gameVm.CurrentY), new Point(_gameVm.PeakX, _gameVm.PeakY), new Point(_gameVm.LandedX, _gameVm.LandedY), _gameVm.RollVia, new Point(_gameVm.RolledX, _gameVm.RolledY)]);
        double length = 0;
        for (int i = 1; i < path.Count; i++)
            length += (path[i] - path[i - 1]).Length;
        // Allows 0.6 s plus 1 s per 250 units, clamped to 0.6–3 s; for example, 500 units gives
        // 2.6 s and 1000 units caps at 3 s.
        var duration = System.TimeSpan.FromSeconds(Math.Clamp(0.6 + length / 250, 0.6, 3));
        var horizontal = new DoubleAnimationUsingKeyFrames { Duration = duration };
        var vertical = new DoubleAnimationUsingKeyFrames { Duration = duration };
        const int frames = 40;
        for (int frame = 0; frame <= frames; frame++)
        {
            var progress = (double)frame / frames;
            // Ease-out on distance: the ball covers length·(1−(1−p)²), so at p = 0.5 it is already
            // three quarters of the way and slows towards the end; the loop below subtracts each
            // whole leg until the remainder falls inside one.
            var distanceLeft = length * (1 - (1 - progress) * (1 - progress));
            // Defaults to the end, which covers a single-point path (no legs, so the ball stays
            // put) and rounding just past the total length.
            Point point = path[^1];
            for (int i = 1; i < path.Count; i++)
            {
                var leg = (path[i] - path[i - 1]).Length;
                if (distanceLeft <= leg)
                {
                    // Dividing by leg is safe because PathOver never keeps a leg of 0.01 or
                    // shorter.
                    point = path[i - 1] + (path[i] - path[i - 1]) * (distanceLeft / leg);
                    break;
                }
                distanceLeft -= leg;
            }
            // The 41 evenly timed samples are joined linearly, which approximates the eased curve.
            horizontal.KeyFrames.Add(new LinearDoubleKeyFrame(point.X, KeyTime.FromPercent(progress)));
            vertical.KeyFrames.Add(new LinearDoubleKeyFrame(point.Y, KeyTime.FromPercent(progress)));
        }
        Animate(storyboard, element, Canvas.LeftProperty, horizontal);
        Animate(storyboard, element, Canvas.TopProperty, vertical);
        return duration;
    }

    /// <summary>The ball's path through the given points, skipping those it does not pass (null) and
    /// those it does not leave (the same point again).</summary>
    private IReadOnlyList<Point> PathOver(Point?[] points)
    {
        // Each point is compared with the last kept point, not the previous input, so a run of
        // near-identical points collapses to its first.
        var path = new List<Point>();
        foreach (var point in points)
            if (point is { } at && (path.Count == 0 || (at - path[^1]).Length > 0.01))
                path.Add(at);
        return path;
    }

    /// <summary>How far along the path, as a share of its length from 0 to 1, the point nearest to the given one lies.</summary>
    private static double ShareAlong(IReadOnlyList<Point> path, Point at)
    {
        // Projects the point onto each leg, clamped to the leg's ends, and keeps the nearest, with
        // ties going to the earlier leg; for example, path (0,0)→(10,0)→(10,10) with (10,5) lands
        // halfway up leg two, so along is 15 of 20 and the result is 0.75.
        double length = 0, nearest = double.MaxValue, along = 0;
        for (int i = 1; i < path.Count; i++)
        {
            var leg = path[i] - path[i - 1];
            var share = leg.LengthSquared > 0 ? Math.Clamp(Vector.Multiply(at - path[i - 1], leg) / leg.LengthSquared, 0, 1) : 0;
            var distance = (path[i - 1] + leg * share - at).Length;
            if (distance < nearest)
            {
                nearest = distance;
                along = length + leg.Length * share;
            }
            length += leg.Length;
        }
        // An empty, one-point or zero-length path gives 0.
        return length > 0 ? along / length : 0;
    }

    /// <summary>
    /// Three key frames are used when a via point and bounce exist, otherwise two; the middle one
    /// is timed by distance, so a hop of 30 followed by a roll of 10 reaches via at 75% of the 2 s.
    /// </summary>
    private static DoubleAnimationUsingKeyFrames RollAnimation(double from, double? via, double to, Point landed, Point? bounce, Point rest)
    {
        var animation = new DoubleAnimationUsingKeyFrames { BeginTime = TimeSpan.FromSeconds(5), Duration = TimeSpan.FromSeconds(2) };
        animation.KeyFrames.Add(new LinearDoubleKeyFrame(from, KeyTime.FromPercent(0)));
        if (via is { } through && bounce is { } onto)
        {
            var hop = (onto - landed).Length;
            var total = hop + (rest - onto).Length;
            animation.KeyFrames.Add(new LinearDoubleKeyFrame(through, KeyTime.FromPercent(total > 0 ? hop / total : 0)));
        }
        animation.KeyFrames.Add(new LinearDoubleKeyFrame(to, KeyTime.FromPercent(1)));
        return animation;
    }

    private static Effect Glow(Color color, double blur)
    {
        var effect = new DropShadowEffect { Color = color, ShadowDepth = 0, BlurRadius = blur, Opacity = 1 };
        // Freezing makes the effect unmodifiable, so one instance can be reused on many elements.
        effect.Freeze();
        return effect;
    }

    private void AddTrail()
    {
        // Each tracer is inserted at the ball's old index, which pushes the ball later in the
        // children and draws the tracers beneath it.
        var index = Playfield.Children.IndexOf(BallEllipse);
        for (int i = 0; i < 4; i++)
        {
            var scale = new ScaleTransform();
            var height = new TranslateTransform();
            var tracer = new Ellipse
            {
                Width = 7, Height = 7, Margin = new Thickness(-3.5, -3.5, 0, 0),
                Fill = Brushes.White, Opacity = 0, IsHitTestVisible = false,
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = new TransformGroup { Children = { scale, height } },
            };
            Playfield.Children.Insert(index, tracer);
            // The transforms are kept alongside each tracer so later code can drive them directly.
            _trail.Add((tracer, scale, height));
        }
    }

    /// <summary>
    /// Targets a dependency property directly; the overload below takes a property-path string for
    /// nested transform properties.
    /// </summary>
    private static void Animate(Storyboard storyboard, DependencyObject target, DependencyProperty property, Timeline animation)
    {
        Storyboard.SetTarget(animation, target);
        Storyboard.SetTargetProperty(animation, new PropertyPath(property));
        storyboard.Children.Add(animation);
    }

    private static void Animate(Storyboard storyboard, DependencyObject target, string path, Timeline animation)
    {
        Storyboard.SetTarget(animation, target);
        Storyboard.SetTargetProperty(animation, new PropertyPath(path));
        storyboard.Children.Add(animation);
    }

    private void AddTrack(Storyboard storyboard, UIElement element, System.TimeSpan delay)
    {
        var landed = new Point(_gameVm.LandedX, _gameVm.LandedY);
        var rolled = new Point(_gameVm.RolledX, _gameVm.RolledY);
        // Both axes get identical timing, so between key points the ball moves in straight lines;
        // only the values differ.
        foreach ((var axis, var start, var top, var end, var via, var rest) in new (DependencyProperty axis, double start, double top, double end, double? via, double rest)[]
        {
            (Canvas.LeftProperty, _gameVm.CurrentX, _gameVm.PeakX, landed.X, _gameVm.RollVia?.X, rolled.X),
            (Canvas.TopProperty, _gameVm.CurrentY, _gameVm.PeakY, landed.Y, _gameVm.RollVia?.Y, rolled.Y),
        })
        {
            Animate(storyboard, element, axis, new DoubleAnimation(start, top, Rise) { BeginTime = delay });
            Animate(storyboard, element, axis, new DoubleAnimation(top, end, Fall) { BeginTime = delay + Rise });
            // _gameVm.RollVia serves as the bounce point so the via key frame is timed by the same
            // hop/roll split.
            var roll = RollAnimation(end, via, rest, landed, _gameVm.RollVia, rolled);
            // Replaces the 5 s BeginTime that RollAnimation sets, so the roll starts right after
            // the fall.
            roll.BeginTime = delay + Rise + Fall;
            Animate(storyboard, element, axis, roll);
        }
    }

    private static void AddHeight(Storyboard storyboard, UIElement element, TimeSpan delay, double peakScale, double peakLift)
    {
        var ascend = new QuadraticEase { EasingMode = EasingMode.EaseOut };
        var descend = new QuadraticEase { EasingMode = EasingMode.EaseIn };
        // A TransformGroup means a tracer-style element (scale then translate); anything else is
        // treated as a bare ScaleTransform, and it gets no lift.
        var squashed = element.RenderTransform is TransformGroup;
        var scaleTarget = squashed ? "(UIElement.RenderTransform).(TransformGroup.Children)[0]" : "(UIElement.RenderTransform)";
        foreach (var property in new[] { "ScaleX", "ScaleY" })
        {
            // Ease-out on the way up and ease-in on the way down give the rise and fall of a
            // thrown ball.
            Animate(storyboard, element, $"{scaleTarget}.(ScaleTransform.{property})", new DoubleAnimation(1, peakScale, Rise) { BeginTime = delay, EasingFunction = ascend });
            Animate(storyboard, element, $"{scaleTarget}.(ScaleTransform.{property})", new DoubleAnimation(peakScale, 1, Fall) { BeginTime = delay + Rise, EasingFunction = descend });
        }
        if (!squashed)
            return;
        Animate(storyboard, element, "(UIElement.RenderTransform).(TransformGroup.Children)[1].(TranslateTransform.Y)", new DoubleAnimation(0, peakLift, Rise) { BeginTime = delay, EasingFunction = ascend });
        Animate(storyboard, element, "(UIElement.RenderTransform).(TransformGroup.Children)[1].(TranslateTransform.Y)", new DoubleAnimation(peakLift, 0, Fall) { BeginTime = delay + Rise, EasingFunction = descend });
    }

    private void AddLandingEffect(Storyboard storyboard, TimeSpan when)
    {
        (Color ring, Color puff, double radius)? colors = _gameVm.LandingSurface switch
        {
            LandedOn.Sand => (Color.FromRgb(233, 215, 160), Color.FromArgb(160, 243, 227, 181), 1.7),
            LandedOn.Rock => (Color.FromRgb(224, 224, 224), Color.FromArgb(96, 255, 255, 255), 1.2),
            LandedOn.Leaves => (Color.FromRgb(62, 142, 65), Color.FromArgb(144, 46, 125, 50), 1.7),
            LandedOn.Grass => (Color.FromRgb(165, 214, 107), Color.FromArgb(96, 156, 204, 101), 1.3),
            _ => null,
        };
        // Surfaces without a colour entry get no ring, puff or sound.
        if (colors is not (var ring, var puff, var radius))
            return;
        LandingRing.Stroke = new SolidColorBrush(ring);
        LandingPuff.Fill = new SolidColorBrush(puff);
        Canvas.SetLeft(LandingEffect, _gameVm.LandedX);
        Canvas.SetTop(LandingEffect, _gameVm.LandedY);
        // Only grass landings queue the landing sound, played at 80% of the effect level when the
        // cue time is reached.
        if (_gameVm.LandingSurface == LandedOn.Grass)
            AddCue(storyboard, when, () =>
            {
                SoundEffects.Play(SoundEffects.Kind.Land, _gameVm.Settings.EffectLevel * 0.8);
            });
        var duration = System.TimeSpan.FromSeconds(0.7);
        var ease = new QuadraticEase { EasingMode = EasingMode.EaseOut };
        foreach (var property in new DependencyProperty[] { ScaleTransform.ScaleXProperty, ScaleTransform.ScaleYProperty })
            Animate(storyboard, LandingEffect, $"(UIElement.RenderTransform).({property.OwnerType.Name}.{property.Name})", new DoubleAnimation(0.2, radius, duration) { BeginTime = when, EasingFunction = ease });
        var fade = new DoubleAnimationUsingKeyFrames { BeginTime = when };
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        // Opacity jumps to 1 at the landing time and fades to 0 over the same 0.7 s as the growth.
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(duration)));
        Animate(storyboard, LandingEffect, UIElement.OpacityProperty, fade);
    }
}

/*
 * Builds and animates the decorative fliers of the game window's backdrop: a shooting star, plus
 * phoenix, albatross and dragonfly figures drawn as small canvases of paths and ellipses. The Make
 * methods build each figure hidden at opacity 0, with a TransformGroup whose second child is the
 * RotateTransform that FlyDragonfly turns. Children are added back to front, so shadows go in
 * first and detail last. ShootStar and FlyDragonfly pick random points inside a view rectangle and
 * start position, rotation and opacity animations after a delay. They may queue a backdrop sound,
 * and when the fade ends they pass the canvas to FlyBird with a new random delay, so each flier
 * keeps cycling.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using IslandGolf.Services;

namespace IslandGolf;

public partial class GameWindow : Window
{
    #region Backdrops

    /// <summary>
    /// Sends the star along one straight, speeding-up streak. The star's RenderTransform must
    /// itself be a RotateTransform, and its first child must carry a ScaleTransform; a canvas built
    /// with the TransformGroup layout of the Make methods would fail these casts.
    /// </summary>
    private void ShootStar(Canvas star, TimeSpan delay, Rect view)
    {
        // Angles are in degrees with y pointing down, so both ranges head downward: 15–55 slants
        // right and 125–165 slants left, chosen by a coin flip.
        var bearing = _birdRandom.Next(2) == 0
            ? BirdBetween(15, 55) : BirdBetween(125, 165);
        var way = new Vector(
            Math.Cos(bearing * Math.PI / 180),
            Math.Sin(bearing * Math.PI / 180));
        var distance = BirdBetween(350, 650);
        // The start is kept 100 units in from either side and in the upper 60 percent of the view,
        // which leaves room for the streak to travel down.
        var start = new Point(
            BirdBetween(view.Left + 100, view.Right - 100),
            BirdBetween(view.Top + 60, view.Top + view.Height * 0.6));
        var stop = start + way * distance;
        // Duration is distance over a speed; for example, 500 units at 800 per second gives 0.625
        // s.
        var duration = TimeSpan.FromSeconds(distance / BirdBetween(700, 1000));
        // One star in four also gets a sound, timed to the same delay as the flight.
        if (_birdRandom.Next(4) == 0)
        {
            BackdropSound("Night", SoundEffects.Kind.Sparkle, delay,
                0.25);
        }

        ((RotateTransform)star.RenderTransform).Angle = bearing;
        // One ease is shared by both axes, so X and Y advance in step and the star stays on the
        // straight line from start to stop while it speeds up.
        var glide = new QuadraticEase { EasingMode = EasingMode.EaseIn };
        star.BeginAnimation(Canvas.LeftProperty, new DoubleAnimation(
            start.X, stop.X, duration)
        {
            BeginTime = delay,
            EasingFunction = glide
        });
        star.BeginAnimation(Canvas.TopProperty, new DoubleAnimation(
            start.Y, stop.Y, duration)
        {
            BeginTime = delay,
            EasingFunction = glide
        });
        // The trail stretches from 15 percent of its length to full length over the flight.
        var trail = (ScaleTransform)star.Children[0].RenderTransform;
        trail.BeginAnimation(ScaleTransform.ScaleXProperty,
            new DoubleAnimation(0.15, 1, duration) { BeginTime = delay });
        // The opacity keyframes scale with the flight time; at 0.625 s the star is fully lit by
        // 0.125 s, at 0.9 by about 0.47 s, and gone at 0.625 s.
        var fade = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        fade.KeyFrames.Add(
            new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(
            1, KeyTime.FromTimeSpan(duration * 0.2)));
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(
            0.9, KeyTime.FromTimeSpan(duration * 0.75)));
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(
            0, KeyTime.FromTimeSpan(duration)));
        // Completion of the fade, the last animation to finish, hands the star back to FlyBird
        // after a 3–12 s delay. The handler is attached before BeginAnimation starts the clock.
        fade.Completed += (_, _) => FlyBird(star,
            TimeSpan.FromSeconds(BirdBetween(3, 12)));
        star.BeginAnimation(OpacityProperty, fade);
    }

    /// <summary>
    /// Assembles the phoenix at the origin, from bottom to top: glow, tail, flame-filled wings and
    /// body.
    /// </summary>
    private static Canvas MakePhoenix()
    {
        var phoenix = new Canvas { Opacity = 0, Tag = "Phoenix" };
        // The scale comes first and the rotation second; FlyDragonfly reads the rotation by index
        // 1, so this order must match across all figures.
        phoenix.RenderTransform = new TransformGroup
        {
            Children = { new ScaleTransform(), new RotateTransform() }
        };
        // The horizontal gradient mirrors itself around its pale-yellow middle at 0.5, so both
        // wingtips end in the same red.
        var flame = new LinearGradientBrush
        {
            StartPoint = new Point(0, 0.5),
            EndPoint = new Point(1, 0.5)
        };
        flame.GradientStops.Add(new GradientStop(
            Color.FromRgb(255, 58, 16), 0));
        flame.GradientStops.Add(new GradientStop(
            Color.FromRgb(255, 176, 48), 0.35));
        flame.GradientStops.Add(new GradientStop(
            Color.FromRgb(255, 232, 128), 0.5));
        flame.GradientStops.Add(new GradientStop(
            Color.FromRgb(255, 176, 48), 0.65));
        flame.GradientStops.Add(new GradientStop(
            Color.FromRgb(255, 58, 16), 1));
        // The 44×22 glow, shifted by (-22, -9), is centred on x = 0 with its centre at y = 2. Its
        // alpha falls from 80 to 0 toward the rim.
        phoenix.Children.Add(new Ellipse
        {
            Width = 44,
            Height = 22,
            Fill = new RadialGradientBrush(
                Color.FromArgb(80, 255, 160, 48),
                Color.FromArgb(0, 255, 96, 16)),
            RenderTransform = new TranslateTransform(-22, -9)
        });
        phoenix.Children.Add(new Path
        {
            Data = PhoenixTail,
            Stroke = new SolidColorBrush(
                Color.FromRgb(255, 122, 26)),
            StrokeThickness = 1.6,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round
        });
        phoenix.Children.Add(new Path
        {
            Data = PhoenixWings,
            Fill = flame,
            Stroke = new SolidColorBrush(Color.FromRgb(192, 48, 12)),
            StrokeThickness = 0.5,
            StrokeLineJoin = PenLineJoin.Round
        });
        phoenix.Children.Add(new Path
        {
            Data = PhoenixBody,
            Fill = new SolidColorBrush(
                Color.FromRgb(255, 224, 112)),
            Stroke = new SolidColorBrush(
                Color.FromRgb(224, 128, 32)),
            StrokeThickness = 0.5
        });
        return phoenix;
    }

    /// <summary>
    /// Assembles the albatross at the origin. The figure points toward negative y, the direction
    /// that FlyDragonfly's heading of 0 faces.
    /// </summary>
    private static Canvas MakeAlbatross()
    {
        var albatross = new Canvas { Opacity = 0, Tag = "Albatross" };
        albatross.RenderTransform = new TransformGroup
        {
            Children = { new ScaleTransform(), new RotateTransform() }
        };
        // The wing geometry is drawn first as a faint dark copy shifted by (12, 16), which leaves
        // a shadow under the figure.
        albatross.Children.Add(new Path
        {
            Data = AlbatrossWings,
            Fill = new SolidColorBrush(
                Color.FromArgb(48, 0, 16, 32)),
            RenderTransform = new TranslateTransform(12, 16)
        });
        albatross.Children.Add(new Path
        {
            Data = AlbatrossBody,
            Fill = Brushes.White,
            Stroke = new SolidColorBrush(
                Color.FromRgb(154, 166, 176)),
            StrokeThickness = 0.6
        });
        // The same wing geometry is drawn again in dark grey over the white body.
        albatross.Children.Add(new Path
        {
            Data = AlbatrossWings,
            Fill = new SolidColorBrush(
                Color.FromRgb(58, 62, 68)),
            Stroke = new SolidColorBrush(
                Color.FromRgb(36, 39, 44)),
            StrokeThickness = 0.5,
            StrokeLineJoin = PenLineJoin.Round
        });
        // This short thick stroke sits just below the origin, from y 7.6 to 9.2.
        albatross.Children.Add(new Path
        {
            Data = Geometry.Parse("M0,7.6 L0,9.2"),
            Stroke = new SolidColorBrush(Color.FromRgb(58, 62, 68)),
            StrokeThickness = 3
        });
        // The 4.2×4.6 white ellipse spans y -8.4 to -3.8, centred on x = 0. The orange stroke
        // after it continues the line from -8.6 to -11.4.
        albatross.Children.Add(new Ellipse
        {
            Width = 4.2,
            Height = 4.6,
            Fill = Brushes.White,
            RenderTransform = new TranslateTransform(-2.1, -8.4)
        });
        albatross.Children.Add(new Path
        {
            Data = Geometry.Parse("M0,-8.6 L0,-11.4"),
            Stroke = new SolidColorBrush(
                Color.FromRgb(232, 160, 48)),
            StrokeThickness = 1.3,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round
        });
        return albatross;
    }

    /// <summary>
    /// Assembles the dragonfly, which like the albatross faces negative y.
    /// </summary>
    private static Canvas MakeDragonfly()
    {
        var dragonfly = new Canvas
        {
            Opacity = 0,
            Tag = "Dragonfly"
        };
        dragonfly.RenderTransform = new TransformGroup
        {
            Children = { new ScaleTransform(), new RotateTransform() }
        };
        // One translucent brush serves both the wing and body shadows, each offset by (5, 7).
        var shadow = new SolidColorBrush(
            Color.FromArgb(48, 0, 0, 0));
        dragonfly.Children.Add(new Path
        {
            Data = DragonflyWings,
            Fill = shadow,
            RenderTransform = new TranslateTransform(5, 7)
        });
        dragonfly.Children.Add(new Path
        {
            Data = DragonflyBody,
            Stroke = shadow,
            StrokeThickness = 1.8,
            RenderTransform = new TranslateTransform(5, 7)
        });
        dragonfly.Children.Add(new Path
        {
            Data = DragonflyBody,
            Stroke = new SolidColorBrush(
                Color.FromRgb(46, 143, 176)),
            StrokeThickness = 1.8,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round
        });
        // The same body geometry is stroked a second time with a dash of 0.5 on and 1.2 off, which
        // bands the blue body drawn beneath it.
        dragonfly.Children.Add(new Path
        {
            Data = DragonflyBody,
            Stroke = new SolidColorBrush(
                Color.FromRgb(26, 74, 92)),
            StrokeThickness = 1.8,
            StrokeDashArray = new DoubleCollection { 0.5, 1.2 }
        });
        dragonfly.Children.Add(new Ellipse
        {
            Width = 3.6,
            Height = 5,
            Fill = new SolidColorBrush(
                Color.FromRgb(42, 110, 138)),
            RenderTransform = new TranslateTransform(-1.8, -2.5)
        });
        // The translucent wings go on after the body, so the body shows through them.
        dragonfly.Children.Add(new Path
        {
            Data = DragonflyWings,
            Fill = new SolidColorBrush(
                Color.FromArgb(85, 221, 238, 255)),
            Stroke = new SolidColorBrush(
                Color.FromArgb(144, 255, 255, 255)),
            StrokeThickness = 0.3
        });
        // The two 2.8-wide dots touch at x = 0, one on each side, spanning y -5.8 to -3.0.
        dragonfly.Children.Add(new Ellipse
        {
            Width = 2.8,
            Height = 2.8,
            Fill = new SolidColorBrush(
                Color.FromRgb(58, 184, 216)),
            RenderTransform = new TranslateTransform(-2.8, -5.8)
        });
        dragonfly.Children.Add(new Ellipse
        {
            Width = 2.8,
            Height = 2.8,
            Fill = new SolidColorBrush(
                Color.FromRgb(58, 184, 216)),
            RenderTransform = new TranslateTransform(0, -5.8)
        });
        return dragonfly;
    }

    #endregion
    /// <summary>
    /// Makes the figure hover and dart through 4 to 7 short hops, then fade out. Position, rotation
    /// and opacity are keyframe timelines that share one delay, with times counted from the end of
    /// that delay.
    /// </summary>
    private void FlyDragonfly(Canvas fly, TimeSpan delay,
        Rect view)
    {
        // The start is kept 80 units in from each edge; each waypoint is clamped to 40, so hops
        // near an edge stay on screen.
        var here = new Point(
            BirdBetween(view.Left + 80, view.Right - 80),
            BirdBetween(view.Top + 80, view.Bottom - 80));
        // This heading is only the reference for unwrapping turn angles. No keyframe sets it, so
        // the first turn starts from the rotation the transform already has.
        var heading = BirdBetween(0, 360);
        if (_birdRandom.Next(3) == 0)
        {
            BackdropSound("Swamp", SoundEffects.Kind.Buzz,
                delay + TimeSpan.FromSeconds(
                    BirdBetween(1.0, 3.0)), 0.25);
        }

        var left = new DoubleAnimationUsingKeyFrames
        {
            BeginTime = delay
        };
        var top = new DoubleAnimationUsingKeyFrames
        {
            BeginTime = delay
        };
        var turn = new DoubleAnimationUsingKeyFrames
        {
            BeginTime = delay
        };
        var fadeTime = TimeSpan.FromSeconds(0.5);
        var clock = TimeSpan.Zero;
        Stay(clock);
        // Next has an exclusive upper bound, so this gives 4, 5, 6 or 7 hops.
        var legs = _birdRandom.Next(4, 8);
        for (var leg = 0; leg < legs; leg++)
        {
            // Each hop waits first. The Stay keyframe repeats the current point, so the figure
            // holds still until the dart begins.
            clock += TimeSpan.FromSeconds(BirdBetween(0.5, 1.6));
            Stay(clock);
            var bearing = BirdBetween(0, Math.PI * 2);
            var distance = BirdBetween(40.0, 120.0);
            var waypoint = here + new Vector(
                Math.Cos(bearing), Math.Sin(bearing)) * distance;
            waypoint = new Point(
                Math.Clamp(waypoint.X, view.Left + 40, view.Right - 40),
                Math.Clamp(waypoint.Y, view.Top + 40, view.Bottom - 40));
            // Atan2(dx, -dy) gives 0° for a move up and 90° for a move right, which matches the
            // clockwise RotateTransform on a y-down canvas.
            var angle = Math.Atan2(waypoint.X - here.X, here.Y -
                waypoint.Y) * 180 / Math.PI;
            // Adding the wrapped difference keeps each turn within ±180°. For example, a heading
            // of 350 and an angle of 10 give a difference of -340, which wraps to 20, so the
            // heading becomes 370 and the figure turns 20° instead of -340°.
            heading += Math.IEEERemainder(angle - heading, 360);
            // The rotation runs linearly from the previous turn keyframe. It therefore spreads
            // over the hover and ends 0.08 s into the dart.
            turn.KeyFrames.Add(new LinearDoubleKeyFrame(
                heading, KeyTime.FromTimeSpan(clock + TimeSpan
                    .FromSeconds(0.08))));
            var dart = new QuadraticEase
            {
                EasingMode = EasingMode.EaseOut
            };
            // Each dart lasts 0.3 s, and EaseOut makes it fast at the start and slow at the end.
            clock += TimeSpan.FromSeconds(0.3);
            left.KeyFrames.Add(new EasingDoubleKeyFrame(
                waypoint.X, KeyTime.FromTimeSpan(clock), dart));
            top.KeyFrames.Add(new EasingDoubleKeyFrame(
                waypoint.Y, KeyTime.FromTimeSpan(clock), dart));
            here = waypoint;
        }

        // A last pause holds the final point before fading. The position timelines end here and
        // keep their last value.
        clock += TimeSpan.FromSeconds(BirdBetween(0.5, 1.6));
        Stay(clock);
        // The fade rises over the first 0.5 s, holds until the last pause ends, then falls over
        // 0.5 s. Because it runs longest, its Completed event fires after the motion ends.
        var fade = new DoubleAnimationUsingKeyFrames
        {
            BeginTime = delay
        };
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(
            0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(
            1, KeyTime.FromTimeSpan(fadeTime)));
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(
            1, KeyTime.FromTimeSpan(clock)));
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(
            0, KeyTime.FromTimeSpan(clock + fadeTime)));
        // The figure returns to FlyBird 1–5 s after it has faded out.
        fade.Completed += (_, _) => FlyBird(fly,
            TimeSpan.FromSeconds(BirdBetween(1, 5)));
        // The rotation is taken as child 1 of the TransformGroup, which relies on the layout built
        // by the Make methods.
        var turning = (RotateTransform)((TransformGroup)
            fly.RenderTransform).Children[1];
        fly.BeginAnimation(Canvas.LeftProperty, left);
        fly.BeginAnimation(Canvas.TopProperty, top);
        turning.BeginAnimation(RotateTransform.AngleProperty, turn);
        fly.BeginAnimation(OpacityProperty, fade);
        // The local function reads the current value of here when it is called. Calls before here
        // is updated therefore hold the old point, and calls after hold the new one.
        void Stay(TimeSpan at)
        {
            left.KeyFrames.Add(new LinearDoubleKeyFrame(
                here.X, KeyTime.FromTimeSpan(at)));
            top.KeyFrames.Add(new LinearDoubleKeyFrame(
                here.Y, KeyTime.FromTimeSpan(at)));
        }
    }
}

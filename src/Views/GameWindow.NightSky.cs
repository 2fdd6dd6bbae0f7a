/*
 * Builds the creatures of the night sky (bats, fireflies, satellites and a shooting star) and
 * flies them across a given view rectangle. Each Make method returns a tagged Canvas that starts
 * hidden at opacity 0. FlitBat, DriftFirefly and CrossSatellite then start keyframe animations on
 * Canvas.Left, Canvas.Top, Opacity and the child transforms, all offset by the same delay. Random
 * values come from BirdBetween and the shared _birdRandom. When a flight's opacity track
 * completes, FlyBird is handed the same canvas with a fresh random delay, so the creature can be
 * sent out again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using IslandGolf.Services;

namespace IslandGolf;

public partial class GameWindow
{
    // A bat flits between random points of the sky with a fluttering wing-sweep.
    private static Canvas MakeBat()
    {
        // The TransformGroup doubles the bat's size and keeps its RotateTransform at index 1;
        // FlitBat reaches that rotation by position, so the order of these children must not
        // change.
        Canvas bat = new Canvas
        {
            Opacity = 0,
            Tag = "Bat",
            RenderTransform = new TransformGroup { Children = { new ScaleTransform(2, 2), new RotateTransform() } },
        };
        var ink = new SolidColorBrush(Color.FromRgb(12, 12, 20));
        var edge = new SolidColorBrush(Color.FromArgb(192, 138, 154, 192));
        // The wings must stay the first child and keep their own ScaleTransform, because FlitBat
        // casts Children[0].RenderTransform to a ScaleTransform to make them flap.
        bat.Children.Add(new Path
        {
            Data = BatWings, Fill = ink, Stroke = edge, StrokeThickness = 0.5, StrokeLineJoin = PenLineJoin.Round,
            RenderTransform = new ScaleTransform(1, 1),
        });
        // The body is added after the wings, so it draws on top of them and does not flap.
        bat.Children.Add(new Path { Data = BatBody, Fill = ink, Stroke = edge, StrokeThickness = 0.4 });
        return bat;
    }

    /// <summary>
    /// Each call plans one flight: it starts at least 80 units inside the view's edges, then makes
    /// 8 to 13 hops, since Next(8, 14) excludes 14.
    /// </summary>
    private void FlitBat(Canvas bat, TimeSpan delay, Rect view)
    {
        static TimeSpan At(double seconds) => TimeSpan.FromSeconds(seconds);
        Point from = new Point(BirdBetween(view.Left + 80, view.Right - 80),
            BirdBetween(view.Top + 80, view.Bottom - 80));
        double angle = BirdBetween(0, 360);
        // Next(3) returns 0, 1 or 2, so one flight in three squeaks, between 0.6 and 2 seconds
        // after the flight begins.
        if (_birdRandom.Next(3) == 0)
        {
            BackdropSound("Night", SoundEffects.Kind.BatSqueak,
                delay + At(BirdBetween(0.6, 2)), 0.2);
        }
        // All tracks share BeginTime = delay, so every key time below counts from the start of the
        // flight, not from now.
        var posX = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        var posY = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        var turn = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        posX.KeyFrames.Add(new LinearDoubleKeyFrame(from.X, KeyTime.FromTimeSpan(At(0))));
        posY.KeyFrames.Add(new LinearDoubleKeyFrame(from.Y, KeyTime.FromTimeSpan(At(0))));
        turn.KeyFrames.Add(new LinearDoubleKeyFrame(angle, KeyTime.FromTimeSpan(At(0))));
        double seconds = 0;
        int hops = _birdRandom.Next(8, 14);
        for (int hop = 0; hop < hops; hop++)
        {
            // Banking through random turns, flipping round when a hop would
            // leave the view.
            angle += BirdBetween(-110, 110);
            // The angle is in degrees, measured clockwise from straight up in the y-down screen
            // space, which matches RotateTransform. For example, 0° gives (0, -1), up, and 90°
            // gives (1, 0), right.
            Vector forward = new Vector(Math.Sin(angle * Math.PI / 180), -Math.Cos(angle * Math.PI / 180));
            Point target = from + forward * BirdBetween(30, 80);
            if (!view.Contains(target))
            {
                target = from - forward * BirdBetween(30, 80);
                // Adding 180 keeps the drawn rotation in step with the reversed heading. Angles
                // can grow past 360, and the linear turn key simply sweeps through the larger
                // values.
                angle += 180;
            }
            double hopTime = BirdBetween(0.3, 0.55);
            // The turn key lands 0.08 s into the hop, before seconds advances, so the bat swings
            // round early and then covers the distance.
            turn.KeyFrames.Add(new LinearDoubleKeyFrame(angle, KeyTime.FromTimeSpan(At(seconds + 0.08))));
            seconds += hopTime;
            // This KeySpline eases each hop in and out, so the bat speeds up and slows down
            // between points.
            posX.KeyFrames.Add(new SplineDoubleKeyFrame(target.X, KeyTime.FromTimeSpan(At(seconds)), new KeySpline(0.3, 0.1, 0.7, 0.9)));
            posY.KeyFrames.Add(new SplineDoubleKeyFrame(target.Y, KeyTime.FromTimeSpan(At(seconds)), new KeySpline(0.3, 0.1, 0.7, 0.9)));
            from = target;
        }
        // The bat fades in over the first 0.5 s and out over the last 0.5 s. The shortest flight
        // is 8 × 0.3 = 2.4 s, so the key at seconds - 0.5 always falls after the one at 0.5.
        var opacity = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        opacity.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(At(0))));
        opacity.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(At(0.5))));
        opacity.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(At(seconds - 0.5))));
        opacity.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(At(seconds))));
        // This track ends at the same time as the position tracks, so the next flight is queued
        // only once the bat has vanished, after a further 1 to 6 s.
        opacity.Completed += (_, _) => FlyBird(bat, At(BirdBetween(1, 6)));

        bat.BeginAnimation(Canvas.LeftProperty, posX);
        bat.BeginAnimation(Canvas.TopProperty, posY);
        ((RotateTransform)((TransformGroup)bat.RenderTransform).Children[1]).BeginAnimation(RotateTransform.AngleProperty, turn);
        bat.BeginAnimation(OpacityProperty, opacity);

        // The wings beat the whole flight long.
        var flap = new DoubleAnimation(1.0, 0.45, At(0.09)) { BeginTime = delay, AutoReverse = true, RepeatBehavior = new RepeatBehavior(At(seconds)) };
        ((ScaleTransform)bat.Children[0].RenderTransform).BeginAnimation(ScaleTransform.ScaleXProperty, flap);
    }

    // A firefly: a warm speck with a green translucent aura, drifting in slow
    // curving glides and flashing now and then.
    private static Canvas MakeFirefly()
    {
        // Each ellipse is shifted by half its size, so the firefly's Left/Top point is the centre
        // of both the aura and the speck.
        Canvas bug = new Canvas { Opacity = 0, Tag = "Firefly" };
        bug.Children.Add(new Ellipse
        {
            Width = 18, Height = 18,
            Fill = new RadialGradientBrush(Color.FromArgb(144, 200, 255, 80), Color.FromArgb(0, 160, 255, 48)),
            RenderTransform = new TranslateTransform(-9, -9),
        });
        bug.Children.Add(new Ellipse
        {
            Width = 3.4, Height = 3.4,
            Fill = new SolidColorBrush(Color.FromRgb(244, 255, 176)),
            RenderTransform = new TranslateTransform(-1.7, -1.7),
        });
        return bug;
    }

    /// <summary>
    /// A drift starts at least 40 units inside the edges and makes 4 to 7 moves. Each move goes up
    /// to ±45 on each axis and takes 1.5 to 3 s.
    /// </summary>
    private void DriftFirefly(Canvas bug, TimeSpan delay, Rect view)
    {
        Point here = new Point(BirdBetween(view.Left + 40, view.Right - 40),
            BirdBetween(view.Top + 40, view.Bottom - 40));
        var posX = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        var posY = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        posX.KeyFrames.Add(new LinearDoubleKeyFrame(here.X, KeyTime.FromTimeSpan(Seconds(0))));
        posY.KeyFrames.Add(new LinearDoubleKeyFrame(here.Y, KeyTime.FromTimeSpan(Seconds(0))));
        double seconds = 0;
        for (int drift = _birdRandom.Next(4, 8); drift > 0; drift--)
        {
            Point target = here + new Vector(BirdBetween(-45, 45), BirdBetween(-45, 45));
            // Targets are kept 20 units inside the view. Math.Clamp throws when its minimum
            // exceeds its maximum, so the view must be at least 40 wide and 40 high.
            target = new Point(Math.Clamp(target.X, view.Left + 20, view.Right - 20),
                Math.Clamp(target.Y, view.Top + 20, view.Bottom - 20));
            seconds += BirdBetween(1.5, 3.0);
            posX.KeyFrames.Add(new SplineDoubleKeyFrame(target.X, KeyTime.FromTimeSpan(Seconds(seconds)), new KeySpline(0.4, 0, 0.6, 1)));
            posY.KeyFrames.Add(new SplineDoubleKeyFrame(target.Y, KeyTime.FromTimeSpan(Seconds(seconds)), new KeySpline(0.4, 0, 0.6, 1)));
            here = target;
        }
        var blink = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        blink.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(Seconds(0))));
        double at = BirdBetween(0.2, 1.5);
        // Flashes are scheduled only while one can start a second or more before the drift ends.
        // Worked example: at = 0.5 and flash = 1.0 give keys at 0.5, 0.7, 0.95, 1.15 and 1.5. The
        // one-in-three echo then starts at 1.65, lasts 0.7 and ends at 2.35, before a 1.5 to 3.5 s
        // pause.
        while (at < seconds - 1.0)
        {
            double flash = BirdBetween(0.6, 1.1);
            FlashTwice(at, flash);
            at += flash;
            if (_birdRandom.Next(3) == 0)
            {
                FlashTwice(at + 0.15, flash * 0.7);
                at += 0.15 + flash * 0.7;
            }
            at += BirdBetween(1.5, 3.5);
        }
        // The last dark key sits at whichever is later, the end of the drift or the last flash
        // key. A flash begun near the cutoff can run past seconds, and this keeps it from being
        // clipped. When no flash fits, the track ends with the drift.
        blink.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(Seconds(Math.Max(seconds,
            blink.KeyFrames[blink.KeyFrames.Count - 1].KeyTime.TimeSpan.TotalSeconds)))));
        // The blink track ends no earlier than the drift, so the firefly is resent only after both
        // its movement and its flashing have finished.
        blink.Completed += (_, _) => FlyBird(bug, Seconds(BirdBetween(0.5, 4)));

        bug.BeginAnimation(Canvas.LeftProperty, posX);
        bug.BeginAnimation(Canvas.TopProperty, posY);
        bug.BeginAnimation(OpacityProperty, blink);

        // Two quick flashes within the given time, dark before, between and after
        void FlashTwice(double at, double flash)
        {
            // The flash splits as follows: light at 20 % of its length, dark at 45 %, light at 65
            // %, dark at 100 %. With flash = 1.0 starting at 0, that is 0.2, 0.45, 0.65 and 1.0.
            blink.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(Seconds(at))));
            blink.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(Seconds(at + flash * 0.2))));
            blink.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(Seconds(at + flash * 0.45))));
            blink.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(Seconds(at + flash * 0.65))));
            blink.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(Seconds(at + flash))));
        }
    }

    // A satellite: a pale speck with a frosty aura crossing the sky in a
    // straight line, entering from one edge and leaving by another.
    private static Canvas MakeSatellite()
    {
        Canvas satellite = new Canvas { Opacity = 0, Tag = "Satellite" };
        // The outer canvas moves while this inner canvas carries the flare scale. The dots are
        // centred on its origin, so the flare swells around the satellite's centre.
        var body = new Canvas { RenderTransform = new ScaleTransform(1, 1) };
        body.Children.Add(new Ellipse
        {
            Width = 10, Height = 10,
            Fill = new RadialGradientBrush(Color.FromArgb(112, 232, 240, 255), Color.FromArgb(0, 192, 208, 255)),
            RenderTransform = new TranslateTransform(-5, -5),
        });
        body.Children.Add(new Ellipse
        {
            Width = 3, Height = 3,
            Fill = new SolidColorBrush(Color.FromRgb(244, 246, 255)),
            RenderTransform = new TranslateTransform(-1.5, -1.5),
        });
        satellite.Children.Add(body);
        return satellite;
    }

    private void CrossSatellite(Canvas satellite, TimeSpan delay, Rect view)
    {
        static TimeSpan At(double seconds) => TimeSpan.FromSeconds(seconds);
        // The heading is drawn in radians, and the crossing passes through a point in the middle
        // 60 % of the view.
        double heading = BirdBetween(0, Math.PI * 2);
        Vector along = new Vector(Math.Cos(heading), Math.Sin(heading));
        Point through = new Point(view.Left + view.Width * BirdBetween(0.2, 0.8),
            view.Top + view.Height * BirdBetween(0.2, 0.8));
        // Stepping one view diagonal each way from an interior point lands outside the view, since
        // no in-view point is that far away. For an 800×600 view the reach is 1000.
        double reach = Math.Sqrt(view.Width * view.Width + view.Height * view.Height);
        Point enter = through - along * reach;
        Point exit = through + along * reach;
        // The crossing runs at constant speed and takes 60 to 90 s.
        TimeSpan duration = TimeSpan.FromSeconds(BirdBetween(60, 90));
        satellite.BeginAnimation(Canvas.LeftProperty,
            new DoubleAnimation(enter.X, exit.X, duration) { BeginTime = delay });
        satellite.BeginAnimation(Canvas.TopProperty,
            new DoubleAnimation(enter.Y, exit.Y, duration) { BeginTime = delay });
        // Opacity holds at 0.85 for the whole pass, then drops to 0 in 0.1 s once the satellite is
        // past the edge. After that, FlyBird waits 15 to 45 s before the next pass.
        var opacity = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        opacity.KeyFrames.Add(new LinearDoubleKeyFrame(0.85, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        opacity.KeyFrames.Add(new LinearDoubleKeyFrame(0.85, KeyTime.FromTimeSpan(duration)));
        opacity.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(duration + TimeSpan.FromSeconds(0.1))));
        opacity.Completed += (_, _) => FlyBird(satellite, At(BirdBetween(15, 45)));
        satellite.BeginAnimation(OpacityProperty, opacity);

        // One pass in three swells up briefly somewhere along the way.
        var swell = (ScaleTransform)((Canvas)satellite.Children[0]).RenderTransform;
        // Without a flare, the track holds a single key at scale 1. With one, the satellite grows
        // threefold over 1 s and shrinks back over 1.2 s, starting somewhere between 30 % and 70 %
        // of the crossing.
        var flare = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        flare.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        if (_birdRandom.Next(3) == 0)
        {
            double at = duration.TotalSeconds * BirdBetween(0.3, 0.7);
            flare.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(At(at))));
            flare.KeyFrames.Add(new EasingDoubleKeyFrame(3, KeyTime.FromTimeSpan(At(at + 1)),
                new SineEase { EasingMode = EasingMode.EaseInOut }));
            flare.KeyFrames.Add(new EasingDoubleKeyFrame(1, KeyTime.FromTimeSpan(At(at + 2.2)),
                new SineEase { EasingMode = EasingMode.EaseInOut }));
        }
        swell.BeginAnimation(ScaleTransform.ScaleXProperty, flare);
        // A copy of the same keyframes drives ScaleY, so both axes swell together.
        swell.BeginAnimation(ScaleTransform.ScaleYProperty, flare.Clone());
    }

    // A shooting star: a fragile trail fading behind a hot head.
    private static Canvas MakeShootingStar()
    {
        // The tail triangle points along negative x from the origin, 160 long and 3.2 wide at the
        // head. Its gradient runs from transparent at the far end to opaque white at the head.
        Canvas star = new Canvas { Opacity = 0, Tag = "Star", RenderTransform = new RotateTransform() };
        var tail = new LinearGradientBrush { StartPoint = new Point(0, 0.5), EndPoint = new Point(1, 0.5) };
        tail.GradientStops.Add(new GradientStop(Color.FromArgb(0, 200, 216, 255), 0));
        tail.GradientStops.Add(new GradientStop(Color.FromArgb(144, 216, 228, 255), 0.7));
        tail.GradientStops.Add(new GradientStop(Color.FromArgb(255, 255, 255, 255), 1));
        star.Children.Add(new Path
        {
            Data = Geometry.Parse("M-160,0 L0,-1.6 L0,1.6 Z"),
            Fill = tail,
            RenderTransform = new ScaleTransform(1, 1),
        });
        // The aura and the white core are both centred on the origin, which is the wide end of the
        // tail triangle.
        star.Children.Add(new Ellipse
        {
            Width = 14, Height = 14,
            Fill = new RadialGradientBrush(Color.FromArgb(144, 224, 234, 255), Color.FromArgb(0, 192, 208, 255)),
            RenderTransform = new TranslateTransform(-7, -7),
        });
        star.Children.Add(new Ellipse
        {
            Width = 4, Height = 4, Fill = Brushes.White,
            RenderTransform = new TranslateTransform(-2, -2),
        });
        return star;
    }
}

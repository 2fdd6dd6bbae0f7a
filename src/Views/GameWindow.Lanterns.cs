/*
 * Builds and animates glowing props on a canvas. MakeLantern assembles a lantern canvas whose
 * child order Flicker depends on. Flicker and Claw each move their canvas to a spot from
 * OpenGround, run a timed show, and reschedule themselves from the animation's Completed event, so
 * each loops until HauntedHere fails. When no spot is open they wait four seconds and try again.
 * Guttering, MoonShadow and LanternLight supply a looping flicker, a sheared shadow shape and a
 * centred glow.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Color = System.Windows.Media.Color;
using Path = System.Windows.Shapes.Path;
using Point = System.Windows.Point;

namespace IslandGolf;

public partial class GameWindow : Window
{
    /// <summary>
    /// Claw expects this child order in spot: an Ellipse, then a Canvas whose RenderTransform is a
    /// TransformGroup of a ScaleTransform and a RotateTransform and whose third child is a Path
    /// with a ScaleTransform, then Ellipses from index 2 on. The timings below are seconds after
    /// delay.
    /// </summary>
    private void Claw(Canvas spot, TimeSpan delay)
    {
        // Returning here ends the loop, because no animation is started that could call Claw
        // again.
        if (!HauntedHere(spot, HauntedLayer)) { return; }

        Ellipse owl = (Ellipse)spot.Children[0];
        Canvas claw = (Canvas)spot.Children[1];
        if (OpenGround(GhostGap) is not { } at)
        {
            // An opacity animation from 0 to 0 changes nothing visible; it acts as a four-second
            // timer after delay, and its Completed retries with no further delay.
            DoubleAnimation linger = new(0, 0, TimeSpan.FromSeconds(4)) { BeginTime = delay };
            linger.Completed += (_, _) => Claw(spot, TimeSpan.Zero);
            owl.BeginAnimation(OpacityProperty, linger);
            return;
        }
        Canvas.SetLeft(spot, at.X);
        Canvas.SetTop(spot, at.Y);

        TransformCollection clawForms = ((TransformGroup)claw.RenderTransform).Children;
        ((RotateTransform)clawForms[1]).Angle = Between(0, 360); // where it begins to turn

        // BackEase with amplitude 0.5 overshoots past 1 before settling, so the ellipse pops in
        // over 0.6 s; the clone gives ScaleY its own timeline.
        DoubleAnimation perch = new(0, 1, TimeSpan.FromSeconds(0.6)) { BeginTime = delay, EasingFunction = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.5 } };
        ScaleTransform scale = (ScaleTransform)owl.RenderTransform;
        scale.BeginAnimation(ScaleTransform.ScaleXProperty, perch);
        scale.BeginAnimation(ScaleTransform.ScaleYProperty, perch.Clone());

        // Opacity holds 1 until 5 s and fades to 0 by 8 s. Completed schedules the next run 10 to
        // 30 s later; a draw of 0.25 gives 10 + 0.25 × 20 = 15 s.
        DoubleAnimationUsingKeyFrames ownLight = new() { BeginTime = delay };
        ownLight.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        ownLight.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(5))));
        ownLight.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(8))));
        ownLight.Completed += (_, _) => Claw(spot, TimeSpan.FromSeconds(Between(10, 30)));
        owl.BeginAnimation(OpacityProperty, ownLight);

        // Each child from index 2 on is flung 0.3 s after delay. The cosine and sine of a random
        // angle give a unit vector, which is scaled by a speed drawn between 12 and DeerSpeed; an
        // angle of π/2 points straight along +Y.
        for (int tuft = 2; tuft < spot.Children.Count; tuft++)
        {
            double curve = Between(0, Math.PI * 2);
            Fling((Ellipse)spot.Children[tuft], After(0.3), new Vector(Math.Cos(curve), Math.Sin(curve)) * Between(12.0, DeerSpeed), TimeSpan.FromSeconds(0.5));
        }

        // The head scale reaches 0 at 0.4 s and overshoots up to 1.2 by 1.2 s. It holds until 3.6
        // s, then shrinks to 0 by 4.4 s, the same window headLight uses.
        DoubleAnimationUsingKeyFrames bounce = new() { BeginTime = delay };
        bounce.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.4))));
        bounce.KeyFrames.Add(new EasingDoubleKeyFrame(1.2, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1.2)), new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.4 }));
        bounce.KeyFrames.Add(new LinearDoubleKeyFrame(1.2, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(3.6))));
        bounce.KeyFrames.Add(new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(4.4)), new QuadraticEase { EasingMode = EasingMode.EaseIn }));
        ScaleTransform headForm = (ScaleTransform)clawForms[0];
        headForm.BeginAnimation(ScaleTransform.ScaleXProperty, bounce);
        headForm.BeginAnimation(ScaleTransform.ScaleYProperty, bounce.Clone());
        // Discrete frames make the claw canvas opaque at 0.4 s and hide it at 4.4 s, in step with
        // the head scale.
        DoubleAnimationUsingKeyFrames headLight = new() { BeginTime = delay };
        headLight.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.4))));
        headLight.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(4.4))));
        claw.BeginAnimation(OpacityProperty, headLight);

        // The Path's scale rises to 1 by BarrelSize seconds, then pulses twice. Each pulse drops
        // to 0.45 at 1.9 s and at 2.5 s, and returns to 1 0.35 s later, at 2.25 s and 2.85 s.
        DoubleAnimationUsingKeyFrames ghostLight = new() { BeginTime = delay };
        ghostLight.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(BarrelSize))));
        foreach (double march in new[] { 1.9d, 2.5d })
        {
            ghostLight.KeyFrames.Add(new EasingDoubleKeyFrame(0.45, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(march)), new QuadraticEase()));
            ghostLight.KeyFrames.Add(new EasingDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(march + 0.35)), new QuadraticEase()));
        }
        // Limits this timeline to MarchSteps frames per second.
        Timeline.SetDesiredFrameRate(ghostLight, MarchSteps);
        ScaleTransform ghostForm = (ScaleTransform)((Path)claw.Children[2]).RenderTransform;
        ghostForm.BeginAnimation(ScaleTransform.ScaleYProperty, ghostLight);
        ghostForm.BeginAnimation(ScaleTransform.ScaleXProperty, ghostLight.Clone());

        double Between(double low, double high) => low + _birdRandom.NextDouble() * (high - low);
        // Offsets are measured from delay, so the flung tufts start 0.3 s after the other
        // animations begin.
        TimeSpan After(double seconds) => delay + TimeSpan.FromSeconds(seconds);
    }

    /// <summary>
    /// Child 0 is the glow ellipse and child 1 the scaled canvas, whose last child is the flame
    /// path. Flicker relies on both indexes. The lantern starts invisible until Flicker fades it
    /// in.
    /// </summary>
    private Canvas MakeLantern()
    {
        Canvas lantern = new() { Opacity = 0 };
        // The 90×70 glow is shifted by (-45, -32), so its centre sits 3 units below the canvas
        // origin.
        lantern.Children.Add(new Ellipse
        {
            Width = 90, Height = 70,
            Fill = new RadialGradientBrush(Color.FromArgb(96, 255, 144, 32), Color.FromArgb(0, 255, 112, 16)),
            RenderTransform = new TranslateTransform(-45, -32)
        });
        // Each lantern gets its own scale: AirlinerSize plus up to 0.4.
        double flockSize = AirlinerSize + _birdRandom.NextDouble() * 0.4;
        Canvas bird = new() { RenderTransform = new ScaleTransform(flockSize, flockSize) };
        bird.Children.Add(new Ellipse { Width = 24, Height = 9, Fill = Frozen(Color.FromArgb(96, 0, 0, 0)), RenderTransform = new TranslateTransform(-16, 6) });
        RadialGradientBrush body = new(Color.FromRgb(255, 154, 48), Color.FromRgb(192, 80, 16)) { GradientOrigin = new Point(0.4, 0.35) };
        SolidColorBrush edge = Frozen(Color.FromRgb(154, 64, 12));
        // Three overlapping lobes, each 18 high, share one brush and stroke. The side lobes span
        // -11 to -1 and 1 to 11. The widest lobe spans -6 to 6 and is added last, so it draws over
        // the other two.
        foreach ((double bodyX, double bodyWidth) in new[] { (-11d, 10d), (1d, 10d), (-6d, 12d) })
        {
            bird.Children.Add(new Ellipse { Width = bodyWidth, Height = 18, Fill = body, Stroke = edge, StrokeThickness = 0.8, RenderTransform = new TranslateTransform(bodyX, -9) });
        }
        bird.Children.Add(new Path { Data = Geometry.Parse("M0,-9 C0,-12 1,-14 3,-15"), Stroke = Frozen(Color.FromRgb(74, 106, 42)), StrokeThickness = 2.4, StrokeStartLineCap = PenLineCap.Round });
        // The flame must stay the last child added to this canvas, because Flicker animates
        // flock[Count - 1].
        Path flame = new() { Data = Geometry.Parse("M-6,-4 L-3,-1 L-6,0 Z M6,-4 L3,-1 L6,0 Z M-1,0 L0,-2 L1,0 Z M-7,3 L-4,5 L-2,3 L0,5.5 L2,3 L4,5 L7,3 L4,7.5 L-4,7.5 Z"), Fill = Frozen(Color.FromRgb(255, 232, 112)) };
        bird.Children.Add(flame);
        lantern.Children.Add(bird);
        return lantern;
    }

    /// <summary>
    /// Flicker expects the layout built by MakeLantern. It shows the lantern for passTime seconds,
    /// then reschedules itself 5 to 20 s later. The guard and the no-spot retry work as in Claw.
    /// </summary>
    private void Flicker(Canvas lantern, TimeSpan delay)
    {
        if (!HauntedHere(lantern, HauntedLayer)) { return; }
        if (OpenGround(GhostGap) is not { } at)
        {
            DoubleAnimation linger = new(0, 0, TimeSpan.FromSeconds(4)) { BeginTime = delay };
            linger.Completed += (_, _) => Flicker(lantern, TimeSpan.Zero);
            lantern.BeginAnimation(OpacityProperty, linger);
            return;
        }
        Canvas.SetLeft(lantern, at.X);
        Canvas.SetTop(lantern, at.Y);

        // The show fades in over 2 s and out over the last 2 s, so passTime must be at least 4 to
        // keep the key times in order. With passTime 10, full opacity holds from 2 s to 8 s.
        double passTime = BirdBetween(GhostGap, BarrelSpeed);
        DoubleAnimationUsingKeyFrames show = new() { BeginTime = delay };
        show.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        show.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(2))));
        show.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(passTime - 2))));
        show.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(passTime))));
        show.Completed += (_, _) => Flicker(lantern, TimeSpan.FromSeconds(BirdBetween(5, 20)));
        lantern.BeginAnimation(OpacityProperty, show);
        // One Guttering timeline drives the glow and a clone drives the flame, so both use the
        // same random values and flicker in step.
        DoubleAnimationUsingKeyFrames guttering = Guttering();
        lantern.Children[0].BeginAnimation(OpacityProperty, guttering);
        // the flock's flame gutters too (the last child; its body's strokes stay solid)
        UIElementCollection flock = ((Canvas)lantern.Children[1]).Children;
        flock[flock.Count - 1].BeginAnimation(OpacityProperty, guttering.Clone());
    }

    private DoubleAnimationUsingKeyFrames Guttering()
    {
        // Builds one looping cycle of MarchSteps random opacities between 0.55 and 1, spaced 0.08
        // to 0.22 s apart. MarchSteps must be at least 1, because the closing frame reads
        // KeyFrames[0].
        DoubleAnimationUsingKeyFrames animation = new() { RepeatBehavior = RepeatBehavior.Forever };
        DoubleAnimationUsingKeyFrames frames = animation;
        double at = 0;
        for (int step = 0; step < MarchSteps; step++)
        {
            frames.KeyFrames.Add(new LinearDoubleKeyFrame(0.55 + _birdRandom.NextDouble() * 0.45, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(at))));
            at += 0.08 + _birdRandom.NextDouble() * 0.14;
        }
        // Ending on the first value at the cycle's total time makes the forever repeat seamless.
        // For example, steps at 0, 0.1 and 0.25 s with a last gap of 0.15 s close at 0.4 s on the
        // first value.
        frames.KeyFrames.Add(new LinearDoubleKeyFrame(((LinearDoubleKeyFrame)frames.KeyFrames[0]).Value, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(at))));
        // Limits the flicker to 12 updates per second.
        Timeline.SetDesiredFrameRate(animation, 12);
        return animation;
    }

    /// <summary>
    /// The side string is parsed as path markup. The shape is sheared by the matrix first, then by
    /// each transform in then, in order.
    /// </summary>
    private static System.Windows.Shapes.Path MoonShadow(string side, params Transform[] then)
    {
        // The matrix maps (x, y) to (x - 1.9·ShadowWay.X·y, -1.9·ShadowWay.Y·y). Points on y = 0
        // keep their place, while a point 10 units up at (0, -10) lands at 19 × ShadowWay, so the
        // shape's height is cast along ShadowWay.
        MatrixTransform cast = new(new Matrix(1, 0, -HauntedSurface.ShadowWay.X * 1.9, -HauntedSurface.ShadowWay.Y * 1.9, 0, 0));
        TransformGroup group = new() { Children = { cast } };
        foreach (Transform step in then) { group.Children.Add(step); }
        return new System.Windows.Shapes.Path
        {
            Data = Geometry.Parse(side),
            Fill = Frozen(Color.FromArgb(144, 4, 4, 8)),
            RenderTransform = group
        };
    }

    /// <summary>
    /// Translating by half the size centres the glow on the origin; a size of 60 spans -30 to 30 on
    /// both axes.
    /// </summary>
    private static Ellipse LanternLight(double size) => new()
    {
        Width = size, Height = size,
        Fill = new RadialGradientBrush(Color.FromArgb(88, 255, 176, 64), Color.FromArgb(0, 255, 144, 32)),
        RenderTransform = new TranslateTransform(-size / 2, -size / 2)
    };
}

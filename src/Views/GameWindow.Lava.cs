/*
 * Runs the looping lava effects: bubbles that swell and pop, fountains that erupt and embers that
 * rise, plus builders for the fountain and dragon visuals. PopBubble, Erupt and DriftEmber each
 * start WPF animations on an element. From the Completed event of one of those animations, each
 * queues itself again on the dispatcher with a new delay. Each element therefore cycles until
 * _lavaAlive is false or the element is no longer a child of LavaLayer. Child order matters: child
 * 0 is read as the main shape, and later children are particles moved through Fling.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using IslandGolf.Services;
using WpfPoint = System.Windows.Point;

namespace IslandGolf;

public partial class GameWindow : Window
{
    /// <summary>
    /// Expects child 0 to be an Ellipse with a ScaleTransform and later children to be Ellipses
    /// with a TranslateTransform. An optional last Ellipse tagged "Ring" must also carry a
    /// ScaleTransform. The casts throw if the bubble was built any other way.
    /// </summary>
    private void PopBubble(Canvas bubble, TimeSpan delay)
    {
        static TimeSpan At(double seconds) => TimeSpan.FromSeconds(seconds);
        // This guard is what ends the loop: once the layer is shut down or the bubble is detached,
        // nothing is rescheduled.
        if (!_lavaAlive || !ReferenceEquals(bubble.Parent, LavaLayer)) { return; }

        var bead = (Ellipse)bubble.Children[0];
        WpfPoint? at = OpenGround(30);
        // With no open ground, an animation holds the bead's opacity at 0 for 3 seconds and then
        // retries with no extra delay, so the bubble stays hidden while it waits for space.
        if (!at.HasValue)
        {
            var resting = new System.Windows.Media.Animation.DoubleAnimation(0, 0, TimeSpan.FromSeconds(3)) { BeginTime = delay };
            // The retry is queued on the dispatcher rather than run inside the Completed handler.
            // The guard is checked again when it runs, because the layer may have been torn down
            // in between.
            resting.Completed += (_, _) => { if (_lavaAlive && ReferenceEquals(bubble.Parent, LavaLayer)) { _ = bubble.Dispatcher.BeginInvoke(new Action(() => { if (_lavaAlive && ReferenceEquals(bubble.Parent, LavaLayer)) { PopBubble(bubble, TimeSpan.Zero); } })); } };
            bead.BeginAnimation(OpacityProperty, resting);
            return;
        }
        Canvas.SetLeft(bubble, at.Value.X);
        Canvas.SetTop(bubble, at.Value.Y);

        double longest = BirdBetween(0.6, 1.3);
        double crest = BirdBetween(0.9, 1.8);
        // Example: if longest is 1.0 and crest is 1.2, then burst is 1.32 s. The bead scales from
        // 0.2 at the start to 1.0 at 1.2 s, then to 1.3 at 1.32 s.
        double burst = crest + 0.12;
        bool swamp = _lavaFor == "Swamp";
        if (_birdRandom.Next(2) == 0)
        {
            // The sound plays on half of the pops, 0.16 s before the burst. Math.Max keeps that
            // offset from going negative.
            BackdropSound(_lavaFor, SoundEffects.Kind.Blorp, delay + TimeSpan.FromSeconds(Math.Max(0, burst - 0.16)), 0.25);
        }
        var rise = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames { BeginTime = delay };
        rise.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(0.2 * longest, System.Windows.Media.Animation.KeyTime.FromTimeSpan(At(0))));
        rise.KeyFrames.Add(new System.Windows.Media.Animation.EasingDoubleKeyFrame(longest, System.Windows.Media.Animation.KeyTime.FromTimeSpan(At(crest)), new System.Windows.Media.Animation.QuadraticEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut }));
        rise.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(longest * 1.3, System.Windows.Media.Animation.KeyTime.FromTimeSpan(At(burst))));
        var fade = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames { BeginTime = delay };
        fade.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(0.9, System.Windows.Media.Animation.KeyTime.FromTimeSpan(At(0))));
        // Opacity holds at 0.9 until the crest, then drops to 0 in the last 0.12 s, while the bead
        // makes its final 1.3x stretch.
        fade.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(0.9, System.Windows.Media.Animation.KeyTime.FromTimeSpan(At(crest))));
        fade.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(0, System.Windows.Media.Animation.KeyTime.FromTimeSpan(At(burst))));
        // The next pop of this same bubble is queued 0.3 to 2 seconds after this one fades, with
        // the same double guard.
        fade.Completed += (_, _) => { if (_lavaAlive && ReferenceEquals(bubble.Parent, LavaLayer)) { _ = bubble.Dispatcher.BeginInvoke(new Action(() => { if (_lavaAlive && ReferenceEquals(bubble.Parent, LavaLayer)) { PopBubble(bubble, TimeSpan.FromSeconds(BirdBetween(0.3, 2))); } })); } };

        var squeeze = (ScaleTransform)bead.RenderTransform;
        squeeze.BeginAnimation(ScaleTransform.ScaleXProperty, rise);
        squeeze.BeginAnimation(ScaleTransform.ScaleYProperty, rise.Clone());
        bead.BeginAnimation(OpacityProperty, fade);

        for (int i = 1; i < bubble.Children.Count; i++)
        {
            var spark = (Ellipse)bubble.Children[i];
            // The ring is skipped here because it is animated separately below.
            if (spark.Tag is "Ring") { continue; }

            double heading = BirdBetween(0, 2 * Math.PI);
            // Each spark gets an angle from 0 to 2π and a distance scaled by longest. Example: in
            // a swamp with longest 1.0 it travels 10 to 20 px. Outside a swamp with longest 1.3 it
            // travels 20.8 to 44.2 px.
            var scatter = new Vector(Math.Cos(heading), Math.Sin(heading))
                * (swamp ? BirdBetween(10, 20) : BirdBetween(16, 34)) * longest;
            // Sparks are released at the crest, not at the start, so they fly out as the bead
            // bursts.
            Fling(spark, delay + At(crest), scatter, At(0.5));
        }

        // The ring is only animated when the last child is an Ellipse tagged "Ring".
        if (bubble.Children[^1] is Ellipse { Tag: "Ring" } ring)
        {
            // Starting at the crest, the ring grows from 0.5x to 2.2x of longest over 1.4 s. With
            // longest 1.0 that is 0.5 to 2.2, while its opacity falls from 0.9 to 0.
            var swell = new System.Windows.Media.Animation.DoubleAnimation(0.5 * longest, 2.2 * longest, TimeSpan.FromSeconds(1.4))
            {
                BeginTime = delay + At(crest),
                EasingFunction = new System.Windows.Media.Animation.QuadraticEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut }
            };
            var mark = (ScaleTransform)ring.RenderTransform;
            mark.BeginAnimation(ScaleTransform.ScaleXProperty, swell);
            mark.BeginAnimation(ScaleTransform.ScaleYProperty, swell.Clone());
            var dim = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames { BeginTime = delay + At(crest) };
            dim.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(0.9, System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.Zero)));
            dim.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(0, System.Windows.Media.Animation.KeyTime.FromTimeSpan(At(1.4))));
            ring.BeginAnimation(OpacityProperty, dim);
        }
    }

    /// <summary>Gives a particle a velocity: lobs it to <paramref name="to"/> (relative to its
    /// starting position), fading out.</summary>
    private static void Fling(Ellipse spark, TimeSpan from, Vector to, TimeSpan time)
    {
        // The start offset of minus half the width and height centres the particle on its parent's
        // origin, and the end adds the vector to. Example: width 3.4 starts at -1.7 and with to.X
        // 20 ends at 18.3.
        var drift = (TranslateTransform)spark.RenderTransform;
        var ease = new System.Windows.Media.Animation.QuadraticEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut };
        drift.BeginAnimation(TranslateTransform.XProperty, new System.Windows.Media.Animation.DoubleAnimation(-spark.Width / 2, to.X - spark.Width / 2, time) { BeginTime = from, EasingFunction = ease });
        drift.BeginAnimation(TranslateTransform.YProperty, new System.Windows.Media.Animation.DoubleAnimation(-spark.Height / 2, to.Y - spark.Height / 2, time) { BeginTime = from, EasingFunction = ease });
        // Opacity falls from 1 to 0 over the same duration, so the particle vanishes as it reaches
        // the end of its path.
        var dim = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames { BeginTime = from };
        dim.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(1, System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.Zero)));
        dim.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(0, System.Windows.Media.Animation.KeyTime.FromTimeSpan(time)));
        spark.BeginAnimation(OpacityProperty, dim);
    }

    /// <summary>
    /// Erupt relies on this layout: child 0 is the flare, followed by 12 Spark(3.4) particles.
    /// </summary>
    private static Canvas MakeFountain()
    {
        var fountain = new Canvas();
        var flare = new Ellipse { Width = 30.0, Height = 30.0, Opacity = 0 };
        flare.Fill = new System.Windows.Media.RadialGradientBrush(System.Windows.Media.Color.FromRgb(0xFF, 0xF0, 0x90), System.Windows.Media.Color.FromArgb(0x00, 0xFF, 0x50, 0x10))
        {
            GradientStops = { new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromRgb(0xFF, 0xF0, 0x90), 0.0), new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromRgb(0xFF, 0x90, 0x20), 0.5), new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromArgb(0x00, 0xFF, 0x50, 0x10), 1.0) }
        };
        // The flare starts scaled to 0 around its centre (15, 15) and at opacity 0, hidden until
        // Erupt animates it. The -15 offsets centre it on the canvas origin.
        flare.RenderTransform = new ScaleTransform(0, 0, 15, 15);
        Canvas.SetLeft(flare, -15);
        Canvas.SetTop(flare, -15);
        fountain.Children.Add(flare);

        for (int i = 0; i < 12; i++)
        {
            fountain.Children.Add(Spark(3.4));
        }
        return fountain;
    }

    private void Erupt(Canvas fountain, TimeSpan delay)
    {
        static TimeSpan At(double seconds) => TimeSpan.FromSeconds(seconds);
        if (!_lavaAlive || !ReferenceEquals(fountain.Parent, LavaLayer)) { return; }

        var core = (Ellipse)fountain.Children[0];
        WpfPoint? at = OpenGround(60);
        // If OpenGround finds no spot, the fountain keeps its previous position.
        if (at.HasValue)
        {
            Canvas.SetLeft(fountain, at.Value.X);
            Canvas.SetTop(fountain, at.Value.Y);
        }

        // Core scale goes 0.2, eases out to 1.6 at 0.6 s, then eases in to 0.5 at 1.6 s.
        var burst = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames { BeginTime = delay };
        burst.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(0.2, System.Windows.Media.Animation.KeyTime.FromTimeSpan(At(0))));
        burst.KeyFrames.Add(new System.Windows.Media.Animation.EasingDoubleKeyFrame(1.6, System.Windows.Media.Animation.KeyTime.FromTimeSpan(At(0.6)), new System.Windows.Media.Animation.QuadraticEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut }));
        burst.KeyFrames.Add(new System.Windows.Media.Animation.EasingDoubleKeyFrame(0.5, System.Windows.Media.Animation.KeyTime.FromTimeSpan(At(1.6)), new System.Windows.Media.Animation.QuadraticEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseIn }));

        var fade = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames { BeginTime = delay };
        // Without ground, opacity stays at 0 throughout. The cycle still runs invisibly, so
        // Completed fires and the next eruption is still scheduled.
        fade.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(at.HasValue ? 1.0 : 0.0, System.Windows.Media.Animation.KeyTime.FromTimeSpan(At(0))));
        fade.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(at.HasValue ? 0.9 : 0.0, System.Windows.Media.Animation.KeyTime.FromTimeSpan(At(0.8))));
        fade.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(0, System.Windows.Media.Animation.KeyTime.FromTimeSpan(At(1.6))));

            if (at.HasValue)
                BackdropSound("Lava", SoundEffects.Kind.Rumble, delay, 0.3);
        // The next eruption is queued 6 to 14 seconds later, with the same double guard as the
        // bubbles.
        fade.Completed += (_, _) => { if (_lavaAlive && ReferenceEquals(fountain.Parent, LavaLayer)) { _ = fountain.Dispatcher.BeginInvoke(new Action(() => { if (_lavaAlive && ReferenceEquals(fountain.Parent, LavaLayer)) { Erupt(fountain, TimeSpan.FromSeconds(BirdBetween(6, 14))); } })); } };

        var squeeze = (ScaleTransform)core.RenderTransform;
        squeeze.BeginAnimation(ScaleTransform.ScaleXProperty, burst);
        squeeze.BeginAnimation(ScaleTransform.ScaleYProperty, burst.Clone());
        core.BeginAnimation(OpacityProperty, fade);

        // Sparks and the rumble are skipped when there is no ground.
        if (!at.HasValue) { return; }

        for (int i = 1; i < fountain.Children.Count; i++)
        {
            double gush = BirdBetween(0, 2 * Math.PI);
            // Each spark has its own start, 0.1 to 0.5 s after delay. It travels 25 to 60 px in a
            // direction from 0 to 2π over 0.7 to 1.2 s.
            Fling((Ellipse)fountain.Children[i], delay + At(BirdBetween(0.1, 0.5)),
                new Vector(Math.Cos(gush), Math.Sin(gush)) * BirdBetween(25, 60),
                At(BirdBetween(0.7, 1.2)));
        }
    }
    private void DriftEmber(Ellipse ember, TimeSpan delay)
    {
        if (!_lavaAlive || !ReferenceEquals(ember.Parent, LavaLayer)) { return; }

        // When CameraView is null, the full screen rectangle is used instead.
        Rect view = _gameVm.CameraView ?? new Rect(0, 0, _gameVm.ScreenWidth, _gameVm.ScreenHeight);
        // The start keeps 20 px from the left, right and bottom edges and 60 px from the top edge,
        // leaving room for the upward climb.
        var start = new WpfPoint(BirdBetween(view.Left + 20, view.Right - 20), BirdBetween(view.Top + 60, view.Bottom - 20));
        var life = TimeSpan.FromSeconds(BirdBetween(3.0, 5.0));
        double climb = BirdBetween(30.0, 70.0);
        double drift = BirdBetween(-12.0, 12.0);

        ember.BeginAnimation(Canvas.LeftProperty, new System.Windows.Media.Animation.DoubleAnimation(start.X, start.X + drift, life) { BeginTime = delay, EasingFunction = new System.Windows.Media.Animation.SineEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseInOut } });
        // Top decreases, so the ember rises at a steady rate while its sideways drift is
        // sine-eased.
        ember.BeginAnimation(Canvas.TopProperty, new System.Windows.Media.Animation.DoubleAnimation(start.Y, start.Y - climb, life) { BeginTime = delay });

        var bloom = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames { BeginTime = delay };
        bloom.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(0, System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.Zero)));
        // The ember fades in over 0.6 s, then fades out until the end of its 3 to 5 second life.
        bloom.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(0.9, System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.6))));
        bloom.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(0, System.Windows.Media.Animation.KeyTime.FromTimeSpan(life)));
        // The next drift is queued 0.2 to 2 seconds after this one ends, from a new start point.
        bloom.Completed += (_, _) => { if (_lavaAlive && ReferenceEquals(ember.Parent, LavaLayer)) { _ = ember.Dispatcher.BeginInvoke(new Action(() => { if (_lavaAlive && ReferenceEquals(ember.Parent, LavaLayer)) { DriftEmber(ember, TimeSpan.FromSeconds(BirdBetween(0.2, 2))); } })); } };
        ember.BeginAnimation(OpacityProperty, bloom);
    }
    private static Canvas MakeDragon()
    {
        // The dragon starts invisible. It is scaled by DragonSize and then rotated, and the
        // RotateTransform starts at angle 0.
        var dragon = new Canvas { Opacity = 0, Tag = "Dragon", RenderTransform = new TransformGroup { Children = { new ScaleTransform(DragonSize, DragonSize), new RotateTransform() } } };
        dragon.Children.Add(new System.Windows.Shapes.Path { Data = DragonWings, Fill = DragonShade, RenderTransform = new ScaleTransform(1, 1) });
        dragon.Children.Add(new System.Windows.Shapes.Path { Data = DragonBody, Fill = DragonShade, Stroke = DragonShade, StrokeThickness = 2 });
        // The gradient runs from bottom to top: pale at the base of the flame and fully
        // transparent at its tip.
        var plume = new System.Windows.Media.LinearGradientBrush { StartPoint = new WpfPoint(0.5, 1), EndPoint = new WpfPoint(0.5, 0) };
        plume.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromRgb(0xFF, 0xF8, 0xD0), 0.0));
        plume.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromRgb(0xFF, 0xD0, 0x40), 0.25));
        plume.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromRgb(0xFF, 0x70, 0x10), 0.6));
        plume.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromArgb(0x00, 0xE0, 0x30, 0x08), 1.0));
        // The fire is hidden in two ways: opacity 0, and a Y scale of 0 about y = -63, which
        // collapses it onto that line until the scale is animated.
        dragon.Children.Add(new System.Windows.Shapes.Path { Data = DragonFire, Fill = plume, Opacity = 0, RenderTransform = new ScaleTransform(1, 0, 0, -63) });
        return dragon;
    }
}

/*
 * Animates the sky layer: hot-air balloons cross the view on random headings, clouds are built and
 * then drift with one shared wind, and two kinds of aeroplane are drawn from shapes. All random
 * choices come from the shared _birdRandom, and _skyWind, once drawn, fixes the direction of every
 * cloud. MakeCloud tags a cloud as new and places its rain rectangle at child index 1. DriftCloud
 * reads that tag, rewrites it, and finds the rain by that index. DriftBalloon relies on a fixed
 * layout of the balloon's children and transforms. When a balloon or cloud finishes its fade-out,
 * it is passed to FlyBird with a fresh delay.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace IslandGolf;

public partial class GameWindow
{
    // One pass of a hot-air balloon across the view on a random heading, swaying and bobbing, its burner flaring now and then.
    private void DriftBalloon(Canvas balloon, TimeSpan delay, Rect view)
    {
        double Rng(double low, double high) => low + _birdRandom.NextDouble() * (high - low);

        // The balloon canvas must hold a Canvas at child index 1 whose first child is a Path and
        // whose last child is the flame; the casts throw if that layout differs.
        var bag = (Canvas)balloon.Children[1];
        var (colour, undercarriage) = BalloonColours[_birdRandom.Next(BalloonColours.Length)];
        var brush = new LinearGradientBrush { StartPoint = new Point(0, 0.5), EndPoint = new Point(1, 0.5) };
        // Each band adds two stops of the same colour, at band/8 and (band+1)/8, so colours switch
        // sharply instead of blending: band 0 covers 0–0.125 in the main colour, band 1 covers
        // 0.125–0.25 in the second colour, and so on, giving four stripes of each.
        for (var band = 0; band < 8; band++)
        {
            brush.GradientStops.Add(new GradientStop(band % 2 == 0 ? colour : undercarriage, band / 8.0));
            brush.GradientStops.Add(new GradientStop(band % 2 == 0 ? colour : undercarriage, (band + 1) / 8.0));
        }
        ((System.Windows.Shapes.Path)bag.Children[0]).Fill = brush;

        var heading = Rng(0, Math.PI * 2);
        var direction = new Vector(Math.Cos(heading), Math.Sin(heading));
        // The pivot is kept to the middle 60% of the view on both axes, so the path always passes
        // through the inner part of the view.
        var pivot = new Point(view.Left + view.Width * Rng(0.2, 0.8), view.Top + view.Height * Rng(0.2, 0.8));
        // Reach is half the view's diagonal plus a 120 margin; for a 1600×900 view the diagonal is
        // about 1836, so reach is about 1038 on each side of the pivot.
        var reach = Math.Sqrt(view.Width * view.Width + view.Height * view.Height) / 2 + 120;
        var start = pivot - direction * reach;
        var end = pivot + direction * reach;
        // The crossing time is chosen on its own, not from the distance, so balloons on longer
        // paths move faster.
        var crossing = TimeSpan.FromSeconds(Rng(70, 110));
        var left = new DoubleAnimation(start.X, end.X, crossing) { BeginTime = delay };
        var top = new DoubleAnimation(start.Y, end.Y, crossing) { BeginTime = delay };
        Timeline.SetDesiredFrameRate(left, 30);
        Timeline.SetDesiredFrameRate(top, 30);
        balloon.BeginAnimation(Canvas.LeftProperty, left);
        balloon.BeginAnimation(Canvas.TopProperty, top);
        var group = (TransformGroup)bag.RenderTransform;
        var ride = (TranslateTransform)group.Children[2];
        var tilt = (RotateTransform)group.Children[1];
        // Each half-swing lasts 2.6–3.6 s and then reverses, and the repeat runs for the whole
        // crossing, so the motion ends with the pass.
        var drift = new DoubleAnimation(-3, 3, TimeSpan.FromSeconds(Rng(2.6, 3.6))) { BeginTime = delay, AutoReverse = true, RepeatBehavior = new RepeatBehavior(crossing), EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut } };
        var heave = new DoubleAnimation(-2, 2, TimeSpan.FromSeconds(Rng(3.5, 5))) { BeginTime = delay, AutoReverse = true, RepeatBehavior = new RepeatBehavior(crossing), EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut } };
        // The ±3 animation drives the bag's vertical offset (group child 2) and the ±2 animation
        // drives its rotation angle (group child 1); the group needs at least three children in
        // that order.
        ride.BeginAnimation(TranslateTransform.YProperty, drift);
        tilt.BeginAnimation(RotateTransform.AngleProperty, heave);

        var keys = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        keys.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero))); // the flame starts out
        // The first flare comes 3–10 s into the pass and the next ones 8–18 s apart. No flare
        // starts within 3 s of the crossing's end.
        for (var at = Rng(3, 10); at < crossing.TotalSeconds - 3; at += Rng(8, 18))
        {
            // Worked example: at=5, duration=1.0 gives keys of 0 at 5, 1 at 5.05, then six random
            // values from 0.6 to 1 at 5.15 through 5.90 in 0.15 s steps, and 0 at 6.0.
            var duration = Rng(1, 2.2);
            // Keyframe times count from the animation's BeginTime, so the sound is scheduled at
            // delay plus the flare's offset to match it.
            if (_birdRandom.Next(3) == 0) BackdropSound("Sky", IslandGolf.Services.SoundEffects.Kind.Burner, delay + TimeSpan.FromSeconds(at), 0.35); // a burner roar for some of the flares
            keys.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(at))));
            keys.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(at + 0.05))));
            for (var gust = 0.15; gust < duration; gust += 0.15)
                keys.KeyFrames.Add(new DiscreteDoubleKeyFrame(Rng(0.6, 1), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(at + gust))));
            keys.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(at + duration))));
        }
        var lands = bag.Children;
        // The flame is the bag's last child, and its opacity carries the flicker.
        lands[lands.Count - 1].BeginAnimation(OpacityProperty, keys);
        // Full opacity holds for the whole crossing, then drops to 0 within 0.1 s. Completed
        // therefore fires only after the delay, the crossing and that drop.
        var fade = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(crossing)));
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(crossing + TimeSpan.FromSeconds(0.1))));
        // The same balloon canvas is passed to FlyBird with a new wait of BirdBetween(SnakeCell,
        // 40d) seconds.
        fade.Completed += (_, _) => FlyBird(balloon, TimeSpan.FromSeconds(BirdBetween(SnakeCell, 40d)));
        balloon.BeginAnimation(OpacityProperty, fade);
    }

    // A fresh cloud to replace one that has drifted off: a soft shadow, rain streaks for a rain cloud, and a cluster of shaded puffs with a darker base.
    private Canvas MakeCloud(bool rain)
    {
        double Between(double low, double high) => low + _birdRandom.NextDouble() * (high - low);

        // The canvas starts invisible, and the New tag tells DriftCloud to start it inside the
        // view and fade it in.
        var drifter = new Canvas { Opacity = 0, Tag = rain ? "RainCloudNew" : "WhiteCloudNew" };
        var shade = rain ? (byte)48 : (byte)28; // rain clouds cast a darker shadow
        // The 170×90 shadow is centred on CloudShadow by offsetting it by half its width and half
        // its height.
        var shadowSpot = new System.Windows.Shapes.Ellipse { Width = 170, Height = 90, Fill = new RadialGradientBrush(Color.FromArgb(shade, 32, 48, 72), Color.FromArgb(0, 32, 48, 72)) };
        Canvas.SetLeft(shadowSpot, CloudShadow.X - 85);
        Canvas.SetTop(shadowSpot, CloudShadow.Y - 45);
        drifter.Children.Add(shadowSpot);
        if (rain)
        {
            // The rain: a tiled brush of slanted streaks below the cloud, fading out downward and hidden until a shower starts.
            var beadTile = new DrawingGroup();
            // The transparent 26×34 rectangle sets the tile's bounds to exactly the Viewport size;
            // without it the tile would shrink to the streaks' own bounds and the spacing would
            // change.
            beadTile.Children.Add(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new Rect(0, 0, 26, 34))));
            // Four short strokes, each slanting 2 units left over 10 units down, are spread over
            // the tile so the rain looks scattered when the tile repeats.
            beadTile.Children.Add(new GeometryDrawing(null, new Pen(new SolidColorBrush(Color.FromArgb(192, 106, 128, 156)), 1.2) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, Geometry.Parse("M4,2 L2,12 M15,9 L13,19 M23,20 L21,30 M9,24 L7,34")));
            beadTile.Freeze();
            // The brush's TranslateTransform is what DriftCloud animates to make the rain fall.
            // The 90° opacity mask fades from black at the top to transparent at the bottom, so
            // the streaks thin out downward.
            var beads = new System.Windows.Shapes.Rectangle { Width = 120, Height = 110, Opacity = 0, Fill = new DrawingBrush(beadTile) { TileMode = TileMode.Tile, Viewport = new Rect(0, 0, 26, 34), ViewportUnits = BrushMappingMode.Absolute, Stretch = Stretch.None, Transform = new TranslateTransform() }, OpacityMask = new LinearGradientBrush(Colors.Black, Colors.Transparent, 90) };
            // A left of −60 centres the 120-wide rain on the cloud's origin.
            Canvas.SetLeft(beads, -60);
            Canvas.SetTop(beads, 4);
            // Added right after the shadow, so the rain is child index 1, the index DriftCloud
            // reads.
            drifter.Children.Add(beads);
        }
        // White clouds vary in size, stretch and puff placement; rain clouds keep one shape.
        var scale = rain ? 1.0 : Between(0.7, 1.3);
        // White clouds also get a horizontal stretch of 1.0–1.3. For example, scale 0.9 with
        // stretch 1.2 gives ScaleX 1.08 and ScaleY 0.9.
        var volume = new Canvas { RenderTransform = new ScaleTransform(scale * (rain ? 1 : Between(1.0, 1.3)), scale) };
        (Color top, Color bottom) = rain
            ? (Color.FromRgb(196, 202, 212), Color.FromRgb(106, 116, 132))
            : (Color.FromRgb(255, 255, 255), Color.FromRgb(212, 222, 236));
        // Six puffs at fixed offsets form the cloud body. White clouds shift each size and
        // position by up to ±6, while rain clouds use spread 0 and keep the exact layout.
        foreach (var (x, y, width, height) in new[] { (-62.0, -14.0, 48.0, 34.0), (-38.0, -30.0, 52.0, 44.0), (-6.0, -38.0, 56.0, 50.0), (24.0, -24.0, 46.0, 38.0), (-30.0, -6.0, 70.0, 26.0), (10.0, -8.0, 52.0, 26.0) })
        {
            var spread = rain ? 0 : 6;
            // The 90° gradient runs from top to bottom, so each puff is light on top and darker
            // underneath.
            var puff = new System.Windows.Shapes.Ellipse { Width = width + Between(-spread, spread), Height = height + Between(-spread, spread), Fill = new LinearGradientBrush(top, bottom, 90) };
            Canvas.SetLeft(puff, x + Between(-spread, spread));
            Canvas.SetTop(puff, y + Between(-spread, spread));
            volume.Children.Add(puff);
        }
        var shadow = rain ? Color.FromArgb(112, 74, 82, 96) : Color.FromArgb(48, 106, 128, 156);
        // The 124×22 base ellipse at −62 is centred horizontally. It is added after the puffs so
        // the darker underside is laid over them.
        var foot = new System.Windows.Shapes.Ellipse { Width = 124, Height = 22, Fill = new RadialGradientBrush(shadow, Color.FromArgb(0, shadow.R, shadow.G, shadow.B)) };
        Canvas.SetLeft(foot, -62);
        Canvas.SetTop(foot, 6);
        volume.Children.Add(foot);
        drifter.Children.Add(volume);
        return drifter;
    }

    // One pass across the sky with the shared wind; a rain cloud showers on and off along the way.
    private void DriftCloud(Canvas cloud, TimeSpan delay, Rect view)
    {
        double Rng(double low, double high) => low + _birdRandom.NextDouble() * (high - low);

        // Only the four known tags are recognised; any other tag makes the cloud a white cloud
        // that enters from the upwind edge.
        var rain = cloud.Tag is "RainCloud" or "RainCloudNew";
        var hangsAbove = cloud.Tag is "RainCloudNew" or "WhiteCloudNew"; // a new cloud starts inside the view and fades in
        // Dropping the New suffix means that on every later pass the same cloud enters from
        // off-screen instead of appearing in the view.
        if (hangsAbove) cloud.Tag = rain ? "RainCloud" : "WhiteCloud";
        // A value of zero means no wind has been drawn yet. After that it stays at −1 or +1.
        if (_skyWind == 0) _skyWind = _birdRandom.Next(2) == 0 ? -1 : 1; // drawn once, every cloud then drifts the same way
        var latitude = view.Top + view.Height * Rng(0.1, 0.9);
        var drift = view.Height * Rng(-0.08, 0.08); // a slight climb or fall across the pass
        // A new cloud starts at a random x inside the view. Any other cloud starts 180 beyond the
        // upwind edge, and every cloud ends 180 beyond the downwind edge.
        var start = new Point(hangsAbove ? view.Left + view.Width * Rng(0.05, 0.95) : _skyWind > 0 ? view.Left - 180 : view.Right + 180, latitude);
        var end = new Point(_skyWind > 0 ? view.Right + 180 : view.Left - 180, latitude + drift);
        // Crossing time is distance divided by speed. With Left 0, Right 1600 and wind +1, the
        // path runs from −180 to 1780, about 1960 long; at 15 per second that takes about 131 s.
        var crossing = TimeSpan.FromSeconds((end - start).Length / (rain ? Rng(12, 16) : Rng(10, 20)));
        var left = new DoubleAnimation(start.X, end.X, crossing) { BeginTime = delay };
        var top = new DoubleAnimation(start.Y, end.Y, crossing) { BeginTime = delay };
        Timeline.SetDesiredFrameRate(left, 20);
        Timeline.SetDesiredFrameRate(top, 20);
        cloud.BeginAnimation(Canvas.LeftProperty, left);
        cloud.BeginAnimation(Canvas.TopProperty, top);
        if (rain)
        {
            var bands = (System.Windows.Shapes.Rectangle)cloud.Children[1]; // the rain streaks
            var rise = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
            rise.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
            var gap = Rng(0.15, 0.35) * crossing.TotalSeconds;
            // One or two showers are planned, and planning stops once the next start falls within
            // 15 s of the crossing's end. If the first start is already too late, the rain stays
            // hidden for the whole pass.
            for (var showers = _birdRandom.Next(1, 3); showers > 0 && gap < crossing.TotalSeconds - 15; showers--)
            {
                var duration = Rng(10, 25);
                rise.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(gap))));
                rise.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(gap + 2.5))));
                rise.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(gap + duration))));
                rise.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(gap + duration + 3))));
                gap += duration + 3 + Rng(10, 30);
            }
            bands.BeginAnimation(UIElement.OpacityProperty, rise);
            // Each 0.35 s the tile moves down by 34, exactly one tile height, so the loop repeats
            // without a visible jump.
            var fall = new DoubleAnimation(0, 34, TimeSpan.FromSeconds(0.35)) { BeginTime = delay, RepeatBehavior = new RepeatBehavior(crossing) };
            Timeline.SetDesiredFrameRate(fall, 30);
            ((TranslateTransform)((DrawingBrush)bands.Fill).Transform).BeginAnimation(TranslateTransform.YProperty, fall);
        }
        var fade = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        // A cloud already in flight starts at 0.95 opacity, while a new cloud rises from 0 to 0.95
        // over its first 4 s.
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(hangsAbove ? 0 : 0.95, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        if (hangsAbove) fade.KeyFrames.Add(new LinearDoubleKeyFrame(0.95, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(4))));
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(0.95, KeyTime.FromTimeSpan(crossing)));
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(crossing + TimeSpan.FromSeconds(0.1))));
        // After the fade-out, rain clouds wait BirdBetween(SnakeCell, GhostGap) seconds and white
        // clouds 2–15 seconds before being passed back to FlyBird.
        fade.Completed += (_, _) => FlyBird(cloud, TimeSpan.FromSeconds(rain ? BirdBetween(SnakeCell, GhostGap) : BirdBetween(2d, 15d)));
        cloud.BeginAnimation(UIElement.OpacityProperty, fade);
    }

    // Top-down silhouettes of two vintage aeroplanes, nose towards +x, every brush passed through the given shading.
    private static void AddBiplane(Canvas canvas, Func<Brush, Brush> shade)
    {
        // Every brush, including the outlines, goes through shade, so one function can tint the
        // whole aircraft at once.
        var cloth = shade(Solid(246, 200, 30)); var doped = shade(Solid(138, 96, 8)); var trim = shade(Solid(30, 78, 176));
        // Wings run along y, across the nose direction. Parts are passed to Add in turn from the
        // lower wing upward, finishing with the propeller.
        Add(canvas, Geometry.Parse("M-4,-24 H4 V24 H-4 Z"), shade(Solid(216, 168, 16)), doped, 0.5); // the lower wing
        Add(canvas, Geometry.Parse("M-14,-9 L-20,-9 L-21,9 L-15,9 Z"), cloth, doped, 0.5); // the tail
        Add(canvas, Geometry.Parse("M16,0 C16,-3.4 13,-4.2 8,-4.2 L-17,-2 L-21,-.8 L-21,.8 L-17,2 L8,4.2 C13,4.2 16,3.4 16,0 Z"), trim, shade(Solid(14, 38, 96)), 0.5); // the fuselage, trim colour
        Add(canvas, Geometry.Parse("M1,-27 H10 Q11,-27 11,-25 V25 Q11,27 10,27 H1 Q0,27 0,25 V-25 Q0,-27 1,-27 Z"), cloth, doped, 0.6); // the upper wing, passing over the cockpit
        Add(canvas, Geometry.Parse("M0,-27 H11 V-21 H0 Z M0,21 H11 V27 H0 Z"), trim, null, 0); // trim-coloured wingtips
        // Each small arc ends 0.01 from where it starts, drawing an almost complete circle of
        // radius 0.9. There are four of them, at x 2 and 9 on either side of the centre line at y
        // ±14.
        Add(canvas, Geometry.Parse("M2,-14 a.9,.9 0 1 0 .01,0 M2,14 a.9,.9 0 1 0 .01,0 M9,-14 a.9,.9 0 1 0 .01,0 M9,14 a.9,.9 0 1 0 .01,0"), shade(Solid(64, 64, 68)), null, 0); // strut heads on the upper wing
        Add(canvas, new EllipseGeometry(new Point(-5, 0), 2.6, 2.4), shade(Solid(106, 64, 32)), shade(Solid(48, 28, 12)), 0.4); // the open cockpit
        // With an alpha of 80, the disc just ahead of the nose stays see-through.
        Add(canvas, new EllipseGeometry(new Point(17.4, 0), 1.3, 11), shade(new SolidColorBrush(Color.FromArgb(80, 128, 128, 136))), null, 0); // the spinning propeller disc
    }

    /// <summary>
    /// Draws a triplane in the same top-down layout as the biplane, nose towards +x and every brush
    /// passed through shade. The lower and middle wings share one geometry, and the upper wing is
    /// added after the fuselage.
    /// </summary>
    private static void AddTriplane(Canvas canvas, Func<Brush, Brush> shade)
    {
        var cloth = shade(Solid(200, 20, 16)); var doped = shade(Solid(96, 8, 6));
        Add(canvas, Geometry.Parse("M-7,-19 H1 V19 H-7 Z M-3,-21 H5 V21 H-3 Z"), shade(Solid(160, 16, 12)), doped, 0.5); // the lower and middle wings
        Add(canvas, Geometry.Parse("M-13,-8 L-19,-8 L-20,8 L-14,8 Z"), shade(Solid(240, 240, 236)), doped, 0.5); // the tail
        Add(canvas, Geometry.Parse("M15,0 C15,-3.6 12,-4.4 7,-4.4 L-16,-2 L-20,-.8 L-20,.8 L-16,2 L7,4.4 C12,4.4 15,3.6 15,0 Z"), cloth, doped, 0.5); // the fuselage
        Add(canvas, Geometry.Parse("M1,-24 H9 Q10,-24 10,-22 V22 Q10,24 9,24 H1 Q0,24 0,22 V-22 Q0,-24 1,-24 Z"), cloth, doped, 0.6); // the upper wing
        Add(canvas, Geometry.Parse("M1,-23 H9 V-16 H1 Z M1,16 H9 V23 H1 Z M-18.6,-3 H-14.6 V3 H-18.6 Z"), shade(Solid(244, 244, 240)), null, 0); // white panels on the wingtips and tail
        // These crosses are stroke-only, with a null fill and a 1.6-wide line, drawn over the
        // white panels on the wingtips and tail.
        Add(canvas, Geometry.Parse("M5,-22.4 V-16.6 M2.2,-19.5 H7.8 M5,16.6 V22.4 M2.2,19.5 H7.8 M-16.6,-2.6 V2.6 M-18.2,0 H-15"), null, shade(Solid(16, 16, 16)), 1.6); // crosses on the wingtips and tail
        Add(canvas, new EllipseGeometry(new Point(-5, 0), 2.4, 2.2), shade(Solid(74, 48, 28)), null, 0); // the cockpit
        Add(canvas, new EllipseGeometry(new Point(16.4, 0), 1.3, 10), shade(new SolidColorBrush(Color.FromArgb(80, 128, 128, 136))), null, 0); // the spinning propeller disc
    }
}

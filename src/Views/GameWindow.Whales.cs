/*
 * Animates the backdrop creatures: a dragon that crosses the camera view breathing fire, and
 * whales, orcas and dolphin pods on the water. UpdateWhales rebuilds WhaleLayer only when the
 * background setting changes. It builds creatures with MakeWhale, MakeOrca and MakeDolphinPod,
 * then passes each to SwimPod or SurfaceWhale with a staggered delay. FlyDragon reaches into the
 * dragon by child and transform index, so the dragon must keep that layout. Each dragon flight
 * schedules the next one from its fade's Completed handler.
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
    /// <summary>Flies the dragon across the sky, breathing fire on the way.</summary>
    private void FlyDragon(Canvas dragon, TimeSpan delay)
    {
        // This guard is what ends the self-rescheduling loop: once lava is gone or the dragon is
        // detached from BirdLayer, no further flight is queued.
        if (!_lavaAlive || dragon.Parent != BirdLayer) return;
        static TimeSpan T(double s) => TimeSpan.FromSeconds(s);

        // When there is no camera view, the full screen rectangle is used instead.
        var cam = _gameVm.CameraView ?? new Rect(0, 0, _gameVm.ScreenWidth, _gameVm.ScreenHeight);
        double bearing = BirdBetween(0, Math.PI * 2);
        // The flight line passes through a random point in the middle 40% of the view on each
        // axis.
        var centre = new Point(cam.Left + cam.Width * BirdBetween(0.3, 0.7), cam.Top + cam.Height * BirdBetween(0.3, 0.7));
        // Worked example: in a 1000×600 view with the centre at x=300 heading right, reach is 720,
        // so the flight runs from x=-420 to x=1020.
        double reach = Math.Max(cam.Width, cam.Height) / 2 + 220;
        var heading = new Vector(Math.Cos(bearing), Math.Sin(bearing));
        Point from = centre - heading * reach;
        // The angle is 0 for a heading straight up the screen and 90 for a heading to the right.
        Point to   = centre + heading * reach;
        ((RotateTransform)((TransformGroup)dragon.RenderTransform).Children[1]).Angle
            = Math.Atan2(heading.X, -heading.Y) * 180 / Math.PI;

        // The glide lasts 5 to 7 seconds, and this length drives the fade, the wing beats and the
        // timing of the fire.
        var glide = TimeSpan.FromSeconds(BirdBetween(5, 7));
        dragon.BeginAnimation(Canvas.LeftProperty, new DoubleAnimation(from.X, to.X, glide) { BeginTime = delay });
        dragon.BeginAnimation(Canvas.TopProperty,  new DoubleAnimation(from.Y, to.Y, glide) { BeginTime = delay });

        // Opacity holds at 1 for the whole glide, then drops to 0 within 0.1 s. The next flight
        // waits a random 30 to 70 s.
        var fade = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(1.0,  KeyTime.FromTimeSpan(TimeSpan.Zero)));
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(1.0,  KeyTime.FromTimeSpan(glide)));
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(0.0,  KeyTime.FromTimeSpan(glide + TimeSpan.FromSeconds(0.1))));
        fade.Completed += (_, _) => FlyDragon(dragon, TimeSpan.FromSeconds(BirdBetween(30, 70)));
        dragon.BeginAnimation(OpacityProperty, fade);

        // The wing beat squeezes ScaleX of the first child to 0.7 and back every 0.9 s, repeating
        // only for the glide's length.
        var beat = new DoubleAnimation(1.0, 0.7, TimeSpan.FromSeconds(0.45))
        {
            BeginTime = delay,
            AutoReverse = true,
            RepeatBehavior = new RepeatBehavior(glide),
            EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut }
        };
        ((ScaleTransform)dragon.Children[0].RenderTransform)
            .BeginAnimation(ScaleTransform.ScaleXProperty, beat);

        var flame = (Path)dragon.Children[2];
        // Fire bursts 30% to 50% of the way through the glide. For example, with a 6 s glide and a
        // factor of 0.4, the burst is 2.4 s after the delay.
        TimeSpan burst = delay + TimeSpan.FromSeconds(glide.TotalSeconds * BirdBetween(0.3, 0.5));
        // The roar leads the burst by up to 0.7 s but never starts before the delay. In the
        // example above, it plays at delay + 1.7 s.
        BackdropSound("Lava", SoundEffects.Kind.Roar,   burst - TimeSpan.FromSeconds(Math.Min(0.7, (burst - delay).TotalSeconds)), 0.6);
        BackdropSound("Lava", SoundEffects.Kind.Rumble, burst + TimeSpan.FromSeconds(0.1),                                           0.4);

        // Flame length (ScaleY) grows from 0.1 to full in 0.25 s. It then flickers at random
        // values every 0.15 s from 0.4 s to about 1.15 s, and shrinks to 0.3 at 1.6 s.
        var fire = new DoubleAnimationUsingKeyFrames { BeginTime = burst };
        fire.KeyFrames.Add(new LinearDoubleKeyFrame(0.1, KeyTime.FromTimeSpan(T(0))));
        fire.KeyFrames.Add(new EasingDoubleKeyFrame(1,   KeyTime.FromTimeSpan(T(0.25)), new QuadraticEase { EasingMode = EasingMode.EaseOut }));
        for (double t = 0.4; t < 1.2; t += 0.15)
            fire.KeyFrames.Add(new LinearDoubleKeyFrame(BirdBetween(0.8, 1.1), KeyTime.FromTimeSpan(T(t))));
        fire.KeyFrames.Add(new EasingDoubleKeyFrame(0.3, KeyTime.FromTimeSpan(T(1.6)), new QuadraticEase { EasingMode = EasingMode.EaseIn }));

        // Flame width (ScaleX) jitters between 0.8 and 1.2 every 0.1 s across the same 1.6 s
        // window.
        var flare = new DoubleAnimationUsingKeyFrames { BeginTime = burst };
        for (double t = 0; t < 1.6; t += 0.1) flare.KeyFrames.Add(new LinearDoubleKeyFrame(BirdBetween(0.8, 1.2), KeyTime.FromTimeSpan(T(t))));

        // The flame fades in to half opacity in 0.1 s, holds near that level until 1.2 s, and is
        // gone by 1.6 s. This hides the 0.3 length it keeps at the end.
        var flameFade = new DoubleAnimationUsingKeyFrames { BeginTime = burst };
        flameFade.KeyFrames.Add(new LinearDoubleKeyFrame(0d,   KeyTime.FromTimeSpan(T(0))));
        flameFade.KeyFrames.Add(new LinearDoubleKeyFrame(0.5,  KeyTime.FromTimeSpan(T(0.1))));
        flameFade.KeyFrames.Add(new LinearDoubleKeyFrame(0.45, KeyTime.FromTimeSpan(T(1.2))));
        flameFade.KeyFrames.Add(new LinearDoubleKeyFrame(0d,   KeyTime.FromTimeSpan(T(1.6))));

        var flameScale = (ScaleTransform)flame.RenderTransform;
        flameScale.BeginAnimation(ScaleTransform.ScaleYProperty, fire);
        flameScale.BeginAnimation(ScaleTransform.ScaleXProperty, flare);
        flame.BeginAnimation(OpacityProperty, flameFade);
    }
    private void UpdateWhales()
    {
        string water = _gameVm.Settings.Background;
        bool wanted = water is "Arctic" or "Ocean";
        // Both the flag and the background name are compared, because switching between Arctic and
        // Ocean keeps wanted true but needs different creatures.
        if (wanted == _whalesSwimming && water == _whalesFor) return;
        _whalesSwimming = wanted;
        _whalesFor = water;
        // The layer is cleared and the marine layer updated even when no whales are wanted, so
        // switching to another background removes the old creatures.
        WhaleLayer.Children.Clear();
        UpdateMarineLayer(water == "Ocean");
        if (!wanted) return;

        bool seas = water == "Ocean";
        if (seas)
        {
            for (int p = 0; p < PodCount; p++)
            {
                var pod = MakeDolphinPod();
                WhaleLayer.Children.Add(pod);
                // Pod p starts at 1 + 5p seconds plus up to 3 s of jitter, so the pods arrive one
                // after another.
                SwimPod(pod, TimeSpan.FromSeconds(1 + p * 5 + _birdRandom.NextDouble() * 3));
            }
            LaunchShips();
        }

        for (int w = 0; w < WhaleCount; w++)
        {
            // Ocean gets orcas and Arctic gets whales. Each is delayed 2 + 7w seconds plus up to 3
            // s of jitter.
            var creature = seas ? MakeOrca() : MakeWhale();
            WhaleLayer.Children.Add(creature);
            SurfaceWhale(creature, TimeSpan.FromSeconds(2 + w * 7 + _birdRandom.NextDouble() * 3));
        }
    }

    /// <summary>Builds a whale with its fluke and blow, all hidden until it surfaces.</summary>
    static Canvas MakeWhale()
    {
        // The outer transform group keeps a ScaleTransform at index 0 and a RotateTransform at
        // index 1, both at identity until animated.
        var whale = new Canvas { RenderTransform = new TransformGroup { Children =
        {
            new ScaleTransform(), new RotateTransform()
        }}};
        var body = new Canvas { RenderTransform = new ScaleTransform(WhaleSize, WhaleSize) };
        // Everything in this canvas starts invisible, so the whale shows nothing until its parts
        // are faded in.
        var submerged = new Canvas { Opacity = 0 };
        var pale     = new SolidColorBrush(Color.FromRgb(78, 106, 128));
        var darkPale = new SolidColorBrush(Color.FromRgb(46, 68, 86));
        submerged.Children.Add(new Path { Data = WhaleFlippers, Fill = pale, Stroke = darkPale, StrokeThickness = 0.8 });
        submerged.Children.Add(new Path { Data = WhaleBody,     Fill = pale, Stroke = darkPale, StrokeThickness = 0.8 });
        submerged.Children.Add(new Path { Data = WhaleMottles,
            Stroke = new SolidColorBrush(Color.FromRgb(122, 146, 166)),
            StrokeThickness = 3, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round });
        // Each segment is only 0.1 long with round caps, so it renders as a dot about 1.6 across.
        submerged.Children.Add(new Path
        {
            Data = Geometry.Parse("M-1.6,-58 h.1 M1.6,-58 h.1"),
            Stroke = darkPale, StrokeThickness = 1.6,
            StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round
        });
        // The fluke scales about (0, 62) in body coordinates and starts hidden.
        var fluke = new Path { Data = WhaleFluke, Fill = pale, Stroke = darkPale, StrokeThickness = 0.8,
            Opacity = 0, RenderTransform = new ScaleTransform(1, 1, 0, 62) };
        // The blow starts at zero scale about its own centre. Its offset of (-8, -72) puts that
        // centre at (0, -64) in body coordinates.
        var breath = new Ellipse { Width = 16, Height = 16, Fill = new SolidColorBrush(Color.FromArgb(208, 255, 255, 255)),
            Opacity = 0, RenderTransform = new ScaleTransform(0, 0, 8, 8) };
        Canvas.SetLeft(breath, -8); Canvas.SetTop(breath, -72);
        // The body's children are, in order, the hidden outline, the fluke and the blow.
        body.Children.Add(submerged);
        body.Children.Add(fluke);
        body.Children.Add(breath);
        whale.Children.Add(body);
        return whale;
    }
    /// <summary>An orca that breaches across the offshore water.</summary>
    static Canvas MakeOrca()
    {
        // This uses the same layout as the whale: a scale and rotate group outside, then a body
        // scaled by WhaleSize holding a hidden canvas, the fluke and the blow.
        var orca = new Canvas { RenderTransform = new TransformGroup { Children =
        {
            new ScaleTransform(), new RotateTransform()
        }}};
        var body = new Canvas { RenderTransform = new ScaleTransform(WhaleSize, WhaleSize) };
        var clear = new Canvas { Opacity = 0 };
        var black = new SolidColorBrush(Color.FromRgb(20, 24, 28));
        var dark  = new SolidColorBrush(Color.FromRgb(5, 8, 10));
        clear.Children.Add(new Path { Data = OrcaFlippers, Fill = black, Stroke = dark, StrokeThickness = 0.8 });
        clear.Children.Add(new Path { Data = OrcaBody, Fill = black, Stroke = dark, StrokeThickness = 0.8 });
        // A translucent grey ellipse, shifted left by half its width, is drawn over the body
        // before the white patches.
        clear.Children.Add(new Ellipse { Width = 12, Height = 11,
            Fill = new SolidColorBrush(Color.FromArgb(192, 138, 144, 152)),
            RenderTransform = new TranslateTransform(-6, 2) });
        clear.Children.Add(new Path { Data = OrcaPatches, Fill = Brushes.White });
        clear.Children.Add(new Path { Data = Geometry.Parse("M-1,-6 L16,12 L1,10 Z"),
            Fill = new SolidColorBrush(Color.FromArgb(56, 0, 16, 32)) });
        clear.Children.Add(new Path { Data = Geometry.Parse("M-1.6,-7 L1.6,-7 L1,10 L-1,10 Z"), Fill = dark });
        // The orca's fluke pivots at (0, 40), and its blow centres at (0, -40).
        var fluke = new Path { Data = OrcaFluke, Fill = black, Stroke = dark, StrokeThickness = 0.8,
            Opacity = 0, RenderTransform = new ScaleTransform(1, 1, 0, 40) };
        var breath = new Ellipse { Width = 12, Height = 12, Fill = new SolidColorBrush(Color.FromArgb(208, 255, 255, 255)),
            Opacity = 0, RenderTransform = new ScaleTransform(0, 0, 6, 6) };
        Canvas.SetLeft(breath, -6); Canvas.SetTop(breath, -46);
        body.Children.Add(clear);
        body.Children.Add(fluke);
        body.Children.Add(breath);
        orca.Children.Add(body);
        return orca;
    }

    /// <summary>A pod of dolphins in formation, skimming the waves.</summary>
    static Canvas MakeDolphinPod()
    {
        // The whole formation turns through a single RotateTransform on the pod.
        var pod = new Canvas { RenderTransform = new RotateTransform() };
        foreach (Vector place in PodPlaces)
        {
            // Each dolphin scales about its own formation point. The TranslateTransform starts at
            // zero for the animation to move it.
            var fish = new Canvas { Opacity = 0, RenderTransform = new TransformGroup { Children =
            {
                new ScaleTransform(1, 1, place.X, place.Y), new TranslateTransform()
            }}};
            // The body and fins are shifted to the formation point, so the fish canvas stays at
            // the origin and its scale pivot matches the drawing.
            var body = new Path { Data = DolphinBody,
                Fill = new SolidColorBrush(Color.FromRgb(108, 122, 134)),
                Stroke = new SolidColorBrush(Color.FromRgb(62, 74, 84)),
                StrokeThickness = 0.6,
                RenderTransform = new TranslateTransform(place.X, place.Y) };
            var fins = new Path { Data = Geometry.Parse("M-4,-5 L-8,-1 M4,-5 L8,-1 M0,-2 L0,4"),
                Stroke = new SolidColorBrush(Color.FromRgb(74, 88, 100)), StrokeThickness = 1.8,
                StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round,
                RenderTransform = new TranslateTransform(place.X, place.Y) };
            // The fins are added first so the body paints over them.
            fish.Children.Add(fins);
            fish.Children.Add(body);
            // A 22-wide ring is placed at (place.X - 11, place.Y - 31), so its centre sits 20
            // units above the dolphin's point.
            var wave = new Ellipse { Width = 22, Height = 22, Opacity = 0,
                Stroke = new SolidColorBrush(Color.FromArgb(176, 255, 255, 255)), StrokeThickness = 1.4,
                RenderTransform = new ScaleTransform(1, 1, 11, 11) };
            Canvas.SetLeft(wave, place.X - 11);
            Canvas.SetTop(wave, place.Y - 11 - 20);
            // Per formation point, the pod's children alternate: ring first, then dolphin, so each
            // ring draws beneath its dolphin.
            pod.Children.Add(wave);
            pod.Children.Add(fish);
        }
        return pod;
    }
}

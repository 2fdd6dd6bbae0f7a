/*
 * Animates a flock of crows and a witch across the view on repeating random delays, with their
 * sounds, and builds the witch and a ground-bursting hand as layered canvas drawings. FlyCrows and
 * FlyWitch follow the same path: they stop if HauntedHere fails, get a glide path from AcrossView,
 * turn its length into a duration at a fixed speed, and pass Along a callback that calls them
 * again with a new random delay. FallMoonward then animates the shadows so they keep one direction
 * while the flyer turns. Both flyers rely on their shadow being child 0 of the drawing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using IslandGolf.Services;
using Path = System.Windows.Shapes.Path;

namespace IslandGolf;

public partial class GameWindow
{
    // Crows return on a random rhythm and fly across the view.
    private void FlyCrows(Canvas crows, TimeSpan delay)
    {
        if (!HauntedHere(crows, BirdLayer)) return;
        PathGeometry glide = AcrossView(80, 0.30);
        // Duration is path length over a speed of 110 units per second, so a path 1100 long takes
        // 10 seconds.
        double seconds = Length(glide) / 110;
        // The callback restarts the flight after 15 to 40 seconds, so the crows keep returning for
        // as long as HauntedHere allows.
        Along(crows, glide, seconds, delay, () => FlyCrows(crows, TimeSpan.FromSeconds(15 + _birdRandom.NextDouble() * 25)), 24);
        // Next(2) is 0 or 1, so about half the flights caw, at 25% to 55% of the way through the
        // flight.
        if (_birdRandom.Next(2) == 0) HauntedSound(SoundEffects.Kind.Caw, delay + TimeSpan.FromSeconds(seconds * (0.25 + _birdRandom.NextDouble() * 0.3)), 0.5);
        // Each bird canvas must hold its shadow as child 0 and a TransformGroup whose first child
        // is a RotateTransform; that angle is the bird's fixed turn relative to the path, and 24
        // is the shadow offset.
        FallMoonward(glide, seconds, delay, crows.Children.OfType<Canvas>().Select(bird => (bird.Children[0], ((RotateTransform)((TransformGroup)bird.RenderTransform).Children[0]).Angle, 24.0)));
    }

    // Each shadow turns with the path's heading, is pushed along the shadow direction by its
    // offset and turned back, so it always falls the same way while the flyer banks.
    private static void FallMoonward(PathGeometry path, double seconds, TimeSpan delay, IEnumerable<(UIElement Shadow, double PathAngle, double Offset)> shadows)
    {
        // The heading is sampled 81 times (fractions 0, 1/80 … 1), and each sample becomes one
        // keyframe.
        const int steps = 80;
        var headings = new double[steps + 1];
        for (int i = 0; i <= steps; i++)
        {
            path.GetPointAtFractionLength((double)i / steps, out _, out Point tangent);
            // The heading comes from the tangent, converted to degrees in the range −180 to 180.
            double angle = Math.Atan2(tangent.Y, tangent.X) * 180 / Math.PI;
            if (i > 0)
            {
                // Keep the heading continuous so the rotation never spins the long way round.
                while (angle - headings[i - 1] > 180) angle -= 360;
                while (angle - headings[i - 1] < -180) angle += 360;
            }
            // After unwrapping, a step from 170 to −175 is stored as 185, so the keyframes
            // interpolate 15 degrees instead of 345.
            headings[i] = angle;
        }
        // Only the direction of ShadowWay is used; its length is divided out, and offset alone
        // sets the distance.
        Vector shadowWay = HauntedSurface.ShadowWay / HauntedSurface.ShadowWay.Length;
        foreach ((UIElement shadow, double pathAngle, double offset) in shadows)
        {
            var tilt = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
            var twist = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
            // Both animations use the same keyframe times; twist is the exact negative of tilt.
            for (int i = 0; i <= steps; i++)
            {
                // Keyframe i falls at seconds·i/80, so a 10-second flight gets one every 0.125
                // seconds.
                KeyTime begin = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(seconds * i / steps));
                tilt.KeyFrames.Add(new LinearDoubleKeyFrame(headings[i] + pathAngle, begin));
                twist.KeyFrames.Add(new LinearDoubleKeyFrame(-(headings[i] + pathAngle), begin));
            }
            Timeline.SetDesiredFrameRate(tilt, 24);
            Timeline.SetDesiredFrameRate(twist, 24);
            // A point p becomes R(−a)(R(a)p + t) = p + R(−a)t. The shape itself is not rotated
            // against its parent, and only the offset is rotated back. If the parent turns by the
            // same angle a, the shadow's offset ends up along ShadowWay every frame.
            var shade = new TransformGroup
            {
                Children = { new RotateTransform(), new TranslateTransform(shadowWay.X * offset, shadowWay.Y * offset), new RotateTransform() }
            };
            // This replaces whatever RenderTransform the shadow had.
            shadow.RenderTransform = shade;
            shade.Children[0].BeginAnimation(RotateTransform.AngleProperty, tilt);
            shade.Children[2].BeginAnimation(RotateTransform.AngleProperty, twist);
        }
    }

    // A witch on her broom, with a trail of sparks behind it.
    private static Canvas MakeWitch()
    {
        // The witch starts transparent at 2.4 times size, with a RotateTransform after the scale
        // that this method leaves at zero.
        var canvas = new Canvas { Opacity = 0, RenderTransform = new TransformGroup { Children = { new ScaleTransform(2.4, 2.4), new RotateTransform() } } };
        var shadow = new Canvas();
        var shade = Frozen(Color.FromArgb(112, 0, 0, 0));
        // Shadow of broom and rider.
        shadow.Children.Add(new Path { Data = Geometry.Parse("M24,-1 L-22,-1 L-30,-7 L-34,0 L-30,7 L-22,1 L24,1 Z M6,-8 C-4,-12 -14,-10 -18,0 C-14,10 -4,12 6,8 Z"), Fill = shade });
        // The shadow is added first so it is child 0, which FlyWitch hands to FallMoonward, and so
        // it draws beneath every other part.
        canvas.Children.Add(shadow);
        for (int i = 0; i < 8; i++)
        {
            // Sparks stream away behind the broom and fade out.
            var puff = new Ellipse { Width = 2.6, Height = 2.6,
                Fill = Frozen(i % 2 == 0 ? Color.FromRgb(0xb8, 0xff, 0x90) : Color.FromRgb(0xff, 0xe0, 0x80)),
                RenderTransform = new TranslateTransform(-30, 0) };
            canvas.Children.Add(puff);
            // Starts are 0.12 seconds apart, so the eight sparks spread over 0.84 seconds of each
            // one-second cycle and the trail looks continuous.
            var delay = TimeSpan.FromSeconds(i * 0.12);
            // The initial X of −30 applies only until the staggered start; after that each spark
            // repeatedly slides from −32 to −80.
            var streak = new DoubleAnimation(-32, -80, TimeSpan.FromSeconds(1)) { BeginTime = delay, RepeatBehavior = RepeatBehavior.Forever };
            // i % 3 − 1 cycles through −1, 0 and 1, so the sparks drift up from −2 to −12, stay
            // level, or drift down from 2 to 12.
            var bob = new DoubleAnimation((i % 3 - 1) * 2, (i % 3 - 1) * 12, TimeSpan.FromSeconds(1)) { BeginTime = delay, RepeatBehavior = RepeatBehavior.Forever };
            var fade = new DoubleAnimation(1, 0, TimeSpan.FromSeconds(1)) { BeginTime = delay, RepeatBehavior = RepeatBehavior.Forever };
            foreach (var animation in new Timeline[] { streak, bob, fade }) Timeline.SetDesiredFrameRate(animation, 24);
            var drift = (TranslateTransform)puff.RenderTransform;
            drift.BeginAnimation(TranslateTransform.XProperty, streak);
            drift.BeginAnimation(TranslateTransform.YProperty, bob);
            puff.BeginAnimation(UIElement.OpacityProperty, fade);
        }
        // Bristles at the tail of the broom.
        canvas.Children.Add(new Path { Data = Geometry.Parse("M-22,0 L-31,-7 L-35,-3 L-36,0 L-35,3 L-31,7 Z"), Fill = Frozen(Color.FromRgb(0xa8, 0x84, 0x48)), Stroke = Frozen(Color.FromRgb(0x6a, 0x50, 0x28)), StrokeThickness = 0.6 });
        // Handle.
        canvas.Children.Add(new Path { Data = Geometry.Parse("M24,0 L-23,0"), Stroke = Frozen(Color.FromRgb(0x6a, 0x46, 0x24)), StrokeThickness = 2, StrokeStartLineCap = PenLineCap.Round });
        // Robe, flapping in the wind.
        var robe = new Path { Data = Geometry.Parse("M6,-7 C-2,-12 -14,-12 -20,-8 L-17,-3 L-22,0 L-17,3 L-20,8 C-14,12 -2,12 6,7 Z"), Fill = Frozen(Color.FromRgb(0x2a, 0x1a, 0x36)),
            RenderTransform = new ScaleTransform(1, 1, 6, 0) };
        canvas.Children.Add(robe);
        // Scaling is centred at x = 6, the robe's front edge, so only the trailing hem shrinks to
        // 70% and back every 0.44 seconds.
        var flap = new DoubleAnimation(1, 0.7, TimeSpan.FromSeconds(0.22)) { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever };
        Timeline.SetDesiredFrameRate(flap, 24);
        robe.RenderTransform.BeginAnimation(ScaleTransform.ScaleXProperty, flap);
        // Arms reaching for the handle.
        canvas.Children.Add(new Path { Data = Geometry.Parse("M4,-4 L13,-1 M4,4 L13,1"), Stroke = Frozen(Color.FromRgb(0x2a, 0x1a, 0x36)), StrokeThickness = 2.2, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round });
        // Two green hands.
        canvas.Children.Add(new Ellipse { Width = 3, Height = 3, Fill = Frozen(Color.FromRgb(0x8a, 0xc0, 0x70)), RenderTransform = new TranslateTransform(12, -2.6) });
        canvas.Children.Add(new Ellipse { Width = 3, Height = 3, Fill = Frozen(Color.FromRgb(0x8a, 0xc0, 0x70)), RenderTransform = new TranslateTransform(12, -0.4) });
        // Hat: a round brim, a pointed crown and its tip.
        canvas.Children.Add(new Ellipse { Width = 16, Height = 16, Fill = Frozen(Color.FromRgb(0x1c, 0x12, 0x24)), Stroke = Frozen(Color.FromRgb(0x48, 0x34, 0x58)), StrokeThickness = 0.8,
            RenderTransform = new TranslateTransform(-5, -8) });
        canvas.Children.Add(new Path { Data = Geometry.Parse("M3,-4 L-4,0 L3,4 Z"), Fill = Frozen(Color.FromRgb(0x30, 0x22, 0x3C)) });
        canvas.Children.Add(new Ellipse { Width = 3, Height = 3, Fill = Frozen(Color.FromRgb(0x30, 0x22, 0x3C)), RenderTransform = new TranslateTransform(-5.5, -1.5) });
        return canvas;
    }

    // The witch crosses the view, then comes back after 45 to 90 seconds.
    private void FlyWitch(Canvas witch, TimeSpan delay)
    {
        if (!HauntedHere(witch, BirdLayer)) return;
        PathGeometry glide = AcrossView(200, 0.45);
        // The witch flies at 170 units per second, slower per unit of path than its 200 parameter
        // suggests compared with the crows' 80 and 110.
        double seconds = Length(glide) / 170;
        Along(witch, glide, seconds, delay, () => FlyWitch(witch, TimeSpan.FromSeconds(45 + _birdRandom.NextDouble() * 45)), 30);
        // The shadow is pushed 60 along ShadowWay with no extra turn, since the witch's body
        // already lines up with the path.
        FallMoonward(glide, seconds, delay, new[] { (witch.Children[0], 0.0, 60.0) });
        HauntedSound(SoundEffects.Kind.Cackle, delay + TimeSpan.FromSeconds(seconds * 0.25), 0.8);
        // The broom sound starts 1.6 seconds before mid-flight, clamped at zero so it never starts
        // before the flight's own delay.
        HauntedSound(SoundEffects.Kind.Broom, delay + TimeSpan.FromSeconds(Math.Max(0, seconds * 0.5 - 1.6)), 0.7);
    }

    // A hand that bursts out of the ground: a hole, the arm with its fist, and a few flecks of earth.
    private static Canvas MakeHand()
    {
        // The hole spans Left to Right (30 wide) and twice −Top (24 high), so the scale centre
        // (Right, −Top) is the ellipse's own centre.
        const double Left = -15, Right = 15, Top = -12, Wide = 12, Thick = 6;
        var canvas = new Canvas();
        // The hole, drawn first.
        var well = new Ellipse { Width = Right - Left, Height = -2 * Top, Opacity = 0,
            Fill = new RadialGradientBrush(Color.FromRgb(0x2a, 0x20, 0x18), Color.FromRgb(0x46, 0x38, 0x2a)),
            RenderTransform = new ScaleTransform(0, 0, Right, -Top) };
        // Offsetting by Left and Top centres the hole on the canvas origin.
        Canvas.SetLeft(well, Left);
        Canvas.SetTop(well, Top);
        canvas.Children.Add(well);
        // The arm: sleeve, palm, fingers and their tips.
        var arm = new Canvas { Opacity = 0, RenderTransform = new TransformGroup { Children = { new ScaleTransform(0, 0), new RotateTransform() } } };
        var skin = Frozen(Color.FromRgb(0x8a, 0x9a, 0x78));
        var shadow = Frozen(Color.FromRgb(0x5e, 0x6a, 0x50));
        arm.Children.Add(new Path { Data = Geometry.Parse("M-5,4 L5,4 L6,12 L-6,12 Z"), Fill = Frozen(Color.FromRgb(0x4a, 0x3e, 0x34)) }); // sleeve
        arm.Children.Add(new Ellipse { Width = Wide, Height = Thick + 5, Fill = skin, Stroke = shadow, StrokeThickness = 0.8, RenderTransform = new TranslateTransform(-6, -6) }); // palm
        // The fingers scale about (0, −4), near the top of the palm, so changing the scale curls
        // the fingers toward the palm.
        var fist = new Path { Data = Geometry.Parse("M-5,-2 L-11,-6 M-3,-5 L-6,-13 M0,-5.5 L0,-15 M3,-5 L6,-13 M5,-1 L10,-5"), Stroke = skin, StrokeThickness = 2.4, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round,
            RenderTransform = new ScaleTransform(1, 1, 0, -4) }; // four fingers and the thumb
        arm.Children.Add(fist);
        // The tips share the fingers' ScaleTransform object, so any change to it moves the tips
        // with the fingers.
        arm.Children.Add(new Path { Data = Geometry.Parse("M-11,-6 L-12,-7 M-6,-13 L-6.5,-14.5 M0,-15 L0,-16.5 M6,-13 L6.5,-14.5 M10,-5 L11.5,-6"), Stroke = Frozen(Color.FromRgb(0x30, 0x2A, 0x22)), StrokeThickness = 1.6, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round, RenderTransform = fist.RenderTransform }); // tips
        canvas.Children.Add(arm);
        // Each fleck starts invisible at the origin, with an empty TranslateTransform ready to be
        // moved.
        for (int i = 0; i < 4; i++) // scatter: a few flung flecks of earth
            canvas.Children.Add(new Ellipse { Width = 3, Height = 3, Opacity = 0, Fill = Frozen(Color.FromRgb(0x4a, 0x3a, 0x2a)), RenderTransform = new TranslateTransform() });
        return canvas;
    }
}

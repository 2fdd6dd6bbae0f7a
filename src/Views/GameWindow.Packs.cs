/*
 * Animates a pack of figures across the view and builds a cruise liner graphic, both as two-layer
 * canvases with a shadow layer at child 0 and a body layer at child 1. Lope samples the route
 * returned by DuneRoute, turns it into position and heading keyframes with one timed stop, and
 * layers walking, head-turn and howl animations on each visible member. It then fades the pack out
 * and hands it back to FlyBird with a delay, or retries at once after an idle wait if there is no
 * route. MakeCruiseLiner draws the hull, deck detail, random dancers, beams and colored bulbs,
 * then calls Flatten on both layers.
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
    private void Lope(Canvas pack, TimeSpan delay, Rect view)
    {
        // A null route means no pass this time: the pack is held at opacity 0 for 8 seconds after
        // the delay, then FlyBird is called again with no extra delay.
        var route = DuneRoute(view);
        if (route == null)
        {
            var idle = new DoubleAnimation(0, 0, Seconds(8))
            {
                BeginTime = delay
            };
            idle.Completed += (_, _) => FlyBird(pack, TimeSpan.Zero);
            pack.BeginAnimation(UIElement.OpacityProperty, idle);
            return;
        }

        // The body and shadow layers each hold one child per PackPlaces entry, in the same order.
        // present is between 1 and PackPlaces.Length inclusive, because Random.Next(n) returns
        // 0..n-1; with 3 places, 1 to 3 members show. The matching shadow is hidden with each
        // hidden member.
        var body = pack.Children[1] as Canvas;
        var shadow = pack.Children[0] as Canvas;
        var present = 1 + _birdRandom.Next(PackPlaces.Length);
        for (var k = 0; k < PackPlaces.Length; k++)
        {
            body!.Children[k].Visibility = shadow!.Children[k].Visibility = k < present ? Visibility.Visible : Visibility.Collapsed;
        }

        var points = new List<Point>();
        var headings = new List<double>();
        var travel = 0.0;
        double? lastFacing = null;
        // The route is sampled at 121 evenly spaced fractions. travel sums the straight-line
        // distances between samples, so it slightly underestimates a curved length.
        for (var k = 0; k <= 120; k++)
        {
            route.GetPointAtFractionLength(k / 120.0, out var p, out var tangent);
            if (points.Count > 0)
            {
                travel += (p - points[^1]).Length;
            }

            var facing = Math.Atan2(tangent.Y, tangent.X) * 180 / Math.PI;
            // Headings are unwrapped so linear keyframes never spin the long way round. For
            // example, with a last heading of 170 and a raw reading of -170, the difference -340
            // has an IEEE remainder of 20, so the stored heading is 190 and not -170.
            if (lastFacing.HasValue)
            {
                facing = lastFacing.Value + Math.IEEERemainder(facing - lastFacing.Value, 360);
            }

            points.Add(p);
            headings.Add(facing);
            lastFacing = facing;
        }

        // run is the moving time in seconds. stopAt is the fraction of the route where the pack
        // halts, hold is the halt length, and park is when all motion ends.
        var run = travel / CoyoteSpeed;
        var stopAt = BirdBetween(0.35, 0.6);
        var hold = BirdBetween(3.5, 6);
        var park = run + hold;
        var x = new DoubleAnimationUsingKeyFrames
        {
            BeginTime = delay
        };
        var y = new DoubleAnimationUsingKeyFrames
        {
            BeginTime = delay
        };
        var heading = new DoubleAnimationUsingKeyFrames
        {
            BeginTime = delay
        };
        for (var k = 0; k <= 120; k++)
        {
            var u = k / 120.0;
            if (k > 0)
            {
                var before = (k - 1) / 120.0;
                // Only the step that crosses stopAt gets the stop frames: position and heading are
                // interpolated inside that step and written twice, at the stop time and hold
                // seconds later. For example, with stopAt 0.41, run 20 and hold 4, the step from
                // 49/120 to 50/120 gives edge 0.2, so the stop frames land at 8.2s and 12.2s.
                if (before <= stopAt && u > stopAt)
                {
                    var edge = (stopAt - before) * 120;
                    var p = points[k - 1] + (points[k] - points[k - 1]) * edge;
                    var h = headings[k - 1] + (headings[k] - headings[k - 1]) * edge;
                    foreach (var (axis, v) in new (DoubleAnimationUsingKeyFrames, double)[] { (x, p.X), (y, p.Y), (heading, h) })
                    {
                        axis.KeyFrames.Add(new LinearDoubleKeyFrame(v, KeyTime.FromTimeSpan(Seconds(stopAt * run))));
                        axis.KeyFrames.Add(new LinearDoubleKeyFrame(v, KeyTime.FromTimeSpan(Seconds(stopAt * run + hold))));
                    }
                }
            }

            // Samples after the stop are shifted by hold through TimeAt. Continuing the example,
            // the sample at 50/120 lands at 8.333 + 4 = 12.333s, just after the stop ends.
            var at = KeyTime.FromTimeSpan(Seconds(TimeAt(u)));
            x.KeyFrames.Add(new LinearDoubleKeyFrame(points[k].X, at));
            y.KeyFrames.Add(new LinearDoubleKeyFrame(points[k].Y, at));
            heading.KeyFrames.Add(new LinearDoubleKeyFrame(headings[k], at));
        }

        DoubleAnimationUsingKeyFrames[] animations = [x, y, heading];
        foreach (var axis in animations)
        {
            Timeline.SetDesiredFrameRate(axis, 30);
        }

        pack.BeginAnimation(Canvas.LeftProperty, x);
        pack.BeginAnimation(Canvas.TopProperty, y);
        // The same heading animation drives the RotateTransform at index 1 of each layer's
        // TransformGroup, so shadow and body always turn together.
        foreach (Canvas part in pack.Children)
        {
            ((RotateTransform)((TransformGroup)part.RenderTransform).Children[1]).BeginAnimation(RotateTransform.AngleProperty, heading);
        }

        // A howl happens on half of the passes. It is scheduled 0.8 to 1.4 seconds after the stop
        // begins, with the start delay added because the sound is not part of these timelines.
        var howl = _birdRandom.Next(2) == 0;
        var pause = stopAt * run;
        var howlAt = pause + BirdBetween(0.8, 1.4);
        if (howl)
        {
            BackdropSound("Desert", SoundEffects.Kind.CoyoteHowl, delay + Seconds(howlAt), 0.55);
        }

        for (var k = 0; k < present; k++)
        {
            var coyote = (Canvas)body!.Children[k];
            const double stride = 0.16;
            // Each member toggles between two pose children every 0.16 seconds, offset by 0.07
            // seconds per index so the members do not step in unison. The keyframes run until
            // park.
            var strideStart = k * 0.07;
            var firstPose = new DoubleAnimationUsingKeyFrames
            {
                BeginTime = delay
            };
            var secondPose = new DoubleAnimationUsingKeyFrames
            {
                BeginTime = delay
            };
            var onFirst = true;
            for (var at = strideStart; at < park; at += stride)
            {
                // During the stop both poses are made fully visible instead of alternating.
                var onRest = at >= pause && at < pause + hold;
                firstPose.KeyFrames.Add(new DiscreteDoubleKeyFrame(onRest || onFirst ? 1 : 0, KeyTime.FromTimeSpan(Seconds(at))));
                secondPose.KeyFrames.Add(new DiscreteDoubleKeyFrame(onRest || !onFirst ? 1 : 0, KeyTime.FromTimeSpan(Seconds(at))));
                onFirst = !onFirst;
            }

            Timeline.SetDesiredFrameRate(firstPose, 12);
            Timeline.SetDesiredFrameRate(secondPose, 12);
            coyote.Children[0].BeginAnimation(UIElement.OpacityProperty, firstPose);
            coyote.Children[1].BeginAnimation(UIElement.OpacityProperty, secondPose);

            // Child 4 of a member is its head canvas. The rotation at index 1 of the head's
            // TransformGroup turns one way by 20 to 35 degrees a quarter into the hold, then the
            // other way at 60 percent, and returns to 0 as the hold ends.
            var head = (TransformGroup)((Canvas)coyote.Children[4]).RenderTransform;
            var look = new DoubleAnimationUsingKeyFrames
            {
                BeginTime = delay
            };
            look.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(Seconds(pause))));
            look.KeyFrames.Add(new EasingDoubleKeyFrame(BirdBetween(-35, -20), KeyTime.FromTimeSpan(Seconds(pause + hold * 0.25)),
                new SineEase()));
            look.KeyFrames.Add(new EasingDoubleKeyFrame(BirdBetween(20, 35), KeyTime.FromTimeSpan(Seconds(pause + hold * 0.6)),
                new SineEase()));
            look.KeyFrames.Add(new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(Seconds(pause + hold)), new SineEase()));
            Timeline.SetDesiredFrameRate(look, 20);
            ((RotateTransform)head.Children[1]).BeginAnimation(RotateTransform.AngleProperty, look);

            var lift = new DoubleAnimationUsingKeyFrames
            {
                BeginTime = delay
            };
            // ScaleX on the head's first transform stays 1 unless there is a howl.
            lift.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)));
            if (howl)
            {
                // During a howl, each member raises its head 0.25 seconds after the previous one
                // and scales to 0.55 over 0.35 seconds. It starts scaling back at lowered and
                // reaches 1 by 0.3 seconds later. The Min keeps that return inside the hold. For
                // example, with pause 10, hold 4 and howlAt 11, member 0 lowers at min(13.7, 13.2)
                // = 13.2, and member 2 at min(13.7, 13.7) = 13.7.
                var lifted = howlAt + k * 0.25;
                var lowered = Math.Min(pause + hold - 0.3, lifted + 2.2);
                lift.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(Seconds(lifted))));
                lift.KeyFrames.Add(new EasingDoubleKeyFrame(0.55, KeyTime.FromTimeSpan(Seconds(lifted + 0.35)), new SineEase()));
                lift.KeyFrames.Add(new LinearDoubleKeyFrame(0.55, KeyTime.FromTimeSpan(Seconds(lowered))));
                lift.KeyFrames.Add(new EasingDoubleKeyFrame(1, KeyTime.FromTimeSpan(Seconds(lowered + 0.3)), new SineEase()));
            }

            Timeline.SetDesiredFrameRate(lift, 20);
            ((ScaleTransform)head.Children[0]).BeginAnimation(ScaleTransform.ScaleXProperty, lift);
        }

        // The pack stays opaque until park, disappears over 0.1 seconds, and the completion
        // handler queues the next pass with a delay built from BirdBetween(20, 60).
        var fade = new DoubleAnimationUsingKeyFrames
        {
            BeginTime = delay
        };
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(Seconds(park))));
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(Seconds(park + 0.1))));
        fade.Completed += (_, _) => FlyBird(pack, Seconds(BirdBetween(20, 60)));
        pack.BeginAnimation(UIElement.OpacityProperty, fade);

        // The time at a share of the route: the stop's hold comes after its place
        double TimeAt(double u) => u <= stopAt ? u * run : u * run + hold;
    }

    private static Canvas MakeCruiseLiner()
    {
        // The liner starts at opacity 0 and keeps the same child order as a pack: shadow first,
        // craft second. Each layer has its RotateTransform at index 1 of its TransformGroup.
        var liner = new Canvas
        {
            Opacity = 0,
            Tag = "CruiseLiner"
        };
        // The shadow's translation comes after the scale and rotation in its group. The offset is
        // therefore applied in parent coordinates and keeps the same screen direction whatever the
        // heading.
        var shadow = new Canvas
        {
            Opacity = 0.22,
            RenderTransform = new TransformGroup
            {
                Children =
                {
                    new ScaleTransform(CruiseSize, CruiseSize),
                    new RotateTransform(),
                    new TranslateTransform(CruiseShadow.X, CruiseShadow.Y)
                }
            }
        };
        Add(shadow, CruiseHull, Brushes.Black, null, 0);
        var craft = new Canvas
        {
            RenderTransform = new TransformGroup
            {
                Children =
                {
                    new ScaleTransform(CruiseSize, CruiseSize),
                    new RotateTransform()
                }
            }
        };
        Add(craft, CruiseHull, Solid(246, 248, 250), Solid(28, 42, 78), 2.2);
        Add(craft, Geometry.Parse(
            "M110,0 C102,-8 88,-15.5 60,-16.5 L-106,-16.5 C-112,-16.5 -115,-12 -115,-7 " +
            "L-115,7 C-115,12 -112,16.5 -106,16.5 L60,16.5 C88,15.5 102,8 110,0 Z"),
            Solid(200, 154, 102), null, 0);
        Add(craft, Geometry.Parse("M108,0 C100,-6 92,-10 84,-11 L84,11 C92,10 100,6 108,0 Z"),
            Solid(228, 232, 236), null, 0);
        Add(craft, new EllipseGeometry(new Point(98, -3.5), 2, 2), Solid(80, 88, 96), null, 0);
        Add(craft, new EllipseGeometry(new Point(98, 3.5), 2, 2), Solid(80, 88, 96), null, 0);
        Add(craft, new RectangleGeometry(new Rect(-96, -15, 176, 30), 4, 4),
            Solid(255, 255, 255), Solid(184, 196, 208), 0.6);
        var stripes = new Path
        {
            Data = Geometry.Parse("M-92,-13 H66 M-92,13 H66 M-90,-10.6 H64 M-90,10.6 H64"),
            Stroke = Solid(46, 106, 168),
            StrokeThickness = 1.4,
            StrokeDashArray = new DoubleCollection { 1.4, 1 }
        };
        craft.Children.Add(stripes);
        Add(craft, new RectangleGeometry(new Rect(66, -19, 10, 38), 2, 2), Solid(255, 255, 255),
            Solid(184, 196, 208), 0.6);
        Add(craft, Geometry.Parse("M75,-17 V17"), null, Solid(30, 60, 100), 1.6);
        // gx takes -72, -48, -24, 0, 24 and 48, giving six rounded blocks along each side, twelve
        // in all.
        for (var gx = -72.0; gx <= 48; gx += 24)
        {
            Add(craft, new RectangleGeometry(new Rect(gx, -20.5, 14, 3.4), 1.7, 1.7), Solid(255, 122, 26),
                Solid(160, 64, 8), 0.4);
            Add(craft, new RectangleGeometry(new Rect(gx, 17.1, 14, 3.4), 1.7, 1.7), Solid(255, 122, 26),
                Solid(160, 64, 8), 0.4);
        }

        Add(craft, new RectangleGeometry(new Rect(-30, -8.5, 62, 17), 3, 3), Solid(216, 176, 128), null, 0);
        Add(craft, new RectangleGeometry(new Rect(-4, -6, 28, 12), 4, 4),
            Solid(48, 198, 236), Solid(232, 248, 255), 0.8);
        Add(craft, Geometry.Parse("M0,-2 C4,-4 8,0 12,-2 C16,-4 20,0 22,-2 M2,2.5 C6,.5 10,4.5 14,2.5 C18,.5 20,4 22,2.5"),
            null, new SolidColorBrush(Color.FromArgb(144, 255, 255, 255)), 0.6);
        // x takes 26 and 30, so each of these two loops draws two small rectangles. The upper pair
        // has a blue outline and the lower pair a pink one.
        for (var x = 26.0; x <= 30; x += 4)
        {
            Add(craft, new RectangleGeometry(new Rect(x, -7, 2.6, 6), 0.6, 0.6), Solid(255, 255, 255),
                Solid(48, 128, 192), 0.4);
        }

        for (var x = 26.0; x <= 30; x += 4)
        {
            Add(craft, new RectangleGeometry(new Rect(x, 1, 2.6, 6), 0.6, 0.6), Solid(255, 255, 255),
                Solid(255, 80, 128), 0.4);
        }

        Add(craft, new EllipseGeometry(new Point(-46, 0), 11, 7.5), Solid(216, 30, 40),
            Solid(128, 16, 20), 0.6);
        Add(craft, new EllipseGeometry(new Point(-46, 0), 7.6, 4.6), Solid(255, 255, 255), null, 0);
        Add(craft, new EllipseGeometry(new Point(-46, 0), 6, 3.4), Solid(32, 32, 36), null, 0);
        // The same curve is drawn twice, first thick and yellow and then thin and orange, so the
        // thin line sits on a wider edge.
        Add(craft, Geometry.Parse("M-60,-10 C-74,-16 -80,-4 -70,0 C-60,4 -66,14 -80,10 C-90,7 -86,-6 -78,-8"), null,
            Solid(255, 200, 30), 3);
        Add(craft, Geometry.Parse("M-60,-10 C-74,-16 -80,-4 -70,0 C-60,4 -66,14 -80,10 C-90,7 -86,-6 -78,-8"), null,
            Solid(255, 112, 32), 0.8);
        Add(craft, new RectangleGeometry(new Rect(-112, -12, 18, 24), 3, 3), Solid(42, 36, 64), null, 0);
        Add(craft, new RectangleGeometry(new Rect(-111, -5, 4, 10), 1, 1), Solid(16, 16, 20),
            Solid(96, 96, 112), 0.4);
        // Dancer placement uses a fresh Random for each liner, so every liner gets its own crowd
        // layout.
        var rng = new Random();
        for (var crowd = 0; crowd < 2; crowd++)
        {
            var dancers = new Canvas
            {
                RenderTransform = new TranslateTransform()
            };
            // Each of the two crowds has 22 dancers. Indices divisible by 3, which is 8 of the 22,
            // go in a small area around x -104 to -95. The rest go in two bands 6.6 to 8.4 units
            // either side of the centre line between x -28 and 26. Each crowd canvas has its own
            // TranslateTransform.
            for (var dancer = 0; dancer < 22; dancer++)
            {
                var point = dancer % 3 == 0
                    ? new Point(-104 + rng.NextDouble() * 9, -10 + rng.NextDouble() * 20)
                    : new Point(-28 + rng.NextDouble() * 54, (rng.Next(2) == 0 ? -1 : 1) * (6.6 + rng.NextDouble() * 1.8));
                var brush = new SolidColorBrush(PartyColors[rng.Next(PartyColors.Length)]);
                Add(dancers, new EllipseGeometry(point, 1.9, 1.9), brush, null, 0);
                // A smaller brown dot drawn over each colored dot.
                Add(dancers, new EllipseGeometry(point, 1, 1), Solid(90, 58, 34), null, 0);
            }

            craft.Children.Add(dancers);
        }

        // The four beams share a rotation centred on (-100, 0), their common apex. Each is a
        // triangle 22 units long and 10 wide at the tip, set 90 degrees from the next. This loop
        // reads PartyColors[0] to [3], so PartyColors needs at least four entries.
        var beams = new Canvas
        {
            RenderTransform = new RotateTransform(0, -100, 0)
        };
        for (var k = 0; k < 4; k++)
        {
            var angle = k * Math.PI / 2;
            var tip = new Point(-100 + Math.Cos(angle) * 22, Math.Sin(angle) * 22);
            var side = new Vector(-Math.Sin(angle), Math.Cos(angle)) * 5;
            var beam = new PathGeometry();
            beam.Figures.Add(new PathFigure(new Point(-100, 0), [
                new LineSegment(tip + side, false),
                new LineSegment(tip - side, false)
            ], true));
            Add(beams, beam,
                new SolidColorBrush(Color.FromArgb(112, PartyColors[k].R, PartyColors[k].G, PartyColors[k].B)),
                null, 0);
        }

        craft.Children.Add(beams);
        Add(craft, new EllipseGeometry(new Point(-100, 0), 2.8, 2.8),
            new RadialGradientBrush(Colors.White, Color.FromRgb(144, 152, 164)), Solid(96, 104, 112), 0.3);
        var bulbs = new List<Point>();
        // The bow row gets 8 bulbs, at x = 108 down to 76.5. Each side lane gets 32 bulbs, at x =
        // 64 down to -91, with a ±0.8 sine wobble around y = ±8.6. That makes 72 bulbs in all.
        for (var x = 108.0; x > 76; x -= 4.5)
        {
            bulbs.Add(new Point(x, 0));
        }

        foreach (var lane in new double[] { -8.6, 8.6 })
        {
            for (var x = 64.0; x > -96; x -= 5)
            {
                bulbs.Add(new Point(x, lane + Math.Sin(x * 0.4) * 0.8));
            }
        }

        // The thin wire follows the same lines as the bulbs but stays straight, under the wobble.
        Add(craft, Geometry.Parse("M108,0 H76 M64,-8.6 H-96 M64,8.6 H-96"), null,
            new SolidColorBrush(Color.FromArgb(96, 64, 64, 72)), 0.3);
        // Bulbs are dealt round-robin, so bulb j takes color j mod PartyColors.Length. Each
        // color's bulbs form one GeometryGroup, giving one Path per color instead of one per bulb.
        for (var k = 0; k < PartyColors.Length; k++)
        {
            var bunch = new GeometryGroup();
            for (var j = k; j < bulbs.Count; j += PartyColors.Length)
            {
                bunch.Children.Add(new EllipseGeometry(bulbs[j], 1.1, 1.1));
            }

            Add(craft, bunch, new SolidColorBrush(PartyColors[k]), null, 0);
        }

        // Flatten runs only after every child of a layer has been added. Shadow is added to the
        // liner before craft, so it draws underneath.
        Flatten(shadow, 0);
        Flatten(craft, PartyColors.Length);
        liner.Children.Add(shadow);
        liner.Children.Add(craft);
        return liner;
    }
}

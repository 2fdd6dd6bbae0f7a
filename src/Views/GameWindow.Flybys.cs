/*
 * Builds and animates the decorative aircraft that cross the game view: the airliner drawing, its
 * contrails, a two-stage rocket, and the routes, rides and smoke trails of flybys. FlyBy gets a
 * random straight route, with or without loops, from FlybyRoute and takes the flight time from the
 * route's sampled length and a speed. It hands both to Fly, which moves the craft canvas along the
 * route, turns each part with it and shows the craft only during the ride. A biplane also gets a
 * roll, a Smoke trail of puffs in BirdLayer and sometimes a craft tagged "RedBaron" on the same
 * route. When the ride ends, FlybyDone passes the craft to FlyBird with a wait, and every random
 * choice here draws on the shared _birdRandom.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using IslandGolf.Services;
using Shapes = System.Windows.Shapes;

namespace IslandGolf;

public partial class GameWindow : Window
{
    /// <summary>Draws the airliner around the origin, its colours passed through <paramref name="shade"/>.</summary>
    private static void AddAirliner(Canvas canvas, Func<Brush, Brush> shade)
    {
        // Every colour goes through shade, so the caller can tint the whole drawing at once; the
        // nose points along +x, so a heading of 0 from Fly's rotation points it along the route.
        var fuselage = shade(Solid(244, 246, 248));
        var trim = shade(Solid(154, 160, 168));

        // Swept wings, one on each side, with their roots at the fuselage between x = -7 and 6.
        Add(canvas, Geometry.Parse("M6,-3 L-10,-34 L-16,-34 L-7,-3 Z M6,3 L-10,34 L-16,34 L-7,3 Z"),
            fuselage, trim, 0.5);
        // Two small rectangles at y from -14.4 to -11 and from 11 to 14.4, the same heights at
        // which AddContrails starts its trails.
        Add(canvas, Geometry.Parse("M-1,-11 h-8 v-3.4 h8 Z M-1,14.4 h-8 v-3.4 h8 Z"),
            shade(Solid(144, 150, 160)), trim, 0.4);
        // Tailplanes, one on each side, between x = -24 and -34.
        Add(canvas, Geometry.Parse("M-24,-2 L-31,-12 L-34,-12 L-30,-2 Z M-24,2 L-31,12 L-34,12 L-30,2 Z"),
            fuselage, trim, 0.5);
        // Fuselage outline from a rounded nose at x = 32 to the tail at x = -34.
        Add(canvas, Geometry.Parse("M32,0 C32,-2.6 29,-3.4 25,-3.4 L-28,-3 L-34,-1 L-34,1 L-28,3 L25,3.4 C29,3.4 32,2.6 32,0 Z"),
            fuselage, trim, 0.5);
        // With no fill only the stroke shows: a 1.6-wide coloured stripe along the rear of the
        // fuselage.
        Add(canvas, Geometry.Parse("M-22,0 H-35"), null,
            shade(Solid(30, 80, 168)), 1.6);
        // Dark windows just behind the nose, with no outline.
        Add(canvas, Geometry.Parse("M27,-1.6 L30,-1 L30,1 L27,1.6 Z"),
            shade(Solid(48, 64, 88)), null, 0);
    }

    /// <summary>Two white trails fading out behind the craft, placed under everything else on it.</summary>
    private static void AddContrails(Canvas canvas)
    {
        // The start at the right and the end at the left put offset 0 at the trail's near end
        // behind the craft (x = -9) and offset 1 at its far end (x = -300) of the path's bounding
        // box.
        var contrail = new LinearGradientBrush
        {
            StartPoint = new(1, 0.5),
            EndPoint = new(0, 0.5),
        };

        // Alpha falls from 192 at the craft to 96 at 30% of the way and to fully transparent at
        // the far end.
        contrail.GradientStops.Add(new GradientStop(Color.FromArgb(192, 255, 255, 255), 0.0));
        contrail.GradientStops.Add(new GradientStop(Color.FromArgb(96, 255, 255, 255), 0.3));
        contrail.GradientStops.Add(new GradientStop(Color.FromArgb(0, 255, 255, 255), 1.0));

        // Index 0 puts the trails beneath every shape already on the canvas; each trail widens
        // from 1.8 units at the craft to 5 units at x = -300.
        canvas.Children.Insert(0, new Shapes.Path
        {
            Data = Geometry.Parse("M-9,-13.6 L-300,-15.5 L-300,-10.5 L-9,-11.8 Z M-9,11.8 L-300,10.5 L-300,15.5 L-9,13.6 Z"),
            Fill = contrail,
        });
    }

    /// <summary>
    /// A straight pass at a random heading through a random point of the view, starting and ending
    /// off screen, with <paramref name="loops"/> loops along the way.
    /// </summary>
    private PathGeometry FlybyRoute(Rect view, int loops)
    {
        static double Between(double low, double high, Random rng) =>
            low + rng.NextDouble() * (high - low);

        // A heading anywhere in the full circle, so the route can cross the view in any direction.
        var angle = Between(0, 2 * Math.PI, _birdRandom);
        var across = new Vector(Math.Cos(angle), Math.Sin(angle));          // Either way.
        // The centre lies within the middle 40% of the view on each axis.
        var centre = new Point(
            view.Left + view.Width * Between(0.3, 0.7, _birdRandom),
            view.Top + view.Height * Between(0.3, 0.7, _birdRandom));
        // Half the view's diagonal plus 200: for a 1600 by 900 view, about 918 + 200 = 1118 units
        // from the centre to each end.
        var reach = Math.Sqrt(view.Width * view.Width + view.Height * view.Height) / 2 + 200;

        var figure = new PathFigure { StartPoint = centre - across * reach };

        // Each loop leaves the line to one side and comes back around to the same point.
        for (var loop = 0; loop < loops; loop++)
        {
            // Loop points are spaced evenly strictly between -0.6 and 0.6 of reach from the
            // centre: one loop sits at the centre, two sit at -0.2 and 0.2 of reach.
            var point = centre + across * reach * ((loop + 1.0) / (loops + 1) * 1.2 - 0.6);
            var bow = Between(50, 90, _birdRandom);
            var side = _birdRandom.Next(2) == 0 ? 1.0 : -1.0;
            // round is the loop's centre, bow units to the left or right of the line, and back is
            // the point opposite on that circle, 2 × bow away from point.
            var round = point + new Vector(-across.Y, across.X) * bow * side;
            var back = round + (round - point);
            figure.Segments.Add(new LineSegment(point, true));
            var sweep = side > 0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
            // One arc cannot end where it started, so the circle is two half arcs, point to back
            // and back to point; tying the sweep to the side makes the first half bulge forward,
            // so the craft carries on into the loop instead of turning back.
            figure.Segments.Add(new ArcSegment(back, new Size(bow, bow), 0, false, sweep, true));
            figure.Segments.Add(new ArcSegment(point, new Size(bow, bow), 0, false, sweep, true));
        }

        // The route ends reach beyond the centre, mirroring the start.
        figure.Segments.Add(new LineSegment(centre + across * reach, true));
        var geometry = new PathGeometry();
        geometry.Figures.Add(figure);
        // A frozen geometry can't be changed, so the same instance can serve the position, angle
        // and smoke lookups.
        geometry.Freeze();
        return geometry;
    }

    /// <summary>One ride along the route; each part's second rotation follows the route's direction.</summary>
    private static void Fly(Canvas craft, PathGeometry path,
        TimeSpan time, TimeSpan delay, Action done = null)
    {
        // The X and Y of the route at each moment drive Canvas.Left and Top, so the canvas origin,
        // around which the drawing is centred, rides the route.
        craft.BeginAnimation(Canvas.LeftProperty, new DoubleAnimationUsingPath
        {
            PathGeometry = path,
            Source = PathAnimationSource.X,
            Duration = time,
            BeginTime = delay,
        });

        craft.BeginAnimation(Canvas.TopProperty, new DoubleAnimationUsingPath
        {
            PathGeometry = path,
            Source = PathAnimationSource.Y,
            Duration = time,
            BeginTime = delay,
        });

        // Each child Canvas must have a TransformGroup whose second member is a RotateTransform,
        // or the casts throw; other children are passed over. The Angle source gives the route's
        // heading in degrees.
        foreach (var part in craft.Children.OfType<Canvas>())
        {
            var direction = (RotateTransform)((TransformGroup)part.RenderTransform).Children[1];
            direction.BeginAnimation(RotateTransform.AngleProperty, new DoubleAnimationUsingPath
            {
                PathGeometry = path,
                Source = PathAnimationSource.Angle,
                Duration = time,
                BeginTime = delay,
            });
        }

        // BeginTime holds the keys back until delay, so until then the craft keeps its own
        // opacity; the final 0 is held after the ride, keeping it hidden.
        var show = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        show.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)));   // Visible from the start...
        show.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(time)));            // ...and hidden at the end.
        // done runs once the opacity animation ends, delay + time after the call.
        if (done is not null) show.Completed += (_, _) => done();
        craft.BeginAnimation(OpacityProperty, show);
    }

    private static double PathLength(PathGeometry path)
    {
        var length = 0.0;
        // Sums 200 straight chords between points at equal fractions of the length; a chord is
        // never longer than the curve it spans, so arcs come out slightly short.
        path.GetPointAtFractionLength(0, out var last, out _);
        for (var step = 1; step <= 200; step++)
        {
            path.GetPointAtFractionLength(step / 200.0, out var here, out _);
            length += (here - last).Length;
            last = here;
        }

        return length;
    }

    /// <summary>
    /// Sends a craft once across the view with its sound; a biplane also leaves smoke, may
    /// waggle its wings and may be followed by the Red Baron.
    /// </summary>
    private void FlyBy(Canvas craft, TimeSpan delay, Rect view)
    {
        static double Between(double low, double high, Random rng) =>
            low + rng.NextDouble() * (high - low);

        // Only a Tag of exactly "Airliner" marks an airliner; any other craft is handled as a
        // biplane.
        var airliner = craft.Tag as string == "Airliner";
        // Airliners fly straight; biplanes get 0, 1 or 2 loops.
        var path = FlybyRoute(view, airliner ? 0 : _birdRandom.Next(0, 3));
        // Time is length over speed, so a route with loops lasts longer at the same speed.
        var time = TimeSpan.FromSeconds(PathLength(path) / (airliner ? AirlinerSpeed : BiplaneSpeed));

        Fly(craft, path, time, delay, () => FlybyDone(craft, airliner));

        // Sound starts 4.5 s (airliner) or 3.5 s (biplane) before mid-flight, but never before the
        // ride: a 20 s biplane ride gives delay + 6.5 s, a 6 s one gives delay + 0.
        var begin = delay + TimeSpan.FromSeconds(Math.Max(0, time.TotalSeconds / 2 - (airliner ? 4.5 : 3.5)));

        // Biplanes are always heard, airliners half of the time.
        if (!airliner || _birdRandom.Next(2) == 0) BackdropSound("Sky",
            airliner ? SoundEffects.Kind.Airliner : SoundEffects.Kind.Biplane, begin, airliner ? 0.3 : 0.35);

        if (airliner) return;

        // Half of the time the biplane rolls over once and back somewhere along its flight.
        var roll = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        // The first key holds the normal scale, so a biplane that doesn't roll keeps BiplaneSize
        // throughout.
        roll.KeyFrames.Add(new DiscreteDoubleKeyFrame(BiplaneSize, KeyTime.FromTimeSpan(TimeSpan.Zero)));

        if (_birdRandom.Next(2) == 0)
        {
            // The roll starts between 30% and 60% of the flight; ScaleY passes through zero to
            // -BiplaneSize 0.4 s later, mirroring the plane across its route, and is back by 0.8
            // s.
            var rollAt = time.TotalSeconds * Between(0.3, 0.6, _birdRandom);
            roll.KeyFrames.Add(new DiscreteDoubleKeyFrame(
                BiplaneSize, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(rollAt))));
            roll.KeyFrames.Add(new EasingDoubleKeyFrame(
                -BiplaneSize, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(rollAt + 0.4)),
                new SineEase { EasingMode = EasingMode.EaseInOut }));
            roll.KeyFrames.Add(new EasingDoubleKeyFrame(
                BiplaneSize, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(rollAt + 0.8)),
                new SineEase { EasingMode = EasingMode.EaseInOut }));
        }

        // The same roll goes to the first transform of every part, which must be a ScaleTransform.
        foreach (var part in craft.Children.OfType<Canvas>())
            ((ScaleTransform)((TransformGroup)part.RenderTransform).Children[0])
                .BeginAnimation(ScaleTransform.ScaleYProperty, roll);

        Smoke(path, time, delay, view);

        // If no Canvas in BirdLayer is tagged "RedBaron", no random number is drawn; otherwise it
        // follows one time in three.
        var rival = BirdLayer.Children.OfType<Canvas>()
            .FirstOrDefault(c => c.Tag as string == "RedBaron");
        if (rival is null || _birdRandom.Next(3) != 0) return;

        // It flies the same frozen route at the same speed BaronLag seconds behind, with its smoke
        // and sound shifted by the same lag; no done callback is passed to its ride.
        var rivalDelay = delay + TimeSpan.FromSeconds(BaronLag);
        Fly(rival, path, time, rivalDelay);
        Smoke(path, time, rivalDelay, view);
        BackdropSound("Sky", SoundEffects.Kind.Biplane, begin + TimeSpan.FromSeconds(BaronLag), 0.3);
    }

    /// <summary>The craft is out of sight: the airliner comes back in a minute or two, the biplane sooner.</summary>
    private void FlybyDone(Canvas craft, bool airliner) =>
        FlyBird(craft, TimeSpan.FromSeconds(airliner ? BirdBetween(40d, 90d) : BirdBetween(30d, 60d)));

    /// <summary>
    /// A trail of growing, fading puffs along a path, one every 0.07 seconds of the flight, over
    /// the first <paramref name="until"/> of it and only inside <paramref name="view"/>.
    /// </summary>
    private void Smoke(PathGeometry path, TimeSpan time, TimeSpan delay, Rect view,
        double size = 10, double grow = 2.6, double behind = 0,
        double until = 1, Func<double, double> progress = null)
    {
        static double Between(double low, double high, Random rng) =>
            low + rng.NextDouble() * (high - low);
        // One brush for every puff of this trail: near-opaque white at the centre fading to
        // transparent at the rim.
        var puffColour = new RadialGradientBrush();
        puffColour.GradientStops.Add(new GradientStop(Color.FromArgb(224, 255, 255, 255), 0.0));
        puffColour.GradientStops.Add(new GradientStop(Color.FromArgb(144, 244, 246, 250), 0.5));
        puffColour.GradientStops.Add(new GradientStop(Color.FromArgb(0, 240, 242, 248), 1.0));

        // One puff per 0.07 s of flight: a 20 s flight with until = 1 gives about 286 candidates,
        // and a zero time gives none.
        for (double t = 0; t < time.TotalSeconds * until; t += 0.07)
        {
            // Without progress the share of time is used as the share of length, matching a steady
            // ride; progress remaps it for a craft whose place on the path isn't proportional to
            // time.
            path.GetPointAtFractionLength(
                progress is null ? t / time.TotalSeconds : progress(t / time.TotalSeconds),
                out var at, out var forward);

            if (behind > 0) at -= (Vector)forward / ((Vector)forward).Length * behind;  // Set back along the route.

            // Only the puff's centre is tested, so a puff near the edge can still reach past view.
            if (!view.Contains(at)) continue;

            var puff = new Shapes.Ellipse
            {
                Width = size,
                Height = size,
                Fill = puffColour,
                Opacity = 0,
                RenderTransform = new ScaleTransform(0.6, 0.6, size / 2, size / 2),
            };

            Canvas.SetLeft(puff, at.X - size / 2);
            Canvas.SetTop(puff, at.Y - size / 2);
            // Each new puff also goes under the earlier ones, so older puffs stay on top.
            BirdLayer.Children.Insert(0, puff);       // Under the craft.

            // A puff appears 0.05 s after the craft passes its point, shifted by the ride's delay;
            // until then it stays at opacity 0.
            var appears = delay + TimeSpan.FromSeconds(t + 0.05);
            // Puffs larger than the default 10 last 1.6 times as long: 4 to 5.6 s instead of 2.5
            // to 3.5 s.
            var fadeTime = TimeSpan.FromSeconds(Between(2.5, 3.5, _birdRandom) * (size > 10 ? 1.6 : 1));

            // The scale grows, fast at first, from 0.6 to grow ± 15% about the puff's centre; one
            // animation drives both axes, so the puff stays round.
            var grows = new DoubleAnimation(
                0.6, grow * Between(0.85, 1.15, _birdRandom), fadeTime) { BeginTime = appears,
                    EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut } };
            ((ScaleTransform)puff.RenderTransform).BeginAnimation(ScaleTransform.ScaleXProperty, grows);
            ((ScaleTransform)puff.RenderTransform).BeginAnimation(ScaleTransform.ScaleYProperty, grows);

            var dies = new DoubleAnimationUsingKeyFrames { BeginTime = appears };
            dies.KeyFrames.Add(new DiscreteDoubleKeyFrame(0.8, KeyTime.FromTimeSpan(TimeSpan.Zero)));
            dies.KeyFrames.Add(new EasingDoubleKeyFrame   // No holding: it fades from the moment it appears.
                (0, KeyTime.FromTimeSpan(fadeTime), new QuadraticEase { EasingMode = EasingMode.EaseIn }));
            // Removing each puff when its fade ends keeps BirdLayer from filling with spent puffs.
            dies.Completed += (_, _) => BirdLayer.Children.Remove(puff);
            puff.BeginAnimation(OpacityProperty, dies);
        }
    }

    /// <summary>A hidden two-stage rocket around the origin; each stage can be moved on its own.</summary>
    private static Canvas MakeRocket()
    {
        // Runs from near-white at the top through yellow and orange to transparent at the bottom;
        // each call makes a new brush.
        Brush Flame()
        {
            var colour = new LinearGradientBrush
            {
                StartPoint = new Point(0.5, 0),
                EndPoint = new Point(0.5, 1),
            };

            colour.GradientStops.Add(new GradientStop(Color.FromRgb(255, 255, 240), 0.0));
            colour.GradientStops.Add(new GradientStop(Color.FromRgb(255, 216, 96), 0.3));
            colour.GradientStops.Add(new GradientStop(Color.FromArgb(192, 255, 112, 24), 0.65));
            colour.GradientStops.Add(new GradientStop(Color.FromArgb(0, 255, 80, 16), 1.0));
            return colour;
        }

        // The first rotation turns the nose tip at y = -42 to x = 42, so a heading of 0 from the
        // second rotation points the rocket along +x, as with the airliner.
        var craft = new Canvas
        {
            Opacity = 0,
            Tag = "Rocket",
            RenderTransform = new TransformGroup
            {
                Children = { new RotateTransform(90), new RotateTransform() },  // Nose along the x axis, then the heading.
            },
        };

        var fuselage = new SolidColorBrush(Color.FromRgb(244, 244, 242));
        var bevel = new SolidColorBrush(Color.FromRgb(154, 154, 152));
        var windows = new SolidColorBrush(Color.FromRgb(28, 28, 32));

        // Each stage has its own TranslateTransform, so it can be shifted apart from the other.
        var lower = new Canvas { RenderTransform = new TranslateTransform() };
        // Exhaust from y = 30 to 62; its scale is centred at (0, 30), the nozzle, so scaling
        // stretches the flame away from the engine.
        lower.Children.Add(new Shapes.Path
        {
            Data = Geometry.Parse("M-2.6,30 C-4,40 -3,52 0,62 C3,52 4,40 2.6,30 Z"),
            Fill = Flame(),
            RenderTransform = new ScaleTransform(1, 1, 0, 30),
        });
        // Lower stage body from y = -10 to 28.
        lower.Children.Add(new Shapes.Path
        {
            Data = Geometry.Parse("M-3,-10 H3 V28 H-3 Z"),
            Fill = fuselage,
            Stroke = bevel,
            StrokeThickness = 0.4,
        });
        // Dark bands at both ends of the lower body.
        lower.Children.Add(new Shapes.Path
        {
            Data = Geometry.Parse("M-3,-10 H3 V-6 H-3 Z M-3,26 H3 V28 H-3 Z"),
            Fill = windows,
        });
        // Two short strokes near the top and two fins at the base of the lower stage.
        lower.Children.Add(new Shapes.Path
        {
            Data = Geometry.Parse("M-3,-5 L-5.2,-4 M3,-5 L5.2,-4 M-3,20 L-4.4,28 M3,20 L4.4,28"),
            Stroke = windows,
            StrokeThickness = 0.9,
        });
        // Nozzle joining the body's base at y = 28 to the flame at 30.4.
        lower.Children.Add(new Shapes.Path
        {
            Data = Geometry.Parse("M-2.4,28 L-2.8,30.4 H2.8 L2.4,28 Z"),
            Fill = new SolidColorBrush(Color.FromRgb(80, 80, 84)),
        });
        craft.Children.Add(lower);

        var upper = new Canvas { RenderTransform = new TranslateTransform() };
        // Upper stage flame from y = -10 to 8, over the top of the lower stage, which it would
        // cover if shown while the stages are together.
        upper.Children.Add(new Shapes.Path
        {
            Data = Geometry.Parse("M-1.4,-10 C-2.4,-4 -2,2 0,8 C2,2 2.4,-4 1.4,-10 Z"),
            Fill = Flame(),
            Opacity = 0,     // Hidden at first.
        });
        // Upper body from y = -24 to -10, meeting the lower stage at -10.
        upper.Children.Add(new Shapes.Path
        {
            Data = Geometry.Parse("M-3,-24 H3 V-10 H-3 Z"),
            Fill = fuselage,
            Stroke = bevel,
            StrokeThickness = 0.4,
        });
        // Nose cone from y = -24 up to its tip at -42.
        upper.Children.Add(new Shapes.Path
        {
            Data = Geometry.Parse("M-3.6,-24 V-33 C-3.6,-38 -1.6,-41 0,-42 C1.6,-41 3.6,-38 3.6,-33 V-24 Z"),
            Fill = fuselage,
            Stroke = bevel,
            StrokeThickness = 0.4,
        });
        // Faint line down the middle of the nose cone.
        upper.Children.Add(new Shapes.Path
        {
            Data = Geometry.Parse("M0,-41.6 V-24"),
            Stroke = new SolidColorBrush(Color.FromArgb(80, 96, 96, 96)),
            StrokeThickness = 0.3,
        });
        craft.Children.Add(upper);

        return craft;
    }

    /// <summary>Share of the climb covered at time <paramref name="t"/>: accelerating up to 0.7, then steady, reaching 1 at t = 1.</summary>
    private static double Climbed(double t) =>
        t < RocketAcceleration ? t * t / (RocketAcceleration * 1.3) : (2 * t - RocketAcceleration) / 1.3;
}

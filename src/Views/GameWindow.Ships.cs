/*
 * Animates backdrop life in the game window: an owl's waking routine and ships crossing the camera
 * view with horns, cruise-liner fireworks and foam wakes. LaunchShips puts three ships into
 * WhaleLayer, and SailNext picks one for Steam. Steam finds an open-water route with ShipRoute and
 * animates the crossing. When that animation completes it calls SailNext again, so the loop
 * continues until _whalesSwimming is false or the ships leave WhaleLayer. AddWake runs alongside
 * each crossing on a DispatcherTimer. All randomness comes from the shared _birdRandom, and
 * _lastShip and _lastHoot carry state between calls.
 */
using IslandGolf.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace IslandGolf
{
    public partial class GameWindow : Window
    {
        /// <summary>
        /// Runs one waking spell for an owl, then reschedules itself through OwlAfter. The visual
        /// tree must match the indices used below: owl.Children[1] is the head canvas, whose
        /// children [1] and [2] are the mask and the eyes. The head's RenderTransform must be a
        /// TransformGroup with a RotateTransform at [0] and a TranslateTransform at [1]. The mother
        /// owl, tagged "Owl", stays awake longer, sways less and is the only one that hoots.
        /// </summary>
        private void WakeOwl(Canvas owl, int showing)
        {
            double Between(double low, double high) => low + _birdRandom.NextDouble() * (high - low);

            static TimeSpan At(double seconds) => TimeSpan.FromSeconds(seconds);

            var mother = owl.Tag is "Owl";
            var head = (Canvas)owl.Children[1];
            var mask = head.Children[1];
            var eyes = head.Children[2];
            var headMoves = (TransformGroup)head.RenderTransform;

            // Length of the spell in seconds; the closing frames are timed from it.
            var awake = mother ? Between(4.5, 7) : Between(3, 5.5);
            var eyesOpen = new DoubleAnimationUsingKeyFrames();
            var maskShown = new DoubleAnimationUsingKeyFrames();
            eyesOpen.KeyFrames.Add(new LinearDoubleKeyFrame(0, At(0)));
            eyesOpen.KeyFrames.Add(new LinearDoubleKeyFrame(1, At(0.25)));
            maskShown.KeyFrames.Add(new LinearDoubleKeyFrame(0, At(0)));
            maskShown.KeyFrames.Add(new EasingDoubleKeyFrame(1, At(0.5), new SineEase()));
            // Blinks start 1.6 to 2.6 s in and recur every 1.4 to 2.6 s, stopping before awake -
            // 0.8 so none overlaps the closing fade. For example, with awake = 5 and a first blink
            // at 2.0, a blink at 4.0 is allowed because 4.0 < 4.2, and the next would be at 5.4 or
            // later, so the loop ends.
            for (var blink = Between(1.6, 2.6); blink < awake - 0.8; blink += Between(1.4, 2.6))
            {
                eyesOpen.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, At(blink)));
                eyesOpen.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, At(blink + 0.14)));
            }
            // Eyes stay open until awake and then close over 0.3 s; the mask lingers and eases out
            // over 0.7 s.
            eyesOpen.KeyFrames.Add(new LinearDoubleKeyFrame(1, At(awake)));
            eyesOpen.KeyFrames.Add(new LinearDoubleKeyFrame(0, At(awake + 0.3)));
            maskShown.KeyFrames.Add(new LinearDoubleKeyFrame(1, At(awake)));
            maskShown.KeyFrames.Add(new EasingDoubleKeyFrame(0, At(awake + 0.7), new SineEase()));
            foreach (var animation in new[] { eyesOpen, maskShown })
                Timeline.SetDesiredFrameRate(animation, 20);
            eyes.BeginAnimation(UIElement.OpacityProperty, eyesOpen);
            mask.BeginAnimation(UIElement.OpacityProperty, maskShown);

            var lean = new DoubleAnimationUsingKeyFrames();
            lean.KeyFrames.Add(new LinearDoubleKeyFrame(0, At(0)));
            // Peak head tilt in degrees, applied as ±sway.
            var sway = mother ? 16 : 28;
            // Head bends fall 1.2 to 2.2 s apart and stop before awake - 0.4; the head then eases
            // back to upright at awake + 0.6.
            for (var bend = Between(0.6, 1.2); bend < awake - 0.4; bend += Between(1.2, 2.2))
                lean.KeyFrames.Add(new EasingDoubleKeyFrame(Between(-sway, sway), KeyTime.FromTimeSpan(At(bend)), new SineEase { EasingMode = EasingMode.EaseInOut }));
            lean.KeyFrames.Add(new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(At(awake + 0.6)), new SineEase { EasingMode = EasingMode.EaseInOut }));
            Timeline.SetDesiredFrameRate(lean, 20);

            ((RotateTransform)headMoves.Children[0]).BeginAnimation(RotateTransform.AngleProperty, lean);
            // The hoot falls between 1 s and awake - 2.8 s, with the upper bound floored at 1.1 s.
            // For awake = 6 that range is 1.0 to 3.2 s.
            var hootAfter = Between(1.0, Math.Max(1.1, awake - 2.8));
            var hootTime = DateTime.Now + At(hootAfter);
            if (mother)
            {
                // _lastHoot is shared, so a hoot within 4 s of the previously scheduled one,
                // before or after it, is skipped entirely, sound and head bob alike.
                if (Math.Abs((hootTime - _lastHoot).TotalSeconds) > 4)
                {
                    _lastHoot = hootTime;
                    BackdropSound("Night", SoundEffects.Kind.Owl, At(hootAfter), 0.3);
                    var hoots = new DoubleAnimationUsingKeyFrames();
                    hoots.KeyFrames.Add(new LinearDoubleKeyFrame(0, At(0)));
                    // Each offset in Hoos is a beat after hootAfter. On each beat the head drops
                    // 2.2 units in Y over 0.08 s and is back by 0.2 s.
                    foreach (var beat in Hoos)
                    {
                        hoots.KeyFrames.Add(new LinearDoubleKeyFrame(0, At(hootAfter + beat)));
                        hoots.KeyFrames.Add(new EasingDoubleKeyFrame(2.2, At(hootAfter + beat + 0.08), new SineEase()));
                        hoots.KeyFrames.Add(new EasingDoubleKeyFrame(0, At(hootAfter + beat + 0.2), new SineEase()));
                    }
                    Timeline.SetDesiredFrameRate(hoots, 24);
                    ((TranslateTransform)headMoves.Children[1]).BeginAnimation(TranslateTransform.YProperty, hoots);
                }
            }
            // The next spell comes after this one ends plus a random rest: 14 to 30 s for the
            // mother, 9 to 22 s otherwise. WakeOwl passes itself as the callback and passes
            // showing through unchanged.
            OwlAfter(awake + Between(mother ? 14 : 9, mother ? 30 : 22), showing, owl, WakeOwl);
        }
        /// <summary>
        /// Falls back to the full screen rectangle whenever the view model has no camera view.
        /// </summary>
        private Rect InView()
        {
            var view = _gameVm.CameraView;
            return view ?? new Rect(0, 0, _gameVm.ScreenWidth, _gameVm.ScreenHeight);
        }
        /// <summary>
        /// Builds a random curved path through the view. The direction is uniform over a full turn
        /// and the midpoint lies in the central half of the view. Both ends sit reach away from the
        /// midpoint, where reach is half the view's diagonal plus beyond. The Bezier control point
        /// is pushed sideways by up to ±bend × reach.
        /// </summary>
        private PathGeometry AcrossView(double beyond, double bend)
        {
            double Between(double low, double high) => low + _birdRandom.NextDouble() * (high - low);

            var view = InView();
            var towards = Between(0, 2 * Math.PI);
            var along = new Vector(Math.Cos(towards), Math.Sin(towards));
            var across = new Vector(-along.Y, along.X);
            var middle = new Point(view.Left + view.Width * Between(0.25, 0.75),
                                   view.Top + view.Height * Between(0.25, 0.75));
            var reach = Math.Sqrt(view.Width * view.Width + view.Height * view.Height) / 2 + beyond;
            var glide = new PathGeometry();
            glide.Figures.Add(new PathFigure(middle - along * reach,
                new[] { new QuadraticBezierSegment(
                    middle + across * reach * Between(-bend, bend),
                    middle + along * reach, isStroked: true) }, false));
            // Frozen so the geometry cannot change while the path animations read it.
            glide.Freeze();
            return glide;
        }
        /// <summary>
        /// Moves a canvas along path after delay, animating Left, Top and the rotation angle from
        /// the path's tangent. Opacity snaps to 1 when motion begins and to 0 at the end, and
        /// completion of that opacity animation invokes then.
        /// </summary>
        private static void Along(Canvas thing, PathGeometry path, double seconds,
            TimeSpan delay, Action then, int frameRate = 30)
        {
            var duration = TimeSpan.FromSeconds(seconds);
            var x = new DoubleAnimationUsingPath { PathGeometry = path, Source = PathAnimationSource.X, Duration = duration, BeginTime = delay };
            var y = new DoubleAnimationUsingPath { PathGeometry = path, Source = PathAnimationSource.Y, Duration = duration, BeginTime = delay };
            var heading = new DoubleAnimationUsingPath { PathGeometry = path, Source = PathAnimationSource.Angle, Duration = duration, BeginTime = delay };
            foreach (var animation in new Timeline[] { x, y, heading })
                Timeline.SetDesiredFrameRate(animation, frameRate);

            thing.BeginAnimation(Canvas.LeftProperty, x);
            thing.BeginAnimation(Canvas.TopProperty, y);
            // The rotation is either the RenderTransform itself or the last child of a
            // TransformGroup; any other transform makes the cast throw.
            var turn = thing.RenderTransform as RotateTransform
                ?? (RotateTransform)((TransformGroup)thing.RenderTransform).Children[^1];
            turn.BeginAnimation(RotateTransform.AngleProperty, heading);

            var shown = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
            shown.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)));
            shown.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(duration)));
            shown.Completed += (_, _) => then();
            thing.BeginAnimation(UIElement.OpacityProperty, shown);
        }
        /// <summary>
        /// Approximates the curve length by flattening it into straight pieces and summing the
        /// distances between consecutive points. Only PolyLineSegment and LineSegment pieces are
        /// counted.
        /// </summary>
        private static double Length(PathGeometry path)
        {
            var flat = path.GetFlattenedPathGeometry();
            double total = 0;
            foreach (var figure in flat.Figures)
            {
                var here = figure.StartPoint;
                foreach (var polyline in figure.Segments.OfType<PolyLineSegment>())
                    foreach (var next in polyline.Points)
                    { total += (next - here).Length; here = next; }
                foreach (var line in figure.Segments.OfType<LineSegment>())
                { total += (line.Point - here).Length; here = line.Point; }
            }
            return total;
        }
        /// <summary>
        /// Looks two levels down, at canvases inside the ship's child canvases, for parts named
        /// "Barge".
        /// </summary>
        private static IEnumerable<Canvas> Barges(Canvas ship) =>
                    ship.Children.OfType<Canvas>()
                                 .SelectMany(part => part.Children.OfType<Canvas>())
                                 .Where(part => part.Name == "Barge");

        /// <summary>
        /// Any tag other than the liner or freighter counts as a tug, and it is a towing tug when
        /// at least one barge is visible.
        /// </summary>
        private static ShipKind KindOf(Canvas ship) => (ship.Tag as string) switch
        {
            "CruiseLiner" => Liner,
            "Freighter" => Freighter,
            _ => Barges(ship).Any(barge => barge.Visibility == Visibility.Visible) ? TugTowing : Tug,
        };

        /// <summary>
        /// Rebuilds the fleet from scratch and schedules the first crossing 15 to 30 s later.
        /// </summary>
        private void LaunchShips()
        {
            _ships.Clear();
            _lastShip = null;
            foreach (var ship in new[] { MakeCruiseLiner(), MakeFreighter(), MakeTugboat() })
            {
                _ships.Add(ship);
                WhaleLayer.Children.Add(ship);
            }
            SailNext(TimeSpan.FromSeconds(15 + _birdRandom.NextDouble() * 15));
        }
        private void SailNext(TimeSpan delay)
        {
            // Stops the sailing loop when it is switched off, when there are no ships, or when the
            // first ship is no longer in WhaleLayer.
            if (!_whalesSwimming || _ships.Count == 0 || !ReferenceEquals(_ships[0].Parent, WhaleLayer)) return;
            // Excludes the previous ship, so the same one never sails twice in a row.
            var others = _ships.Where(ship => !ReferenceEquals(ship, _lastShip))
                               .ToList();
            var ship = others[_birdRandom.Next(others.Count)];
            _lastShip = ship;
            Steam(ship, delay);
        }

        /// <summary>
        /// Tries up to 60 random crossings and returns the first whose in-view stretch is open
        /// water clear of scenery, or null.
        /// </summary>
        private (Point From, Point To)? ShipRoute(Rect view, ShipKind kind)
        {
            double Between(double low, double high) => low + _birdRandom.NextDouble() * (high - low);

            var reach = Math.Sqrt(view.Width * view.Width + view.Height * view.Height) / 2;
            for (int attempt = 0; attempt < 60; attempt++)
            {
                // Heading is roughly east or west, within ±0.5 rad.
                var towards = (_birdRandom.Next(2) == 0 ? 0 : Math.PI) + Between(-0.5, 0.5);
                var along = new Vector(Math.Cos(towards), Math.Sin(towards));
                var middle = new Point(view.Left + view.Width * Between(0.15, 0.85),
                                       view.Top + view.Height * Between(0.15, 0.85));
                // The ends lie beyond half the diagonal from the midpoint, plus the ship's bow or
                // stern length times Size, plus a 20-unit margin.
                var entry = middle - along * (reach + kind.Ahead * kind.Size + 20);
                var exit = middle + along * (reach + kind.Behind * kind.Size + 20);

                bool clear = true;
                // The route is sampled about every 15 units. Only samples inside the view are
                // tested, each with a clearance of (Beam + 5) × Size.
                int steps = (int)((exit - entry).Length / 15);
                for (int s = 0; s <= steps && clear; s++)
                {
                    var point = entry + (exit - entry) * s / steps;
                    var beam = (kind.Beam + 5) * kind.Size;
                    if (view.Contains(point) && (!_gameVm.IsOpenWater(point, beam) || !_gameVm.IsClearOfScenery(point, beam)))
                        clear = false;
                }
                if (clear) return (entry, exit);
            }
            return null;
        }

        private void Steam(Canvas ship, TimeSpan delay)
        {
            var view = _gameVm.CameraView ?? new Rect(0, 0, _gameVm.ScreenWidth, _gameVm.ScreenHeight);
            var tug = ship.Tag is "Tugboat";
            if (tug)
            {
                // Towing is chosen 50/50 here, and this must happen before KindOf, which reads
                // barge visibility to pick the tug's kind.
                var towing = _birdRandom.Next(2) == 0 ? Visibility.Visible : Visibility.Collapsed;
                foreach (var barge in Barges(ship)) barge.Visibility = towing;
            }
            var kind = KindOf(ship);
            var route = ShipRoute(view, kind);
            // With no clear route, a 10 s opacity animation from 0 to 0 acts as a wait, and
            // SailNext then tries again immediately.
            if (route is not var (from, to))
            {
                var vanish = new DoubleAnimation(0, 0, Seconds(10)) { BeginTime = delay };
                vanish.Completed += (_, _) => { if (ReferenceEquals(ship.Parent, WhaleLayer)) SailNext(TimeSpan.Zero); };
                ship.BeginAnimation(UIElement.OpacityProperty, vanish);
                return;
            }
            var way = to - from;
            // Travel time is route length divided by speed; the vector is normalized only after
            // that, because the length is needed first.
            var time = way.Length / kind.Speed;
            way.Normalize();
            var side = new Vector(-way.Y, way.X);

            var heading = Math.Atan2(way.Y, way.X) * 180 / Math.PI;
            // Every part's TransformGroup must hold its RotateTransform at index [1].
            foreach (Canvas part in ship.Children)
                ((RotateTransform)((TransformGroup)part.RenderTransform).Children[1]).Angle = heading;
            if (ship.Tag is "CruiseLiner")
                StartParty((Canvas)ship.Children[1]);

            var moveX = new DoubleAnimation(from.X, to.X, Seconds(time)) { BeginTime = delay };
            var moveY = new DoubleAnimation(from.Y, to.Y, Seconds(time)) { BeginTime = delay };
            Timeline.SetDesiredFrameRate(moveX, 30);
            Timeline.SetDesiredFrameRate(moveY, 30);
            ship.BeginAnimation(Canvas.LeftProperty, moveX);
            ship.BeginAnimation(Canvas.TopProperty, moveY);
            // The ship stays fully shown for the whole crossing and fades over the final 0.1 s.
            // Completion schedules the next sailing 15 to 40 s later, but only while the ship is
            // still in WhaleLayer.
            var show = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
            show.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)));
            show.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(Seconds(time))));
            show.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(Seconds(time + 0.1))));
            show.Completed += (_, _) => { if (ReferenceEquals(ship.Parent, WhaleLayer)) SailNext(Seconds(BirdBetween(15, 40))); };
            ship.BeginAnimation(UIElement.OpacityProperty, show);

            // Scans in 0.5 s steps for the first and last moments the ship is inside the view. If
            // it never is, the defaults cover the whole crossing.
            var visibleFrom = 0.0; var visibleTill = time;
            for (var t = 0.0; t < time; t += 0.5)
                if (view.Contains(from + way * kind.Speed * t)) { visibleFrom = t; break; }
            for (var t = time; t > 0; t -= 0.5)
                if (view.Contains(from + way * kind.Speed * t)) { visibleTill = t; break; }
            // The horn sounds ahead of the ship appearing: 1 s early for a tug, 4 s early
            // otherwise, never before delay.
            BackdropSound("Ocean", tug
                ? SoundEffects.Kind.TugboatHorn
                : SoundEffects.Kind.ShipHorn, delay + Seconds(Math.Max(0, visibleFrom - (tug ? 1 : 4))), tug ? 0.35 : 0.5);
            if (ship.Tag is "CruiseLiner")
            {
                // The party sound starts 6 s before the middle of the visible span.
                BackdropSound("Ocean", SoundEffects.Kind.CruiseParty,
                    delay + Seconds(Math.Max(0, (visibleFrom + visibleTill) / 2 - 6)), 0.4);

                // Fireworks begin 2 to 5 s after the ship appears and repeat every 3 to 7 s until
                // 1 s before it leaves. Each is placed near where the ship is at that moment, ±30
                // sideways and -80 to +60 along its course.
                for (var shot = visibleFrom + BirdBetween(2, 5); shot < visibleTill - 1; shot += BirdBetween(3, 7))
                {
                    var at = from + way * kind.Speed * shot
                               + side * BirdBetween(-30, 30) + way * BirdBetween(-80, 60);
                    Firework(at, delay + Seconds(shot), BirdBetween(26, 42));
                    BackdropSound("Ocean", SoundEffects.Kind.Firework, delay + Seconds(shot), 0.3);
                }
            }
            AddWake(ship, kind, way, time, delay);
        }

        /// <summary>
        /// Drops foam puffs behind a moving ship for the length of its crossing.
        /// </summary>
        private void AddWake(Canvas ship, ShipKind kind, Vector way, double time, TimeSpan delay)
        {
            var side = new Vector(-way.Y, way.X);
            var foam = new RadialGradientBrush
            {
                GradientStops =
                {
                    new GradientStop(Color.FromArgb(224, 244, 250, 255), 0),
                    new GradientStop(Color.FromArgb(144, 220, 238, 248), 0.55),
                    new GradientStop(Color.FromArgb(0, 208, 230, 244), 1),
                },
            };
            // Frozen so one brush can fill every puff.
            foam.Freeze();
            var beam = kind.Stern.Y * kind.Size;
            // Three emission points in ship units: the two stern quarters and a centreline point
            // behind the stern.
            var quarters = new[] { new Vector(kind.Stern.X, -kind.Stern.Y),
                                   kind.Stern, new Vector(kind.Stern.X - kind.Stern.Y * 0.8, 0) };
            // One set of puffs per 26 units travelled. For example, a speed of 13 gives a puff
            // every 2 s.
            var every = TimeSpan.FromSeconds(26 / kind.Speed);
            var started = DateTime.Now + delay;

            // The first tick lands when the ship starts moving, after delay, and each later tick
            // uses every.
            var timer = new DispatcherTimer { Interval = delay > TimeSpan.Zero ? delay : every };
            timer.Tick += (_, _) =>
            {
                timer.Interval = every;

                // The timer ends itself when sailing stops, when the ship is removed, or once the
                // crossing time has passed since the start.
                if (!_whalesSwimming || !ReferenceEquals(ship.Parent, WhaleLayer) || DateTime.Now - started > TimeSpan.FromSeconds(time))
                {
                    timer.Stop();
                    return;
                }

                Point position = new(Canvas.GetLeft(ship), Canvas.GetTop(ship));

                // Skips a tick without stopping the timer when the position is unset (NaN) or the
                // ship is off screen.
                if (double.IsNaN(position.X) || !(_gameVm.CameraView ?? new Rect(0, 0, _gameVm.ScreenWidth, _gameVm.ScreenHeight)).Contains(position))
                {
                    return;
                }

                foreach (Vector quarter in quarters)
                {
                    Point origin = position + (way * quarter.X * kind.Size) + (side * quarter.Y * kind.Size);
                    // The centreline puff is 1.6 beams wide and the quarter puffs 1.1 beams.
                    double size = (quarter.Y == 0 ? 1.6 : 1.1) * beam;
                    Ellipse puff = new()
                    {
                        Width = size,
                        Height = size,
                        Fill = foam,
                        Opacity = 0,
                        RenderTransform = new ScaleTransform(0.5, 0.5, size / 2, size / 2)
                    };

                    Canvas.SetLeft(puff, origin.X - (size / 2) + BirdBetween(-2d, 2d));
                    Canvas.SetTop(puff, origin.Y - (size / 2) + BirdBetween(-2d, 2d));
                    // Inserted at index 0 so each puff draws beneath everything else in
                    // WhaleLayer.
                    WhaleLayer.Children.Insert(0, puff);

                    TimeSpan life = TimeSpan.FromSeconds(BirdBetween(3.5, 4.5));
                    IEasingFunction soft = new QuadraticEase { EasingMode = EasingMode.EaseOut };
                    // Grows from half size to 1.8 to 2.4 times around its own centre over a life
                    // of 3.5 to 4.5 s.
                    DoubleAnimation swell = new(0.5, BirdBetween(1.8, 2.4), life)
                    {
                        EasingFunction = soft
                    };

                    Timeline.SetDesiredFrameRate(swell, 15);
                    ((ScaleTransform)puff.RenderTransform).BeginAnimation(ScaleTransform.ScaleXProperty, swell);
                    ((ScaleTransform)puff.RenderTransform).BeginAnimation(ScaleTransform.ScaleYProperty, swell);

                    // Only the quarter puffs drift, moving outward on their own side by 2.2 to 3
                    // beams.
                    if (quarter.Y != 0)
                    {
                        Vector push = side * Math.Sign(quarter.Y) * beam * BirdBetween(2.2, 3d);
                        DoubleAnimation left = new(Canvas.GetLeft(puff), Canvas.GetLeft(puff) + push.X, life) { EasingFunction = soft };
                        DoubleAnimation top = new(Canvas.GetTop(puff), Canvas.GetTop(puff) + push.Y, life) { EasingFunction = soft };

                        Timeline.SetDesiredFrameRate(left, 15);
                        Timeline.SetDesiredFrameRate(top, 15);
                        puff.BeginAnimation(Canvas.LeftProperty, left);
                        puff.BeginAnimation(Canvas.TopProperty, top);
                    }

                    DoubleAnimationUsingKeyFrames fade = new();
                    // Starts at 0.45 on the centreline and 0.55 at the quarters, then fades to 0.
                    fade.KeyFrames.Add(new DiscreteDoubleKeyFrame(quarter.Y == 0 ? 0.45 : 0.55, KeyTime.FromTimeSpan(TimeSpan.Zero)));
                    fade.KeyFrames.Add(new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(life), new QuadraticEase { EasingMode = EasingMode.EaseIn }));
                    Timeline.SetDesiredFrameRate(fade, 15);
                    // Removing each finished puff keeps WhaleLayer from filling up.
                    fade.Completed += (_, _) => WhaleLayer.Children.Remove(puff);
                    puff.BeginAnimation(OpacityProperty, fade);
                }
            };
            timer.Start();
        }
    }
}

/*
 * Runs two looping backdrop animations on the arcade layer and builds key-frame tracks for a
 * walking grey figure. Slink and ShootRock each wait out a delay on a pool thread, move back onto
 * the dispatcher, and stop if `_arcadeAlive` is false or their canvas is no longer a child of
 * ArcadeLayer. Otherwise they rebuild their shapes and animations and schedule their own next run.
 * Slink reschedules itself directly, while ShootRock does so from the Completed event of the
 * canvas fade. Both draw their randomness from `_birdRandom`. SneakTrack appends key frames at a
 * running `Time`, so each call picks up where the previous one ended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using IslandGolf.Services;

namespace IslandGolf;

public partial class GameWindow : Window
{
    // A pixel snake crawls an L-shaped path to an apple, eats it and grows by
    // one segment up to its longest, then looks for the next apple.
    void Slink(Canvas snake, List<Point>? trail, TimeSpan delay)
    {
        // The method returns at once with the task discarded; the continuation runs off the UI
        // thread, so every shape and animation is built inside Dispatcher.InvokeAsync.
        _ = Task.Delay(delay).ContinueWith(task => Dispatcher.InvokeAsync(() =>
        {
            double Between(double low, double high) => low + _birdRandom.NextDouble() * (high - low);
            // Returning here without rescheduling is the only way the snake loop ends.
            if (!_arcadeAlive || !ReferenceEquals(snake.Parent, ArcadeLayer)) return;

            // A running opacity animation would override the local value, so it is removed before
            // Opacity is reset to 1.
            snake.BeginAnimation(OpacityProperty, null);
            snake.Opacity = 1;
            // A new snake is placed when there is no trail, which happens on the first run and
            // after a failed path search, or when the head no longer passes IsOpenWater.
            if (trail == null || !_gameVm.IsOpenWater(trail[0], 14))
            {
                // If OpenGround finds nothing, the snake tries again in 5 seconds.
                if (OpenGround(40) is not Point start)
                {
                    Slink(snake, null, TimeSpan.FromSeconds(5));
                    return;
                }
                // Every SnakeStart segment starts stacked on the same snapped cell and they spread
                // out as the body follows the head.
                trail = Enumerable.Repeat(SnapToSnakeCell(start), SnakeStart).ToList();
            }

            Point head = trail[0];
            List<Point>? path = null;
            Point goal = head;
            // Each of up to 12 tries picks a snapped goal 60 to 170 px away in a random direction,
            // with one right-angle corner. For head (100,100) and goal (200,160), the corner is
            // (200,100) or (100,160), chosen at random.
            for (int attempt = 0; attempt < 12 && path == null; attempt++)
            {
                double bearing = Between(0, 2 * Math.PI);
                goal = SnapToSnakeCell(head + new Vector(Math.Cos(bearing), Math.Sin(bearing)) *
                    Between(60, 170));
                Point corner = _birdRandom.Next(2) == 0
                    ? new Point(goal.X, head.Y)
                    : new Point(head.X, goal.Y);
                if (_gameVm.IsClearWay(head, corner, 14) &&
                    _gameVm.IsClearWay(corner, goal, 14))
                {
                    path = [];
                    foreach ((Point from, Point to) in new[] { (head, corner), (corner, goal) })
                    {
                        // Points start at cell 1, so a leg's starting point is not repeated, and
                        // the last point lands exactly on `to`. For a 5-cell leg, the points fall
                        // at 1/5 through 5/5. A leg that rounds to 0 cells adds nothing, which is
                        // why the path can still be empty.
                        int cells = (int)Math.Round((to - from).Length / SnakeCell);
                        for (int cell = 1; cell <= cells; cell++)
                            path.Add(from + (to - from) * cell / cells);
                    }
                }
            }
            // When no try gives a usable path, the old body is cleared and the next run starts
            // over from a fresh trail after 4 seconds.
            if (path == null || path.Count == 0)
            {
                snake.Children.Clear();
                Slink(snake, null, TimeSpan.FromSeconds(4));
                return;
            }

            snake.Children.Clear();
            // The apple is a red pixel body plus a green leaf shifted up and right, placed at the
            // goal.
            Canvas apple = new();
            apple.Children.Add(new Path
            {
                Data = Pixels(1.6, [" ## ", "####", "####", " ## "]),
                Fill = Frozen(Color.FromRgb(255, 48, 48))
            });
            apple.Children.Add(new Path
            {
                Data = Pixels(1.6, ["  #", " # ", "   ", "   ", "   "]),
                Fill = Frozen(Color.FromRgb(80, 224, 64)),
                RenderTransform = new TranslateTransform(1, -3)
            });
            Canvas.SetLeft(apple, goal.X);
            Canvas.SetTop(apple, goal.Y);
            snake.Children.Add(apple);

            // In `steps`, the trail runs tail first, so `steps[length-1]` is the head, and then
            // the new path follows.
            List<Point> steps = new(trail.AsEnumerable().Reverse());
            steps.AddRange(path);
            int length = trail.Count;
            // The crawl takes one SnakeStep for each path cell.
            TimeSpan crawl = TimeSpan.FromSeconds(SnakeStep * path.Count);
            for (int segment = 0; segment < length; segment++)
            {
                // Segment 0 is the head and gets the lighter green; the -4.5 shift centres the 9
                // px square on its point.
                Rectangle body = new()
                {
                    Width = 9,
                    Height = 9,
                    Fill = Frozen(segment == 0
                        ? Color.FromRgb(124, 255, 90)
                        : Color.FromRgb(44, 216, 42)),
                    RenderTransform = new TranslateTransform(-4.5, -4.5)
                };
                snake.Children.Add(body);
                // Segment s reads `path.Count+1` consecutive points starting at `length-1-s`, so
                // each segment walks the cells the one ahead of it just left. With length 3 and 4
                // path cells, the head uses `steps[2..6]` and the tail uses `steps[0..4]`.
                int first = length - 1 - segment;
                body.BeginAnimation(Canvas.LeftProperty, Steps(
                    Enumerable.Range(0, path.Count + 1).Select(k => steps[first + k].X),
                    TimeSpan.FromSeconds(SnakeStep), TimeSpan.Zero));
                body.BeginAnimation(Canvas.TopProperty, Steps(
                    Enumerable.Range(0, path.Count + 1).Select(k => steps[first + k].Y),
                    TimeSpan.FromSeconds(SnakeStep), TimeSpan.Zero));
            }
            // The apple's opacity runs from 1 to 0 over the whole crawl, timed to the head
            // reaching the goal.
            apple.BeginAnimation(OpacityProperty, Steps([1, 0], crawl, TimeSpan.Zero));
            if (_birdRandom.Next(2) == 0)
                BackdropSound("Retro", SoundEffects.Kind.Munch, crawl, 0.2);

            // The new trail is the last `length` points, head first. With 7 steps and length 3, it
            // is `steps[6]`, `steps[5]`, `steps[4]`.
            List<Point> next = steps.AsEnumerable().Reverse().Take(length).ToList();
            // To grow, the tail point is repeated, so the extra segment starts on top of the tail;
            // growth stops at SnakeLongest.
            if (length < SnakeLongest)
                next.Add(next[next.Count - 1]);
            // The delay covers the whole crawl plus a short random pause, so runs never overlap.
            Slink(snake, next, crawl + TimeSpan.FromSeconds(Between(0.2, 1.5)));
        }));
    }

    void ShootRock(Canvas shoot, TimeSpan delay)
    {
        _ = Task.Delay(delay).ContinueWith(task => Dispatcher.InvokeAsync(() =>
        {
            double Between(double low, double high) => low + _birdRandom.NextDouble() * (high - low);

            // A ragged ring of points, so no two rocks look quite alike.
            Geometry RockOutline(double size)
            {
                // The outline has ten corners 36° apart, each at a random 0.7 to 1.05 times the
                // size. Freezing makes the geometry read-only.
                PathFigure outline = new() { IsClosed = true };
                for (int corner = 0; corner < 10; corner++)
                {
                    double angle = corner * Math.PI / 5;
                    double radius = size * Between(0.7, 1.05);
                    Point point = new(Math.Cos(angle) * radius, Math.Sin(angle) * radius);
                    if (corner == 0)
                        outline.StartPoint = point;
                    else
                        outline.Segments.Add(new LineSegment(point, true));
                }
                PathGeometry geometry = new();
                geometry.Figures.Add(outline);
                geometry.Freeze();
                return geometry;
            }

            if (!_arcadeAlive || !ReferenceEquals(shoot.Parent, ArcadeLayer)) return;
            // When there is no camera view, the full screen size is used as the camera rectangle.
            Rect camera = _gameVm.CameraView
                ?? new Rect(0, 0, _gameVm.ScreenWidth, _gameVm.ScreenHeight);
            shoot.Children.Clear();
            shoot.BeginAnimation(OpacityProperty, null);
            shoot.Opacity = 1;

            SolidColorBrush ink = Frozen(Color.FromRgb(232, 255, 255));
            // With no open ground to aim at, the next attempt comes in 10 seconds.
            if (OpenGround(60) is not Point aim)
            { ShootRock(shoot, TimeSpan.FromSeconds(10)); return; }

            double bearing = Between(0, 2 * Math.PI);
            Vector outward = new(Math.Cos(bearing), Math.Sin(bearing));
            Vector sideways = new(-outward.Y, outward.X);
            // `reach` is half the camera diagonal plus 40. For an 800×600 view, that is 500 + 40 =
            // 540.
            double reach = Math.Sqrt(camera.Width * camera.Width +
                camera.Height * camera.Height) / 2 + 40;
            Point farther = aim - outward * reach;
            Point nearer = aim + outward * reach;

            // The plane covers 2×reach in `flyover`, which is 140 px/s, and bullets travel at 380
            // px/s. `crossing` is when the plane is 150 px short of the aim point, and `arrival`
            // is when a bullet fired then would cover those 150 px. With reach 540: crossing ≈
            // 2.79 s, arrival ≈ 3.18 s, flyover ≈ 7.71 s.
            TimeSpan crossing = TimeSpan.FromSeconds((reach - 150) / 140);
            TimeSpan arrival = crossing + TimeSpan.FromSeconds(150.0 / 380);
            TimeSpan flyover = TimeSpan.FromSeconds(reach * 2 / 140);
            // `hold` is the later of the fragments' end (arrival plus 3 s) and the plane's exit,
            // so the canvas stays up until both finish; in the example it is 7.71 s.
            TimeSpan hold = arrival + TimeSpan.FromSeconds(3) > flyover
                ? arrival + TimeSpan.FromSeconds(3)
                : flyover;
            double rockSize = Between(14, 20);
            Path rock = new()
            {
                Data = RockOutline(rockSize),
                Stroke = ink,
                StrokeThickness = 1.3,
                StrokeLineJoin = PenLineJoin.Round,
                RenderTransform = new RotateTransform()
            };
            shoot.Children.Add(rock);
            // The rock drifts sideways at 10 px/s and starts far enough back to reach the aim
            // point exactly at arrival, about 31.8 px away in the example.
            Vector flight = sideways * 10;
            Point entry = aim - flight * arrival.TotalSeconds;
            rock.BeginAnimation(Canvas.LeftProperty,
                new DoubleAnimation(entry.X, aim.X, arrival));
            rock.BeginAnimation(Canvas.TopProperty,
                new DoubleAnimation(entry.Y, aim.Y, arrival));
            // The rock streaks in from the side, tumbling until it lands.
            ((RotateTransform)rock.RenderTransform).BeginAnimation(
                RotateTransform.AngleProperty, new DoubleAnimation(0, 40, arrival));
            rock.BeginAnimation(OpacityProperty, Steps([1, 0], arrival, TimeSpan.Zero));
            BackdropSound("Retro", SoundEffects.Kind.Boom, arrival, 0.3);

            // On landing it breaks into two smaller pieces that curl away sideways.
            foreach (int sign in new[] { -1, 1 })
            {
                Path fragment = new()
                {
                    Data = RockOutline(rockSize * 0.55),
                    Stroke = ink,
                    StrokeThickness = 1.2,
                    StrokeLineJoin = PenLineJoin.Round,
                    Opacity = 0,
                    RenderTransform = new RotateTransform()
                };
                shoot.Children.Add(fragment);
                // Each fragment ends 40 px from the landing point, half a step outward and one
                // full step to its side.
                Point away = aim + (outward * 0.5 + sideways * sign) * 40;
                fragment.BeginAnimation(Canvas.LeftProperty, new DoubleAnimation(
                    aim.X, away.X, TimeSpan.FromSeconds(3)) { BeginTime = arrival });
                fragment.BeginAnimation(Canvas.TopProperty, new DoubleAnimation(
                    aim.Y, away.Y, TimeSpan.FromSeconds(3)) { BeginTime = arrival });
                ((RotateTransform)fragment.RenderTransform).BeginAnimation(
                    RotateTransform.AngleProperty,
                    new DoubleAnimation(0, sign * 120, TimeSpan.FromSeconds(3))
                    { BeginTime = arrival });
                // Fragments stay hidden until arrival, then appear at full opacity and fade out
                // over 3 seconds.
                fragment.BeginAnimation(OpacityProperty, new DoubleAnimationUsingKeyFrames
                {
                    BeginTime = arrival,
                    KeyFrames =
                    [
                        new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)),
                        new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(3)))
                    ]
                });
            }

            // ...and throws out embers where it fell.
            for (int i = 0; i < 6; i++)
            {
                Ellipse ember = new() { Width = 2, Height = 2, Fill = ink, Opacity = 0,
                    RenderTransform = new TranslateTransform() };
                Canvas.SetLeft(ember, aim.X);
                Canvas.SetTop(ember, aim.Y);
                shoot.Children.Add(ember);
                double angle = Between(0, 2 * Math.PI);
                Vector drift = new Vector(Math.Cos(angle), Math.Sin(angle)) *
                    Between(15, 35);
                // Each ember is passed to Fling with the landing time, a random 15 to 35 px drift
                // and 0.7 seconds.
                Fling(ember, arrival, drift, TimeSpan.FromSeconds(0.7));
            }

            // The nose points along +X in the outline, so rotating by the bearing in degrees lines
            // the plane up with `outward`.
            Canvas plane = new() { RenderTransform =
                new RotateTransform(bearing * 180 / Math.PI) };
            plane.Children.Add(new Path
            {
                Data = Geometry.Parse("M11,0 L-8,-7 L-4,0 L-8,7 Z"),
                Stroke = ink,
                StrokeThickness = 1.3,
                StrokeLineJoin = PenLineJoin.Round
            });
            Path wing = new()
            {
                Data = Geometry.Parse("M-5,-3 L-12,0 L-5,3"),
                Stroke = ink,
                StrokeThickness = 1.1
            };
            plane.Children.Add(wing);
            shoot.Children.Add(plane);
            DoubleAnimation flyX = new(farther.X, nearer.X, flyover);
            DoubleAnimation flyY = new(farther.Y, nearer.Y, flyover);
            // Both flight animations ask for 30 frames per second.
            Timeline.SetDesiredFrameRate(flyX, 30);
            Timeline.SetDesiredFrameRate(flyY, 30);
            plane.BeginAnimation(Canvas.LeftProperty, flyX);
            plane.BeginAnimation(Canvas.TopProperty, flyY);
            // The wing flickers: it is shown for 0.08 s, then hidden until 0.16 s, repeating
            // forever.
            wing.BeginAnimation(OpacityProperty, new DoubleAnimationUsingKeyFrames
            {
                RepeatBehavior = RepeatBehavior.Forever,
                KeyFrames =
                [
                    new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)),
                    new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.08))),
                    new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.16)))
                ]
            });
            plane.BeginAnimation(OpacityProperty, Steps([1, 0], flyover, TimeSpan.Zero));

            // The plane fires three shots ahead of itself; the first hits the rock.
            for (int shot = 0; shot < 3; shot++)
            {
                Ellipse bullet = new()
                {
                    Width = 2.6,
                    Height = 2.6,
                    Fill = ink,
                    Opacity = 0,
                    RenderTransform = new TranslateTransform(-1.3, -1.3)
                };
                shoot.Children.Add(bullet);
                // Shots leave 0.18 s apart, starting at crossing. Each starts where the plane is
                // at that moment, 140 px/s along its line from `farther`, plus 11 px for the nose.
                TimeSpan from = crossing + TimeSpan.FromSeconds(shot * 0.18);
                BackdropSound("Retro", SoundEffects.Kind.Pew, from, 0.14);
                Point start = farther + outward * (140 * from.TotalSeconds + 11);
                // Only the first shot flies to the aim point; the others travel 180 px straight
                // ahead. Each shot's duration is its length divided by 380.
                Point down = shot == 0 ? aim : start + outward * 180;
                TimeSpan fling = TimeSpan.FromSeconds((down - start).Length / 380);
                bullet.BeginAnimation(Canvas.LeftProperty,
                    new DoubleAnimation(start.X, down.X, fling) { BeginTime = from });
                bullet.BeginAnimation(Canvas.TopProperty,
                    new DoubleAnimation(start.Y, down.Y, fling) { BeginTime = from });
                bullet.BeginAnimation(OpacityProperty, new DoubleAnimationUsingKeyFrames
                {
                    BeginTime = from,
                    KeyFrames =
                    [
                        new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)),
                        new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(fling))
                    ]
                });
            }
            // The canvas stays visible until `hold`, then drops to zero. Completion schedules the
            // next rock 30 to 60 seconds later, which is how a finished run keeps the loop going.
            DoubleAnimationUsingKeyFrames erase = new();
            erase.KeyFrames.Add(new DiscreteDoubleKeyFrame(1,
                KeyTime.FromTimeSpan(TimeSpan.Zero)));
            erase.KeyFrames.Add(new DiscreteDoubleKeyFrame(0,
                KeyTime.FromTimeSpan(hold)));
            erase.Completed += (_, _) => ShootRock(shoot,
                TimeSpan.FromSeconds(Between(30, 60)));
            shoot.BeginAnimation(OpacityProperty, erase);
        }));
    }

    // Key-frame tracks of a grey figure walking from place to place.
    private sealed partial class SneakTrack
    {
        /// <summary>
        /// Callers must fill these fields before use. `Time` is the running track time in seconds,
        /// and `Speed` is in px per second, since WalkTo divides distance by it.
        /// </summary>
        public GameWindow Window = null!;
        public List<(Point, double)> Places = null!;
        public Canvas Gray = null!;
        public DoubleAnimationUsingKeyFrames Left = null!;
        public DoubleAnimationUsingKeyFrames Top = null!;
        public DoubleAnimationUsingKeyFrames Turn = null!;
        public DoubleAnimationUsingKeyFrames Seen = null!;
        public DoubleAnimationUsingKeyFrames Rise = null!;
        public DoubleAnimationUsingKeyFrames Stride = null!;
        public double Speed;
        public double Time;

        internal double Between(double low, double high) =>
            low + Window._birdRandom.NextDouble() * (high - low);

        /// <summary>
        /// The `from` argument is ignored, so every place is offered from anywhere.
        /// </summary>
        internal IEnumerable<(Point, double)> AllPlaces((Point, double) from) => Places;

        // A hop is worth walking when it is neither too short nor too long and
        // nothing stands in the way.
        internal bool IsFairHop((Point, double) from, (Point, double) to, double distance) =>
            distance > 120 && distance < 520 && Window.ClearRun(from.Item1, to.Item1);

        /// <summary>
        /// Restarts the walk with no delay.
        /// </summary>
        internal void Restart(object? sender, EventArgs e) =>
            Window.Sneak(Gray, TimeSpan.Zero);

        internal void Hidden(object? sender, EventArgs e)
        {
            // Starts the next walk after a random 4 to 12 seconds.
            Window.Sneak(Gray, TimeSpan.FromSeconds(Between(4d, 12d)));
        }

        internal DoubleAnimationUsingKeyFrames Swing(double reach)
        {
            // The clone leaves Stride untouched. Each value v becomes 1 + v×reach, so Step's -1, 0
            // and 1 become 1-reach, 1 and 1+reach. For reach 0.1, that is 0.9 to 1.1.
            DoubleAnimationUsingKeyFrames stretched = Stride.Clone();

            foreach (DoubleKeyFrame frame in stretched.KeyFrames.Cast<DoubleKeyFrame>())
            {
                frame.Value = 1d + (frame.Value * reach);
            }

            return stretched;
        }

        internal void Move(double t, Point p)
        {
            // Left and Top get frames at the same key time, so the figure moves along a straight
            // line between points.
            Left.KeyFrames.Add(new LinearDoubleKeyFrame(p.X, KeyAt(t)));
            Top.KeyFrames.Add(new LinearDoubleKeyFrame(p.Y, KeyAt(t)));
        }

        internal void Face(double t, double angle) =>
            Turn.KeyFrames.Add(new LinearDoubleKeyFrame(angle, KeyAt(t)));

        internal void Fade(double t, double opacity) =>
            Seen.KeyFrames.Add(new LinearDoubleKeyFrame(opacity, KeyAt(t)));

        /// <summary>
        /// Scale frames ease with a sine curve.
        /// </summary>
        internal void Lift(double t, double scale) =>
            Rise.KeyFrames.Add(new EasingDoubleKeyFrame(scale, KeyAt(t), new SineEase()));

        internal void Step(double t, double angle) =>
            Stride.KeyFrames.Add(new EasingDoubleKeyFrame(angle, KeyAt(t),
                new SineEase { EasingMode = EasingMode.EaseInOut }));

        // Walks from one point to the next, swinging the stride back and forth
        // about every third of a second.
        internal void WalkTo(Point from, Point to)
        {
            // Duration is distance over speed. For 320 px at Speed 100, it is 3.2 s, giving
            // `swings = round(10) = 10`: nine inner frames alternating 1 and -1, with 0 at both
            // ends. Math.Max keeps at least one inner frame on very short hops.
            double duration = (to - from).Length / Speed;
            Move(Time, from);
            Step(Time, 0);
            int swings = Math.Max(2, (int)Math.Round(duration / 0.32));
            for (int swing = 1; swing < swings; swing++)
                Step(Time + duration * swing / swings, (swing & 1) == 0 ? -1 : 1);
            // Advancing Time here makes the next Move, Step or WalkTo continue from the arrival
            // moment.
            Time += duration;
            Move(Time, to);
            Step(Time, 0);
        }
    }
}

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using IslandGolf.Models;
using IslandGolf.Services;
using IslandGolf.ViewModels;
using Path = System.Windows.Shapes.Path;

namespace IslandGolf
{
    public partial class GameWindow : Window
    {
        private static Canvas MakeWerewolf()
        {
            // The whole wolf starts hidden and only Prowl fades it in. Children are added in a
            // fixed order: 0 running shadow, 1 howling shadow, 2 running body, 3 reared body.
            // Prowl and its fades address them by these indexes.
            var wolf = new Canvas { Opacity = 0 };
            var body = Frozen(Color.FromArgb(160, 4, 4, 8));

            // Both shadow shapes share one semi-transparent fill. Their identity MatrixTransform
            // is replaced in Prowl by a skew along the shadow direction.
            wolf.Children.Add(new Path
            {
                Data = Geometry.Parse(WolfRunning),
                Fill = body,
                Opacity = 0,
                RenderTransform = new MatrixTransform()
            });
            wolf.Children.Add(new Path
            {
                Data = Geometry.Parse(WolfHowling),
                Fill = body,
                Opacity = 0,
                RenderTransform = new MatrixTransform()
            });

            var blue = Frozen(Color.FromRgb(62, 54, 46));
            var line = Frozen(Color.FromRgb(34, 28, 24));
            var trim = Frozen(Color.FromRgb(94, 84, 72));
            var eye = Frozen(Color.FromRgb(255, 216, 48));
            var eyePen = new Pen(line, 1)
            {
                StartLineCap = PenLineCap.Round,
                EndLineCap = PenLineCap.Round
            };
            var limbPen = new Pen(blue, 3)
            {
                StartLineCap = PenLineCap.Round,
                EndLineCap = PenLineCap.Round
            };
            var clawPen = new Pen(Frozen(Color.FromRgb(200, 192, 168)), RocketAcceleration)
            {
                StartLineCap = PenLineCap.Round,
                EndLineCap = PenLineCap.Round
            };

            // Scale comes before rotate in this group. Prowl sets the angle through Children[1] of
            // the group, so the order must stay.
            var wolfMesh = new Canvas
            {
                Opacity = 0,
                RenderTransform = new TransformGroup
                {
                    Children =
                    {
                        new ScaleTransform(WolfScale, WolfScale),
                        new RotateTransform()
                    }
                }
            };

            wolfMesh.Children.Add(new Path
            {
                Data = Geometry.Parse("M0,15 C4,18 5,24 2,31 L0,28 L-1,32 C-5,25 -4,18 0,15 Z"),
                Fill = blue,
                Stroke = line,
                StrokeThickness = 0.6
            });

            // The scale is centred at y = -9, where the fore legs join the body. Shrinking ScaleY
            // pulls the paws in while the legs stay attached.
            var foreLegs = new Path
            {
                Data = Geometry.Parse("M-5,-9 L-7,-18 M5,-9 L7,-17"),
                Stroke = limbPen.Brush,
                StrokeThickness = 3,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                RenderTransform = new ScaleTransform(1, 1, 0, -9)
            };
            // The scale is centred at y = 9, the hind-leg joint, for the same reason as the fore
            // legs.
            var hindLegs = new Path
            {
                Data = Geometry.Parse("M-5,9 L-7,19 M5,9 L7,18"),
                Stroke = limbPen.Brush,
                StrokeThickness = 3,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                RenderTransform = new ScaleTransform(1, 1, 0, 9)
            };
            wolfMesh.Children.Add(foreLegs);
            wolfMesh.Children.Add(hindLegs);

            wolfMesh.Children.Add(new Path
            {
                Data = Geometry.Parse("M0,-15 L3,-14 L6,-13 L7,-9 L9,-6 L8,-2 L9,2 L7,6 L8,9 L5,12 L4,15 L0,17 L-4,15 L-5,12 L-8,9 L-7,6 L-9,2 L-8,-2 L-9,-6 L-7,-9 L-6,-13 L-3,-14 Z"),
                Fill = blue,
                Stroke = line,
                StrokeThickness = 0.6
            });
            wolfMesh.Children.Add(Strokes(Geometry.Parse("M0,-12 L0,14 M-3,-8 L-5,-4 M3,-8 L5,-4 M-3,2 L-5,6 M3,2 L5,6"), eyePen));

            var nose = new Ellipse { Width = SnakeCell, Height = SnakeCell, Fill = blue, Stroke = line, StrokeThickness = 0.6, RenderTransform = new TranslateTransform(-5, -23) };
            wolfMesh.Children.Add(nose);
            var rim = new Ellipse { Width = 4.4, Height = 8, Fill = trim, Stroke = line, StrokeThickness = 0.5, RenderTransform = new TranslateTransform(-2.2, -30) };
            wolfMesh.Children.Add(rim);
            wolfMesh.Children.Add(new Path
            {
                Data = Geometry.Parse("M-4.5,-19 L-6,-14.5 L-2.5,-17 Z M4.5,-19 L6,-14.5 L2.5,-17 Z"), Fill = line
            });
            wolfMesh.Children.Add(new Ellipse { Width = BarrelSize, Height = BarrelSize, Fill = eye, RenderTransform = new TranslateTransform(-3.3, -24.5) });
            wolfMesh.Children.Add(new Ellipse { Width = BarrelSize, Height = BarrelSize, Fill = eye, RenderTransform = new TranslateTransform(RailSize, -24.5) });
            // Index 2, the running body. It becomes visible only together with the running shadow
            // at index 0.
            wolf.Children.Add(wolfMesh);

            // The fore legs go 1 to 0.35 while the hind legs go 0.35 to 1, so one pair reaches as
            // the other tucks. Each half-stride takes 0.16 s and auto-reverses, giving a 0.32 s
            // cycle that never stops.
            foreach ((Path pickup, double facing, double landing) in new[]
            {
                (foreLegs, 1d, 0.35), (hindLegs, 0.35, 1d)
            })
            {
                var gait = new DoubleAnimation(facing, landing, TimeSpan.FromSeconds(0.16));
                gait.AutoReverse = true;
                gait.RepeatBehavior = RepeatBehavior.Forever;
                Timeline.SetDesiredFrameRate(gait, MarchSteps);
                ((ScaleTransform)pickup.RenderTransform).BeginAnimation(ScaleTransform.ScaleYProperty, gait);
            }

            // Index 3, the reared body with claws. It shows with the howling shadow, and Prowl
            // sways its rotation during the howl.
            var fuzzyWerewolfForm = new Canvas
            {
                Opacity = 0,
                RenderTransform = new TransformGroup
                {
                    Children =
                    {
                        new ScaleTransform(WolfScale, WolfScale),
                        new RotateTransform()
                    }
                }
            };
            fuzzyWerewolfForm.Children.Add(new Path
            {
                Data = Geometry.Parse("M-11,-1 L-20,-5 M11,-1 L20,-5"),
                Stroke = limbPen.Brush,
                StrokeThickness = 3.4,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round
            });

            fuzzyWerewolfForm.Children.Add(Strokes(
                Geometry.Parse("M-20,-5 L-24,-9 M-20,-5 L-25,-6 M-20,-5 L-24,-2 M20,-5 L24,-9 M20,-5 L25,-6 M20,-5 L24,-2"), clawPen));

            fuzzyWerewolfForm.Children.Add(new Path
            {
                Data = Geometry.Parse("M0,-8 L4,-9 L8,-7 L12,-6 L14,-2 L12,2 L13,5 L9,6 L6,9 L2,8 L0,10 L-2,8 L-6,9 L-9,6 L-13,5 L-12,2 L-14,-2 L-12,-6 L-8,-7 L-4,-9 Z"),
                Fill = blue,
                Stroke = line,
                StrokeThickness = 0.6
            });

            fuzzyWerewolfForm.Children.Add(Strokes(Geometry.Parse("M-6,-4 L-8,0 M6,-4 L8,0 M-3,3 L-4,7 M3,3 L4,7"), eyePen));
            fuzzyWerewolfForm.Children.Add(new Ellipse { Width = SnakeCell, Height = SnakeCell, Fill = blue, Stroke = line, StrokeThickness = 0.6, RenderTransform = new TranslateTransform(-5, -6) });
            fuzzyWerewolfForm.Children.Add(new Ellipse { Width = 4.4, Height = 4.4, Fill = trim, Stroke = line, StrokeThickness = 0.5, RenderTransform = new TranslateTransform(-2.2, -0.4) });
            fuzzyWerewolfForm.Children.Add(new Ellipse { Width = 2, Height = BarrelSize, Fill = Frozen(Color.FromRgb(16, 8, 8)), RenderTransform = new TranslateTransform(-1, 0.8) });
            fuzzyWerewolfForm.Children.Add(new Path { Data = Geometry.Parse("M-4.5,-4 L-6,-8.5 L-2.5,-6 Z M4.5,-4 L6,-8.5 L2.5,-6 Z"), Fill = line });
            wolf.Children.Add(fuzzyWerewolfForm);
            return wolf;
        }

        private void Prowl(Canvas wolf, TimeSpan delay)
        {
            // Returning here ends the chain: ProwlSkipped and ProwlEnded only reschedule by
            // calling Prowl again.
            if (!HauntedHere(wolf, HauntedLayer)) return;

            var start = default(Point);
            var turn = default(Point);
            var end = default(Point);
            var heading = default(Vector);
            var clear = false;
            // There are at most 20 tries. Each takes a random heading and two legs of 160 to 260
            // px, so the whole straight run is 320 to 520 px. It is accepted only when IsClearWay
            // passes for start to end. No open ground stops the search with clear still false.
            for (var attempt = 0; attempt < 20 && !clear; attempt++)
            {
                var ground = OpenGround(AirlinerSpeed);
                if (ground is not { } spot) break;
                var angle = BirdBetween(0, 2 * Math.PI);
                heading = new Vector(Math.Cos(angle), Math.Sin(angle));
                start = spot;
                turn = start + heading * BirdBetween(160, 260);
                end = turn + heading * BirdBetween(160, 260);
                clear = _gameVm.IsClearWay(start, end, 50);
            }

            if (!clear)
            {
                // A 0-to-0 opacity animation serves only as a 5 s timer that keeps the wolf
                // hidden. Its Completed retries 10 to 20 s later.
                var idle = new DoubleAnimation(0, 0, TimeSpan.FromSeconds(5)) { BeginTime = delay };
                idle.Completed += (_, _) => ProwlSkipped(wolf);
                wolf.BeginAnimation(UIElement.OpacityProperty, idle);
                return;
            }

            // The shape's x axis maps to the heading and its y axis to the reversed shadow
            // direction, stretched 1.9 times. This lays the shadow along the ground, facing the
            // run.
            var shadow = HauntedSurface.ShadowWay * 1.9;
            var skew = new Matrix(heading.X * WolfScale, heading.Y * WolfScale,
                -shadow.X * WolfScale, -shadow.Y * WolfScale, 0, 0);
            ((MatrixTransform)wolf.Children[0].RenderTransform).Matrix = skew;
            ((MatrixTransform)wolf.Children[1].RenderTransform).Matrix = skew;
            // 0° points up (-Y) and angles turn clockwise, because the body is drawn nose toward
            // negative y. A heading of (1,0) gives 90°.
            var facing = Math.Atan2(heading.X, -heading.Y) * 180 / Math.PI;
            foreach (var index in new[] { 2, 3 })
                ((RotateTransform)((TransformGroup)wolf.Children[index].RenderTransform).Children[1]).Angle = facing;

            // The first leg runs at 130 px/s and the second at 150 px/s. Example: a 195 px first
            // leg gives run1 = 1.5. With howl 4, reared = 1.8, dropped = 5.8, and the second run
            // starts at 6.1.
            var run1 = (turn - start).Length / 130;
            var howl = BirdBetween(3, 4.5);
            var run2 = (end - turn).Length / 150;
            var reared = run1 + 0.3;
            var dropped = run1 + 0.3 + howl;
            var total = dropped + 0.3 + run2;

            var left = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
            var top = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
            // The wolf holds at the turn from run1 until 0.3 s after dropping, so it stands still
            // while rearing, howling and landing.
            foreach (var (at, point) in new[] { (0d, start), (run1, turn), (dropped + 0.3, turn), (total, end) })
            {
                var spline = new KeySpline(0.2, 0, 0.6, 1);
                left.KeyFrames.Add(new SplineDoubleKeyFrame(point.X, KeyTime.FromTimeSpan(Seconds(at)), spline));
                top.KeyFrames.Add(new SplineDoubleKeyFrame(point.Y, KeyTime.FromTimeSpan(Seconds(at)), spline));
            }
            Timeline.SetDesiredFrameRate(left, 30);
            Timeline.SetDesiredFrameRate(top, 30);
            wolf.BeginAnimation(Canvas.LeftProperty, left);
            wolf.BeginAnimation(Canvas.TopProperty, top);

            // Children 0 and 2 (running) and 1 and 3 (reared) get matching key times, so the two
            // forms swap at the same instant.
            wolf.Children[0].BeginAnimation(UIElement.OpacityProperty, GaitFade(false, delay, run1, reared, dropped));
            wolf.Children[2].BeginAnimation(UIElement.OpacityProperty, GaitFade(false, delay, run1, reared, dropped));
            wolf.Children[1].BeginAnimation(UIElement.OpacityProperty, GaitFade(true, delay, run1, reared, dropped));
            wolf.Children[3].BeginAnimation(UIElement.OpacityProperty, GaitFade(true, delay, run1, reared, dropped));

            // The howl sound starts 0.15 s before the wolf finishes rearing.
            HauntedSound(SoundEffects.Kind.Howl, delay + Seconds(reared - 0.15), 1);

            // The sway swings ±6° around the heading, starting once reared. It repeats for howl -
            // 0.3 s, so it ends 0.3 s before the drop. Because howl is at least 3 s, that span is
            // always positive.
            var sway = new DoubleAnimation(facing - 6, facing + 6, Seconds(RocketAcceleration))
            {
                BeginTime = delay + Seconds(reared),
                AutoReverse = true,
                RepeatBehavior = new RepeatBehavior(Seconds(howl - 0.3)),
                EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut }
            };
            Timeline.SetDesiredFrameRate(sway, 20);
            ((RotateTransform)((TransformGroup)wolf.Children[3].RenderTransform).Children[1])
                .BeginAnimation(RotateTransform.AngleProperty, sway);

            // The wolf fades in over 0.8 s and out over the last 0.8 s. The shortest total is
            // about 1.23 + 0.6 + 3 + 1.07 ≈ 5.9 s, so the keys stay in order.
            var fade = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
            fade.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(Seconds(0))));
            fade.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(Seconds(0.8))));
            fade.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(Seconds(total - 0.8))));
            fade.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(Seconds(total))));
            // Each finished prowl schedules the next one 40 to 90 s later.
            fade.Completed += (_, _) => ProwlEnded(wolf);
            wolf.BeginAnimation(UIElement.OpacityProperty, fade);
        }

        // The running form shows while the wolf runs and the howling one while it stands reared,
        // from rearing up until it drops back onto all fours.
        private static DoubleAnimationUsingKeyFrames GaitFade(bool howling, TimeSpan delay, double run1, double reared, double dropped)
        {
            var running = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
            // With discrete keys the running form stays at 1 through run1 and drops to 0 only at
            // reared. It is back at 1 from dropped.
            running.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(Seconds(0))));
            running.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(Seconds(run1))));
            running.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(Seconds(reared))));
            running.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(Seconds(dropped))));
            return howling ? Opposite(running) : running;
        }

        // No clear run for the wolf this time: it tries again a little later.
        private void ProwlSkipped(Canvas wolf) => Prowl(wolf, Seconds(BirdBetween(10, 20)));

        // The wolf is gone into the dark until its next prowl.
        private void ProwlEnded(Canvas wolf) => Prowl(wolf, Seconds(BirdBetween(40, 90)));

        private void UpdateMoon()
        {
            var abnormal = _gameVm.Settings.Background == "Moon";
            // The scene is rebuilt only when the Moon state flips, so repeated calls do nothing.
            if (abnormal == _moonAlive) return;
            _moonAlive = abnormal;

            MoonLayer.Children.Clear();
            // Only the craft tagged "Station" or "Shuttle" are removed, and other birds stay.
            // ToList copies the matches first, so Children is not changed while the query is still
            // reading it.
            var crafts = from free in BirdLayer.Children.OfType<Canvas>()
                where free.Tag is "Station" or "Shuttle"
                select free;
            foreach (var craft in crafts.ToList())
                BirdLayer.Children.Remove(craft);
            // Switching away from the Moon leaves both layers empty of moon extras.
            if (!abnormal) return;

            var challenger = MakeImpact();
            MoonLayer.Children.Add(challenger);
            // Start times are spread out: impact at 6 to 16 s, station at 12 to 27 s, shuttle at
            // 25 to 45 s, and grays at 3 to 7 s and 9 to 13 s.
            Strike(challenger,
                TimeSpan.FromSeconds(6 + _birdRandom.NextDouble() * 10));

            var station = MakeCraft("Station", AddStation, 0.95);
            BirdLayer.Children.Add(station);
            FlyOver(station,
                TimeSpan.FromSeconds(12 + _birdRandom.NextDouble() * 15));
            var mobile = MakeCraft("Shuttle", AddShuttle, BiplaneSize);
            BirdLayer.Children.Add(mobile);
            FlyOver(mobile, TimeSpan.FromSeconds(25 + _birdRandom.NextDouble() * 20));

            for (var i = 0; i < 2; i++)
            {
                var gray = MakeGray();
                MoonLayer.Children.Add(gray);
                Sneak(gray, TimeSpan.FromSeconds(3 + i * 6 + _birdRandom.NextDouble() * 4));
            }

            // The rover is placed only when open ground is found. Otherwise the moon has none.
            if (OpenGround(BarrelSpeed) is { } spot)
            {
                var rover = MakeRover();
                Canvas.SetLeft(rover, spot.X);
                Canvas.SetTop(rover, spot.Y);
                MoonLayer.Children.Add(rover);
                Rove(rover, TimeSpan.FromSeconds(3));
            }
        }
    }
}

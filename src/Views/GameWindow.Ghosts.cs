/*
 * Builds and animates three kinds of ambient scenery: drifting fog patches, a floating ghost
 * figure and a small flock of crows. Fog and ghosts run as self-repeating loops: each pass builds
 * its animations from fresh random values out of the shared _birdRandom, and its Completed handler
 * schedules the next pass. Before each pass, HauntedHere is checked with the element and a layer,
 * and when it returns false the loop stops for good. InView supplies the visible area that every
 * path and position is fitted to. Element factories set Opacity to 0, so fog and ghosts stay
 * unseen until their drift methods fade them in.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using IslandGolf.Models;
using IslandGolf.Services;

namespace IslandGolf
{
    public partial class GameWindow
    {
        /// <summary>
        /// Builds one fog patch as a canvas of five soft ellipses centred around the canvas origin.
        /// It starts fully transparent; DriftFog sets its position and opacity later.
        /// </summary>
        private Canvas MakeFog()
        {
            // Returns a uniform value from low up to high, taken from the shared random source.
            double Between(double low, double high) => low + _birdRandom.NextDouble() * (high - low);
            var fog = new Canvas { Opacity = 0, IsHitTestVisible = false };
            // The colour is the same at both ends and only alpha falls from 56 to 0, so every
            // ellipse fades out at its rim. The one frozen brush is shared by all five ellipses.
            var gradient = new RadialGradientBrush(Color.FromArgb(56, 216, 226, 232), Color.FromArgb(0, 216, 226, 232));
            gradient.Freeze();
            for (int i = 0; i < 5; i++)
            {
                // Height is 45–65% of the width, so each ellipse is wider than tall: a width of
                // 200 gives a height between 90 and 130.
                var width = Between(180, 340);
                var height = width * Between(0.45, 0.65);
                // Subtracting half the size centres each ellipse on a random point within ±160
                // horizontally and ±50 vertically of the origin, so the patch is laid out around
                // whatever Left and Top DriftFog gives it.
                fog.Children.Add(new Ellipse
                {
                    Width = width,
                    Height = height,
                    Fill = gradient,
                    RenderTransform = new TranslateTransform(Between(-160, 160) - width / 2, Between(-50, 50) - height / 2)
                });
            }
            return fog;
        }

        /// <summary>
        /// Runs one pass of a fog patch from left to right across the view while its opacity swells
        /// and fades, then schedules the next pass. With first set, the pass starts inside the view
        /// and the next one waits 180 s. The recursive call leaves first false, so every later pass
        /// starts 400 px left of the view and waits 50 s.
        /// </summary>
        private void DriftFog(Canvas fog, TimeSpan delay, bool first = false)
        {
            double Between(double low, double high) => low + _birdRandom.NextDouble() * (high - low);
            // When this returns false the method ends before any animation starts, so no Completed
            // handler is attached and the loop stops.
            if (!HauntedHere(fog, CloudLayer)) return;
            var area = InView();
            var top = Between(area.Top, area.Bottom);
            var speed = Between(10d, 18d);
            // For example, with a view from 0 to 1000 and a speed of 12 px/s, a normal pass covers
            // -400 to 1400, which is 1800 px in 150 s.
            var from = first ? Between(area.Left, area.Right) : area.Left - 400;
            var to = area.Right + 400;
            var duration = TimeSpan.FromSeconds((to - from) / speed);
            Canvas.SetTop(fog, top);
            var move = new DoubleAnimation(from, to, duration)
            {
                BeginTime = delay
            };
            // At 10–18 px/s and 15 frames per second, the patch moves at most about 1.2 px per
            // frame.
            Timeline.SetDesiredFrameRate(move, 15);
            fog.BeginAnimation(Canvas.LeftProperty, move);
            var dim = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
            // Opacity is 0 at the start and at the end of the pass, so the patch appears and
            // disappears off the visible edges without a jump.
            dim.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
            // Peaks between 0.5 and 1 fall every 6–12 s, starting at 4 s, until 4 s before the
            // end. The spline gives each change an ease-in-out.
            for (var seconds = 4d; seconds < duration.TotalSeconds - 4; seconds += Between(6, 12))
                dim.KeyFrames.Add(new SplineDoubleKeyFrame(Between(0.5, 1), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(seconds)), new KeySpline(0.4, 0, 0.6, 1)));
            dim.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(duration)));
            Timeline.SetDesiredFrameRate(dim, 15);
            // Fires after delay plus the full duration, when the opacity is back at 0. The next
            // pass reuses the same canvas.
            dim.Completed += (_, _) => DriftFog(fog, TimeSpan.FromSeconds(first ? 180 : 50));
            fog.BeginAnimation(OpacityProperty, dim);
        }

        /// <summary>
        /// Builds the ghost figure around the point (0,0), so Canvas.Left and Canvas.Top place the
        /// figure itself. Its billowing body and bobbing motion are started here and run forever.
        /// Haunt supplies its path, tilt and opacity.
        /// </summary>
        private static Canvas MakeGhost()
        {
            // Makes a frozen vertical gradient that runs from the top alpha through the middle
            // alpha at 45% to fully clear at the bottom, so each shape it fills fades out
            // downward.
            LinearGradientBrush Fading(byte top, byte middle)
            {
                var brush = new LinearGradientBrush { StartPoint = new Point(0.5, 0), EndPoint = new Point(0.5, 1) };
                brush.GradientStops.Add(new GradientStop(Color.FromArgb(top, 230, 246, 244), 0));
                brush.GradientStops.Add(new GradientStop(Color.FromArgb(middle, 184, 224, 220), 0.45));
                brush.GradientStops.Add(new GradientStop(Color.FromArgb(0, 168, 216, 212), 1));
                brush.Freeze();
                return brush;
            }
            var ghost = new Canvas { Opacity = 0 };
            ghost.Effect = new BlurEffect { Radius = 0.9 };
            // Haunt reads Children[1] as the RotateTransform and this method reads Children[2] as
            // the TranslateTransform, so the order of the three children must not change. The 1.6
            // scale enlarges the whole figure.
            ghost.RenderTransform = new TransformGroup
            {
                Children =
                {
                    new ScaleTransform(1.6, 1.6),
                    new RotateTransform(),
                    new TranslateTransform()
                }
            };
            // The aura ellipse is 52×78 and is shifted by (-26,-30), so its centre sits at (0,9),
            // behind the body.
            var aura = new RadialGradientBrush(Color.FromArgb(52, 192, 255, 228), Color.FromArgb(0, 192, 255, 228));
            aura.Freeze();
            ghost.Children.Add(new Ellipse
            {
                Width = 52,
                Height = 78,
                Fill = aura,
                RenderTransform = new TranslateTransform(-26, -30)
            });

            var wings = Fading(176, 80);
            ghost.Children.Add(new Path
            {
                Data = Geometry.Parse("M-7,-6 C-11,-9 -15,-11 -19,-12 L-19,-10 C-17,-6 -16,-2 -15,4 L-16.5,7 C-14,4 -13,2 -12,1 L-12.5,6 C-10.5,2 -9.5,-1 -8,0 Z M7,-6 C11,-9 15,-11 19,-12 L19,-10 C17,-6 16,-2 15,4 L16.5,7 C14,4 13,2 12,1 L12.5,6 C10.5,2 9.5,-1 8,0 Z"),
                Fill = wings
            });
            ghost.Children.Add(new Path
            {
                Data = Geometry.Parse("M-19,-11 L-23,-16 M-19,-11 L-24.5,-13 M-19,-11 L-24.5,-10 M-19,-11 L-22,-7.5 M19,-11 L23,-16 M19,-11 L24.5,-13 M19,-11 L24.5,-10 M19,-11 L22,-7.5"),
                Stroke = Frozen(Color.FromArgb(160, 216, 240, 236)),
                StrokeThickness = 0.8,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round
            });
            // The skew is centred at y = -6. When AngleX is animated, points near that line hardly
            // move and points lower down swing further, so the hem sways more than the shoulders.
            var body = new Canvas
            {
                RenderTransform = new SkewTransform(0, 0, 0, -6)
            };
            body.Children.Add(new Path
            {
                Data = Geometry.Parse("M-3,-8 C-6,-8 -9,-6 -9,-2 C-10,6 -11,12 -8,18 L-11,19 L-6,24 C-6,30 -5,36 -8,44 C-3,40 -1,34 0,28 L2,31 C3,25 5,20 7,16 L10,17 C9,10 10,2 9,-2 C9,-6 6,-8 3,-8 Z"),
                Fill = Fading(208, 128)
            });
            body.Children.Add(new Path
            {
                Data = Geometry.Parse("M-4,-2 C-5,6 -5,12 -6,20 M3,-2 C4,8 3,14 2,24"),
                Stroke = Frozen(Color.FromArgb(48, 64, 96, 104)),
                StrokeThickness = 0.8
            });
            body.Children.Add(new Path
            {
                Data = Geometry.Parse("M-7,20 C-11,28 -6,34 -13,41 M6,18 C9,26 4,32 8,39 M-2,30 C-3,36 1,40 -3,48"),
                Stroke = Fading(144, 96),
                StrokeThickness = 1.1,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round
            });
            ghost.Children.Add(body);
            ghost.Children.Add(new Path
            {
                Data = Geometry.Parse("M0,-21.5 C-6,-21.5 -8,-17 -7.5,-12 C-8,-6 -10,-1 -13,2 L-10,1.5 L-11,4 C-8,1 -6,-3 -4.5,-7 L4.5,-7 C6,-3 8,1 11,4 L10,1.5 L13,2 C10,-1 8,-6 7.5,-12 C8,-17 6,-21.5 0,-21.5 Z"),
                Fill = Frozen(Color.FromArgb(176, 164, 184, 188))
            });
            var face = new LinearGradientBrush(Color.FromArgb(240, 242, 255, 252), Color.FromArgb(200, 196, 220, 216), 90);
            face.Freeze();
            ghost.Children.Add(new Ellipse
            {
                Width = 9,
                Height = 12,
                Fill = face,
                RenderTransform = new TranslateTransform(-4.5, -19.5)
            });
            // One brush fills both pupils and also the larger ellipse drawn last.
            var pupil = Frozen(Color.FromArgb(232, 20, 26, 34));
            ghost.Children.Add(new Ellipse
            {
                Width = 2.8,
                Height = 3.4,
                Fill = pupil,
                RenderTransform = new TranslateTransform(-3.3, -16.3)
            });
            ghost.Children.Add(new Ellipse
            {
                Width = 2.8,
                Height = 3.4,
                Fill = pupil,
                RenderTransform = new TranslateTransform(0.5, -16.3)
            });
            var eyeLight = Frozen(Color.FromArgb(208, 156, 255, 200));
            ghost.Children.Add(new Ellipse
            {
                Width = 0.9,
                Height = 0.9,
                Fill = eyeLight,
                RenderTransform = new TranslateTransform(-2.35, -15)
            });
            ghost.Children.Add(new Ellipse
            {
                Width = 0.9,
                Height = 0.9,
                Fill = eyeLight,
                RenderTransform = new TranslateTransform(1.45, -15)
            });
            ghost.Children.Add(new Ellipse
            {
                Width = 2.4,
                Height = 4,
                Fill = pupil,
                RenderTransform = new TranslateTransform(-1.2, -12.1)
            });

            // Skews the body from -12° to 12° and back, 1.3 s each way, forever.
            var billow = new DoubleAnimation(-12, 12, TimeSpan.FromSeconds(1.3)) { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever, EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut } };
            Timeline.SetDesiredFrameRate(billow, 20);
            ((SkewTransform)body.RenderTransform).BeginAnimation(SkewTransform.AngleXProperty, billow);
            // Bobs the figure 3 px up and down over 1.1 s. The translate comes after scale and
            // rotation in the group, so the 3 px is not enlarged by the 1.6 scale.
            var bob = new DoubleAnimation(-3, 3, TimeSpan.FromSeconds(1.1)) { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever, EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut } };
            Timeline.SetDesiredFrameRate(bob, 20);
            ((TranslateTransform)(((TransformGroup)ghost.RenderTransform).Children[2])).BeginAnimation(TranslateTransform.YProperty, bob);
            return ghost;
        }

        /// <summary>
        /// Sends the ghost along a random three-leg curve that enters from one edge of the view. It
        /// tilts back and forth and flickers while it moves, sometimes plays a sound, and then
        /// schedules its next appearance 80–359 s later. The ghost must come from MakeGhost,
        /// because the transform casts depend on that transform layout.
        /// </summary>
        private void Haunt(Canvas ghost, TimeSpan delay)
        {
            double Between(double low, double high) => low + _birdRandom.NextDouble() * (high - low);
            // On false the loop ends, because no Completed handler gets attached.
            if (!HauntedHere(ghost, BirdLayer)) return;
            var view = InView();
            // A point on the edge of the view, on any side.
            Point Enter() => _birdRandom.Next(4) switch
            {
                0 => new Point(view.Left, Between(view.Top, view.Bottom)),
                1 => new Point(view.Right, Between(view.Top, view.Bottom)),
                2 => new Point(Between(view.Left, view.Right), view.Top),
                _ => new Point(Between(view.Left, view.Right), view.Bottom),
            };
            var figure = new PathFigure { StartPoint = Enter() };
            var here = figure.StartPoint;
            var distance = 0d;
            for (int i = 0; i < 3; i++)
            {
                // Each leg moves up to ±260 px across and ±180 px down from the last point. The
                // target is then held at least 30 px inside the view.
                var there = here + new Vector(Between(-260, 260), Between(-180, 180));
                there = new Point(Math.Clamp(there.X, view.Left + 30, view.Right - 30), Math.Clamp(there.Y, view.Top + 30, view.Bottom - 30));
                // The control points are offset up to ±120 px and are not clamped, so a curve can
                // bulge past the view even though each end point stays inside it.
                var leaving = new Point(here.X + Between(-120, 120), here.Y + Between(-120, 120));
                var arriving = new Point(there.X + Between(-120, 120), there.Y + Between(-120, 120));
                figure.Segments.Add(new BezierSegment(leaving, arriving, there, true));
                // Multiplying the straight distance by 1.3 gives a rough allowance for the longer
                // curved path, and the timing is based on it.
                distance += (there - here).Length * 1.3;
                here = there;
            }
            var geometry = new PathGeometry { Figures = { figure } };
            geometry.Freeze();
            // The ghost moves at about 50 px/s with a floor of 8 s. For example, legs of 200, 300
            // and 250 px give 750 × 1.3 = 975, which makes 19.5 s.
            var span = TimeSpan.FromSeconds(Math.Max(8, distance / 50));
            var left = new DoubleAnimationUsingPath { PathGeometry = geometry, Source = PathAnimationSource.X, Duration = span, BeginTime = delay };
            var top = new DoubleAnimationUsingPath { PathGeometry = geometry, Source = PathAnimationSource.Y, Duration = span, BeginTime = delay };
            // Both coordinates read the same frozen geometry with the same timing, so X and Y stay
            // in step. The acceleration and deceleration ratios ease the first and last 30% of the
            // glide.
            foreach (var glide in new AnimationTimeline[] { left, top })
            {
                glide.AccelerationRatio = 0.3;
                glide.DecelerationRatio = 0.3;
                Timeline.SetDesiredFrameRate(glide, 30);
            }
            ghost.BeginAnimation(Canvas.LeftProperty, left);
            ghost.BeginAnimation(Canvas.TopProperty, top);

            // The tilt swings between -9° and 9°. Its repeat is limited to span, so the tilt stops
            // at the same time as the glide after the shared delay.
            var sway = new DoubleAnimation(-9, 9, TimeSpan.FromSeconds(Between(1.4, 2.2)))
            {
                BeginTime = delay,
                AutoReverse = true,
                RepeatBehavior = new RepeatBehavior(span),
                EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut }
            };
            Timeline.SetDesiredFrameRate(sway, 20);
            ((RotateTransform)((TransformGroup)ghost.RenderTransform).Children[1])
                .BeginAnimation(RotateTransform.AngleProperty, sway);
            // Opacity fades in to 0.85 over 1.5 s and wavers between 0.45 and 0.85 every 1.5–3.5
            // s. It is back at 0.85 by 1.5 s before the end and fades to 0 at span. When span is 8
            // s, the middle loop covers only 2.5 s up to 5.5 s.
            var flicker = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
            flicker.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
            flicker.KeyFrames.Add(new LinearDoubleKeyFrame(0.85, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1.5))));
            for (double seconds = 2.5; seconds < span.TotalSeconds - 2.5; seconds += Between(1.5, 3.5))
                flicker.KeyFrames.Add(new LinearDoubleKeyFrame(Between(0.45, 0.85), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(seconds))));
            flicker.KeyFrames.Add(new LinearDoubleKeyFrame(0.85, KeyTime.FromTimeSpan(span - TimeSpan.FromSeconds(1.5))));
            flicker.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(span)));
            // There is a 1 in 3 chance that the ghost sound is scheduled 0.8 s after the ghost
            // starts to appear.
            if (_birdRandom.Next(3) == 0)
                HauntedSound(SoundEffects.Kind.Ghost, delay + TimeSpan.FromSeconds(0.8), 0.4);
            // The next pass is started from the opacity animation, so it begins only once the
            // ghost has faded fully out.
            flicker.Completed += (_, _) => Haunt(ghost, TimeSpan.FromSeconds(_birdRandom.Next(80, 360)));
            ghost.BeginAnimation(OpacityProperty, flicker);
        }

         /// <summary>
         /// Builds a hidden flock of two to four crows, each flapping its wings forever. The
         /// flock's own RotateTransform is left at zero.
         /// </summary>
         private Canvas MakeCrows()
        {
            var flock = new Canvas { Opacity = 0, RenderTransform = new RotateTransform() };
            var black = Frozen(Color.FromRgb(20, 20, 24));
            var wingShape = Geometry.Parse("M0,-1 C-4,-5 -10,-5 -15,-1 L-13,0 L-15.5,1 L-12,1.2 C-8,1 -4,1.4 -1,3 L1,3 C4,1.4 8,1 12,1.2 L15.5,1 L13,0 L15,-1 C10,-5 4,-5 0,-1 Z");
            // Next(2, 5) returns 2, 3 or 4, and the count is drawn once before the loop.
            for (int i = 0, count = _birdRandom.Next(2, 5); i < count; i++)
            {
                // Each crow is turned 90° ±6°, then shifted about 24 px behind the one before,
                // with up to 10 px of jitter and ±30 px of sideways spread. Because the rotation
                // comes first in the group, these shifts apply in flock space.
                var crow = new Canvas { RenderTransform = new TransformGroup { Children = { new RotateTransform(90 + _birdRandom.NextDouble() * 12 - 6), new TranslateTransform(-i * 24 + _birdRandom.NextDouble() * 10, (_birdRandom.NextDouble() - 0.5) * 60) } } };
                // The shadow uses the same wing geometry but is never scaled, so it keeps its full
                // span while the wings above it narrow.
                var shadow = new Path
                {
                    Data = wingShape,
                    Fill = Frozen(Color.FromArgb(64, 0, 0, 0))
                };
                crow.Children.Add(shadow);
                var wings = new Path
                {
                    Data = wingShape,
                    Fill = black,
                    RenderTransform = new ScaleTransform(1, 1)
                };
                crow.Children.Add(wings);
                crow.Children.Add(new Path
                {
                    Data = Geometry.Parse("M0,-7 C1.8,-6 2,-1 1.6,3 L3,8 L-3,8 L-1.6,3 C-2,-1 -1.8,-6 0,-7 Z M0,-7 L.8,-9.5 L-.8,-9.5 Z"),
                    Fill = black
                });
                flock.Children.Add(crow);
                // Squeezes the wings' ScaleX from 1 to 0.3 and back. Each crow gets its own
                // 0.16–0.24 s half-beat, so the birds flap out of step.
                var flap = new DoubleAnimation(1, 0.3, TimeSpan.FromSeconds(0.16 + _birdRandom.NextDouble() * 0.08)) { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever };
                Timeline.SetDesiredFrameRate(flap, 24);
                wings.RenderTransform.BeginAnimation(ScaleTransform.ScaleXProperty, flap);
            }
            return flock;
        }
    }
}

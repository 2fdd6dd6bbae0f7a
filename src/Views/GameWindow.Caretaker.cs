/*
 * Builds a lantern-lit figure-and-hound sprite for the game canvas and keeps it wandering.
 * MakeCaretaker assembles a nested canvas tree, starts small bobbing animations on two parts of it
 * and returns it with opacity 0. Creep places the sprite at the point OpenGround returns and
 * animates Canvas.Left and Canvas.Top through pauses and eased moves. It also rotates the figure
 * to each heading and fades the sprite in and out. When the fade-out completes, Creep calls itself
 * again after a 10 to 30 second delay, so one call keeps the sprite cycling. Creep reaches into
 * the tree by child index, so the order in which MakeCaretaker adds children must not change.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace IslandGolf {

    public partial class GameWindow : Window {

        /// <summary>
        /// The Caretaker: a dim figure and its hound, with a lantern that
        /// gives away where they are.
        /// </summary>
        private static Canvas MakeCaretaker() {
            // The outer canvas starts at opacity 0, so nothing shows until Creep animates opacity;
            // FigureScale scales the whole drawing, and Creep multiplies walk distances by the
            // same factor.
            var thing = new Canvas {
                Opacity = 0,
                RenderTransform = new ScaleTransform(FigureScale, FigureScale)
            };
            // Creep casts pair.Children[0] to this canvas and animates its RotateTransform, so it
            // must be the first child of the outer canvas.
            var figure = new Canvas { RenderTransform = new RotateTransform() };

            // One offset is shared by the HoundSide shadow and by the second translate of jumpman,
            // which keeps the two aligned if it changes.
            var dragon = new Point(-9, 7);
            // These two shadows are children 0 and 1, and Creep casts Children[1] of each one's
            // TransformGroup to RotateTransform, so MoonShadow's result must provide that.
            figure.Children.Add(MoonShadow(ManSide, new Transform[] { new RotateTransform() }));
            figure.Children.Add(MoonShadow(HoundSide,
                                           new Transform[] { new RotateTransform(), new TranslateTransform(dragon.X, dragon.Y) }));

            // The lantern is child 2; Creep animates its opacity by that index.
            var lantern = LanternLight(80);
            lantern.RenderTransform = new TranslateTransform(-32, -47);
            figure.Children.Add(lantern);

            var muddy = Frozen(Color.FromRgb(140, 122, 94));
            var sooty = Frozen(Color.FromRgb(90, 76, 58));
            // Children[0] is the translate that bobs at the end of this method and Children[1] is
            // the fixed dragon offset; the cast in the bobbing loop depends on this order.
            var jumpman = new Canvas {
                RenderTransform = new TransformGroup {
                    Children = { new TranslateTransform(),
                                 new TranslateTransform(dragon.X, dragon.Y) }
                }
            };
            jumpman.Children.Add(new Path {
                Data = Geometry.Parse("M0,6 C1,8 2,8.5 1.2,10.5"),
                Stroke = muddy, StrokeThickness = AirlinerSize, StrokeEndLineCap = PenLineCap.Round
            });
            jumpman.Children.Add(new Path {
                Data = Geometry.Parse("M-1.8,-3 L-3.2,-4 M1.8,-3 L3.2,-4 M-1.8,4 L-3.2,5.2 M1.8,4 L3.2,5.2"),
                Stroke = muddy, StrokeThickness = AirlinerSize,
                StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round
            });
            // Each ellipse is shifted left by half its width, 4.6 wide to −2.3, so it is centred
            // horizontally on x = 0.
            jumpman.Children.Add(new Ellipse { Width = 4.6, Height = 12, Fill = muddy,
                                            RenderTransform = new TranslateTransform(-2.3, -5) });
            jumpman.Children.Add(new Path {
                Data = Geometry.Parse("M-1.8,-1 L1.8,-1 M-2,.6 L2,.6 M-1.8,2.2 L1.8,2.2"),
                Stroke = sooty, StrokeThickness = 0.45
            });
            jumpman.Children.Add(new Ellipse { Width = 4.4, Height = 5, Fill = muddy,
                                            RenderTransform = new TranslateTransform(-2.2, -10) });
            jumpman.Children.Add(new Ellipse { Width = 2.4, Height = 3.6,
                Fill = muddy, Stroke = sooty, StrokeThickness = 0.3,
                RenderTransform = new TranslateTransform(-1.2, -13.4) });
            jumpman.Children.Add(new Ellipse { Width = JumpmanSize, Height = 4, Fill = sooty,
                                            RenderTransform = new TranslateTransform(-3.4, -9.5) });
            jumpman.Children.Add(new Ellipse { Width = JumpmanSize, Height = 4, Fill = sooty,
                                            RenderTransform = new TranslateTransform(BarrelSize, -9.5) });
            figure.Children.Add(jumpman);
            var ash = Frozen(Color.FromRgb(68, 62, 54));
            // This canvas gets no dragon offset; its own TranslateTransform is the second bobbing
            // target.
            var dragonCanvas = new Canvas { RenderTransform = new TranslateTransform() };
            dragonCanvas.Children.Add(new Path {
                Data = Geometry.Parse("M5,-1 L8,-6"), Stroke = ash,
                StrokeThickness = DragonSize,
                StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round
            });
            dragonCanvas.Children.Add(new Ellipse { Width = 14, Height = 7, Fill = ash,
                                            RenderTransform = new TranslateTransform(-7, -3.5) });
            dragonCanvas.Children.Add(new Ellipse { Width = 11, Height = 10, Fill = Frozen(Color.FromRgb(78, 68, 54)),
                Stroke = Frozen(Color.FromRgb(42, 36, 28)), StrokeThickness = 0.6,
                RenderTransform = new TranslateTransform(-5.5, -5) });
            dragonCanvas.Children.Add(new Ellipse { Width = 5.5, Height = 5.5,
                                            Fill = Frozen(Color.FromRgb(54, 46, 36)),
                                            RenderTransform = new TranslateTransform(-2.75, -3) });
            dragonCanvas.Children.Add(new Rectangle { Width = 4, Height = 4,
                                            Fill = Frozen(Color.FromRgb(255, 216, 112)),
                Stroke = Frozen(Color.FromRgb(48, 40, 32)), StrokeThickness = 0.8,
                RenderTransform = new TranslateTransform(6, -9) });
            figure.Children.Add(dragonCanvas);
            thing.Children.Add(figure);
            // Each tuple pairs a translate with the one-way duration of its jiggle.
            foreach (var (bob, secs) in new[] {
                ((TranslateTransform)((TransformGroup)jumpman.RenderTransform).Children[0], 0.05),
                ((TranslateTransform)dragonCanvas.RenderTransform, 0.07)
            }) {
                // With AutoReverse, a full swing from −0.45 to 0.45 and back takes 0.1 s for
                // jumpman and 0.14 s for dragonCanvas, so the two drift out of step; both are
                // capped at 30 frames per second.
                var ticks = new DoubleAnimation(-0.45, 0.45, TimeSpan.FromSeconds(secs)) {
                    AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever
                };
                Timeline.SetDesiredFrameRate(ticks, 30);
                bob.BeginAnimation(TranslateTransform.XProperty, ticks);
            }
            return thing;
        }

        /// <summary>
        /// Puts the Caretaker somewhere it has a right to be and runs it
        /// there, or leaves it resting out of sight if this window has
        /// no open ground in it.
        /// </summary>
        private void Creep(Canvas pair, TimeSpan delay) {
            // When HauntedHere is false, the sprite's animations are left untouched.
            if (!HauntedHere(pair, HauntedLayer))
                return;
            var at = OpenGround(AirlinerSpeed);
            if (at is null) {
                // From 0 to 0 holds the opacity at zero for four seconds after the delay;
                // Completed then clears the animation, and this path schedules no further Creep.
                var away = new DoubleAnimation(0, 0, TimeSpan.FromSeconds(4)) { BeginTime = delay };
                away.Completed += (_, _) => pair.BeginAnimation(OpacityProperty, null);
                pair.BeginAnimation(OpacityProperty, away);
                return;
            }
            // Every timeline built here uses the same BeginTime, so position, rotation, lantern
            // and fade all start together.
            var x = new DoubleAnimationUsingKeyFrames() { BeginTime = delay };
            var y = new DoubleAnimationUsingKeyFrames() { BeginTime = delay };
            // Each (time, heading) pair becomes a rotation key frame in Turning.
            var turns = new List<(double secs, double heading)>();
            var heading = BirdBetween(0, 360);
            // t is the running clock in seconds; the first 1.5 s match the fade-in in lights.
            var t = 1.5;
            x.KeyFrames.Add(new LinearDoubleKeyFrame(at.Value.X, KeyTime.FromTimeSpan(Seconds(0))));
            y.KeyFrames.Add(new LinearDoubleKeyFrame(at.Value.Y, KeyTime.FromTimeSpan(Seconds(0))));
            turns.Add((0, heading));
            // Next excludes its upper bound, so a walk has 3 to 6 legs at most.
            var stops = _birdRandom.Next(3, 7);
            for (var n = 0; n < stops; n++) {
                Point? aim = null;
                var aimHeading = heading;
                // Up to ten headings within ±110° of the current one are tried; if IsClearWay
                // rejects all of them, the loop breaks and the walk ends early.
                for (var tries = 0; tries < 10 && aim is null; tries++) {
                    aimHeading = heading + BirdBetween(-110, 110);
                    // Sin for X and −cos for Y make 0° point up the screen and 90° point right,
                    // because WPF's Y axis grows downward; heading 90 gives the unit vector (1,
                    // 0).
                    var spot = at.Value
                               + new Vector(Math.Sin(aimHeading * Math.PI / 180),
                                            -Math.Cos(aimHeading * Math.PI / 180))
                               * BirdBetween(50, DarkSpell) * FigureScale;
                    if (_gameVm.IsClearWay(at.Value, spot, GhostGap))
                        aim = spot;
                }
                if (aim is null)
                    break;

                var wander = BirdBetween(1.5, 3.5);
                // During the pause the heading sways to one side and then the other, and it
                // settles on aimHeading 0.5 s after the pause ends.
                turns.Add((t + wander * 0.3, heading + BirdBetween(25, 50)));
                turns.Add((t + wander * RocketAcceleration, heading - BirdBetween(25, 50)));
                t += wander;
                turns.Add((t + 0.5, aimHeading));
                t += 0.5;
                // Repeating the current point as a linear frame at t holds the sprite still
                // through the pause and the turn.
                x.KeyFrames.Add(new LinearDoubleKeyFrame(at.Value.X, KeyTime.FromTimeSpan(Seconds(t))));
                y.KeyFrames.Add(new LinearDoubleKeyFrame(at.Value.Y, KeyTime.FromTimeSpan(Seconds(t))));
                // Travel time is distance / 16 seconds. From t = 1.5 with wander 2, the pause ends
                // at 3.5, the turn ends at 4.0, and an 80-unit move arrives at 9.0.
                t += (aim.Value - at.Value).Length / 16;
                x.KeyFrames.Add(new SplineDoubleKeyFrame(aim.Value.X, KeyTime.FromTimeSpan(Seconds(t)),
                                                          new KeySpline(0.3, 0, RocketAcceleration, 1)));
                y.KeyFrames.Add(new SplineDoubleKeyFrame(aim.Value.Y, KeyTime.FromTimeSpan(Seconds(t)),
                                                          new KeySpline(0.3, 0, RocketAcceleration, 1)));
                turns.Add((t, aimHeading));
                heading = aimHeading;
                at = aim;
            }
            // Two extra seconds at the last point leave room for the fade-out.
            t += 2;
            foreach (var line in new Timeline[] { x, y })
                Timeline.SetDesiredFrameRate(line, 20);
            pair.BeginAnimation(Canvas.LeftProperty, x);
            pair.BeginAnimation(Canvas.TopProperty, y);

            // The headings along the walk as key frames, turned the other way for what must
            // keep its own bearing.
            AnimationTimeline Turning(int sign) {
                // The same KeySpline eases every rotation frame as the position moves do, and each
                // frame's value is sign times the heading.
                var frames = new DoubleAnimationUsingKeyFrames() { BeginTime = delay };
                foreach (var (secs, way) in turns)
                    frames.KeyFrames.Add(new SplineDoubleKeyFrame(sign * way, KeyTime.FromTimeSpan(Seconds(secs)),
                                                                  new KeySpline(0.3, 0, RocketAcceleration, 1)));
                Timeline.SetDesiredFrameRate(frames, 20);
                return frames;
            }

            // Nose out the way it's going.
            var figure = (Canvas)pair.Children[0];
            ((RotateTransform)figure.RenderTransform)
                .BeginAnimation(RotateTransform.AngleProperty, Turning(1));

            // Swing the legs against the walk, same gait as the figure.
            for (var leg = 0; leg < 2; leg++)
                ((RotateTransform)((TransformGroup)figure.Children[leg].RenderTransform).Children[1])
                    .BeginAnimation(RotateTransform.AngleProperty, Turning(-1));

            // The lantern gutters while it's out.
            figure.Children[2].BeginAnimation(OpacityProperty, Guttering());

            // Fade in over 0 to 1.5 s, stay full until t − 1.5, and reach zero at t; with t = 11
            // the fade-out runs from 9.5 to 11. With no legs t is 3.5, so the frames still rise in
            // order.
            var lights = new DoubleAnimationUsingKeyFrames() { BeginTime = delay };
            lights.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(Seconds(0))));
            lights.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(Seconds(1.5))));
            lights.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(Seconds(t - 1.5))));
            lights.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(Seconds(t))));
            // Clearing the animation lets Opacity fall back to the local 0 set in MakeCaretaker.
            // Creep then reruns after 10 to just under 30 seconds, because NextDouble returns
            // values in [0, 1).
            lights.Completed += (_, _) => {
                pair.BeginAnimation(OpacityProperty, null);
                Creep(pair, TimeSpan.FromSeconds(_birdRandom.NextDouble() * 20 + 10));
            };
            pair.BeginAnimation(OpacityProperty, lights);
        }

        /// <summary>
        /// Only the pen's Brush and Thickness are copied; both caps are always round, whatever caps
        /// the pen itself has.
        /// </summary>
        private static Path Strokes(Geometry lines, Pen pen) => new() {
            Data = lines, Stroke = pen.Brush, StrokeThickness = pen.Thickness,
            StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round
        };
    }
}

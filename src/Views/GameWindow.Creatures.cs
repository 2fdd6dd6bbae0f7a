/*
 * Animates the creatures of the Eden backdrop on the bird layer. A butterfly follows a new random
 * curve of six Bezier legs inside the view, turning to its heading and fading in and out, then
 * starts another curve a few seconds after each flight ends. The doves are built as one canvas
 * holding two birds over their shadows, with wings that flap forever, and FlyDoves sends them
 * across the view and queues their next crossing. Both loops stop queuing once EdenHere fails for
 * the sprite and BirdLayer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using IslandGolf.Services;

namespace IslandGolf;

public partial class GameWindow
{
    /// <summary>
    /// Each call plans one flight and queues the next from a Completed handler, so one call keeps
    /// the butterfly going until the check below fails. The path point drives Canvas.Left and Top
    /// directly, and the path angle drives every RotateTransform that Turns finds.
    /// </summary>
    private void Flutter(Canvas butterfly, TimeSpan delay)
    {
        // Uniform random value between low and high, drawn from the shared _birdRandom.
        Double Sweep(Double low, Double high) => low + this._birdRandom.NextDouble() * (high - low);
        // Returning here ends the loop, because nothing is queued again.
        if (!this.EdenHere(butterfly, this.BirdLayer))
        {
            return;
        }

        Rect bounds = this.InView();
        // Starts 40 units inside the view so the first leg has room.
        var from = new Point(
            Sweep(bounds.Left + 40, bounds.Right - 40),
            Sweep(bounds.Top + 40, bounds.Bottom - 40));

        var figure = new PathFigure { StartPoint = from };
        var length = 0d;
        // Six legs. Each endpoint moves up to 140 across and 110 up or down from the last, clamped
        // 20 inside the view, so the butterfly can run along an edge but never leave the view.
        for (var step = 0; step < 6; step++)
        {
            var to = new Point(
                Math.Clamp(from.X + Sweep(-140, 140), bounds.Left + 20, bounds.Right - 20),
                Math.Clamp(from.Y + Sweep(-110, 110), bounds.Top + 20, bounds.Bottom - 20));
            // The control points sit up to 60 away from each end, which bends the leg into a
            // swerve or loop.
            figure.Segments.Add(new BezierSegment(
                from + new Vector(Sweep(-60, 60), Sweep(-60, 60)),
                to + new Vector(Sweep(-60, 60), Sweep(-60, 60)),
                to, true));
            // Chord length times 1.4 roughly allows for the bend of the curve: six chords of 100
            // give 840.
            length += (to - from).Length * 1.4;
            from = to;
        }

        var path = new PathGeometry();
        path.Figures.Add(figure);
        // Freezing the path lets the three animations share it.
        path.Freeze();
        // Speed is 28 to 40 units a second with an eight-second floor. A length of 840 at 35 gives
        // 24 seconds; a length of 200 gives the floor of 8.
        var time = TimeSpan.FromSeconds(Math.Max(8, length / Sweep(28, 40)));

        DoubleAnimationUsingPath Drives(PathAnimationSource coordinate) => new()
        {
            PathGeometry = path,
            Source = coordinate,
            Duration = time,
            BeginTime = delay,
        };

        var left = Drives(PathAnimationSource.X);
        var top = Drives(PathAnimationSource.Y);
        // The Angle source follows the path's tangent, so the sprite points along its flight.
        var heading = Drives(PathAnimationSource.Angle);
        foreach (Timeline timeline in new Timeline[] { left, top, heading })
        {
            Timeline.SetDesiredFrameRate(timeline, 30);
        }

        butterfly.BeginAnimation(Canvas.LeftProperty, left);
        butterfly.BeginAnimation(Canvas.TopProperty, top);
        foreach (RotateTransform turn in Turns(butterfly))
        {
            turn.BeginAnimation(RotateTransform.AngleProperty, heading);
        }

        // Fades in over the first second and out over the last, delayed like the motion. The
        // eight-second floor keeps the hold frame after the fade-in frame.
        var opacity = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        opacity.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        opacity.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1))));
        opacity.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(time - TimeSpan.FromSeconds(1))));
        opacity.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(time)));
        // The opacity timeline ends with the others, so its completion queues the next flight
        // after 3 to 12 seconds.
        opacity.Completed += delegate
        {
            this.Flutter(butterfly, TimeSpan.FromSeconds(Sweep(3, 12)));
        };

        butterfly.BeginAnimation(OpacityProperty, opacity);
    }

    // The turns of a sprite drawn with its shadow: the one of the shadow and the one of the
    // drawing over it, which turn together.
    private static IEnumerable<RotateTransform> Turns(Canvas sprite) =>
        sprite.Children.OfType<Canvas>()
            .Select(half => (RotateTransform)((TransformGroup)half.RenderTransform).Children[1]);

    /// <summary>
    /// Returns the pair invisible with a plain RotateTransform; the caller places it on a layer and
    /// moves it.
    /// </summary>
    private static Canvas MakeDoves()
    {
        // A pair of white doves flying together, each drawn over its own faint shadow, with wings
        // that flap by being squashed and stretched.
        var pair = new Canvas { Opacity = 0, RenderTransform = new RotateTransform() };
        var wings = new List<ScaleTransform>();
        // The second bird trails 26 back and 18 down from the first.
        Vector[] birds = [new Vector(0, 0), new Vector(-26, 18)];
        // The shadow pass runs first so both shadows lie under both birds. In that pass every
        // brush is black at 0.16 opacity, and each bird is pushed 70 along EdenSurface.ShadowWay.
        foreach (Boolean shadow in new[] { true, false })
        {
            Brush Paint(Byte r, Byte g, Byte b) => shadow ? Brushes.Black : Solid(r, g, b);
            foreach (Vector at in birds)
            {
                var dove = new Canvas { Opacity = shadow ? 0.16 : 1 };
                Vector offset = shadow ? EdenSurface.ShadowWay * 70 : new Vector();
                dove.RenderTransform = new TransformGroup
                {
                    Children =
                    [
                        new ScaleTransform(1.4, 1.4),
                        new TranslateTransform(at.X + offset.X, at.Y + offset.Y),
                    ],
                };

                // The wings sit in their own child canvas, so scaling Y folds both wings toward
                // the body without squashing it. Added before the body, they are drawn beneath it.
                var flap = new Canvas { RenderTransform = new ScaleTransform { ScaleY = 1 } };
                Add(flap, Geometry.Parse("M3,0 C2,-6 -1,-12 -5,-16 C-4,-10 -5,-5 -3,0 Z M3,0 C2,6 -1,12 -5,16 C-4,10 -5,5 -3,0 Z"), Paint(0xFA, 0xFA, 0xF6), Paint(0xC8, 0xCC, 0xD0), 0.6);
                dove.Children.Add(flap);
                wings.Add((ScaleTransform)flap.RenderTransform);

                Add(dove, Geometry.Parse("M-7,0 L-13,-3.6 L-13,3.6 Z"), Paint(0xF0, 0xF0, 0xEC), Paint(0xC8, 0xCC, 0xD0), 0.5);
                Add(dove, new EllipseGeometry(new Point(0, 0), 7.4, 2.8), Paint(0xFF, 0xFF, 0xFC), Paint(0xC8, 0xCC, 0xD0), 0.5);
                Add(dove, new EllipseGeometry(new Point(7.4, 0), 2.2, 2), Paint(0xFF, 0xFF, 0xFC), null, 0);
                Add(dove, Geometry.Parse("M 9.4,0 L 10.8,0"), null, Paint(0xD8, 0x9A, 0x80), 0.8);

                pair.Children.Add(dove);
            }
        }

        // Wings were collected as shadow A, shadow B, bird A, bird B. So index % 2 gives each bird
        // the same phase as its shadow, and puts the second bird 0.13 s behind the first.
        foreach ((Int32 offset, ScaleTransform wing) in wings.Index())
        {
            // One beat closes from full span to 0.35 in 0.2 s and opens again, 0.4 s in all,
            // forever.
            var flutter = new DoubleAnimation(1, 0.35, TimeSpan.FromSeconds(0.2))
            {
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
                BeginTime = TimeSpan.FromSeconds(offset % 2 * 0.13),
            };
            Timeline.SetDesiredFrameRate(flutter, 24);
            wing.BeginAnimation(ScaleTransform.ScaleYProperty, flutter);
        }

        return pair;
    }

    // The doves cross the view on the Eden backdrop, now and then cooing on the way, and come
    // round again after a pause.
    private void FlyDoves(Canvas doves, TimeSpan delay)
    {
        // When the check fails the doves stay idle and nothing is queued.
        if (!this.EdenHere(doves, this.BirdLayer))
        {
            return;
        }

        PathGeometry path = this.AcrossView(80, 0.3);
        // Speed is 95 units a second, so a path 950 long takes 10 seconds.
        var time = Length(path) / 95;
        // Half the crossings coo, at 30 to 60 percent of the way across, counted from the same
        // delay as the flight.
        if (this._birdRandom.Next(2) == 0)
        {
            this.BackdropSound("Eden", SoundEffects.Kind.Coo,
                delay + TimeSpan.FromSeconds(time * (0.3 + this._birdRandom.NextDouble() * 0.3)), 0.3);
        }

        // On completion the doves come round again after 20 to 50 seconds.
        Along(doves, path, time, delay, () =>
            this.FlyDoves(doves, TimeSpan.FromSeconds(20 + this._birdRandom.NextDouble() * 30)), 30);
    }
}

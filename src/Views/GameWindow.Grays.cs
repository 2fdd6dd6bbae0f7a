/*
 * Runs two moon-layer effects for GameWindow. Strike plays an impact on a reused canvas at a spot
 * from OpenGround: a burst slides in for 0.45 s, rings and debris spread from the landing point,
 * and a ray figure fades in, holds, then fades out. DisposeEffect then calls Strike on the same
 * canvas 6–16 s later, so the impact repeats. MakeGray builds a figure canvas whose Tag holds its
 * four limb scale transforms, and Sneak walks such a figure between two craters from HidingPlaces,
 * with a SneakTrack collecting the keyframes. Strike and Sneak start no animation once _moonAlive
 * is false or the canvas has left MoonLayer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using IslandGolf.Services;

namespace IslandGolf;

public partial class GameWindow {
    /// <summary>
    /// Plays one impact on the canvas after delay and chains the next one through DisposeEffect, so
    /// every part is repositioned and reanimated each time. The layout it expects: Children[0]
    /// holds the ray path, [1]–[3] are rings, [4] is the burst with a scale, rotate, translate
    /// group, and [5] onward are debris. The burst lands at delay + 0.45 s, and the rings and
    /// debris start at that moment.
    /// </summary>
    private void Strike(System.Windows.Controls.Canvas impact, System.TimeSpan delay) {
        // Returning here starts no animation, so nothing calls DisposeEffect and the repeating
        // impacts stop.
        if (!_moonAlive || impact.Parent != MoonLayer) {
            return;
        }
        var gray = (System.Windows.Controls.Canvas)impact.Children[0];

        var flight = OpenGround(AirlinerSpeed);
        // With no spot to land, a 3 s animation that holds opacity at 0 serves only as a timer, so
        // the strike is tried again after delay + 3 s plus DisposeEffect's 6–16 s.
        if (flight is null) {
            var fade = new System.Windows.Media.Animation.DoubleAnimation(0, 0,
                TimeSpan.FromSeconds(3)) { BeginTime = delay };
            fade.Completed += (_, _) => DisposeEffect(impact);
            gray.BeginAnimation(UIElement.OpacityProperty, fade);
            return;
        }
        Canvas.SetLeft(impact, flight.Value.X);
        Canvas.SetTop(impact, flight.Value.Y);

        var circuit = (ScaleTransform)impact.RenderTransform;
        // Sets the size of the whole impact for this strike, a value from BirdBetween between
        // RocketAcceleration and BaronLag.
        circuit.ScaleX = circuit.ScaleY = BirdBetween(RocketAcceleration, BaronLag);
        var burst = (Canvas)impact.Children[4];
        var layers = ((TransformGroup)burst.RenderTransform).Children;
        var spin = (RotateTransform)layers[1];
        spin.Angle = BirdBetween(0, 360);
        // drift points against the burst's rotation at 180–280 units, so the burst starts that far
        // back along its own heading and the translate animations carry it to the landing point;
        // e.g. angle 0 with 200 gives a start offset of (-200, 0).
        var drift = new System.Windows.Vector(Math.Cos(spin.Angle * Math.PI / 180),
            Math.Sin(spin.Angle * Math.PI / 180)) * -BirdBetween(180, 280);
        // EaseIn makes the approach speed up toward the landing point.
        var decelerate = new System.Windows.Media.Animation.QuadraticEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseIn };
        var shifter = (TranslateTransform)layers[2];
        shifter.BeginAnimation(TranslateTransform.XProperty, new System.Windows.Media.Animation.DoubleAnimation(drift.X, 0,
            TimeSpan.FromSeconds(0.45)) { BeginTime = delay, EasingFunction = decelerate });
        shifter.BeginAnimation(TranslateTransform.YProperty, new System.Windows.Media.Animation.DoubleAnimation(drift.Y, 0,
            TimeSpan.FromSeconds(0.45)) { BeginTime = delay, EasingFunction = decelerate });
        var grows = new System.Windows.Media.Animation.DoubleAnimation(0.4, 1, TimeSpan.FromSeconds(0.45)) { BeginTime = delay };
        var swell = (ScaleTransform)layers[0];
        swell.BeginAnimation(ScaleTransform.ScaleXProperty, grows);
        swell.BeginAnimation(ScaleTransform.ScaleYProperty, grows);
        // The burst is fully opaque in flight and drops straight to 0 at 0.45 s, the instant it
        // lands.
        var flashing = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames { BeginTime = delay };
        flashing.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(1, System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.Zero)));
        flashing.KeyFrames.Add(new System.Windows.Media.Animation.DiscreteDoubleKeyFrame(0, System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.45))));
        burst.BeginAnimation(UIElement.OpacityProperty, flashing);
        // All three rings start at impact: Children[3] grows from 0.2 to BarrelSize over 0.45 s,
        // Children[2] from 0.15 to a size up to 3.4 over BarrelSize seconds, and Children[1] from
        // 0.2 to 1.5 over 2.8 s, each starting at its given brightness.
        Drop((Ellipse)impact.Children[3], 0.2, BarrelSize, 1, 0.45);
        Drop((Ellipse)impact.Children[2], 0.15, BirdBetween(DiggerScale, 3.4), 0.8, BarrelSize);
        Drop((Ellipse)impact.Children[1], 0.2, 1.5, 0.75, 2.8);
        // Every child after the burst is debris, flung at impact time at a direction from 0 to 2π
        // radians with a magnitude of 30–95, over 0.8–1.4 s.
        for (var i = 5; i < impact.Children.Count; i++) {
            var direction = BirdBetween(0, 6.283185307179586);
            Fling((Ellipse)impact.Children[i], delay + Seconds(0.45),
                new System.Windows.Vector(Math.Cos(direction), Math.Sin(direction)) * BirdBetween(30, 95),
                TimeSpan.FromSeconds(BirdBetween(0.8, 1.4)));
        }
        // Rays are redrawn for each strike: Next(5, 9) gives 5 to 8 thin closed triangles, each
        // with a base straddling the point 8 units out, a half-width of 1.6–3 and a tip 26–52
        // units out; e.g. direction 0, side 2 and tip 40 give corners (8, 2), (40, 0), (8, -2).
        var rays = new System.Windows.Media.StreamGeometry();
        using (var sketch = rays.Open()) {
            var count = _birdRandom.Next(5, 9);
            while (count-- > 0) {
                var direction = BirdBetween(0, 6.283185307179586);
                var axis = new System.Windows.Vector(Math.Cos(direction), Math.Sin(direction));
                var side = new System.Windows.Vector(-axis.Y, axis.X) * BirdBetween(1.6, 3);
                sketch.BeginFigure((System.Windows.Point)(axis * 8 + side), true, true);
                sketch.LineTo((System.Windows.Point)(axis * BirdBetween(26, 52)), true, false);
                sketch.LineTo((System.Windows.Point)(axis * 8 - side), true, false);
            }
        }
        // Frozen once drawn, so the geometry can no longer be changed.
        rays.Freeze();
        ((System.Windows.Shapes.Path)gray.Children[0]).Data = rays;
        // shift is when the rays begin to fade, 16–24 s after delay.
        var shift = BirdBetween(16, 24);
        // Ray opacity measured from delay: 0 until 0.55 s, just after the 0.45 s impact, rising to
        // 1 by 1.05 s, held until shift, then down to 0 by shift + 6 s. With shift 20 it ends at
        // 26 s, and DisposeEffect queues the next strike.
        var burrowing = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames { BeginTime = delay };
        burrowing.KeyFrames.Add(new System.Windows.Media.Animation.DiscreteDoubleKeyFrame(0, System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.Zero)));
        burrowing.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(0, System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.55))));
        burrowing.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(1, System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1.05))));
        burrowing.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(1, System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(shift))));
        burrowing.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(0, System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(shift + 6))));
        burrowing.Completed += (_, _) => DisposeEffect(impact);
        gray.BeginAnimation(UIElement.OpacityProperty, burrowing);

        // A part of the blast: from the moment of impact it swells from one size to the other, fading out from its brightest
        void Drop(Ellipse ring, double from, double to, double brightest, double seconds) {
            // Captures delay from Strike, so every ring starts at delay + 0.45 s. One animation
            // object drives both scale axes, so the ring stays round, and EaseOut makes it spread
            // quickly and then slow down.
            var swell = (ScaleTransform)ring.RenderTransform;
            var growing = new System.Windows.Media.Animation.DoubleAnimation(from, to, TimeSpan.FromSeconds(seconds)) {
                BeginTime = delay + TimeSpan.FromSeconds(0.45), EasingFunction = new System.Windows.Media.Animation.QuadraticEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut } };
            swell.BeginAnimation(ScaleTransform.ScaleXProperty, growing);
            swell.BeginAnimation(ScaleTransform.ScaleYProperty, growing);
            // Opacity jumps to brightest at impact and falls linearly to 0 over the same seconds
            // as the growth.
            var fading = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames { BeginTime = delay + TimeSpan.FromSeconds(0.45) };
            fading.KeyFrames.Add(new System.Windows.Media.Animation.DiscreteDoubleKeyFrame(brightest, System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.Zero)));
            fading.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(0, System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(seconds))));
            ring.BeginAnimation(UIElement.OpacityProperty, fading);
        }
    }

    /// <summary>The impact has played out (or found nowhere to land): the next one strikes a while later.</summary>
    private void DisposeEffect(Canvas impact) => Strike(impact, TimeSpan.FromSeconds(BirdBetween(6, 16)));

    /// <summary>
    /// Builds a hidden figure: Children[0] is a translucent shadow path, squashed and tilted 40°,
    /// and Children[1] is the body canvas with a scale-then-rotate group that Sneak animates.
    /// Children are added back to front, so legs sit behind the torso, arms in front of it, and
    /// head and eyes on top.
    /// </summary>
    private static Canvas MakeGray() {
        Canvas bird = new() { Opacity = 0 };
        bird.Children.Add(new System.Windows.Shapes.Path { Data = GrayShadow,
            Fill = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromArgb(52, MarchSteps, MarchSteps, 28)),
            RenderTransform = new System.Windows.Media.TransformGroup { Children = {
                new System.Windows.Media.ScaleTransform(JumpmanSize, BarrelSize),
                new System.Windows.Media.RotateTransform(40)} } });
        Canvas form = new() { RenderTransform = new System.Windows.Media.TransformGroup { Children = {
            new System.Windows.Media.ScaleTransform(1.5, 1.5),
            new System.Windows.Media.RotateTransform() } } };
        var skin = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(164, 163, 157));
        var outline = new System.Windows.Media.SolidColorBrush(
            System.Windows.Media.Color.FromArgb(144, 110, 109, 104));
        var swings = new[] {
            LimbPath(GrayLeg, BaronLag, false, new System.Windows.Point(-1.2, 14), ref skin),
            LimbPath(GrayLeg, BaronLag, true, new System.Windows.Point(-1.2, 14), ref skin),
            LimbPath(GrayArm, 1, false, new System.Windows.Point(-3, 2.4), ref skin),
            LimbPath(GrayArm, 1, true, new System.Windows.Point(-3, 2.4), ref skin),
        };
        form.Children.Add(swings[0]);
        form.Children.Add(swings[1]);
        form.Children.Add(new System.Windows.Shapes.Path { Data = GrayTorso, Fill = skin, Stroke = outline, StrokeThickness = 0.35 });
        form.Children.Add(new System.Windows.Shapes.Path { Data = GrayRibs,
            Stroke = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromArgb(44, 90, 90, 86)), StrokeThickness = 0.35 });
        form.Children.Add(swings[2]);
        form.Children.Add(swings[3]);
        var cranium = new System.Windows.Media.RadialGradientBrush(
            System.Windows.Media.Color.FromRgb(180, 179, 173), System.Windows.Media.Color.FromRgb(148, 147, 141)) {
            GradientOrigin = new System.Windows.Point(0.35, 0.3), Center = new System.Windows.Point(0.4, 0.35) };
        form.Children.Add(new System.Windows.Shapes.Path { Data = GrayHead, Fill = cranium, Stroke = outline, StrokeThickness = 0.35 });
        var lit = new System.Windows.Media.RadialGradientBrush(
            System.Windows.Media.Color.FromRgb(44, 44, 50), System.Windows.Media.Color.FromRgb(6, 6, 8)) { GradientOrigin = new System.Windows.Point(0.3, 0.3) };
        form.Children.Add(new System.Windows.Shapes.Path { Data = GrayEyes, Fill = lit });
        // Tag keeps the limb ScaleTransforms in the order legs then arms, taking each LimbPath
        // result's RenderTransform itself or Children[1] of its TransformGroup; Sneak relies on
        // this order.
        form.Tag = swings.Select(leg => (leg.RenderTransform as System.Windows.Media.ScaleTransform)
            ?? (System.Windows.Media.ScaleTransform)((System.Windows.Media.TransformGroup)leg.RenderTransform).Children[1]).ToArray();
        bird.Children.Add(form);
        return bird;
    }

    /// <summary>
    /// Lists craters on screen, using the full screen when CameraView is null, with 30 units
    /// trimmed from every edge. Only entries whose Item2 is 12 or more and that IsOpenWater accepts
    /// are kept.
    /// </summary>
    private List<(System.Windows.Point, double)> HidingPlaces() {
        var view = _gameVm.CameraView ?? new Rect(0, 0, _gameVm.ScreenWidth, _gameVm.ScreenHeight);
        view.Inflate(-30, -30);
        return MoonSurface.CratersIn(view)
            .Where(crater => crater.Item2 >= 12 && _gameVm.IsOpenWater(crater.Item1, crater.Item2))
            .ToList();
    }

    /// <summary>
    /// Checks the 7 points at each eighth of the way between the two points, excluding both ends,
    /// against IsOpenWater with 10. From (0,0) to (80,0) it checks x = 10, 20, …, 70 and returns
    /// false at the first failure.
    /// </summary>
    private bool ClearRun(System.Windows.Point from, System.Windows.Point to) {
        for (var step = 1; step < 8; step++) {
            if (!_gameVm.IsOpenWater(from + (to - from) * step / 8, 10)) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Plans one walk for a figure laid out as MakeGray builds it and starts it after delay. The
    /// SneakTrack collects keyframes on its timelines as track.Time advances, and its Restart or
    /// Hidden handler takes over when the animation ends.
    /// </summary>
    private void Sneak(Canvas gray, TimeSpan delay) {
        if (!_moonAlive || gray.Parent != MoonLayer) {
            return;
        }
        var places = HidingPlaces();
        var track = new SneakTrack { Window = this, Places = places, Gray = gray };
        // Candidate hops are every ordered pair that AllPlaces offers and IsFairHop accepts; with
        // none, a 5 s animation holding opacity at 0 acts as a timer before track.Restart.
        var runs = (from here in places
                    from there in track.AllPlaces(here)
                    let length = (here.Item1 - there.Item1).Length
                    where track.IsFairHop(here, there, length)
                    select (here, there)).ToList();
        if (runs.Count == 0) {
            var idle = new DoubleAnimation(0, 0, TimeSpan.FromSeconds(5)) { BeginTime = delay };
            idle.Completed += track.Restart;
            gray.BeginAnimation(UIElement.OpacityProperty, idle);
            return;
        }
        var (origin, goal) = runs[_birdRandom.Next(runs.Count)];
        // Both endpoints move up and left by 0.15 times the crater's Item2 on each axis; e.g.
        // (100, 50) with 20 becomes (97, 47).
        var start = origin.Item1 - new Vector(origin.Item2, origin.Item2) * 0.15;
        var end = goal.Item1 - new Vector(goal.Item2, goal.Item2) * 0.15;
        var left = track.Left = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        var top = track.Top = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        var turn = track.Turn = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        var seen = track.Seen = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        var rise = track.Rise = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        if (_birdRandom.Next(2) == 0) {
            BackdropSound("Moon", SoundEffects.Kind.Warble, delay + TimeSpan.FromSeconds(0.3), 0.22);
        }
        track.Stride = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        // heading is in degrees, with 0 pointing up the screen and 90 to the right, as
        // RotateTransform expects; a move from (0,0) to (10,0) gives atan2(10, 0) = 90.
        var heading = Math.Atan2(end.X - start.X, start.Y - end.Y) * 180 / Math.PI;
        var facing = heading + BirdBetween(-60, 60);
        // At 0 the figure is invisible at scale 1.1, facing up to 60° off its path; by 1.2 s it
        // has faded in to 0.48 and grown to 1.5.
        track.Move(0, start);
        track.Face(0, facing);
        track.Fade(0, 0);
        track.Lift(0, 1.1);
        track.Step(0, 0);
        track.Fade(1.2, 0.48);
        track.Lift(1.2, 1.5);
        track.Time = 1.2;
        // Next(2, 4) gives 2 or 3 glances. Each holds the old facing for 0.6–1.4 s, then turns to
        // a new one within 0.06 s by keying the two angles 0.06 s apart.
        for (var glances = _birdRandom.Next(2, 4); glances > 0; glances--) {
            track.Time += BirdBetween(0.6, 1.4);
            track.Face(track.Time, facing);
            facing = heading + BirdBetween(-80, 80);
            track.Face(track.Time + 0.06, facing);
        }
        // After a last hold, the figure turns to face its path before walking, and its opacity
        // rises to 0.6 over the next 0.3 s.
        track.Time += BirdBetween(0.6, 1.2);
        track.Face(track.Time, facing);
        track.Face(track.Time + 0.06, heading);
        track.Time += 0.06;
        // Walking speed of 55–85, set before the walk is keyed.
        track.Speed = BirdBetween(55, 85);
        track.Fade(track.Time, 0.48);
        track.Fade(track.Time + 0.3, 0.6);
        // One walk in three stops 40–60% of the way, looks up to 90° aside for 1.2–2.4 s, then
        // finishes. Times after each WalkTo count from track.Time as WalkTo leaves it.
        if (_birdRandom.Next(3) == 0) {
            var pause = start + (end - start) * BirdBetween(0.4, 0.6);
            track.WalkTo(start, pause);
            track.Time += BirdBetween(0.4, 0.8);
            var look = heading + BirdBetween(-90, 90);
            track.Face(track.Time, heading);
            track.Face(track.Time + 0.06, look);
            track.Time += BirdBetween(1.2, 2.4);
            track.Face(track.Time, look);
            track.Face(track.Time + 0.06, heading);
            track.Time += BirdBetween(0.3, 0.6);
            track.WalkTo(pause, end);
        } else {
            track.WalkTo(start, end);
        }
        // On arrival the figure holds at end, its opacity drops to 0.03 within 0.12 s, its scale
        // shrinks back to 1.1 by 0.6 s, and its opacity reaches 0 at 1.2 s.
        track.Time += BirdBetween(0.3, 0.6);
        track.Move(track.Time, end);
        track.Fade(track.Time, 0.6);
        track.Lift(track.Time, 1.5);
        track.Fade(track.Time + 0.12, 0.03);
        track.Lift(track.Time + 0.6, 1.1);
        track.Fade(track.Time + 1.2, 0);
        // When the opacity timeline completes, control passes to track.Hidden; the handler is
        // attached before the animation starts.
        seen.Completed += track.Hidden;
        var form = (Canvas)gray.Children[1];
        var parts = ((TransformGroup)form.RenderTransform).Children;
        gray.BeginAnimation(Canvas.LeftProperty, left);
        gray.BeginAnimation(Canvas.TopProperty, top);
        ((RotateTransform)parts[1]).BeginAnimation(RotateTransform.AngleProperty, turn);
        ((ScaleTransform)parts[0]).BeginAnimation(ScaleTransform.ScaleXProperty, rise);
        ((ScaleTransform)parts[0]).BeginAnimation(ScaleTransform.ScaleYProperty, rise.Clone());
        // Limb order comes from MakeGray's Tag: legs, then arms. Swing's argument has opposite
        // signs within each pair, and the first arm's sign opposes the first leg's, so the limbs
        // alternate.
        var limbs = (ScaleTransform[])form.Tag;
        limbs[0].BeginAnimation(ScaleTransform.ScaleYProperty, track.Swing(-0.3));
        limbs[1].BeginAnimation(ScaleTransform.ScaleYProperty, track.Swing(0.3));
        limbs[2].BeginAnimation(ScaleTransform.ScaleYProperty, track.Swing(0.15));
        limbs[3].BeginAnimation(ScaleTransform.ScaleYProperty, track.Swing(-0.15));
        gray.BeginAnimation(UIElement.OpacityProperty, seen);
    }
}

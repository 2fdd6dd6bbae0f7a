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
    private void Strike(System.Windows.Controls.Canvas impact, System.TimeSpan delay) {
        if (!_moonAlive || impact.Parent != MoonLayer) {
            return;
        }
        var gray = (System.Windows.Controls.Canvas)impact.Children[0];

        var flight = OpenGround(AirlinerSpeed);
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
        circuit.ScaleX = circuit.ScaleY = Next(RocketAcceleration, BaronLag);
        var burst = (Canvas)impact.Children[4];
        var layers = ((TransformGroup)burst.RenderTransform).Children;
        var spin = (RotateTransform)layers[1];
        spin.Angle = Next(0, 360);
        var drift = new System.Windows.Vector(Math.Cos(spin.Angle * Math.PI / 180),
            Math.Sin(spin.Angle * Math.PI / 180)) * -Next(180, 280);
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
        var flashing = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames { BeginTime = delay };
        flashing.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(1, System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.Zero)));
        flashing.KeyFrames.Add(new System.Windows.Media.Animation.DiscreteDoubleKeyFrame(0, System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.45))));
        burst.BeginAnimation(UIElement.OpacityProperty, flashing);
        Drop((Ellipse)impact.Children[3], 0.2, BarrelSize, 1, 0.45);
        Drop((Ellipse)impact.Children[2], 0.15, Next(DiggerScale, 3.4), 0.8, BarrelSize);
        Drop((Ellipse)impact.Children[1], 0.2, 1.5, 0.75, 2.8);
        for (var i = 5; i < impact.Children.Count; i++) {
            var direction = Next(0, 6.283185307179586);
            Fling((Ellipse)impact.Children[i], Span(0.45),
                new System.Windows.Vector(Math.Cos(direction), Math.Sin(direction)) * Next(30, 95),
                TimeSpan.FromSeconds(Next(0.8, 1.4)));
        }
        var rays = new System.Windows.Media.StreamGeometry();
        using (var sketch = rays.Open()) {
            var count = _birdRandom.Next(5, 9);
            while (count-- > 0) {
                var direction = Next(0, 6.283185307179586);
                var axis = new System.Windows.Vector(Math.Cos(direction), Math.Sin(direction));
                var side = new System.Windows.Vector(-axis.Y, axis.X) * Next(1.6, 3);
                sketch.BeginFigure((System.Windows.Point)(axis * 8 + side), true, true);
                sketch.LineTo((System.Windows.Point)(axis * Next(26, 52)), true, false);
                sketch.LineTo((System.Windows.Point)(axis * 8 - side), true, false);
            }
        }
        rays.Freeze();
        ((System.Windows.Shapes.Path)gray.Children[0]).Data = rays;
        var shift = Next(16, 24);
        var burrowing = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames { BeginTime = delay };
        burrowing.KeyFrames.Add(new System.Windows.Media.Animation.DiscreteDoubleKeyFrame(0, System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.Zero)));
        burrowing.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(0, System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.55))));
        burrowing.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(1, System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1.05))));
        burrowing.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(1, System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(shift))));
        burrowing.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(0, System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(shift + 6))));
        burrowing.Completed += (_, _) => DisposeEffect(impact);
        gray.BeginAnimation(UIElement.OpacityProperty, burrowing);
    }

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
        form.Tag = swings.Select(leg => (leg.RenderTransform as System.Windows.Media.ScaleTransform)
            ?? (System.Windows.Media.ScaleTransform)((System.Windows.Media.TransformGroup)leg.RenderTransform).Children[1]).ToArray();
        bird.Children.Add(form);
        return bird;
    }

    private List<(System.Windows.Point, double)> HidingPlaces() {
        var view = _gameVm.CameraView ?? new Rect(0, 0, _gameVm.ScreenWidth, _gameVm.ScreenHeight);
        view.Inflate(-30, -30);
        return MoonSurface.CratersIn(view)
            .Where(crater => crater.Item2 >= 12 && _gameVm.IsOpenWater(crater.Item1, crater.Item2))
            .ToList();
    }

    private bool ClearRun(System.Windows.Point from, System.Windows.Point to) {
        for (var step = 1; step < 8; step++) {
            if (!_gameVm.IsOpenWater(from + (to - from) * step / 8, 10)) {
                return false;
            }
        }
        return true;
    }

    private void Sneak(Canvas gray, TimeSpan delay) {
        if (!_moonAlive || gray.Parent != MoonLayer) {
            return;
        }
        var places = HidingPlaces();
        var runs = (from here in places
                    from there in Destinations(here)
                    let length = (here.Item1 - there.Item1).Length
                    where IsSneakRun(here, there, length)
                    select (here, there)).ToList();
        if (runs.Count == 0) {
            var idle = new DoubleAnimation(0, 0, TimeSpan.FromSeconds(5)) { BeginTime = delay };
            idle.Completed += Vanished;
            gray.BeginAnimation(UIElement.OpacityProperty, idle);
            return;
        }
        var (origin, goal) = runs[_birdRandom.Next(runs.Count)];
        var start = origin.Item1 - new Vector(origin.Item2, origin.Item2) * 0.15;
        var end = goal.Item1 - new Vector(goal.Item2, goal.Item2) * 0.15;
        var left = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        var top = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        var turn = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        var seen = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        var rise = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        if (_birdRandom.Next(2) == 0) {
            BackdropSound("Moon", SoundEffects.Kind.Warble, delay + TimeSpan.FromSeconds(0.3), 0.22);
        }
        var stride = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        var heading = Math.Atan2(end.X - start.X, start.Y - end.Y) * 180 / Math.PI;
        var facing = heading + Next(-60, 60);
        Place(0, start);
        Face(0, facing);
        Fade(0, 0);
        Lift(0, 1.1);
        Pace(0, 0);
        Fade(1.2, 0.48);
        Lift(1.2, 1.5);
        var t = 1.2;
        for (var glances = _birdRandom.Next(2, 4); glances > 0; glances--) {
            t += Next(0.6, 1.4);
            Face(t, facing);
            facing = heading + Next(-80, 80);
            Face(t + 0.06, facing);
        }
        t += Next(0.6, 1.2);
        Face(t, facing);
        Face(t + 0.06, heading);
        t += 0.06;
        var speed = Next(55, 85);
        Fade(t, 0.48);
        Fade(t + 0.3, 0.6);
        if (_birdRandom.Next(3) == 0) {
            var pause = start + (end - start) * Next(0.4, 0.6);
            Walk(start, pause);
            t += Next(0.4, 0.8);
            var look = heading + Next(-90, 90);
            Face(t, heading);
            Face(t + 0.06, look);
            t += Next(1.2, 2.4);
            Face(t, look);
            Face(t + 0.06, heading);
            t += Next(0.3, 0.6);
            Walk(pause, end);
        } else {
            Walk(start, end);
        }
        t += Next(0.3, 0.6);
        Place(t, end);
        Fade(t, 0.6);
        Lift(t, 1.5);
        Fade(t + 0.12, 0.03);
        Lift(t + 0.6, 1.1);
        Fade(t + 1.2, 0);
        seen.Completed += Hidden;
        var form = (Canvas)gray.Children[1];
        var parts = ((TransformGroup)form.RenderTransform).Children;
        gray.BeginAnimation(Canvas.LeftProperty, left);
        gray.BeginAnimation(Canvas.TopProperty, top);
        ((RotateTransform)parts[1]).BeginAnimation(RotateTransform.AngleProperty, turn);
        ((ScaleTransform)parts[0]).BeginAnimation(ScaleTransform.ScaleXProperty, rise);
        ((ScaleTransform)parts[0]).BeginAnimation(ScaleTransform.ScaleYProperty, rise.Clone());
        var limbs = (ScaleTransform[])form.Tag;
        limbs[0].BeginAnimation(ScaleTransform.ScaleYProperty, Swing(-0.3));
        limbs[1].BeginAnimation(ScaleTransform.ScaleYProperty, Swing(0.3));
        limbs[2].BeginAnimation(ScaleTransform.ScaleYProperty, Swing(0.15));
        limbs[3].BeginAnimation(ScaleTransform.ScaleYProperty, Swing(-0.15));
        gray.BeginAnimation(UIElement.OpacityProperty, seen);
    }
}

/*
 * Drives ambient scenery on the game window and keeps the window at its device-pixel bounds.
 * TearAcross moves a vehicle along a dune route with path animations, sometimes adds a jump, and
 * leaves timed dust or spray puffs on BirdLayer; when the run ends it hands the vehicle back to
 * FlyBird for the next pass. OnSourceInitialized, PixelBounds, PlaceInPixels and DpiHook place the
 * window in device pixels and keep those bounds when the DPI changes. UpdateEden and PlantEden
 * build or clear the Garden scene, tracking fliers in _edenFliers because they live on BirdLayer
 * beside other birds. WithShadow builds the two-layer shadowed canvases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using IslandGolf.Services;
using Point = System.Windows.Point;

namespace IslandGolf;

/// <summary>
/// One fullscreen surface of the whole Island.
/// </summary>
public partial class GameWindow : Window
{
    /// <summary>
    /// Sends a bike, sand rail or airboat along a route across the view,
    /// leaving dust or spray behind it. Bikes and rails sometimes jump.
    /// </summary>
    private void TearAcross(Canvas vehicle, TimeSpan delay, Rect view)
    {
        // Uniform random value in [low, high) drawn from _birdRandom, e.g. Between(0.35, 0.6) with
        // a draw of 0.4 gives 0.45.
        double Between(double low, double high) => low + _birdRandom.NextDouble() * (high - low);

        var route = DuneRoute(view);
        // With no route, the vehicle stays invisible for 8 s after the delay, then FlyBird is
        // asked again with no extra delay.
        if (route == null)
        {
            var wait = new DoubleAnimation(0, 0, TimeSpan.FromSeconds(8)) { BeginTime = delay };
            wait.Completed += (_, _) => FlyBird(vehicle, TimeSpan.Zero);
            vehicle.BeginAnimation(OpacityProperty, wait);
            return;
        }

        // Route length is approximated by summing 50 chords along the path, so it never exceeds
        // the true curve length.
        var length = 0.0;
        var last = route.Figures[0].StartPoint;
        for (var n = 1; n <= 50; n++)
        {
            route.GetPointAtFractionLength(n / 50.0, out var point, out _);
            length += (point - last).Length;
            last = point;
        }

        // Any other tag, or none, is treated as a bike.
        var rail = (vehicle.Tag as string) == "SandRail";
        var boat = (vehicle.Tag as string) == "Airboat";
        var size = boat ? AirboatSize : rail ? RailSize : BikeSize;
        // Ride time is the length divided by the kind's speed, so 600 units at a speed of 200
        // takes 3 s.
        var ride = TimeSpan.FromSeconds(length / (boat ? AirboatSpeed : rail ? RailSpeed : BikeSpeed));
        if (boat)
        {
            // Sound is timed to start 3 s before the ride's midpoint, clamped to the delay, so a
            // 10 s ride starts it 2 s after the delay.
            BackdropSound("Swamp", SoundEffects.Kind.Airboat,
                delay + TimeSpan.FromSeconds(Math.Max(0, ride.TotalSeconds / 2 - 3)), 0.9);
        }
        else
        {
            BackdropSound("Desert", rail ? SoundEffects.Kind.SandRail : SoundEffects.Kind.DirtBike,
                delay + TimeSpan.FromSeconds(Math.Max(0, ride.TotalSeconds / 2 - (rail ? 2.75 : 2.5))),
                rail ? 0.9 : 0.7);
        }

        var tracks = new List<(IAnimatable Target, DependencyProperty Property, AnimationTimeline Animation)>
        {
            (vehicle, Canvas.LeftProperty, new DoubleAnimationUsingPath { PathGeometry = route, Source = PathAnimationSource.X }),
            (vehicle, Canvas.TopProperty, new DoubleAnimationUsingPath { PathGeometry = route, Source = PathAnimationSource.Y }),
        };
        // Each child must be a Canvas whose RenderTransform is a TransformGroup with a
        // RotateTransform at index 1, or the casts throw; this turns every layer with the route's
        // heading.
        foreach (Canvas part in vehicle.Children)
        {
            tracks.Add(((RotateTransform)((TransformGroup)part.RenderTransform).Children[1], RotateTransform.AngleProperty,
                new DoubleAnimationUsingPath { PathGeometry = route, Source = PathAnimationSource.Angle }));
        }
        // All tracks share the ride duration and delay so position and heading stay in step.
        foreach (var (target, property, animation) in tracks)
        {
            animation.Duration = ride;
            animation.BeginTime = delay;
            target.BeginAnimation(property, animation);
        }

        // The body grows and the shadow drifts away while airborne.
        var scale = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        // Lift is a multiplier on the shadow offset: 1 on the ground, larger while airborne.
        var lift = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        scale.KeyFrames.Add(new LinearDoubleKeyFrame(size, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        lift.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        // The -1 pair marks no jump; the airborne test in the puff loop can then never be true.
        var airborneFrom = -1.0;
        var airborneTo = -1.0;
        // Bikes and rails jump on a one-in-two draw; airboats never do.
        if (!boat && _birdRandom.Next(2) == 0)
        {
            // Key times are relative to the delay, like the puff times, e.g. a 10 s ride with
            // factor 0.5 and 0.8 s airtime is airborne from 5.0 to 5.8 s, peaking at 5.4 s.
            var takeoff = ride * Between(0.35, 0.6);
            var airtime = TimeSpan.FromSeconds(Between(0.6, 0.9));
            airborneFrom = takeoff.TotalSeconds;
            airborneTo = (takeoff + airtime).TotalSeconds;
            // Each track holds its ground value until takeoff, eases out to the peak at mid-air
            // and eases back in to the ground value on landing.
            foreach (var (frames, ground, peak) in new[]
                     {
                         (scale, size, size * (rail ? 1.22 : 1.35)),
                         (lift, 1.0, rail ? 3.0 : 4.0),
                     })
            {
                frames.KeyFrames.Add(new LinearDoubleKeyFrame(ground, KeyTime.FromTimeSpan(takeoff)));
                frames.KeyFrames.Add(new EasingDoubleKeyFrame(peak, KeyTime.FromTimeSpan(takeoff + airtime / 2),
                    new QuadraticEase { EasingMode = EasingMode.EaseOut }));
                frames.KeyFrames.Add(new EasingDoubleKeyFrame(ground, KeyTime.FromTimeSpan(takeoff + airtime),
                    new QuadraticEase { EasingMode = EasingMode.EaseIn }));
            }
        }

        // Child 1 is the body, whose scale is transform 0; child 0 is the shadow, whose translate
        // is transform 2.
        var body = (ScaleTransform)((TransformGroup)((Canvas)vehicle.Children[1]).RenderTransform).Children[0];
        body.BeginAnimation(ScaleTransform.ScaleXProperty, scale);
        body.BeginAnimation(ScaleTransform.ScaleYProperty, scale.Clone());
        var shadow = (TranslateTransform)((TransformGroup)((Canvas)vehicle.Children[0]).RenderTransform).Children[2];
        // The X track is cloned before the lift values are multiplied, so each axis gets its own
        // component: a lift of 4 moves the shadow to 4 × BikeShadow on both axes.
        var shadowX = lift.Clone();
        foreach (var frame in shadowX.KeyFrames.Cast<DoubleKeyFrame>())
        {
            frame.Value *= BikeShadow.X;
        }
        foreach (var frame in lift.KeyFrames.Cast<DoubleKeyFrame>())
        {
            frame.Value *= BikeShadow.Y;
        }
        shadow.BeginAnimation(TranslateTransform.XProperty, shadowX);
        shadow.BeginAnimation(TranslateTransform.YProperty, lift);

        // One brush is shared by every puff of this run: opaque at the centre, fully transparent
        // at the rim, with lower alpha for boat spray.
        var dust = new RadialGradientBrush();
        if (!boat)
        {
            dust.GradientStops.Add(new GradientStop(Color.FromArgb(255, 246, 230, 196), 0));
            dust.GradientStops.Add(new GradientStop(Color.FromArgb(240, 238, 216, 174), 0.55));
            dust.GradientStops.Add(new GradientStop(Color.FromArgb(0, 234, 210, 164), 1));
        }
        else
        {
            dust.GradientStops.Add(new GradientStop(Color.FromArgb(224, 240, 246, 242), 0));
            dust.GradientStops.Add(new GradientStop(Color.FromArgb(144, 216, 232, 224), 0.55));
            dust.GradientStops.Add(new GradientStop(Color.FromArgb(0, 200, 220, 212), 1));
        }

        // Offsets are in the vehicle's frame: X along the heading, negative meaning behind, and Y
        // across it. Bikes ignore theirs and puff at the route point itself.
        var offsets = boat
            ? new[] { new Vector(-30, -12), new Vector(-30, 12), new Vector(-38, 0) }
            : rail
                ? new[] { new Vector(-26, -22), new Vector(-26, 22) }
                : new[] { new Vector(0, 0) };

        // Puffs are spawned every 0.07, 0.16 or 0.2 s of ride time from 0.1 s. A 3 s rail ride
        // gives 19 spots, 0.1 to 2.98, and up to 38 puffs. The fraction at / ride matches where
        // the path animation has the vehicle at that moment.
        for (var at = 0.1; at < ride.TotalSeconds; at += boat ? 0.07 : rail ? 0.16 : 0.2)
        {
            route.GetPointAtFractionLength(at / ride.TotalSeconds, out var spot, out var tangent);
            // There are no puffs off screen or while the wheels are off the ground.
            if (!view.Contains(spot) || (at > airborneFrom && at < airborneTo))
            {
                continue;
            }

            var ahead = (Vector)tangent;
            ahead.Normalize();
            // The side vector is the heading turned a quarter turn.
            var side = new Vector(-ahead.Y, ahead.X);
            foreach (var offset in offsets)
            {
                // With heading (1,0), side is (0,1), so rail offset (-26,22) lands 26 behind and
                // 22 to the side.
                var from = rail || boat ? spot + ahead * offset.X + side * offset.Y : spot;
                double puffSize = boat ? 16 : rail ? 46 : 28;
                var puff = new Ellipse
                {
                    Width = puffSize,
                    Height = puffSize,
                    Fill = dust,
                    Opacity = 0,
                    RenderTransform = new ScaleTransform(0.5, 0.5, puffSize / 2, puffSize / 2),
                };
                // Centres the puff on its point, then jitters it by up to 3 each way.
                Canvas.SetLeft(puff, from.X - puffSize / 2 + Between(-3, 3));
                Canvas.SetTop(puff, from.Y - puffSize / 2 + Between(-3, 3));
                // Inserting at index 0 draws puffs beneath existing BirdLayer children.
                BirdLayer.Children.Insert(0, puff);

                // Each puff appears when the vehicle passes its spot.
                var start = delay + TimeSpan.FromSeconds(at);
                var life = TimeSpan.FromSeconds(boat ? Between(1.6, 2.4) : rail ? Between(2.2, 3.4) : Between(1.4, 2.2));
                // Grows from half size about its centre, set by the ScaleTransform's centre, to a
                // kind-dependent random scale over its life.
                var grow = new DoubleAnimation(0.5,
                    boat ? Between(1.6, 2.2) : rail ? Between(3.2, 4.6) : Between(2.6, 3.6), life)
                {
                    BeginTime = start,
                    EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut },
                };
                var puffScale = (ScaleTransform)puff.RenderTransform;
                puffScale.BeginAnimation(ScaleTransform.ScaleXProperty, grow);
                puffScale.BeginAnimation(ScaleTransform.ScaleYProperty, grow);

                var fade = new DoubleAnimationUsingKeyFrames { BeginTime = start };
                // Opacity stays 0 until start, jumps to 0.2 for the boat's centre puff, 0.4 for
                // its side puffs, 0.85 for rails or 0.7 for bikes, then eases to 0 over the puff's
                // life.
                fade.KeyFrames.Add(new DiscreteDoubleKeyFrame(
                    boat ? offset.Y == 0 ? 0.2 : 0.4 : rail ? 0.85 : 0.7,
                    KeyTime.FromTimeSpan(TimeSpan.Zero)));
                fade.KeyFrames.Add(new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(life),
                    new QuadraticEase { EasingMode = EasingMode.EaseIn }));
                // Finished puffs are removed so the layer does not keep growing.
                fade.Completed += (_, _) => BirdLayer.Children.Remove(puff);

                if (boat && offset.Y != 0)
                {
                    // Side spray drifts 26 to 38 outward on the side its offset came from.
                    var spray = side * Math.Sign(offset.Y) * Between(26, 38);
                    var ease = new QuadraticEase { EasingMode = EasingMode.EaseOut };
                    puff.BeginAnimation(Canvas.LeftProperty,
                        new DoubleAnimation(Canvas.GetLeft(puff), Canvas.GetLeft(puff) + spray.X, life)
                        {
                            BeginTime = start,
                            EasingFunction = ease,
                        });
                    puff.BeginAnimation(Canvas.TopProperty,
                        new DoubleAnimation(Canvas.GetTop(puff), Canvas.GetTop(puff) + spray.Y, life)
                        {
                            BeginTime = start,
                            EasingFunction = ease,
                        });
                }

                puff.BeginAnimation(OpacityProperty, fade);
            }
        }

        // The vehicle stays opaque for the whole ride, fades over 0.1 s, then FlyBird schedules
        // its next run 20 to 60 s later.
        var fadeOut = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        fadeOut.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        fadeOut.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(ride)));
        fadeOut.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(ride + TimeSpan.FromSeconds(0.1))));
        fadeOut.Completed += (_, _) => FlyBird(vehicle, TimeSpan.FromSeconds(Between(20, 60)));
        vehicle.BeginAnimation(OpacityProperty, fadeOut);
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        // The base call comes first so the window handle exists before it is read and hooked.
        base.OnSourceInitialized(e);
        _hwnd = new WindowInteropHelper(this).Handle;
        HwndSource.FromHwnd(_hwnd)?.AddHook(DpiHook);
        PlaceInPixels();
    }

    /// <summary>The window's bounds in device pixels.</summary>
    private MonitorDpi.Rect32 PixelBounds()
    {
        // View-model bounds are scaled and rounded, e.g. left 100 at scale 1.5 is 150, and a width
        // of 1280 puts the right edge at 150 + 1920 = 2070.
        var scale = _gameVm.WindowScale;
        var left = (int)Math.Round(_gameVm.WindowLeft * scale);
        var top = (int)Math.Round(_gameVm.WindowTop * scale);
        return new MonitorDpi.Rect32
        {
            Left = left,
            Top = top,
            Right = left + (int)Math.Round(_gameVm.ScreenWidth * scale),
            Bottom = top + (int)Math.Round(_gameVm.ScreenHeight * scale),
        };
    }

    private void PlaceInPixels()
    {
        // Does nothing before the handle exists or after the window has closed.
        if (_hwnd != IntPtr.Zero && !_closed)
        {
            MonitorDpi.Place(_hwnd, PixelBounds());
        }
    }

    // A DPI change suggests new bounds; ours are written over them and
    // the window placed again once the change has gone through.
    private nint DpiHook(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        if (msg == WM_DPICHANGED)
        {
            // lParam points at the suggested rectangle, and writing our bounds there makes the
            // change use them.
            Marshal.StructureToPtr(PixelBounds(), lParam, false);
            // Placing again is queued to run after the message has been handled; the hook leaves
            // handled false and returns zero.
            Dispatcher.BeginInvoke(new Action(PlaceInPixels));
        }
        return IntPtr.Zero;
    }

    /// <summary>
    /// Builds or clears the Garden of Eden whenever the background
    /// setting turns to or away from it: the tree, the lion and the
    /// lamb, the deer, the peacock, the rabbits, the butterflies and
    /// the doves.
    /// </summary>
    private void UpdateEden()
    {
        // Fliers go on BirdLayer rather than EdenLayer, so they are tracked separately for
        // removal.
        void Fly(Canvas flier)
        {
            BirdLayer.Children.Add(flier);
            _edenFliers.Add(flier);
        }

        var alive = _gameVm.Settings.Background == "Eden";
        // Returns early when the setting has not crossed to or from Eden, so repeated calls change
        // nothing.
        if (alive == _edenAlive)
        {
            return;
        }
        _edenAlive = alive;
        EdenLayer.Children.Clear();
        // Only tracked fliers are removed, because other birds share BirdLayer.
        foreach (UIElement flier in _edenFliers)
        {
            BirdLayer.Children.Remove(flier);
        }
        _edenFliers.Clear();
        if (!alive)
        {
            return;
        }

        // The tree is planted only if OpenSpot finds room; its first apple drops 8 to 20 s later.
        if (OpenSpot(TreeRoom) is Point treeAt)
        {
            var tree = MakeTreeOfKnowledge();
            Canvas.SetLeft(tree, treeAt.X);
            Canvas.SetTop(tree, treeAt.Y);
            EdenLayer.Children.Add(tree);
            DropApple(tree, TimeSpan.FromSeconds(8 + _birdRandom.NextDouble() * 12));
        }

        var lion = MakeLionAndLamb();
        EdenLayer.Children.Add(lion);
        Rest(lion, TimeSpan.FromSeconds(0.5));

        // Deer start 2 s apart from 1 s; only the first is built with true.
        for (var i = 0; i < DeerCount; i++)
        {
            var deer = MakeDeer(i == 0);
            EdenLayer.Children.Add(deer);
            Wander(deer, TimeSpan.FromSeconds(1 + i * 2), false);
        }

        var peacock = MakePeacock();
        EdenLayer.Children.Add(peacock);
        Wander(peacock, TimeSpan.FromSeconds(3), true);

        for (var i = 0; i < RabbitCount; i++)
        {
            var rabbit = MakeRabbit();
            EdenLayer.Children.Add(rabbit);
            Bound(rabbit, TimeSpan.FromSeconds(1 + i * 1.5));
        }

        // Butterflies are staggered 1.6 s apart plus up to 2 s of jitter, and dove pairs 14 s
        // apart from 6 s plus up to 8 s.
        for (var i = 0; i < ButterflyCount; i++)
        {
            var butterfly = MakeButterfly(i);
            Fly(butterfly);
            Flutter(butterfly, TimeSpan.FromSeconds(i * 1.6 + _birdRandom.NextDouble() * 2));
        }

        for (var i = 0; i < DovePairs; i++)
        {
            var doves = MakeDoves();
            Fly(doves);
            FlyDoves(doves, TimeSpan.FromSeconds(6 + i * 14 + _birdRandom.NextDouble() * 8));
        }
    }

    /// <summary>
    /// Rebuilds a living Garden from scratch; nothing happens while
    /// the Garden is not shown.
    /// </summary>
    private void PlantEden()
    {
        if (!_edenAlive)
        {
            return;
        }
        // Clearing the flag makes UpdateEden see a change, so while the setting is still Eden it
        // clears and rebuilds everything.
        _edenAlive = false;
        UpdateEden();
    }

    /// <summary>
    /// True only while the Garden is shown and the thing is still a child of that layer.
    /// </summary>
    private bool EdenHere(Canvas thing, Panel layer) => _edenAlive && thing.Parent == layer;

    // A spot inside the screen, away from its edges, where the view model
    // reports open water; null if none turns up.
    private Point? OpenSpot(double room)
    {
        var width = _gameVm.ScreenWidth;
        var height = _gameVm.ScreenHeight;
        // Tries up to 60 random spots at least room from every edge, e.g. width 1920 with room 200
        // gives X in [200, 1720). On a screen narrower than twice room the range collapses to room
        // itself.
        for (var tries = 0; tries < 60; tries++)
        {
            var spot = new Point(room + _birdRandom.NextDouble() * Math.Max(0, width - room * 2),
                                 room + _birdRandom.NextDouble() * Math.Max(0, height - room * 2));
            if (_gameVm.IsOpenWater(spot, room))
            {
                return spot;
            }
        }

        return null;
    }

    /// <summary>
    /// A drawing with its shadow: the scene is drawn once in black onto a
    /// faded, offset copy and once in its own brushes on top. Scale
    /// stands both up bigger.
    /// </summary>
    private static Canvas WithShadow(Action<Canvas, Func<Brush, Brush>> draw, double lift,
        double shadow = 0.28, double scale = 1)
    {
        var shadowed = new Canvas();
        // The shadow copy gets every brush swapped for black, is faded to the shadow opacity and
        // is offset by ShadowWay times lift, so doubling lift doubles how far it falls. Its
        // transform order, scale then rotate then translate, matches the indexes TearAcross reads.
        var cast = new Canvas { Opacity = shadow, RenderTransform = new TransformGroup
        {
            Children = { new ScaleTransform(scale, scale), new RotateTransform(),
                         new TranslateTransform(EdenSurface.ShadowWay.X * lift,
                                                EdenSurface.ShadowWay.Y * lift) }
        } };
        var lit = new Canvas { RenderTransform = new TransformGroup
        {
            Children = { new ScaleTransform(scale, scale), new RotateTransform() }
        } };
        // The same draw routine runs twice, once per layer, and the lit copy is added last so it
        // covers its shadow.
        draw(cast, _ => Brushes.Black);
        draw(lit, brush => brush);
        shadowed.Children.Add(cast);
        shadowed.Children.Add(lit);
        return shadowed;
    }

}

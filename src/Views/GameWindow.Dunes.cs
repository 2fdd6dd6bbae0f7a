/*
 * Builds decorative visuals for the game window: looping party animations on an existing ship
 * canvas, one-off firework bursts on WhaleLayer, two vehicle sprites and a random curved route
 * across a view rectangle. StartParty and Firework only attach WPF animations to elements, so
 * after setup the timing engine drives all motion. Each firework removes its own canvas when its
 * fade completes. MakeDirtBike and MakeSandRail each paint one drawing twice, as a black shadow
 * and as a lit body. DuneRoute draws on the shared _birdRandom and checks sample points with
 * _gameVm.IsOpenWater, returning a frozen geometry or null.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using IslandGolf.ViewModels;
using IslandGolf.Services;
using System.Windows.Input;
using WPoint = System.Windows.Point;
using WVector = System.Windows.Vector;
using WSize = System.Windows.Size;
using WRect = System.Windows.Rect;
using WColor = System.Windows.Media.Color;
using WBrush = System.Windows.Media.Brush;
using WBrushes = System.Windows.Media.Brushes;
using WMouse = System.Windows.Input.Mouse;
using WKeyEventArgs = System.Windows.Input.KeyEventArgs;
using WPanel = System.Windows.Controls.Panel;
using WToolTip = System.Windows.Controls.ToolTip;
using WDuration = System.Windows.Duration;
using WKeyTime = System.Windows.Media.Animation.KeyTime;
using WRenderOptions = System.Windows.Media.RenderOptions;
using WColorConverter = System.Windows.Media.ColorConverter;
using System.Windows.Interop;
using Microsoft.Win32;
using Windows.Media.Playback;
using Windows.Media.Core;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http;
using System.Collections.Generic;
using System.Linq;
using WinCursor = System.Windows.Input.Cursor;

namespace IslandGolf;

public partial class GameWindow
{
    /// <summary>
    /// The ship must hold at least PartyColors.Length children, with the flashing elements last;
    /// otherwise the start index goes negative and the child indexer throws.
    /// </summary>
    private static void StartParty(Canvas ship)
    {
        // With 10 children and 4 colors, the flashing elements are indexes 6 to 9.
        int beginning = ship.Children.Count - PartyColors.Length;
        for (int v = 0; v < PartyColors.Length; v++)
        {
            // The cycle length is the last key time, 0.85 s. Opacity is 1 for 0.5 s, then 0.25
            // until the loop restarts. Each element starts 0.17 s after the previous one, so index
            // 3 starts at 0.51 s.
            var marker = new DoubleAnimationUsingKeyFrames
            {
                RepeatBehavior = RepeatBehavior.Forever,
                BeginTime = TimeSpan.FromSeconds(v * 0.17)
            };
            marker.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)));
            marker.KeyFrames.Add(new DiscreteDoubleKeyFrame(0.25, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.5))));
            marker.KeyFrames.Add(new DiscreteDoubleKeyFrame(0.25, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.85))));
            ship.Children[beginning + v].BeginAnimation(UIElement.OpacityProperty, marker);
        }

        // Only direct child canvases whose RenderTransform is exactly a TranslateTransform are
        // matched, so one held inside a TransformGroup is skipped.
        var hooks = ship.Children.OfType<Canvas>().Where(child => child.RenderTransform is TranslateTransform).ToList();
        for (int h = 0; h < hooks.Count; h++)
        {
            // With AutoReverse, one up-and-back swing lasts 0.48 s. Starting each hook 0.24 s
            // after the previous one puts neighbours half a cycle apart.
            var sway = new DoubleAnimation(0, -1.1, TimeSpan.FromSeconds(0.24))
            {
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
                BeginTime = TimeSpan.FromSeconds(h * 0.24),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            // Capping the timeline at 20 frames per second limits rendering work for this small
            // motion.
            Timeline.SetDesiredFrameRate(sway, 20);
            ((TranslateTransform)hooks[h].RenderTransform).BeginAnimation(TranslateTransform.YProperty, sway);
        }

        // First throws InvalidOperationException when no child canvas has a RotateTransform, so
        // the ship must contain one.
        var spinner = ship.Children.OfType<Canvas>().First(child => child.RenderTransform is RotateTransform);
        // One full turn every 3 s, repeated forever.
        var roll = new DoubleAnimation(0, 360, TimeSpan.FromSeconds(3)) { RepeatBehavior = RepeatBehavior.Forever };
        Timeline.SetDesiredFrameRate(roll, 20);
        spinner.RenderTransform.BeginAnimation(RotateTransform.AngleProperty, roll);
    }

    /// <summary>
    /// The burst is added to WhaleLayer at once but stays invisible until delay has passed. Before
    /// an animation's BeginTime the base Opacity of 0 applies.
    /// </summary>
    private void Firework(WPoint at, TimeSpan delay, double radius)
    {
        var burst = new Canvas { Opacity = 0 };
        Canvas.SetLeft(burst, at.X); Canvas.SetTop(burst, at.Y);
        // The two colors are drawn independently and can be the same. The fibers alternate between
        // them by index parity.
        WColor[] twoColors = { PartyColors[_birdRandom.Next(PartyColors.Length)], PartyColors[_birdRandom.Next(PartyColors.Length)] };
        var fibers = new List<(UIElement shape, WVector outward)>();
        for (int i = 0; i < WhiteCloudCount; i++)
        {
            // Each fiber gets an evenly spaced slot, with its index shifted by BirdBetween(-0.2,
            // 0.2). With 12 fibers, fiber 3 sits between 2.8/12 and 3.2/12 of a full turn.
            double angle = 2 * Math.PI * (i + BirdBetween(-0.2, 0.2)) / WhiteCloudCount;
            // The -1.6 offset centres the 3.2-unit dot on the burst origin. The animations below
            // start from that same offset, so nothing jumps at launch.
            var fiber = new Ellipse { Width = 3.2, Height = 3.2, Fill = new SolidColorBrush(twoColors[i % 2]), RenderTransform = new TranslateTransform(-1.6, -1.6) };
            burst.Children.Add(fiber);
            // The stored vector is each fiber's final displacement: a unit direction times radius
            // times BirdBetween(0.85, BiplaneSize).
            fibers.Add((fiber, new WVector(Math.Cos(angle), Math.Sin(angle)) * radius * BirdBetween(0.85, BiplaneSize)));
        }
        // The glow runs from nearly opaque warm white at the centre to fully transparent at the
        // edge.
        var center = new Ellipse { Width = PeacockSpeed, Height = PeacockSpeed, Fill = new RadialGradientBrush(WColor.FromArgb(240, 255, 255, 240), WColor.FromArgb(0, 255, 240, 192)), RenderTransform = new TranslateTransform(-7, -7) };
        burst.Children.Add(center);
        WhaleLayer.Children.Add(burst);

        // This flight time is also the end key time of the vertical path and of the fade, so all
        // of them finish together.
        var flight = TimeSpan.FromSeconds(BarrelSize);
        var ease = new QuadraticEase { EasingMode = EasingMode.EaseOut };
        foreach (var (shape, outward) in fibers)
        {
            var moveTransform = (TranslateTransform)shape.RenderTransform;
            var drawX = new DoubleAnimation(-1.6, -1.6 + outward.X, flight) { BeginTime = delay, EasingFunction = ease };
            var drawY = new DoubleAnimationUsingKeyFrames { BeginTime = delay }; // hang picks up gravity: late-phase acceleration
            drawY.KeyFrames.Add(new LinearDoubleKeyFrame(-1.6, KeyTime.FromTimeSpan(TimeSpan.Zero)));
            // If outward.Y is 50, Y moves from -1.6 to 38.4 by 0.6 s and ends at 56.4. The extra 8
            // units make every fiber sag below its straight outward end.
            drawY.KeyFrames.Add(new EasingDoubleKeyFrame(-1.6 + outward.Y * 0.8, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.6)), ease));
            drawY.KeyFrames.Add(new EasingDoubleKeyFrame(-1.6 + outward.Y + 8, KeyTime.FromTimeSpan(flight), new SineEase { EasingMode = EasingMode.EaseIn }));
            // Both axes are capped at 30 frames per second.
            Timeline.SetDesiredFrameRate(drawX, 30); Timeline.SetDesiredFrameRate(drawY, 30);
            moveTransform.BeginAnimation(TranslateTransform.XProperty, drawX);
            moveTransform.BeginAnimation(TranslateTransform.YProperty, drawY);
        }
        // The centre flash reaches full opacity in 0.05 s and is gone by 0.35 s. It multiplies
        // with the burst canvas opacity.
        var bloom = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        bloom.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        bloom.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.05))));
        bloom.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.35))));
        center.BeginAnimation(UIElement.OpacityProperty, bloom);
        // The discrete first key snaps the whole burst visible at delay. The burst holds full
        // opacity until RocketAcceleration seconds, then eases out to 0 by the end of flight.
        var combustion = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        combustion.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        combustion.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(RocketAcceleration))));
        combustion.KeyFrames.Add(new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(flight), new QuadraticEase { EasingMode = EasingMode.EaseIn }));
        // This animation has no repeat, so Completed fires once and the burst canvas is removed.
        // Without this step, finished bursts would pile up in WhaleLayer.
        combustion.Completed += (_, _) => WhaleLayer.Children.Remove(burst);
        burst.BeginAnimation(UIElement.OpacityProperty, combustion);
    }

    /// <summary>
    /// The shadow's transform order is scale, rotate, translate. Because of that order, the
    /// BikeShadow offset is applied after rotation and keeps the same screen direction whatever the
    /// rotation angle is.
    /// </summary>
    private static Canvas MakeDirtBike()
    {
        // Shapes are added in paint order, so later ones cover earlier ones. shade lets one
        // drawing serve both as the black silhouette and as the coloured body.
        void Draw(Canvas canvas, Func<WBrush, WBrush> shade)
        {
            WBrush tire = shade(Solid(34, 32, 30));
            WBrush plastic = shade(Solid(242, 106, 16));
            Add(canvas, Geometry.Parse("M9,-2 H19 Q20,-2 20,0 Q20,2 19,2 H9 Q8,2 8,0 Q8,-2 9,-2 Z M-19,-2.4 H-8 Q-7,-2.4 -7,0 Q-7,2.4 -8,2.4 H-19 Q-20,2.4 -20,0 Q-20,-2.4 -19,-2.4 Z"), tire, null, 0);
            Add(canvas, Geometry.Parse("M9,-2.2 V2.2 M11.5,-2.2 V2.2 M14,-2.2 V2.2 M16.5,-2.2 V2.2 M-17,-2.6 V2.6 M-14.5,-2.6 V2.6 M-12,-2.6 V2.6 M-9.5,-2.6 V2.6"), null, shade(Solid(74, 70, 66)), 0.6);
            Add(canvas, Geometry.Parse("M12,-.8 H18 L18.6,0 L18,.8 H12 Z M-18,-.9 H-11 L-11,.9 H-18 L-18.6,0 Z"), plastic, null, 0);
            Add(canvas, Geometry.Parse("M8,-2.6 L-8,-2.2 L-8,2.2 L8,2.6 Z"), shade(Solid(46, 46, 50)), null, 0);
            Add(canvas, Geometry.Parse("M7,-3.2 C4,-3.6 1,-3.2 0,-2.6 L0,2.6 C1,3.2 4,3.6 7,3.2 Z"), plastic, shade(Solid(138, 58, 8)), 0.4);
            Add(canvas, Geometry.Parse("M0,-1.8 L-9,-1.6 L-9,1.6 L0,1.8 Z"), shade(Solid(20, 20, 22)), null, 0);
            Add(canvas, Geometry.Parse("M8,-8 L9,0 L8,8"), null, shade(Solid(80, 80, 84)), 1);
            Add(canvas, Geometry.Parse("M1,-5 L8,-7.6 M1,5 L8,7.6"), null, plastic, 2.2);
            Add(canvas, Geometry.Parse("M-6,-5 C-2,-6.4 2,-6 3,-4 L3,4 C2,6 -2,6.4 -6,5 C-7.5,2 -7.5,-2 -6,-5 Z"), plastic, shade(Solid(138, 58, 8)), 0.4);
            Add(canvas, Geometry.Parse("M-4,-5.2 C-3,-1.8 -3,1.8 -4,5.2"), null, shade(Solid(32, 32, 36)), 1.2);
            Add(canvas, new EllipseGeometry(new WPoint(3.6, 0), 3.6, 3.3), shade(Solid(244, 244, 240)), shade(Solid(128, 128, 128)), 0.4);
            Add(canvas, Geometry.Parse("M0.4,-.8 H7.1 V.8 H0.4 Z"), shade(Solid(208, 32, 24)), null, 0);
            Add(canvas, Geometry.Parse("M6.4,-2.2 C7.4,-1.2 7.4,1.2 6.4,2.2 Z"), shade(Solid(26, 26, 34)), null, 0);
        }

        // The body is added after the shadow, so it is drawn on top.
        var bike = new Canvas { Opacity = 0, Tag = "DirtBike" };
        var shadow = new Canvas
        {
            Opacity = 0.3,
            RenderTransform = new TransformGroup { Children = { new ScaleTransform(2, 2), new RotateTransform(), new TranslateTransform(BikeShadow.X, BikeShadow.Y) } }
        };
        var body = new Canvas
        {
            RenderTransform = new TransformGroup { Children = { new ScaleTransform(2, 2), new RotateTransform() } }
        };
        Draw(shadow, _ => WBrushes.Black);
        Draw(body, lit => lit);
        bike.Children.Add(shadow);
        bike.Children.Add(body);
        return bike;
    }

    /// <summary>
    /// Same two-layer build as MakeDirtBike, but scaled by RailSize instead of a fixed 2.
    /// </summary>
    private static Canvas MakeSandRail()
    {
        void Draw(Canvas canvas, Func<WBrush, WBrush> shade)
        {
            WBrush tire = shade(Solid(34, 32, 30));
            WBrush tread = shade(Solid(74, 70, 66));
            WBrush cage = shade(Solid(244, 204, 24));
            Add(canvas, Geometry.Parse("M-21,-16 H-9 V-9 H-21 Z M-21,9 H-9 V16 H-21 Z M10,-14 H19 V-9.5 H10 Z M10,9.5 H19 V14 H10 Z"), tire, null, 0);
            Add(canvas, Geometry.Parse("M-19,-16 V-9 M-16,-16 V-9 M-13,-16 V-9 M-10.5,-16 V-9 M-19,9 V16 M-16,9 V16 M-13,9 V16 M-10.5,9 V16 M10,-11.8 H19 M10,11.8 H19"), null, tread, 0.9);
            Add(canvas, Geometry.Parse("M-15,-12.5 V12.5 M14.5,-11.5 V11.5"), null, shade(Solid(96, 96, 100)), 1.4);
            Add(canvas, Geometry.Parse("M20,-5 L8,-8.5 L-17,-8.5 L-21,-6 L-21,6 L-17,8.5 L8,8.5 L20,5 Z"), shade(Solid(58, 58, 62)), shade(Solid(32, 32, 34)), 0.5);
            Add(canvas, new RectangleGeometry(new WRect(-21, -5, 8, 10), 1.2, 1.2), shade(Solid(180, 180, 176)), shade(Solid(96, 96, 92)), 0.5);
            Add(canvas, Geometry.Parse("M-19,-3 C-23,-3 -24,-5 -25,-7 M-19,3 C-23,3 -24,5 -25,7"), null, shade(Solid(138, 138, 134)), 1.3);
            Add(canvas, Geometry.Parse("M-9,-7.5 H0 V-1 H-9 Z M-9,1 H0 V7.5 H-9 Z"), shade(Solid(24, 24, 26)), null, 0);
            Add(canvas, Geometry.Parse("M-1,-6.5 L6,-7.5 M-1,-1.8 L6,-1.4 M-1,1.8 L4,4 M-1,6.5 L4,4"), null, shade(Solid(44, 74, 122)), 1.4);
            Add(canvas, new EllipseGeometry(new WPoint(-3.5, -4.2), 3, 2.8), shade(Solid(208, 34, 24)), shade(Solid(96, 16, 10)), 0.4);
            Add(canvas, new EllipseGeometry(new WPoint(-3.5, 4.2), 3, 2.8), shade(Solid(32, 96, 200)), shade(Solid(16, 48, 96)), 0.4);
            Add(canvas, Geometry.Parse("M-1.4,-5.6 C-.8,-4.6 -.8,-3.8 -1.4,-2.8 M-1.4,2.8 C-.8,3.8 -.8,4.6 -1.4,5.6"), null, shade(Solid(16, 16, 20)), 1);
            Add(canvas, Geometry.Parse("M7,-9 L-12,-9 L-12,9 L7,9 Z M7,-9 L18,-4 L18,4 L7,9 M-12,-9 L-20,-6 M-12,9 L-20,6 M-12,0 L7,0 M2,-9 L2,9"), null, cage, 1.3);
            Add(canvas, Geometry.Parse("M-14,-9 L-20,-11"), null, shade(Solid(224, 224, 220)), 0.5);
            Add(canvas, Geometry.Parse("M-20,-11 L-26,-12.6 L-25,-10 Z"), shade(Solid(255, 96, 16)), null, 0);
        }

        // Starts transparent and tagged "SandRail". The shadow comes first so the body draws over
        // it.
        var rail = new Canvas { Opacity = 0, Tag = "SandRail" };
        var shadow = new Canvas
        {
            Opacity = 0.3,
            RenderTransform = new TransformGroup { Children = { new ScaleTransform(RailSize, RailSize), new RotateTransform(), new TranslateTransform(BikeShadow.X, BikeShadow.Y) } }
        };
        var body = new Canvas
        {
            RenderTransform = new TransformGroup { Children = { new ScaleTransform(RailSize, RailSize), new RotateTransform() } }
        };
        Draw(shadow, _ => WBrushes.Black);
        Draw(body, lit => lit);
        rail.Children.Add(shadow);
        rail.Children.Add(body);
        return rail;
    }

    /// <summary>
    /// Makes up to 40 attempts at a cubic Bezier that passes through a random point inside view. A
    /// candidate is rejected as soon as any sampled point inside view fails
    /// _gameVm.IsOpenWater(point, DeerSpeed).
    /// </summary>
    private System.Windows.Media.PathGeometry DuneRoute(WRect view)
    {
        // Returns a uniform value in [low, high) from _birdRandom.
        double Between(double low, double high) { return low + _birdRandom.NextDouble() * (high - low); }
        for (int wrote = 0; wrote < 40; wrote++)
        {
            double ground = Between(0, 2 * Math.PI);
            // previous is a unit heading at a random angle. normal is that heading turned 90
            // degrees, used to bend the curve sideways.
            WVector previous = new(Math.Cos(ground), Math.Sin(ground)), normal = new(-previous.Y, previous.X);
            // The fixed point lies in the middle 60% of each axis. For a view 1000 wide starting
            // at 0, X falls between 200 and 800.
            WPoint fix = new(view.Left + view.Width * Between(0.2, 0.8), view.Top + view.Height * Between(0.2, 0.8));
            // For an 800 by 600 view, span is 500 plus BarrelSpeed, measured from fix to each end
            // along the heading.
            double span = Math.Sqrt(view.Width * view.Width + view.Height * view.Height) / 2 + BarrelSpeed;
            var figure = new System.Windows.Media.PathFigure { StartPoint = fix - previous * span };
            // The control points sit 0.4 span before and after fix along the heading, each pushed
            // sideways by up to 0.4 span. With span 600, that is 240 along the heading and at most
            // 240 sideways.
            figure.Segments.Add(new System.Windows.Media.BezierSegment(fix - previous * span * 0.4 + normal * span * Between(-0.4, 0.4),
                fix + previous * span * 0.4 + normal * span * Between(-0.4, 0.4), fix + previous * span, true));
            var route = new System.Windows.Media.PathGeometry();
            route.Figures.Add(figure);
            bool clear = true;
            // k runs from 0 to 40, giving 41 samples including both ends. The loop stops at the
            // first failing sample.
            for (int k = 0; k <= 40 && clear; k++)
            {
                route.GetPointAtFractionLength(k / 40.0, out WPoint onShore, out _);
                // Samples outside view are never checked, so the off-screen ends of the curve may
                // cross anything.
                if (view.Contains(onShore) && !_gameVm!.IsOpenWater(onShore, DeerSpeed)) clear = false;
            }
            // The route is frozen before it is returned, which makes it read-only.
            if (clear) { route.Freeze(); return route; }
        }
        // Returns null after 40 rejected attempts, so callers must handle a missing route.
        return null;
    }
}

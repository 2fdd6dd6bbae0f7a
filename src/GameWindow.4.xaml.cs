using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using IslandGolf.Services;

namespace IslandGolf;

public partial class GameWindow
{

    private sealed class dt
    {
        public GameWindow ajk;
        public Canvas invasion;
        public Func<int, int> ajl;
        public Func<int, int, double> ajm;
        public EventHandler ajn;

        internal void ajo()
        {
            Rect view = ajk._gameVm.CameraView ?? new Rect(0, 0, ajk._gameVm.ScreenWidth, ajk._gameVm.ScreenHeight);
            invasion.Children.Clear();
            invasion.BeginAnimation(OpacityProperty, null);
            invasion.Opacity = 1;
            const double width = 208;
            const double height = 180;
            Point start = new(ajp(view.Left + GhostGap, Math.Max(view.Left + GhostGap, view.Right - width - GhostGap)), ajp(view.Top + GhostGap, Math.Max(view.Top + GhostGap, view.Bottom - height - GhostGap)));
            Canvas.SetLeft(invasion, start.X);
            Canvas.SetTop(invasion, start.Y);
            TimeSpan beat = TimeSpan.FromSeconds(0.5);
            List<Vector> march = Enumerable.Range(0, MarchSteps).Select(MarchAt).ToList();
            TimeSpan through = beat * DeerSpeed;
            Color[] hues = [Color.FromRgb(255, 79, 216), Color.FromRgb(124, 255, 90)];

            for (int wave = 0; wave < 6; wave++)
            {
                ajk.BackdropSound("Retro", SoundEffects.Kind.March, (beat * 4 * wave), 0.25);
            }

            List<int> doomed = Enumerable.Range(0, EmberCount).OrderBy(_ => ajk._birdRandom.Next()).Take(4).ToList();
            List<double> payday = doomed.Select((_, i) => 2 + (i * DiggerScale) + ajp(0, 0.6)).ToList();

            for (int row = 0; row < 2; row++)
            {
                for (int column = 0; column < 5; column++)
                {
                    du cell = new() { home = new(column * InvaderGap + PeacockSpeed, row * 28 + 12) };
                    Canvas invader = new();
                    SolidColorBrush hue = Frozen(hues[row % hues.Length]);
                    Path one = new() { Data = InvaderFrames[0], Fill = hue };
                    Path two = new() { Data = InvaderFrames[1], Fill = hue };
                    _ = invader.Children.Add(one);
                    _ = invader.Children.Add(two);
                    _ = invasion.Children.Add(invader);
                    invader.BeginAnimation(Canvas.LeftProperty, Steps(march.Select(cell.ajt), beat, TimeSpan.Zero));
                    invader.BeginAnimation(Canvas.TopProperty, Steps(march.Select(cell.aju), beat, TimeSpan.Zero));
                    one.BeginAnimation(OpacityProperty, Steps(Enumerable.Range(0, MarchSteps).Select(s => s % 2 == 0 ? 1.0 : 0.0), beat, TimeSpan.Zero));
                    two.BeginAnimation(OpacityProperty, Steps(Enumerable.Range(0, MarchSteps).Select(s => s % 2 == 0 ? 0.0 : 1.0), beat, TimeSpan.Zero));

                    int slot = doomed.IndexOf((row * 5) + column);

                    if (slot >= 0)
                    {
                        double t = payday[slot];
                        int beats = (int)((t + 0.3) / 0.5);
                        Vector here = MarchAt(Math.Min(beats, 23));
                        double dive = (150 - (cell.home.Y + here.Y)) / 420;
                        TimeSpan death = TimeSpan.FromSeconds(t + dive);
                        invader.BeginAnimation(OpacityProperty, Steps([1.0, 0.0], death, TimeSpan.Zero));
                        ajk.BackdropSound("Retro", SoundEffects.Kind.Laser, TimeSpan.FromSeconds(t), 0.14);
                        ajk.BackdropSound("Retro", SoundEffects.Kind.Zapped, death, 0.18);
                        Point at = cell.home + here;

                        Path burst = new()
                        {
                            Data = BurstShape,
                            Fill = Frozen(Color.FromRgb(255, 240, 64)),
                            Opacity = 0
                        };

                        Canvas.SetLeft(burst, at.X);
                        Canvas.SetTop(burst, at.Y);
                        _ = invasion.Children.Add(burst);
                        burst.BeginAnimation(OpacityProperty, Steps([1.0, 0.0], TimeSpan.FromSeconds(0.3), death));

                        Rectangle bolt = new()
                        {
                            Width = DragonSize,
                            Height = 9,
                            Fill = Brushes.White,
                            Opacity = 0
                        };

                        Canvas.SetLeft(bolt, at.X - BiplaneSize);
                        _ = invasion.Children.Add(bolt);

                        bolt.BeginAnimation(Canvas.TopProperty, new DoubleAnimation
                        {
                            From = 138,
                            To = at.Y,
                            Duration = TimeSpan.FromSeconds(dive),
                            BeginTime = TimeSpan.FromSeconds(t)
                        });

                        bolt.BeginAnimation(OpacityProperty, Steps([1.0, 0.0], TimeSpan.FromSeconds(dive), TimeSpan.FromSeconds(t)));
                    }
                }
            }

            // The cannon starts mid-row and slides under each doomed invader as it fires.
            Path bin = new() { Data = CannonShape, Fill = Frozen(Color.FromRgb(79, 255, 106)) };
            Canvas.SetTop(bin, 150);
            _ = invasion.Children.Add(bin);
            DoubleAnimationUsingKeyFrames slide = new();
            double at0 = width / 2;
            slide.KeyFrames.Add(new LinearDoubleKeyFrame(at0, KeyTime.FromTimeSpan(TimeSpan.Zero)));

            for (int slot = 0; slot < doomed.Count; slot++)
            {
                int column = doomed[slot] % 5;
                int beats = (int)((payday[slot] + 0.3) / 0.5);
                double under = column * InvaderGap + PeacockSpeed + MarchAt(Math.Min(beats, 23)).X;
                slide.KeyFrames.Add(new LinearDoubleKeyFrame(at0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(Math.Max(0, payday[slot] - AirlinerSize)))));
                slide.KeyFrames.Add(new LinearDoubleKeyFrame(under, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(payday[slot]))));
                at0 = under;
            }

            Timeline.SetDesiredFrameRate(slide, 30);
            bin.BeginAnimation(Canvas.LeftProperty, slide);
            DoubleAnimationUsingKeyFrames flash = new();

            foreach ((double gap, int state) in new[] { (0d, 0), (0.1, 1), (0.2, 0), (0.3, 1) })
            {
                flash.KeyFrames.Add(new DiscreteDoubleKeyFrame(state, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(gap))));
            }

            flash.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(through)));
            flash.Completed += ajn ??= new EventHandler(ajs);
            invasion.BeginAnimation(OpacityProperty, flash);
        }

        internal double ajp(double low, double high)
        {
            return low + (ajk._birdRandom.NextDouble() * (high - low));
        }

        internal int ajq(int cell)
        {
            return ajk._birdRandom.Next();
        }

        internal double ajr(int cell, int i)
        {
            return 2 + (i * DiggerScale) + ajp(0, 0.6);
        }

        internal void ajs(object sender, EventArgs e)
        {
            ajk.Invade(invasion, TimeSpan.FromSeconds(ajp(GhostGap, BarrelSpeed)));
        }
    }

    private sealed class du
    {
        public Point home;

        internal double ajt(Vector step)
        {
            return home.X + step.X;
        }

        internal double aju(Vector step)
        {
            return home.Y + step.Y;
        }
    }

    private sealed class dv
    {
        public GameWindow ajv;
        public Canvas bubble;

        internal double ajw(double low, double high)
        {
            return low + (ajv._birdRandom.NextDouble() * (high - low));
        }

        internal void ajx(object sender, EventArgs e)
        {
            ajv.PopBubble(bubble, TimeSpan.Zero);
        }

        internal void ajy(object sender, EventArgs e)
        {
            ajv.PopBubble(bubble, TimeSpan.FromSeconds(ajw(0.3, 2d)));
        }
    }

    private sealed class dw
    {
        public GameWindow ajz;
        public Canvas fountain;

        internal double aka(double low, double high)
        {
            return low + (ajz._birdRandom.NextDouble() * (high - low));
        }

        internal void akb(object sender, EventArgs e)
        {
            ajz.Erupt(fountain, TimeSpan.FromSeconds(aka(6d, PeacockSpeed)));
        }
    }

    private sealed class dx
    {
        public GameWindow akc;
        public Ellipse ember;

        internal double akd(double low, double high)
        {
            return low + (akc._birdRandom.NextDouble() * (high - low));
        }

        internal void ake(object sender, EventArgs e)
        {
            akc.DriftEmber(ember, TimeSpan.FromSeconds(akd(0.2, 2d)));
        }
    }

}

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
    private sealed partial class cz
    {
        internal void ahu(object sender, EventArgs e)
        {
            ahj.Sneak(gray, TimeSpan.FromSeconds(ahk(4d, 12d)));
        }

        internal DoubleAnimationUsingKeyFrames ahv(double reach)
        {
            DoubleAnimationUsingKeyFrames stretched = stride.Clone();

            foreach (DoubleKeyFrame frame in stretched.KeyFrames.Cast<DoubleKeyFrame>())
            {
                frame.Value = 1d + (frame.Value * reach);
            }

            return stretched;
        }
    }

    private sealed class da
    {
        public GameWindow ahw;
        public Canvas rover;
        public Path tracks;
        public Point to;
        public RotateTransform[] turns;
        public double heading;

        internal double ahx(double low, double high)
        {
            return low + (ahw._birdRandom.NextDouble() * (high - low));
        }

        internal void ahy(object sender, EventArgs e)
        {
            ahw.Rove(rover, TimeSpan.Zero);
        }

        internal void ahz(object sender, EventArgs e)
        {
            ahw.MoonLayer.Children.Remove(tracks);
        }

        internal void aia(object sender, EventArgs e)
        {
            rover.BeginAnimation(Canvas.LeftProperty, null);
            rover.BeginAnimation(Canvas.TopProperty, null);
            Canvas.SetLeft(rover, to.X);
            Canvas.SetTop(rover, to.Y);

            foreach (RotateTransform turn in turns)
            {
                turn.BeginAnimation(RotateTransform.AngleProperty, null);
                turn.Angle = heading;
            }

            ahw.Rove(rover, TimeSpan.FromSeconds(ahx(2d, 8d)));
        }
    }

    private sealed class de
    {
        public GameWindow aie;
        public DispatcherTimer timer;
        public TimeSpan every;
        public Canvas ship;
        public DateTime started;
        public double time;
        public Vector[] quarters;
        public Vector way;
        public ShipKind kind;
        public Vector side;
        public double beam;
        public RadialGradientBrush foam;

        internal double aif(double low, double high)
        {
            return low + (aie._birdRandom.NextDouble() * (high - low));
        }

        internal void aig(object sender, EventArgs e)
        {
            timer.Interval = every;

            if (!aie._whalesSwimming || !ReferenceEquals(ship.Parent, aie.WhaleLayer) || DateTime.Now - started > TimeSpan.FromSeconds(time))
            {
                timer.Stop();
                return;
            }

            Point position = new(Canvas.GetLeft(ship), Canvas.GetTop(ship));

            if (double.IsNaN(position.X) || !(aie._gameVm.CameraView ?? new Rect(0, 0, aie._gameVm.ScreenWidth, aie._gameVm.ScreenHeight)).Contains(position))
            {
                return;
            }

            foreach (Vector quarter in quarters)
            {
                Point origin = position + (way * quarter.X * kind.Size) + (side * quarter.Y * kind.Size);
                double size = (quarter.Y == 0 ? BarrelSize : BiplaneSize) * beam;
                Ellipse puff = new()
                {
                    Width = size,
                    Height = size,
                    Fill = foam,
                    Opacity = 0,
                    RenderTransform = new ScaleTransform(0.5, 0.5, size / 2, size / 2)
                };

                Canvas.SetLeft(puff, origin.X - (size / 2) + aif(-2d, 2d));
                Canvas.SetTop(puff, origin.Y - (size / 2) + aif(-2d, 2d));
                aie.WhaleLayer.Children.Insert(0, puff);

                TimeSpan rise = TimeSpan.FromSeconds(aif(3.5, 4.5));
                IEasingFunction soft = new QuadraticEase { EasingMode = EasingMode.EaseOut };
                DoubleAnimation swell = new(0.5, aif(JumpmanSize, 2.4), rise)
                {
                    EasingFunction = soft
                };

                Timeline.SetDesiredFrameRate(swell, 15);
                ((ScaleTransform)puff.RenderTransform).BeginAnimation(ScaleTransform.ScaleXProperty, swell);
                ((ScaleTransform)puff.RenderTransform).BeginAnimation(ScaleTransform.ScaleYProperty, swell);

                if (quarter.Y != 0)
                {
                    Vector push = side * Math.Sign(quarter.Y) * beam * aif(DragonSize, 3d);
                    DoubleAnimation left = new(Canvas.GetLeft(puff), Canvas.GetLeft(puff) + push.X, rise) { EasingFunction = soft };
                    DoubleAnimation top = new(Canvas.GetTop(puff), Canvas.GetTop(puff) + push.Y, rise) { EasingFunction = soft };

                    Timeline.SetDesiredFrameRate(left, 15);
                    Timeline.SetDesiredFrameRate(top, 15);
                    puff.BeginAnimation(Canvas.LeftProperty, left);
                    puff.BeginAnimation(Canvas.TopProperty, top);
                }

                DoubleAnimationUsingKeyFrames fade = new();
                fade.KeyFrames.Add(new DiscreteDoubleKeyFrame(quarter.Y == 0 ? 0.45 : 0.55, KeyTime.FromTimeSpan(TimeSpan.Zero)));
                fade.KeyFrames.Add(new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(rise), new QuadraticEase { EasingMode = EasingMode.EaseIn }));
                Timeline.SetDesiredFrameRate(fade, 15);
                fade.Completed += (_, _) => aie.WhaleLayer.Children.Remove(puff);
                puff.BeginAnimation(OpacityProperty, fade);
            }
        }
    }

    private sealed class dh
    {
        public GameWindow aij;
        public Canvas balloon;

        internal double aik(double low, double high)
        {
            return low + (aij._birdRandom.NextDouble() * (high - low));
        }

        internal void ail(object sender, EventArgs e)
        {
            aij.FlyBird(balloon, TimeSpan.FromSeconds(aik(SnakeCell, 40d)));
        }
    }

    private sealed class di
    {
        public GameWindow ain;
        public Canvas cloud;
        public bool rain;

        internal double aio(double low, double high)
        {
            return low + (ain._birdRandom.NextDouble() * (high - low));
        }

        internal void aip(object sender, EventArgs e)
        {
            ain.FlyBird(cloud, TimeSpan.FromSeconds(rain ? aio(SnakeCell, GhostGap) : aio(2d, 15d)));
        }
    }

    private sealed class dk
    {
        public GameWindow air;
        public Canvas craft;
        public bool airliner;

        internal double ais(double low, double high)
        {
            return low + (air._birdRandom.NextDouble() * (high - low));
        }

        internal void ait()
        {
            air.FlyBird(craft, TimeSpan.FromSeconds(airliner ? ais(40d, 90d) : ais(GhostGap, BarrelSpeed)));
        }
    }

    private sealed class dm
    {
        public GameWindow aiw;
        public Canvas booster;
        public Canvas rocket;

        internal double aix(double low, double high)
        {
            return low + (aiw._birdRandom.NextDouble() * (high - low));
        }

        internal void aiy(object sender, EventArgs e)
        {
            ((TranslateTransform)booster.RenderTransform).BeginAnimation(TranslateTransform.YProperty, null);
            booster.BeginAnimation(OpacityProperty, null);
            aiw.FlyBird(rocket, TimeSpan.FromSeconds(aix(DarkSpell, DiskSize)));
        }
    }

    private sealed class dq
    {
        public GameWindow ajb;
        public Ellipse star;
        public Canvas hole;

        internal double ajc(double low, double high)
        {
            return low + (ajb._birdRandom.NextDouble() * (high - low));
        }

        internal void ajd(object sender, EventArgs e)
        {
            ajb.FallIn(star, hole, TimeSpan.FromSeconds(ajc(1d, 6d)));
        }
    }

    private sealed class dr
    {
        public GameWindow aje;
        public Canvas comet;

        internal double ajf(double low, double high)
        {
            return low + (aje._birdRandom.NextDouble() * (high - low));
        }

        internal void ajg(object sender, EventArgs e)
        {
            aje.CrossComet(comet, TimeSpan.FromSeconds(ajf(50d, 110d)));
        }
    }

    private sealed class ds
    {
        public GameWindow ajh;
        public Canvas rock;

        internal double aji(double low, double high)
        {
            return low + (ajh._birdRandom.NextDouble() * (high - low));
        }

        internal void ajj(object sender, EventArgs e)
        {
            ajh.DriftAsteroid(rock, TimeSpan.FromSeconds(aji(3d, 20d)));
        }
    }

    private sealed class dy
    {
        public GameWindow akf;
        public Canvas dragon;

        internal double akg(double low, double high)
        {
            return low + (akf._birdRandom.NextDouble() * (high - low));
        }

        internal void akh(object sender, EventArgs e)
        {
            akf.FlyDragon(dragon, TimeSpan.FromSeconds(akg(GhostGap, AirlinerSpeed)));
        }
    }

    private sealed class dz
    {
        public GameWindow aki;
        public Canvas pod;

        internal double akj(double low, double high)
        {
            return low + (aki._birdRandom.NextDouble() * (high - low));
        }

        internal void akk(object sender, EventArgs e)
        {
            aki.SwimPod(pod, TimeSpan.Zero);
        }

        internal void akl(object sender, EventArgs e)
        {
            aki.SwimPod(pod, TimeSpan.FromSeconds(akj(4d, SnakeCell)));
        }
    }

    private sealed class ea
    {
        public GameWindow akm;
        public Canvas whale;

        internal double akn(double low, double high)
        {
            return low + (akm._birdRandom.NextDouble() * (high - low));
        }

        internal void ako(object sender, EventArgs e)
        {
            akm.SurfaceWhale(whale, TimeSpan.Zero);
        }

        internal void akp(object sender, EventArgs e)
        {
            akm.SurfaceWhale(whale, TimeSpan.FromSeconds(akn(3d, 8d)));
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;

namespace IslandGolf;

public partial class GameWindow : Window
{
    private sealed partial class bo
    {
        internal void adg(
            object? sender,
            System.EventArgs args)
        {
            if (!this.adc.EdenHere(this.animal, this.adc.EdenLayer))
                return;
            Point currentGround;
            System.Nullable<Point> point = this.adc.OpenGround(40.0);
            if (point.HasValue)
                currentGround = point.GetValueOrDefault();
            else
            {
                this.walker.At = new Point(double.NaN, double.NaN);
                this.adc.Wander(this.animal, TimeSpan.FromSeconds(8.0), this.peacock);
                return;
            }
            this.walker.At = currentGround;
            this.walker.Heading = this.adf(0.0, 360.0);
            this.animal.BeginAnimation(Canvas.LeftProperty, (System.Windows.Media.Animation.AnimationTimeline)null);
            this.animal.BeginAnimation(Canvas.TopProperty, (System.Windows.Media.Animation.AnimationTimeline)null);
            Canvas.SetLeft((UIElement)this.animal, currentGround.X);
            Canvas.SetTop((UIElement)this.animal, currentGround.Y);
            GameWindow.Face(this.animal, this.walker.Heading);
            System.Windows.Media.Animation.DoubleAnimation doubleAnimation = new System.Windows.Media.Animation.DoubleAnimation(0.0, 1.0, (Duration)TimeSpan.FromSeconds(1.5));
            ((System.Windows.Media.Animation.Timeline)doubleAnimation).Completed += new EventHandler(this.adh);
            this.animal.BeginAnimation(System.Windows.UIElement.OpacityProperty, (System.Windows.Media.Animation.AnimationTimeline)doubleAnimation);
        }

        internal void adh(object? sender, System.EventArgs args) => this.adc.Wander(this.animal, TimeSpan.FromSeconds(this.adf(1.0, 4.0)), this.peacock);

        internal System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames adi(
            int index)
        {
            return this.clock.Clone();
        }

        internal void adj(object? sender, System.EventArgs args) => this.adc.Wander(this.animal, TimeSpan.Zero, this.peacock);

        internal void adk(object? sender, System.EventArgs args) => this.adc.Wander(this.animal, TimeSpan.Zero, this.peacock);
    }

    private sealed class bp
    {
        public GameWindow adl;

        public System.Windows.Controls.Canvas rabbit;

        public GameWindow.Walker walker;

        public bp()
        {
        }

        internal double adm(double low, double high) => low + this.adl._birdRandom.NextDouble() * (high - low);

        internal void adn(
            object? sender,
            System.EventArgs args)
        {
            if (!this.adl.EdenHere(this.rabbit, this.adl.EdenLayer))
                return;
            System.Nullable<Point> point = this.adl.OpenGround(GhostGap);
            if (point.HasValue)
            {
                Point point1 = point.GetValueOrDefault();
                this.walker.At = point1;
                this.walker.Heading = this.adm(0.0, 360.0);
                this.rabbit.BeginAnimation(Canvas.LeftProperty, (System.Windows.Media.Animation.AnimationTimeline)null);
                this.rabbit.BeginAnimation(Canvas.TopProperty, (System.Windows.Media.Animation.AnimationTimeline)null);
                Canvas.SetLeft((UIElement)this.rabbit, point1.X);
                Canvas.SetTop((UIElement)this.rabbit, point1.Y);
                GameWindow.Face(this.rabbit, this.walker.Heading);
                this.rabbit.BeginAnimation(System.Windows.UIElement.OpacityProperty, (System.Windows.Media.Animation.AnimationTimeline)new System.Windows.Media.Animation.DoubleAnimation(0.0, 1.0, (Duration)TimeSpan.FromSeconds(1.0)));
            }
            this.adl.Bound(this.rabbit, TimeSpan.FromSeconds(this.adm(2.0, 5.0)));
        }

        internal void ado(object? sender, System.EventArgs args) => this.adl.Bound(this.rabbit, TimeSpan.Zero);
    }

    private sealed class br
    {
        public GameWindow adq;

        public System.Windows.Controls.Canvas butterfly;

        public br()
        {
        }

        internal double adr(double low, double high) => low + this.adq._birdRandom.NextDouble() * (high - low);

        internal void ads(object? sender, System.EventArgs args) => this.adq.Flutter(this.butterfly, TimeSpan.FromSeconds(this.adr(3.0, 12.0)));
    }

    private sealed class bx
    {
        public GameWindow aeb;

        public int showing;

        public bx()
        {
        }

        internal double aec(double low, double high) => low + this.aeb._birdRandom.NextDouble() * (high - low);

        internal void aed() => this.aeb.GatherFog(this.showing);

        internal void aee(object? sender, System.EventArgs args) => this.aeb.MoveFog(this.showing);

        internal void aef() => this.aeb.SoundFoghorn(this.showing, 0);

        internal void aeg() => this.aeb._fogThinsAt = new double?(this.aeb._fogClock);
    }

    private sealed class bz
    {
        public GameWindow aeh;

        public int showing;

        public bz()
        {
        }

        internal void aei() => this.aeh.GatherFog(this.showing);
    }

    private sealed class ca
    {
        public GameWindow aej;

        public int showing;

        public int count;

        public ca()
        {
        }

        internal double aek(double low, double high) => low + this.aej._birdRandom.NextDouble() * (high - low);

        internal void ael() => this.aej.SoundFoghorn(this.showing, this.count + 1);
    }

    private sealed partial class cb
    {
        public GameWindow aem;

        public Canvas scene;

        public EventHandler aen;

        public cb()
        {
        }
    }
}

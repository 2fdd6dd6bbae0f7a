using System;
using System.Windows;
using System.Windows.Controls;

namespace IslandGolf;

public partial class GameWindow : Window
{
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
}

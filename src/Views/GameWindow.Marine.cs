using IslandGolf.Models;
using IslandGolf.Services;
using IslandGolf.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace IslandGolf;

public partial class GameWindow
{
    // Fog on the ocean backdrop: a while after the sea is shown, a few soft patches gather around
    // the lighthouse, a foghorn sounds through them now and then with a ship's horn answering
    // every third blow, and later the fog thins and the sea stays clear for a spell before it comes
    // back. Anything still waiting when the backdrop changes is dropped.
    private void UpdateMarineLayer(Boolean ocean)
    {
        // The showing number is bumped first. Every delay already set through FogAfter checks it
        // and does nothing once it has moved on, so only ClearFog's frame timer needs stopping.
        Int32 showing = ++this._fogShowing;
        // This runs whether or not the sea is shown, so leaving the ocean takes any patches down
        // at once.
        this.ClearFog();
        if (ocean)
        {
            // The first gathering waits between one and two times FirstClearSpell.
            this.FogAfter(FirstClearSpell * (1 + this._birdRandom.NextDouble()), showing,
                () => this.GatherFog(showing));
        }
    }

    /// <summary>
    /// The frame timer stops before the patches go, so no MoveFog tick touches removed images. The
    /// showing number is left alone, so a pending foghorn blow still fires and ends its chain on
    /// the empty list.
    /// </summary>
    private void ClearFog()
    {
        this._fogTimer?.Stop();
        this._fogTimer = null;
        foreach (FogPatch patch in this._fogPatches)
        {
            this.CloudLayer.Children.Remove(patch.Image);
        }

        this._fogPatches.Clear();
    }

    // A delay that forgets itself if the backdrop has changed since it was set.
    private void FogAfter(Double seconds, Int32 showing, Action action)
    {
        // The 0.01 s floor keeps the interval positive for zero or negative delays. The timer
        // stops itself on its first tick, so each delay fires at most once.
        var timer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(Math.Max(0.01, seconds)),
        };
        timer.Tick += delegate
        {
            timer.Stop();
            if (showing == this._fogShowing)
            {
                action();
            }
        };
        timer.Start();
    }

    // The fog gathers around the first lighthouse, laid out along the hole's wind or, without a
    // hole, along a random bearing: five patches at random places, sizes and phases. Without a
    // lighthouse it tries again later. Once laid, the foghorn and the thinning are set going.
    private void GatherFog(Int32 showing)
    {
        Double Between(Double low, Double high) => low + this._birdRandom.NextDouble() * (high - low);
        // With no lighthouse yet, it looks again in three minutes under the same showing number,
        // so a backdrop change still cancels it.
        if (this._gameVm.Lighthouses.FirstOrDefault() is not { } tower)
        {
            this.FogAfter(180, showing, () => this.GatherFog(showing));
            return;
        }

        // The bearing is in degrees: 0 points along +X, and 90 along +Y, which is downward on
        // screen.
        Double bearing = this._gameVm.ActiveHole?.WindDirection ?? Between(0, 360);
        Double radians = bearing * Math.PI / 180;
        this._fogWay = new Vector(Math.Cos(radians), Math.Sin(radians));
        // This is the wind turned a quarter, used to spread patches across it.
        var side = new Vector(-this._fogWay.Y, this._fogWay.X);
        var center = new Point(tower.X, tower.Y);
        var scale = 130 * tower.Scale;
        for (var index = 0; index < FogPatches; index++)
        {
            // Patches fall from 0.6 scale upwind to 1.4 scale downwind, and up to one scale either
            // side. At tower scale 1 that is 78 px upwind to 182 px downwind, ±130 across.
            Point place = center
                + this._fogWay * Between(-0.6, 1.4) * scale
                + side * Between(-1, 1) * scale;
            // Thickest opacity is 0.7–1. The delay is index × 2–4 s, so the first patch starts at
            // once and the fifth at 8–16 s. The breathing phase is random.
            var patch = new FogPatch(
                this.MakeFogPatch(),
                place,
                Between(0.7, 1),
                index * Between(2, 4),
                Between(0, 2 * Math.PI));
            // Left and Top mark the patch centre, since its image is shifted back by half its
            // size.
            Canvas.SetLeft(patch.Image, place.X);
            Canvas.SetTop(patch.Image, place.Y);
            this._fogPatches.Add(patch);
            this.CloudLayer.Children.Add(patch.Image);
        }

        // The fog clock counts seconds from this gathering, and no thinning is set yet.
        this._fogClock = 0;
        this._fogThinsAt = null;
        this._fogTicks.Restart();
        // The fog moves at eight frames a second.
        this._fogTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(0.125) };
        this._fogTimer.Tick += (_, _) => this.MoveFog(showing);
        this._fogTimer.Start();
        // The first blow comes 6–10 s in, with the count starting at 0.
        this.FogAfter(Between(6, 10), showing, () => this.SoundFoghorn(showing, 0));
        // Thinning is stamped with the fog clock as of the last frame, which can be up to 0.125 s
        // old.
        this.FogAfter(FogStays * Between(1, 1.6), showing, () => this._fogThinsAt = this._fogClock);
    }

    // One frame of the fog: each patch gathers in over FogGathers seconds from its own delay and
    // breathes and sways along the wind; once thinning has begun it all fades out over as long, and
    // the sea then stays clear for a spell before the fog gathers again.
    private void MoveFog(Int32 showing)
    {
        this._fogClock = this._fogTicks.Elapsed.TotalSeconds;
        // This is 0 until thinning begins, then eases toward 1 over FogGathers seconds.
        Double thinned = this._fogThinsAt is { } thins ? Smooth((this._fogClock - thins) / FogGathers) : 0;
        // Once fully thinned, the patches go and the next gathering waits one to two times
        // ClearSpell, under the same showing number.
        if (thinned >= 1)
        {
            this.ClearFog();
            this.FogAfter(ClearSpell * (1 + this._birdRandom.NextDouble()), showing,
                () => this.GatherFog(showing));
            return;
        }

        foreach (FogPatch patch in this._fogPatches)
        {
            // Before a patch's own delay, the argument is negative.
            Double gathered = Smooth((this._fogClock - patch.Delay) / FogGathers);
            // The breath swings between 0.7 and 1.0, with a period of 2π/0.3 ≈ 21 s.
            Double breath = 0.85 + 0.15 * Math.Sin(this._fogClock * 0.3 + patch.Phase);
            SetOpacity(patch.Image, patch.Thickest * gathered * breath * (1 - thinned));
            // Each patch sways ±16 px along the wind around its home, with a period of 2π/0.05 ≈
            // 126 s.
            Point place = patch.Home + this._fogWay * 16 * Math.Sin(this._fogClock * 0.05 + patch.Phase);
            Canvas.SetLeft(patch.Image, place.X);
            Canvas.SetTop(patch.Image, place.Y);
        }
    }

    // One soft patch of fog drawn once into a bitmap: a few overlapping translucent puffs of pale
    // blue-grey, centred on the image's own middle and starting out invisible.
    private Image MakeFogPatch()
    {
        Double Between(Double low, Double high) => low + this._birdRandom.NextDouble() * (high - low);
        var puff = new RadialGradientBrush(
            Color.FromArgb(0x60, 0xE4, 0xEA, 0xEE),
            Color.FromArgb(0x00, 0xE4, 0xEA, 0xEE));
        // Frozen, since it is only read while rendering and never changed.
        puff.Freeze();
        var drawing = new DrawingVisual();
        using (DrawingContext context = drawing.RenderOpen())
        {
            // Four puffs, each 180–280 wide and 45–60% as tall, with centres within ±90 and ±30 of
            // the bitmap's middle.
            for (var puffs = 0; puffs < 4; puffs++)
            {
                Double width = Between(180, 280);
                Double height = width * Between(0.45, 0.6);
                context.DrawEllipse(puff, null,
                    new Point(220 + Between(-90, 90), 110 + Between(-30, 30)),
                    width / 2, height / 2);
            }
        }

        // At 96 dpi one pixel is one unit, so the 440×220 bitmap matches the Image size.
        var bitmap = new RenderTargetBitmap(440, 220, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(drawing);
        bitmap.Freeze();

        // The image starts invisible so MoveFog can fade it in. It is not hit-testable, so it
        // never takes clicks. It is shifted by half its size, so its Canvas position is its
        // centre.
        return new Image
        {
            Source = bitmap,
            Width = 440,
            Height = 220,
            Opacity = 0,
            IsHitTestVisible = false,
            RenderTransform = new TranslateTransform(-220, -110),
        };
    }

    // One blow of the foghorn and, after a pause, the next, for as long as there is fog. Every
    // third blow a ship's horn answers a few seconds later.
    private void SoundFoghorn(Int32 showing, Int32 count)
    {
        Double Between(Double low, Double high) => low + this._birdRandom.NextDouble() * (high - low);
        // ClearFog empties the list, which ends this chain of blows; the next gathering starts a
        // new one.
        if (this._fogPatches.Count == 0)
        {
            return;
        }

        this.BackdropSound("Ocean", SoundEffects.Kind.Foghorn, TimeSpan.Zero, 0.5);
        // This is true on counts 2, 5, 8 and so on, i.e. every third blow.
        if (count % 3 == 2)
        {
            // The ship's horn is quieter than the foghorn (0.2 against 0.5) and comes 5–9 s behind
            // it.
            this.BackdropSound("Ocean", SoundEffects.Kind.ShipHorn,
                TimeSpan.FromSeconds(Between(5, 9)), 0.2);
        }

        this.FogAfter(Between(22, 38), showing, () => this.SoundFoghorn(showing, count + 1));
    }

    // The height of a girder at any distance from its left end: each tilts a little, alternately
    // one way and the other.
    private static Double GirderY(Int32 level, Double x) => level switch
    {
        0 => 30 + 4 * x / 180,
        1 => 74 - 4 * x / 180,
        2 => 106 + 4 * x / 180,
        _ => 146 - 4 * x / 180,
    };

    // Where a climber is at a given time along a run of legs.
    private static Point PlaceAt(List<Leg> legs, Double t)
    {
        // Legs are taken in order of time. Before the first leg starts, the climber stays at that
        // leg's start. In a gap between legs it waits at the next leg's start. A leg with T1 equal
        // to T0 never reaches the division.
        foreach (Leg leg in legs)
        {
            if (t <= leg.T1)
            {
                return t <= leg.T0
                    ? leg.P0
                    : leg.P0 + (leg.P1 - leg.P0) * ((t - leg.T0) / (leg.T1 - leg.T0));
            }
        }

        // Past the last leg, the climber rests at its end. An empty list throws here.
        return legs[^1].P1;
    }

    // The girder a climber is on at a given time, or -1 when it is between two.
    private static Int32 LevelAt(List<Leg> legs, Double t)
    {
        // At a moment shared by two legs, the earlier leg answers.
        foreach (Leg leg in legs)
        {
            if (t >= leg.T0 && t <= leg.T1)
            {
                return leg.Level;
            }
        }

        return -1;
    }

    // The sprite moved along a run of legs.
    private static void Move(UIElement sprite, List<Leg> legs)
    {
        var horizontal = new DoubleAnimationUsingKeyFrames();
        var vertical = new DoubleAnimationUsingKeyFrames();
        // The opening discrete frames place the sprite at once. An empty list throws on legs[0].
        horizontal.KeyFrames.Add(new DiscreteDoubleKeyFrame(legs[0].P0.X, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        vertical.KeyFrames.Add(new DiscreteDoubleKeyFrame(legs[0].P0.Y, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        foreach (Leg leg in legs)
        {
            // A frame at each leg's start holds the sprite through any pause before it. If that
            // start differs from the previous leg's end, the sprite slides between the two.
            horizontal.KeyFrames.Add(new LinearDoubleKeyFrame(leg.P0.X, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(leg.T0))));
            vertical.KeyFrames.Add(new LinearDoubleKeyFrame(leg.P0.Y, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(leg.T0))));
            var arrived = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(leg.T1));
            horizontal.KeyFrames.Add(new LinearDoubleKeyFrame(leg.P1.X, arrived));
            // A level below 0 with growing Y is a fall between girders. Every other move, climbs
            // included, is linear.
            vertical.KeyFrames.Add(leg.Level >= 0 || !(leg.P1.Y > leg.P0.Y)
                ? new LinearDoubleKeyFrame(leg.P1.Y, arrived)
                    // Falling between girders it drops faster and faster.
                : new EasingDoubleKeyFrame(leg.P1.Y, arrived,
                    new QuadraticEase { EasingMode = EasingMode.EaseIn }));
        }

        // Both timelines are capped at 30 frames a second.
        Timeline.SetDesiredFrameRate(horizontal, 30);
        Timeline.SetDesiredFrameRate(vertical, 30);
        sprite.BeginAnimation(Canvas.LeftProperty, horizontal);
        sprite.BeginAnimation(Canvas.TopProperty, vertical);
    }

    // Visible from one moment of a loop to another, invisible the rest.
    private static void ShowBetween(UIElement sprite, Double from, Double to)
    {
        var frames = new DoubleAnimationUsingKeyFrames();
        // Discrete frames switch opacity outright, with no fade, and after `to` the animation
        // holds 0.
        frames.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        frames.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(from))));
        frames.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(to))));
        sprite.BeginAnimation(OpacityProperty, frames);
    }

    // The given frames turned over: shown where they hide and hidden where they show.
    private static DoubleAnimationUsingKeyFrames Opposite(DoubleAnimationUsingKeyFrames frames)
    {
        // Only the repeat behaviour and start time are carried over.
        var opposite = new DoubleAnimationUsingKeyFrames
        {
            RepeatBehavior = frames.RepeatBehavior,
            BeginTime = frames.BeginTime,
        };
        foreach (DoubleKeyFrame frame in frames.KeyFrames)
        {
            // Every frame becomes discrete, so fades in the source turn into steps. Values are
            // taken to lie in 0–1.
            opposite.KeyFrames.Add(new DiscreteDoubleKeyFrame(1 - frame.Value, frame.KeyTime));
        }

        return opposite;
    }
}

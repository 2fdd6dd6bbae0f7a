/*
 * Lays out the haunted backdrop, and clears it, when the chosen background changes. UpdateHaunted
 * acts only when the setting flips; it clears the haunted layer and bumps _hauntedShowing so
 * pending delayed sounds drop out. When turning on, it first lays the screen-sized boundary and
 * church shadow, then adds each kind of creature to the haunted, bird or cloud layer with
 * staggered starts. HauntedHere and HauntedSound give the checks that stop creatures and queued
 * sounds once the backdrop is gone.
 */
using IslandGolf.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IslandGolf;

public partial class GameWindow
{
    private void UpdateHaunted()
    {
        // Calls that bring no change do nothing, so existing creatures are not doubled.
        Boolean alive = this._gameVm.Settings.Background == "Haunted";
        if (alive == this._hauntedAlive)
        {
            return;
        }

        this._hauntedAlive = alive;
        this.HauntedLayer.Children.Clear();
        // Counting every switch, on or off, makes a sound queued under an earlier showing fail
        // HauntedSound's comparison, even if haunted returns before it fires.
        this._hauntedShowing++;
        if (!alive)
        {
            return;
        }

        // This runs after _hauntedAlive is set, which LayHauntedBounds needs to pass its own
        // check.
        this.LayHauntedBounds();
        for (var lantern = 0; lantern < LanternCount; lantern++)
        {
            Canvas lamp = MakeLantern();
            this.HauntedLayer.Children.Add(lamp);
            // Lanterns start 0.8 s apart with no randomness, so lantern 3 starts at 2.4 s.
            Flicker(lamp, TimeSpan.FromSeconds(lantern * 0.8));
        }

        for (var digger = 0; digger < DiggerCount; digger++)
        {
            Canvas plot = MakeDigger();
            this.HauntedLayer.Children.Add(plot);
            // Each digger starts 6 s after the last plus up to 3 s, so digger 2 starts between 13
            // and 16 s.
            Dig(plot, TimeSpan.FromSeconds(1 + digger * 6 + this._birdRandom.NextDouble() * 3));
        }

        Canvas beast = MakeWerewolf();
        this.HauntedLayer.Children.Add(beast);
        Prowl(beast, TimeSpan.FromSeconds(15 + this._birdRandom.NextDouble() * 15));

        Canvas watcher = MakeCaretaker();
        this.HauntedLayer.Children.Add(watcher);
        Creep(watcher, TimeSpan.FromSeconds(3 + this._birdRandom.NextDouble() * 4));

        for (var hand = 0; hand < HandCount; hand++)
        {
            Canvas clutch = MakeHand();
            this.HauntedLayer.Children.Add(clutch);
            Claw(clutch, TimeSpan.FromSeconds(2 + hand * 3 + this._birdRandom.NextDouble() * 3));
        }

        // Ghosts, bats, crows and the witch go on the bird layer rather than the haunted layer.
        for (var ghost = 0; ghost < GhostCount; ghost++)
        {
            Canvas draped = MakeGhost();
            this.BirdLayer.Children.Add(draped);
            Haunt(draped, TimeSpan.FromSeconds(1 + ghost * 4 + this._birdRandom.NextDouble() * 3));
        }

        for (var bat = 0; bat < BatCount; bat++)
        {
            Canvas wings = MakeBat();
            this.BirdLayer.Children.Add(wings);
            FlyBird(wings, TimeSpan.FromSeconds(3 + bat * 3 + this._birdRandom.NextDouble() * 3));
        }

        Canvas rooks = MakeCrows();
        this.BirdLayer.Children.Add(rooks);
        FlyCrows(rooks, TimeSpan.FromSeconds(8 + this._birdRandom.NextDouble() * 10));

        Canvas rider = MakeWitch();
        this.BirdLayer.Children.Add(rider);
        FlyWitch(rider, TimeSpan.FromSeconds(25 + this._birdRandom.NextDouble() * 20));

        for (var fog = 0; fog < FogCount; fog++)
        {
            Canvas mist = MakeFog();
            this.CloudLayer.Children.Add(mist);
            DriftFog(mist, TimeSpan.FromSeconds(fog * 4 + this._birdRandom.NextDouble() * 4), true);
        }
    }

    /// <summary>
    /// True only while haunted is shown and the sprite is still a child of this exact layer. A
    /// sprite that has been cleared away fails it even after haunted comes back.
    /// </summary>
    private Boolean HauntedHere(Canvas thing, Panel layer) =>
        this._hauntedAlive && ReferenceEquals(thing.Parent, layer);

    // A sound played after a delay, unless by then the haunted backdrop has gone or been laid
    // again, or the window is hidden.
    private void HauntedSound(SoundEffects.Kind kind, TimeSpan after, Double level)
    {
        // Captured when the sound is queued and compared on tick.
        var showing = this._hauntedShowing;
        var timer = new System.Windows.Threading.DispatcherTimer
        {
            Interval = after > TimeSpan.Zero ? after : TimeSpan.FromMilliseconds(1),
        };
        timer.Tick += delegate
        {
            // Stopping first makes the timer fire once.
            timer.Stop();
            if (this._hauntedAlive && showing == this._hauntedShowing && this.IsVisible)
            {
                // The level is relative, scaled by the effect level in settings.
                SoundEffects.Play(kind, this._gameVm.Settings.EffectLevel * level);
            }
        };
        timer.Start();
    }

    // The boundary wall and the church's shadow are drawings sized to the screen; each is laid at
    // the bottom of its layer, replacing any earlier copy.
    private void LayHauntedBounds()
    {
        if (!this._hauntedAlive)
        {
            return;
        }

        // Sized from the view model's screen size.
        var screen = new Rect(0, 0, this._gameVm.ScreenWidth, this._gameVm.ScreenHeight);
        (Panel Layer, Drawing Art, String Tag)[] parts =
        [
            (this.HauntedLayer, HauntedSurface.Boundary(screen), "Boundary"),
            (this.BirdLayer, HauntedSurface.ChurchShadow(screen), "ChurchShadow"),
        ];
        foreach ((Panel layer, Drawing art, var tag) in parts)
        {
            // Matching by tag finds the copy from an earlier layout. ToList snapshots the matches
            // before removals change Children.
            foreach (Image old in layer.Children.OfType<Image>().Where(i => tag.Equals(i.Tag)).ToList())
            {
                layer.Children.Remove(old);
            }

            // Not hit-testable, so it takes no mouse input from what lies under it.
            var drawn = new Image { Source = new DrawingImage(art), Tag = tag, IsHitTestVisible = false };
            // A DrawingImage covers only its drawing's bounds, so the image is placed at the
            // corner of the bounds to keep the art where it was drawn.
            Canvas.SetLeft(drawn, art.Bounds.Left);
            Canvas.SetTop(drawn, art.Bounds.Top);
            // Index 0 is the back of the layer, under anything already there.
            layer.Children.Insert(0, drawn);
        }
    }
}

using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using IslandGolf.Services;
using IslandGolf.Models;
using IslandGolf.ViewModels;

namespace IslandGolf;

/// <summary>The main window. A Canvas frame, its coordinates mapping straight onto the window.</summary>
public partial class GameWindow
{
    private void FlyBird(System.Windows.Controls.Canvas bird, TimeSpan delay)
    {
        // Returning here is what ends the flight loop, since no Completed handler is left to set
        // up the next flight.
        if (!_birdsFlying && (!_hauntedAlive || bird.Tag as string != "Bat")) return; // with the others grounded, only the haunted bats fly on
        // A bird taken off both layers stops here for good.
        if (!ReferenceEquals(bird.Parent, BirdLayer) && !ReferenceEquals(bird.Parent, CloudLayer)) return;
        var view = _gameVm!.CameraView
            ?? new Rect(0, 0, _gameVm.ScreenWidth, _gameVm.ScreenHeight); // nothing framed: the whole window, all level
        // Each tagged kind has its own flight. Untagged birds and any other tag fall through to
        // the glide below.
        if (bird.Tag as string == "Dragonfly") { FlyDragonfly(bird, delay, view); return; }
        if (bird.Tag as string == "Star") { ShootStar(bird, delay, view); return; }
        if (bird.Tag as string == "Satellite") { CrossSatellite(bird, delay, view); return; }
        if (bird.Tag as string is "RainCloud" or "RainCloudNew" or "WhiteCloud" or "WhiteCloudNew") { DriftCloud(bird, delay, view); return; }
        if (bird.Tag as string == "Rocket") { Launch(bird, delay, view); return; }
        if (bird.Tag as string is "Airliner" or "Biplane") { FlyBy(bird, delay, view); return; }
        if (bird.Tag as string == "Balloon") { DriftBalloon(bird, delay, view); return; }
        if (bird.Tag as string is "DirtBike" or "SandRail" or "Airboat") { TearAcross(bird, delay, view); return; }
        if (bird.Tag as string == "Coyotes") { Lope(bird, delay, view); return; }
        if (bird.Tag as string == "BushPlane") { FlyOver(bird, delay); return; }
        if (bird.Tag as string == "Firefly") { DriftFirefly(bird, delay, view); return; }
        if (bird.Tag as string == "Bat") { FlitBat(bird, delay, view); return; }
        if (bird.Tag as string == "Saucer") { FlySaucer(bird, delay, view); return; }
        var buzzard = bird.Tag as string == "Buzzard";
        var circling = buzzard ? BirdBetween(45, 75) : 0; // the radius of the buzzard's circle
        // The margin includes the circle's radius, so a buzzard's whole circle starts inside the
        // view.
        var margin = 60 + circling;
        var from = new Point(BirdBetween(view.Left + margin, view.Right - margin), BirdBetween(view.Top + margin, view.Bottom - margin));
        var heading = BirdBetween(0, 360);
        var direction = new Vector(Math.Sin(heading * Math.PI / 180), -Math.Cos(heading * Math.PI / 180));
        var reach = bird.Tag as string is "Albatross" or "Phoenix" ? 70 : 30; // the great ones glide farther
        // RenderTransform must be a TransformGroup with the scale first and the rotation second,
        // or these casts throw.
        var scale = (ScaleTransform)((TransformGroup)bird.RenderTransform).Children[0];
        var angle = (RotateTransform)((TransformGroup)bird.RenderTransform).Children[1];
        // The buzzard's angle comes from the path animation instead.
        if (!buzzard) angle.Angle = heading;
        var glide = TimeSpan.FromSeconds(1.3);
        var time = TimeSpan.FromSeconds(buzzard ? BirdBetween(7, 11) : BirdBetween(4, 7));
        // For example, 1.3 + 5 + 1.3 = 7.6 seconds in all.
        var total = glide + time + glide;
        // One flight in three is heard, and only over its own backdrop
        if (buzzard && _birdRandom.Next(3) == 0) BackdropSound("Desert", SoundEffects.Kind.Hawk, delay + glide + time * _birdRandom.NextDouble(), 0.55);
        else if (bird.Tag is null && _birdRandom.Next(3) == 0) BackdropSound("Ocean", SoundEffects.Kind.Gull, delay + glide * 0.5 + time * _birdRandom.NextDouble() * 0.8, 0.4);
        else if (bird.Tag as string == "Phoenix" && _birdRandom.Next(3) == 0) BackdropSound("Lava", SoundEffects.Kind.PhoenixCry, delay + glide * 0.5 + time * _birdRandom.NextDouble() * 0.8, 0.35);
        var easeOut = new QuadraticEase { EasingMode = EasingMode.EaseOut };
        var easeIn = new QuadraticEase { EasingMode = EasingMode.EaseIn };
        var vanish = new DoubleAnimationUsingKeyFrames { BeginTime = delay };
        vanish.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        vanish.KeyFrames.Add(new EasingDoubleKeyFrame(1, KeyTime.FromTimeSpan(glide), easeOut));
        vanish.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(glide + time)));
        vanish.KeyFrames.Add(new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(total), easeIn));
        // This is the loop that keeps each bird flying: the next flight is set up only when this
        // one has faded out.
        vanish.Completed += (_, _) => FlyBird(bird, TimeSpan.FromSeconds(BirdBetween(2, 8))); // and back again a little later
        var grow = new DoubleAnimationUsingKeyFrames { BeginTime = delay }; // grows in as it arrives, shrinks as it leaves
        grow.KeyFrames.Add(new LinearDoubleKeyFrame(0.35, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        grow.KeyFrames.Add(new EasingDoubleKeyFrame(1, KeyTime.FromTimeSpan(glide), easeOut));
        grow.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(glide + time)));
        grow.KeyFrames.Add(new EasingDoubleKeyFrame(0.35, KeyTime.FromTimeSpan(total), easeIn));
        if (buzzard)
        {
            var offset = BirdBetween(0, Math.PI * 2);
            // `from` is the circle's middle; `centre` and `across` are opposite ends of one
            // diameter. Because of that, two half-arcs with the same sweep close into a full
            // circle.
            var centre = from + new Vector(Math.Cos(offset), Math.Sin(offset)) * circling;
            var across = from - new Vector(Math.Cos(offset), Math.Sin(offset)) * circling;
            var sweep = _birdRandom.Next(2) == 0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
            var circle = new PathGeometry(new[]
            {
                new PathFigure(centre, new PathSegment[]
                {
                    new ArcSegment(across, new Size(circling, circling), 0, false, sweep, true),
                    new ArcSegment(centre, new Size(circling, circling), 0, false, sweep, true),
                }, false),
            });
            circle.Freeze(); // shared by the left and the top, which would otherwise each copy it
            bird.BeginAnimation(Canvas.LeftProperty, AroundCircle(PathAnimationSource.X, circle));
            bird.BeginAnimation(Canvas.TopProperty, AroundCircle(PathAnimationSource.Y, circle));
            angle.BeginAnimation(RotateTransform.AngleProperty, AroundCircle(PathAnimationSource.Angle, circle));
        }
        else
        {
            // A slow drift of 30 or 70 pixels along the heading, spread over the whole flight.
            bird.BeginAnimation(Canvas.LeftProperty, new DoubleAnimation(from.X, from.X + direction.X * reach, total) { BeginTime = delay });
            bird.BeginAnimation(Canvas.TopProperty, new DoubleAnimation(from.Y, from.Y + direction.Y * reach, total) { BeginTime = delay });
        }
        scale.BeginAnimation(ScaleTransform.ScaleXProperty, grow);
        scale.BeginAnimation(ScaleTransform.ScaleYProperty, grow);
        bird.BeginAnimation(OpacityProperty, vanish);

        // Once round the circle, over the whole flight
        DoubleAnimationUsingPath AroundCircle(PathAnimationSource source, PathGeometry geometry) =>
            new() { Source = source, PathGeometry = geometry, Duration = total, BeginTime = delay };
    }

    /// <summary>Sets each lighthouse beam turning forever from its own random starting angle.</summary>
    private void LighthouseBeam_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement beam) return;
        var spin = new RotateTransform(_birdRandom.NextDouble() * 360);
        beam.RenderTransform = spin;
        var sweep = new DoubleAnimation(spin.Angle, spin.Angle + 360, TimeSpan.FromSeconds(12)) { RepeatBehavior = RepeatBehavior.Forever };
        Timeline.SetDesiredFrameRate(sweep, 15); // a 12-second beam swing reads the same at 15fps and costs a third as much
        spin.BeginAnimation(RotateTransform.AngleProperty, sweep);
    }

    private void Sailboat_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement boat) return;
        // Starts from the boat's own A as its heading.
        if (boat.DataContext is Sailboat sailboat) Roam(boat, Sailing, sailboat.A, new Vector(), TimeSpan.FromSeconds(_birdRandom.NextDouble() * 4)); // and not every one launches at once
    }

    private void Critter_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement body && body.DataContext is Critter critter)
        {
            if (critter.Kind is 4 or 6 or 7 or 9) return; // these stay where they were put
            // Any kind not named here, including ones added later, darts.
            var how = critter.Kind == 2 ? Creeping
                : critter.Kind is 3 or 8 or 10 ? Gliding
                : critter.Kind == 5 ? Slithering
                : critter.Kind is 12 or 13 ? Drifting
                : critter.Kind == 14 ? Plodding
                : Darting;
            Roam(body, how, critter.A, new Vector(), TimeSpan.FromSeconds(_birdRandom.NextDouble() * 4));
        }
    }

    private void Pacer_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement fellow) return;
        // A frozen transform can not be animated, so a frozen one is swapped for a copy
        if (fellow.RenderTransform.IsFrozen) fellow.RenderTransform = fellow.RenderTransform.Clone();
        Roam(fellow, Pacing, 0, new Vector(), TimeSpan.FromSeconds(1 + _birdRandom.NextDouble() * 4)); // staggered: they do not change direction as one
    }

    private void Hopper_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement frog) return;
        // A frozen transform can not be animated, so a frozen one is swapped for a copy.
        if (frog.RenderTransform.IsFrozen) frog.RenderTransform = frog.RenderTransform.Clone();
        Hop(frog, 0, TimeSpan.FromSeconds(1 + _birdRandom.NextDouble() * 5)); // the first to stagger; the hops after stagger themselves
    }

    /// <summary>A bob and a turn to a new heading, then another hop once it lands.</summary>
    private void Hop(FrameworkElement frog, double heading, TimeSpan delay)
    {
        // An unloaded frog ends its hop loop.
        if (!frog.IsLoaded) return;
        // Each hop turns up to 120° either way from the last heading.
        var next = heading + BirdBetween(-120, 120);
        var hop = TimeSpan.FromSeconds(0.4);
        // One time in three, the swamp hears what is out there
        if (_birdRandom.Next(3) == 0) BackdropSound("Swamp", SoundEffects.Kind.Croak, delay, 0.35);
        else if (_birdRandom.Next(4) == 0) BackdropSound("Arctic", SoundEffects.Kind.Penguin, delay, 0.3); // and rarer on the ice
        var tilt = (TransformGroup)frog.RenderTransform;
        var squash = (ScaleTransform)tilt.Children[0];
        var turn = (RotateTransform)tilt.Children[1];
        var bob = Bob();
        bob.Completed += Landing; // the next hop after this one lands, not any before it
        squash.BeginAnimation(ScaleTransform.ScaleXProperty, bob);
        // A separate animation for Y, so only the X one's Completed starts the next hop. A hop
        // lands 0.4 s after its delay: 0.2 s up and 0.2 s back.
        squash.BeginAnimation(ScaleTransform.ScaleYProperty, Bob());
        turn.BeginAnimation(RotateTransform.AngleProperty, new DoubleAnimation(heading, next, hop) { BeginTime = delay });

        // Up and back down over the hop
        DoubleAnimation Bob() => new(1, 1.2, hop / 2) { BeginTime = delay, AutoReverse = true, EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut } };
        void Landing(object? sender, EventArgs e) => Hop(frog, next, TimeSpan.FromSeconds(BirdBetween(1, 6)));
    }

    /// <summary>A straight run to a random point, which the next run starts from and heads away from.</summary>
    private void Roam(FrameworkElement roamer, Roaming how, double heading, Vector offset, TimeSpan delay)
    {
        // An unloaded roamer ends its run loop.
        if (!roamer.IsLoaded) return;
        // A turn within the limit either way; one that has wandered far turns back toward home instead.
        var turning = BirdBetween(-how.Turn, how.Turn);
        // Past half its wander range it aims for home instead of turning at random. Atan2(-x, y)
        // is the heading that points back along the offset, in the same sin/−cos convention used
        // below. The remainder by 360 makes it the shorter way round (−180 to 180). The clamp lets
        // it turn 25° more than a random turn would, but no further.
        if (offset.Length > how.Wander * 0.5)
            turning = Math.Clamp(Math.IEEERemainder(Math.Atan2(-offset.X, offset.Y) * 180 / Math.PI - heading, 360),
                -how.Turn - 25, how.Turn + 25);
        var next = heading + turning;
        var distance = BirdBetween(how.Shortest, how.Longest);
        var to = offset + new Vector(Math.Sin(next * Math.PI / 180), -Math.Cos(next * Math.PI / 180)) * distance;
        // For example, 120 pixels at a speed of 40 is a 3-second run.
        var time = TimeSpan.FromSeconds(distance / how.Speed);
        var sine = new SineEase { EasingMode = EasingMode.EaseInOut };
        var tilt = (TransformGroup)roamer.RenderTransform;
        var turn = (RotateTransform)tilt.Children[1];
        // The group's third child must be a TranslateTransform; the runs move it, not Canvas.Left
        // or Canvas.Top.
        var wander = (TranslateTransform)tilt.Children[2];
        var across = new DoubleAnimation(offset.X, to.X, time) { BeginTime = delay, EasingFunction = sine };
        across.Completed += Straight; // and the next follows when this one ends, not after
        // The turn takes the kind's Turning fraction of the run, so it can finish facing the new
        // way before the run ends.
        turn.BeginAnimation(RotateTransform.AngleProperty, new DoubleAnimation(heading, next, time * how.Turning) { BeginTime = delay, EasingFunction = sine });
        wander.BeginAnimation(TranslateTransform.XProperty, across);
        wander.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(offset.Y, to.Y, time) { BeginTime = delay, EasingFunction = sine });

        // A rest of its kind's length, then the next run from here
        void Straight(object? sender, EventArgs e) => Roam(roamer, how, next, to, TimeSpan.FromSeconds(BirdBetween(how.Rest, how.Restless)));
    }

    /// <summary>Whether this backdrop is the see-through one.</summary>
    public static bool IsTransparencyFor(string background) => background == "Clear";

    /// <summary>Draws the backdrops to a bitmap, once for the size of the window, and puts that bitmap
    /// in their place: the same picture, without all of it being drawn again each frame. One dispatch
    /// later, so a size that is arriving several at a time reshapes one picture, not several.</summary>
    private void CacheDrawnBackdrops()
    {
        // Only one rebuild waits at a time; the flag is cleared inside the dispatched work.
        if (_cachePending) return;
        _cachePending = true;
        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () =>
        {
            _cachePending = false;
            // A zero side is raised to 1, so the divisions below never divide by zero.
            var size = (Math.Max(1, _gameVm!.ScreenWidth), Math.Max(1, _gameVm.ScreenHeight));
            // The same size as the last cache, so the bitmaps already made still fit.
            if (size == _cachedFor) return;
            _cachedFor = size;
            var (w, h) = size;
            // At most twice the size, no side past 8192 and no more than 40 million pixels
            var scale = Math.Min(2, Math.Min(8192 / Math.Max(w, h), Math.Sqrt(4e7 / (w * h))));
            foreach (var backdrop in new[] { EdenBackdrop, HauntedBackdrop })
                backdrop.CacheMode = new BitmapCache(scale) { SnapsToDevicePixels = true };
        });
    }

    private void GameVm_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(GameViewModel.WindowLeft) or nameof(GameViewModel.WindowTop)
                           or nameof(GameViewModel.ScreenWidth) or nameof(GameViewModel.ScreenHeight))
        {
            PlaceOnScreens();
            // A new window is the same view from the new place: it cuts there rather than animating
            MoveCamera(CameraMove.Cut);
            PlantEden(); // a resize spreads or closes the rows: where each sits follows this window's size
            LayHauntedBounds(); // the room's corners move with the window, and so do its stones
            CacheDrawnBackdrops(); // and the pictures drawn to this size go out of date with it
            PlaceClubhouseBar();
        }
        else if (e.PropertyName == nameof(GameViewModel.ActiveHole))
        {
            RequestCamera(CameraMove.ViaCourse); // between two holes, the course is on the way
            PlaceClubhouseBar();
        }
        else if (e.PropertyName == nameof(GameViewModel.HighlightedHole))
            RequestCamera(CameraMove.Glide); // the Selected Hole highlight: where it leads, it goes straight there
        else if (e.PropertyName is nameof(GameViewModel.CurrentX) or nameof(GameViewModel.CurrentY) or nameof(GameViewModel.GaugeX) or nameof(GameViewModel.GaugeY))
        {
            // The bar is not moved while the console is being dragged.
            if (!_consoleDragging && CourseCard.Visibility == Visibility.Visible) PlaceClubhouseBar();
            if (e.PropertyName is nameof(GameViewModel.CurrentX) or nameof(GameViewModel.CurrentY)
                && _gameVm!.Settings.CameraAuto) RequestCamera(CameraMove.Glide); // the camera follows the ball
        }
        else if (e.PropertyName == nameof(GameViewModel.IsComputerTurn))
            PlayIfComputer(); // the computer takes its turn
    }

    /// <summary>Asks for a camera move once the changes under way have all come in: one move, the fullest asked for.</summary>
    private void RequestCamera(CameraMove move)
    {
        // While a move is waiting, later requests only raise it. This relies on CameraMove values
        // being ordered from least to fullest.
        if (_cameraWanted is { } wanted)
        {
            if (move > wanted) _cameraWanted = move;
            return;
        }
        _cameraWanted = move;
        Dispatcher.BeginInvoke(ApplyWantedCamera);
    }

    /// <summary>A round begun, begun again or loaded: the ball to its spot, the game-over word away, and the
    /// computer to the tee if it is its turn.</summary>
    private void GameVm_RoundChanged(object? sender, EventArgs e)
    {
        // Removing the handler does nothing if it was not subscribed, so this is safe to do on
        // every round.
        CompositionTarget.Rendering -= SwingMeter_Rendering;
        _computerSwing = null;
        GameOver.Visibility = Visibility.Collapsed;
        MoveBallToCurrent();
        RequestCamera(CameraMove.ViaCourse);
        PlayIfComputer();
    }

    private void GameVm_RoundEnded(object? sender, EventArgs e) => ShowGameOver();

    private void Settings_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(UserSettings.Camera) or nameof(UserSettings.CameraAuto) or nameof(UserSettings.Background))
            RequestCamera(CameraMove.Glide);
        if (e.PropertyName == nameof(UserSettings.ScoreCardShown)) UpdateScoreCard();
        if (e.PropertyName == nameof(UserSettings.ScoreCardSpot) && !_cardDragging && !_cardDropping)
            PlaceClubhouseBar();
        if (e.PropertyName == nameof(UserSettings.Background))
        {
            UpdateBackdropPill();
            UpdateBirds(); // and the kind of bird out with it
            UpdateWhales();
            UpdateLava();
            UpdateMoon();
            UpdateSpace();
            UpdateEden(); // the garden of Eden, out while it is chosen
            UpdateArcade();
            UpdateHaunted();
            UpdateAurora();
            UpdateOwls();
            UpdateWindsock();
            UpdateMusic();
            UpdateAmbience();
        }
    }

    /// <summary>Flutters the windsock, unless this backdrop's air leaves it hanging still.</summary>
    private void UpdateWindsock()
    {
        var swing = (RotateTransform)WindsockFlutter.RenderTransform;
        // Passing null stops the flutter, and the angle goes back to its base value.
        if (Hole.AirFor(_gameVm!.Settings.Background) is HoleAir.Airless or HoleAir.Still)
        { swing.BeginAnimation(RotateTransform.AngleProperty, null); return; }
        // Switching between two windy backdrops does not restart the flutter from −4.
        if (swing.HasAnimatedProperties) return; // already fluttering
        var anim = new DoubleAnimation(-4, 4, TimeSpan.FromSeconds(0.5)) { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever, EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut } };
        Timeline.SetDesiredFrameRate(anim, 20); // a small flutter reads the same at 20fps
        swing.BeginAnimation(RotateTransform.AngleProperty, anim);
    }

    internal void StopMusic() => myMediaElement.Stop();

    /// <summary>Puts the track this backdrop is meant to have in the room instead of whatever was
    /// there. A change made while a track is being looked up wins over it.</summary>
    private async void UpdateMusic()
    {
        var background = _gameVm!.Settings.Background;
        // Choosing the same backdrop again leaves the music as it is.
        if (background == _musicFor) return;
        _musicFor = background;
        // The file lookup runs off the UI thread. The rest resumes on the dispatcher.
        var track = await Task.Run(() => SoundEffects.MusicFor(background));
        if (_musicFor != background) return; // changed its mind while a file was found
        // The same track for the new backdrop keeps playing without a restart.
        if (track == _musicPlaying) return;
        _musicPlaying = track;
        // Stopping comes before the file check, so a backdrop with no track, or a missing file,
        // silences the old one.
        myMediaElement.Stop();
        if (track is null || !File.Exists(track)) return;
        myMediaElement.Source = new Uri(track);
        myMediaElement.Play();
    }

    /// <summary>Plays a creature's sound after a delay, if this backdrop is still the chosen one and
    /// the window is showing.</summary>
    private void BackdropSound(string background, SoundEffects.Kind kind, TimeSpan after, double level)
    {
        // DispatcherTimer rejects a negative interval, so zero or less becomes 1 ms.
        var timer = new DispatcherTimer { Interval = after > TimeSpan.Zero ? after : TimeSpan.FromMilliseconds(1) };
        // The backdrop and visibility are checked when the timer fires, not when the sound is
        // asked for. Stopping the timer makes it fire only once.
        timer.Tick += (_, _) => { timer.Stop(); if (_gameVm!.Settings.Background == background && IsVisible) SoundEffects.Play(kind, _gameVm.Settings.EffectLevel * level); };
        timer.Start();
    }
}

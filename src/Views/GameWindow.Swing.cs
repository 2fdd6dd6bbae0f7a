using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;
using IslandGolf.Models;
using IslandGolf.Services;
using IslandGolf.ViewModels;

namespace IslandGolf
{
    /// <summary>
    /// Interaction logic for GameWindow.xaml
    /// </summary>
    public partial class GameWindow : Window
    {
        /// <summary>Starts the ambient sounds each background carries.</summary>
        private void UpdateAmbience()
        {
            double Soon(double low, double high) => low + _birdRandom.NextDouble() * (high - low);
            var background = this._gameVm.Settings.Background;
            // An unchanged background returns here, so repeated calls never stack a second set of
            // timers.
            if (background == this._ambienceFor)
            {
                return;
            }
            this._ambienceFor = background;
            // Bumping the generation makes every timer of the previous background stop at its next
            // tick.
            this._ambienceShowing++;
            if (background == "Haunted")
            {
                // The arguments are the first delay, the range for later intervals, and the volume
                // share: the bell first rings 20 to 40 s in, then every 90 to 180 s at 0.45 of the
                // effect level. A background not listed here starts no sounds.
                this.AmbientSound(background, SoundEffects.Kind.Bell, Soon(20, 40), 90, 180, 0.45);
                this.AmbientSound(background, SoundEffects.Kind.Owl, Soon(8, 18), 30, 70, 0.30);
                this.AmbientSound(background, SoundEffects.Kind.Wind, Soon(4, 10), 20, 45, 0.25);
            }
            else if (background == "Ocean")
            {
                this.AmbientSound(background, SoundEffects.Kind.Gull, Soon(6, 12), 18, 40, 0.15);
                this.AmbientSound(background, SoundEffects.Kind.BuoyBell, Soon(15, 30), 45, 100, 0.30);
                this.AmbientSound(background, SoundEffects.Kind.ShipHorn, Soon(40, 70), 120, 240, 0.25);
            }
            else if (background == "Lava")
            {
                this.AmbientSound(background, SoundEffects.Kind.Rumble, Soon(20, 40), 35, 70, 0.20);
            }
            else if (background == "Swamp")
            {
                this.AmbientSound(background, SoundEffects.Kind.Crickets, Soon(2, 5), 8, 16, 0.15);
                this.AmbientSound(background, SoundEffects.Kind.Croak, Soon(6, 12), 10, 25, 0.18);
                this.AmbientSound(background, SoundEffects.Kind.Bellow, Soon(30, 60), 60, 120, 0.30);
                this.AmbientSound(background, SoundEffects.Kind.Owl, Soon(20, 40), 45, 90, 0.20);
            }
            else if (background == "Night")
            {
                this.AmbientSound(background, SoundEffects.Kind.Crickets, Soon(2, 5), 8, 16, 0.12);
                this.AmbientSound(background, SoundEffects.Kind.Peepers, Soon(6, 12), 14, 30, 0.15);
            }
            else if (background == "Moon")
            {
                this.AmbientSound(background, SoundEffects.Kind.Telemetry, Soon(8, 16), 25, 50, 0.15);
                this.AmbientSound(background, SoundEffects.Kind.Quindar, Soon(20, 35), 40, 80, 0.20);
            }
            else if (background == "Space")
            {
                this.AmbientSound(background, SoundEffects.Kind.Pulsar, Soon(10, 20), 30, 60, 0.25);
                this.AmbientSound(background, SoundEffects.Kind.Throb, Soon(20, 40), 45, 90, 0.30);
            }
            else if (background == "Sky")
            {
                this.AmbientSound(background, SoundEffects.Kind.Skylark, Soon(8, 16), 25, 55, 0.15);
            }
            else if (background == "Eden")
            {
                this.AmbientSound(background, SoundEffects.Kind.Songbird, Soon(3, 8), 9, 22, 0.20);
                this.AmbientSound(background, SoundEffects.Kind.Coo, Soon(12, 25), 30, 60, 0.20);
                this.AmbientSound(background, SoundEffects.Kind.Bleat, Soon(20, 40), 45, 90, 0.20);
                this.AmbientSound(background, SoundEffects.Kind.Buzz, Soon(10, 20), 25, 50, 0.12);
            }
            else if (background == "Retro")
            {
                this.AmbientSound(background, SoundEffects.Kind.Coin, Soon(15, 30), 40, 90, 0.20);
            }
            else if (background == "Arctic")
            {
                this.AmbientSound(background, SoundEffects.Kind.SealBark, Soon(10, 20), 25, 55, 0.25);
                this.AmbientSound(background, SoundEffects.Kind.IceCreak, Soon(20, 35), 35, 75, 0.30);
            }
        }

        /// <summary>Starts a timer for one sound of the course, replayed at a fresh random interval for
        /// as long as that background still shows.</summary>
        private void AmbientSound(string background, SoundEffects.Kind kind, double first, double low, double high, double level)
        {
            // The generation is captured when the timer is made and compared on each tick.
            var showing = this._ambienceShowing;
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(first) };
            timer.Tick += (_, _) =>
            {
                // An old timer can still wait up to one interval before it notices the change and
                // stops.
                if (showing != this._ambienceShowing || this._gameVm.Settings.Background != background)
                {
                    timer.Stop();
                    return;
                }
                // While the window is hidden, the sound is skipped but the timer keeps running.
                if (this.IsVisible)
                {
                    SoundEffects.Play(kind, this._gameVm.Settings.EffectLevel * level);
                }
                // Each gap is drawn fresh: a gull with low 18 and high 40 waits between 18 and 40
                // s.
                timer.Interval = TimeSpan.FromSeconds(low + this._birdRandom.NextDouble() * (high - low));
            };
            timer.Start();
        }


        /// <summary>
        /// Restart the background music to repeat
        /// </summary>
        private void Music_Ended(object sender, RoutedEventArgs e)
        {
            // The position is rewound before Play, so the track starts again from the top.
            this.myMediaElement.Position = TimeSpan.Zero;
            this.myMediaElement.Play();
        }

       
        protected override void OnClosed(EventArgs e)
        {
            // Unhooking these keeps the view model and the render loop from calling into a closed
            // window.
            this._gameVm.PropertyChanged -= this.GameVm_PropertyChanged;
            this._gameVm.RoundChanged -= this.GameVm_RoundChanged;
            this._gameVm.RoundEnded -= this.GameVm_RoundEnded;
            this._gameVm.Settings.PropertyChanged -= this.Settings_PropertyChanged;        
            CompositionTarget.Rendering -= this.SwingMeter_Rendering;
            // Bumping these counters voids computer turns and ambient timers that are still
            // pending.
            this._computerTurn++;
            this._closed = true;
            this._birdsFlying = false;
            this._ambienceShowing++;
            // Clearing these flags lets the self-rescheduling animations end at their next check;
            // SwimPod returns once _whalesSwimming is false.
            this._whalesSwimming = false;
            this.UpdateMarineLayer(false);
            this._lavaAlive = false;
            this._moonAlive = false;
            this._spaceAlive = false;
            this._edenAlive = false;
            this._arcadeAlive = false;
            this._hauntedAlive = false;
            this.StopAurora();
            this.StopOwls();
            base.OnClosed(e);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>Sits the layout in the destination's coordinates.</summary>
        private void PlaceOnScreens()
        {
            this.Left = this._gameVm.WindowLeft;
            this.Top = this._gameVm.WindowTop;
            this.Width = this._gameVm.ScreenWidth;
            this.Height = this._gameVm.ScreenHeight;
            this.PlaceInPixels();
        }

        /// <summary>
        /// Points the camera at the hole being played - never at a hole merely lit up.
        /// </summary>
        private void MoveCamera(CameraMove move, TimeSpan? delay = null)
        {
            // The defaults are the whole course: no zoom and no pan.
            var zoom = 1.0;
            var panX = 0.0;
            var panY = 0.0;
            Rect? target = null;
            var settings = this._gameVm.Settings;
            if (settings.ZoomedIn && this._gameVm.HighlightedHole == null &&
                this._gameVm.ActiveHole is { } activeHole)
            {
                // A close-up follows the shot when the camera is automatic, and frames the
                // active hole otherwise.
                var (frame, span) = settings.CameraAuto
                    ? this._gameVm.ShotFraming()
                    : this._gameVm.CameraFraming(activeHole);
                // The smaller ratio makes the frame fit both ways, and the result is clamped to 1
                // to 2. A 1920 by 1080 span with an 800 by 600 frame gives min(2.4, 1.8) = 1.8.
                zoom = Math.Clamp(Math.Min(span.Width / frame.Width, span.Height / frame.Height), 1, 2);
                // Puts the frame's centre on the span's centre. With a span at (0, 0) and a frame
                // centred at x = 700, panX = 960 - 700 × 1.8 = -300.
                panX = span.X + span.Width / 2 - (frame.X + frame.Width / 2) * zoom;
                panY = span.Y + span.Height / 2 - (frame.Y + frame.Height / 2) * zoom;
                // Where the course fills the screen, slide no further than its edges allow.
                if (this._gameVm.Settings.Background != "Clear")
                {
                    // Keeps the scaled course covering the screen. With zoom ≥ 1 the lower bound
                    // is never above 0, as Math.Clamp requires; a width of 1920 at zoom 1.8 allows
                    // panX from -1536 to 0.
                    panX = Math.Clamp(panX, this._gameVm.ScreenWidth * (1 - zoom), 0);
                    panY = Math.Clamp(panY, this._gameVm.ScreenHeight * (1 - zoom), 0);
                }
                // A zoom of 1.01 or less counts as the whole course, and the camera view is left
                // null.
                if (zoom > 1.01)
                {
                    // This inverts the camera transform: a screen point s maps to the course point
                    // (s - pan) / zoom.
                    target = new Rect((span.X - panX) / zoom, (span.Y - panY) / zoom, span.Width / zoom, span.Height / zoom);
                }
            }
            this._gameVm.SetCameraView(target);
            this._cameraTo = (zoom, panX, panY);
            if (this.IsLoaded)
            {
                PlaceClubhouseBar();
            }

            // Whether the camera is zoomed in right now, before it moves.
            var asking = this.CameraZoom.ScaleX > 1.01;
            // opposed is each property's whole-course value: scale 1 and pan 0.
            foreach (var (animatable, property, to, opposed) in new (System.Windows.Media.Animation.Animatable animatable, System.Windows.DependencyProperty property, double to, double opposed)[]
            {
                (this.CameraZoom, ScaleTransform.ScaleXProperty, zoom, 1),
                (this.CameraZoom, ScaleTransform.ScaleYProperty, zoom, 1),
                (this.CameraPan, TranslateTransform.XProperty, panX, 0),
                (this.CameraPan, TranslateTransform.YProperty, panY, 0),
            })
            {
                // Each move starts from the current animated value, so a camera move still running
                // carries on smoothly.
                var from = (double)animatable.GetValue(property);
                var camera = new DoubleAnimationUsingKeyFrames { BeginTime = delay ?? TimeSpan.Zero };
                camera.KeyFrames.Add(new LinearDoubleKeyFrame(from, KeyTime.FromTimeSpan(TimeSpan.Zero)));
                var ease = new CubicEase { EasingMode = EasingMode.EaseInOut };
                var at = TimeSpan.Zero;
                // Moving via the course from a close-up, the camera first pulls back to the
                // whole course, rests there a breath, then glides onto the next view.
                if (move == CameraMove.ViaCourse && asking)
                {
                    at += CameraGlide * 0.75;
                    camera.KeyFrames.Add(new EasingDoubleKeyFrame(opposed, KeyTime.FromTimeSpan(at), ease));
                    at += CameraLinger;
                    camera.KeyFrames.Add(new LinearDoubleKeyFrame(opposed, KeyTime.FromTimeSpan(at)));
                }
                // On a cut the last key frame sits at time zero, so the camera jumps.
                if (move != CameraMove.Cut)
                {
                    at += CameraGlide;
                }
                camera.KeyFrames.Add(new EasingDoubleKeyFrame(to, KeyTime.FromTimeSpan(at), ease));
                animatable.BeginAnimation(property, camera);
            }
        }

        /// <summary>The backdrop screen itself, with the console keeping its place on it.</summary>
        private IInputElement ConsoleCanvas => (IInputElement)System.Windows.Media.VisualTreeHelper.GetParent(this.SwingConsole);

        /// <summary>
        /// Dragging the swing console moves the gauge; a double-click puts it back where it started.
        /// </summary>
        private void SwingConsole_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The first click of a double-click has already set a grab; its button-up releases the
            // capture, which clears it.
            if (e.ClickCount == 2)
            {
                this._gameVm.ResetSwingGauge();
            }
            else
            {
                // The grab offset keeps the gauge where it was picked up relative to the cursor.
                this._consoleGrab = e.GetPosition(this.ConsoleCanvas) - new Vector(this._gameVm.GaugeX, this._gameVm.GaugeY);
                this._consoleDragging = false;
                this.SwingConsole.CaptureMouse();
            }
            e.Handled = true;
        }


        private void SwingConsole_MouseMove(object sender, MouseEventArgs e)
        {
            if (this._consoleGrab is not { } grab)
            {
                return;
            }
            var point = e.GetPosition(this.ConsoleCanvas) - (Vector)grab;
            if (!this._consoleDragging
                && (point - new Point(this._gameVm.GaugeX, this._gameVm.GaugeY)).Length < 4)
            {
                return; // a press is not a move until the cursor has gone a few pixels
            }
            this._consoleDragging = true;
            this._gameVm.MoveSwingGauge(point.X, point.Y);
        }

        /// <summary>A drag is kept; a press that moved nothing changes nothing.</summary>
        private void SwingConsole_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A button-up with no press on the console is ignored.
            if (this._consoleGrab is null)
            {
                return;
            }
            if (this._consoleDragging)
            {
                this._gameVm.EndSwingGaugeMove();
            }
            // Releasing capture raises LostMouseCapture, which clears the grab state.
            this.SwingConsole.ReleaseMouseCapture();
            e.Handled = true;
        }

        /// <summary>
        /// This also runs when capture is lost any other way, so a drag never outlives it.
        /// </summary>
        private void SwingConsole_LostMouseCapture(object sender, MouseEventArgs e)
        {
            this._consoleGrab = null;
            this._consoleDragging = false;
        }

        // The swing is a gauge the player starts and stops with a click.
        private void SwingGauge_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var meter = this._gameVm.Meter;
            // Clicks do nothing during the computer's shot. On a later click, Hit decides whether
            // the swing is committed.
            if (!this.ComputersShot)
            {
                if (meter.Phase == SwingPhase.Ready)
                {
                    this.StartSwing();
                }
                else if (meter.Hit())
                {
                    this.TakeShot();
                }
            }
            e.Handled = true;
        }

        /// <summary>Starts a swing: the meter begins to run and the gauge takes the mouse.</summary>
        private void StartSwing()
        {
            if (this.ComputersShot || !this._gameVm.IsBetweenShots || this._gameVm.SelectedClub is null)
            {
                return;
            }
            this._gameVm.Meter.Start();
            this.SwingGauge.CaptureMouse();
            // Clearing the last frame makes the first tick pass an elapsed time of 0.
            this._lastFrame = null;
            CompositionTarget.Rendering += this.SwingMeter_Rendering;
        }

        private void SwingGauge_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!this.ComputersShot && this._gameVm.Meter.Release())
            {
                this.TakeShot();
            }
            e.Handled = true;
        }

        /// <summary>Advances the meter each frame; when it finishes, or the computer swings,
        /// the shot is taken.</summary>
        private void SwingMeter_Rendering(object? sender, EventArgs e)
        {
            var now = ((RenderingEventArgs)e).RenderingTime;
            // Rendering can fire more than once with the same RenderingTime; such a repeat passes
            // 0 elapsed.
            var elapsed = this._lastFrame is { } last ? (now - last).TotalSeconds : 0;
            this._lastFrame = now;
            if (this._gameVm.Meter.Tick(elapsed) || this.SwingForComputer())
            {
                this.TakeShot();
            }
        }

        private void TakeShot()
        {
            // The meter stops and the gauge lets go of the mouse once the swing is committed.
            CompositionTarget.Rendering -= this.SwingMeter_Rendering;
            this._computerSwing = null;
            this.SwingGauge.ReleaseMouseCapture();
            if (this._gameVm.SelectedClub is null)
            {
                return;
            }
            // A club with MaxHeight at or below 1 is played as a putt.
            var is_putter = this._gameVm.SelectedClub.MaxHeight <= 1;
            SoundEffects.Play(is_putter ? SoundEffects.Kind.Putt : SoundEffects.Kind.Swing,
                this._gameVm.Settings.EffectLevel);
            // The landed, rolled and peak values read below come from this call, so it must run
            // first.
            this._gameVm.ApplySwingData();
            // Recording the round lets MyStoryboard_Completed ignore a shot from an earlier round.
            this._shotRound = this._gameVm.RoundNumber;
            var storyboard = new Storyboard();
            var land = new Point(this._gameVm.LandedX, this._gameVm.LandedY);
            var rest = new Point(this._gameVm.RolledX, this._gameVm.RolledY);
            this.SplashLayer.Children.Clear();
            TimeSpan arrival;
            if (is_putter)
            {
                // A putt rolls along the ground, the shadow with it.
                arrival = this.AddPutt(storyboard, this.BallEllipse);
                this.AddPutt(storyboard, this.BallShadow);
                this.AddHazardEffect(storyboard, this.PathOver(new Point? [] { new Point(this._gameVm.CurrentX, this._gameVm.CurrentY),
                        new Point(this._gameVm.PeakX, this._gameVm.PeakY), land, this._gameVm.RollVia, rest }), arrival);
                this.AddCupCue(storyboard, this.PathOver(new Point? [] { new Point(this._gameVm.CurrentX, this._gameVm.CurrentY),
                        new Point(this._gameVm.PeakX, this._gameVm.PeakY), land, this._gameVm.RollVia, rest }), arrival);
                this.AddArrivalCues(storyboard, arrival);
                storyboard.Completed += this.MyStoryboard_Completed;
                // A putt starts at once; a full swing waits for SwingStrikeAt further down.
                storyboard.Begin(this);
                return;
            }
            // With PeakScale 3 the ball grows to 1.24 and lifts by 10 px.
            var scale = 1 + ((this._gameVm.PeakScale - 1) * 0.12);
            var lift = -((this._gameVm.PeakScale - 1) * 5);
            // The ball flies from its lie to where it lands, growing and lifting toward the peak.
            this.AddTrack(storyboard, this.BallEllipse, TimeSpan.Zero);
            AddHeight(storyboard, this.BallEllipse, TimeSpan.Zero, scale, lift);
            // The shadow follows the same track beneath the ball.
            this.AddTrack(storyboard, this.BallShadow, TimeSpan.Zero);
            AddHeight(storyboard, this.BallShadow, TimeSpan.Zero, 0.7, 0);
            var xaml = this._gameVm.Settings.Background;
            var night = xaml is "Night" or "Space" or "Retro" or "Haunted"; // a dark, bright course
            for (var i = 0; i < this._trail.Count; i++)
            {
                var (rim, _, _) = this._trail[i];
                // Each trail rim follows 0.06 s behind the one before: the first at 0.06 s, the
                // second at 0.12 s.
                var delay = TimeSpan.FromSeconds(0.06 * (i + 1));
                this.AddTrack(storyboard, rim, delay);
                AddHeight(storyboard, rim, delay, scale, lift);
                rim.Effect = night ? NightGlow : null;
                // The rims fade along the trail: at night 0.8, 0.65, 0.5 and so on; by day 0.45,
                // 0.35, 0.25 and so on.
                var dark = (night ? 0.8 - (0.15 * i) : 0.45 - (0.1 * i));
                var fade = new DoubleAnimationUsingKeyFrames { BeginTime = TimeSpan.Zero };
                fade.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
                // The key times must rise, so delay + 0.1 s must stay before Rise + Fall - 0.15 s.
                fade.KeyFrames.Add(new LinearDoubleKeyFrame(dark, KeyTime.FromTimeSpan(delay + TimeSpan.FromSeconds(0.1))));
                fade.KeyFrames.Add(new LinearDoubleKeyFrame(dark, KeyTime.FromTimeSpan(Rise + Fall - TimeSpan.FromSeconds(0.15))));
                fade.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(Rise + Fall + delay)));
                Animate(storyboard, rim, Ellipse.OpacityProperty, fade);
            }
            // The landing, then any hazard and cup cues along the roll.
            this.AddLandingEffect(storyboard, Rise + Fall);
            // A null putt time makes the cup cue use the approach timing, partway through the roll
            // after the landing.
            this.AddHazardEffect(storyboard, this.PathOver(new Point? [] { land, this._gameVm.RollVia, rest }), null);
            this.AddCupCue(storyboard, this.PathOver(new Point? [] { land, this._gameVm.RollVia, rest }), null);
            // The ball arrives after the roll, if it rolled at all.
            var rolled = this._gameVm.RollVia != null || (rest - land).Length > 0.5;
            this.AddArrivalCues(storyboard, rolled ? Rise + Fall + RollTime : Rise + Fall);
            // Through the whack sound, begun a few instants before the strike.
            storyboard.BeginTime = SoundEffects.SwingStrikeAt;
            storyboard.Completed += this.MyStoryboard_Completed;
            storyboard.Begin(this);
        }

        /// <summary>
        /// The ball has come to rest: the view model ends the shot, and a holed ball or a contest shot moves the
        /// turn, the hole or the round on. The ball is shown at its lie, and the computer plays if its turn is next.
        /// A shot left over from an earlier round ends nothing.
        /// </summary>
        private async void MyStoryboard_Completed(object? sender, EventArgs e)
        {
            // A closed window or a shot from an earlier round changes nothing.
            if (this._closed || this._shotRound != this._gameVm.RoundNumber)
            {
                return;
            }
            if (this._gameVm.FinishShot() is ShotResult.Holed or ShotResult.Contest)
            {
                // When FinishHole returns false, the method returns without handing the turn to
                // the computer.
                if (!await this.FinishHole())
                {
                    return;
                }
            }
            else
            {
                this.MoveBallToCurrent();
            }
            this.PlayIfComputer();
        }

        /// <summary>
        /// Runs an action once, when the storyboard's clock reaches the given moment.
        /// </summary>
        private static void AddCue(Storyboard storyboard, TimeSpan when, Action action)
        {
            // A tiny timeline keeps the storyboard's clock running until the cue's moment.
            var anchor = new ParallelTimeline { BeginTime = when, Duration = TimeSpan.FromMilliseconds(1) };
            storyboard.Children.Add(anchor);
            // CurrentTimeInvalidated fires many times; the flag makes the action run only once,
            // and >= still catches a tick that skips past the exact moment.
            var done = false;
            storyboard.CurrentTimeInvalidated += (sender, _) =>
            {
                if (!done && sender is Clock clock && clock.CurrentTime is { } now && now >= when)
                {
                    done = true;
                    action();
                }
            };
        }

        /// <summary>
        /// A knock laid onto the shot's own clock at the moment the ball meets the cup,
        /// a tink when it hits the flag.
        /// </summary>
        private void AddCupCue(Storyboard storyboard, IReadOnlyList<Point> path, TimeSpan? puttTime)
        {
            if (this._gameVm.CupContact is not { } meeting)
            {
                return;
            }
            var point = ShareAlong(path, meeting);
            // A putt slows as it rolls; an approach meets the cup partway through its roll.
            var when = puttTime is { } put
                ? put * (1 - Math.Sqrt(Math.Max(0, 1 - point)))
                : Rise + Fall + (RollTime * point);
            var sound = this._gameVm.HitFlag ? SoundEffects.Kind.CupTink : SoundEffects.Kind.CupKiss;
            AddCue(storyboard, when, () => SoundEffects.Play(sound, this._gameVm.Settings.EffectLevel * 0.7));
        }

        /// <summary>
        /// Cues what the end of the shot means: a good or missed shot away from the pin,
        /// or the ball dropping in at it.
        /// </summary>
        private void AddArrivalCues(Storyboard storyboard, TimeSpan arrival)
        {
            // The ball counts as away from the pin if it lies 8 px or more off on either axis.
            if (this._gameVm.ActiveHole.PinLoc.GetCenterPoint() is var pin
                && (Math.Abs(this._gameVm.RolledX - pin.X) >= 8 || Math.Abs(this._gameVm.RolledY - pin.Y) >= 8))
            {
                // Away from the pin: a good shot is cheered, a missed one remarked on.
                if (this.IsGoodShot())
                {
                    // Only one remark is made, so a good shot is never also announced as a miss.
                    this.AddCheer(storyboard, arrival, TimeSpan.FromSeconds(0.2));
                    return;
                }
                if (this.IsMissedShot())
                {
                    // The miss is remarked 0.3 s after the ball went in, or after arrival if it
                    // never did.
                    AddCue(storyboard, (this._wentInAt ?? arrival) + TimeSpan.FromSeconds(0.3), this.AnnounceMiss);
                }
                return;
            }
            // At the pin the ball drops in and is taken off the course.
            AddCue(storyboard, arrival, this.BallDropped);
            this.AddCheer(storyboard, arrival, TimeSpan.FromSeconds(0.4));
            foreach (var ball in new UIElement[] { this.BallEllipse, this.BallShadow })
            {
                // The ball fades over 0.08 s at the same moment BallDropped collapses it.
                Animate(storyboard, ball, UIElement.OpacityProperty,
                    new DoubleAnimation(0, TimeSpan.FromSeconds(0.08)) { BeginTime = arrival });
            }
        }

        /// <summary>The caddy's cheer, a moment after the ball arrives.</summary>
        private void AddCheer(Storyboard storyboard, TimeSpan arrival, TimeSpan after)
        {
            AddCue(storyboard, arrival + after, () => this.CaddySays("Great shot!"));
        }

        /// <summary>The caddy's word on a shot that went wrong.</summary>
        private void AnnounceMiss()
        {
            this.CaddySays(this._gameVm.MissedTheCup ? "Lipped out!" : "Unlucky.");
        }

        /// <summary>The ball drops into the cup and is taken off the course, its shadow with it.</summary>
        private void BallDropped()
        {
            this.BallEllipse.Visibility = Visibility.Collapsed;
            this.BallShadow.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A shot that came into the cup from outside it, was struck perfectly, or - in a
        /// nearest-hole contest - found the fairway off the tee or ran a long putt close.
        /// </summary>
        private bool IsGoodShot()
        {
            if (this._gameVm.Hazard != LandedOn.Nothing || this._gameVm.MissedTheCup)
            {
                return false;
            }
            var hole = this._gameVm.ActiveHole;
            var pin = hole.PinLoc.GetCenterPoint();
            var thrown = new Point(this._gameVm.CurrentX, this._gameVm.CurrentY);
            var rest = new Point(this._gameVm.RolledX, this._gameVm.RolledY);
            // The ball came to rest in the cup's area after starting outside it.
            if (hole.PinLoc.Contains(rest) && !hole.PinLoc.Contains(thrown))
            {
                return true;
            }
            if (this._gameVm.Meter.Prompt == "Perfect!")
            {
                return true;
            }
            if (hole.Contest != Contest.ClosestToPin)
            {
                return false;
            }
            var onPutt = this._gameVm.Meter.Putting;
            // A first stroke on a closest-to-pin hole is good if it rests on a fairway and not in
            // sand.
            if (!onPutt && this._gameVm.Strokes == 1 && !hole.IsInSand(rest)
                && hole.Fairways.Any(f => f.Contains(rest)))
            {
                return true;
            }
            // A long putt is one from 20 px or more out that stops within 14 px of the pin.
            return onPutt && (thrown - pin).Length >= 20 && (rest - pin).Length < 14;
        }

        /// <summary>
        /// A shot that found a hazard, missed the cup, ran into sand from outside it,
        /// or was a short putt that stayed out.
        /// </summary>
        private bool IsMissedShot()
        {
            if (this._gameVm.Hazard != LandedOn.Nothing || this._gameVm.MissedTheCup)
            {
                return true;
            }
            var hole = this._gameVm.ActiveHole;
            var thrown = new Point(this._gameVm.CurrentX, this._gameVm.CurrentY);
            var rest = new Point(this._gameVm.RolledX, this._gameVm.RolledY);
            if (hole.IsInSand(rest) && !hole.IsInSand(thrown))
            {
                return true;
            }
            // A putt from under 15 px counts as missed; this is only reached when the ball stopped
            // away from the pin.
            return this._gameVm.Meter.Putting && (thrown - hole.PinLoc.GetCenterPoint()).Length < 15;
        }
    }
}

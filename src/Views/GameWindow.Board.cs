using IslandGolf.Models;
using IslandGolf.Services;
using IslandGolf.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace IslandGolf
{
    public partial class GameWindow
    {
        /// <summary>Ends a pending or live card drag, persisting the resting spot as a fraction of the window.</summary>
        private void EndCardDrag()
        {
            // The press is cleared even when no drag began, so a plain click leaves nothing
            // pending.
            _cardPressedAt = null;
            if (!_cardDragging) return;
            // This flag must drop before the capture is released. ReleaseMouseCapture raises
            // LostMouseCapture, which calls this method again, and the flag makes that call return
            // at once.
            _cardDragging = false;
            CourseCard.ReleaseMouseCapture();
            // _cardDropping is true only while the new spot is being written to the settings.
            _cardDropping = true;
            // Before layout the size is zero, and nothing is stored. The spot is kept as
            // fractions: a left of 900 in a 1200-wide window is stored as 0.75.
            if (ActualWidth > 0 && ActualHeight > 0)
                _gameVm!.Settings.SetScoreCardSpot((Canvas.GetLeft(CourseCard) / ActualWidth, Canvas.GetTop(CourseCard) / ActualHeight));
            _cardDropping = false;
        }

        /// <summary>A press on the card starts a drag once it has moved a few pixels; a click stays a click.</summary>
        private void CourseCard_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _cardPressedAt = e.GetPosition(this);
            _cardStartedAt = new Point(Canvas.GetLeft(CourseCard), Canvas.GetTop(CourseCard));
        }

        /// <summary>Drags the card, the Clubhouse bar riding on it.</summary>
        private void CourseCard_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves only count with a recorded press and the left button still held.
            if (_cardPressedAt is not { } pressed || e.LeftButton != MouseButtonState.Pressed) return;
            var moved = e.GetPosition(this) - pressed;
            if (!_cardDragging)
            {
                if (moved.Length < 4) return; // a press is not a drag until the cursor has gone a few pixels
                _cardDragging = true;
                // Capturing keeps moves arriving when the cursor runs off the card during a fast
                // drag.
                CourseCard.CaptureMouse();
            }
            // Card start plus cursor offset, so the card keeps its grip point instead of jumping
            // to the cursor.
            Canvas.SetLeft(CourseCard, _cardStartedAt.X + moved.X);
            Canvas.SetTop(CourseCard, _cardStartedAt.Y + moved.Y);
            PlaceClubhouseBar();
        }

        private void CourseCard_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => EndCardDrag();

        private void CourseCard_LostMouseCapture(object sender, MouseEventArgs e) => EndCardDrag();

        /// <summary>
        /// Seats the score card where it was left (top right until then) and the Clubhouse bar just above it. A card
        /// that would cover the ball, where the camera is taking it, or the swing console crosses to the other side.
        /// </summary>
        private void PlaceClubhouseBar()
        {
            // Before load, ActualWidth and ActualHeight are zero.
            if (!IsLoaded) return;
            // Measuring with infinite space gives the natural size even while the element is
            // collapsed or not yet arranged.
            ClubhouseBar.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // seat is the bar's height plus a 4-px gap. The card's top is never placed above it,
            // so the bar always fits over the card.
            double seat = ClubhouseBar.DesiredSize.Height + 4;
            // During a drag the card stays where the pointer put it, and only the bar follows.
            if (!_cardDragging)
            {
                CourseCard.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                var size = CourseCard.DesiredSize;
                // The default (1, 0) clamps to the top-right corner.
                var (x, y) = _gameVm!.Settings.ScoreCardSpot ?? (1, 0);
                // Max(0, …) keeps the clamp range valid when the card is wider or taller than the
                // window, in which case it pins to the left or to the seat.
                Rect At(double left) => new(Math.Clamp(left, 0, Math.Max(0, ActualWidth - size.Width)),
                    Math.Clamp(y * ActualHeight, seat, Math.Max(seat, ActualHeight - size.Height)), size.Width, size.Height);
                // The ball is mapped through the camera's target (_cameraTo), not its current
                // position, so the check matches where the view is heading.
                var ball = new Point(_gameVm.CurrentX * _cameraTo.Wheel + _cameraTo.X, _gameVm.CurrentY * _cameraTo.Wheel + _cameraTo.Y);
                var console = new Rect(new Point(_gameVm.GaugeX, _gameVm.GaugeY), SwingConsole.DesiredSize);
                bool InTheWay(Rect card) => card.Contains(ball) || card.IntersectsWith(console);
                var card = At(x * ActualWidth);
                // The mirror keeps the same gap from the opposite edge. A 300-wide card at 900 in
                // a 1200-wide window crosses to 0. It only moves if the mirrored spot is clear.
                if (InTheWay(card) && At(ActualWidth - card.Right) is var across && !InTheWay(across)) card = across;
                Canvas.SetLeft(CourseCard, card.X);
                Canvas.SetTop(CourseCard, card.Y);
            }
            // The bar always follows the card, whether or not the card itself was placed above.
            Canvas.SetLeft(ClubhouseBar, Canvas.GetLeft(CourseCard));
            Canvas.SetTop(ClubhouseBar, Canvas.GetTop(CourseCard) - seat);
        }

        /// <summary>Brings the Clubhouse back up, in front.</summary>
        private void RestoreClubhouse()
        {
            // Only the first owned ClubhouseWindow counts. With none, nothing happens.
            if (OwnedWindows.OfType<ClubhouseWindow>().FirstOrDefault() is not { } clubhouse) return;
            // Activate alone does not bring back a minimised window, so the state is restored
            // first.
            if (clubhouse.WindowState == WindowState.Minimized)
                clubhouse.WindowState = WindowState.Normal;
            clubhouse.Activate();
        }

        /// <summary>The round is over: the word on the board, the card up with the scores, and the Clubhouse with what comes next.</summary>
        private void ShowGameOver()
        {
            GameOver.Visibility = Visibility.Visible;
            _gameVm!.Settings.ScoreCardShown = true;
            RestoreClubhouse();
        }

        /// <summary>The caddy's remark on the Clubhouse bar, for a few seconds, unless the caddy is told to keep quiet.</summary>
        private void CaddySays(string remark)
        {
            if (!_gameVm!.Settings.Caddy) return;
            BarNote.Text = remark;
            BarNote.Visibility = Visibility.Visible;
            // Stopping the previous timer means an older tick cannot hide a newer remark early,
            // and each remark gets its full 3 s.
            _barNoteShowing?.Stop();
            _barNoteShowing = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            // One-shot: the timer stops on its first tick.
            _barNoteShowing.Tick += (_, _) =>
            {
                _barNoteShowing?.Stop();
                BarNote.Visibility = Visibility.Collapsed;
            };
            _barNoteShowing.Start();
        }

        /// <summary>Minimizes the Clubhouse if it is showing, otherwise restores it.</summary>
        private void ClubhousePill_Click(object sender, RoutedEventArgs e)
        {
            // With no Clubhouse window open, the else branch runs, and RestoreClubhouse finds
            // nothing to do.
            var existing = OwnedWindows.OfType<ClubhouseWindow>().FirstOrDefault();
            if (existing is not null && existing.WindowState != WindowState.Minimized)
                existing.WindowState = WindowState.Minimized;
            else
                RestoreClubhouse();
        }

        /// <summary>The score-card pill's click: shows or hides the card.</summary>
        private void ScoreCardPill_Click(object sender, RoutedEventArgs e)
            => _gameVm!.Settings.ScoreCardShown = !_gameVm.Settings.ScoreCardShown;

        /// <summary>Keeps the card's visibility, its pill's arrow, and the Clubhouse bar's seat tidy around the setting.</summary>
        private void UpdateScoreCard()
        {
            bool shown = _gameVm!.Settings.ScoreCardShown;
            CourseCard.Visibility = shown ? Visibility.Visible : Visibility.Collapsed;
            ScoreCardChevron.Text = shown ? "\uF077" : "\uF078";   // up chevron to hide it, down to show it
            ScoreCardPill.ToolTip = shown ? "Hide the score card" : "Show the score card";
            // Showing or hiding the card changes what needs placing, so the card and bar are
            // re-seated.
            PlaceClubhouseBar();
        }

        /// <summary>A backdrop pill's arrow: steps the background by the step its tag holds.</summary>
        private void BackdropStep_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not FrameworkElement fe || fe.Tag is not string tag) return;
            // The tag must hold an integer string, or int.Parse throws.
            _gameVm!.Settings.StepBackground(int.Parse(tag));
            ClubhouseMotion.Plink();
        }

        /// <summary>The backdrop pill's readout: the current view's name, with its description on hover.</summary>
        private void UpdateBackdropPill()
        {
            var info = BackdropInfo.For(_gameVm!.Settings.Background);
            BackdropName.Text = info.Name;
            BackdropName.ToolTip = info.Description;
        }

        /// <summary>Escape restores the Clubhouse.</summary>
        private void GameWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Escape) return;
            RestoreClubhouse();
            e.Handled = true;
        }

        /// <summary>Snaps the ball and its shadow to the current spot, fully shown, with the ball's squash cleared.</summary>
        private void MoveBallToCurrent()
        {
            // Zero-length animations are used rather than setting the properties directly, because
            // values still held by earlier storyboards take precedence over local values.
            var sb = new Storyboard();
            foreach (var ball in new UIElement[] { BallEllipse, BallShadow })
            {
                ball.Visibility = Visibility.Visible;
                Animate(sb, ball, Canvas.LeftProperty, new DoubleAnimation(_gameVm!.CurrentX, TimeSpan.Zero));
                Animate(sb, ball, Canvas.TopProperty, new DoubleAnimation(_gameVm.CurrentY, TimeSpan.Zero));
                Animate(sb, ball, UIElement.OpacityProperty, new DoubleAnimation(1.0, TimeSpan.Zero));
            }
            foreach (var axis in new[] { "ScaleX", "ScaleY" })
                Animate(sb, BallEllipse, "(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform." + axis + ")", new DoubleAnimation(1.0, TimeSpan.Zero));
            // Targets were set on each timeline, so beginning the storyboard against the window
            // reaches them.
            sb.Begin(this);
        }

        /// <summary>
        /// A golfer's hole is done: the ball goes to the next golfer's tee. Past the free trial an unpaid game stops
        /// here until it is bought, and the Clubhouse comes up if it isn't. False when play can't go on.
        /// </summary>
        private async Task<bool> FinishHole()
        {
            // The ball is snapped first, so it sits at the tee even when the trial stops play
            // here.
            MoveBallToCurrent();
            // The trial check comes before the round check. A declined or failed purchase stops
            // play even if holes remain.
            if (_gameVm!.IsTrialOver && !await OfferFullGame())
            {
                RestoreClubhouse();
                return false;
            }
            return !_gameVm.IsRoundOver;
        }

        /// <summary>At the end of the free trial, offers to buy the full game; true if the purchase went through.</summary>
        private async Task<bool> OfferFullGame()
        {
            var choice = MessageBox.Show($"That's the end of the free trial ({GameViewModel.TrialHoles} holes)."
                + "\n\nBuy the full game to play all 18 holes?",
                "Island Golf", MessageBoxButton.YesNo, MessageBoxImage.Question);
            // Anything but Yes returns false without reaching the Store.
            if (choice != MessageBoxResult.Yes) return false;
            switch (await _gameVm!.License.PurchaseAsync(this))
            {
                case PurchaseOutcome.Purchased:
                    MessageBox.Show("Thanks for buying Island Golf! On to the next hole.", "Island Golf");
                    return true;
                case PurchaseOutcome.Cancelled: return false;
                // Every outcome other than Purchased and Cancelled lands here.
                default:
                    MessageBox.Show("The Microsoft Store couldn't complete the purchase right now. You can buy the full game later from the main menu.", "Island Golf");
                    return false;
            }
        }

        /// <summary>Grabs the aim handle, remembering where on it the pointer took hold.</summary>
        private void AimHandle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_gameVm!.Meter.Phase != SwingPhase.Ready || ComputersShot) return;
            var handle = (FrameworkElement)sender;
            // _aimGrab is the offset from the pointer to the handle's centre, so the handle keeps
            // its grip point instead of jumping under the cursor.
            _aimGrab = handle.TranslatePoint(new Point(handle.ActualWidth / 2, handle.ActualHeight / 2), ProjectionGrid) - e.GetPosition(ProjectionGrid);
            handle.CaptureMouse();
            e.Handled = true;   // don't fall through to the window's swing gesture
        }

        /// <summary>Drag-to-aim: the handle goes where the pointer is, and your clubhead follows.</summary>
        private void AimHandle_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves count only while this handle holds the capture taken on press.
            if (!((FrameworkElement)sender).IsMouseCaptured) return;
            _gameVm!.AimAt((Vector)(e.GetPosition(ProjectionGrid) + _aimGrab));
        }

        /// <summary>Lets go of the aim handle.</summary>
        private void AimHandle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ((FrameworkElement)sender).ReleaseMouseCapture();
            e.Handled = true;
        }

        /// <summary>Hooks the golfer thumb's drag events, once.</summary>
        private void PlayerThumb_Loaded(object sender, RoutedEventArgs e)
        {
            var thumb = (Thumb)sender;
            // Loaded can fire again when the thumb re-enters the tree, so removing before adding
            // keeps exactly one subscription.
            thumb.DragDelta -= Pleyer_DragDelta;         // guards against double subscription
            thumb.DragStarted -= Player_DragStarted;
            thumb.DragCompleted -= Player_DragCompleted;
            thumb.DragDelta += Pleyer_DragDelta;
            thumb.DragStarted += Player_DragStarted;
            thumb.DragCompleted += Player_DragCompleted;
        }

        /// <summary>Turns the club with the pointer once the press has moved far enough to be an aim.</summary>
        private void Pleyer_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var thumb = (Thumb)sender;
            // The computer's shot ignores the golfer drag entirely.
            if (ComputersShot) return;
            // Only a real pull becomes an aim; it cancels the pending hold-to-swing.
            if (!_golferAiming)
            {
                // Until the cursor has moved GolferAimStart from the press, the press may still
                // become a hold-to-swing.
                if ((Mouse.GetPosition(this) - _golferPressedAt).Length < GolferAimStart) return;
                _golferAiming = true;
                _golferHold?.Stop();
            }
            var currentPoint = Point.Subtract(Mouse.GetPosition(thumb), _centerPoint);
            double change = Vector.AngleBetween(_startVector, currentPoint);
            // The heading is rounded to whole degrees.
            double heading = Math.Round(_gameVm!.ClubOrientation + change);
            _gameVm.ClubOrientation = heading;
        }

        /// <summary>Records the anchor, clears the aiming state and arms the hold-to-swing timer.</summary>
        private void Player_DragStarted(object sender, DragStartedEventArgs e)
        {
            var thumb = (Thumb)sender;
            _centerPoint = new Point(1, 10);
            _startVector = Point.Subtract(Mouse.GetPosition(thumb), _centerPoint);
            _golferPressedAt = Mouse.GetPosition(this);
            _golferAiming = false;
            _golferHold?.Stop();
            // Hold the golfer without pulling and it's a swing, not a drag: the drag is cancelled and the swing starts.
            _golferHold = new DispatcherTimer { Interval = TimeSpan.FromSeconds(GolferHoldSeconds) };
            // When the timer fires, the swing starts only if the press never became an aim, the
            // thumb is still dragging, and the button is still down.
            _golferHold.Tick += (_, _) =>
            {
                _golferHold?.Stop();
                if (_golferAiming || !thumb.IsDragging || Mouse.LeftButton != MouseButtonState.Pressed) return;
                // The drag is cancelled before StartSwing runs.
                thumb.CancelDrag();
                StartSwing();
            };
            _golferHold.Start();
        }

        /// <summary>The drag ended, so the hold no longer applies.</summary>
        private void Player_DragCompleted(object sender, DragCompletedEventArgs e)
            => _golferHold?.Stop();

        /// <summary>Hooks a movable piece's thumb drag events.</summary>
        private void MoveThumb_Loaded(object sender, RoutedEventArgs e)
        {
            var thumb = (Thumb)sender;
            thumb.DragDelta -= MoveThumb_DragDelta;
            thumb.DragStarted -= MoveThumb_DragStarted;
            thumb.DragCompleted -= MoveThumb_DragCompleted;
            thumb.DragDelta += MoveThumb_DragDelta;
            thumb.DragStarted += MoveThumb_DragStarted;
            thumb.DragCompleted += MoveThumb_DragCompleted;
        }

        /// <summary>Refreshes the statistics once a piece is dropped.</summary>
        private void MoveThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            _gameVm!.UpdateStatistics();
        }

        /// <summary>Records the thumb's center and the grab's vector from it.</summary>
        private void MoveThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            var thumb = (Thumb)sender;
            _centerPoint = new Point(thumb.ActualWidth * 0.5, thumb.ActualHeight * 0.5);
            _startVector = Point.Subtract(Mouse.GetPosition(thumb), _centerPoint);
        }

        /// <summary>Drags a movable piece; with Shift held, the drag turns it instead.</summary>
        private void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var thumb = (Thumb)sender;
            // A null DataContext returns here. A non-null one that is not IMove makes the cast
            // throw.
            if ((IMove)thumb.DataContext is not { } move) return;
            //Fine-tune rotation with Shift + drag
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                // Modifiers must equal Shift exactly, so Shift with Ctrl or Alt held translates
                // instead of turning.
                var currentPoint = Point.Subtract(Mouse.GetPosition(thumb), _centerPoint);
                double change = Vector.AngleBetween(_startVector, currentPoint);
                // The rotation is rounded to whole degrees.
                double rotation = Math.Round(move.A + change);
                move.A = rotation;
                return;
            }

            // Ordinary drag translates the prop.
            move.X += e.HorizontalChange;
            move.Y += e.VerticalChange;
        }

        /// <summary>Picks the next longer club, unless the computer's shot is under way.</summary>
        private void ClubLonger_Click(object sender, RoutedEventArgs e)
        {
            // A step of -1 moves to the next longer club.
            if (!ComputersShot) _gameVm!.ToggleSelectedClub(-1);
        }

        /// <summary>Picks the next shorter club, unless the computer's shot is under way.</summary>
        private void ClubShorter_Click(object sender, RoutedEventArgs e)
        {
            if (!ComputersShot) _gameVm!.ToggleSelectedClub(1);
        }

        /// <summary>The wheel over the swing gauge steps through the clubs while the gauge is idle.</summary>
        private void SwingGauge_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel up (Delta > 0) picks a longer club, and wheel down a shorter one.
            if (_gameVm!.Meter.Phase == SwingPhase.Ready && !ComputersShot)
                _gameVm.ToggleSelectedClub(e.Delta > 0 ? -1 : 1);
            // The event is marked handled even when the club does not change.
            e.Handled = true;
        }
    }
}

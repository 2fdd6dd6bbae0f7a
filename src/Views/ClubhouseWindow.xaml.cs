namespace IslandGolf;

using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using BravoTra.Diagnostics;
using IslandGolf.Models;
using IslandGolf.Services;
using IslandGolf.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using ScreenForms = System.Windows.Forms.Screen;

/// <summary>
/// The between-rounds clubhouse: round setup, saved rounds, updates and
/// settings live in panels here. Starting a round opens the game board in a
/// window of its own and minimizes the clubhouse.
/// </summary>
public partial class ClubhouseWindow : Window
{
    private readonly ClubhouseViewModel _vm;
    /// <summary>
    /// Set from the click until the fade completes, so a second click can't start a second tee-off
    /// or round.
    /// </summary>
    private bool _teeingOff;

    // The game board stays open once a round starts, so the player can come
    // back here and still see the board they're playing. It's only replaced
    // when a backdrop change calls for a different window type (opaque or
    // transparent).
    private GameWindow? _gameWindow;
    /// <summary>
    /// A board swap waiting for the ball to stop.
    /// </summary>
    private bool _replaceGameWindow;

    // The player the color popup is choosing for
    private Player? _choosingColorFor;

    public ClubhouseWindow()
    {
        _vm = App.Current.Services.GetRequiredService<ClubhouseViewModel>();
        DataContext = _vm;
        InitializeComponent();
        // There is no window handle yet, so this measures the primary screen. SourceInitialized
        // fits the window again once the real screen is known.
        MaxHeight = WorkArea().Height;
        SourceInitialized += (_, _) => FitScreen();
        DpiChanged += (_, _) => Dispatcher.BeginInvoke(FitScreen);
        SizeChanged += (_, _) => KeepOnScreen();

        _vm.Settings.PropertyChanged += Settings_PropertyChanged;

        // A panel can be opened from the command line: --clubhouse-panel <name>.
        string[] args = Environment.GetCommandLineArgs();
        // The name needs a following argument and is matched case-insensitively. An unknown name
        // is ignored, and Enum.TryParse also takes a number.
        int at = Array.IndexOf(args, "--clubhouse-panel");
        if (at >= 0 && at + 1 < args.Length
            && Enum.TryParse(args[at + 1], ignoreCase: true, out ClubhousePanel startPanel))
        {
            _vm.TogglePanel(startPanel);
        }

        GameViewModel gameVm = App.Current.Services.GetRequiredService<GameViewModel>();
        gameVm.PropertyChanged += Game_PropertyChanged;
        gameVm.RoundEnded += Game_RoundEnded;
    }

    /// <summary>The usable desktop area of the screen this window is (or will be) on.</summary>
    /// <remarks>
    /// SystemParameters.WorkArea only describes the primary display, so on a
    /// second display it's wrong. Anything that fits the window to the screen
    /// asks here instead.
    /// </remarks>
    private Rect WorkArea()
    {
        // Before SourceInitialized the handle is zero, so the primary screen stands in.
        nint handle = new WindowInteropHelper(this).Handle;
        ScreenForms? hosting = handle == IntPtr.Zero
            ? ScreenForms.PrimaryScreen
            : ScreenForms.FromHandle(handle);

        if (hosting is null)
            return SystemParameters.WorkArea;

        // WorkingArea is in device pixels, and dividing by the scale gives WPF units. A 1080-pixel
        // height at 150% becomes 720.
        var area = hosting.WorkingArea;
        DpiScale dpi = VisualTreeHelper.GetDpi(this);
        return new Rect(
            area.X / dpi.DpiScaleX,
            area.Y / dpi.DpiScaleY,
            area.Width / dpi.DpiScaleX,
            area.Height / dpi.DpiScaleY);
    }

    /// <summary>Makes the window fit the screen it's on, as its scale or screen changes.</summary>
    private void FitScreen()
    {
        MaxHeight = WorkArea().Height;
        KeepOnScreen();
    }

    private void KeepOnScreen()
    {
        Rect area = WorkArea();
        // The window is only ever moved up, never above the area's top. A window taller than the
        // area keeps its top edge on screen.
        if (Top + ActualHeight > area.Bottom)
        {
            Top = Math.Max(area.Top, area.Bottom - ActualHeight);
        }
    }

    /// <summary>When a round ends, the clubhouse comes back up with a plink.</summary>
    private void Game_RoundEnded(object? sender, EventArgs e)
    {
        // A round that ends while the clubhouse is minimized brings it back up.
        if (WindowState == WindowState.Minimized)
        {
            WindowState = WindowState.Normal;
        }

        Activate();
        ClubhouseMotion.Plink();
    }

    // ---------- Round actions ----------

    /// <summary>Play Again.</summary>
    private void PlayAgain_Click(object? sender, RoutedEventArgs e) => PlayAgain();

    /// <summary>Plays the round over from hole one.</summary>
    /// <returns>False when there's no round, or a shot is still rolling.</returns>
    internal bool PlayAgain()
    {
        // A refused replay leaves everything as it was. BetweenShots has already posted the wait
        // message.
        if (_vm.GameVm is null || !BetweenShots())
        {
            return false;
        }

        // StartRound reads these, so the replay has the same size, but it is laid out on a new
        // course.
        _vm.HoleCount = _vm.GameVm.HoleCount;
        _vm.PlayerCount = _vm.GameVm.PlayersInRound;
        SoundEffects.Play(SoundEffects.Kind.Swing, _vm.Settings.EffectLevel);
        StartRound();
        return true;
    }

    /// <summary>Play Next Course.</summary>
    private void PlayNextCourse_Click(object? sender, RoutedEventArgs e) => PlayNextCourse();

    /// <summary>
    /// Plays the same round again on the next course's backdrop.
    /// </summary>
    internal void PlayNextCourse()
    {
        if (_vm.GameVm is null)
        {
            return;
        }

        // Read before the replay and applied only if PlayAgain went ahead, so a refused replay
        // keeps the backdrop.
        string nextBackground = _vm.Settings.NextCourseBackground;
        if (PlayAgain())
        {
            _vm.Settings.Background = nextBackground;
        }
    }

    /// <summary>The next course, by name, on the button that goes there.</summary>
    internal static void NextCourseTip(object sender, UserSettings settings)
    {
        if (sender is FrameworkElement button)
        {
            button.ToolTip =
                "A new course, in the next place along: "
                + BackdropInfo.For(settings.NextCourseBackground).Name;
        }
    }

    /// <summary>The next course, by name, on the button that goes there.</summary>
    private void PlayNextCourse_ToolTipOpening(object sender, ToolTipEventArgs e) =>
        NextCourseTip(sender, _vm.Settings);

    /// <summary>Back to the first hole, same players.</summary>
    internal void RestartCourse()
    {
        if (_vm.GameVm is null)
        {
            return;
        }

        SoundEffects.Play(SoundEffects.Kind.Swing, _vm.Settings.EffectLevel);
        _vm.GameVm.RestartRound();
        WindowState = WindowState.Minimized;
    }

    /// <summary>New Round Setup.</summary>
    private void NewRoundSetup_Click(object? sender, RoutedEventArgs e)
    {
        // Only opens the panel. Toggling an open panel would close it.
        if (_vm.Panel != ClubhousePanel.NewRound)
        {
            _vm.TogglePanel(ClubhousePanel.NewRound);
        }
    }

    #region Loading and window chrome

    private async void Window_Loaded(object sender, RoutedEventArgs e)
    {
        SoundEffects.Preload(
            SoundEffects.Kind.Plink, SoundEffects.Kind.Swing);
        _vm.Updates.Start();
        await _vm.License.RefreshAsync();
    }

    private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ButtonState == MouseButtonState.Pressed)
        {
            // DragMove only works while the left button is down, and throws otherwise.
            DragMove();
        }
    }

    private void Minimize_Click(object sender, RoutedEventArgs e)
        => WindowState = WindowState.Minimized;

    /// <summary>Minimizes the clubhouse and brings the board forward.</summary>
    private void BackToCourse_Click(object sender, RoutedEventArgs e)
    {
        WindowState = WindowState.Minimized;
        _gameWindow?.Activate();
    }

    private void Close_Click(object sender, RoutedEventArgs e)
        => Application.Current.Shutdown();

    private void RestartCourse_Click(object sender, RoutedEventArgs e) => RestartCourse();

    private void LeaveCourse_Click(object sender, RoutedEventArgs e) => LeaveCourse();

    #endregion

    #region Panels

    /// <summary>
    /// Closes the board and brings the clubhouse forward.
    /// </summary>
    internal void LeaveCourse()
    {
        if (_gameWindow is not { } ending)
        {
            return;
        }

        // Both fields are cleared first, so a pending swap can't reopen the board being closed.
        _gameWindow = null;
        _replaceGameWindow = false;
        // Let go before closing, because closing an owner closes the windows it owns, and that
        // would include the clubhouse.
        Owner = null;
        ending.Close();
        _vm.GameVm?.FinishShot();   // a ball still moving comes to rest where it was going, so the next load isn't kept waiting

        _vm.RoundLeft();
        if (WindowState == WindowState.Minimized)
        {
            WindowState = WindowState.Normal;
        }

        Activate();
    }

    /// <summary>
    /// Opens the named panel, or closes it if it's already open.
    /// </summary>
    internal void OpenPanel(ClubhousePanel panel)
    {
        _vm.TogglePanel(panel);
    }

    private void PanelButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: string tag }
            && Enum.TryParse(tag, out ClubhousePanel clicked))
        {
            // Clicking the open panel's button again asks for no panel once the round is over, and
            // otherwise toggles that panel.
            bool reopening = _vm.Panel == clicked;
            _vm.TogglePanel(reopening && _vm.GameVm is { IsRoundOver: true }
                ? ClubhousePanel.None
                : clicked);

            // Re-read the button's binding so it shows whether its panel is
            // actually open.
            if (reopening)
            {
                // The toggle button flipped its own IsChecked on the click. Re-reading the binding
                // puts back what the view model holds.
                System.Windows.Data.BindingOperations
                    .GetBindingExpression((DependencyObject)sender, ToggleButton.IsCheckedProperty)
                    ?.UpdateTarget();
            }
        }
    }

    /// <summary>Saves the current round now.</summary>
    private void SaveFirst_Click(object sender, RoutedEventArgs e) => _vm.QuickSave();

    #endregion

    #region Tee off and running the round

    /// <summary>True unless a shot is still rolling; then it asks to wait.</summary>
    private bool BetweenShots()
    {
        // With no game at all, nothing is rolling.
        if (_vm.GameVm is null || _vm.GameVm.IsBetweenShots)
        {
            return true;
        }

        _vm.SaveStatus = "Wait for the ball to stop, then tee off.";
        return false;
    }

    /// <summary>
    /// Tees the ball up on the card, swings, and carries on to the first hole.
    /// </summary>
    private void TeeOff_Click(object sender, RoutedEventArgs e)
    {
        if (_teeingOff || !BetweenShots())
        {
            return;
        }

        _teeingOff = true;
        SoundEffects.Play(SoundEffects.Kind.Swing, _vm.Settings.EffectLevel);

        // The XAML must give the ball a TransformGroup of a scale then a translation, or these
        // casts throw.
        var tee = (TransformGroup)TeeBall.RenderTransform;
        var scale = (ScaleTransform)tee.Children[0];
        var shift = (TranslateTransform)tee.Children[1];
        var half = TimeSpan.FromMilliseconds(420);
        var decelerating = new QuadraticEase { EasingMode = EasingMode.EaseOut };

        // The ball launches on the swing's strike.
        var fade = new DoubleAnimation(0, half) { EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseIn } };
        fade.Completed += (_, _) =>
        {
            // Only once the ball is gone does the round start.
            StartRound();
            foreach ((Animatable target, DependencyProperty property) in new (Animatable, DependencyProperty)[]
            {
                (shift, TranslateTransform.XProperty),
                (shift, TranslateTransform.YProperty),
                (scale, ScaleTransform.ScaleXProperty),
                (scale, ScaleTransform.ScaleYProperty),
            })
            {
                // Passing null drops each animation, so the ball returns to its resting values for
                // the next tee-off.
                target.BeginAnimation(property, null);
            }

            TeeBall.BeginAnimation(OpacityProperty, null);
            // Cleared last, once the round is under way and the ball is reset.
            _teeingOff = false;
        };
        // Every part waits for SwingStrikeAt, then over 420 ms the ball moves 70 right and 34 up
        // and shrinks to 40%.
        fade.BeginTime = SoundEffects.SwingStrikeAt;
        shift.BeginAnimation(TranslateTransform.XProperty,
            new DoubleAnimation(70, half) { BeginTime = SoundEffects.SwingStrikeAt });
        shift.BeginAnimation(TranslateTransform.YProperty,
            new DoubleAnimation(-34, half) { BeginTime = SoundEffects.SwingStrikeAt, EasingFunction = decelerating });
        scale.BeginAnimation(ScaleTransform.ScaleXProperty,
            new DoubleAnimation(0.4, half) { BeginTime = SoundEffects.SwingStrikeAt });
        scale.BeginAnimation(ScaleTransform.ScaleYProperty,
            new DoubleAnimation(0.4, half) { BeginTime = SoundEffects.SwingStrikeAt });
        TeeBall.BeginAnimation(OpacityProperty, fade);
    }

    /// <summary>
    /// Starts the round with the chosen holes and players and carries on to
    /// the first hole.
    /// </summary>
    private void StartRound()
    {
        // Checked again because this also runs at the end of the fade and from PlayAgain.
        if (!BetweenShots())
        {
            return;
        }

        var gameVm = App.Current.Services.GetRequiredService<GameViewModel>();
        gameVm.StartRound(_vm.HoleCount, _vm.PlayerCount);

        // Carry on with the board that's already open if there is one,
        // otherwise open it.
        if (_gameWindow is null)
        {
            // A board already open is kept across rounds.
            ShowGameWindow();
        }

        _vm.RoundStarted(gameVm);
        WindowState = WindowState.Minimized;
    }

    /// <summary>
    /// Opens the board for the current backdrop (dropping whichever was open
    /// first, if one was).
    /// </summary>
    /// <remarks>
    /// The clubhouse is owned by the board, and closing an owner closes the
    /// windows it owns, so the new board takes over ownership before the old
    /// one closes.
    /// </remarks>
    private void ShowGameWindow()
    {
        GameWindow? replacing = _gameWindow;
        _gameWindow = new GameWindow();
        _gameWindow.Show();
        Owner = _gameWindow; // Keeps the clubhouse on top of the board.
        replacing?.Close();
        Activate();
    }

    /// <summary>
    /// Switches the board between opaque and transparent as the backdrop
    /// calls for it.
    /// </summary>
    private void Settings_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(UserSettings.Background)
            || _gameWindow is null)
        {
            return;
        }

        // Only a change between opaque and transparent calls for a new window.
        if (_gameWindow.AllowsTransparency == GameWindow.IsTransparencyFor(_vm.Settings.Background))
        {
            return;
        }

        // The swap waits for the ball to stop; the next IsBetweenShots change retries it.
        _replaceGameWindow = true;
        ReplaceGameWindowIfReady();
    }

    /// <summary>
    /// A pending board swap waits until the ball has stopped.
    /// </summary>
    private void Game_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(GameViewModel.IsBetweenShots))
        {
            ReplaceGameWindowIfReady();
        }
    }

    /// <summary>Swaps the board when a swap is pending and no shot is rolling.</summary>
    private void ReplaceGameWindowIfReady()
    {
        // With no game, the swap stays pending.
        if (!_replaceGameWindow || _vm.GameVm is not { IsBetweenShots: true })
        {
            return;
        }

        // Cleared before the swap, so it happens once.
        _replaceGameWindow = false;
        ShowGameWindow();
    }

    private void LoadRound_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { DataContext: SavedRound saved })
        {
            return;
        }

        var gameVm = App.Current.Services.GetRequiredService<GameViewModel>();
        if (_vm.LoadRound(saved, gameVm))
        {
            RoundLoaded(gameVm);
        }
    }

    private void LoadScores_Click(object sender, RoutedEventArgs e)
    {
        var gameVm = App.Current.Services.GetRequiredService<GameViewModel>();
        if (_vm.LoadScores(gameVm))
        {
            RoundLoaded(gameVm);
        }
    }

    private void DeclineScores_Click(object sender, RoutedEventArgs e)
        => _vm.ClearScoresOffer();

    private void ResetSettings_Click(object sender, RoutedEventArgs e)
        => _vm.ResetSettings();

    /// <summary>Opens the update page.</summary>
    private void UpdatePage_Click(object sender, RoutedEventArgs e)
        => _vm.Updates.OpenPage();

    private async void SendLogs_Click(object sender, RoutedEventArgs e)
        => await _vm.SendLogsAsync();

    private void OpenLogFolder_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Creates the folder if it isn't there yet, so the file browser has a folder to open.
            Directory.CreateDirectory(AppLog.Folder);
            // Only the process handle is released; the browser window stays open.
            Process.Start("explorer.exe", AppLog.Folder)?.Dispose();
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or IOException or UnauthorizedAccessException)
        {
            AppLog.Warn($"Couldn't open the log folder: {ex.Message}");
        }
    }

    /// <summary>The license, third-party notices, guide and privacy policy.</summary>
    private void License_Click(object sender, RoutedEventArgs e)
        => OpenFileOrPage("LICENSE.txt", "https://golfmaker.example/islandgolf/license/");

    private void Notices_Click(object sender, RoutedEventArgs e)
        => OpenFileOrPage("ThirdPartyNotices.txt", "https://golfmaker.example/islandgolf/");

    private void Guide_Click(object sender, RoutedEventArgs e)
        => OpenFileOrPage(null, "https://golfmaker.example/islandgolf/guide/");

    private void Privacy_Click(object sender, RoutedEventArgs e)
        => OpenFileOrPage(null, "https://golfmaker.example/islandgolf/privacy/");

    /// <summary>Opens the bundled copy of a text, or the page holding it.</summary>
    /// <remarks>
    /// Without the bundled file, the page shows the same words.
    /// </remarks>
    private static void OpenFileOrPage(string? file, string page)
    {
        string? path = file is null ? null : System.IO.Path.Combine(AppContext.BaseDirectory, file);
        string target = path is not null && System.IO.File.Exists(path) ? path : page;
        try
        {
            // Shell execution opens the file or the link in its default program. The using
            // disposes the returned handle.
            using var open = Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            AppLog.Warn($"Couldn't open {file ?? page}: {ex.Message}");
        }
    }

    /// <summary>Check for updates again while there isn't one; the page once there is.</summary>
    private void UpdateAction_Click(object sender, RoutedEventArgs e)
    {
        if (_vm.Updates.IsAvailable)
        {
            _vm.Updates.OpenPage();
        }
        else
        {
            _vm.Updates.CheckAsync(true);
        }
    }

    /// <summary>Open the resumed round's board, same as starting a new one.</summary>
    private void RoundLoaded(GameViewModel gameVm)
    {
        if (_gameWindow is null)
        {
            ShowGameWindow();
        }

        _vm.RoundStarted(gameVm);
        WindowState = WindowState.Minimized;
    }

    private void DeleteRound_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { DataContext: SavedRound saved })
        {
            return;
        }

        _vm.DeleteRound(saved);
    }

    private async void Buy_Click(object sender, RoutedEventArgs e)
    {
        PurchaseOutcome outcome = await _vm.License.PurchaseAsync(this);
        switch (outcome)
        {
            // A cancelled purchase says nothing. Every other outcome short of a purchase shows the
            // failure.
            case PurchaseOutcome.Purchased:
                _ = System.Windows.MessageBox.Show(
                    "Thanks for buying Island Golf! All 18 holes are unlocked.",
                    "Island Golf");
                break;

            case not PurchaseOutcome.Cancelled:
                _ = System.Windows.MessageBox.Show(
                    "The Microsoft Store couldn't complete the purchase right now. Please try again later.",
                    "Island Golf");
                break;
        }
    }

    #endregion

    #region Round setup

    /// <summary>Turns a screen on or off for the round.</summary>
    private void ScreenChoice_Click(object sender, MouseButtonEventArgs e)
    {
        if (sender is not FrameworkElement { DataContext: ScreenChoice screen })
        {
            return;
        }

        // Only plink when the choice actually changed.
        bool was = screen.IsSelected;
        _vm.ToggleScreen(screen);
        if (screen.IsSelected != was)
        {
            ClubhouseMotion.Plink();
        }
    }

    /// <summary>
    /// Adds a golfer to the round setup, with a plink.
    /// </summary>
    private void AddGolfer_Click(object sender, RoutedEventArgs e)
    {
        _vm.AddGolfer();
        ClubhouseMotion.Plink();
    }

    /// <summary>Removes a golfer from the round setup.</summary>
    private void RemoveGolfer_Click(object sender, RoutedEventArgs e) => _vm.RemoveGolfer();

    /// <summary>
    /// Scrolls the backdrop buttons sideways with the mouse wheel instead of
    /// bouncing the panel up and down, and passes the wheel along once the
    /// ends are reached.
    /// </summary>
    private void ScrollBackdrops(object sender, MouseWheelEventArgs e)
    {
        if (sender is not ScrollViewer strip)
        {
            return;
        }

        // Marked handled even at an end. The parent then gets a fresh event instead.
        e.Handled = true;  // The panel's own scroller never sees it, not even at an end.
        // A positive delta scrolls left: at the left end going left, or at the right end going
        // right, the wheel goes on to the parent.
        if (e.Delta > 0 ? strip.HorizontalOffset <= 0 : strip.HorizontalOffset >= strip.ScrollableWidth)
        {
            // At either end, the wheel goes on to the parent.
            if (strip.Parent is UIElement panel)
            {
                panel.RaiseEvent(new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = UIElement.MouseWheelEvent,
                    Source = strip,
                });
            }
            return;
        }

        // Each delta unit scrolls 0.6, so one notch of 120 moves 72 units.
        strip.ScrollToHorizontalOffset(strip.HorizontalOffset - e.Delta * 0.6);
    }

    /// <summary>Opens the color popup for the player whose swatch was clicked.</summary>
    private void PlayerColor_Click(object sender, MouseButtonEventArgs e)
    {
        if (sender is not FrameworkElement { DataContext: Player player })
        {
            return;
        }

        _choosingColorFor = player;
        // The palette is set once and kept for every later opening.
        ColorChoices.ItemsSource ??= Player.Palette;
        ColorPopup.PlacementTarget = sender as UIElement;
        ColorPopup.IsOpen = true;
        e.Handled = true; // Not a click on the panel itself.
    }

    /// <summary>Picks a color for the player the popup is open for.</summary>
    private void ColorChoice_Click(object sender, MouseButtonEventArgs e)
    {
        if (_choosingColorFor is not null && sender is FrameworkElement { DataContext: Color color })
        {
            _choosingColorFor.Color = color;
            ClubhouseMotion.Plink();
        }

        // The popup closes even when the click carried no colour.
        ColorPopup.IsOpen = false;
        e.Handled = true;
    }

    #endregion
}

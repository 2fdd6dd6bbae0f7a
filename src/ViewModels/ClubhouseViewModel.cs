using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using BravoTra.Diagnostics;
using IslandGolf.Models;
using IslandGolf.Services;

namespace IslandGolf.ViewModels;

/// <summary>
/// Everything the Clubhouse needs to lay a round out on screen: the background,
/// the illustrations and card colours that go with it, the caddy's line for it,
/// every setting that outlives a single game, and the state of whatever round is
/// underway.
/// </summary>
public partial class ClubhouseViewModel : ObservableObject {
    public const double ScreenDiagramWidth = 260d;
    public const double ScreenDiagramHeight = 64d;

    public StoreLicense License { get; }
    public UserSettings Settings { get; }
    public IReadOnlyList<GolferSlot> Golfers { get; }
    public UpdateCheck Updates { get; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsRoundInPlay))]
    private GameViewModel? _gameVm;

    /// <summary>Whether the Back-office's crash-report switch is on.</summary>
    public bool SendCrashReports {
        get => CrashReporter.AutoSend == true;
        set {
            if (SendCrashReports == value) return;
            CrashReporter.AutoSend = value;
            OnPropertyChanged(nameof(SendCrashReports));
        }
    }

    [ObservableProperty]
    private string _sendLogsText = "Send us the game's recent log with a note about what happened, and we'll take a look.";

    /// <summary>Sends the recent logs and shows how it went.</summary>
    internal async Task SendLogsAsync() {
        var (outcome, number) = await CrashReporter.SendLogsAsync();
        SendLogsText = outcome switch {
            SendLogsOutcome.Sent => $"Thanks! Your logs were sent (report #{number}).",
            SendLogsOutcome.Failed => "Your logs couldn't be sent right now. Open the log folder and email them to help@golfgame.example, or try again later.",
            _ => SendLogsText,
        };
        OnPropertyChanged(nameof(SendCrashReports));
    }

    [ObservableProperty] private ClubhousePanel _panel = ClubhousePanel.NewRound;
    [ObservableProperty] private int _holeCount = 9;
    [ObservableProperty] private int _playerCount = 1;
    [ObservableProperty] private int _playersInRound = 1;
    [ObservableProperty] private string _saveStatus = "";
    public ObservableCollection<SavedRound> SavedRounds { get; } = [];
    [ObservableProperty] private List<ScreenChoice> _screens = [];
    [ObservableProperty] private ClubhouseTheme _theme;
    [ObservableProperty] private string _caddySays;
    [ObservableProperty] private SavedRound? _scoresOnlyOffer;
    private RoundFile? _scoresOnlyRound;
    private readonly Random _quipRandom = new();

    public ClubhouseViewModel(StoreLicense license, UserSettings settings, UpdateCheck updates, GameViewModel game) {
        License = license;
        Settings = settings;
        Updates = updates;
        Golfers = game.Players.Select((player, seat) => new GolferSlot(player, seat)).ToList();
        UpdateGolfers();
        RefreshScreens();
        _theme = ClubhouseTheme.For(settings.Background);
        _caddySays = NextQuip();
        settings.PropertyChanged += (_, e) => {
            if (e.PropertyName != nameof(UserSettings.Background)) return;
            Theme = ClubhouseTheme.For(Settings.Background);
            CaddySays = NextQuip();
        };

        // The caddy changes their mind now and then, but only while there's no round.
        var mind = new DispatcherTimer { Interval = TimeSpan.FromSeconds(9) };
        mind.Tick += (_, _) => { if (GameVm is null) CaddySays = NextQuip(); };
        mind.Start();
    }

    private string NextQuip() {
        var others = ClubhouseTheme.QuipsFor(Settings.Background).Where(q => q != CaddySays).ToList();
        return others[_quipRandom.Next(others.Count)];
    }

    /// <summary>Re-checks every golfer panel against the current count.</summary>
    private void UpdateGolfers() {
        foreach (var golfer in Golfers)
            golfer.Update(PlayerCount);
    }

    partial void OnPlayerCountChanged(int value) => UpdateGolfers();

    /// <summary>The back-office's "Reset settings" button.</summary>
    internal void ResetSettings() {
        Settings.ResetToDefaults();
        foreach (var golfer in Golfers)
            golfer.Player.IsComputer = false;
    }

    internal void AddGolfer() => PlayerCount = Math.Min(PlayerCount + 1, Golfers.Count);
    internal void RemoveGolfer() => PlayerCount = Math.Max(PlayerCount - 1, 1);

    internal void TogglePanel(ClubhousePanel panel) {
        // Closing every panel falls back to the new-round card unless a finished round is up.
        Panel = panel == ClubhousePanel.None && GameVm?.IsRoundOver is not true ? ClubhousePanel.NewRound : panel;
        switch (Panel) {
            case ClubhousePanel.NewRound:
                RefreshScreens();
                SaveStatus = "";
                break;
            case ClubhousePanel.Load:
                SaveStatus = "";
                ClearScoresOffer();
                RefreshSavedRounds();
                break;
        }
    }

    internal void RoundStarted(GameViewModel gameVm) {
        GameVm = gameVm;
        PlayersInRound = PlayerCount;
        TogglePanel(ClubhousePanel.NewRound);
    }

    /// <summary>
    /// Forgetting the game is what puts the splash back into setup mode.
    /// </summary>
    internal void RoundLeft() {
        GameVm = null;
        SaveStatus = "";
        if (Panel != ClubhousePanel.NewRound) TogglePanel(ClubhousePanel.NewRound);
    }

    /// <summary>
    /// Whether there's a round to leave: one exists and its game is still underway.
    /// </summary>
    public bool IsRoundInPlay => GameVm is { IsRoundOver: false };

    partial void OnGameVmChanged(GameViewModel? oldValue, GameViewModel? newValue) {
        if (oldValue is not null) oldValue.PropertyChanged -= GameVm_PropertyChanged;
        if (newValue is not null) newValue.PropertyChanged += GameVm_PropertyChanged;
    }

    /// <summary>Keeps IsRoundInPlay current and closes the new-round card once the round is over.</summary>
    private void GameVm_PropertyChanged(object? sender, PropertyChangedEventArgs e) {
        if (e.PropertyName != nameof(GameViewModel.IsRoundOver)) return;
        OnPropertyChanged(nameof(IsRoundInPlay));
        if (GameVm is { IsRoundOver: true } && Panel == ClubhousePanel.NewRound)
            TogglePanel(ClubhousePanel.None);
    }

    /// <summary>
    /// Saves straight away under a free name taken from the current time. A ball in
    /// the air doesn't save - wait for it to stop. Returns the status line to show.
    /// </summary>
    internal string QuickSave() {
        if (GameVm is not { } game) return SaveStatus = "";
        if (!game.IsBetweenShots) return SaveStatus = "Wait for the ball to stop, then save.";
        string name = RoundStore.FreeName($"Round of {DateTime.Now:MMM d, h:mm tt}");
        AppLog.Info("Saving the round as " + name);
        return SaveStatus = RoundStore.Save(game.SaveRound(name, PlayersInRound))
            ? $"Saved as \"{name}\"."
            : "The round couldn't be saved - the disk may be full or read-only.";
    }

    /// <summary>
    /// Restores <paramref name="saved"/> into <paramref name="gameVm"/>; true when the
    /// game actually changed, false otherwise.
    /// </summary>
    internal bool LoadRound(SavedRound saved, GameViewModel gameVm) {
        ClearScoresOffer();
        if (!gameVm.IsBetweenShots) {
            SaveStatus = "Wait for the ball to stop, then load.";
            return false;
        }
        if (RoundStore.Read(saved.Path) is not { } file) {
            SaveStatus = $"\"{saved.Name}\" couldn't be read - the file is missing or damaged.";
            RefreshSavedRounds();                                  // and drop the dead row rather than offer it again
            return false;
        }
        if (!GameViewModel.FitsScreens(file)) {
            // Course geometry can't be played on these screens, but the people and
            // scores still carry over on a fresh course.
            SaveStatus = $"\"{file.Name}\" was played on other screens ({file.WindowWidth:0} × {file.WindowHeight:0}), so its course can't be laid out here. Carry on with its players and scores on a new course? The hole in play starts again from the tee.";
            ScoresOnlyOffer = saved;
            _scoresOnlyRound = file;
            return false;
        }
        gameVm.LoadRound(file);
        RoundLoaded(file);
        return true;
    }

    /// <summary>
    /// Second half of the scores-only restore: carries the offered round's players and
    /// scores onto a new course. Same shape as <see cref="LoadRound"/>.
    /// </summary>
    internal bool LoadScores(GameViewModel gameVm) {
        if (_scoresOnlyRound is not { } file) return false;
        if (!gameVm.IsBetweenShots) {
            SaveStatus = "Wait for the ball to stop, then load.";
            return false;
        }
        string? error = gameVm.LoadScores(file);
        if (error is not null) {
            ClearScoresOffer();
            SaveStatus = error;
            return false;
        }
        RoundLoaded(file);
        return true;
    }

    internal void ClearScoresOffer() {
        ScoresOnlyOffer = null;
        _scoresOnlyRound = null;
        SaveStatus = "";
    }

    /// <summary>
    /// Keeps the splash's own choices in line with the round just restored.
    /// </summary>
    private void RoundLoaded(RoundFile round) {
        ClearScoresOffer();
        HoleCount = round.Holes.Length;
        PlayerCount = Math.Clamp(round.PlayersInRound, 1, 4);
    }

    internal void DeleteRound(SavedRound saved) {
        RoundStore.Delete(saved.Path);
        RefreshSavedRounds();
        ClearScoresOffer();
    }

    private void RefreshSavedRounds() {
        SavedRounds.Clear();
        foreach (var (path, header) in RoundStore.List()) {
            SavedRounds.Add(new SavedRound {
                Path = path,
                Name = header.Name ?? "",
                SavedAt = header.SavedAt,
                Progress = header.HoleCount == 2
                    ? "Competition · " + (header.ActiveHole == 0 ? "closest to the pin" : "longest drive")
                    : $"Hole {Math.Clamp(header.ActiveHole, 0, header.HoleCount - 1) + 1} of {header.HoleCount}",
                Players = string.Join(", ", (header.PlayerNames ?? []).Take(Math.Clamp(header.PlayersInRound, 1, 4))),
            });
        }
    }

    /// <summary>
    /// Lays every monitor out onto the picker diagram. The diagram is centred in its
    /// box as a whole, so whatever space the monitors leave over goes evenly to either
    /// side. With nothing chosen yet, every screen counts as chosen.
    /// </summary>
    internal void RefreshScreens() {
        var all = Screen.AllScreens.OrderBy(s => s.Bounds.X).ThenBy(s => s.Bounds.Y).ToList();
        var chosen = Settings.Screens.Where(name => all.Any(s => s.DeviceName == name)).ToHashSet();
        double left = all.Min(s => s.Bounds.Left);
        double top = all.Min(s => s.Bounds.Top);
        double width = all.Max(s => s.Bounds.Right) - left, height = all.Max(s => s.Bounds.Bottom) - top;
        double scale = Math.Min(ScreenDiagramWidth / width, ScreenDiagramHeight / height), offsetX = (ScreenDiagramWidth - width * scale) / 2, offsetY = (ScreenDiagramHeight - height * scale) / 2;
        Screens = all.Select((s, i) => new ScreenChoice {
            DeviceName = s.DeviceName,
            Number = i + 1,
            Resolution = $"{s.Bounds.Width} × {s.Bounds.Height}",
            IsPrimary = s.Primary,
            X = offsetX + (s.Bounds.Left - left) * scale + 2, Y = offsetY + (s.Bounds.Top - top) * scale + 2,
            W = s.Bounds.Width * scale - 4, H = s.Bounds.Height * scale - 4,
            IsSelected = chosen.Count == 0 || chosen.Contains(s.DeviceName),
        }).ToList();
    }

    internal void ToggleScreen(ScreenChoice screen) {
        if (screen.IsSelected && Screens.Count(s => s.IsSelected) == 1) return;   // the game needs at least one
        screen.IsSelected = !screen.IsSelected;
        Settings.SetScreens(Screens.All(s => s.IsSelected) ? [] : Screens.Where(s => s.IsSelected).Select(s => s.DeviceName).ToArray());
    }
}

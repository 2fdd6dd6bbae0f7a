using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using BravoTra.Diagnostics;
using IslandGolf.Models;
using IslandGolf.Services;

namespace IslandGolf.ViewModels;

/// <summary>
/// The game's rules: the round and its course, whose turn it is, the club and the swing, where a shot
/// goes and what it lands on, the scores, the computer golfers, saving and loading, and where the board
/// sits on the chosen screens. One instance for the game's life, shared by the clubhouse, the board and
/// the score card.
/// </summary>
/// <remarks>
/// A round is played hole by hole, one golfer at a time, in seat order: each plays the hole from the tee
/// until the ball drops (or a computer golfer picks it up), then the next golfer tees off; once every
/// golfer is through, the next hole. A shot is <see cref="ApplySwingData"/> when the swing is struck and
/// <see cref="FinishShot"/> when the board's ball has come to rest. An unpaid game plays the first
/// <see cref="TrialHoles"/> holes and then stands still (<see cref="IsTrialOver"/>) until the full game
/// is owned.
/// </remarks>
public partial class GameViewModel : ObservableObject
{
    /// <summary>How many holes the free trial plays before the full game has to be bought.</summary>
    public const int TrialHoles = 3;

    /// <summary>How many golfers a round can have: the seats on the card.</summary>
    private const int Seats = 4;

    /// <summary>
    /// One generator for the game's life: the course layout and the holes' winds both draw from it.
    /// </summary>
    private readonly Random _random = new();

    public UserSettings Settings { get; }
    public StoreLicense License { get; }

    /// <summary>Plays a sound the board cues at the moment it happens, at the effects' volume.</summary>
    public static Action<SoundEffects.Kind>? OnSound { get; set; }

    /// <summary>The four seats, made once: the clubhouse keeps these very objects.</summary>
    public IReadOnlyList<Player> Players { get; }

    /// <summary>The course of the round in play; null before the first round.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HoleCount))]
    public partial Course? Course { get; private set; }

    /// <summary>How many holes the round has: 2 (the competition), 9 or 18.</summary>
    public int HoleCount => Course?.HoleList.Count ?? 0;

    /// <summary>How many of the four seats play the round.</summary>
    [ObservableProperty] public partial int PlayersInRound { get; private set; } = 1;

    /// <summary>Counts every round started, restarted or loaded, so a shot from an earlier one can be told apart.</summary>
    public int RoundNumber { get; private set; }

    /// <summary>True once every golfer has played the last hole.</summary>
    [ObservableProperty] public partial bool IsRoundOver { get; private set; }

    /// <summary>
    /// The round stands at a hole past the free trial and the full game isn't owned: no shot can be
    /// played (there is no club and no computer turn) until <see cref="StoreLicense.IsFull"/> turns true.
    /// </summary>
    [ObservableProperty] public partial bool IsTrialOver { get; private set; }

    /// <summary>A new round replaced the one before: started, restarted, loaded or carried onto a new course.</summary>
    public event EventHandler? RoundChanged;

    /// <summary>The last golfer finished the last hole.</summary>
    public event EventHandler? RoundEnded;

    /// <summary>The hole being played, and its index in the round.</summary>
    [ObservableProperty] public partial Hole? ActiveHole { get; private set; }
    [ObservableProperty] public partial int HoleIndex { get; private set; }

    /// <summary>A hole lit up from the score card; the camera goes there instead.</summary>
    [ObservableProperty] public partial Hole? HighlightedHole { get; private set; }

    // Whose turn it is, by seat.
    private int _seat;

    // How many pixels of the course make a yard, worked out from the course's own lengths.
    private double _pixelsPerYard = 2.5;

    // A hole's nominal length, by par and contest, that the course's lengths are measured against.
    private static double NominalYards(Hole hole) => hole.Contest switch
    {
        Contest.ClosestToPin => 75,
        Contest.LongestDrive => 440,
        _ => hole.Par switch { <= 3 => 180, 4 => 370, _ => 520 },
    };

    // Keeps the players' settings from being written once per property while a round is loaded.
    private bool _settingPlayers;

    public GameViewModel(UserSettings settings, StoreLicense license)
    {
        Settings = settings;
        License = license;
        // Each sound reads the effect level when it plays, so a volume change applies to the next
        // sound without repointing the hook.
        OnSound = kind => SoundEffects.Play(kind, Settings.EffectLevel);

        // The saved lists may hold fewer than four entries. A missing name becomes "Player n", a
        // missing colour becomes the seat's own, and a missing computer flag is false. With two
        // names saved, seats three and four read "Player 3" and "Player 4".
        Players = Enumerable.Range(0, Seats).Select(seat => new Player
        {
            Name = seat < settings.PlayerNames.Count ? settings.PlayerNames[seat] : $"Player {seat + 1}",
            Color = ColorOf(seat < settings.PlayerColors.Count ? settings.PlayerColors[seat] : null, seat),
            IsComputer = seat < settings.PlayerComputers.Count && settings.PlayerComputers[seat],
        }).ToList();
        // Subscribed only after the seats are built, so the initial values write nothing back to
        // the settings.
        foreach (var player in Players)
            player.PropertyChanged += Player_PropertyChanged;

        PlaceOn(Measure(settings.Screens));
        // Hooked last, once the seats exist, because both handlers reach into the seats and the
        // course.
        settings.PropertyChanged += Settings_PropertyChanged;
        license.PropertyChanged += License_PropertyChanged;
    }

    /// <summary>A stored colour, or the seat's own when there is none or it can't be read.</summary>
    private static Color ColorOf(string? text, int seat)
    {
        try
        {
            // Text that isn't a colour throws FormatException, and only that is caught. Both it
            // and a result that isn't a Color fall through to the seat's own colour.
            if (!string.IsNullOrEmpty(text) && ColorConverter.ConvertFromString(text) is Color color)
                return color;
        }
        catch (FormatException)
        {
        }

        // The seat is always 0 to 3 here, one per entry of the defaults.
        return Player.DefaultColors[seat];
    }

    /// <summary>A change to a golfer is kept in the settings; a golfer handed to the computer may take the turn.</summary>
    private void Player_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Other changes, such as IsSelected from marking the turn, never write the settings.
        if (e.PropertyName is not (nameof(Player.Name) or nameof(Player.Color) or nameof(Player.IsComputer)))
            return;
        // While a round is loaded, each seat changes three properties. This flag holds those
        // writes back for the single save at the end.
        if (!_settingPlayers)
            SavePlayers();
        // This still runs while a round loads, so a seat handed to the computer takes its turn.
        if (e.PropertyName == nameof(Player.IsComputer))
            UpdateTurn();
    }

    /// <summary>
    /// Colours are kept as text, in the form ColorOf reads back.
    /// </summary>
    private void SavePlayers() => Settings.SetPlayers(
        Players.Select(p => p.Name).ToArray(),
        Players.Select(p => p.Color.ToString()).ToArray(),
        Players.Select(p => p.IsComputer).ToArray());

    /// <summary>Sets the golfers from a saved round, in place, and keeps them in the settings once.</summary>
    private void SetPlayers(RoundFile file)
    {
        _settingPlayers = true;
        for (int seat = 0; seat < Seats; seat++)
        {
            // A name missing from the file leaves the seat's current name. A missing colour or
            // computer flag is reset instead. PlayerComputers itself may be null.
            if (seat < file.PlayerNames.Length)
                Players[seat].Name = file.PlayerNames[seat];
            Players[seat].Color = ColorOf(seat < file.PlayerColors.Length ? file.PlayerColors[seat] : null, seat);
            Players[seat].IsComputer = file.PlayerComputers is { } computers && seat < computers.Length && computers[seat];
        }
        // Cleared before the one save, so later edits are kept again.
        _settingPlayers = false;
        SavePlayers();
    }

    private void Settings_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            // A new backdrop brings its own air to every hole, and its own scenery.
            case nameof(UserSettings.Background):
                // Before the first round there is no course, and the loop runs over nothing.
                foreach (var hole in Course?.HoleList ?? [])
                    hole.Air = Hole.AirFor(Settings.Background);
                PlaceScenery();
                break;
            // The settings were reset: the console goes back where it started.
            case nameof(UserSettings.ConsolePin):
                PlaceGauge();
                break;
        }
    }

    /// <summary>The full game bought: a round held at the end of the trial plays on.</summary>
    private void License_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(StoreLicense.IsFull))
            UpdateTurn();
    }

    // ---------- Rounds ----------

    /// <summary>
    /// A new round on a new course over the chosen screens: 9 or 18 holes, or the 2 of the competition
    /// (closest to the pin, then longest drive), for the first <paramref name="playerCount"/> golfers.
    /// </summary>
    public void StartRound(int holeCount, int playerCount)
    {
        // Measured afresh each round, so screens chosen since the last round take effect.
        var layout = Measure(Settings.Screens);
        PlaceOn(layout);
        Course course;
        try
        {
            // When the course can't be laid out, this returns before anything is touched, and the
            // round in play goes on as it was.
            course = new Course(PlayArea, KeepOut(), holeCount, _random);
        }
        catch (InvalidOperationException ex)
        {
            AppLog.Warn($"No course could be laid out: {ex.Message}");
            return;
        }

        AppLog.Info($"A round of {holeCount} holes for {playerCount} on {string.Join(", ", layout.Screens)}");
        // One wind per hole, matched by index.
        var winds = Wind.ForCourse(course.HoleList.Count, _random);
        for (int i = 0; i < course.HoleList.Count; i++)
            course.HoleList[i].Wind = winds[i];
        // Kept to 1 to 4: a count of 0 plays 1 golfer, and 7 plays 4.
        PlayersInRound = Math.Clamp(playerCount, 1, Seats);
        Begin(course, 0, 0);
    }

    /// <summary>Back to the first hole, same course, same golfers; the scores are wiped.</summary>
    public void RestartRound()
    {
        if (Course is not { } course)
            return;
        foreach (var hole in course.HoleList)
        {
            // Scores and results go, but the course, its winds and its golfers stay.
            hole.SetScores([]);
            hole.SetResults([]);
        }
        Begin(course, 0, 0);
    }

    /// <summary>
    /// Puts a course into play at a hole and seat, with the ball on that hole's tee - or, for a round
    /// that was already over, with nobody's turn.
    /// </summary>
    private void Begin(Course course, int holeIndex, int seat, bool over = false)
    {
        // The course goes in first because SetHole and the clamp on HoleCount read it. The course
        // needs at least one hole: with none, the upper bound is -1 and Math.Clamp throws.
        SetCourse(course);
        _seat = Math.Clamp(seat, 0, PlayersInRound - 1);
        SetHole(Math.Clamp(holeIndex, 0, HoleCount - 1));
        if (over)
            EndRound();
        else
            StartTurn();
        // Run last, so UpdateTurn sees the hole, the seat and whether the round is over.
        StartRoundAfresh();
    }

    /// <summary>The course changes hands: its air, its measure, its scenery, no highlight.</summary>
    private void SetCourse(Course course)
    {
        if (HighlightedHole is { } lit)
            lit.IsHighlighted = false;
        HighlightedHole = null;
        if (ActiveHole is { } was)
            was.IsActive = false;
        foreach (var hole in course.HoleList)
            hole.Air = Hole.AirFor(Settings.Background);
        // Worked out from the lengths the holes already hold, before UpdateStatistics turns them
        // into yards. A par 3 of 450 pixels and a par 4 of 925 make 1375 / (180 + 370) = 2.5
        // pixels a yard.
        _pixelsPerYard = course.HoleList.Sum(h => h.TeeToPinDistance) / course.HoleList.Sum(NominalYards);
        Course = course;
        // Needs Course set, since it walks Course.HoleList.
        UpdateStatistics();
        PlaceScenery();
    }

    /// <summary>What every new, restarted or loaded round shares: a fresh number, a ball at rest, the news.</summary>
    private void StartRoundAfresh()
    {
        // Bumped before RoundChanged fires, so listeners see the new number.
        RoundNumber++;
        Meter.Reset();
        // Set before UpdateTurn, whose PrepareShot branch only runs between shots.
        IsBetweenShots = true;
        UpdateTurn();
        RoundChanged?.Invoke(this, EventArgs.Empty);
        // A loaded round that was already over gets RoundEnded as well, after RoundChanged.
        if (IsRoundOver)
            RoundEnded?.Invoke(this, EventArgs.Empty);
    }

    private void SetHole(int index)
    {
        if (ActiveHole is { } was)
            was.IsActive = false;
        HoleIndex = index;
        ActiveHole = Course!.HoleList[index];
        ActiveHole.IsActive = true;
        // Any hole being set means a round in play. For a round loaded as over, Begin calls
        // EndRound after this.
        IsRoundOver = false;
    }

    /// <summary>The golfer in the seat tees off: no strokes yet, the ball on the tee, a club and an aim.</summary>
    private void StartTurn()
    {
        SelectSeat();
        Strokes = 0;
        var tee = ActiveHole!.TeeSpot;
        CurrentX = tee.X;
        CurrentY = tee.Y;
        PrepareShot();
    }

    /// <summary>The turn is over: the next golfer, or the next hole, or the end of the round.</summary>
    private void NextTurn()
    {
        // Past the last golfer, play moves to seat 0 on the next hole. With three golfers on hole
        // 2, seat 2 finishing brings seat 0 to hole 3.
        if (++_seat < PlayersInRound)
        {
            StartTurn();
            return;
        }

        // Reset before the round ends too, so a finished round rests at seat 0.
        _seat = 0;
        if (HoleIndex + 1 < HoleCount)
        {
            SetHole(HoleIndex + 1);
            StartTurn();
            return;
        }

        AppLog.Info("The round is over");
        EndRound();
    }

    /// <summary>Nobody's turn any more: the round is over.</summary>
    private void EndRound()
    {
        IsRoundOver = true;
        SelectedClub = null;
        foreach (var player in Players)
            player.IsSelected = false;
    }

    /// <summary>Marks the golfer whose turn it is.</summary>
    private void SelectSeat()
    {
        // All four seats are updated, so those left out of the round are never marked.
        for (int seat = 0; seat < Seats; seat++)
            Players[seat].IsSelected = seat == _seat;
    }

    /// <summary>
    /// Whether the round stands past the free trial in a game that isn't bought: the one rule every shot,
    /// pick-up and club checks.
    /// </summary>
    private bool TrialStops => Course is not null && !IsRoundOver && HoleIndex >= TrialHoles && !License.IsFull;

    /// <summary>
    /// Brings the trial's stop and the computer's turn up to date: a round past the trial has no club;
    /// one the purchase has just freed gets its club and aim back.
    /// </summary>
    private void UpdateTurn()
    {
        // Whether play was stopped before this update. Only a round that has just been freed, with
        // no ball moving, gets its club back.
        bool held = IsTrialOver;
        // The stop holds from hole index TrialHoles on. Indices 0 to 2 play, the fourth hole
        // stands still, and a finished round never stops.
        IsTrialOver = TrialStops;
        if (IsTrialOver)
            SelectedClub = null;
        else if (held && IsBetweenShots)
            PrepareShot();
        // _seat is always within the four seats, because Begin clamps it and NextTurn resets it.
        IsComputerTurn = Course is not null && !IsRoundOver && !IsTrialOver && Players[_seat].IsComputer;
    }

    // ---------- Holes ----------

    /// <summary>Lights a hole up from the score card, or puts the light out when it is already lit.</summary>
    public void ToggleHighlight(Hole hole)
    {
        if (HighlightedHole is { } lit)
            lit.IsHighlighted = false;
        // Clicking the lit hole again puts the light out. Clicking another hole moves the light
        // there.
        HighlightedHole = HighlightedHole == hole ? null : hole;
        if (HighlightedHole is { } now)
            now.IsHighlighted = true;
    }

    /// <summary>
    /// Measures every hole again from where its pieces stand: its bounds, its length from the tee
    /// through the route's turns to the pin, and that length in yards.
    /// </summary>
    public void UpdateStatistics()
    {
        foreach (var hole in Course?.HoleList ?? [])
        {
            // Rect.Empty adds nothing to a union, so the first piece's square becomes the bounds.
            var bounds = Rect.Empty;
            // Each piece counts as a square 2 × reach wide around its centre.
            foreach (var (at, reach) in Pieces(hole))
                bounds.Union(new Rect(at.X - reach, at.Y - reach, reach * 2, reach * 2));
            (hole.X, hole.Y, hole.W, hole.H) = (bounds.X, bounds.Y, bounds.Width, bounds.Height);

            // The route's first and last points are replaced by the tee and pin centres, so the
            // length follows those pieces wherever they now stand. Tee (0,0), a turn at (300,400)
            // and pin (300,700) give 500 + 300 = 800 pixels, which at 2.5 is 320 yards.
            var way = new List<Point> { hole.TeeLoc.GetCenterPoint() };
            way.AddRange(hole.Route.Skip(1).SkipLast(1));
            way.Add(hole.PinLoc.GetCenterPoint());
            hole.TeeToPinDistance = Math.Round(way.Zip(way.Skip(1), (a, b) => (b - a).Length).Sum());
            hole.Yards = (int)Math.Round(hole.TeeToPinDistance / _pixelsPerYard);
        }
    }

    /// <summary>How far a point is from a line of points.</summary>
    private static double DistanceToLine(IReadOnlyList<Point> line, Point p)
    {
        // An empty line is infinitely far away, and a single point is measured to directly.
        double nearest = line.Count > 0 ? (p - line[0]).Length : double.PositiveInfinity;
        for (int i = 1; i < line.Count; i++)
            nearest = Math.Min(nearest, DistanceToSegment(line[i - 1], line[i], p));
        return nearest;
    }

    private static double DistanceToSegment(Point a, Point b, Point p)
    {
        var segment = b - a;
        // t is how far along the segment the nearest point lies, kept between its ends. For
        // a(0,0), b(10,0) and p(15,5), t = 150 / 100 = 1.5, clamped to 1, giving √50 ≈ 7.07. A
        // zero-length segment counts as point a.
        double t = segment.LengthSquared > 0 ? Math.Clamp(Vector.Multiply(p - a, segment) / segment.LengthSquared, 0, 1) : 0;
        return (p - (a + segment * t)).Length;
    }
}

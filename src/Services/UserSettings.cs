using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace IslandGolf.Services;

/// <summary>
///     The player's preferences, persisted between sessions. Changing a volume unmutes that
///     level.
/// </summary>
public partial class UserSettings : ObservableObject
{
    /// <summary>
    /// Volumes are fractions from 0 to 1, and loaded values are clamped to that range.
    /// </summary>
    public const double DefaultMusicVolume = 0.05;
    public const double DefaultEffectVolume = 0.3;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(MusicLevel))]
    private double _backgroundVolume = DefaultMusicVolume;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EffectLevel))]
    private double _effectVolume = DefaultEffectVolume;

    /// <summary>
    ///     True when the background music is muted. The volume keeps its value, so unmuting
    ///     brings the same loudness back.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(MusicLevel))]
    private bool _musicMuted;

    /// <summary>
    ///     True when the sound effects are muted, for the same reason: the volume survives.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EffectLevel))]
    private bool _effectsMuted;

    /// <summary>
    ///     The volume the background music actually plays at - 0 when it is muted.
    /// </summary>
    public double MusicLevel => MusicMuted ? 0 : BackgroundVolume;

    /// <summary>
    ///     The volume the sound effects actually play at - 0 when they are muted.
    /// </summary>
    public double EffectLevel => EffectsMuted ? 0 : EffectVolume;

    /// <summary>
    /// These strings are what the file stores. Renaming one makes saved files fall back to
    /// DefaultBackground on load.
    /// </summary>
    public const string ClearBackground = "Clear";
    public const string OceanBackground = "Ocean";
    public const string LavaBackground = "Lava";
    public const string DesertBackground = "Desert";
    public const string NightBackground = "Night";
    public const string MoonBackground = "Moon";
    public const string SpaceBackground = "Space";
    public const string SwampBackground = "Swamp";
    public const string ArcticBackground = "Arctic";
    public const string EdenBackground = "Eden";
    public const string SkyBackground = "Sky";
    public const string RetroBackground = "Retro";
    public const string HauntedBackground = "Haunted";

    public const string DefaultBackground = OceanBackground;

    /// <summary>The computer skill levels, in order.</summary>
    public const string WeekendSkill = "Weekend";

    public const string ClubSkill = "Club";
    public const string ScratchSkill = "Scratch";
    public const string TourSkill = "Tour";

    /// <summary>Whether the scorecard is shown.</summary>
    [ObservableProperty] private bool _scoreCardShown;

    /// <summary>
    /// NotNullWhen lets the constructor use stored.ComputerSkill as non-null once this returns
    /// true.
    /// </summary>
    public static bool IsSkill([System.Diagnostics.CodeAnalysis.NotNullWhen(true)] string? name) =>
        name == WeekendSkill || name == ClubSkill || name == ScratchSkill || name == TourSkill;

    /// <summary>True when either camera setting is on.</summary>
    public bool ZoomedIn => CameraAuto || Camera;

    /// <summary>Where the scorecard was left, as a fraction of the window, where it appears again.</summary>
    public (double X, double Y)? ScoreCardSpot { get; private set; }

    public void SetScoreCardSpot((double X, double Y)? spot)
    {
        // Keep the coordinates between 0 and 1. The constructor drops a saved spot outside that
        // range.
        ScoreCardSpot = spot;
        Save();
        OnPropertyChanged(nameof(ScoreCardSpot));
    }

    /// <summary>
    /// The stored names. An unknown name loads as Small, and "ExtraLarge" loads as Large.
    /// </summary>
    public const string CompactConsoleSize = "Compact";
    public const string SmallConsole = "Small";
    public const string MediumConsole = "Medium";
    public const string LargeConsole = "Large";
    public const string DefaultConsole = SmallConsole;

    public static bool IsConsoleSize([System.Diagnostics.CodeAnalysis.NotNullWhen(true)] string? name) =>
        name == CompactConsoleSize || name == SmallConsole || name == MediumConsole || name == LargeConsole;

    /// <summary>The multiplier the console draws at, by size.</summary>
    public double ConsoleScale => ConsoleSize switch
    {
        CompactConsoleSize => 1.2,
        SmallConsole => 1.1,
        LargeConsole => 1.5,
        _ => 1.3
    };

    /// <summary>True for Compact.</summary>
    public bool CompactConsole => ConsoleSize == CompactConsoleSize;

    /// <summary>Where the console was left behind, as a fraction of the window, where it appears again.</summary>
    public (double X, double Y)? ConsolePin { get; private set; }

    /// <summary>The player names, as entered.</summary>
    public IReadOnlyList<string> PlayerNames { get; private set; } = [];

    /// <summary>The chosen colors, parallel to PlayerNames.</summary>
    public IReadOnlyList<string> PlayerColors { get; private set; } = [];

    /// <summary>Which players are computer-run, parallel to PlayerNames.</summary>
    public IReadOnlyList<bool> PlayerComputers { get; private set; } = [];

    /// <summary>
    ///     The device names last set for the display. Empty until set.
    /// </summary>
    public IReadOnlyList<string> Screens { get; private set; } = [];

    /// <summary>The course backdrops, in the order StepBackground cycles them.</summary>
    public static IReadOnlyList<string> Backgrounds { get; } =
        [OceanBackground, LavaBackground, DesertBackground, NightBackground, MoonBackground, SpaceBackground,
            SwampBackground, ArcticBackground, EdenBackground, SkyBackground, RetroBackground, HauntedBackground,
            ClearBackground];

    /// <summary>True when the name is a background that can actually be shown.</summary>
    public static bool IsBackground([System.Diagnostics.CodeAnalysis.NotNullWhen(true)] string? name) =>
        name is ClearBackground or OceanBackground or NightBackground or SpaceBackground or SwampBackground
            or RetroBackground or LavaBackground or MoonBackground or EdenBackground or DesertBackground
            or ArcticBackground or SkyBackground or HauntedBackground;

    /// <summary>Steps to the next course background, wrapping.</summary>
    public void StepBackground(int step)
    {
        // IndexOf gives -1 when Background is not in the list, and Max turns that into 0, so an
        // unknown name steps from Ocean. The double modulo keeps negative steps in range: with 13
        // backdrops, index 0 and step -1 give (-1 % 13 + 13) % 13 = 12, which is Clear.
        var index = System.Math.Max(0, Backgrounds.ToList().IndexOf(Background));
        Background = Backgrounds[((index + step) % Backgrounds.Count + Backgrounds.Count) % Backgrounds.Count];
    }

    /// <summary>The background a new course comes up on - every one but Clear, in turn.</summary>
    public string NextCourseBackground
    {
        get
        {
            var all = Backgrounds.Where(b => b != ClearBackground).ToList();
            // If Background is Clear, IndexOf gives -1, so +1 lands on index 0 (Ocean). The last
            // entry (Haunted, index 11 of 12) also wraps to Ocean.
            return all[(all.IndexOf(Background) + 1) % all.Count];
        }
    }

    /// <summary>The course background.</summary>
    [ObservableProperty] private string _background = DefaultBackground;

    /// <summary>
    ///     How good the computer players play - Scratch by default.
    /// </summary>
    [ObservableProperty] private string _computerSkill = ScratchSkill;

    [ObservableProperty] private bool _caddy = true;

    /// <summary>
    ///     Whether the camera follows the course.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZoomedIn))]
    private bool _camera = true;

    /// <summary>
    ///     Whether the camera zooms automatically.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZoomedIn))]
    private bool _cameraAuto = true;

    /// <summary>
    ///     Whether a new release is looked for when the game opens - on by default.
    /// </summary>
    [ObservableProperty]
    private bool _checkForUpdates = true;

    /// <summary>
    /// Changing the size also notifies ConsoleScale and CompactConsole. Medium falls to the 1.3
    /// default branch.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ConsoleScale), nameof(CompactConsole))]
    private string _consoleSize = SmallConsole;

    /// <summary>
    /// No change notification is raised. The list is only written out on Save.
    /// </summary>
    public void SetScreens(IReadOnlyList<string> deviceNames)
    {
        Screens = deviceNames;
        Save();
    }

    public void SetConsolePin((double X, double Y)? pin)
    {
        ConsolePin = pin;
        Save();
    }

    /// <summary>
    ///     The shape of the saved settings. Every field has a default, so a file that predates
    ///     a new setting simply takes that default - older settings files load unchanged.
    /// </summary>
    private sealed record Stored(
        double BackgroundVolume,
        double EffectVolume,
        string[]? PlayerNames = null,
        string[]? PlayerColors = null,
        string[]? Screens = null,
        string? Background = null,
        bool Caddy = true,
        bool Camera = true,
        bool[]? PlayerComputers = null,
        string? ComputerSkill = null,
        double[]? ConsolePin = null,
        string? ConsoleSize = null,
        bool MusicMuted = false,
        bool EffectsMuted = false,
        bool ScoreCardShown = false,
        double[]? ScoreCardSpot = null,
        bool CameraAuto = true,
        bool CheckForUpdates = true,
        [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)] bool CompactConsole = false);

    /// <summary>
    /// The file lives in the per-user local application data folder.
    /// </summary>
    private static readonly string FilePath = Path.Combine(
        System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "IslandGolf",
        "settings.json");

    public UserSettings()
    {
        var stored = Load();
        if (stored == null)
            return;
        // These assign the backing fields, not the properties, so no change hooks run while
        // loading. Going through the setters would unmute each loaded level and save the file once
        // per property.
        _backgroundVolume = Math.Clamp(stored.BackgroundVolume, 0, 1);
        _effectVolume = Math.Clamp(stored.EffectVolume, 0, 1);
        PlayerNames = stored.PlayerNames ?? [];
        PlayerColors = stored.PlayerColors ?? [];
        PlayerComputers = stored.PlayerComputers ?? [];
        Screens = stored.Screens ?? [];
        _background = IsBackground(stored.Background) ? stored.Background : DefaultBackground;
        _caddy = stored.Caddy;
        _camera = stored.Camera;
        _cameraAuto = stored.CameraAuto;
        _computerSkill = IsSkill(stored.ComputerSkill) ? stored.ComputerSkill : ScratchSkill;
        _musicMuted = stored.MusicMuted;
        _effectsMuted = stored.EffectsMuted;
        _scoreCardShown = stored.ScoreCardShown;
        // Save never writes CompactConsole: it always passes false, and the attribute leaves
        // defaults out of the file. So this flag is only read, and when it is true it wins over
        // ConsoleSize.
        _consoleSize = stored.CompactConsole ? CompactConsoleSize
            : IsConsoleSize(stored.ConsoleSize) ? stored.ConsoleSize
            : stored.ConsoleSize == "ExtraLarge" ? LargeConsole // an earlier ExtraLarge is Large now
            : SmallConsole;
        // Only a pair of fractions in [0, 1] is kept. A wrong length, an out-of-range value or NaN
        // fails the pattern and gives null.
        ConsolePin = stored.ConsolePin is { Length: 2 } p && p[0] is >= 0 and <= 1 && p[1] is >= 0 and <= 1
            ? (p[0], p[1])
            : null;
        _checkForUpdates = stored.CheckForUpdates;
        ScoreCardSpot = stored.ScoreCardSpot is { Length: 2 } sp && sp[0] is >= 0 and <= 1 && sp[1] is >= 0 and <= 1
            ? (sp[0], sp[1])
            : null;
    }

    private static Stored? Load()
    {
        try
        {
            // A missing file gives null, and so does a file holding a JSON null. Either way the
            // constructor keeps every default.
            return File.Exists(FilePath) ? JsonSerializer.Deserialize<Stored>(File.ReadAllText(FilePath)) : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            // The defaults stand in.
            BravoTra.Diagnostics.AppLog.Warn($"The settings couldn't be read, so the defaults are in use: {ex.Message}");
            return null;
        }
    }

    private void Save()
    {
        try
        {
            // CreateDirectory does nothing when the folder already exists. A failed write is only
            // logged, and the in-memory value stays.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.WriteAllText(FilePath,
                JsonSerializer.Serialize(new Stored(BackgroundVolume, EffectVolume, PlayerNames.ToArray(),
                    PlayerColors.ToArray(), Screens.ToArray(), Background, Caddy, Camera, PlayerComputers.ToArray(),
                    ComputerSkill, ConsolePin is { } p ? [p.X, p.Y] : null, ConsoleSize, MusicMuted, EffectsMuted,
                    ScoreCardShown, ScoreCardSpot is { } s ? [s.X, s.Y] : null, CameraAuto, CheckForUpdates)));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            BravoTra.Diagnostics.AppLog.Warn($"The settings couldn't be saved: {ex.Message}");
        }
    }

    /// <summary>Returns every setting but the players and screens to its default.</summary>
    public void ResetToDefaults()
    {
        // Every setter that changes its value saves separately, so a reset can write the file
        // several times. The players and screens survive because Save writes the current lists.
        Background = DefaultBackground;
        Caddy = true;
        Camera = true;
        CameraAuto = true;
        ConsoleSize = SmallConsole;
        BackgroundVolume = DefaultMusicVolume;
        EffectVolume = DefaultEffectVolume;
        MusicMuted = false;
        EffectsMuted = false;
        ScoreCardShown = false;
        // The null check skips a save and a notification when no spot is stored.
        if (ScoreCardSpot != null)
            SetScoreCardSpot(null);
        ComputerSkill = ScratchSkill;
        if (ConsolePin != null)
        {
            // SetConsolePin raises no change notification itself, so it is raised here.
            // SetScoreCardSpot raises its own, so it needs no extra call.
            SetConsolePin(null);
            OnPropertyChanged(nameof(ConsolePin));
        }
    }

    /// <summary>
    /// The three lists are meant to be parallel. Their lengths are not checked here or on load, and
    /// each is saved as given.
    /// </summary>
    public void SetPlayers(IReadOnlyList<string> names, IReadOnlyList<string> colors, IReadOnlyList<bool> computers)
    {
        PlayerNames = names;
        PlayerColors = colors;
        PlayerComputers = computers;
        Save();
    }

    partial void OnBackgroundVolumeChanged(double value)
    {
        // Clearing the mute runs OnMusicMutedChanged, which saves on its own. This hook runs only
        // when the value really changes, so setting the same volume while muted leaves it muted.
        if (MusicMuted)
            MusicMuted = false;
        Save();
    }

    partial void OnEffectVolumeChanged(double value)
    {
        // Same as the music volume: a real change of the effect volume clears EffectsMuted.
        if (EffectsMuted)
            EffectsMuted = false;
        Save();
    }

    partial void OnMusicMutedChanged(bool value) => Save();

    partial void OnEffectsMutedChanged(bool value) => Save();

    partial void OnBackgroundChanged(string value) => Save();

    partial void OnComputerSkillChanged(string value) => Save();

    partial void OnCaddyChanged(bool value) => Save();

    partial void OnCameraChanged(bool value) => Save();

    partial void OnCameraAutoChanged(bool value) => Save();

    partial void OnScoreCardShownChanged(bool value) => Save();

    partial void OnCheckForUpdatesChanged(bool value) => Save();

    partial void OnConsoleSizeChanged(string value) => Save();
}

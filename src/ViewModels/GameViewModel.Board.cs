using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using IslandGolf.Models;
using IslandGolf.Services;
using Screen = System.Windows.Forms.Screen;

namespace IslandGolf.ViewModels;

// Where the board sits: the window over the chosen screens, each screen's play area, the swing
// console on it, the camera's framing, and what the scenery may use of the ground around the course.
public partial class GameViewModel
{
    // The swing console's box at its size's scale, and how far it keeps from a screen's edges.
    private const double ConsoleWidth = 240, ConsoleHeight = 200, ConsoleMargin = 24;

    // How much room the camera leaves around a shot and around a hole.
    private const double ShotMargin = 120, HoleMargin = 40;

    /// <summary>The board window's bounds, in device-independent pixels: every chosen screen, end to end.</summary>
    [ObservableProperty] public partial double WindowLeft { get; private set; }
    [ObservableProperty] public partial double WindowTop { get; private set; }
    [ObservableProperty] public partial double ScreenWidth { get; private set; }
    [ObservableProperty] public partial double ScreenHeight { get; private set; }

    /// <summary>Device pixels to the device-independent pixel.</summary>
    public double WindowScale { get; private set; } = 1;

    /// <summary>Each screen's play area (its working area), in the window's coordinates, in the screens' order.</summary>
    public IReadOnlyList<Rect> PlayArea { get; private set; } = [];

    // The device names of the screens the board covers.
    private IReadOnlyList<string> _screens = [];

    /// <summary>Where the swing console stands: its top-left on the board.</summary>
    [ObservableProperty] public partial double GaugeX { get; private set; }
    [ObservableProperty] public partial double GaugeY { get; private set; }

    /// <summary>The part of the course the camera shows, or null when it shows all of it.</summary>
    public Rect? CameraView { get; private set; }

    /// <summary>The chosen screens, measured: which they are, the window over them and their play areas.</summary>
    private sealed record Layout(IReadOnlyList<string> Screens, Rect Window, double Scale, IReadOnlyList<Rect> PlayArea);

    /// <summary>
    /// Measures the screens by device name, left to right; with none of them here (or none named),
    /// every screen.
    /// </summary>
    private static Layout Measure(IReadOnlyList<string> chosen)
    {
        var all = Screen.AllScreens.OrderBy(s => s.Bounds.X).ThenBy(s => s.Bounds.Y).ToList();
        var screens = all.Where(s => chosen.Contains(s.DeviceName)).ToList();
        if (screens.Count == 0)
            screens = all;
        var primary = Screen.PrimaryScreen ?? all[0];
        double scale = SystemParameters.PrimaryScreenWidth > 0 ? primary.Bounds.Width / SystemParameters.PrimaryScreenWidth : 1;
        double left = screens.Min(s => s.Bounds.Left), top = screens.Min(s => s.Bounds.Top);
        double right = screens.Max(s => s.Bounds.Right), bottom = screens.Max(s => s.Bounds.Bottom);
        return new Layout(
            screens.Select(s => s.DeviceName).ToList(),
            new Rect(left / scale, top / scale, (right - left) / scale, (bottom - top) / scale),
            scale,
            screens.Select(s => new Rect((s.WorkingArea.Left - left) / scale, (s.WorkingArea.Top - top) / scale,
                s.WorkingArea.Width / scale, s.WorkingArea.Height / scale)).ToList());
    }

    /// <summary>Puts the board over the measured screens, with the play areas given or measured.</summary>
    private void PlaceOn(Layout layout, IReadOnlyList<Rect>? playArea = null)
    {
        _screens = layout.Screens;
        WindowScale = layout.Scale;
        PlayArea = playArea ?? layout.PlayArea;
        CameraView = null;
        WindowLeft = layout.Window.X;
        WindowTop = layout.Window.Y;
        ScreenWidth = layout.Window.Width;
        ScreenHeight = layout.Window.Height;
        PlaceGauge();
    }

    /// <summary>
    /// Whether a saved round's course can be played here: its screens are all still here, and they
    /// make a window of the size it was played in.
    /// </summary>
    public static bool FitsScreens(RoundFile file)
    {
        var here = Measure(file.Screens);
        return file.Screens.All(here.Screens.Contains)
               && Math.Abs(here.Window.Width - file.WindowWidth) < 1
               && Math.Abs(here.Window.Height - file.WindowHeight) < 1;
    }

    // ---------- The swing console ----------

    private Size ConsoleBox => new(ConsoleWidth * Settings.ConsoleScale, ConsoleHeight * Settings.ConsoleScale);

    /// <summary>The console where it was left, or at the bottom left of the first screen.</summary>
    private void PlaceGauge()
    {
        if (Settings.ConsolePin is { } pin)
        {
            GaugeX = pin.X * ScreenWidth;
            GaugeY = pin.Y * ScreenHeight;
            return;
        }

        var area = PlayArea.Count > 0 ? PlayArea[0] : new Rect(0, 0, ScreenWidth, ScreenHeight);
        GaugeX = area.Left + ConsoleMargin;
        GaugeY = Math.Max(area.Top, area.Bottom - ConsoleMargin - ConsoleBox.Height);
    }

    /// <summary>Drags the console, never off the board.</summary>
    public void MoveSwingGauge(double x, double y)
    {
        GaugeX = Math.Clamp(x, 0, Math.Max(0, ScreenWidth - ConsoleMargin * 2));
        GaugeY = Math.Clamp(y, 0, Math.Max(0, ScreenHeight - ConsoleMargin * 2));
    }

    /// <summary>Keeps where the console was dropped, as a share of the board, for next time.</summary>
    public void EndSwingGaugeMove() => Settings.SetConsolePin((GaugeX / ScreenWidth, GaugeY / ScreenHeight));

    /// <summary>Puts the console back where it started.</summary>
    public void ResetSwingGauge()
    {
        Settings.SetConsolePin(null);
        PlaceGauge();
    }

    /// <summary>Where a course may not reach: under the console.</summary>
    private IReadOnlyList<Rect> KeepOut() => [new Rect(new Point(GaugeX, GaugeY), ConsoleBox)];

    // ---------- The camera ----------

    /// <summary>Keeps the part of the course the camera has moved to show.</summary>
    public void SetCameraView(Rect? view) => CameraView = view;

    /// <summary>A close-up of the shot: the ball and where the club sends it, on the screen the ball is on.</summary>
    public (Rect Frame, Rect Span) ShotFraming()
    {
        var ball = new Point(CurrentX, CurrentY);
        var toward = ActiveHole is { } hole && SelectedClub is { } club
            ? club.MaxHeight <= 1 ? hole.PinLoc.GetCenterPoint() : ball + Heading(ClubOrientation) * Reach(club)
            : ball;
        var frame = new Rect(ball, toward);
        frame.Inflate(ShotMargin, ShotMargin);
        return (frame, SpanAt(ball));
    }

    /// <summary>The whole hole, on the screen it is on.</summary>
    public (Rect Frame, Rect Span) CameraFraming(Hole hole)
    {
        var frame = new Rect(hole.X, hole.Y, hole.W, hole.H);
        frame.Inflate(HoleMargin, HoleMargin);
        return (frame, SpanAt(hole.GetCenterPoint()));
    }

    private Rect SpanAt(Point p) => PlayArea.FirstOrDefault(r => r.Contains(p), new Rect(0, 0, ScreenWidth, ScreenHeight));

    // ---------- The ground around the course, for the scenery ----------

    /// <summary>Whether a point on a screen has open backdrop - off the course - for <paramref name="room"/> all round.</summary>
    public bool IsOpenWater(Point p, double room)
        => PlayArea.Any(r => r.Contains(p)) && CoursePieces().All(piece => (p - piece.At).Length - piece.Reach >= room);

    /// <summary>Whether the straight way between two points keeps <paramref name="room"/> off the course.</summary>
    public bool IsClearWay(Point from, Point to, double room)
        => CoursePieces().All(piece => DistanceToSegment(from, to, piece.At) - piece.Reach >= room);

    /// <summary>Whether a point keeps <paramref name="room"/> clear of the lighthouses and the sailboats.</summary>
    public bool IsClearOfScenery(Point p, double room)
        => Lighthouses.All(l => (p - new Point(l.X, l.Y)).Length >= room + Lighthouse.Room)
           && Sailboats.All(b => (p - new Point(b.X, b.Y)).Length >= room + Sailboat.Room);

    public double RandomInRange(double low, double high) => low + _random.NextDouble() * (high - low);

    private IEnumerable<(Point At, double Reach)> CoursePieces() => (Course?.HoleList ?? []).SelectMany(Pieces);

    /// <summary>Every piece of a hole, as a centre and how far it reaches from it.</summary>
    private static IEnumerable<(Point At, double Reach)> Pieces(Hole hole)
    {
        yield return (hole.TeeLoc.GetCenterPoint(), Math.Sqrt(hole.TeeLoc.W * hole.TeeLoc.W + hole.TeeLoc.H * hole.TeeLoc.H) / 2);
        foreach (var piece in hole.Fairways.Concat(hole.Bunkers))
            yield return (piece.GetCenterPoint(), Math.Max(piece.W, piece.H) / 2);
        yield return (hole.PinLoc.GetCenterPoint(), hole.PinLoc.W / 2);
        foreach (var palm in hole.Palms)
            yield return (palm.GetCenterPoint(), palm.CanopyRadius);
        foreach (var boulder in hole.Boulders)
            yield return (boulder.GetCenterPoint(), boulder.Radius);
    }
}

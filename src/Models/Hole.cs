using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace IslandGolf.Models;

/// <summary>The whole played hole: its bounds, tee, pin, the fairways to follow,
/// and the bunkers, palms and boulders along the way.</summary>
public partial class Hole : ObservableObject, IMove
{
    [ObservableProperty] private double _w;
    [ObservableProperty] private double _h;
    [ObservableProperty] private double _x;
    [ObservableProperty] private double _y;
    [ObservableProperty] private double _a;
    [ObservableProperty] private int _number;
    [ObservableProperty] private int _par;
    [ObservableProperty] private bool _isActive;
    [ObservableProperty] private bool _isHighlighted;
    [ObservableProperty] private int _yards;
    [ObservableProperty] private int _player1Score;
    [ObservableProperty] private int _player2Score;
    [ObservableProperty] private int _player3Score;
    [ObservableProperty] private int _player4Score;

    // Handing the hole a wind marks it as having one (OnWindChanged).
    [ObservableProperty, NotifyPropertyChangedFor(nameof(WindDirection), nameof(WindSpeed),
        nameof(WindStretch), nameof(SockStretch), nameof(WindSummary), nameof(WindCondition),
        nameof(WindWords), nameof(WindFrom), nameof(FlagCloth))]
    private Wind _wind;
    // The atmosphere decides whether there is wind at all: an Airless or Still
    // hole presents a lifted flag (90) and no speed, whatever the round's wind
    // rolled; a Gale hole lifts the wind's speed into the strongest band.
    [ObservableProperty, NotifyPropertyChangedFor(nameof(WindDirection), nameof(WindSpeed),
        nameof(WindStretch), nameof(SockStretch), nameof(WindSummary), nameof(WindCondition),
        nameof(WindWords), nameof(WindFrom), nameof(FlagCloth))]
    private HoleAir _air;

    [ObservableProperty] private double?[] _results = new double?[4];
    [ObservableProperty] private Pin _pinLoc = new Pin();
    [ObservableProperty] private Tee _teeLoc = new Tee();

    public ObservableCollection<Fairway> Fairways { get; } = new ObservableCollection<Fairway>();
    public ObservableCollection<Bunker> Bunkers { get; } = new ObservableCollection<Bunker>();
    public ObservableCollection<PalmTree> Palms { get; } = new ObservableCollection<PalmTree>();
    public ObservableCollection<Boulder> Boulders { get; } = new ObservableCollection<Boulder>();
    public IReadOnlyList<Point> Route { get; init; } = Array.Empty<Point>();

    /// <summary>The atmosphere a hole gets for its background.</summary>
    public static HoleAir AirFor(string background) => background switch
    {
        "Moon" or "Space" => HoleAir.Airless,
        "Retro" => HoleAir.Still,
        "Sky" or "Arctic" => HoleAir.Gale,
        _ => HoleAir.Open,
    };

    /// <summary>The lower bound of the strongest wind condition: the least a
    /// gale blows.</summary>
    private static readonly double GaleLow = Wind.Conditions[^1].Min;

    public bool HasWind { get; private set; }

    /// <summary>
    /// The generated setter only calls this when the new wind differs from the current one, and
    /// nothing shown sets HasWind back to false.
    /// </summary>
    partial void OnWindChanged(Wind value) => HasWind = true;

    public bool IsWindless => Air is HoleAir.Airless or HoleAir.Still;

    // The flag's lean: straight up where there is no wind.
    public double WindDirection => IsWindless ? 90.0 : Wind.Direction;
    /// <summary>
    /// A gale maps the rolled speed into the band from GaleLow to MaxSpeed, and anything above
    /// MaxSpeed is clamped. For example, with GaleLow 20 and MaxSpeed 30, a rolled 15 gives 20 + 10
    /// * 0.5 = 25.
    /// </summary>
    public double WindSpeed => Air switch
    {
        HoleAir.Airless or HoleAir.Still => 0.0,
        HoleAir.Gale => Math.Round(GaleLow
            + (Wind.MaxSpeed - GaleLow) * Math.Min(1.0, Wind.Speed / Wind.MaxSpeed)),
        _ => Wind.Speed,
    };

    // The card's note: a windless hole says so outright, a light air reads calm.
    public string WindSummary => Air switch
    {
        HoleAir.Airless => "No air, no wind",
        HoleAir.Still => "No wind in here",
        _ => WindSpeed < 1 ? "Calm" : $"Wind {WindSpeed:0} mph from the {Wind.From}",
    };

    /// <summary>
    /// The condition is rebuilt from WindSpeed rather than Wind.Speed, so a gale-lifted speed reads
    /// as its lifted band; "Windy" is shown as "Heavy".
    /// </summary>
    public string WindCondition => Air switch
    {
        HoleAir.Airless => "No air",
        HoleAir.Still => "No wind",
        _ => new Wind(Wind.Direction, WindSpeed).Condition is "Windy" ? "Heavy"
            : new Wind(Wind.Direction, WindSpeed).Condition,
    };

    /// <summary>
    /// Only "Light" and "Heavy" get " wind" appended; every other condition is shown bare.
    /// </summary>
    public string WindWords => WindCondition is "Light" or "Heavy" ? $"{WindCondition} wind" : WindCondition;

    // Where the wind blows from; nothing when it is calm.
    public string WindFrom => WindSpeed < 1 ? "" : Wind.From;

    // The flag's trail and the sock's stretch follow how hard it blows.
    public double WindStretch => 0.4 + 0.6 * Math.Min(1.0, WindSpeed / 16.0);
    /// <summary>
    /// The stretch runs from 0.4 when still to 1.0 at 16 mph and above, so 8 mph gives 0.7; the
    /// sock runs from 0.6 to 1.0, so 8 mph gives 0.8.
    /// </summary>
    public double SockStretch => 0.6 + 0.4 * Math.Min(1.0, WindSpeed / 16.0);

    public Geometry FlagCloth
    {
        get
        {
            // A point on the pole at the given height.
            static Point OnPin(double height) => new(4.0 * height / 36.0, -height);
            var top = OnPin(35.5);
            var foot = OnPin(23.0);
            double a = WindDirection * Math.PI / 180.0;
            double reach = 24.0 * WindStretch;
            double along = reach * Math.Cos(a);
            double across = reach * Math.Sin(a) * 0.45;
            // The tip is kept at least 40% of the reach along the flag, so it never folds onto the
            // pole. With a full 24 reach that is at least 9.6.
            if (Math.Abs(along) < reach * 0.4) along = reach * 0.4 * (along < 0 ? -1 : 1);
            var tip = new Point((top.X + foot.X) / 2 + along, (top.Y + foot.Y) / 2 + across);
            // A new geometry is built on every read; freezing it makes it read-only and shareable
            // across threads.
            var g = new StreamGeometry();
            using (var c = g.Open())
            {
                c.BeginFigure(top, isFilled: true, isClosed: true);
                c.LineTo(tip, true, true);
                c.LineTo(foot, true, true);
            }
            g.Freeze();
            return g;
        }
    }

    /// <summary>
    /// Seats outside 0 to 3 read as 0, and SetScore ignores them.
    /// </summary>
    public int ScoreFor(int seat) => seat switch
    {
        0 => Player1Score,
        1 => Player2Score,
        2 => Player3Score,
        3 => Player4Score,
        _ => 0,
    };

    public void SetScore(int seat, int strokes)
    {
        switch (seat)
        {
            case 0: Player1Score = strokes; break;
            case 1: Player2Score = strokes; break;
            case 2: Player3Score = strokes; break;
            case 3: Player4Score = strokes; break;
        }
    }

    public int[] Scores => Enumerable.Range(0, 4).Select(ScoreFor).ToArray();

    public void SetScores(IReadOnlyList<int> scores)
    {
        // Missing entries are set to 0, and entries past the fourth are ignored.
        for (int s = 0; s < 4; s++)
            SetScore(s, s < scores.Count ? scores[s] : 0);
    }

    public Contest Contest { get; init; }

    // A seat's contest result; seats outside the card are ignored.
    public void SetResult(int seat, double? yards)
    {
        // The array is copied and reassigned because the generated setter compares arrays by
        // reference, so changing one in place would raise no change.
        var results = Results.ToArray();
        if (seat >= 0 && seat < results.Length)
            results[seat] = yards;
        Results = results;
    }

    // All four seats' results in one go; seats without a row get null.
    public void SetResults(IReadOnlyList<double?> results)
    {
        Results = Enumerable.Range(0, 4)
            .Select(seat => results != null && seat < results.Count ? results[seat] : null)
            .ToArray();
    }

    /// <summary>Who leads a card with <paramref name="players"/> seats: the
    /// seats with a result tying best, best being closest to the pin or
    /// farthest off the tee - none at all on a hole without a contest.</summary>
    public IReadOnlyList<int> Winners(int players)
    {
        var through = Enumerable.Range(0, Math.Min(players, Results.Length))
            .Where(s => Results[s] is >= 0).ToList();
        if (through.Count == 0 || Contest == Contest.None) return Array.Empty<int>();
        double best = Contest == Contest.ClosestToPin
            ? through.Min(s => Results[s]!.Value)
            : through.Max(s => Results[s]!.Value);
        // Results within half a yard of the best all tie as winners.
        return through.Where(s => Math.Abs(Results[s]!.Value - best) < 0.5).ToList();
    }

    // Feet on a pin hole, yards on a drive.
    public static string Measured(Contest contest, double yards) =>
        contest == Contest.ClosestToPin
            ? yards <= 0 ? "Ace" : $"{yards * 3:0} ft"
            : $"{yards:0} yd";

    public string ContestTitle => ContestName(Contest);

    public static string ContestName(Contest contest) => contest switch
    {
        Contest.ClosestToPin => "Closest to the pin",
        Contest.LongestDrive => "Longest drive",
        _ => "",
    };

    /// <summary>The boulder under a point, or null.</summary>
    public Boulder? BoulderAt(Point p) => Boulders.FirstOrDefault(b => b.Contains(p));

    /// <summary>Is this point in the hole's sand?</summary>
    public bool IsInSand(Point p) => Bunkers.Any(b => b.Contains(p));

    // The direction of play off the tee.
    private Vector TeeAhead
    {
        get
        {
            // A route with a single point plays along +X. Everything using Route[0] requires at
            // least one route point.
            var d = Route.Count > 1 ? Route[1] - Route[0] : new Vector(1.0, 0.0);
            d.Normalize();
            return d;
        }
    }

    // The two tee markers, either side of the tee, a little ahead along the route.
    public Point TeeMarker1 => Route[0] + TeeAhead * MarkerAhead + new Vector(-TeeAhead.Y, TeeAhead.X) * TeeLoc.H * 0.5 * 0.92;
    public Point TeeMarker2 => Route[0] + TeeAhead * MarkerAhead - new Vector(-TeeAhead.Y, TeeAhead.X) * TeeLoc.H * 0.5 * 0.92;

    private double MarkerAhead => Math.Max(TeeLoc.W * 0.5, 42.0);

    // Where the ball is teed: a little behind the tee's start, against the direction of play.
    public Point TeeSpot => Route[0] - TeeAhead * TeeLoc.W * 0.5 * 0.3;

    /// <summary>The hole's drawn diagram, drawn once and cached.</summary>
    public ImageSource? Diagram => _diagram ??= HoleDiagram.Draw(this);
    private ImageSource? _diagram;
    [ObservableProperty] private double _teeToPinDistance;

    /// <summary>Everything on the hole, for hit-testing and surface lookup (in that order).</summary>
    public IEnumerable<IIsland> Islands
    {
        get
        {
            // Bunkers come after fairways, so a lookup taking the last match lands on sand over
            // fairway. Palms and boulders are not listed.
            yield return TeeLoc;
            foreach (var f in Fairways) yield return f;
            foreach (var b in Bunkers) yield return b;
            yield return PinLoc;
        }
    }

    // The centre of the hole's bounds.
    public Point GetCenterPoint() => new(X + W * 0.5, Y + H * 0.5);
}

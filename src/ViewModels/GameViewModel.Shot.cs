using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using IslandGolf.Models;
using IslandGolf.Services;

namespace IslandGolf.ViewModels;

// The shot: the club and the aim, the swing, where the ball flies, lands, rolls and rests, and what
// that means for the turn - and the computer golfers, who choose their own.
public partial class GameViewModel
{
    /// <summary>
    /// The bag, longest first. Rating is the club's carry in yards at full power, Level the share of the
    /// carry the ball rolls on after it lands, MaxHeight the ball's size at the top of a full swing's
    /// flight (1: it stays on the ground, the putter). The putter's Rating is the length of a full putt.
    /// </summary>
    private static readonly IReadOnlyList<Club> Bag =
    [
        new() { Description = "1W", Rating = 230, Level = 0.12, MaxHeight = 5 },
        new() { Description = "2W", Rating = 215, Level = 0.11, MaxHeight = 5.5 },
        new() { Description = "3W", Rating = 200, Level = 0.10, MaxHeight = 6 },
        new() { Description = "4I", Rating = 180, Level = 0.08, MaxHeight = 6.5 },
        new() { Description = "5I", Rating = 170, Level = 0.07, MaxHeight = 7 },
        new() { Description = "6I", Rating = 160, Level = 0.06, MaxHeight = 7.5 },
        new() { Description = "7I", Rating = 150, Level = 0.05, MaxHeight = 8 },
        new() { Description = "8I", Rating = 140, Level = 0.04, MaxHeight = 8.5 },
        new() { Description = "9I", Rating = 130, Level = 0.03, MaxHeight = 9 },
        new() { Description = "PW", Rating = 110, Level = 0.02, MaxHeight = 9.5 },
        new() { Description = "P", Rating = 80, Level = 0, MaxHeight = 1 },
    ];

    /// <summary>
    /// Bag[0] must stay the driver and the putter must stay last: Plan skips the last club and
    /// falls back to the first.
    /// </summary>
    private static Club Putter => Bag[^1];

    private const double CupRadius = 6;          // a ball this near the cup's centre meets it
    private const double CupCatch = 12;          // and drops when it has no more than this much roll left
    private const double DriftPerMph = 0.8;      // yards a full, mid-height flight drifts per mile an hour of wind
    private const double RollStep = 3;           // how finely a roll is followed over the ground

    /// <summary>The swing gauge; one for the game's life.</summary>
    public SwingMeter Meter { get; } = new();

    [ObservableProperty] public partial Club? SelectedClub { get; private set; }

    /// <summary>The aim, in degrees clockwise from +x (the way a hole's wind is given).</summary>
    [ObservableProperty] public partial double ClubOrientation { get; set; }

    /// <summary>Strokes the golfer whose turn it is has taken on this hole, penalties included.</summary>
    [ObservableProperty] public partial int Strokes { get; private set; }

    /// <summary>Where the ball lies: where the next shot is played from.</summary>
    [ObservableProperty] public partial double CurrentX { get; private set; }
    [ObservableProperty] public partial double CurrentY { get; private set; }

    /// <summary>False from a struck swing until the board's ball has come to rest.</summary>
    [ObservableProperty] public partial bool IsBetweenShots { get; private set; } = true;

    /// <summary>The golfer whose turn it is is played by the computer.</summary>
    [ObservableProperty] public partial bool IsComputerTurn { get; private set; }

    // What the last struck shot does, read by the board to show it: the top of its flight in plan and
    // how big the ball gets there, where it lands and on what, where a bounce takes it, where it rests,
    // what swallowed it and where, and where it met the cup.
    public double PeakX { get; private set; }
    public double PeakY { get; private set; }
    public double PeakScale { get; private set; } = 1;
    public double LandedX { get; private set; }
    public double LandedY { get; private set; }
    public LandedOn LandingSurface { get; private set; }
    public Point? RollVia { get; private set; }
    public double RolledX { get; private set; }
    public double RolledY { get; private set; }
    public LandedOn Hazard { get; private set; }
    public Point? HazardPoint { get; private set; }
    public Point? CupContact { get; private set; }
    public bool HitFlag { get; private set; }
    public bool MissedTheCup { get; private set; }

    // How the struck shot ends, and for a contest the yards it scored.
    private ShotResult _shot;
    private double _contestYards;

    /// <summary>Takes a club: the meter putts with the putter, whose target is the power that reaches the cup.</summary>
    private void SetClub(Club club)
    {
        SelectedClub = club;
        // Putting is recognised by a flight height of 1 or less, the same test ComputerSwing uses.
        Meter.Putting = club.MaxHeight <= 1;
        // The target is the share of a full putt that reaches the cup. For a cup 40 px off with a
        // full putt of 100 px, the target is 40. It is never set below 5.
        Meter.PowerTarget = Meter.Putting
            ? Math.Clamp(100 * DistanceToPin() / Reach(club), 5, SwingMeter.Max)
            : SwingMeter.Perfect;
    }

    /// <summary>The next longer club (-1) or the next shorter (+1), while the gauge is idle.</summary>
    public void ToggleSelectedClub(int step)
    {
        // The club can't change mid-swing. Stepping past either end of the bag stays on the end
        // club.
        if (SelectedClub is null || !IsBetweenShots || Meter.Phase != SwingPhase.Ready)
            return;
        int at = Bag.ToList().IndexOf(SelectedClub);
        SetClub(Bag[Math.Clamp(at + step, 0, Bag.Count - 1)]);
    }

    /// <summary>Aims the club from the ball toward a point on the course.</summary>
    public void AimAt(Vector position)
    {
        if (!IsBetweenShots)
            return;
        ClubOrientation = Bearing(new Point(CurrentX, CurrentY), (Point)position);
    }

    /// <summary>
    /// Plays the struck swing: counts the stroke and works the whole shot out at once - from the club,
    /// the meter's power and curve, the aim and the hole's wind - so the board can show it: the top of
    /// the flight, the landing and what it landed on, a bounce off rock, the roll, and what ends it (the
    /// cup, sand, a rock, or the backdrop's hazard). The ball stays where it was until
    /// <see cref="FinishShot"/>.
    /// </summary>
    public void ApplySwingData()
    {
        if (!IsBetweenShots || ActiveHole is not { } hole || SelectedClub is not { } club || IsRoundOver || TrialStops)
            return;

        // The stroke counts here. A lost ball adds its penalty stroke in FinishShot.
        Strokes++;
        IsBetweenShots = false;
        var start = new Point(CurrentX, CurrentY);
        var pin = hole.PinLoc.GetCenterPoint();
        (RollVia, HazardPoint, CupContact, HitFlag, MissedTheCup) = (null, null, null, false, false);
        (Hazard, LandingSurface, PeakScale) = (LandedOn.Nothing, LandedOn.Nothing, 1);
        _shot = ShotResult.InPlay;
        Point rest;

        if (Meter.Putting)
        {
            // Along the ground from the start, pulled or pushed by a missed putt.
            var ahead = Heading(ClubOrientation + Meter.Curve);
            // At least 1 px, so that even a zero-power putt has a leg for Roll to follow.
            double length = Math.Max(1, Reach(club) * Meter.Power / 100);
            rest = Roll(hole, [start, start + ahead * length], length);
            (PeakX, PeakY) = (start.X + (rest.X - start.X) / 3, start.Y + (rest.Y - start.Y) / 3);
            (LandedX, LandedY) = (start.X + (rest.X - start.X) * 2 / 3, start.Y + (rest.Y - start.Y) * 2 / 3);
        }
        else
        {
            // Through the air: a curve bends it off the aim, the wind carries it.
            double share = Meter.Power / 100;
            // In pixels. A 7I at 80% power and 3 px per yard carries 150 × 3 × 0.8 = 360.
            double carry = club.Rating * _pixelsPerYard * share;
            double curve = Meter.Curve * Math.PI / 180;
            var ahead = Heading(ClubOrientation);
            // The aim turned 90° clockwise on the y-down screen, so a positive curve bends right.
            var right = new Vector(-ahead.Y, ahead.X);
            // A 3W (MaxHeight 6) hit at full power in 10 mph of wind drifts 10 × 0.8 = 8 yards.
            var drift = Drift(hole, club, share);
            // With a 10° curve, a carry of 360 lands about 354 ahead and 63 to the side, before
            // drift.
            var landed = start + ahead * carry * Math.Cos(curve) + right * carry * Math.Sin(curve) + drift;
            // The peak sits 55% along the carry, with 30% of the bend and 40% of the drift.
            var peak = start + ahead * carry * 0.55 + right * carry * Math.Sin(curve) * 0.3 + drift * 0.4;
            (PeakX, PeakY, LandedX, LandedY) = (peak.X, peak.Y, landed.X, landed.Y);
            // Grows from 1 up to MaxHeight at full power. A 7I at 80% gives 1 + 7 × 0.8 = 6.6.
            PeakScale = 1 + (club.MaxHeight - 1) * share;
            LandingSurface = SurfaceAt(landed);

            var way = landed - start;
            // Normalizing a zero vector would give NaN.
            if (way.Length > 0)
                way.Normalize();
            double roll = carry * club.Level;
            switch (LandingSurface)
            {
                case LandedOn.Grass when (landed - pin).Length <= CupRadius && hole.PinLoc.Contains(landed):
                    // Straight onto the flagstick and down.
                    (HitFlag, CupContact, _shot) = (true, landed, ShotResult.Holed);
                    rest = pin;
                    break;
                case LandedOn.Grass:
                    rest = Roll(hole, [landed, landed + way * roll], roll);
                    break;
                case LandedOn.Rock:
                    // Off the rock at an angle, and on at half the roll.
                    double kick = (40 + _random.NextDouble() * 100) * (_random.Next(2) == 0 ? 1 : -1) * Math.PI / 180;
                    var off = new Vector(way.X * Math.Cos(kick) - way.Y * Math.Sin(kick), way.X * Math.Sin(kick) + way.Y * Math.Cos(kick));
                    // The bounce carries 10 to 30 px, longer for a harder shot.
                    var via = landed + off * (10 + 20 * share);
                    // The roll length covers the bounce leg plus half the roll.
                    rest = Roll(hole, [landed, via, via + off * roll * 0.5], (via - landed).Length + roll * 0.5);
                    // Roll may stop short of the bounce, for instance in sand.
                    if ((rest - landed).Length >= (via - landed).Length)
                        RollVia = via;      // the bounce, when the ball got that far
                    break;
                case LandedOn.Sand:
                    rest = landed;      // it plugs where it lands
                    break;
                case LandedOn.Leaves:
                    // It drops through the fronds onto whatever is beneath.
                    var under = GroundAt(landed);
                    rest = under is LandedOn.Grass or LandedOn.Sand or LandedOn.Rock ? landed : Lost(landed, under);
                    break;
                default:
                    rest = Lost(landed, LandingSurface);
                    break;
            }
        }

        // A ball at rest by the cup is in: the board drops one within 8 of it.
        if (_shot != ShotResult.OutOfBounds && Math.Abs(rest.X - pin.X) < 8 && Math.Abs(rest.Y - pin.Y) < 8)
        {
            _shot = ShotResult.Holed;
            rest = pin;
        }
        (RolledX, RolledY) = (rest.X, rest.Y);

        // A contest counts the one shot each golfer has at it.
        _contestYards = hole.Contest switch
        {
            _ when _shot == ShotResult.OutOfBounds => -1,
            Contest.ClosestToPin => _shot == ShotResult.Holed ? 0 : Math.Round((rest - pin).Length / _pixelsPerYard, 1),
            Contest.LongestDrive when !hole.IsInSand(rest) && (hole.Fairways.Any(f => f.Contains(rest)) || hole.PinLoc.Contains(rest))
                => Math.Round((rest - start).Length / _pixelsPerYard),
            _ => -1,
        };
    }

    /// <summary>
    /// Follows a roll along <paramref name="path"/> over the ground, <paramref name="length"/> long,
    /// and returns where it ends: dropped in the cup, stopped in sand or against a rock, swallowed by
    /// the backdrop's hazard, or simply out of roll. Meeting the cup too fast, it lips out and rolls on.
    /// </summary>
    private Point Roll(Hole hole, IReadOnlyList<Point> path, double length)
    {
        var pin = hole.PinLoc.GetCenterPoint();
        var last = path[0];
        // A ball already on rock, as after a bounce, rolls on across it. Only entering rock from
        // off it stops the ball, at the last point before the rock.
        bool onRock = GroundAt(last) == LandedOn.Rock;
        double gone = 0;
        for (int leg = 1; leg < path.Count; leg++)
        {
            var from = path[leg - 1];
            var along = path[leg] - from;
            double legLength = along.Length;
            // Steps of RollStep, with the last one landing exactly at the leg's end. A zero-length
            // leg is skipped.
            for (double at = Math.Min(RollStep, legLength); legLength > 0; at = Math.Min(at + RollStep, legLength))
            {
                var here = from + along * (at / legLength);
                var surface = GroundAt(here);
                if (surface is not (LandedOn.Grass or LandedOn.Sand or LandedOn.Rock))
                    return Lost(here, surface);
                if (surface == LandedOn.Sand)
                    return here;
                if (surface == LandedOn.Rock && !onRock)
                    return last;
                onRock = surface == LandedOn.Rock;
                // Only the first meeting with the cup counts. With more than CupCatch roll left,
                // the ball lips out and rolls on.
                if (CupContact is null && (here - pin).Length <= CupRadius)
                {
                    CupContact = here;
                    if (length - (gone + at) <= CupCatch)
                    {
                        _shot = ShotResult.Holed;
                        return pin;
                    }
                    MissedTheCup = true;
                }
                last = here;
                if (at >= legLength)
                    break;
            }
            gone += legLength;
        }
        return last;
    }

    /// <summary>The ball is gone, into the backdrop's hazard or off the screens: it will be played again from where it was hit.</summary>
    private Point Lost(Point at, LandedOn hazard)
    {
        _shot = ShotResult.OutOfBounds;
        Hazard = hazard;
        // Off the screens, no point is marked.
        if (new Rect(0, 0, ScreenWidth, ScreenHeight).Contains(at))
            HazardPoint = at;
        return at;
    }

    /// <summary>What a falling ball meets at a point: palm fronds above the ground, or the ground.</summary>
    private LandedOn SurfaceAt(Point p)
        => (Course?.HoleList ?? []).Any(h => h.Palms.Any(palm => (p - palm.GetCenterPoint()).Length <= palm.CanopyRadius))
            ? LandedOn.Leaves
            : GroundAt(p);

    /// <summary>The ground at a point: rock, sand, grass (tee, fairway, green), or, off the course, whatever the backdrop has there.</summary>
    private LandedOn GroundAt(Point p)
    {
        var holes = Course?.HoleList ?? [];
        // The cheap radius test runs before BoulderAt.
        if (holes.Any(h => h.Boulders.Any(b => (p - b.GetCenterPoint()).Length <= b.Radius) && h.BoulderAt(p) is not null))
            return LandedOn.Rock;
        // Rock wins over sand, and sand over grass.
        if (holes.Any(h => h.IsInSand(p)))
            return LandedOn.Sand;
        if (holes.Any(h => h.Islands.Any(island => island.Contains(p))))
            return LandedOn.Grass;
        return Settings.Background switch
        {
            UserSettings.OceanBackground or UserSettings.NightBackground => LandedOn.Water,
            UserSettings.LavaBackground => LandedOn.Lava,
            UserSettings.DesertBackground => LandedOn.Dust,
            UserSettings.MoonBackground => LandedOn.MoonDust,
            UserSettings.SpaceBackground => LandedOn.Void,
            UserSettings.SwampBackground => LandedOn.Swamp,
            UserSettings.ArcticBackground => LandedOn.Ice,
            UserSettings.EdenBackground => LandedOn.Garden,
            UserSettings.SkyBackground => LandedOn.Clouds,
            UserSettings.RetroBackground => LandedOn.Pixels,
            UserSettings.HauntedBackground => LandedOn.Mist,
            _ => LandedOn.Desktop,
        };
    }

    /// <summary>
    /// The board's ball has come to rest: the shot is over. The ball lies where it stopped, or, lost,
    /// goes back to where it was hit with a stroke added; the meter is ready again. A holed ball goes
    /// on the card, a contest shot on the contest's row, and either ends the turn: the next golfer, the
    /// next hole, or the end of the round (<see cref="IsRoundOver"/>, then <see cref="RoundEnded"/>).
    /// Otherwise the same golfer plays on with a fresh club and aim. Returns how the shot ended.
    /// </summary>
    public ShotResult FinishShot()
    {
        if (IsBetweenShots || ActiveHole is not { } hole)
            return ShotResult.InPlay;

        var result = _shot;
        // A lost ball is never moved, so the next shot is played from where it was hit.
        if (result == ShotResult.OutOfBounds)
        {
            Strokes++;
        }
        else
        {
            CurrentX = RolledX;
            CurrentY = RolledY;
        }
        Meter.Reset();

        // On a contest hole, the one shot ends the turn whatever happened to it, and a lost ball
        // records -1.
        if (hole.Contest != Contest.None)
        {
            hole.SetResult(_seat, _contestYards);
            result = ShotResult.Contest;
        }
        else if (result == ShotResult.Holed)
        {
            hole.SetScore(_seat, Strokes);
        }

        // The turn moves on, or the next shot is planned, before EndTurn announces it.
        if (result is ShotResult.Holed or ShotResult.Contest)
            NextTurn();
        else
            PrepareShot();
        EndTurn();
        return result;
    }

    /// <summary>
    /// Before a computer golfer's shot: one that has taken double the par without holing out picks the
    /// ball up, scores double par and ends the turn (as <see cref="FinishShot"/> does). True when it did.
    /// </summary>
    public bool PickUp()
    {
        // Double par ends only a computer golfer's hole, and only before a swing.
        if (!IsComputerTurn || !IsBetweenShots || ActiveHole is not { } hole || Strokes < hole.Par * 2 || TrialStops)
            return false;

        hole.SetScore(_seat, hole.Par * 2);
        NextTurn();
        EndTurn();
        return true;
    }

    /// <summary>The ball is at rest again and the turn has moved on: the news goes out in that order.</summary>
    private void EndTurn()
    {
        IsBetweenShots = true;
        UpdateTurn();
        if (IsRoundOver)
            RoundEnded?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The computer golfer's swing: it picks its club and aims (into the wind), then returns the
    /// backswing and power the board brings the meter to. How far either strays from the perfect
    /// swing follows the computer's skill.
    /// </summary>
    public (double Backswing, double Power) ComputerSwing()
    {
        if (ActiveHole is not { } hole || TrialStops)
            return (SwingMeter.Perfect, SwingMeter.Perfect);

        var (club, target, power) = Plan(hole);
        var ball = new Point(CurrentX, CurrentY);
        // Spread in meter units for the swing and in degrees for the aim, by skill. An unknown
        // skill gets the middle values.
        var (swing, aim) = Settings.ComputerSkill switch
        {
            UserSettings.WeekendSkill => (8.0, 4.0),
            UserSettings.ClubSkill => (5.0, 2.5),
            UserSettings.TourSkill => (1.5, 0.7),
            _ => (3.0, 1.5),
        };
        SetClub(club);
        // A putt needs no backswing, and its spread is halved.
        if (club.MaxHeight <= 1)
        {
            ClubOrientation = Bearing(ball, target) + Wobble() * aim * 0.5;
            // Kept one unit inside each end of the meter.
            return (0, Math.Clamp(Meter.PowerTarget + Wobble() * swing * 0.5, 1, SwingMeter.Max - 1));
        }

        // The computer aims upwind of the target by the drift its planned power would get, so the
        // wind brings the ball back.
        ClubOrientation = Bearing(ball, target - Drift(hole, club, power / 100)) + Wobble() * aim;
        return (Math.Clamp(SwingMeter.Perfect + Wobble() * swing, 1, SwingMeter.Max - 1),
                Math.Clamp(power + Wobble() * swing, 1, SwingMeter.Max - 1));
    }

    /// <summary>A normally distributed wobble, one standard deviation wide.</summary>
    private double Wobble() => Math.Sqrt(-2 * Math.Log(1 - _random.NextDouble())) * Math.Cos(2 * Math.PI * _random.NextDouble());

    /// <summary>Every shot starts with the club and aim that play for the target; the golfer may change either.</summary>
    private void PrepareShot()
    {
        // With no hole to play, the golfer holds no club.
        if (ActiveHole is not { } hole || TrialStops)
        {
            SelectedClub = null;
            return;
        }

        var (club, target, _) = Plan(hole);
        SetClub(club);
        ClubOrientation = Bearing(new Point(CurrentX, CurrentY), target);
    }

    /// <summary>
    /// The shot that plays for the hole: on the green, the putter at the cup; on the long-drive hole,
    /// the driver down the fairway; otherwise the pin when it is in reach, else the next turn of the
    /// hole ahead - with the shortest club that gets there, at the power that does.
    /// </summary>
    private (Club Club, Point Target, double Power) Plan(Hole hole)
    {
        var ball = new Point(CurrentX, CurrentY);
        var pin = hole.PinLoc.GetCenterPoint();
        if (hole.PinLoc.Contains(ball))
            return (Putter, pin, Math.Clamp(100 * (pin - ball).Length / Reach(Putter), 5, SwingMeter.Max));
        // On the long-drive hole this applies only to the first stroke, aimed at the route's first
        // turn.
        if (hole.Contest == Contest.LongestDrive && Strokes == 0 && hole.Route.Count > 1)
            return (Bag[0], hole.Route[1], SwingMeter.Perfect);

        double longest = Reach(Bag[0]);
        var target = (pin - ball).Length <= longest
            ? pin
            : hole.Route.Skip(1).FirstOrDefault(p => (p - pin).Length < (ball - pin).Length - 1, pin);
        var way = target - ball;
        // Cut back to the driver's full reach.
        if (way.Length > longest)
            target = ball + way / way.Length * longest;
        double distance = (target - ball).Length;
        // Bag runs longest first and the putter is skipped, so this picks the shortest club that
        // reaches. At 3 px per yard, a 7I reaches 150 × 3 × 1.05 = 472.5.
        var club = Bag.Take(Bag.Count - 1).LastOrDefault(c => Reach(c) >= distance) ?? Bag[0];
        // Planned at 10% power up to the perfect mark. For 400 px with that 7I, the power is about
        // 84.7.
        return (club, target, Math.Clamp(100 * distance / Reach(club), 10, SwingMeter.Perfect));
    }

    /// <summary>How far a club sends the ball at full power: the carry and its roll, or a full putt.</summary>
    private double Reach(Club club) => club.Rating * _pixelsPerYard * (1 + club.Level);

    /// <summary>How far the hole's wind carries a flight: more for a higher, harder one.</summary>
    private Vector Drift(Hole hole, Club club, double share)
        => hole.Wind.Toward * (hole.WindSpeed * DriftPerMph * _pixelsPerYard * club.MaxHeight / 6 * share);

    private double DistanceToPin() => ActiveHole is { } hole ? (hole.PinLoc.GetCenterPoint() - new Point(CurrentX, CurrentY)).Length : 0;

    private static Vector Heading(double degrees) => new(Math.Cos(degrees * Math.PI / 180), Math.Sin(degrees * Math.PI / 180));

    private static double Bearing(Point from, Point to) => Math.Atan2(to.Y - from.Y, to.X - from.X) * 180 / Math.PI;
}

using CommunityToolkit.Mvvm.ComponentModel;

namespace IslandGolf.Models;

public enum SwingPhase { Ready, Backswing, Downswing, Flight }

// The driving meter: one swing, two clicks. The backswing climbs on its own until 125% unless it is
// released sooner, then the downswing's power climbs until the click that hits. 100 is the sweet spot,
// 3% either way: a backswing off it curves the shot, power past it pushes it further.
// A putt is a single power gauge that slows as it nears its target and strikes on release.
// ClubAngle follows the meter in degrees, for the golfer's frames.
public partial class SwingMeter : ObservableObject
{
    /// <summary>
    /// Max caps both the backswing and the power gauge, so neither ever reads above 125.
    /// </summary>
    public const double Max = 125, Perfect = 100, Tolerance = 3;
    /// <summary>
    /// 125 / 1.5 is about 83.3% per second.
    /// </summary>
    const double BackswingRate = Max / 1.5;                  // the whole gauge in a second and a half
    const double DownswingRate = 125;                        // its own length per second
    const double CurvePerPercent = 0.8, MaxCurve = 25;
    /// <summary>
    /// About 76.9% per second, before the slowdown near the target.
    /// </summary>
    const double PuttRate = 1000.0 / 13;                     // % per second at full speed
    const double PuttSlowest = 0.3, PuttNear = 25;           // the share of that speed left on target, and how near it starts slowing
    const double PullPerPercent = 0.15, MaxPull = 3;         // a missed putt pulls or pushes at random
    const double DegreesPerPercent = 13.0 / 10;              // degrees of club per % of backswing
    const double FollowThrough = -115;                       // the club's angle after the strike
    const double PuttDegreesPerPercent = 0.45, PuttFollowThrough = -40;
    const double OverswingPerPercent = 0.8;                  // curve per % of power past 100
    [ObservableProperty] SwingPhase _phase;
    [ObservableProperty] double _backswing, _power;          // where the backswing ended; power at the strike
    [ObservableProperty] bool _putting;                      // a single power gauge, struck on release
    [ObservableProperty]
    double _clubAngle;                                       // degrees, for the golfer's frames

    /// <summary>
    /// Only these three changes recompute ClubAngle; a change to Putting or PowerTarget alone
    /// leaves it as it was.
    /// </summary>
    partial void OnPhaseChanged(SwingPhase value) => UpdateClub();
    partial void OnBackswingChanged(double value) => UpdateClub();
    partial void OnPowerChanged(double value) => UpdateClub();

    /// <summary>
    /// On the downswing the club unwinds from its backswing angle, passes 0 when Power reaches
    /// PowerTarget, and never goes past FollowThrough. With a backswing of 100 it starts at 130°,
    /// is at 65° at power 50 of 100, and is at -32.5° at 125.
    /// </summary>
    void UpdateClub() => ClubAngle = Putting
        ? Phase switch { SwingPhase.Backswing => Power * PuttDegreesPerPercent,
                         SwingPhase.Flight => PuttFollowThrough, _ => 0 }
        : Phase switch { SwingPhase.Backswing => Backswing * DegreesPerPercent,
                         SwingPhase.Flight => FollowThrough,
                         SwingPhase.Downswing => Math.Max(FollowThrough, Backswing * DegreesPerPercent * (1 - Power / PowerTarget)),
                         _ => 0 };

    double _pull;                                              // the putter's line, set where the power stopped

    // How far the ball curves: a short backswing slices it, a long one hooks it, and power past 100%
    // pushes it further toward a slice.
    public double Curve => Putting ? _pull
        : Math.Clamp((Math.Abs(Backswing - Perfect) <= Tolerance ? 0 : Math.Min((Math.Abs(Backswing - Perfect) - Tolerance) * CurvePerPercent, MaxCurve) * (Backswing < Perfect ? 1 : -1))
            + (Power > Perfect ? (Power - Perfect) * OverswingPerPercent : 0), -MaxCurve, MaxCurve);
    // The backswing that curves a shot by the given amount.
    public static double BackswingFor(double curve) => Perfect - Math.Sign(curve) * (Tolerance + Math.Min(Math.Abs(curve), MaxCurve) / CurvePerPercent);

    // Start the backswing; release for the downswing, click again (returns true) to hit.
    [ObservableProperty] string _prompt = "Hold";

    // How far the downswing had to bring the power.
    [ObservableProperty] double _powerTarget = Perfect;
    /// <summary>
    /// Ignored unless Ready, so a second press mid-swing cannot restart the meters.
    /// </summary>
    public void Start() { if (Phase != SwingPhase.Ready) return; Backswing = Power = 0; Phase = SwingPhase.Backswing; Prompt = Putting ? "Let go" : "Release"; }
    public bool Release()
    {
        if (Phase != SwingPhase.Backswing) return false;
        // A putt has no downswing, so letting go strikes it, and only then does Release return
        // true.
        if (Putting) { Strike(); return true; }
        Phase = SwingPhase.Downswing; Prompt = "Click"; return false;
    }
    void Strike()
    {
        Phase = SwingPhase.Flight;
        // A power within Tolerance of the target is no miss. At 110 of 100 the miss is 7, a pull
        // of 1.05 either way, capped at 3.
        var miss = Math.Abs(Power - PowerTarget) - Tolerance;
        _pull = miss <= 0 ? 0 : Math.Min(miss * PullPerPercent, MaxPull) * (Random.Shared.Next(2) == 0 ? 1 : -1);
        Prompt = miss <= 0 ? "Perfect!" : Power < PowerTarget ? "Short" : "Long";
        // Struck formats the feedback from Prompt, so Prompt has to be set first.
        Struck();
    }
    public bool Hit()
    {
        if (Phase != SwingPhase.Downswing) return false;
        // Flight is set before anything else, so a second Hit returns false.
        Phase = SwingPhase.Flight;
        var curve = Curve; var onTarget = Math.Abs(Power - PowerTarget) <= Tolerance;
        // A negative curve hooks. A positive curve with the backswing on the sweet spot can only
        // come from power past 100, so it reads "Overswung" rather than "Slice".
        Prompt = curve == 0 ? (onTarget ? "Perfect!" : "Straight") : curve < 0 ? "Hook" : Math.Abs(Backswing - Perfect) <= Tolerance ? "Overswung" : "Slice";
        Struck();
        return true;
    }

    /// <summary>
    /// Last* shows the swing just struck. _struck is kept, so a second Reset shows the same result
    /// again.
    /// </summary>
    public void Reset()
    {
        // Where the swing landed, for the feedback line — the backswing and the power through impact.
        (LastBackswing, LastPower, LastResult) = _struck;
        Backswing = Power = 0; Prompt = "Hold"; Phase = SwingPhase.Ready;
    }
    // The feedback line: the backswing held and the power through impact ("Slice · 110 / 100"), and for
    // a putt the power alone ("Perfect · 100 of 100").
    void Struck() => _struck = Putting ? (0, Power, $"{Prompt.TrimEnd('!')} · {Power:0} of {PowerTarget:0}")
        : (Backswing, Power, $"{Prompt.TrimEnd('!')} · {Backswing:0} / {Power:0}");
    (double Backswing, double Power, string Result) _struck = (0, 0, "");
    [ObservableProperty] double _lastBackswing, _lastPower;
    [ObservableProperty] string _lastResult = "";            // and where it landed: "Slice · 110 / 105", or "Short · 98 of 100"

    // The backswing's meter builds to 125% on its own (a press of Release ends it sooner); the
    // downswing's is the player's to click before it tops out.
    public bool Tick(double seconds)
    {
        switch (Phase)
        {
            case SwingPhase.Backswing when Putting:
                {
                    // At 90 of 100, near is 0.4, giving 0.3 + 0.7 × 0.4 = 0.58 of full speed,
                    // about 44.6% per second.
                    var near = Math.Clamp(Math.Abs(PowerTarget - Power) / PuttNear, 0, 1);   // 1 off-target: full speed; 0 on it: held at 30%
                    Power = Math.Min(Max, Power + PuttRate * (PuttSlowest + (1 - PuttSlowest) * near) * seconds);
                    // A putt that reaches 125 is struck on its own, and this Tick returns true.
                    if (Power >= Max) return Release();
                    break;
                }
            case SwingPhase.Backswing:
                Backswing = Math.Min(Max, Backswing + BackswingRate * seconds);
                // A full backswing only moves on to the downswing; no shot is struck, so this
                // still returns false.
                if (Backswing >= Max) Release();
                break;
            case SwingPhase.Downswing:
                Power = Math.Min(Max, Power + DownswingRate * seconds);
                // Hit runs only once power tops out, which makes it a forced strike.
                return Power >= Max && Hit();
        }
        return false;
    }
}

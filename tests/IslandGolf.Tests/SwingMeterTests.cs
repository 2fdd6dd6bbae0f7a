/*
 * Checks SwingMeter's phases and scoring. Start opens the backswing, Tick moves time on in
 * seconds, Release ends the backswing (or strikes a putt), and Hit strikes a full swing. Every
 * result comes only from how many seconds pass between these calls.
 */
using IslandGolf.Models;

namespace IslandGolf.Tests;

public class SwingMeterTests
{
    [Fact]
    public void A_perfect_full_swing_flies_straight_at_full_power()
    {
        var meter = new SwingMeter();
        meter.Start();
        Assert.Equal(SwingPhase.Backswing, meter.Phase);
        meter.Tick(1.2);                                  // 100% of the backswing
        // For a full swing, Release returns false because it only turns the meter to the
        // downswing; Hit is the call that strikes the ball.
        Assert.False(meter.Release());
        Assert.Equal(SwingPhase.Downswing, meter.Phase);
        meter.Tick(0.8);                                  // 100% power
        Assert.True(meter.Hit());
        Assert.Equal(SwingPhase.Flight, meter.Phase);
        // Curve is the sideways bend of the shot: zero when perfect, positive for a slice or push,
        // negative for a hook.
        Assert.Equal(0, meter.Curve, 6);
        Assert.Equal("Perfect!", meter.Prompt);
        // Reset moves the result into LastResult as the quality followed by the two scores.
        meter.Reset();
        Assert.Equal(SwingPhase.Ready, meter.Phase);
        Assert.Equal("Perfect · 100 / 100", meter.LastResult);
    }

    [Fact]
    public void A_short_backswing_slices_a_long_one_hooks_and_overswing_pushes()
    {
        // A 0.96 s backswing is 80% of the 1.2 s that fills it and 1.44 s is 120%; 0.96 s of power
        // is 120% of the 0.8 s that fills it.
        Assert.Equal("Slice", Swing(backswingSeconds: 0.96, powerSeconds: 0.8, out var slice));
        Assert.True(slice > 0);
        Assert.Equal("Hook", Swing(backswingSeconds: 1.44, powerSeconds: 0.8, out var hook));
        Assert.True(hook < 0);
        Assert.Equal("Overswung", Swing(backswingSeconds: 1.2, powerSeconds: 0.96, out var push));
        Assert.True(push > 0);
    }

    [Fact]
    public void The_backswing_tops_out_and_the_downswing_strikes_itself_at_the_top()
    {
        var meter = new SwingMeter();
        meter.Start();
        // Ticking far past the top caps Backswing at Max and starts the downswing without Release.
        meter.Tick(5);
        Assert.Equal(SwingMeter.Max, meter.Backswing);
        Assert.Equal(SwingPhase.Downswing, meter.Phase);
        // The downswing likewise strikes by itself once it runs out, so Tick returns true.
        Assert.True(meter.Tick(5));
        Assert.Equal(SwingPhase.Flight, meter.Phase);
        Assert.Equal(2.4, meter.Curve, 6);               // the long backswing's hook, outpushed by the overswing
    }

    [Fact]
    public void A_putt_strikes_on_release_and_a_missed_one_is_short_or_long()
    {
        var meter = new SwingMeter { Putting = true };
        meter.Start();
        Assert.Equal("Let go", meter.Prompt);
        // The meter is ticked in small steps until Power is almost 100, with at most 200 steps so
        // the loop ends even if Power never gets there.
        for (var i = 0; i < 200 && meter.Power < 99.5; i++) meter.Tick(0.01);
        Assert.True(meter.Release());
        Assert.Equal(SwingPhase.Flight, meter.Phase);
        Assert.Equal("Perfect!", meter.Prompt);
        Assert.Equal(0, meter.Curve);

        var shortPutt = new SwingMeter { Putting = true };
        shortPutt.Start();
        // Only 0.3 s leaves Power low, so the release reads "Short" and the putt gets a curve.
        shortPutt.Tick(0.3);
        shortPutt.Release();
        Assert.Equal("Short", shortPutt.Prompt);
        Assert.NotEqual(0, shortPutt.Curve);
    }

    /// <summary>
    /// Plays one full swing with the given backswing and power times, then returns the prompt and
    /// hands back the curve.
    /// </summary>
    private static string Swing(double backswingSeconds, double powerSeconds, out double curve)
    {
        var meter = new SwingMeter();
        meter.Start();
        meter.Tick(backswingSeconds);
        meter.Release();
        meter.Tick(powerSeconds);
        meter.Hit();
        curve = meter.Curve;
        return meter.Prompt;
    }
}

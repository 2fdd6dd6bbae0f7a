using System;
using System.Windows;
using System.Windows.Media;

namespace IslandGolf.Models;

/// <summary>
/// A sand bunker: a fairway shape with rows of wavy rake marks drawn across it.
/// </summary>
public class Bunker : Fairway
{
    /// <summary>Distance between grooves, the wave's amplitude, and the wave's period.</summary>
    private const double GrooveSpacing = 3.5;
    private const double GrooveWave = 0.6;
    private const double WaveLength = 60;

    /// <summary>
    /// Where the first groove's wave starts, drawn from the seed.
    /// </summary>
    private readonly double _rakePhase;

    public Geometry RakeMarks { get; private set; } = Geometry.Empty;

    public Bunker(int seed) : base(seed)
    {
        // The XOR gives a different random stream from one seeded with the plain seed. The phase
        // lies in [0, 60).
        _rakePhase = new Random(seed ^ 0x5A4B).NextDouble() * WaveLength;
    }

    protected override double Inset => 1;

    protected override void OnPropertyChanged(
        System.ComponentModel.PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);

        // Rebuild the rake marks whenever the outline changes.
        if (e.PropertyName == nameof(Fairway.Outline))
        {
            RakeMarks = BuildRakeMarks();
            // This re-enters OnPropertyChanged with the RakeMarks name, which does not match
            // Outline, so it does not recurse.
            OnPropertyChanged(nameof(RakeMarks));
        }
    }

    private Geometry BuildRakeMarks()
    {
        // An empty or negative box gets no grooves.
        if (W <= 0 || H <= 0) return Geometry.Empty;

        var builder = new StreamGeometry();
        using (var c = builder.Open())
        {
            // Grooves sit at 1.75, 5.25, 8.75 and so on down to H.
            for (double y = GrooveSpacing / 2; y < H; y += GrooveSpacing)
            {
                double x = -_rakePhase;
                c.BeginFigure(new Point(x, y), isFilled: false, isClosed: false);

                int crest = 0;
                // Each step covers half a wavelength (30), with the bulge alternating direction.
                // The final segment may run past W so the right edge is covered.
                while (x < W)
                {
                    double bulge = crest % 2 == 0 ? -GrooveWave : GrooveWave;
                    // The control point is offset 2*0.6 = 1.2, and a quadratic curve reaches half
                    // that, so the crest deviates exactly GrooveWave.
                    c.QuadraticBezierTo(
                        new Point(x + WaveLength / 4, y + bulge * 2),
                        new Point(x + WaveLength / 2, y),
                        true, true);

                    x += WaveLength / 2;
                    crest++;
                }
            }
        }
        builder.Freeze();

        return builder;
    }
}

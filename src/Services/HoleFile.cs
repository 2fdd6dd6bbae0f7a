/*
 * Converts between the Hole model and a flat record for JSON layout files. Of flattens the route
 * into alternating X,Y values, rectangles into Piece values and round objects into Disc values,
 * writing contest, results and wind only when present. ToHole reverses this mapping but iterates
 * the arrays without null checks, so IsWhole is the check that a loaded file has every part it
 * needs.
 */
using System.Text.Json.Serialization;
using System.Windows;
using IslandGolf.Models;

namespace IslandGolf.Services;

/// <summary>Serialized shape of a hole layout file.</summary>
public sealed record HoleFile(
    int Number,
    int Par,
    double Distance,
    double[] Route,
    Piece Tee,
    Disc Green,
    Piece[] Fairways,
    Piece[] Bunkers,
    Disc[] Palms,
    Disc[] Boulders,
    int[] Scores,
    string? Contest = null,
    double?[]? Results = null,
    double? WindDirection = null,
    double? WindSpeed = null)
{
    /// <summary>The contest played on the hole.</summary>
    [JsonIgnore]
    public Contest ContestKind => Enum.TryParse<Contest>(Contest, out var c) ? c : Models.Contest.None;

    /// <summary>True when the hole carries every part a full layout needs,
    /// so a missing piece deserializes to null and fails the check rather
    /// than handing the player a half-built hole.</summary>
    [JsonIgnore]
    public bool IsWhole => Route is { Length: >= 4 and var n } && n % 2 == 0
        && Tee is { W: > 0, H: > 0 }
        && Green is { Radius: > 0 }
        && Fairways is not null && Fairways.All(f => f is { W: > 0, H: > 0 })
        && Bunkers is not null && Bunkers.All(b => b is { W: > 0, H: > 0 })
        && Palms is not null && Palms.All(p => p is { Radius: > 0 })
        && Boulders is not null && Boulders.All(b => b is { Radius: > 0 })
        && Scores is not null;

    /// <summary>Wraps a hole around its serializable shape.</summary>
    public static HoleFile Of(Hole hole) => new(
        hole.Number,
        hole.Par,
        hole.TeeToPinDistance,
        [.. hole.Route.SelectMany(p => new[] { p.X, p.Y })],
        new Piece(hole.TeeLoc.X, hole.TeeLoc.Y, hole.TeeLoc.W, hole.TeeLoc.H, hole.TeeLoc.A, 0),
        new Disc(hole.PinLoc.GetCenterPoint().X, hole.PinLoc.GetCenterPoint().Y,
            hole.PinLoc.W * 0.5, hole.PinLoc.Seed, 0),
        [.. hole.Fairways.Select(f => new Piece(f.X, f.Y, f.W, f.H, f.A, f.Seed))],
        [.. hole.Bunkers.Select(b => new Piece(b.X, b.Y, b.W, b.H, b.A, b.Seed))],
        [.. hole.Palms.Select(p => new Disc(p.GetCenterPoint().X, p.GetCenterPoint().Y,
            p.CanopyRadius, p.Seed, p.TrunkRadius))],
        [.. hole.Boulders.Select(b => new Disc(b.GetCenterPoint().X, b.GetCenterPoint().Y,
            b.Radius, b.Seed, 0))],
        hole.Scores,
        hole.Contest == Models.Contest.None ? null : hole.Contest.ToString(),
        hole.Contest == Models.Contest.None ? null : hole.Results,
        hole.HasWind ? hole.Wind.Direction : null,
        hole.HasWind ? hole.Wind.Speed : null);

    /// <summary>Rebuilds the hole from its serializable shape.</summary>
    public Hole ToHole()
    {
        // Contest comes from ContestKind, so a null or unrecognized name becomes None. Route
        // values are read in pairs: six values give three points, and an odd trailing value is
        // dropped by the integer division. The Tee Piece's sixth value is ignored here, matching
        // the 0 that Of writes. Green.Radius was stored as half the pin width, so a pin 40 wide
        // round-trips as radius 20.
        var hole = new Hole
        {
            Number = Number,
            Par = Par,
            Contest = ContestKind,
            TeeToPinDistance = Distance,
            Route = [.. Enumerable.Range(0, Route.Length / 2)
                .Select(i => new Point(Route[i * 2], Route[i * 2 + 1]))],
            TeeLoc = new Tee { W = Tee.W, H = Tee.H, X = Tee.X, Y = Tee.Y, A = Tee.A },
            PinLoc = Pin.Create(new Point(Green.X, Green.Y), Green.Radius, Green.Seed),
        };
        // Each fairway takes its seed through the constructor, and its size, position and angle
        // are then set.
        foreach (var f in Fairways)
            hole.Fairways.Add(new Fairway(f.Seed) { W = f.W, H = f.H, X = f.X, Y = f.Y, A = f.A });
        // Bunkers are rebuilt the same way as fairways.
        foreach (var b in Bunkers)
            hole.Bunkers.Add(new Bunker(b.Seed) { W = b.W, H = b.H, X = b.X, Y = b.Y, A = b.A });
        // The Disc radius is the canopy radius, and Trunk is the trunk radius that Of stored.
        foreach (var p in Palms)
            hole.Palms.Add(new PalmTree(new Point(p.X, p.Y), p.Radius, p.Trunk, p.Seed));
        // Boulders have no trunk, so their Trunk value is not read.
        foreach (var b in Boulders)
            hole.Boulders.Add(new Boulder(new Point(b.X, b.Y), b.Radius, b.Seed));

        hole.SetScores(Scores);
        // Results is null whenever Of saw no contest.
        hole.SetResults(Results);
        // Wind is assigned only when both direction and speed are present; if either is missing,
        // the hole keeps its default Wind.
        if (WindDirection is double direction && WindSpeed is double speed)
            hole.Wind = new Wind(direction, speed);
        return hole;
    }
}

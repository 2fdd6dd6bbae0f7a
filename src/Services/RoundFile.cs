namespace IslandGolf.Services;

/// <summary>
/// A round named and left partly played, as it is saved to disk.
/// </summary>
/// <param name="Name">What it was called when it was put away.</param>
/// <param name="SavedAt">When it was last saved.</param>
/// <param name="Screens">Which screens the round was on.</param>
/// <param name="WindowWidth">The main window's width when the round was put away.</param>
/// <param name="WindowHeight">The main window's height when the round was put away.</param>
/// <param name="PlayArea">Each screen's play area, in <paramref name="Screens"/>'s order.</param>
/// <param name="PlayerNames">The players' names, in turn order.</param>
/// <param name="PlayerColors">The players' chosen colours.</param>
/// <param name="PlayersInRound">How many of the players are playing the round.</param>
/// <param name="ActivePlayer">Whose turn it was.</param>
/// <param name="ActiveHole">Which hole was showing, by its index in the round.</param>
/// <param name="BallX">The ball's horizontal position.</param>
/// <param name="BallY">The ball's vertical position.</param>
/// <param name="Strokes">Strokes taken this turn.</param>
/// <param name="Club">The club's name.</param>
/// <param name="ClubOrientation">The club's orientation.</param>
/// <param name="Holes">The round's holes.</param>
/// <param name="Background">The round's scenery background, by name, or null for none.</param>
/// <param name="PlayerComputers">Each player's "is a computer" flag, parallel to <paramref name="PlayerNames"/>; null on rounds saved without it.</param>
public sealed record RoundFile(
    string Name,
    DateTime SavedAt,
    string[] Screens,
    double WindowWidth,
    double WindowHeight,
    Box[] PlayArea,
    string[] PlayerNames,
    string[] PlayerColors,
    int PlayersInRound,
    int ActivePlayer,
    int ActiveHole,
    double BallX,
    double BallY,
    int Strokes,
    string Club,
    double ClubOrientation,
    HoleFile[] Holes,
    string? Background = null,
    bool[]? PlayerComputers = null)
{
    /// <summary>How many holes the round has.</summary>
    public int HoleCount => Holes.Length;

    /// <summary>Every field there has to be for a round to be reloaded, and every hole whole enough too.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsWhole => Name is not null && Screens is not null && PlayArea is not null
        && PlayArea.All(b => b is not null) && PlayerNames is not null && PlayerColors is not null
        && Holes is [_, _] or [_, _, _, _, _, _, _, _, _] or [_, _, _, _, _, _, _, _, _, _, _, _, _, _, _, _, _, _]
        && Holes.All(h => h is not null && h.IsWhole);
}

/// <summary>
/// The part of a saved round shown in the list of saved rounds.
/// </summary>
/// <param name="Name">What it was called when it was put away.</param>
/// <param name="SavedAt">When it was last saved.</param>
/// <param name="PlayerNames">The players' names, in turn order.</param>
/// <param name="PlayersInRound">How many of the players are playing the round.</param>
/// <param name="ActiveHole">Which hole was showing, by its index in the round.</param>
/// <param name="HoleCount">How many holes the round has.</param>
public sealed record RoundHeader(
    string Name,
    DateTime SavedAt,
    string[] PlayerNames,
    int PlayersInRound,
    int ActiveHole,
    int HoleCount);

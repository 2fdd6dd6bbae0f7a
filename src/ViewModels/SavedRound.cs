namespace IslandGolf.ViewModels;

/// <summary>One row of the clubhouse's saved rounds: where the round lives and what the list shows of it.</summary>
public sealed class SavedRound
{
    /// <summary>
    /// Where the round's file lives. The other members are only what the list shows of it.
    /// </summary>
    public required string Path { get; init; }
    public required string Name { get; init; }
    public required DateTime SavedAt { get; init; }

    /// <summary>How far the round had got: "Hole 4 of 18", or which contest was on.</summary>
    public required string Progress { get; init; }

    /// <summary>The names of the players in the round.</summary>
    public required string Players { get; init; }
}

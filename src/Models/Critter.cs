namespace IslandGolf.Models;

// anything that wanders on an island with a position and heading
// its kind picks how the game window draws it and how it roams
public class Critter
{
    // base kinds
    public const int SandLizard = 0, CollaredLizard = 1, Tarantula = 2, SwampKinds = 3;
    public const int Alligator = 3, Frog = 4, Python = 5, ArcticKinds = 5;
    public const int Penguins = 6, SealOnIce = 7, Seal = 8, PolarBear = 9, SwimmingBear = 10;
    public const int LavaKinds = 3;
    public const int Salamander = 11;
    public const int Raft = 12, RaftRider = 13;
    public const int Tortoise = 14;
    // these fill the 90 unit tile, a critter must stay this near its own origin
    public const double Room = 90;
    // which base kinds the desert island draws from
    public static readonly int[] DesertKinds = { SandLizard, CollaredLizard, Tarantula, Tortoise };
    public double X { get; init; }
    public double Y { get; init; }
    public double A { get; init; }
    public int Kind { get; init; }
    // gators and the like, 1 draws in the base size
    public double Scale { get; init; } = 1;
}

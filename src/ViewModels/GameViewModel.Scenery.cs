using System.Collections.ObjectModel;
using System.Windows;
using IslandGolf.Models;
using IslandGolf.Services;

namespace IslandGolf.ViewModels;

// What stands and wanders on and around the course for its backdrop: the ocean's lighthouse and
// sailboats, and the critters of the desert, the swamp, the ice and the lava.
public partial class GameViewModel
{
    /// <summary>How far a critter on an island keeps off the line of play.</summary>
    private const double CritterClear = 30;

    public ObservableCollection<Lighthouse> Lighthouses { get; } = [];
    public ObservableCollection<Sailboat> Sailboats { get; } = [];
    public ObservableCollection<Critter> Critters { get; } = [];

    /// <summary>The critter kinds of each backdrop: the ones that keep to the islands, and the ones in the water (or the lava).</summary>
    private static (int[] Land, int[] Water) CritterKinds(string background) => background switch
    {
        UserSettings.DesertBackground => (Critter.DesertKinds, []),
        UserSettings.SwampBackground => ([Critter.Frog, Critter.Python], [Critter.Alligator]),
        UserSettings.ArcticBackground => ([Critter.Penguins, Critter.SealOnIce, Critter.PolarBear], [Critter.Seal, Critter.SwimmingBear]),
        UserSettings.LavaBackground => ([Critter.Salamander], [Critter.Raft, Critter.RaftRider]),
        _ => ([], []),
    };

    /// <summary>Sets the backdrop's scenery out afresh over the course.</summary>
    private void PlaceScenery()
    {
        Lighthouses.Clear();
        Sailboats.Clear();
        Critters.Clear();
        // Cleared first, so a round without a course shows no scenery from the last one.
        if (Course is null)
            return;

        if (Settings.Background == UserSettings.OceanBackground)
        {
            if (GroundSpot(Lighthouse.Room) is { } tower)
                Lighthouses.Add(new Lighthouse { X = tower.X, Y = tower.Y });
            // Three to five boats are tried. A try that finds no open water is dropped, so fewer
            // may appear.
            for (int boats = _random.Next(3, 6); boats > 0; boats--)
            {
                if (WaterSpot(Sailboat.Room) is { } at)
                    Sailboats.Add(new Sailboat { X = at.X, Y = at.Y, A = _random.NextDouble() * 360, Kind = _random.Next(Sailboat.Kinds) });
            }
        }

        var (land, water) = CritterKinds(Settings.Background);
        // Four to seven critters. A backdrop with no kinds gets none, because otherwise the kind
        // drawn below would index an empty water list.
        for (int critters = land.Length + water.Length == 0 ? 0 : _random.Next(4, 8); critters > 0; critters--)
        {
            // Drawn evenly over both lists. In the swamp (2 land kinds, 1 water kind), kind 2 maps
            // to water[0].
            int kind = _random.Next(land.Length + water.Length);
            // Land critters keep CritterClear off the line of play. Water critters need only half
            // their room.
            var at = kind < land.Length ? GroundSpot(CritterClear) : WaterSpot(Critter.Room / 2);
            if (at is { } spot)
                Critters.Add(new Critter { X = spot.X, Y = spot.Y, A = _random.NextDouble() * 360,
                    Kind = kind < land.Length ? land[kind] : water[kind - land.Length] });
        }
    }

    /// <summary>
    /// A spot on a fairway that keeps <paramref name="room"/> off every hole's line of play, tee, green,
    /// sand, palms and rocks; null when none turns up.
    /// </summary>
    private Point? GroundSpot(double room)
    {
        var holes = Course!.HoleList;
        // Course is known non-null here: the only caller returns early when there is no course.
        for (int attempt = 0; attempt < 200; attempt++)
        {
            var hole = holes[_random.Next(holes.Count)];
            if (hole.Fairways.Count == 0)
                continue;
            var ground = hole.Fairways[_random.Next(hole.Fairways.Count)];
            var spot = new Point(ground.X + _random.NextDouble() * ground.W, ground.Y + _random.NextDouble() * ground.H);
            // The spot is tested against every hole, not only the one drawn, since another hole's
            // route or hazards can pass over this fairway.
            if (ground.Contains(spot) && holes.All(h => IsClearGround(h, spot, room)))
                return spot;
        }
        return null;
    }

    /// <summary>A spot of open backdrop with <paramref name="room"/> around it, clear of the other scenery; null when none turns up.</summary>
    private Point? WaterSpot(double room)
    {
        for (int attempt = 0; attempt < 100; attempt++)
        {
            // Drawn at least room in from every screen edge.
            var spot = new Point(RandomInRange(room, ScreenWidth - room), RandomInRange(room, ScreenHeight - room));
            if (IsOpenWater(spot, room) && IsClearOfScenery(spot, room))
                return spot;
        }
        return null;
    }

    /// <summary>
    /// Distances are taken from centres, so each object's half-width or radius is added. The tee
    /// gets its full width, which gives it a wider margin.
    /// </summary>
    private static bool IsClearGround(Hole hole, Point spot, double room)
        => DistanceToLine(hole.Route, spot) >= room
           && (spot - hole.TeeLoc.GetCenterPoint()).Length >= room + hole.TeeLoc.W
           && (spot - hole.PinLoc.GetCenterPoint()).Length >= room + hole.PinLoc.W / 2
           && hole.Bunkers.All(b => (spot - b.GetCenterPoint()).Length >= room + b.W / 2)
           && hole.Palms.All(p => (spot - p.GetCenterPoint()).Length >= room + p.CanopyRadius)
           && hole.Boulders.All(b => (spot - b.GetCenterPoint()).Length >= room + b.Radius);
}

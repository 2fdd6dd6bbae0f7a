using IslandGolf.Services;

namespace IslandGolf;

/// <summary>A course backdrop as the player sees it named: the backdrop picker and the board's pill.</summary>
/// <param name="Key">The backdrop's setting, one of <see cref="UserSettings.Backgrounds"/>.</param>
/// <param name="Name">What the backdrop is called.</param>
/// <param name="Description">What is to be seen there.</param>
public sealed record BackdropInfo(string Key, string Name, string Description)
{
    /// <summary>Every backdrop, in the order <see cref="UserSettings.Backgrounds"/> steps through them.</summary>
    public static IReadOnlyList<BackdropInfo> All { get; } =
    [
        new(UserSettings.OceanBackground, "Ocean", "Gulls, a lighthouse in the fog, ships, whales and dolphins."),
        new(UserSettings.LavaBackground, "Volcano", "Bubbling lava, rumbling ground, a dragon and a phoenix."),
        new(UserSettings.DesertBackground, "Desert", "Dunes with dirt bikes and sand rails, hawks and coyotes."),
        new(UserSettings.NightBackground, "Night", "Shooting stars, the northern lights, owls and bats."),
        new(UserSettings.MoonBackground, "Moon", "Craters, a rover, mission chatter and something grey."),
        new(UserSettings.SpaceBackground, "Space", "A black hole, comets, asteroids and flying saucers."),
        new(UserSettings.SwampBackground, "Swamp", "Frogs, crickets, bellowing gators and airboats."),
        new(UserSettings.ArcticBackground, "Arctic", "Cracking ice, seals, penguins, whales and a bush plane."),
        new(UserSettings.EdenBackground, "Eden", "The garden: the lion and the lamb, deer, a peacock and doves."),
        new(UserSettings.SkyBackground, "Sky", "Above the clouds: skylarks, biplanes, balloons and airliners."),
        new(UserSettings.RetroBackground, "Arcade", "An old arcade screen: invaders, barrels and coins."),
        new(UserSettings.HauntedBackground, "Haunted", "A graveyard at night: a tolling bell, crows, ghosts and a witch."),
        new(UserSettings.ClearBackground, "Clear", "No scenery: just the course over the desktop."),
    ];

    /// <summary>The backdrop a setting names.</summary>
    public static BackdropInfo For(string background) => All.First(b => b.Key == background);
}

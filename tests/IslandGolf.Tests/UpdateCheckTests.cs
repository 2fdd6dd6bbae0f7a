/*
 * Checks that UpdateCheck offers an update only when the feed announces a version above the
 * running one, and offers none when the feed can't be reached. vendor.Announce changes the version
 * the feed reports between checks.
 */
using System.Reflection;
using IslandGolf.Services;

namespace IslandGolf.Tests;

[Collection(VendorServices.Name)]
public class UpdateCheckTests(VendorServices vendor)
{
    /// <summary>
    /// The informational version may end in "+" and build metadata; cutting it off leaves a string
    /// that Version.Parse accepts.
    /// </summary>
    private static string Running => typeof(UpdateCheck).Assembly
        .GetCustomAttribute<AssemblyInformationalVersionAttribute>()!.InformationalVersion.Split('+')[0];

    [Fact]
    public async Task Only_a_newer_release_is_offered()
    {
        Environment.SetEnvironmentVariable("CALVINIX_UPDATE_ENDPOINT", vendor.Server.Address + "/api/update/islandgolf/");
        var updates = new UpdateCheck(new UserSettings());
        var version = Version.Parse(Running);

        // Raising the minor number, for example from 1.2 to 1.3, makes a newer release; the same
        // version and an older one must not be offered.
        vendor.Announce($"{version.Major}.{version.Minor + 1}");
        await updates.CheckAsync(true);
        Assert.True(updates.IsAvailable);

        vendor.Announce(Running);
        await updates.CheckAsync(true);
        Assert.False(updates.IsAvailable);

        vendor.Announce("0.9.0");
        await updates.CheckAsync(true);
        Assert.False(updates.IsAvailable);
    }

    [Fact]
    public async Task An_unreachable_feed_offers_no_update()
    {
        // The test expects nothing to answer at this address, so the check ends with no update
        // offered.
        Environment.SetEnvironmentVariable("CALVINIX_UPDATE_ENDPOINT", "http://127.0.0.1:9/api/update/islandgolf/");
        var updates = new UpdateCheck(new UserSettings());

        await updates.CheckAsync(true);

        Assert.False(updates.IsAvailable);
    }
}

/*
 * Checks that a key unlocks the full game only when the licence server accepts it: a refused key,
 * a hand-written licence.json and an unreachable server all leave StoreLicense without the full
 * game. DirectLicence sends keys to the address in CALVINIX_LICENCE_ENDPOINT, and StoreLicense
 * wraps it and learns its state only through RefreshAsync.
 */
using BravoTra.Diagnostics;
using IslandGolf.Services;
using VendorStandIn;

namespace IslandGolf.Tests;

[Collection(VendorServices.Name)]
public class LicenceTests(VendorServices vendor)
{
    private static string Stored => Path.Combine(AppLog.BaseFolder, "licence.json");

    [Fact]
    public async Task A_key_the_licence_server_refuses_leaves_the_free_trial()
    {
        Environment.SetEnvironmentVariable("CALVINIX_LICENCE_ENDPOINT", vendor.Server.Address + "/api/licence/");

        // The key goes in with spaces around it, and the server's refusal text must come back
        // unchanged as Message.
        var result = await new DirectLicence().ActivateAsync(" ISLE-2024-GOLF ");

        Assert.False(result.Ok);
        Assert.Equal(StandIn.Refusal, result.Message);
        Assert.False(File.Exists(Stored));
        // A new StoreLicense plays the game's next start; with no stored file it stays on the
        // trial.
        var nextRun = new StoreLicense(new DirectLicence());
        await nextRun.RefreshAsync();
        Assert.False(nextRun.IsFull);

        // A licence.json written by hand: its key is kept, but the server refuses it.
        Directory.CreateDirectory(AppLog.BaseFolder);
        File.WriteAllText(Stored, """{"key":"MADE-UP-KEY","activatedAt":"2026-12-01T00:00:00+00:00"}""");
        try
        {
            // The key in the hand-written file is read, but the server refuses it, so IsFull stays
            // false.
            var handWritten = new StoreLicense(new DirectLicence());
            await handWritten.RefreshAsync();
            Assert.False(handWritten.IsFull);
        }
        finally { File.Delete(Stored); }
    }

    [Fact]
    public async Task An_unreachable_licence_server_unlocks_nothing()
    {
        // The test expects nothing to answer here, and the message must say the server couldn't be
        // reached.
        Environment.SetEnvironmentVariable("CALVINIX_LICENCE_ENDPOINT", "http://127.0.0.1:9/api/licence/");
        var direct = new DirectLicence();
        var licence = new StoreLicense(direct);

        var result = await direct.ActivateAsync("ISLE-2024-GOLF");
        await licence.RefreshAsync();

        Assert.False(result.Ok);
        Assert.Contains("couldn't be reached", result.Message);
        Assert.False(licence.IsFull);
    }
}

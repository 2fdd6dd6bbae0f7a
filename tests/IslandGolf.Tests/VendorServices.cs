using VendorStandIn;

namespace IslandGolf.Tests;

/// <summary>
/// The stand-in for the vendor's web services, on a free port of 127.0.0.1 for the tests that talk to it.
/// They share CrashReporter's static state and the CALVINIX_* environment variables, so they run one at a time.
/// </summary>
[CollectionDefinition(Name)]
public sealed class VendorServices : ICollectionFixture<VendorServices>, IAsyncLifetime
{
    public const string Name = "Vendor services";

    public StandIn Server { get; private set; } = null!;

    public async Task InitializeAsync() =>
        Server = await StandIn.StartAsync(0, Path.Combine(TestFolder.Root, "vendor"));

    public async Task DisposeAsync() => await Server.DisposeAsync();

    /// <summary>The newest release the stand-in's update feed announces.</summary>
    public void Announce(string version) => File.WriteAllText(Path.Combine(Server.Folder, "version.txt"), version);
}

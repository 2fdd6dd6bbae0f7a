using System.Runtime.CompilerServices;

namespace IslandGolf.Tests;

/// <summary>Points LocalApplicationData (XDG_DATA_HOME here) at a temporary folder before any test runs,
/// so settings, rounds, logs and reports never touch the user's own.</summary>
internal static class TestFolder
{
    /// <summary>
    /// A fresh GUID keeps concurrent runs apart.
    /// </summary>
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "islandgolf-tests-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Module initializers run before any test in this assembly, so nothing reads the data folder
    /// first.
    /// </summary>
    [ModuleInitializer]
    internal static void Init()
    {
        Directory.CreateDirectory(Root);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
    }

    public static string Game => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IslandGolf");
}

using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;

using BravoTra.Diagnostics;

namespace IslandGolf.Services;

/// <summary>
/// Asks the vendor's update feed for the newest release and compares it with the running one.
/// </summary>
/// <remarks>
/// The feed answers <c>{"version": "1.2.0", "page": "https://…"}</c>. <c>CALVINIX_UPDATE_ENDPOINT</c>
/// overrides the built-in feed (tests and self-hosters), as <c>CALVINIX_CRASH_ENDPOINT</c> does for crash reports.
/// </remarks>
public partial class UpdateCheck : ObservableObject
{
    private const string DefaultEndpoint = "https://vendor.example/api/update/islandgolf/";

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };

    private readonly UserSettings _settings;
    private string _page = "https://golfmaker.example/islandgolf/";

    /// <summary>A newer release than this one is out.</summary>
    [ObservableProperty]
    private bool _isAvailable;

    public UpdateCheck(UserSettings settings) => _settings = settings;

    private static string Endpoint
    {
        get
        {
            var env = Environment.GetEnvironmentVariable("CALVINIX_UPDATE_ENDPOINT");
            return string.IsNullOrEmpty(env) ? DefaultEndpoint : env;
        }
    }

    /// <summary>The check when the game opens, if the player keeps it on.</summary>
    public void Start() => _ = CheckAsync(false);

    /// <summary>Asks the feed; <paramref name="userAsked"/> checks even with the setting off. Never throws.</summary>
    public async Task CheckAsync(bool userAsked)
    {
        if (!userAsked && !_settings.CheckForUpdates) return;
        try
        {
            Feed? feed = await Http.GetFromJsonAsync<Feed>(Endpoint, Json);
            Version running = Parse(typeof(UpdateCheck).Assembly
                .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion) ?? new Version(0, 0, 0, 0);
            IsAvailable = Parse(feed?.Version) is { } newest && newest > running;
            if (feed?.Page is { Length: > 0 } page) _page = page;
            AppLog.Info($"Update check: {feed?.Version} is the newest, {running} is running");
        }
        catch (Exception ex)
        {
            AppLog.Warn($"Update check failed: {ex.Message}");
        }
    }

    /// <summary>Opens the download page.</summary>
    public void OpenPage()
    {
        try
        {
            Process.Start(new ProcessStartInfo(_page) { UseShellExecute = true })?.Dispose();
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            AppLog.Warn($"Couldn't open {_page}: {ex.Message}");
        }
    }

    /// <summary>"1.2", "1.2.0" and "1.2.0+abc" are the same release.</summary>
    private static Version? Parse(string? text) =>
        Version.TryParse(text?.Split('+', '-')[0], out Version? v)
            ? new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0))
            : null;

    private sealed record Feed(string? Version, string? Page);
}

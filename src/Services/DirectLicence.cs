using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

using BravoTra.Diagnostics;

namespace IslandGolf.Services;

/// <summary>What the licence server said about a key.</summary>
public sealed record ActivationResult(bool Ok, string Message);

/// <summary>
/// The website build's licence: a key bought on the vendor's site, activated once against the
/// vendor's licence server and kept in <c>licence.json</c> so the game stays unlocked.
/// </summary>
/// <remarks>
/// Only the server's yes unlocks. <c>CALVINIX_LICENCE_ENDPOINT</c> overrides the built-in server
/// (tests and self-hosters), as <c>CALVINIX_CRASH_ENDPOINT</c> does for crash reports.
/// </remarks>
public class DirectLicence
{
    private const string DefaultEndpoint = "https://vendor.example/api/licence/";

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };

    private Activation? _activation;

    public DirectLicence()
    {
        try
        {
            if (File.Exists(FilePath))
                _activation = JsonSerializer.Deserialize<Activation>(File.ReadAllText(FilePath), Json);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            AppLog.Warn($"The saved activation couldn't be read: {ex.Message}");
            Notice = "The saved activation couldn't be read. Please enter your key again.";
        }
    }

    private static string Endpoint
    {
        get
        {
            var env = Environment.GetEnvironmentVariable("CALVINIX_LICENCE_ENDPOINT");
            return string.IsNullOrEmpty(env) ? DefaultEndpoint : env;
        }
    }

    private static string FilePath => Path.Combine(AppLog.BaseFolder, "licence.json");

    /// <summary>Shown above the key box when something needs saying first.</summary>
    public string? Notice { get; }

    /// <summary>Whether a key was activated here and the licence server still says yes to it.</summary>
    public async Task<bool> IsActivatedAsync() => _activation is { Key.Length: > 0 } kept && (await ActivateAsync(kept.Key)).Ok;

    public async Task<ActivationResult> ActivateAsync(string key)
    {
        key = key.Trim();
        try
        {
            using var response = await Http.PostAsJsonAsync(Endpoint, new { product = "islandgolf", key }, Json);
            Reply? reply = null;
            try { reply = await response.Content.ReadFromJsonAsync<Reply>(Json); }
            catch (JsonException) { }

            if (!response.IsSuccessStatusCode || reply is not { Ok: true })
            {
                AppLog.Info($"Key refused: {(int)response.StatusCode} {reply?.Message}");
                return new ActivationResult(false, reply?.Message is { Length: > 0 } m ? m : "The key wasn't accepted.");
            }

            _activation = new Activation(key, DateTimeOffset.Now);
            Save();
            AppLog.Info("Key activated");
            return new ActivationResult(true, reply.Message ?? "");
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            AppLog.Warn($"The licence server couldn't be reached: {ex.Message}");
            return new ActivationResult(false, "The licence server couldn't be reached. Check the connection and try again.");
        }
    }

    private void Save()
    {
        try
        {
            Directory.CreateDirectory(AppLog.BaseFolder);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(_activation, Json));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            AppLog.Warn($"The activation couldn't be saved: {ex.Message}");
        }
    }

    private sealed record Reply(bool Ok, string? Message);

    private sealed record Activation(string Key, DateTimeOffset ActivatedAt);
}

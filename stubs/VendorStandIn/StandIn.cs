// A stand-in for the vendor's web services, for tests and development on this machine only; not the vendor's server.
// It stores each crash report or log it receives and answers its number, refuses every licence key,
// and announces as the newest release the version it was given (or its folder's version.txt).
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace VendorStandIn;

public sealed class StandIn : IAsyncDisposable
{
    public const string Refusal = "This key was not accepted. (The stand-in licence server accepts no key.)";

    private readonly WebApplication _app;
    private int _lastId;

    private StandIn(WebApplication app, string folder, string? version)
    {
        _app = app;
        Folder = folder;
        Directory.CreateDirectory(Reports);
        _lastId = Directory.GetFiles(Reports, "report-*.json").Length;

        app.MapPost("/api/crash", Receive);
        app.MapPost("/api/licence", () => Results.Json(new { ok = false, message = Refusal }, statusCode: 403));
        app.MapGet("/api/update/{product}", () => Results.Json(new
        {
            version = version ?? ReadVersion(),
            page = "https://golfmaker.example/islandgolf/",
        }));
    }

    /// <summary>http://127.0.0.1:port</summary>
    public string Address => _app.Urls.First();

    public string Folder { get; }

    /// <summary>Each report received, as report-N.json.</summary>
    public string Reports => Path.Combine(Folder, "reports");

    /// <summary>Starts on 127.0.0.1; port 0 takes any free port.</summary>
    public static async Task<StandIn> StartAsync(int port, string folder, string? version = null)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        var standIn = new StandIn(builder.Build(), folder, version);
        await standIn._app.StartAsync();
        return standIn;
    }

    public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

    public ValueTask DisposeAsync() => _app.DisposeAsync();

    private async Task<IResult> Receive(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body);
        string body = await reader.ReadToEndAsync();
        try { JsonDocument.Parse(body).Dispose(); }
        catch (JsonException) { return Results.BadRequest(new { message = "Not a JSON report." }); }

        int id = Interlocked.Increment(ref _lastId);
        await File.WriteAllTextAsync(Path.Combine(Reports, $"report-{id}.json"), body);
        return Results.Json(new { id });
    }

    private string ReadVersion()
    {
        string file = Path.Combine(Folder, "version.txt");
        return File.Exists(file) ? File.ReadAllText(file).Trim() : "1.0.0";
    }
}

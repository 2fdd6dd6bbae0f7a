/*
 * Checks CrashReporter against the crash endpoint of the shared vendor server: a pending report
 * left by an earlier run, a pending report refused as too large, and logs sent on request. xUnit
 * runs the constructor before each test, so every test starts with CALVINIX_CRASH_ENDPOINT
 * pointing at the fixture and with Start already called. Received reads back what the server
 * stored, found by the report number the client got.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using BravoTra.Diagnostics;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace IslandGolf.Tests;

[Collection(VendorServices.Name)]
public class CrashSendingTests
{
    private readonly VendorServices _vendor;

    public CrashSendingTests(VendorServices vendor)
    {
        _vendor = vendor;
        Environment.SetEnvironmentVariable("CALVINIX_CRASH_ENDPOINT", vendor.Server.Address + "/api/crash/");
        CrashReporter.Start("islandgolf", "Island Golf", "wpf");
    }

    /// <summary>
    /// The server keeps each accepted report as report-{id}.json in its Reports folder, and the id
    /// comes from the client's log or from SendLogsAsync.
    /// </summary>
    private string Received(int id) => File.ReadAllText(Path.Combine(_vendor.Server.Reports, $"report-{id}.json"));

    [Fact]
    public async Task A_pending_report_from_an_earlier_run_is_sent_gets_its_number_and_is_removed()
    {
        var pending = Path.Combine(AppLog.BaseFolder, "Pending");
        // Clearing the folder first leaves this test's file as the only pending report.
        if (Directory.Exists(pending)) Directory.Delete(pending, recursive: true);
        Directory.CreateDirectory(pending);
        var file = Path.Combine(pending, $"crash-{DateTime.Now:yyyyMMdd-HHmmss-fff}.json");
        // Build makes a real report from an exception, and the web serializer defaults write its
        // property names in camelCase.
        var earlier = CrashReporter.Build(new InvalidOperationException("ball lost in the lagoon"), kind: "crash");
        File.WriteAllText(file, JsonSerializer.Serialize(earlier, new JsonSerializerOptions(JsonSerializerDefaults.Web)));
        CrashReporter.Ask = prompt => new CrashAnswer(Send: true, AlwaysSend: false, Note: null, Contact: null);

        await CrashReporter.SendPendingAsync();

        Assert.False(File.Exists(file));
        // The number is taken from the last "Report sent (#n)" line in the log tail, so the number
        // of an earlier report in the same log is not picked up.
        var id = int.Parse(Regex.Matches(AppLog.Tail(), @"Report sent \(#(\d+)\)").Last().Groups[1].Value);
        Assert.Contains("ball lost in the lagoon", Received(id));
    }

    [Fact]
    public async Task A_pending_report_refused_as_too_large_even_with_a_short_log_is_dropped()
    {
        // A separate minimal app on port 0 (a free port picked at start) answers every POST with
        // 413, whatever the report's size.
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        await using var tooLarge = builder.Build();
        tooLarge.MapPost("/api/crash", () => Results.StatusCode(StatusCodes.Status413PayloadTooLarge));
        await tooLarge.StartAsync();
        Environment.SetEnvironmentVariable("CALVINIX_CRASH_ENDPOINT", tooLarge.Urls.First() + "/api/crash/");
        var pending = Path.Combine(AppLog.BaseFolder, "Pending");
        if (Directory.Exists(pending)) Directory.Delete(pending, recursive: true);
        Directory.CreateDirectory(pending);
        var file = Path.Combine(pending, "crash-20260101-000000-000.json");
        // A tiny file shows that a 413 drops the report even when the report is small.
        File.WriteAllText(file, "{\"product\": \"islandgolf\"}");
        CrashReporter.Ask = prompt => new CrashAnswer(Send: true, AlwaysSend: false, Note: null, Contact: null);

        await CrashReporter.SendPendingAsync();

        Assert.False(File.Exists(file));
    }

    [Fact]
    public async Task Sending_the_log_sends_the_recent_log()
    {
        AppLog.Info("Holed out on the 2nd in 4");
        CrashReporter.Ask = prompt =>
        {
            Assert.Equal(CrashPromptMode.SendLogs, prompt.Mode);
            return new CrashAnswer(Send: true, AlwaysSend: false, Note: "the wind felt odd", Contact: null);
        };

        // SendLogsAsync returns the outcome together with the number the server gave the report,
        // and Received uses that number to find it.
        var (outcome, id) = await CrashReporter.SendLogsAsync();

        Assert.Equal(SendLogsOutcome.Sent, outcome);
        var sent = JsonDocument.Parse(Received(id)).RootElement;
        // The sent JSON holds the recent log under "log" and the player's note under "userNote".
        Assert.Contains("Holed out on the 2nd in 4", sent.GetProperty("log").GetString());
        Assert.Equal("the wind felt odd", sent.GetProperty("userNote").GetString());
    }
}

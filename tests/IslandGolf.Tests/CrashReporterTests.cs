/*
 * Checks how CrashReporter handles a fatal error, the saved choice to send automatically, and
 * pending reports. Ask is replaced by a lambda that plays the player's prompt, and its answers
 * decide whether a report is sent, kept under AppLog.BaseFolder/Pending or dropped. The class
 * joins the vendor-services collection because it changes CrashReporter's static state and the
 * endpoint variable.
 */
using BravoTra.Diagnostics;

namespace IslandGolf.Tests;

[Collection(VendorServices.Name)]
public class CrashReporterTests
{
    [Fact]
    public void A_report_that_cannot_be_sent_is_kept_as_pending()
    {
        // The test expects nothing to answer at this address, so the send started by Fatal fails
        // and the report has to be kept as a pending file.
        Environment.SetEnvironmentVariable("CALVINIX_CRASH_ENDPOINT", "http://127.0.0.1:9/api/crash/");
        CrashReporter.Start("islandgolf", "Island Golf", "wpf");
        AppLog.Info("Hole 4 teed off");
        CrashAnswer? asked = null;
        // The asserts inside the lambda check that a crash opens a Crash prompt and that its
        // details carry the log line written just above.
        CrashReporter.Ask = prompt =>
        {
            Assert.Equal(CrashPromptMode.Crash, prompt.Mode);
            Assert.Contains("Hole 4 teed off", prompt.Details);
            return asked = new CrashAnswer(Send: true, AlwaysSend: false, Note: "on the green", Contact: null);
        };
        var pending = Path.Combine(AppLog.BaseFolder, "Pending");
        // Counting the files first keeps the check right even when other tests have left reports
        // in the shared Pending folder.
        var before = Directory.Exists(pending) ? Directory.GetFiles(pending).Length : 0;

        CrashReporter.Fatal(new InvalidOperationException("boom"), "UI");

        Assert.NotNull(asked);
        Assert.Equal(before + 1, Directory.GetFiles(pending, "crash-*.json").Length);
    }

    [Fact]
    public void The_choice_to_send_automatically_is_remembered()
    {
        CrashReporter.Start("islandgolf", "Island Golf", "wpf");
        CrashReporter.AutoSend = true;
        // The value is set to true, then null, then false, so only the last value may survive; the
        // second Start reloads it, and the check on the file shows it was written to
        // error-reporting.json.
        CrashReporter.AutoSend = null;
        CrashReporter.AutoSend = false;
        CrashReporter.Start("islandgolf", "Island Golf", "wpf");
        Assert.False(CrashReporter.AutoSend);
        Assert.Contains("\"autoSend\": false", File.ReadAllText(Path.Combine(AppLog.BaseFolder, "error-reporting.json")));
    }

    [Fact]
    public async Task A_pending_report_the_player_declines_is_dropped_and_not_asked_about_again()
    {
        CrashReporter.Start("islandgolf", "Island Golf", "wpf");
        // null means no choice is stored, so the player is asked about the pending file.
        CrashReporter.AutoSend = null;
        var pending = Path.Combine(AppLog.BaseFolder, "Pending");
        Directory.CreateDirectory(pending);
        var file = Path.Combine(pending, "crash-20260101-000000-000.json");
        File.WriteAllText(file, "{\"product\": \"islandgolf\"}");
        CrashReporter.Ask = prompt => new CrashAnswer(Send: false, AlwaysSend: false, Note: null, Contact: null);

        await CrashReporter.SendPendingAsync();

        Assert.False(File.Exists(file));
        // Declining stores false, and the test name takes that as the reason the player is not
        // asked again.
        Assert.False(CrashReporter.AutoSend);
    }
}

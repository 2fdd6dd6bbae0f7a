/*
 * A static crash reporter. Start records product details, loads the stored reporting choice and
 * install id, and hooks process-wide exception events. Fatal turns the first unhandled exception
 * of a run into a report, saves it to a pending folder, runs the host's BeforeClose hook, and then
 * either sends it at once or asks through the host-supplied Ask callback; Apply carries out the
 * answer. Reports that were not sent stay on disk, and SendPendingAsync offers or sends them on a
 * later start. Build and Scrub produce every report, and SendAsync posts it, telling a lost
 * connection apart from a final refusal.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace BravoTra.Diagnostics;

/// <summary>
/// One shared crash reporter.
/// </summary>
public static class CrashReporter
{
    public static string Product { get; private set; } = "";
    public static string AppName { get; private set; } = "";
    public static string Platform { get; private set; } = "";
    public static string Version { get; private set; } = "";

    /// <summary>Endpoint for tests and self-hosters (CALVINIX_CRASH_ENDPOINT overrides the built-in one).</summary>
    private const string DefaultEndpoint = "https://vendor.example/api/crash/";
    /// <summary>
    /// Read on every access: a non-empty environment variable replaces the built-in endpoint,
    /// otherwise the default is used.
    /// </summary>
    public static string Endpoint
    {
        get
        {
            var env = Environment.GetEnvironmentVariable("CALVINIX_CRASH_ENDPOINT");
            return string.IsNullOrEmpty(env) ? DefaultEndpoint : env;
        }
    }

    public static Func<CrashPrompt, CrashAnswer>? Ask { get; set; }
    /// <summary>Called before asking after a crash, so the app can step back cleanly (stop sounds).</summary>
    public static Action? BeforeClose { get; set; }

    /// <summary>Whether reports are sent without asking (null until the player chooses).</summary>
    public static bool? AutoSend
    {
        get => _settings.AutoSend;
        // The setter writes the settings file immediately, so a choice made in a crash dialog
        // survives the process ending.
        set { _settings.AutoSend = value; SaveSettings(); }
    }

    /// <summary>
    /// At most this many pending reports are kept; SendPendingAsync deletes the older ones unsent.
    /// </summary>
    private const int KeepPending = 5;

    /// <summary>
    /// Shared by the pending files, the settings file and the upload body, so files written by
    /// SavePending read back into CrashReport with the same camel-case names.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true,
    };
    /// <summary>
    /// Ten seconds per request; SendNow waits at most twelve seconds for the whole send.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };
    /// <summary>
    /// Signatures of handled errors already reported this run. It is locked because Handled can be
    /// called from any thread.
    /// </summary>
    private static readonly HashSet<string> HandledSent = [];
    /// <summary>
    /// 0 until the first Fatal call, then 1, swapped atomically.
    /// </summary>
    private static int _crashing;
    private static Settings _settings = new();

    private sealed class Settings
    {
        public bool? AutoSend { get; set; }
        /// <summary>
        /// A new random id is made whenever Settings is created, so it stays stable across runs
        /// only once the file has been written.
        /// </summary>
        public string InstallId { get; set; } = Guid.NewGuid().ToString();
    }

    private static string PendingFolder => Path.Combine(AppLog.BaseFolder, "Pending");
    private static string SettingsFile => Path.Combine(AppLog.BaseFolder, "error-reporting.json");

    /// <summary>Call first thing in the app's entry point, before any UI.</summary>
    public static void Start(string product, string appName, string platform)
    {
        Product = product;
        AppName = appName;
        Platform = platform;
        Version = ReadVersion();
        LoadSettings();
        AppLog.Info($"{appName} {Version} starting on {OsText()}, {RuntimeInformation.FrameworkDescription}");

        if (Debugger.IsAttached) return;   // developers want crashes to break in, not beg

        // Background-thread crashes pass canAsk false, so the report is only saved and is offered
        // on the next start. A thrown object that is not an Exception is wrapped so it can still
        // be reported.
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            Fatal(e.ExceptionObject as Exception ?? new Exception(e.ExceptionObject?.ToString()), "background thread", canAsk: false);
        // Unobserved task errors are only logged and marked observed, so they never end the
        // process or produce a report.
        TaskScheduler.UnobservedTaskException += (_, e) =>
        {
            AppLog.Error("Unobserved task error", e.Exception);
            e.SetObserved();
        };

        // This only logs a warning; the app checks TestCrashRequested itself and calls
        // ThrowTestCrash.
        if (Environment.GetEnvironmentVariable("CALVINIX_TEST_CRASH") == "1"
            || Environment.GetCommandLineArgs().Contains("--test-crash"))
        {
            AppLog.Warn("Test crash requested: the first UI action will throw (ThrowTestCrash).");
        }
    }

    /// <summary>Whether --test-crash / CALVINIX_TEST_CRASH=1 was given, so the app can throw from its own first UI action.</summary>
    public static bool TestCrashRequested =>
        Environment.GetEnvironmentVariable("CALVINIX_TEST_CRASH") == "1"
        || Environment.GetCommandLineArgs().Contains("--test-crash");

    public static void ThrowTestCrash() =>
        throw new InvalidOperationException("Test crash (--test-crash), not a real problem.");

    /// <summary>An unhandled exception: save it, step back, ask the player when they are back at Windows.</summary>
    public static void Fatal(Exception ex, string where, bool canAsk = true)
    {
        AppLog.Error($"Unhandled error ({where})", ex);
        if (Interlocked.Exchange(ref _crashing, 1) == 1) return;   // one report per run

        try
        {
            var report = Build(ex, kind: "crash");
            var pending = SavePending(report);   // safety net, and the normal offline path

            try { BeforeClose?.Invoke(); }       // stop the sound before the question appears
            catch (Exception e) { AppLog.Error("Saving before closing failed", e); }

            // Without asking, the saved file is left for SendPendingAsync on the next run.
            if (!canAsk) return;

            // When automatic sending is on and the send succeeds, the player is only told and the
            // answer is ignored. If sending fails or times out, the normal question is asked
            // instead, with the always-send box showing the current choice.
            if (AutoSend == true && SendNow(report, pending))
            {
                Ask?.Invoke(new CrashPrompt(
                    CrashPromptMode.CrashAlreadySent,
                    AppName,
                    Preview(report),
                    true));
            }
            else
            {
                Apply(Ask?.Invoke(new CrashPrompt(CrashPromptMode.Crash, AppName, Preview(report), AutoSend == true)), report, pending);
            }
        }
        catch (Exception e) { AppLog.Error("Crash reporting failed", e); }
    }

    /// <summary>A handled exception worth knowing about (opt-in players only, few per run).</summary>
    public static void Handled(Exception ex, string what)
    {
        AppLog.Error(what, ex);
        // Reports only for players who opted in, and never under a debugger.
        if (AutoSend != true || Debugger.IsAttached) return;

        // The signature joins the caller's text, the exception type and the throwing method. Once
        // five different signatures are stored, any sixth error is dropped, as is any repeat of
        // the first five.
        var sig = $"{what}|{ex.GetType().FullName}|{ex.TargetSite}";
        lock (HandledSent)
        {
            if (HandledSent.Count >= 5 || !HandledSent.Add(sig)) return;
        }
        var report = Build(ex, kind: "error");
        // Fire and forget: nothing is saved to disk and send failures are ignored.
        _ = Task.Run(async () => { try { await SendAsync(report); } catch (Exception) { } });
    }

    /// <summary>
    /// After the start-up window has appeared: send the newest saved reports that were never
    /// sent (and were never refused), keep five. Asks when the player has not chosen to send automatically.
    /// </summary>
    public static async Task SendPendingAsync()
    {
        try
        {
            if (!Directory.Exists(PendingFolder)) return;

            // File names carry a sortable timestamp (crash-yyyyMMdd-HHmmss-fff), so descending
            // name order puts the newest first; every file past the first five is deleted unsent.
            var files = new DirectoryInfo(PendingFolder).GetFiles("*.json").OrderByDescending(f => f.Name).ToList();
            foreach (var old in files.Skip(KeepPending)) TryDelete(old.FullName);

            foreach (var file in files.Take(KeepPending))
            {
                CrashReport? report;
                // Files that cannot be read, or that deserialize to nothing, are deleted rather
                // than retried.
                try { report = JsonSerializer.Deserialize<CrashReport>(File.ReadAllText(file.FullName), Json); }
                catch (Exception) { TryDelete(file.FullName); continue; }
                if (report is null) { TryDelete(file.FullName); continue; }

                if (AutoSend != true)
                {
                    var answer = Ask?.Invoke(new CrashPrompt(CrashPromptMode.Pending, AppName, Preview(report), false));
                    if (answer is null) return;          // no interface: stay silent, keep the files
                    if (answer.AlwaysSend) AutoSend = true;
                    if (!answer.Send)
                    {
                        // A decline records never-send only when the player had made no choice
                        // yet. The declined file is deleted so it is not asked about again.
                        if (AutoSend is null) AutoSend = false;
                        TryDelete(file.FullName);
                        continue;
                    }
                    report.UserNote = answer.Note;
                    report.Contact = answer.Contact;
                }

                // With automatic sending on, files go out without asking. A refused file counts as
                // done and is deleted. A connection failure stops the loop, so the remaining files
                // wait for the next start as well.
                var result = await SendAsync(report);
                if (result.Done) TryDelete(file.FullName);
                else return;   // no connection: leave the rest for next time
            }
        }
        catch (Exception e) { AppLog.Error("Sending pending reports failed", e); }
    }

    /// <summary>
    /// The player chose to send the log: build a report from what happened, let them type
    /// a note and send it.
    /// </summary>
    public static async Task<(SendLogsOutcome Outcome, int Id)> SendLogsAsync()
    {
        // A report with no exception, carrying only the scrubbed log tail.
        var report = Build(null, kind: "report");
        var answer = Ask?.Invoke(new CrashPrompt(CrashPromptMode.SendLogs, AppName, Preview(report), AutoSend == true));
        if (answer is null || !answer.Send) return (SendLogsOutcome.Canceled, 0);
        report.UserNote = answer.Note;
        report.Contact = answer.Contact;

        var result = await SendAsync(report);
        // Counts as sent whenever the server replied with success, even when its reply had no id
        // and 0 came back.
        return result.Id is int id ? (SendLogsOutcome.Sent, id) : (SendLogsOutcome.Failed, 0);
    }

    public static CrashReport Build(Exception? ex, string kind)
    {
        var report = new CrashReport
        {
            Product = Product,
            Version = Version,
            Platform = Platform,
            Kind = kind,
            OccurredAt = DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"),
            Os = OsText(),
            Runtime = RuntimeInformation.FrameworkDescription,
            InstallId = _settings.InstallId,
            ExceptionType = ex?.GetType().FullName ?? "",
            Message = ex?.Message ?? "",
            Stack = ex?.ToString() ?? "",
            Log = AppLog.Tail(),
        };
        // Only these three free-text fields are scrubbed, since paths and names reach them through
        // exception text and the log.
        report.Message = Scrub(report.Message);
        report.Stack = Scrub(report.Stack);
        report.Log = Scrub(report.Log);
        return report;
    }

    /// <summary>What the player reads in the crash window before deciding.</summary>
    public static string Preview(CrashReport r) =>
        $"{r.Product} {r.Version} ({r.Platform}) on {r.Os}, {r.Runtime}{Environment.NewLine}" +
        $"Install id: {r.InstallId} (random, not linked to you){Environment.NewLine}{Environment.NewLine}" +
        (r.Stack.Length > 0 ? r.Stack + Environment.NewLine + Environment.NewLine : "") +
        "Recent log:" + Environment.NewLine + r.Log;

    /// <summary>Replace the Windows user name, computer name and profile folder with placeholders.</summary>
    public static string Scrub(string text)
    {
        if (string.IsNullOrEmpty(text)) return text;
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        // A length above 3 skips a profile path that is only a drive root such as C:\, which would
        // otherwise be replaced inside every path. Both the backslash and forward-slash forms are
        // replaced.
        if (home.Length > 3)
        {
            text = text.Replace(home, "%USERPROFILE%", StringComparison.OrdinalIgnoreCase);
            text = text.Replace(home.Replace('\\', '/'), "%USERPROFILE%", StringComparison.OrdinalIgnoreCase);
        }
        // Names shorter than three characters are skipped. The lookarounds match whole words only:
        // for a machine named DESK1, "DESK1 failed" becomes "<pc> failed", but "DESK12" is left
        // alone.
        foreach (var name in new[] { Environment.UserName, Environment.MachineName })
        {
            if (name.Length < 3) continue;
            text = Regex.Replace(text, @"(?<![\w])" + Regex.Escape(name) + @"(?![\w])",
                name == Environment.UserName ? "<user>" : "<pc>", RegexOptions.IgnoreCase);
        }
        return text;
    }

    private static void Apply(CrashAnswer? answer, CrashReport report, string? pending)
    {
        // With no dialog available, the pending file stays for the next start.
        if (answer is null) return;
        if (answer.AlwaysSend) AutoSend = true;
        if (!answer.Send)
        {
            // The first refusal with no earlier choice is stored as never-send, and the saved file
            // is deleted because the player declined.
            if (AutoSend is null) AutoSend = false;
            if (pending != null) TryDelete(pending);
            return;
        }
        report.UserNote = answer.Note;
        report.Contact = answer.Contact;
        SendNow(report, pending);
    }

    /// <summary>Send from the crash path, waiting a little; false if it was not sent in time.</summary>
    private static bool SendNow(CrashReport report, string? pending)
    {
        try
        {
            // The send runs on the thread pool and is waited on synchronously, because Fatal is a
            // synchronous method that cannot await. On a timeout the pending file is kept.
            var task = Task.Run(() => SendAsync(report));
            if (!task.Wait(TimeSpan.FromSeconds(12))) return false;
            if (task.Result.Done && pending != null) TryDelete(pending);
            // True only when the server accepted the report; a final refusal still deletes the
            // file but returns false.
            return task.Result.Id != null;
        }
        catch (Exception) { return false; }
    }

    private readonly record struct SendResult(bool Done, int? Id);

    /// <summary>
    /// Done means the server has it, or refused a file that will never be accepted.
    /// No internet is not done: keep the file and send it next time.
    /// </summary>
    private static async Task<SendResult> SendAsync(CrashReport report)
    {
        // At most two attempts; the second one happens only after a 413 on the first.
        for (var attempt = 0; attempt < 2; attempt++)
        {
            try
            {
                using var content = new StringContent(JsonSerializer.Serialize(report, Json), Encoding.UTF8, "application/json");
                using var response = await Http.PostAsync(Endpoint, content).ConfigureAwait(false);
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    using var doc = JsonDocument.Parse(body);
                    // A missing or non-integer id is logged and returned as 0.
                    var id = doc.RootElement.TryGetProperty("id", out var p) && p.TryGetInt32(out var v) ? v : 0;
                    AppLog.Info($"Report sent (#{id})");
                    return new SendResult(true, id);
                }
                AppLog.Warn($"Report refused: {(int)response.StatusCode} {body}");
                if (response.StatusCode == HttpStatusCode.RequestEntityTooLarge && attempt == 0)
                {
                    // When the report is too large, the log is cut to its last 50 lines and sent
                    // once more with the smaller body.
                    var lines = report.Log.Split('\n');
                    report.Log = string.Join(Environment.NewLine, lines.TakeLast(50));
                    continue;
                }
                // A 400, or a second 413, will never be accepted, so Done is true and the caller
                // deletes the file. Other statuses, such as 500, leave the file pending.
                return new SendResult(response.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.RequestEntityTooLarge, null);
            }
            catch (Exception e)
            {
                // Network errors and timeouts land here, as does any error while parsing a success
                // reply; the file is kept.
                AppLog.Warn("Report not sent: " + e.Message);
                return new SendResult(false, null);   // offline: keep it
            }
        }
        return new SendResult(false, null);
    }

    private static string? SavePending(CrashReport report)
    {
        try
        {
            Directory.CreateDirectory(PendingFolder);
            // The millisecond timestamp keeps names sortable for SendPendingAsync.
            var file = Path.Combine(PendingFolder, $"crash-{DateTime.Now:yyyyMMdd-HHmmss-fff}.json");
            File.WriteAllText(file, JsonSerializer.Serialize(report, Json));
            return file;
        }
        catch (Exception) { return null; }
    }

    private static void LoadSettings()
    {
        try
        {
            // With no file present, the fresh settings and their new install id are written at
            // once, so the id is the same next run. A corrupt file falls back to in-memory
            // defaults.
            if (File.Exists(SettingsFile))
                _settings = JsonSerializer.Deserialize<Settings>(File.ReadAllText(SettingsFile), Json) ?? new Settings();
            else SaveSettings();
        }
        catch (Exception) { _settings = new Settings(); }
    }

    private static void SaveSettings()
    {
        try
        {
            Directory.CreateDirectory(AppLog.BaseFolder);
            File.WriteAllText(SettingsFile, JsonSerializer.Serialize(_settings, Json));
        }
        catch (Exception e) { AppLog.Warn("Couldn't save error-reporting settings", e); }
    }

    private static string ReadVersion()
    {
        var asm = Assembly.GetEntryAssembly();
        var info = asm?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        // For example, 1.4.2+abc123 becomes 1.4.2. Without an informational version, the assembly
        // version is used, then 0.0.0.
        if (!string.IsNullOrEmpty(info)) return info.Split('+')[0];   // strip the build metadata
        return asm?.GetName().Version?.ToString() ?? "0.0.0";
    }

    /// <summary>
    /// For example "Windows 10.0.22631.0 x64", with the architecture name lower-cased.
    /// </summary>
    private static string OsText() =>
        $"Windows {Environment.OSVersion.Version} {RuntimeInformation.OSArchitecture}"
            .Replace("X64", "x64").Replace("Arm64", "arm64");

    private static void TryDelete(string file)
    {
        // Files that are missing or locked are ignored.
        try { File.Delete(file); } catch (Exception) { }
    }
}

using System.IO;
using System.Text;

namespace BravoTra.Diagnostics;

/// <summary>
/// The game's log: one timestamped line a call, written to a file in <see cref="Folder"/> and kept
/// in memory for crash reports (<see cref="Tail"/>). Thread-safe, and it never throws.
/// </summary>
public static class AppLog
{
    private const int KeepLines = 300;
    private const long MaxFileBytes = 1 << 20;

    private static readonly object Gate = new();
    private static readonly Queue<string> Recent = new();

    /// <summary>The game's own folder under LocalApplicationData (settings, rounds, reports).</summary>
    public static string BaseFolder { get; private set; } = FolderFor("IslandGolf");

    /// <summary>Where the log files are.</summary>
    public static string Folder => Path.Combine(BaseFolder, "Logs");

    private static string LogFile => Path.Combine(Folder, "log.txt");

    public static void Init(string appName)
    {
        lock (Gate)
        {
            BaseFolder = FolderFor(appName);
            try
            {
                Directory.CreateDirectory(Folder);
                // Start a new file each run, keeping the last one beside it.
                if (File.Exists(LogFile)) File.Copy(LogFile, Path.Combine(Folder, "log.previous.txt"), overwrite: true);
                File.WriteAllText(LogFile, "");
            }
            catch (Exception) { }
        }
    }

    public static void Info(string message) => Write("INFO", message, null);

    public static void Warn(string message, Exception? ex = null) => Write("WARN", message, ex);

    public static void Error(string message, Exception? ex = null) => Write("ERROR", message, ex);

    /// <summary>The recent lines, oldest first.</summary>
    public static string Tail()
    {
        lock (Gate) return string.Join(Environment.NewLine, Recent);
    }

    private static void Write(string level, string message, Exception? ex)
    {
        try
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}";
            if (ex != null) line += Environment.NewLine + ex;
            lock (Gate)
            {
                Recent.Enqueue(line);
                while (Recent.Count > KeepLines) Recent.Dequeue();
                try
                {
                    Directory.CreateDirectory(Folder);
                    if (File.Exists(LogFile) && new FileInfo(LogFile).Length > MaxFileBytes) File.WriteAllText(LogFile, "");
                    File.AppendAllText(LogFile, line + Environment.NewLine, Encoding.UTF8);
                }
                catch (Exception) { }
            }
        }
        catch (Exception) { }
    }

    private static string FolderFor(string appName) =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appName);
}

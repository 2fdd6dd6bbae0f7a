/*
 * Enums for a crash prompt's mode and a log send's outcome.
 */
namespace BravoTra.Diagnostics;

public enum CrashPromptMode
{
    Crash,
    Pending,
    SendLogs,
    CrashAlreadySent,
}

public enum SendLogsOutcome
{
    Canceled,
    Sent,
    Failed,
}

namespace BravoTra.Diagnostics;

/// <summary>What is sent to the vendor about one crash, error or player's report.</summary>
public sealed class CrashReport
{
    public string Product { get; set; } = "";
    public string Version { get; set; } = "";
    public string Platform { get; set; } = "";
    public string Kind { get; set; } = "";
    public string OccurredAt { get; set; } = "";
    public string Os { get; set; } = "";
    public string Runtime { get; set; } = "";
    public string InstallId { get; set; } = "";
    public string ExceptionType { get; set; } = "";
    public string Message { get; set; } = "";
    public string Stack { get; set; } = "";
    public string Log { get; set; } = "";
    public string? UserNote { get; set; }
    public string? Contact { get; set; }
}

/// <summary>What the crash window asks: the mode, the game's name, the details and the "always send" box.</summary>
public sealed record CrashPrompt(CrashPromptMode Mode, string AppName, string Details, bool AlwaysSend);

/// <summary>The player's answer to a <see cref="CrashPrompt"/>.</summary>
public sealed record CrashAnswer(bool Send, bool AlwaysSend, string? Note, string? Contact);

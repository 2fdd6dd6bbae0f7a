using System.IO;
using System.Linq;
using System.Text.Json;

using BravoTra.Diagnostics;

namespace IslandGolf.Services;

/// <summary>
/// Rounds in progress, named and put away so they can be picked up again later.
/// </summary>
/// <remarks>
/// One JSON file per round under <c>%LocalAppData%\IslandGolf\Rounds</c>. <c>Save</c> writes a
/// round over an earlier save that has the same name.
/// </remarks>
public static class RoundStore
{
    /// <summary>Where the saved rounds live.</summary>
    private static readonly string Folder = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "IslandGolf", "Rounds");

    /// <summary>Every saved round under <c>Folder</c>, newest first, each with where it lives.</summary>
    public static List<(string Path, RoundHeader Round)> List()
    {
        List<(string Path, RoundHeader Round)> rounds = [];

        try
        {
            if (!Directory.Exists(Folder)) return rounds;

            foreach (string path in Directory.EnumerateFiles(Folder, "*.json"))
            {
                RoundHeader? round = ReadHeader(path);
                if (round is not null) rounds.Add((path, round));
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            AppLog.Warn($"The saved rounds couldn't be listed: {ex.Message}");
        }

        // Sorted only after collecting, so a listing cut short still returns what was read, newest
        // first.
        return [.. rounds.OrderByDescending(r => r.Round.SavedAt)];
    }

    /// <summary>
    /// The header of the round in <paramref name="path"/>, or <see langword="null"/> when the
    /// file is not a round. When the header carries no valid hole count, the whole round is
    /// read to get it.
    /// </summary>
    private static RoundHeader? ReadHeader(string path)
    {
        RoundHeader? header = Parse<RoundHeader>(path);
        // Any JSON object parses as a header, so a file lacking these two is taken as not a round.
        if (header?.Name is null || header.PlayerNames is null) return null;
        // The file carries HoleCount because RoundFile exposes it as a property; a file without it
        // reads as 0, so only the counts IsWhole allows are trusted here.
        if (header.HoleCount is 2 or 9 or 18) return header;

        // Falls back to the full read, so a round that isn't whole is left out of the list too.
        RoundFile? round = Read(path);
        return round is null ? null : header with { HoleCount = round.Holes.Length };
    }

    /// <summary>
    /// The whole round in <paramref name="path"/>, or <see langword="null"/> when the file is
    /// not one or is missing something a round needs.
    /// </summary>
    public static RoundFile? Read(string path)
    {
        RoundFile? round = Parse<RoundFile>(path);
        return round is { IsWhole: true } ? round : null;
    }

    /// <summary>The JSON in <paramref name="path"/>, or <see langword="null"/> for anything that is not that JSON.</summary>
    private static T? Parse<T>(string path) where T : class
    {
        try
        {
            return JsonSerializer.Deserialize<T>(File.ReadAllText(path));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException or NotSupportedException)
        {
            AppLog.Warn($"A saved round couldn't be read: {ex.GetType().Name}: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// <paramref name="name"/> as given, or with the first " (2)", " (3)"… after it that no
    /// round in <see cref="Folder"/> has.
    /// </summary>
    public static string FreeName(string name)
    {
        // Same comparison as Save's name match, so a name returned here is never one Save would
        // write over.
        HashSet<string> taken = List().Select(r => r.Round.Name).ToHashSet(StringComparer.CurrentCultureIgnoreCase);
        if (!taken.Contains(name)) return name;

        int n = 2;
        while (taken.Contains($"{name} ({n})")) n++;
        return $"{name} ({n})";
    }

    /// <summary>
    /// <paramref name="round"/> put away, over an earlier save with the same name when there is
    /// one. <see langword="false"/> when the disk refused.
    /// </summary>
    public static bool Save(RoundFile round)
    {
        try
        {
            Directory.CreateDirectory(Folder);

            // List is newest first and skips unreadable files, so among same-named rounds the
            // newest is overwritten, and an unreadable one is never reused.
            string? path = List().FirstOrDefault(r =>
                string.Equals(r.Round.Name, round.Name, StringComparison.CurrentCultureIgnoreCase)).Path;
            // The file name comes from a fresh GUID, never from the round's name, so any
            // characters in the name are fine.
            path ??= Path.Combine(Folder, $"{Guid.NewGuid():N}.json");

            File.WriteAllText(path, JsonSerializer.Serialize(round));
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            AppLog.Warn($"The round couldn't be saved: {ex.Message}");
            return false;
        }
    }

    /// <summary>Takes the saved round at <paramref name="path"/> off the disk.</summary>
    public static void Delete(string path)
    {
        try
        {
            File.Delete(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            AppLog.Warn($"A saved round couldn't be deleted: {ex.Message}");
        }
    }
}

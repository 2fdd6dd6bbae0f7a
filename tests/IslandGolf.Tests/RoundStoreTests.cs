/*
 * Checks how RoundStore saves, lists, reads, names and deletes rounds in the Rounds folder under
 * the game's data folder. Round and Hole build complete RoundFile and HoleFile values, so any file
 * that fails to load does so because of the file itself. The tests use distinct round names
 * because they share one folder.
 */
using IslandGolf.Services;

namespace IslandGolf.Tests;

public class RoundStoreTests
{
    private static readonly string Folder = Path.Combine(TestFolder.Game, "Rounds");

    private static HoleFile Hole(int number) => new(number, 4, 300, [0, 0, 10, 10], new Piece(1, 1, 4, 2, 0, 0),
        new Disc(10, 10, 3, 7), [], [], [], [], [0, 0]);

    /// <summary>
    /// Only the name, the save time and the number of holes change between rounds; the fixed
    /// players, active hole and club are what the read-back asserts compare.
    /// </summary>
    private static RoundFile Round(string name, DateTime savedAt, int holes = 9) => new(name, savedAt, ["DISPLAY1"], 800, 600,
        [new Box(0, 0, 800, 600)], ["Ann", "Bo"], ["Red", "Blue"], 2, 1, 3, 5, 6, 2, "Driver", 0,
        [.. Enumerable.Range(1, holes).Select(Hole)]);

    [Fact]
    public void A_saved_round_is_listed_newest_first_read_back_and_deleted()
    {
        RoundStore.Save(Round("Morning", new DateTime(2026, 1, 1)));
        RoundStore.Save(Round("Evening", new DateTime(2026, 1, 2), holes: 18));

        var list = RoundStore.List();
        var names = list.Select(r => r.Round.Name).ToList();
        // The rounds are compared by position in the list and not by exact place, because rounds
        // saved by other tests may be in the same list.
        Assert.True(names.IndexOf("Evening") < names.IndexOf("Morning"));

        // Each entry pairs the file path, which Read and Delete take, with a header that gives
        // HoleCount.
        var (path, header) = list.First(r => r.Round.Name == "Evening");
        Assert.Equal(18, header.HoleCount);
        var round = RoundStore.Read(path)!;
        Assert.Equal(["Ann", "Bo"], round.PlayerNames);
        Assert.Equal(3, round.ActiveHole);
        Assert.Equal(18, round.Holes.Length);
        Assert.Equal("Driver", round.Club);

        // FreeName returns a free name as it is and adds " (2)" to a taken one: "Evening" is
        // taken, "Noon" is not.
        Assert.Equal("Evening (2)", RoundStore.FreeName("Evening"));
        Assert.Equal("Noon", RoundStore.FreeName("Noon"));

        RoundStore.Delete(path);
        Assert.DoesNotContain(RoundStore.List(), r => r.Round.Name == "Evening");
    }

    [Fact]
    public void Saving_under_a_taken_name_writes_over_that_round()
    {
        RoundStore.Save(Round("Twice", new DateTime(2026, 2, 1)));
        // The second save replaces the first, so only one "Twice" is listed, and it has the later
        // SavedAt.
        RoundStore.Save(Round("Twice", new DateTime(2026, 2, 2)));
        var twice = RoundStore.List().Where(r => r.Round.Name == "Twice").ToList();
        Assert.Single(twice);
        Assert.Equal(new DateTime(2026, 2, 2), twice[0].Round.SavedAt);
    }

    [Fact]
    public void Damaged_or_partial_files_are_skipped()
    {
        Directory.CreateDirectory(Folder);
        File.WriteAllText(Path.Combine(Folder, "broken.json"), "{ \"Name\": ");
        var partial = Path.Combine(Folder, "partial.json");
        // This JSON is valid but leaves out most fields; List must skip it and Read must return
        // null instead of a half-filled round.
        File.WriteAllText(partial, "{\"Name\":\"Half\",\"SavedAt\":\"2026-03-01T00:00:00\",\"PlayerNames\":[\"Ann\"],\"Holes\":[]}");

        Assert.DoesNotContain(RoundStore.List(), r => r.Round.Name == "Half");
        Assert.Null(RoundStore.Read(partial));
    }
}

/*
 * Checks that each backdrop in UserSettings.Backgrounds maps to an existing music file given as a
 * full path, and that an unknown name maps to null.
 */
using IslandGolf.Services;

namespace IslandGolf.Tests;

public class SoundEffectsTests
{
    [Fact]
    public void Every_backdrop_has_its_music_shipped_with_the_game()
    {
        foreach (var background in UserSettings.Backgrounds)
        {
            var track = SoundEffects.MusicFor(background);
            Assert.NotNull(track);
            Assert.True(Path.IsPathFullyQualified(track));
            Assert.True(File.Exists(track));
        }
        Assert.Null(SoundEffects.MusicFor("Nowhere"));
    }
}

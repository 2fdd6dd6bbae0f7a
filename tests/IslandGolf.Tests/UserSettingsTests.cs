using IslandGolf.Services;

namespace IslandGolf.Tests;

public class UserSettingsTests
{
    /// <summary>
    /// The underscore keeps System.IO.File from being hidden inside this class.
    /// </summary>
    private static string File_ => Path.Combine(TestFolder.Game, "settings.json");

    [Fact]
    public void Settings_are_kept_between_runs()
    {
        // File.Delete ignores a missing file. Removing it makes the test start from defaults.
        File.Delete(File_);
        var first = new UserSettings();
        first.Background = UserSettings.MoonBackground;
        first.EffectVolume = 0.7;
        first.SetPlayers(["Ann", "Bo"], ["Red", "Blue"], [false, true]);

        // There is no explicit save, so this instance sees only what the first one persisted.
        var next = new UserSettings();
        Assert.Equal(UserSettings.MoonBackground, next.Background);
        Assert.Equal(0.7, next.EffectVolume);
        Assert.Equal(["Ann", "Bo"], next.PlayerNames);
        Assert.Equal([false, true], next.PlayerComputers);
    }

    [Fact]
    public void A_damaged_settings_file_falls_back_to_defaults()
    {
        // The folder may not exist yet if this test runs first.
        Directory.CreateDirectory(TestFolder.Game);
        File.WriteAllText(File_, "{ not json");
        var settings = new UserSettings();
        Assert.Equal(UserSettings.DefaultEffectVolume, settings.EffectVolume);
        Assert.Equal(UserSettings.DefaultBackground, settings.Background);
    }

    [Fact]
    public void Reset_returns_settings_to_their_defaults_and_keeps_the_players()
    {
        File.Delete(File_);
        var settings = new UserSettings();
        settings.SetPlayers(["Cy"], ["Green"], [false]);
        settings.Background = UserSettings.LavaBackground;
        settings.MusicMuted = true;
        // Players survive a reset. Only the other settings return to defaults.
        settings.ResetToDefaults();

        var next = new UserSettings();
        Assert.Equal(UserSettings.DefaultBackground, next.Background);
        Assert.False(next.MusicMuted);
        Assert.Equal(["Cy"], next.PlayerNames);
    }

    [Fact]
    public void The_next_course_steps_through_the_backdrops_but_never_to_Clear()
    {
        // Both Haunted and Clear lead to Ocean, so Clear is never offered as the next course.
        var settings = new UserSettings { Background = UserSettings.HauntedBackground };
        Assert.Equal(UserSettings.OceanBackground, settings.NextCourseBackground);
        settings.Background = UserSettings.ClearBackground;
        Assert.Equal(UserSettings.OceanBackground, settings.NextCourseBackground);
        settings.Background = UserSettings.OceanBackground;
        Assert.Equal(UserSettings.LavaBackground, settings.NextCourseBackground);
    }
}

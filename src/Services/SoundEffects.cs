using System.IO;
using System.Windows.Media;

namespace IslandGolf.Services;

/// <summary>
/// The game's sound effects and backdrop music, played from the files shipped beside the game:
/// <c>Sounds\&lt;Kind&gt;.wav</c> and <c>Music\&lt;Background&gt;.wav</c>.
/// </summary>
/// <remarks>
/// Sounds overlap (a swing over the gulls over the buoy bell), so each sound playing has a player
/// of its own; a player that has finished waits to play its sound again.
/// </remarks>
public static class SoundEffects
{
    /// <summary>Every sound the game plays.</summary>
    public enum Kind
    {
        // The ball and the clubhouse.
        Plink, Swing, Putt, CupTink, CupKiss, Land,

        // The ball landing on each backdrop's hazard.
        Splash, Sizzle, Thud, MoonThump, Warp, Swamp, Ice, Harp, Whistle, Arcade, Ghost, Bleep,

        // Each backdrop's ambience.
        Bell, Owl, Wind, Gull, BuoyBell, ShipHorn, Rumble, Crickets, Croak, Bellow, Peepers, Telemetry, Quindar,
        Pulsar, Throb, Skylark, Songbird, Coo, Bleat, Buzz, Coin, SealBark, IceCreak,

        // The creatures and craft that cross the backdrops.
        Airboat, Airliner, BatSqueak, Beam, Biplane, Blorp, Boom, Broom, Burner, BushPlane, Cackle, Caw,
        CoyoteHowl, CruiseParty, DirtBike, Dolphin, Firework, Foghorn, Hawk, Howl, Jump, Laser, Launch, March,
        Munch, Peacock, Penguin, Pew, PhoenixCry, PodSplash, Pound, Roar, SandRail, SaucerHum, Servo, Shimmer,
        Sparkle, TugboatHorn, Warble, WhaleSong, Zapped,
    }

    /// <summary>Where the club meets the ball in the <see cref="Kind.Swing"/> sound.</summary>
    public static TimeSpan SwingStrikeAt { get; } = TimeSpan.FromMilliseconds(350);

    /// <summary>Plays a sound once, over whatever else is playing; nothing at volume 0.</summary>
    public static void Play(Kind kind, double volume)
    {
        if (volume <= 0) return;
        var player = Players.Take(kind);
        player.Volume = volume;
        lock (Players.Playing) Players.Playing.Add(player);
        player.Position = TimeSpan.Zero;
        player.Play();
    }

    /// <summary>Opens the sounds before they are first wanted, so they play on time; none named means all.</summary>
    public static void Preload(params Kind[] kinds)
    {
        foreach (var kind in kinds.Length > 0 ? kinds : Enum.GetValues<Kind>())
        {
            if (Players.Idle(kind).Count == 0) Players.Idle(kind).Push(Players.Open(kind));
        }
    }

    /// <summary>Silences every sound that is playing. Safe from any thread; never throws.</summary>
    public static void StopAll()
    {
        try
        {
            MediaPlayer[] playing;
            lock (Players.Playing)
            {
                playing = [.. Players.Playing];
                Players.Playing.Clear();
            }
            foreach (var player in playing)
            {
                if (player.CheckAccess()) player.Close();
                else player.Dispatcher.InvokeAsync(player.Close);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>The music file for a backdrop, by its full path, or null when the game has none for it.</summary>
    public static string? MusicFor(string background)
    {
        var track = Path.Combine(AppContext.BaseDirectory, "Music", background + ".wav");
        return File.Exists(track) ? track : null;
    }

    /// <summary>The players, kept apart so the music lookup loads no media type.</summary>
    private static class Players
    {
        /// <summary>The players sounding now; StopAll reads it from any thread.</summary>
        public static readonly List<MediaPlayer> Playing = [];

        /// <summary>Players that have finished, by their sound, ready to play it again.</summary>
        private static readonly Dictionary<Kind, Stack<MediaPlayer>> Waiting = [];

        public static Stack<MediaPlayer> Idle(Kind kind) =>
            Waiting.TryGetValue(kind, out var idle) ? idle : Waiting[kind] = new Stack<MediaPlayer>();

        public static MediaPlayer Take(Kind kind) => Idle(kind).TryPop(out var player) ? player : Open(kind);

        public static MediaPlayer Open(Kind kind)
        {
            var player = new MediaPlayer();
            void Finished(object? sender, EventArgs e)
            {
                player.Stop();
                bool wasPlaying;
                lock (Playing) wasPlaying = Playing.Remove(player);
                if (wasPlaying) Idle(kind).Push(player);
            }
            player.MediaEnded += Finished;
            player.MediaFailed += Finished;
            player.Open(new Uri(Path.Combine(AppContext.BaseDirectory, "Sounds", kind + ".wav")));
            return player;
        }
    }
}

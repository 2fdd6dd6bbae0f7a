using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace IslandGolf;

//The companion card's own colours, pulled from the island it stands with: ClubhouseWindow.xaml holds the empty
//shell and this file dresses it, so the card under the toolbar reads as a separate, smaller version of the
//perch island on the same carpet rather than as the golf screen shrunk down. Frozen once at startup.
public sealed class ClubhouseTheme
{
    /// <summary>
    /// Gradient behind the card, from the top colour through the middle colour to the bottom
    /// colour.
    /// </summary>
    public Brush Surround { get; }
    public Brush NearRipples { get; }
    public Brush FarRipples { get; }
    public Brush Shallows { get; }
    public Brush Beach { get; }
    public Brush TitleShadow { get; }
    /// <summary>
    /// Without a sky colour this is transparent, so the strip draws nothing.
    /// </summary>
    public Brush Sky { get; }        //the strip of islands behind the horizon, where the board has a sky for them
    /// <summary>
    /// Zero hides the shared starfield in Stars; only some themes set it.
    /// </summary>
    public double StarOpacity { get; }

    /// <summary>
    /// Colours are hex strings. Eight-digit ones carry alpha first, so "#B3C9F0F6" is about 70%
    /// opaque (0xB3 = 179 of 255).
    /// </summary>
    private ClubhouseTheme(string top, string middle, string bottom, string near, string far, string shallows, string beach, string titleShadow, string sky = null, double stars = 0)
    {
        // A vertical gradient. The middle stop sits at 0.55, a little below halfway.
        var surround = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(0, 1) };
        surround.GradientStops.Add(new GradientStop(Parse(top), 0));
        surround.GradientStops.Add(new GradientStop(Parse(middle), 0.55));
        surround.GradientStops.Add(new GradientStop(Parse(bottom), 1));
        // Every brush is frozen, so a frozen instance can't be changed afterwards and the one
        // static theme can be shared by every card.
        surround.Freeze();
        Surround = surround;
        NearRipples = Solid(near);
        FarRipples = Solid(far);
        Shallows = Solid(shallows);
        Beach = Solid(beach);
        TitleShadow = Solid(titleShadow);
        Sky = sky is null ? Brushes.Transparent : Solid(sky);
        StarOpacity = stars;
    }

    //Sun-leaning for the hot islands, moon-leaning for the cool ones; Space reads black at the top with a
    //violet deep end, the starfield being what gives it away.
    public static ClubhouseTheme For(string background) => background switch
    {
        "Ocean" => Ocean, "Lava" => Lava, "Desert" => Desert, "Night" => Night, "Moon" => Moon,
        "Space" => Space, "Swamp" => Swamp, "Arctic" => Arctic, "Eden" => Eden, "Sky" => SkyHigh,
        "Retro" => Arcade, "Haunted" => Haunted, _ => Tropical,
    };

    /// <summary>
    /// A malformed string throws here, and since every theme is a static field, that fails the
    /// class's static initialisation.
    /// </summary>
    private static Color Parse(string hex) => (Color)ColorConverter.ConvertFromString(hex);
    private static Brush Solid(string hex) { var brush = new SolidColorBrush(Parse(hex)); brush.Freeze(); return brush; }

    private static Geometry MakeStars()
    {
        // The fixed seed gives the same starfield on every run and under every theme.
        var random = new System.Random(7);
        var stars = new GeometryGroup();
        // This makes 70 candidates, not 70 stars: the ones skipped below are simply lost.
        for (var count = 0; count < 70; count++)
        {
            var point = new Point(random.NextDouble() * 756, random.NextDouble() * 70);
            // A skipped star draws no radius, so changing this rule moves every star after it.
            if (point.X < 250 && point.Y > 10) continue; //kept clear of the wordmark, which reads on one gradient end to the other
            // Radii run from 0.5 to 1.4.
            var radius = 0.5 + random.NextDouble() * 0.9;
            stars.Children.Add(new EllipseGeometry(point, radius, radius));
        }
        stars.Freeze();
        return stars;
    }

    /// <summary>
    /// Built once and shared by every theme; each theme only chooses how strongly to show it,
    /// through StarOpacity.
    /// </summary>
    public static Geometry Stars { get; } = MakeStars();

    //Every holding background has its own word to say, dry rather than corny; what fits all of them is the
    //game itself: hit the ball, pick it back up, drag the arrow, hold to swing.
    private static readonly string[] General =
    [
        "Keep your head down and your ball out of the water.",
        "The fairway's the green bit. Aim for that.",
        "A birdie gets a circle on the card. Get circling.",
        "Drag the ring to aim, hold to swing, click for power.",
    ];

    /// <summary>
    /// The general lines always come first. Keys are the same strings For matches, and any other
    /// string gets only the desktop line. A new list is returned on each call.
    /// </summary>
    public static IReadOnlyList<string> QuipsFor(string background) => General.Concat(background switch
    {
        "Ocean" => new[] { "The gulls aren't a hazard. The sea is.", "Sailboats have right of way.", "If the cruise ship's fireworks put you off, blame the cruise ship.", "Fog rolling in. Aim for the foghorn." },
        "Lava" => new[] { "Mind the lava on 7.", "Hear a roar? That's the dragon. Keep swinging." },
        "Desert" => new[] { "The bunkers are the small sand. The rest is just desert.", "Lizards don't count as hazards. Much.", "If a coyote runs off with your ball, take a drop." },
        "Night" => new[] { "Can't find your ball? Look for the glow.", "Make a wish on a shooting star. Then on your putt.", "Northern lights tonight. Read the green by them." },
        "Moon" => new[] { "Those grays aren't caddies. Don't tip them.", "No air up here. Nobody can hear you hook it." },
        "Space" => new[] { "Don't putt toward the black hole.", "If a saucer beams up your ball, take a drop." },
        "Swamp" => new[] { "Ball by the gator? Play it as it lies. Or don't.", "The frogs are cheering. Probably." },
        "Arctic" => new[] { "Penguins are not out-of-bounds markers.", "Dress warm. Swing warmer." },
        "Eden" => new[] { "Leave the apple. Take the shot.", "The lion's lying down. You can too, after the round." },
        "Sky" => new[] { "Lost a ball in the clouds? Everyone does.", "Wait for the balloon to drift past." },
        "Retro" => new[] { "Insert coin to continue. Kidding - swing away.", "Watch the barrels on the girders." },
        "Haunted" => new[] { "If a hand grabs your ball, take the drop.", "The werewolf only howls at bogeys." },
        _ => new[] { "That's your desktop down there. Don't drive into the Recycle Bin." },
    }).ToList();

    /// <summary>
    /// Tropical is the fallback for any background For doesn't name. Argument order: gradient top,
    /// middle, bottom, near ripples, far ripples, shallows, beach, title shadow.
    /// </summary>
    private static readonly ClubhouseTheme Tropical = new("#8ED6E6", "#4FB3C9", "#2A93AE", "#B3C9F0F6", "#8CE4FAFC", "#99BFE6EE", "#F2DDA0", "#1D6F86");
    private static readonly ClubhouseTheme Ocean = new("#6EC3E0", "#2F8FBF", "#1B5F8F", "#99D6EEF8", "#73BFE3F2", "#8079C2E0", "#F2DDA0", "#123F66");
    private static readonly ClubhouseTheme Lava = new("#2A0904", "#7A1A08", "#D2440E", "#CCFFB347", "#99FF7A1A", "#B3FF6A10", "#3B2F2A", "#5A1206");
    private static readonly ClubhouseTheme Desert = new("#E8B66E", "#CF9248", "#B07432", "#B3FBE6BE", "#80F5D49A", "#99D9A45A", "#EBD3A0", "#8A5A1E", sky: "#FFF6D8");
    private static readonly ClubhouseTheme Night = new("#0B1F3A", "#12325A", "#0E2A4A", "#993E6FA3", "#662F5C8C", "#992B5585", "#B9A97E", "#000814", sky: "#F4F1D0", stars: 0.8);
    private static readonly ClubhouseTheme Moon = new("#15151A", "#3E3E46", "#7C7C84", "#99B5B5BD", "#668E8E96", "#996E6E76", "#A8A8AE", "#111114", sky: "#4F8FD9", stars: 0.7);
    /// <summary>
    /// Space has stars but no sky, so its horizon strip stays transparent.
    /// </summary>
    private static readonly ClubhouseTheme Space = new("#05030F", "#1B1040", "#2C1660", "#996B4FC9", "#665238A8", "#993A2A7A", "#8E7CC3", "#000000", stars: 1);
    private static readonly ClubhouseTheme Swamp = new("#2E3B22", "#3F5A2E", "#2B3F1E", "#996E8A4A", "#66587A3A", "#994C6B35", "#7A6A45", "#1A2412");
    private static readonly ClubhouseTheme Arctic = new("#8FCFE4", "#62AECB", "#3D8DAE", "#CCFFFFFF", "#99FFFFFF", "#CCE8F7FC", "#F4FBFE", "#3A7A99");
    private static readonly ClubhouseTheme Eden = new("#8FD09A", "#5CAE6B", "#3A8A4B", "#99DFF5D0", "#66C8EBB4", "#99A8D88C", "#F6E7B0", "#2E6B3A", sky: "#FFF3B0");
    private static readonly ClubhouseTheme SkyHigh = new("#8CCFEF", "#5BB1E0", "#3B90C8", "#E6FFFFFF", "#B3FFFFFF", "#E6F5FBFF", "#F2DDA0", "#4A8DB8", sky: "#FFF1A8");
    private static readonly ClubhouseTheme Arcade = new("#000000", "#0A0A2E", "#001A4D", "#CC2B5BFF", "#992B5BFF", "#B31A2A9A", "#FFD800", "#C2006E", stars: 0.5);
    private static readonly ClubhouseTheme Haunted = new("#120E1E", "#2A2240", "#1A1628", "#806E6A85", "#5A6E6A85", "#993E3856", "#7D7466", "#000000", sky: "#E8E2C0", stars: 0.6);
}

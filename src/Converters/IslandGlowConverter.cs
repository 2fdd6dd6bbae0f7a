using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace IslandGolf;

//The island's own light, checked against its own sky. Builds a soft coloured glow per island, so the
//whole sign reads as one piece. Bound through the name the card is already keyed by; frozen once built,
//shock effects bind to a frozen object fine, they only choke on a live one.
public class IslandGlowConverter : IValueConverter
{
    /// <summary>
    /// Same keys as ClubhouseTheme.For. Anything else, including a null or non-string value, gives
    /// null, so no effect is applied.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value as string switch
    {
        "Ocean" => Ocean, "Lava" => Lava, "Desert" => Desert, "Night" => Night, "Moon" => Moon,
        "Space" => Space, "Swamp" => Swamp, "Arctic" => Arctic, "Eden" => Eden, "Sky" => Sky,
        "Retro" => Retro, "Haunted" => Haunted, _ => null,
    };

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

    /// <summary>
    /// Shadow depth 0 centres the shadow under the element, so it spreads evenly all round as a
    /// glow rather than falling to one side.
    /// </summary>
    private static Effect Glow(Color color, double blur, double opacity)
    {
        var glow = new DropShadowEffect { Color = color, ShadowDepth = 0, BlurRadius = blur, Opacity = opacity };
        // Frozen so that one static instance can be bound by every element that asks for it.
        glow.Freeze();
        return glow;
    }

    //lit by the sun of each island, checked against its own sky; Space carries a neon signature cyan, since
    //anything in nature would be crushed flat by the saturated violet of its motifs
    private static readonly Effect Ocean = Glow(Color.FromRgb(0x6F, 0xE0, 0xE6), 36, 0.9);
    private static readonly Effect Lava = Glow(Color.FromRgb(0xFF, 0x7A, 0x1A), 30, 1);
    private static readonly Effect Desert = Glow(Color.FromRgb(0x6B, 0x45, 0x18), 26, 0.7);
    private static readonly Effect Night = Glow(Color.FromRgb(0x7C, 0xFF, 0xB0), 34, 1);
    private static readonly Effect Moon = Glow(Color.FromRgb(0xF0, 0xF4, 0xFF), 30, 0.9);
    private static readonly Effect Space = Glow(Color.FromRgb(0x5F, 0xE8, 0xFF), 34, 1);
    private static readonly Effect Swamp = Glow(Color.FromRgb(0xC2, 0xD8, 0x6A), 30, 0.8);
    private static readonly Effect Arctic = Glow(Color.FromRgb(0xC8, 0xF2, 0xFF), 32, 1);
    private static readonly Effect Eden = Glow(Color.FromRgb(0xFF, 0xF2, 0xA0), 32, 1);
    private static readonly Effect Sky = Glow(Color.FromRgb(0xFF, 0xE3, 0x8A), 32, 1);
    private static readonly Effect Retro = Glow(Color.FromRgb(0xFF, 0xE6, 0x1A), 32, 1);
    private static readonly Effect Haunted = Glow(Color.FromRgb(0xFF, 0x9A, 0x2E), 32, 1);
}

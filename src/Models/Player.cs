using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace IslandGolf.Models
{
    public partial class Player : ObservableObject, IMove
    {
        [ObservableProperty] private double _w;
        [ObservableProperty] private double _h;
        [ObservableProperty] private double _x;
        [ObservableProperty] private double _y;
        [ObservableProperty] private double _a;

        [ObservableProperty] private bool _isSelected;
        [ObservableProperty] private string _name = "";
        /// <summary>
        /// Starts as Blue, the first default colour.
        /// </summary>
        [ObservableProperty] private Color _color = DefaultColors[0];
        [ObservableProperty] private bool _isComputer;

        public Point GetCenterPoint() => new Point(X + W * 0.5, Y + H * 0.5);

        // Blue leads out of the box, then red, the rest are overflow
        public static readonly Color Blue = Color.FromRgb(30, 99, 214);
        /// <summary>
        /// These four must match the first four of Palette by value. Palette repeats the RGB values
        /// rather than referring to this array, so change both together.
        /// </summary>
        public static readonly Color[] DefaultColors = [Blue, Color.FromRgb(211, 47, 47), Color.FromRgb(142, 36, 170), Color.FromRgb(245, 124, 0)];

        // Adjustable from the lobby; the leading four are DefaultColors above. Pink and yellow
        // follow; brown, navy, near-black and white are the extras.
        public static readonly Color[] Palette =
        [
            Blue,
            Color.FromRgb(211, 47, 47),
            Color.FromRgb(142, 36, 170),
            Color.FromRgb(245, 124, 0),
            Color.FromRgb(233, 30, 140),
            Color.FromRgb(249, 200, 14),
            Color.FromRgb(121, 85, 72),
            Color.FromRgb(26, 35, 126),
            Color.FromRgb(38, 38, 38),
            Color.FromRgb(242, 242, 242),
        ];
    }
}

/*
 * Carries a monitor's fixed identity, resolution and desktop bounds, all required at construction,
 * plus one observable selection flag that views can bind to.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace IslandGolf.Models
{
    // One monitor's row in the Screen Select panel.
    public partial class ScreenChoice : ObservableObject
    {
        public required string DeviceName { get; init; }
        public required int Number { get; init; }
        public required string Resolution { get; init; }
        public required bool IsPrimary { get; init; }
        // desktop bounds
        public required double X { get; init; }
        public required double Y { get; init; }
        public required double W { get; init; }
        public required double H { get; init; }
        /// <summary>
        /// The only mutable member; the generated IsSelected property raises change notification
        /// when set to a new value.
        /// </summary>
        [ObservableProperty] private bool _isSelected;
    }
}

/*
 * Holds a club's observable description, rating, level and maximum height, and derives its head
 * type from the description.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace IslandGolf.Models;

public partial class Club : ObservableObject
{
    /// <summary>
    /// "1W", "2W" and "3W" are Woods, "P" is the Putter, and anything else, including the empty
    /// default, is an Iron.
    /// </summary>
    public string Head => _description switch
    {
        "1W" or "2W" or "3W" => "Wood",
        "P" => "Putter",
        _ => "Iron"
    };

    [ObservableProperty]
    private string _description = string.Empty;

    partial void OnDescriptionChanged(string value)
    {
        // Head is computed and not generated, so without this its bindings would not refresh when
        // the description changes.
        OnPropertyChanged(nameof(Head));
    }

    [ObservableProperty]
    private double _rating;

    [ObservableProperty] private double _level;
    [ObservableProperty] private double _maxHeight;
}
